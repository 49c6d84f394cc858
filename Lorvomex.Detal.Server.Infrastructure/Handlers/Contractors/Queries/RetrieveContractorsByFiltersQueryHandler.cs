/*
 * Looks up contractors that match a sort option and a search phrase. It runs a stored procedure
 * through the Dapper repository, and each row comes back as a ContractorResponse.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries
{
	internal class RetrieveContractorsByFiltersQueryHandler : IRequestHandler<RetrieveContractorsByFiltersQuery, IResult<List<ContractorResponse>>>
	{
		#region Fields

		private readonly DapperRepository dapperRepository;

		#endregion

		#region Contructor

		public RetrieveContractorsByFiltersQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		#endregion

		#region Methods

		public async Task<IResult<List<ContractorResponse>>> Handle(RetrieveContractorsByFiltersQuery request, CancellationToken cancellationToken)
		{

			// Sorting is passed as an int and the phrase as NVARCHAR; the procedure decides how
			// they filter and order the rows.
			List<SqlParameter> parameters = new List<SqlParameter>()
				.AddParameter(new SqlParameter("@Sorting", SqlDbType.Int) { Value = request.Sorting, })
				.AddParameter(new SqlParameter("@SearchingPhrase", SqlDbType.NVarChar) { Value = request.SearchingPhrase });

			// The repository's generic list call maps each row to a ContractorResponse.
			var result = await dapperRepository.RetrieveListAsync<ContractorResponse>("pos.Contractors_RetrieveByFiltersQuery", parameters);

			// Only a null result counts as a failure; an empty list is returned as a success with
			// no items.
			if (result == null)
			{
				return Result<List<ContractorResponse>>.Fail("Could not find any contractors", ErrorCode.NOT_FOUND);
			}

			return Result<List<ContractorResponse>>.Success(result);
		}

		#endregion

	}
}
