/*
 * Loads departments through a stored procedure and maps each returned row to the response's
 * Department shape, keeping Id, Code and Name.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

using Lorvomex.Detal.DataAccess.Repositories;

using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries
{
	public class RetrieveAllDepartmentsQueryHandler : IRequestHandler<RetrieveAllDepartmentsQuery, IResult<RetrieveAllDepartmentsQueryReponse>>
	{
		private readonly DapperRepository dapperRepository;

		public RetrieveAllDepartmentsQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult<RetrieveAllDepartmentsQueryReponse>> Handle(RetrieveAllDepartmentsQuery request, CancellationToken cancellationToken)
		{
			// No parameters are passed to the procedure, so the result does not depend on anything
			// in the request.
			var departments = await this.dapperRepository.RetrieveListAsync<RetrieveAllDepartmentsQueryDto>("pos.RetrieveAllDepartmentsQuery");

			// If the repository returns null, the null-conditional passes null into the response
			// instead of an empty list. An empty result gives an empty list.
			var response = new RetrieveAllDepartmentsQueryReponse(departments?.Select(x => new RetrieveAllDepartmentsQueryReponse.Department
			{
				Id = x.Id,
				Code = x.Code,
				Name = x.Name
			})
			.ToList());

			return await Result<RetrieveAllDepartmentsQueryReponse>.SuccessAsync(response);
		}
	}
}
