/*
 * Answers a product-list query by running three stored procedures in sequence. The first returns
 * the products matching the group, sorting, stock and search filters. The second and third return
 * prices and units, restricted to the ids the first one returned. Prices and units are grouped by
 * product id in dictionaries, and each product row is mapped through AutoMapper into a response
 * product carrying its own price and unit lists. The calling workstation and its cached settings
 * are required first; without them the handler returns a failed result instead of querying.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries
{
    public class RetrieveProductsByGroupAndFiltersQueryHandler : IRequestHandler<RetrieveProductsByGroupAndFiltersQuery, IResult<RetrieveProductsQueryResponse>>
    {
        private readonly DapperRepository dapperRepository;
        private readonly IMapper mapper;
        private readonly ICommonCache commonCache;
        private readonly IWorkstationCache workstationCache;
        private readonly ICurrentWorkstationService currentWorkstation;
        public RetrieveProductsByGroupAndFiltersQueryHandler(DapperRepository dapperRepository, IMapper mapper, IWorkstationCache workstationCache, ICurrentWorkstationService currentWorkstation, ICommonCache commonCache)
        {
            this.dapperRepository = dapperRepository;
            this.mapper = mapper;
            this.workstationCache = workstationCache;
            this.currentWorkstation = currentWorkstation;
            this.commonCache = commonCache;
        }


        /// <summary>
        /// The product query must finish before the other two because its ids build the filter for
        /// prices and units; the price range filters go only to the price procedure.
        /// </summary>
        public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveProductsByGroupAndFiltersQuery request, CancellationToken cancellationToken)
        {
            // A null workstation ends the request with UNAUTHORIZED before any cache or database
            // access.
            var workstation = currentWorkstation.Workstation();
            if (workstation is null)
                return Result<RetrieveProductsQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);

            // Settings are cached per workstation id; they supply the warehouse for the stock
            // filter and, when set, the sale price type.
            var settings = await workstationCache.GetSettings(workstation.Id);
            if (settings is null)
                return Result<RetrieveProductsQueryResponse>.Fail("Settings are not initialized", ErrorCode.SETTINGS_NOT_INIT);

            // When the workstation has no price type of its own, the FR sale price type from the
            // shared common settings is used.
            var salePricesTypeId = settings.SalePriceTypeId ?? commonCache.GetSettings().Result.GetSalePriceType(LorvomexEnums.SalePriceType.FR);

            var paramsProducts = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@GroupId", SqlDbType.Int) { Value = request.GroupId })
            .AddParameter(new SqlParameter("@Sorting", SqlDbType.Int) { Value = request.Sorting })
            .AddParameter(new SqlParameter("@WarehouseId", SqlDbType.Int) { Value = settings.WarehouseId })
            .AddParameter(new SqlParameter("@OutOfStockProduct", SqlDbType.Bit) { Value = request.OutOfStockProduct })
            .AddParameter(new SqlParameter("@SearchingPhrase", SqlDbType.NVarChar) { Value = request.SearchingPhrase });

            var products = await dapperRepository.RetrieveListAsync<RetrieveProductsQueryDto.RetrieveProducts>("pos.RetrieveProductsByGroupAndFiltersQuery_RetrieveProducts", paramsProducts);

            // Ids are joined as text, each followed by a comma, so products 5 and 9 give "5,9,".
            // With no products the string stays empty and both later procedures receive it as is.
            var selectedIds = string.Empty;

            foreach (var id in products)
            {
                selectedIds += $"{id.Id},";
            }

            // The group id is passed again alongside the product id list and the chosen sale price
            // type.
            var paramsPrices = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@GroupId", SqlDbType.Int) { Value = request.GroupId })
            .AddParameter(new SqlParameter("@SalePricesType", SqlDbType.Int) { Value = salePricesTypeId })
            .AddParameter(new SqlParameter("@MinPriceFilter", SqlDbType.Decimal) { Value = request.MinPriceFilter })
            .AddParameter(new SqlParameter("@MaxPriceFilter", SqlDbType.Decimal) { Value = request.MaxPriceFilter })
            .AddParameter(new SqlParameter("@ProductsIds", SqlDbType.NVarChar) { Value = selectedIds });

            var prices = await dapperRepository.RetrieveListAsync<RetrieveProductsQueryDto.RetrievePrices>("pos.RetrieveProductsByGroupAndFiltersQuery_RetrievePrices", paramsPrices);

            var paramsUnits = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@GroupId", SqlDbType.Int) { Value = request.GroupId })
            .AddParameter(new SqlParameter("@ProductsIds", SqlDbType.NVarChar) { Value = selectedIds });

            var units = await dapperRepository.RetrieveListAsync<RetrieveProductsQueryDto.RetrieveUnits>("pos.RetrieveProductsByGroupAndFiltersQuery_RetrieveUnits", paramsUnits);

            // AddOrUpdate inserts a one-item list for a product's first price and appends each
            // later price to that list, so every product id maps to all its price rows in the
            // order returned.
            var pricesDict = new ConcurrentDictionary<int, List<RetrieveProductsQueryDto.RetrievePrices>>();
            prices.ForEach(price =>
            {
                pricesDict.AddOrUpdate(price.ProductId, new List<RetrieveProductsQueryDto.RetrievePrices> { price },
                    (id, list) =>
                    {
                        list.Add(price);
                        return list;
                    });
            });

            // Same grouping as for prices, keyed by product id.
            var unitsDict = new ConcurrentDictionary<int, List<RetrieveProductsQueryDto.RetrieveUnits>>();
            units.ForEach(unit =>
            {
                unitsDict.AddOrUpdate(unit.ProductId, new List<RetrieveProductsQueryDto.RetrieveUnits> { unit },
                    (id, list) =>
                    {
                        list.Add(unit);
                        return list;
                    });
            });

            // Select is deferred; the mapping runs when ToList is called on return, after both
            // dictionaries are filled.
            var productResponseList = products.Select(product =>
            {
                return mapper.Map(product, new RetrieveProductsQueryResponse.Product()
                {
                    Prices = GetPricesForProduct(product),
                    Units = GetUnitsForProduct(product)
                });
            });

            return Result<RetrieveProductsQueryResponse>.Success(new RetrieveProductsQueryResponse(productResponseList.ToList()));

            // Products with no price rows get an empty list, never null.
            List<RetrieveProductsQueryResponse.Price> GetPricesForProduct(RetrieveProductsQueryDto.RetrieveProducts product)
            {
                return pricesDict.TryGetValue(product.Id, out var pricesList)
                    ? pricesList.Select(price => mapper.Map<RetrieveProductsQueryResponse.Price>(price)).ToList()
                    : new List<RetrieveProductsQueryResponse.Price>();
            }

            // Unit rows are grouped by UnitId: the first row of each group supplies the unit
            // fields and every row contributes its barcode, with null or empty ones dropped. Rows
            // (unit 1, "A"), (unit 1, null), (unit 2, "B") yield unit 1 with ["A"] and unit 2 with
            // ["B"]; a product without unit rows gets an empty list.
            List<RetrieveProductsQueryResponse.Unit> GetUnitsForProduct(RetrieveProductsQueryDto.RetrieveProducts product)
            {
                return unitsDict.TryGetValue(product.Id, out var unitsList)
                    ? unitsList.GroupBy(u => u.UnitId)
                         .Select(group => mapper.Map(group.First(), new RetrieveProductsQueryResponse.Unit()
                         {
                             Barcodes = group.Select(x => x.Barcode).Where(x => !string.IsNullOrEmpty(x)).ToList()
                         })).ToList()
                    : new List<RetrieveProductsQueryResponse.Unit>();
            }

        }
    }
}
