/*
 * Looks up a contractor by client card number through a stored procedure and returns it in a
 * result, or a failure when nothing comes back. As a MediatR request handler, it is resolved with
 * its DapperRepository and Handle runs once per RetrieveContractorByClientCardQuery.
 */
#region

using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using MediatR;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

#endregion

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries;

public class RetrieveContractorByClientCardQueryHandler : IRequestHandler<RetrieveContractorByClientCardQuery, IResult<ContractorResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveContractorByClientCardQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<ContractorResponse>> Handle(RetrieveContractorByClientCardQuery request, CancellationToken cancellationToken)
    {
        // The card number is bound as an NVarChar @CardNumber parameter, and the procedure's
        // output is mapped straight to ContractorResponse.
        ContractorResponse? result = await dapperRepository.ExecuteProcedureAsync<ContractorResponse?>(
            "pos.Contractors_RetrieveByClientCard",
            new List<SqlParameter>()
                .AddParameter("@CardNumber", SqlDbType.NVarChar, request.CardNumber));

        // A null mapping means no contractor matched, and the failure then carries only an error
        // code with no message text.
        if(result is null)
        {
            return Result<ContractorResponse>.Fail(ErrorCode.CONTRACTOR_OBJECT_NOT_FOUND);
        }

        return Result<ContractorResponse>.Success(result);       
    }
}
