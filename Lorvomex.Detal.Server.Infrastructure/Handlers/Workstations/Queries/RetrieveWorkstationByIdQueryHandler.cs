/*
 * Looks up a single workstation by Id through the repository. It returns the workstation's Id and
 * machine name, or a NOT_FOUND failure when no row comes back.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Queries
{
	public class RetrieveWorkstationByIdQueryHandler : IRequestHandler<RetrieveWorkstationByIdQuery, IResult<RetrieveWorkstationByIdQueryResponse>>
	{
		private readonly DapperRepository dapperRepository;

		public RetrieveWorkstationByIdQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult<RetrieveWorkstationByIdQueryResponse>> Handle(RetrieveWorkstationByIdQuery request, CancellationToken cancellationToken)
		{
			// The request Id goes straight to the repository's by-Id retrieval, and a null row is
			// the only failure path.
			var result = await dapperRepository.RetrieveAsync<Workstation>(request.Id);
			if (result == null)
			{
				return Result<RetrieveWorkstationByIdQueryResponse>.Fail(ErrorCode.NOT_FOUND);
			}

			// The row's Id is read through its Value property, so that Id must be set for the
			// response to be built.
			return Result<RetrieveWorkstationByIdQueryResponse>.Success(
				new RetrieveWorkstationByIdQueryResponse()
				{
					Id = result.Id.Value,
					MachineName = result.MachineName
				}
			);
		}
	}
}
