/*
 * Gathers the lists a settings query needs (settings, additional payment methods and gift cards),
 * each from its own stored routine through the Dapper repository, and returns them together in one
 * success result. The three calls run one after another, and each is awaited before the next
 * starts. Each entity list is turned into response records by an overload of Map, which the
 * compiler picks from the element type of the list given to Select.
 */
using MediatR;

using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;
public class RetrieveAllSettingsQueryHandler : IRequestHandler<RetrieveAllSettingsQuery, IResult<RetrieveAllSettingsQuery.Response>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveAllSettingsQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllSettingsQuery.Response>> Handle(RetrieveAllSettingsQuery request, CancellationToken cancellationToken)
    {
        var settingsDto = await this.dapperRepository.RetrieveListAsync<Setting>("pos.Settings_RetrieveAll");
        var additionalPaymentStatusDto = await this.dapperRepository.RetrieveListAsync<AdditionalPaymentMethod>("pos.AdditionalPaymentMethods_RetrieveAll");
        var giftCardsDto = await this.dapperRepository.RetrieveListAsync<GiftCard>("pos.GiftCards_RetrieveAll");
        // Each list is null-checked on its own, so a null from one routine leaves only that slot
        // of the response null while the other slots are still filled.
        var result = new RetrieveAllSettingsQuery.Response(
            settingsDto?.Select(this.Map).ToList(),
            additionalPaymentStatusDto?.Select(this.Map).ToList(),
            giftCardsDto?.Select(this.Map).ToList());

        return Result<RetrieveAllSettingsQuery.Response>.Success(result);
    }

    /// <summary>
    /// Copies all the typed value fields as they are; no field is chosen or converted here.
    /// </summary>
    private RetrieveAllSettingsQuery.Response.Setting Map(Setting setting)
        => new(
            setting.Id,
            setting.Code,
            setting.Guid,
            setting.ValueBool,
            setting.ValueDateTime,
            setting.ValueDecimal,
            setting.ValueInt,
            setting.ValueString,
            setting.ValueBinary
        );

    private RetrieveAllSettingsQuery.Response.AdditionalPaymentMethod Map(AdditionalPaymentMethod additionalPaymentMethod)
        => new(
            additionalPaymentMethod.Id,
            additionalPaymentMethod.Name,
            additionalPaymentMethod.IsAvailable
        );

    private RetrieveAllSettingsQuery.Response.GiftCard Map(GiftCard giftCard)
        => new(
            giftCard.Id,
            giftCard.ProductId,
            giftCard.Value
        );
}
