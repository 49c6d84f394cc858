/*
 * Loads the products of one group and attaches each product's prices and its units with barcodes.
 * Three stored-procedure reads run in sequence. Products come first, then prices and units, both
 * filtered by the same group id and the comma-joined ids of the loaded products. Price and unit
 * rows are bucketed by product id. Each product row is then mapped into a response product whose
 * Prices and Units come from two local functions that read those buckets.
 */
using AutoMapper;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using System.Collections.Concurrent;
using static Lorvomex.Detal.Server.Domain.Products.Data.RetrieveProductsQueryDto;
using System.Data.SqlClient;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductsByGroupQueryHandler : IRequestHandler<RetrieveProductsByGroupQuery, IResult<RetrieveProductsQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveProductsByGroupQueryHandler(DapperRepository dapperRepository, IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }
    public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveProductsByGroupQuery request, CancellationToken cancellationToken)
    {
        var productsParameters = new List<SqlParameter>().AddParameter(new SqlParameter("@GroupId", SqlDbType.Int)
        {
            Value = request.GroupId
        });
        var products = await dapperRepository.RetrieveListAsync<RetrieveProducts>("pos.RetrieveProductsByGroupQuery_RetrieveProducts", productsParameters);

        // Builds the id list with a trailing comma: products 3 and 7 give "3,7,", and no products
        // give an empty string, which is still sent to both follow-up procedures.
        string ids = string.Empty;
        foreach (var x in products)
            ids += $"{x.Id},";

        // One parameter list serves both the price query and the unit query, so both see the same
        // group id and the same id list.
        var parameters = new List<SqlParameter>().AddParameter(new SqlParameter("@GroupId", SqlDbType.Int)
        {
            Value = request.GroupId
        }).AddParameter(new SqlParameter("@ProductsIds", SqlDbType.NVarChar)
        {
            Value = ids
        });

        var prices = await dapperRepository.RetrieveListAsync<RetrievePrices>("pos.RetrieveProductsByGroupQuery_RetrievePrices", parameters);
        var units = await dapperRepository.RetrieveListAsync<RetrieveUnits>("pos.RetrieveProductsByGroupQuery_RetrieveUnits", parameters);

        // Buckets price rows by ProductId. The first row for a product creates its list and later
        // rows are appended, so each list keeps the order the procedure returned.
        var pricesDict = new ConcurrentDictionary<int, List<RetrievePrices>>();
        prices.ForEach(price => {
            pricesDict.AddOrUpdate(price.ProductId, new List<RetrievePrices> { price }, (id, list) => {
                list.Add(price);
                return list;
            });
        });

        var unitsDict = new ConcurrentDictionary<int, List<RetrieveUnits>>();
        units.ForEach(unit => {
            unitsDict.AddOrUpdate(unit.ProductId, new List<RetrieveUnits> { unit }, (id, list) => {
                list.Add(unit);
                return list;
            });
        });

        // Each product row is mapped onto a destination that already holds its Prices and Units.
        // ToList runs GetPrices and GetUnits for every product before the result is returned.
        return Result<RetrieveProductsQueryResponse>.Success(new RetrieveProductsQueryResponse(
            products.Select(product => mapper.Map<RetrieveProducts, RetrieveProductsQueryResponse.Product>(product, new RetrieveProductsQueryResponse.Product
            {
                Prices = GetPrices(product),
                Units = GetUnits(product),
            })).ToList()));

        List<RetrieveProductsQueryResponse.Price> GetPrices(RetrieveProducts product)
        {
            // A product with no price rows gets an empty list rather than null.
            if (!pricesDict.TryGetValue(product.Id, out var prices))
                return new();

            return prices.Select(price => mapper.Map<RetrieveProductsQueryResponse.Price>(price)).ToList();
        }

        List<RetrieveProductsQueryResponse.Unit> GetUnits(RetrieveProducts product)
        {
            if (!unitsDict.TryGetValue(product.Id, out var units))
                return new();

            // Several rows may share a UnitId, so they are grouped by it. The first row of a group
            // supplies the unit fields, and every row supplies a barcode, with null or empty ones
            // dropped. For example, rows (unit 1, "A"), (unit 1, ""), (unit 2, null) give unit 1
            // with ["A"] and unit 2 with no barcodes.
            return units
                .GroupBy(unit => unit.UnitId)
                .Select(group => mapper.Map<RetrieveUnits, RetrieveProductsQueryResponse.Unit>(group.First(), new RetrieveProductsQueryResponse.Unit
                {
                    Barcodes = group.Select(x => x.Barcode).Where(x => !string.IsNullOrEmpty(x)).ToList()
                }))
                .ToList();
        }
    }
}
