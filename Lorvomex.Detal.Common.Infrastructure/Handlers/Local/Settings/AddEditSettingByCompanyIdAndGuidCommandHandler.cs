/*
 * Creates or updates one stored setting identified by an optional company id plus a Guid. Handle
 * looks the setting up in the LiteDB repository, builds a new record when none matches, copies the
 * command's values onto it and upserts it. Exceptions are logged and returned as a failed result
 * carrying the exception message.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Wrappers;
using LiteDB;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

public class AddEditSettingByCompanyIdAndGuidCommandHandler(
    IMapper mapper,
    ILogger<AddEditSettingByCompanyIdAndGuidCommandHandler> logger,
    IMediator mediator,
    ILiteRepository repository
) : IRequestHandler<AddEditSettingByCompanyIdAndGuidCommand, IResult>
{
    public async Task<IResult> Handle(AddEditSettingByCompanyIdAndGuidCommand request, CancellationToken cancellationToken)
    {
        try
        {
            Setting? entity = null;

            // A null company id matches only records stored without a company, so the same Guid
            // can exist once per company and once with no company.
            if (request.CompanyId is not null)
            {
                entity = repository.FirstOrDefault<Setting>(x => x.CompanyId == request.CompanyId && x.Guid == request.Guid);
            }
            else
            {
                entity = repository.FirstOrDefault<Setting>(x => x.CompanyId == null && x.Guid == request.Guid);
            }

            if (entity is null)
            {
                // A new record keeps the default company id when the command has none, so the
                // no-company lookup finds it next time.
                entity = new();
                if (request.CompanyId is not null)
                {
                    entity.CompanyId = request.CompanyId.Value;
                }
                entity.Guid = request.Guid;
            }

            // All five value fields are replaced, so a field the command leaves unset overwrites
            // the stored value instead of keeping it.
            entity.ValueDateTime = request.ValueDateTime;
            entity.ValueDecimal = request.ValueDecimal;
            entity.ValueBool = request.ValueBool;
            entity.ValueInt = request.ValueInt;
            entity.ValueString = request.ValueString;

            repository.Upsert(entity);

            return await Result.SuccessAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania AddEditSettingCommand");
            return await Result.FailAsync(ex.Message);
        }
    }
}
