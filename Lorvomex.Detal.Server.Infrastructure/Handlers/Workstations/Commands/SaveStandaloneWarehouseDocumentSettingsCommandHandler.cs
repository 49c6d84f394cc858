/*
 * Overwrites the standalone warehouse document defaults stored in one workstation's settings row.
 * The handler requires an authenticated user and loads the row through a stored procedure. It
 * copies the six document fields from the command onto the row, stamps ModifiedBy, writes the row
 * back, and then evicts that workstation's entry from the workstation cache. There is no
 * try/catch, so repository exceptions reach the caller instead of becoming a failed result.
 */
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Commands;

public class SaveStandaloneWarehouseDocumentSettingsCommandHandler : IRequestHandler<SaveStandaloneWarehouseDocumentSettingsCommand, IResult>
{
    private readonly DapperRepository _repository;
    private readonly ICurrentAppUserService _currentUserService;
    private readonly IWorkstationCache _workstationCache;

    public SaveStandaloneWarehouseDocumentSettingsCommandHandler(
        DapperRepository repository,
        ICurrentAppUserService currentUserService,
        IWorkstationCache workstationCache)
    {
        _repository = repository;
        _currentUserService = currentUserService;
        _workstationCache = workstationCache;
    }

    public async Task<IResult> Handle(
        SaveStandaloneWarehouseDocumentSettingsCommand request,
        CancellationToken cancellationToken)
    {
        var user = _currentUserService.User();
        if (user is null)
            return Result.Fail(ErrorCode.UNAUTHORIZED);

        // A workstation with no settings row yields NOT_FOUND, and the handler never creates one.
        var settings = await _repository.RetrieveAsync<WorkstationSettings>(
            "pos.WorkstationSettings_RetrieveByWorkstationId",
            new[]
            {
                new SqlParameter("WorkstationId", SqlDbType.Int) { Value = request.WorkstationId }
            });

        if (settings is null)
            return Result.Fail(ErrorCode.NOT_FOUND);

        // Each of the six fields is replaced with the command's value without any condition, so
        // nothing is merged with what was stored.
        settings.StandaloneWarehouseDocumentTypeId = request.DocumentTypeId;
        settings.StandaloneWarehouseDocumentSerieId = request.DocumentSerieId;
        settings.StandaloneWarehouseDocumentDepartmentId = request.DepartmentId;
        settings.StandaloneWarehouseDocumentKindId = request.KindId;
        settings.StandaloneWarehouseDocumentCatalogId = request.CatalogId;
        settings.StandaloneWarehouseDocumentMarkerId = request.MarkerId;
        settings.ModifiedBy = user.Id;

        await _repository.UpdateAsync(settings);
        // Eviction comes after the update so that the next cached read reloads the saved values.
        // If UpdateAsync throws, the cache is left as it was.
        _workstationCache.ClearSettings(request.WorkstationId);

        return Result.Success();
    }
}
