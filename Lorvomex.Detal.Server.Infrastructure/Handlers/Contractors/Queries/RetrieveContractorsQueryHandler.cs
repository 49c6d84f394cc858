/*
 * Returns the rows produced by a parameterless stored procedure as ContractorResponse items, using
 * the Dapper repository's list call.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Domain.Contractors.Repositories;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries
{
	public class RetrieveContractorsQueryHandler : IRequestHandler<RetrieveContracotrsQuery, IResult<List<ContractorResponse>>>
	{

		private readonly DapperRepository dapperRepository;

		public RetrieveContractorsQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult<List<ContractorResponse>>> Handle(RetrieveContracotrsQuery request, CancellationToken cancellationToken)
		{

			// No parameters are sent, so any filtering or ordering is left to the procedure.
			var result = await dapperRepository.RetrieveListAsync<ContractorResponse>("pos.RetrieveContractorsQuery");

			// As in the filter handler, only null fails; an empty list comes back as a success.
			if (result == null)
			{
				return Result<List<ContractorResponse>>.Fail("Could not find any contractors", ErrorCode.NOT_FOUND);
			}

			return Result<List<ContractorResponse>>.Success(result);
		}
	}
}
