/*
 * Returns every workstation as one response list. All Workstation rows are loaded through the
 * repository, AutoMapper maps each into the response's nested Workstation type, and the list is
 * wrapped in a success result that is returned even when there are no rows.
 */
using MediatR;
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Queries
{
	public class RetrieveAllWorkstationsQueryHandler : IRequestHandler<RetrieveAllWorkstationsQuery, IResult<RetrieveAllWorkstationsQueryResponse>>
	{
		private readonly DapperRepository dapperRepository;
		private readonly IMapper mapper;

		public RetrieveAllWorkstationsQueryHandler(DapperRepository dapperRepository, IMapper mapper)
		{
			this.dapperRepository = dapperRepository;
			this.mapper = mapper;
		}

		public async Task<IResult<RetrieveAllWorkstationsQueryResponse>> Handle(RetrieveAllWorkstationsQuery request, CancellationToken cancellationToken)
		{
			// A null list from the repository is replaced by an empty collection, so the Select
			// never runs on null and the response holds an empty list.
			var result = (await dapperRepository.RetrieveListAsync<Workstation>() ?? [])
				.Select(x => mapper.Map<RetrieveAllWorkstationsQueryResponse.Workstation>(x));

			// ToList forces the deferred Select here, so every row is mapped before the response
			// is built.
			return Result<RetrieveAllWorkstationsQueryResponse>
				.Success(new RetrieveAllWorkstationsQueryResponse(result.ToList()));
		}
	}
}
