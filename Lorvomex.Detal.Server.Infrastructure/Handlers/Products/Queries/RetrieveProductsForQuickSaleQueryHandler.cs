/*
 * Returns the products offered for quick sale at the calling workstation, priced with its sale
 * price type and tied to its warehouse. The workstation and its cached settings are resolved
 * first, and the price type falls back to the common settings. The warehouse id must be positive
 * before the stored procedure runs.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using static Lorvomex.Detal.Server.Application.Features.Products.Responses.RetrieveProductsForQucikSaleQueryResponse;
using System.Data;
using System.Data.SqlClient;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductsForQucikSaleQueryHandler : IRequestHandler<RetrieveProductsForQucikSaleQuery, IResult<RetrieveProductsForQucikSaleQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    private readonly ICommonCache commonCache;
    private readonly IWorkstationCache workstationCache;
    private readonly ICurrentWorkstationService currentWorkstationService;



    public RetrieveProductsForQucikSaleQueryHandler(DapperRepository dapperRepository, ICommonCache commonCache, IWorkstationCache workstationCache, ICurrentWorkstationService currentWorkstationService)
    {
        this.dapperRepository = dapperRepository;
        this.commonCache = commonCache;
        this.workstationCache = workstationCache;
        this.currentWorkstationService = currentWorkstationService;
    }


    public async Task<IResult<RetrieveProductsForQucikSaleQueryResponse>> Handle(RetrieveProductsForQucikSaleQuery request, CancellationToken cancellationToken)
    {
        var workstation = currentWorkstationService.Workstation();
        // A missing workstation is reported as an UNAUTHORIZED failure result rather than as an
        // exception.
        if (workstation == null)
            return Result<RetrieveProductsForQucikSaleQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);

        var setting = await workstationCache.GetSettings(workstation.Id);

        // The price type is resolved before the warehouse check, so the common settings may be
        // read even for a request that then throws.
        var salePriceType = setting.SalePriceTypeId ?? commonCache.GetSettings().Result.GetSalePriceType(SalePriceType.NetPurchasePrice);

        // A null, zero or negative warehouse id raises WarehouseNotFoundException instead of
        // returning a failure result, so the caller sees an exception. Past this check,
        // WarehouseId.Value cannot throw.
        if (setting.WarehouseId == null || setting.WarehouseId <= 0)
            throw new WarehouseNotFoundException();

        // Rows come back typed as ProductQuickSale and go into the response as returned.
        var products = await dapperRepository.RetrieveListAsync<ProductQuickSale>(
            "pos.RetrieveProductsForQuickSale",
            new List<SqlParameter>()
                .AddParameter("@SalePriceType", SqlDbType.Int, salePriceType)
                .AddParameter("@WarehouseId", SqlDbType.Int, setting.WarehouseId.Value));

        return Result<RetrieveProductsForQucikSaleQueryResponse>.Success(new RetrieveProductsForQucikSaleQueryResponse(products));
    }
}
