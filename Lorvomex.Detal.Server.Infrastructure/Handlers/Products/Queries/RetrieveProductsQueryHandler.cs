/*
 * Builds the full product catalogue by running three stored procedures in turn, one each for
 * products, prices and units. Price and unit rows are indexed by ProductId, then each product row
 * is mapped with AutoMapper into a response product carrying its own prices and units. Unit rows
 * that share a UnitId are merged into one unit whose barcodes are gathered from all of those rows.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Collections.Concurrent;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveAllProductsQueryHandler : IRequestHandler<RetrieveAllProductsQuery, IResult<RetrieveProductsQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveAllProductsQueryHandler(DapperRepository dapperRepository, IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }

    public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveAllProductsQuery request, CancellationToken cancellationToken)
    {
        var products = await this.dapperRepository.RetrieveListAsync<RetrieveProductsQueryDto.RetrieveProducts>("pos.RetrieveAllProductsQuery_RetrieveProducts");
        var prices = await this.dapperRepository.RetrieveListAsync<RetrieveProductsQueryDto.RetrievePrices>("pos.RetrieveAllProductsQuery_RetrievePrices");
        var units = await this.dapperRepository.RetrieveListAsync<RetrieveProductsQueryDto.RetrieveUnits>("pos.RetrieveAllProductsQuery_RetrieveUnits");

        // Indexing the price rows by ProductId makes each product's lookup a single key access
        // instead of a scan of all the price rows.
        ConcurrentDictionary<int, List<RetrieveProductsQueryDto.RetrievePrices>> pricesDict = new();
        prices.ForEach(price =>
        {
            // The first price row for a product creates its list, and each later row for that
            // product is appended, so rows keep the order the procedure returned them in.
            pricesDict.AddOrUpdate(price.ProductId, new List<RetrieveProductsQueryDto.RetrievePrices>() { price }, (id, list) =>
            {
                list.Add(price);
                return list;
            });
        });

        ConcurrentDictionary<int, List<RetrieveProductsQueryDto.RetrieveUnits>> unitsDict = new();
        units.ForEach(unit =>
        {
            unitsDict.AddOrUpdate(unit.ProductId, new List<RetrieveProductsQueryDto.RetrieveUnits>() { unit }, (id, list) =>
            {
                list.Add(unit);
                return list;
            });
        });

        var response = products.Select(product =>
        {
            // Prices and Units are set on the destination object before AutoMapper maps the
            // product row's fields onto it.
            var mappedProduct = this.mapper.Map(product, new RetrieveProductsQueryResponse.Product { Prices = GetPrices(product), Units = GetUnits(product) });

            return mappedProduct;
        }).ToList();

        return Result<RetrieveProductsQueryResponse>.Success(new RetrieveProductsQueryResponse(response));

        List<RetrieveProductsQueryResponse.Price> GetPrices(RetrieveProductsQueryDto.RetrieveProducts product)
        {
            // If a product has no price rows, it gets an empty list, not null.
            if (!pricesDict.TryGetValue(product.Id, out var pricesForProduct))
            {
                return new List<RetrieveProductsQueryResponse.Price>();
            }

            return pricesForProduct.Select(price =>
            {
                return this.mapper.Map<RetrieveProductsQueryResponse.Price>(price);
            }).ToList();
        }

        // Like GetPrices, this returns an empty list when the product has no unit rows.
        List<RetrieveProductsQueryResponse.Unit> GetUnits(RetrieveProductsQueryDto.RetrieveProducts product)
        {
            if (!unitsDict.TryGetValue(product.Id, out var unitForProduct))
            {
                return new List<RetrieveProductsQueryResponse.Unit>();
            }

            // Take rows (UnitId 5, "A"), (5, "B") and (7, null). They become two units. Unit 5 has
            // barcodes [A, B], and unit 7 has an empty barcode list. The unit's own fields come
            // from the first row of each group.
            return unitForProduct.GroupBy(unit => unit.UnitId)
            .Select(group =>
            {
                var firstRow = group.First();

                return this.mapper.Map(firstRow, new RetrieveProductsQueryResponse.Unit
                {
                    Barcodes = group.Select(x => x.Barcode).Where(x => !string.IsNullOrEmpty(x)).ToList()!
                });
            })
            .ToList();
        }
    }
}
