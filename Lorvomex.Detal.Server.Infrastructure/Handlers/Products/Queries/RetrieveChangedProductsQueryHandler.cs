/*
 * Builds the set of products changed after a given UTC time, plus the products deleted since then,
 * from four stored procedures that all take the same @AfterDate parameter. The four calls run one
 * after another. Price and unit rows are then grouped by product id into lookup dictionaries. The
 * two local functions read those dictionaries while each product row is mapped, so the
 * dictionaries must be filled before the response is built. The result is always a success
 * wrapping the product and deleted-product lists, which may be empty.
 */
using System.Collections.Concurrent;
using AutoMapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveChangedProductsQueryHandler : IRequestHandler<RetrieveChangedProductsQuery, IResult<RetrieveChangedProductsQueryResponse>>
{
	private readonly DapperRepository dapperRepository;
	private readonly IMapper mapper;
	public RetrieveChangedProductsQueryHandler(DapperRepository dapperRepository, IMapper mapper)
	{
		this.dapperRepository = dapperRepository;
		this.mapper = mapper;
	}

	public async Task<IResult<RetrieveChangedProductsQueryResponse>> Handle(RetrieveChangedProductsQuery request, CancellationToken cancellationToken)
	{
		// The request's AfterUtc is sent as a SQL DateTime and reused for every procedure call
		// below.
		var sqlParams = new List<System.Data.SqlClient.SqlParameter>().AddParameter(new System.Data.SqlClient.SqlParameter("@AfterDate", System.Data.SqlDbType.DateTime) { Value = request.AfterUtc });

		var products = await dapperRepository.RetrieveListAsync<RetrieveChangedProductsQueryDto.RetrieveProducts>("pos.RetrieveChangedProductsQuery_RetrieveProducts", sqlParams);
		var prices = await dapperRepository.RetrieveListAsync<RetrieveChangedProductsQueryDto.RetrievePrices>("pos.RetrieveChangedProductsQuery_RetrievePrices", sqlParams);
		var units = await dapperRepository.RetrieveListAsync<RetrieveChangedProductsQueryDto.RetrieveUnits>("pos.RetrieveChangedProductsQuery_RetrieveUnits", sqlParams);
		var deletedProducts = await dapperRepository.RetrieveListAsync<RetrieveChangedProductsQueryDto.RetrieveDeletedProducts>("pos.RetrieveChangedProductsQuery_RetrieveDeletedProducts", sqlParams);

		// The first price seen for a ProductId creates a one-element list, and later ones are
		// appended to it. For example, price rows A(7), B(9), C(7) give 7 → [A, C] and 9 → [B],
		// keeping the order the procedure returned.
		ConcurrentDictionary<int, List<RetrieveChangedProductsQueryDto.RetrievePrices>> pricesDict = new();
		prices.ForEach(price =>
		{
			pricesDict.AddOrUpdate(price.ProductId, [price], (id, list) =>
			{
				list.Add(price);
				return list;
			});
		});

		// Unit rows are grouped by ProductId the same way as prices; a product can have several
		// rows per unit, one per barcode.
		ConcurrentDictionary<int, List<RetrieveChangedProductsQueryDto.RetrieveUnits>> unitsDict = new();
		units.ForEach(unit =>
		{
			unitsDict.AddOrUpdate(unit.ProductId, [unit], (id, list) =>
			{
				list.Add(unit);
				return list;
			});
		});

		// Each product's Prices and Units are set on a fresh destination object, and the mapper
		// then maps the product row onto that same instance.
		var data = new RetrieveChangedProductsQueryResponse(
			products.Select(product => mapper.Map<RetrieveChangedProductsQueryDto.RetrieveProducts,
				RetrieveChangedProductsQueryResponse.Product>(product, new RetrieveChangedProductsQueryResponse.Product
			{
				Prices = GetPricesFor(product),
				Units = GetUnitsFor(product)
			})).ToList(),
			deletedProducts.Select(x => new RetrieveChangedProductsQueryResponse.DeletedProduct
			{
				Id = x.Id,
				ModifyDate = x.ModifyDate
			}).ToList());

		return Result<RetrieveChangedProductsQueryResponse>.Success(data);

		List<RetrieveChangedProductsQueryResponse.Price> GetPricesFor(RetrieveChangedProductsQueryDto.RetrieveProducts product)
		{
			// A product with no price rows gets an empty list rather than null.
			if (!pricesDict.TryGetValue(product.Id, out var list))
			{
				return [];
			}

			return list
				.Select(price => mapper.Map<RetrieveChangedProductsQueryResponse.Price>(price))
				.ToList();
		}

		List<RetrieveChangedProductsQueryResponse.Unit> GetUnitsFor(RetrieveChangedProductsQueryDto.RetrieveProducts product)
		{
			if (!unitsDict.TryGetValue(product.Id, out var list))
			{
				return [];
			}

			// Rows sharing a UnitId collapse into one unit: the first row supplies the unit
			// fields, and every row contributes its barcode unless it is null or empty. For
			// example, rows (2,"A"), (2,null), (2,"B") give one unit 2 with barcodes [A, B].
			return list
				.GroupBy(unit => unit.UnitId)
				.Select(group => mapper.Map<RetrieveChangedProductsQueryDto.RetrieveUnits, RetrieveChangedProductsQueryResponse.Unit>(group.First(), new RetrieveChangedProductsQueryResponse.Unit
				{
					Barcodes = group
						.Select(x => x.Barcode)
						.Where(x => !string.IsNullOrEmpty(x))
						.ToList()
				}))
				.ToList();
		}
	}
}
