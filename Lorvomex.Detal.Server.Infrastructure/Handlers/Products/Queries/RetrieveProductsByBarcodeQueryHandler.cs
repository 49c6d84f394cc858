/*
 * Finds the products that match a scanned barcode, priced for the calling workstation's warehouse.
 * The workstation and its cached settings must resolve first, because the settings supply the
 * warehouse id for the query. The stored procedure returns flat rows in which one product id can
 * repeat, once per price, unit or barcode row. The handler then rebuilds one response product per
 * distinct id. Each product takes its base fields from a named row, its prices from the rows with
 * a price type, and its units from the rows grouped by unit id.
 */
using AutoMapper;
using MediatR;
using System.Data;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductsByBarcodeQueryHandler : IRequestHandler<RetrieveProductsByBarcodeQuery, IResult<RetrieveProductsQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;
    private readonly IWorkstationCache workstationCache;
    private readonly ICurrentWorkstationService currentWorkstation;

    public RetrieveProductsByBarcodeQueryHandler(DapperRepository dapperRepository, IMapper mapper, ICurrentWorkstationService currentWorkstation, IWorkstationCache workstationCache)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
        this.currentWorkstation = currentWorkstation;
        this.workstationCache = workstationCache;
    }

    public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveProductsByBarcodeQuery request, CancellationToken cancellationToken)
    {
        var workstation = currentWorkstation.Workstation();
        if (workstation is null)
        {
            return Result<RetrieveProductsQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }
        var settings = await workstationCache.GetSettings(workstation.Id);
        // Only null settings are rejected here; a null WarehouseId is passed on to the query
        // unchanged, unlike the inventory handler, which fails in that case.
        if (settings is null)
        {
            return Result<RetrieveProductsQueryResponse>.Fail("Settings are not initialized", ErrorCode.SETTINGS_NOT_INIT);
        }
        List<SqlParameter> parameters = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@Barcode", SqlDbType.NVarChar) { Value = request.Barcode })
            .AddParameter(new SqlParameter("@WarehouseId", SqlDbType.Int) { Value = settings.WarehouseId });
        var _products = await dapperRepository.RetrieveListAsync<RetrieveProductQueryDto>("pos.RetrieveProductsByBarcodeQuery", parameters);
        // Distinct keeps the order in which ids first appear, so the output products follow the
        // order of the procedure's rows.
        var productIds = _products.Select(x => x.Id).Distinct().ToList();
        // ToList never returns null, so in practice this branch is taken only when the procedure
        // returned no rows.
        if (productIds == null || productIds.Count <= 0) 
        {
            return Result<RetrieveProductsQueryResponse>.Fail($"Could not find product with barcode {request.Barcode}", ErrorCode.NOT_FOUND);
        }
            
        
        var products = new List<RetrieveProductsQueryResponse.Product>();
        foreach (var item in productIds)
        {
            // The first row for this id with a non-null Name supplies the product's own fields,
            // because some of its rows may carry only price or unit data.
            var productQuery = _products.FirstOrDefault(x => x.Id == item && x.Name != null);
           
            // Each row for the product that has a PriceType becomes one price entry, so the list
            // has as many entries as such rows.
            List<RetrieveProductsQueryResponse.Price> GetProductPrices(int productId)
                => _products
                    .Where(x => x.Id == productId && x.PriceType.HasValue)
                    .Select(price => mapper.Map<RetrieveProductsQueryResponse.Price>(price))
                    .ToList();

            // Rows are grouped by UnitId. The first row of a group supplies the unit fields, and
            // the group's non-empty barcodes are gathered into a list. Example: rows (unit 1,
            // "A"), (unit 1, "B"), (unit 2, null) give unit 1 with barcodes A and B, and unit 2
            // with none.
            List<RetrieveProductsQueryResponse.Unit> GetProductUnits(int productId)
                => _products
                    .Where(x => x.Id == productId && x.UnitId.HasValue)
                    .GroupBy(x => x.UnitId)
                    .Select(group => mapper.Map(group.First(), new RetrieveProductsQueryResponse.Unit
                    {
                        Barcodes = group.Select(x => x.Barcode).Where(x => !string.IsNullOrEmpty(x)).ToList()
                    }))
                    .ToList();

            // This overload maps the row onto an existing destination whose Prices and Units are
            // already filled from every row for this id, not just from productQuery.
            var mappedProduct = mapper.Map(productQuery, new RetrieveProductsQueryResponse.Product
            {
                Prices = GetProductPrices(item),
                Units = GetProductUnits(item)
            });

            products.Add(mappedProduct);
        }

        return Result<RetrieveProductsQueryResponse>.Success(
            new(
                products));
    }
}
