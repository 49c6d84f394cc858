/*
 * Returns one sale document together with its positions. It reads the document header through
 * pos.RetrieveSaleDocument and stops with NOT_FOUND when no row comes back. Otherwise it reads the
 * positions through pos.RetrieveSaleDocumentPositions and lets AutoMapper combine both into one
 * response. Both procedures receive the request id as an Int @DocumentId parameter.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries;

using System.Data;
using System.Data.SqlClient;
using Application.Features.Sales.Queries;
using Application.Features.Sales.Responses;
using AutoMapper;
using DataAccess.Extensions;
using DataAccess.Repositories;
using Domain.Sales.Data;
using MediatR;
using Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

public class RetrieveSaleByIdQueryHandler : IRequestHandler<RetrieveSaleByIdQuery, IResult<RetrieveSaleByIdQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveSaleByIdQueryHandler(DapperRepository dapperRepository, IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }

    public async Task<IResult<RetrieveSaleByIdQueryResponse>> Handle(RetrieveSaleByIdQuery request, CancellationToken cancellationToken)
    {
        var parameters = new List<SqlParameter>().AddParameter(new SqlParameter("@DocumentId", SqlDbType.Int)
        {
            Value = request.Id
        });

        var document = await this.dapperRepository.RetrieveAsync<RetrieveSaleDocumentDto>("pos.RetrieveSaleDocument", parameters);
        // The positions query is skipped when the header is missing, so a missing document never
        // produces a response with positions but no header.
        if (document is null)
        {
            return Result<RetrieveSaleByIdQueryResponse>.Fail($"Could not find document with id {request.Id}", ErrorCode.NOT_FOUND);
        }

        var positionParameters = new List<SqlParameter>().AddParameter(new SqlParameter("@DocumentId", SqlDbType.Int)
        {
            Value = request.Id
        });

        var positions = await this.dapperRepository.RetrieveListAsync<RetrieveSaleDocumentPositionDto>("pos.RetrieveSaleDocumentPositions", positionParameters);
        // Positions are mapped first and passed to the response constructor. The header DTO is
        // then mapped onto that same instance, so header fields are copied onto an object that
        // already holds the positions.
        return Result<RetrieveSaleByIdQueryResponse>.Success(this.mapper.Map(document, new RetrieveSaleByIdQueryResponse(this.mapper.Map<List<RetrieveSaleByIdQueryResponse.Position>>(positions))));
    }
}
