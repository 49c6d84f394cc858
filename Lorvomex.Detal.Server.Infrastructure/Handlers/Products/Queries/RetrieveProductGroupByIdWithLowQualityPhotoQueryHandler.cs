/*
 * Looks up one product group by the id in the request and returns it with its low-resolution photo
 * data, by running the pos.ProductGroups_RetrieveLowResWithDictionary stored procedure through the
 * Dapper repository.
 */
using MediatR;
using System.Data;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductGroupByIdWithLowQualityPhotoQueryHandler : IRequestHandler<RetrieveProductGroupByIdWithLowQualityPhotoQuery, IResult<RetrieveProductGroupByIdQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveProductGroupByIdWithLowQualityPhotoQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveProductGroupByIdQueryResponse>> Handle(RetrieveProductGroupByIdWithLowQualityPhotoQuery request, CancellationToken cancellationToken)
    {
        // The group id is the only parameter the procedure receives, sent as an Int.
        List<SqlParameter> parameters = new()
        {
            new SqlParameter("@Id", SqlDbType.Int) { Value = request.Id },
        };
        // This handler has no failure branch: whatever RetrieveAsync returns goes into Success as
        // is, and any exception from the query reaches the caller.
        return Result<RetrieveProductGroupByIdQueryResponse>.Success(await dapperRepository.RetrieveAsync<RetrieveProductGroupByIdQueryResponse>("pos.ProductGroups_RetrieveLowResWithDictionary", parameters));
    }
}
