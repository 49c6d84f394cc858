/*
 * Checks whether a workstation exists for a given machine name. It runs a stored procedure through
 * the Dapper repository and returns a bare success when a row comes back, or a NOT_FOUND failure
 * when the result is null.
 */
using System.Data.SqlClient;
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Queries
{
	public class IsWorkstationExistByMachineNameQueryHandler : IRequestHandler<IsWorkstationExistByMachineNameQuery, IResult>
	{
		private readonly DapperRepository dapperRepository;

		public IsWorkstationExistByMachineNameQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult> Handle(IsWorkstationExistByMachineNameQuery request, CancellationToken cancellationToken)
		{
			// The single parameter is typed NVarChar and carries the machine name from the query
			// unchanged.
			var parameters = new List<SqlParameter>()
				.AddParameter(new SqlParameter("MachineName", System.Data.SqlDbType.NVarChar) { Value = request.MachineName });

			var result = await dapperRepository.RetrieveAsync<Workstation>("pos.Workstations_RetrieveByMachineName", parameters);

			// Only existence is reported, so the retrieved row's fields are dropped and the
			// success carries no data.
			return result != null ? Result.Success() : Result.Fail(ErrorCode.NOT_FOUND);
		}
	}
}
