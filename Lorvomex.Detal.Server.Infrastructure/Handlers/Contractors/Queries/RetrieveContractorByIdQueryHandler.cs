/*
 * Fetches one contractor by numeric id and returns it in a success result, or a not-found failure
 * that names the id. The DapperRepository given to the constructor is the only dependency and runs
 * the query.
 */
#region

using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

#endregion

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries;

public class RetrieveContractorByIdQueryHandler : IRequestHandler<RetrieveContractorByIdQuery, IResult<ContractorResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveContractorByIdQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<ContractorResponse>> Handle(RetrieveContractorByIdQuery request, CancellationToken cancellationToken)
    {
        // The id is bound as an Int @Id parameter, built as a ready SqlParameter rather than
        // through the name, type and value overload.
        var parameters = new List<SqlParameter>().AddParameter(new SqlParameter("@Id", SqlDbType.Int) { Value = request.Id });

        ContractorResponse? contractor = await dapperRepository.RetrieveAsync<ContractorResponse?>(
            "pos.RetrieveContractorQuery",
            parameters);

        // Null means no row: for example, Id 42 yields the message "Could not find contractor with
        // Id 42" with ErrorCode.NOT_FOUND.
        if (contractor is null)
        {
            return Result<ContractorResponse>.Fail($"Could not find contractor with Id {request.Id}",ErrorCode.NOT_FOUND);

        }
        return Result<ContractorResponse>.Success(contractor);
    }
}
