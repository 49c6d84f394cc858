/*
 * Returns every gift card row that the stored procedure "pos.GiftCards_RetrieveAllInfo" yields, as
 * a MediatR query handler. A workstation must be resolved for the caller first. The handler reads
 * that workstation's settings from the workstation cache before the card list is loaded and
 * wrapped in a success result.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

/// <summary>
/// Dependencies come in through the constructor and are kept read-only, so every request shares the
/// same injected repository, caches and workstation service.
/// </summary>
public class RetrieveAllGiftCardsQueryHandler : IRequestHandler<RetrieveAllGiftCardsQuery, IResult<RetrieveAllGiftCardsQueryResponse>>
{
    private readonly Detal.DataAccess.Repositories.DapperRepository dapperRepository;
    private readonly ICommonCache commonCache;
    private readonly IWorkstationCache workstationCache;
    private readonly ICurrentWorkstationService currentWorkstationService;

    public RetrieveAllGiftCardsQueryHandler(Detal.DataAccess.Repositories.DapperRepository dapperRepository, ICommonCache commonCache, IWorkstationCache workstationCache, ICurrentWorkstationService currentWorkstationService)
    {
        this.dapperRepository = dapperRepository;
        this.commonCache = commonCache;
        this.workstationCache = workstationCache;
        this.currentWorkstationService = currentWorkstationService;
    }

    public async Task<IResult<RetrieveAllGiftCardsQueryResponse>> Handle(RetrieveAllGiftCardsQuery request, CancellationToken cancellationToken)
    {
        // If no workstation is recognised, the handler stops here with an UNAUTHORIZED failure,
        // and neither the cache nor the database is touched.
        var workstation = this.currentWorkstationService.Workstation();if (workstation == null)
        {
            return Result<RetrieveAllGiftCardsQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        // The settings lookup is keyed by the resolved workstation's Id, so it needs the null
        // check above to have passed.
        var settings = await this.workstationCache.GetSettings(workstation.Id);
        // ReSharper disable once UnusedVariable
        var priceType = settings.SalePriceTypeId ?? this.commonCache.GetSettings().Result!.GetSalePriceType(LorvomexEnums.SalePriceType.G4);

        // The procedure is called with no parameters, so the list does not depend on the
        // workstation or on any query fields.
        var data = await this.dapperRepository.RetrieveListAsync<RetrieveAllGiftCardsQueryResponse.GiftCard>("pos.GiftCards_RetrieveAllInfo");

        // An empty list from the procedure still ends in Success, with an empty response rather
        // than a failure.
        return Result<RetrieveAllGiftCardsQueryResponse>.Success(new RetrieveAllGiftCardsQueryResponse(data));
    }
}
