/*
 * Fetches one attachment of one product by passing both ids to a stored procedure. The returned
 * row is mapped to the response. When no row is found, the handler returns a NOT_FOUND failure
 * that names both ids, instead of a success.
 */
using AutoMapper;
using MediatR;
using System.Data.SqlClient;
using System.Data;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductAttachmentsByIdQueryHandler : IRequestHandler<RetrieveProductAttachmentsByIdQuery, IResult<RetrieveProductAttachmentsByIdQueryResponse>>
{
	private readonly DapperRepository dapperRepository;
	private readonly IMapper mapper;

	public RetrieveProductAttachmentsByIdQueryHandler(DapperRepository dapperRepository, IMapper mapper)
	{
		this.dapperRepository = dapperRepository;
		this.mapper = mapper;
	}

	public async Task<IResult<RetrieveProductAttachmentsByIdQueryResponse>> Handle(RetrieveProductAttachmentsByIdQuery request, CancellationToken cancellationToken)
	{
		var sqlParams = new List<SqlParameter>()
			.AddParameter(new SqlParameter("@ProductId", SqlDbType.Int) { Value = request.ProductId })
			.AddParameter(new SqlParameter("@AttachmentId", SqlDbType.Int) { Value = request.AttachmentId });

		// A single row is expected here, unlike the list-based handlers.
		var resultRows = await dapperRepository.RetrieveAsync<RetrieveProductAttachmentByIdQueryDto>("pos.RetrieveProductAttachmentByIdQuery", sqlParams);

		// A null row from the repository means the procedure found nothing for this pair of ids.
		if (resultRows is null)
		{
			return Result<RetrieveProductAttachmentsByIdQueryResponse>.Fail($"Could not find attachment with id {request.AttachmentId} for product with id {request.ProductId}", ErrorCode.NOT_FOUND);
		}

		return Result<RetrieveProductAttachmentsByIdQueryResponse>.Success(mapper.Map<RetrieveProductAttachmentsByIdQueryResponse>(resultRows));
	}
}
