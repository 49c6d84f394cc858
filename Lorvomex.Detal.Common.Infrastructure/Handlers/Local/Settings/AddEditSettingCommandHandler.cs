/*
 * Stores a setting by mapping the whole command onto a Setting record with AutoMapper and
 * upserting it, with no lookup first. Failures are logged and returned as a failed result with the
 * exception message.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Wrappers;
using LiteDB;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

public class AddEditSettingCommandHandler(
    IMapper mapper,
    ILogger<AddEditSettingCommandHandler> logger,
    ILiteRepository repository
    ) : IRequestHandler<AddEditSettingCommand, IResult>
{
    public async Task<IResult> Handle(AddEditSettingCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var entity = mapper.Map<Setting>(request);
            // Whether this inserts or updates depends only on the identifier the mapping produced.
            repository.Upsert(entity);

            return await Result.SuccessAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Wystąpił błąd podczas obsługiwania AddEditSettingCommand");
            return await Result.FailAsync(ex.Message);
        }
    }
}
