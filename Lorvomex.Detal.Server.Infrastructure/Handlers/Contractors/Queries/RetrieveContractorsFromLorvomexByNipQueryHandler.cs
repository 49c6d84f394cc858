/*
 * Finds contractors already held in the local database with a given NIP. It runs a stored
 * procedure through the Dapper repository and wraps the matching ContractorResponse rows in a
 * RetrieveContractorsFromLorvomexQueryResponse. The PESEL handler calls the same procedure, so
 * changes to its parameters affect both lookups.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries
{
    public class RetrieveContractorsFromLorvomexByNipQueryHandler : IRequestHandler<RetrieveContractorsFromLorvomexByNipQuery, IResult<RetrieveContractorsFromLorvomexQueryResponse>>
    {
        #region Fields

        private readonly DapperRepository dapperRepository;

        #endregion

        #region Constructor

        public RetrieveContractorsFromLorvomexByNipQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }

        #endregion

        #region Methods

        public async Task<IResult<RetrieveContractorsFromLorvomexQueryResponse>> Handle(RetrieveContractorsFromLorvomexByNipQuery request, CancellationToken cancellationToken)
        {
            // The NIP is passed as given, with no prefix; the PESEL lookup reuses this parameter
            // name with a "P:" prefix.
            List<SqlParameter> parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@Nip", SqlDbType.NVarChar) { Value = request.Nip });

            // The result is a list, so more than one matching row passes through as is.
            var result = await dapperRepository.RetrieveListAsync<ContractorResponse>("pos.RetrieveContractorsFromLorvomexQuery", parameters);

            // Unlike the filter and list handlers, this handler also reports an empty list as
            // NOT_FOUND.
            if (result == null || result.Count ==0)
            {
                return Result<RetrieveContractorsFromLorvomexQueryResponse>.Fail($"Could not find contractors with NIP {request.Nip}", ErrorCode.NOT_FOUND);
            }

           return Result<RetrieveContractorsFromLorvomexQueryResponse>.Success(new RetrieveContractorsFromLorvomexQueryResponse(result));
        }

        #endregion
    }

}
