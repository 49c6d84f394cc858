/*
 * Reports a product's stock across warehouses and singles out the warehouse of the calling
 * workstation. The handler first identifies the workstation. It then loads the product's inventory
 * rows from pos.RetrieveProductInventoryState, each row carrying a WarehouseId, and reads that
 * workstation's cached settings to find its warehouse. Each failed step returns a Fail result with
 * its own error code. On success, AutoMapper turns the rows into a response holding the local row
 * and the full list.
 */
using AutoMapper;
using MediatR;
using System.Data.SqlClient;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductInventoryStateQueryHandler : IRequestHandler<RetrieveProductInventoryStateQuery, IResult<RetrieveProductInventoryStateQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly IWorkstationCache workstationCache;

    public RetrieveProductInventoryStateQueryHandler(DapperRepository dapperRepository, IMapper mapper, ICurrentWorkstationService currentWorkstationService, IWorkstationCache workstationCache)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
        this.currentWorkstationService = currentWorkstationService;
        this.workstationCache = workstationCache;
    }

    public async Task<IResult<RetrieveProductInventoryStateQueryResponse>> Handle(RetrieveProductInventoryStateQuery request, CancellationToken cancellationToken)
    {
        var ws = currentWorkstationService.Workstation();
        if (ws == null) 
        {
            return Result<RetrieveProductInventoryStateQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }
        var products = await dapperRepository.RetrieveListAsync<RetrieveProductInventoryStateQueryDto>(
            "pos.RetrieveProductInventoryState",
            new List<SqlParameter>().AddParameter(new SqlParameter("@ProductId", SqlDbType.Int) { Value = request.ProductId }));
        // The product lookup comes before the settings check, so an unknown product reports
        // NOT_FOUND even on a workstation whose settings are not yet set up.
        if (!products.Any())
        {
            return Result<RetrieveProductInventoryStateQueryResponse>.Fail($"Could not find product with id {request.ProductId}", ErrorCode.NOT_FOUND);
        }

        var settings = await workstationCache.GetSettings(ws.Id);
        // The null-conditional catches both missing settings and settings without a warehouse, and
        // both give SETTINGS_NOT_INIT.
        if (settings?.WarehouseId == null)
        {
            return Result<RetrieveProductInventoryStateQueryResponse>.Fail("Settings are not initialized", ErrorCode.SETTINGS_NOT_INIT);
        }

        // Example: rows for warehouses 1, 2 and 3 with settings warehouse 2 give the row for
        // warehouse 2 as the first value and all three rows as the list. When no row matches,
        // FirstOrDefault yields null, and that null is what gets mapped.
        return Result<RetrieveProductInventoryStateQueryResponse>.Success(
            new(
                mapper.Map<RetrieveProductInventoryStateQueryResponse.ProductInventoryState>(products.FirstOrDefault(x => x.WarehouseId == settings.WarehouseId)),
                products.Select(x => mapper.Map<RetrieveProductInventoryStateQueryResponse.ProductInventoryState>(x)).ToList()));
    }
}
