/*
 * Looks up stock rows for a set of products in the warehouse configured for the calling
 * workstation. The handler first resolves the current workstation and then reads its cached
 * settings to get the warehouse id. Only after both succeed does it query the database, so a
 * missing workstation or an unset warehouse stops the request before any SQL runs. These failures
 * are returned as results with specific error codes rather than thrown.
 */
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Extensions;
using MediatR;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductStocksByIdAndWarehouseQueryHandler
    : IRequestHandler<RetrieveProductStocksByIdAndWarehouseQuery, IResult<RetrieveProductStocksByIdAndWarehouseQueryResponse>>
{
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly DapperRepository dapperRepository;
    private readonly IWorkstationCache workstationCache;

    public RetrieveProductStocksByIdAndWarehouseQueryHandler(
        ICurrentWorkstationService currentWorkstationService,
        DapperRepository dapperRepository,
        IWorkstationCache workstationCache)
    {
        this.currentWorkstationService = currentWorkstationService;
        this.dapperRepository = dapperRepository;
        this.workstationCache = workstationCache;
    }

    public async Task<IResult<RetrieveProductStocksByIdAndWarehouseQueryResponse>> Handle(
        RetrieveProductStocksByIdAndWarehouseQuery request,
        CancellationToken cancellationToken)
    {
        CurrentWorkstation currentWorkstation = currentWorkstationService.Workstation();
        // Without a recognized workstation the caller cannot be tied to a warehouse, so the
        // request is rejected with UNAUTHORIZED.
        if (currentWorkstation is null) return Result<RetrieveProductStocksByIdAndWarehouseQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        var settings = await workstationCache.GetSettings(currentWorkstation.Id);
        // Settings come from the workstation cache, keyed by workstation id. Both missing settings
        // and a null warehouse id produce SETTINGS_NOT_INIT.
        if (settings is null || settings.WarehouseId == null) return Result<RetrieveProductStocksByIdAndWarehouseQueryResponse>.Fail("Settings are not initialized", ErrorCode.SETTINGS_NOT_INIT);
        
        
        // The ids are sent as one comma-separated string: ids 3, 7 and 12 become "3,7,12". The
        // procedure receives this as a single NVarChar parameter.
        string jsonIds = string.Join(",",request.ProductIds);
        var sqlParameters =new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@ProductIds", System.Data.SqlDbType.NVarChar, jsonIds)
            .AddParameter("@WarehouseId", System.Data.SqlDbType.Int, settings.WarehouseId);
        // Each returned row is mapped to ProductStocks, and the list is wrapped as is in the
        // response.
        var result = await dapperRepository.RetrieveListAsync<RetrieveProductStocksByIdAndWarehouseQueryResponse.ProductStocks>("pos.RetrieveStocksForProductsList", sqlParameters);
        return Result<RetrieveProductStocksByIdAndWarehouseQueryResponse>.Success(new RetrieveProductStocksByIdAndWarehouseQueryResponse(result));
    }
}
