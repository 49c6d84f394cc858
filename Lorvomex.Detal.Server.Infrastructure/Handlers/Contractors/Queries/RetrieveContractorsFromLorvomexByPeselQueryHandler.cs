/*
 * Finds contractors in the local database by PESEL through the same stored procedure the NIP
 * lookup uses. Only the value sent tells the two lookups apart. Matches are returned in a
 * RetrieveContractorsFromLorvomexQueryResponse, and a null or empty result gives NOT_FOUND.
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
    public class RetrieveContractorsFromLorvomexByPeselQueryHandler : IRequestHandler<RetrieveContractorsFromLorvomexByPeselQuery, IResult<RetrieveContractorsFromLorvomexQueryResponse>>
    {
        #region Fields

        private readonly DapperRepository dapperRepository;

        #endregion

        #region Constructor

        public RetrieveContractorsFromLorvomexByPeselQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }

        #endregion

        #region Methods


        public async Task<IResult<RetrieveContractorsFromLorvomexQueryResponse>> Handle(RetrieveContractorsFromLorvomexByPeselQuery request, CancellationToken cancellationToken)
        {
            // The PESEL goes into the @Nip parameter with a "P:" prefix, so a PESEL of 12345678901
            // is sent as "P:12345678901". Without the prefix, the value would reach the procedure
            // exactly as the NIP handler sends a NIP.
            List<SqlParameter> parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@Nip", SqlDbType.NVarChar) { Value = $"P:{request.Pesel}" });

            var result = await dapperRepository.RetrieveListAsync<ContractorResponse>("pos.RetrieveContractorsFromLorvomexQuery", parameters);

            // The failure message names the bare PESEL, not the prefixed value that was sent to
            // the procedure.
            if (result == null || result.Count == 0)
            {
                return Result<RetrieveContractorsFromLorvomexQueryResponse>.Fail($"Could not find contractors with PESEL {request.Pesel}", ErrorCode.NOT_FOUND);
            }

            return Result<RetrieveContractorsFromLorvomexQueryResponse>.Success(new RetrieveContractorsFromLorvomexQueryResponse(result));
        }

        #endregion
    }

}
