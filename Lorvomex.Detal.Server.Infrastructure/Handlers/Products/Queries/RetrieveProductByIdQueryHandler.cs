/*
 * Loads one product for the workstation making the request. The handler resolves that workstation
 * and reads its cached settings to choose a sale price type. It then runs a stored procedure that
 * returns flat rows and rebuilds the product, its prices and its units from those rows. It fails
 * with UNAUTHORIZED when no workstation is recognised, and with NOT_FOUND when no row carries a
 * positive Id.
 */
using AutoMapper;
using MediatR;
using System.Data.SqlClient;
using System.Data;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductByIdQueryHandler : IRequestHandler<RetrieveProductByIdQuery, IResult<RetrieveProductQueryResponse>>
{
	private readonly DapperRepository dapperRepository;
	private readonly IMapper mapper;
	private readonly IWorkstationCache workstationCache;
	private readonly ICurrentWorkstationService currentWorkstationService;

	public RetrieveProductByIdQueryHandler(
		DapperRepository dapperRepository,
		IMapper mapper,
		IWorkstationCache workstationCache,
		ICurrentWorkstationService currentWorkstationService)
	{
		this.dapperRepository = dapperRepository;
		this.mapper = mapper;
		this.workstationCache = workstationCache;
		this.currentWorkstationService = currentWorkstationService;
	}

	public async Task<IResult<RetrieveProductQueryResponse>> Handle(RetrieveProductByIdQuery request, CancellationToken cancellationToken)
	{
		var currentWorkstation = currentWorkstationService.Workstation();
		if (currentWorkstation is null)
			return Result<RetrieveProductQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);

		var settings = await workstationCache.GetSettings(currentWorkstation.Id);

		// When the workstation has no cached settings, the price type stays null and is still sent
		// as the @SalePriceTypeId value.
		int? salePriceTypeId = null;
		if (settings is not null)
			salePriceTypeId = (int?)settings.SalePriceTypeId;

		var sqlParams = new List<SqlParameter>()
			.AddParameter(new SqlParameter("@Id", SqlDbType.Int) { Value = request.Id })
			.AddParameter(new SqlParameter("@SalePriceTypeId", SqlDbType.Int) { Value = salePriceTypeId });

		// The same flat row list feeds the product header, the prices and the units below.
		var product = await dapperRepository.RetrieveListAsync<RetrieveProductQueryDto>("pos.RetrieveProductQuery", sqlParams);

		// Only a row with a positive Id can supply the product fields; the first such row is used.
		var productRow = product.FirstOrDefault(x => x.Id > 0);

		if (productRow is null)
			return Result<RetrieveProductQueryResponse>.Fail($"Could not find product with id {request.Id}", ErrorCode.NOT_FOUND);

		// Rows with a PriceType each become a price, and rows with a UnitId are grouped per unit.
		// For example, rows (unit 3,"X"), (unit 3,"Y") and (no unit, price P) yield Units [3 with
		// barcodes X, Y] and Prices [P].
		return Result<RetrieveProductQueryResponse>.Success(mapper.Map<RetrieveProductQueryDto, RetrieveProductQueryResponse>(productRow, new RetrieveProductQueryResponse
		{
			Prices = MapData<RetrieveProductQueryResponse.Price, RetrieveProductQueryDto>(product.Where(x => x.PriceType.HasValue)),
			Units = product.Where(x => x.UnitId.HasValue).GroupBy(x => x.UnitId).Select(group =>
				mapper.Map<RetrieveProductQueryDto, RetrieveProductQueryResponse.Unit>(group.First(), new RetrieveProductQueryResponse.Unit
				{
					Barcodes = group.Select(x => x.Barcode).Where(x => !string.IsNullOrEmpty(x)).ToList()
				})).ToList()
		}));

		// Maps each given row to TResponse in order; only the data argument's rows are used.
		List<TResponse> MapData<TResponse, TDto>(IEnumerable<RetrieveProductQueryDto> data) => data.Select(price => mapper.Map<TResponse>(price)).ToList();
	}
}
