/*
 * Returns the labels read by a stored procedure, each reduced to id, type, name, DPI, height and
 * width for the response.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;

using Lorvomex.Detal.DataAccess.Repositories;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries
{
	public class RetrieveAllLabelsQueryHandler : IRequestHandler<RetrieveAllLabelsQuery, IResult<RetrieveAllLabelsQuery.Response>>
	{
		private readonly DapperRepository dapperRepository;

		public RetrieveAllLabelsQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult<RetrieveAllLabelsQuery.Response>> Handle(RetrieveAllLabelsQuery request, CancellationToken cancellationToken)
		{
			// The procedure is called without parameters, so every request reads the same set of
			// labels.
			var labels = await this.dapperRepository.RetrieveListAsync<Label>("pos.Labels_RetrieveAll");

			// GetValueOrDefault turns a label whose Id is null into Id 0 in the response, so such
			// labels cannot be told apart by id.
			var response = new RetrieveAllLabelsQuery.Response(labels
				.Select(l => new RetrieveAllLabelsQuery.Response.Label(l.Id.GetValueOrDefault(), l.TypeOfLabel, l.Name, l.Dpi, l.Height, l.Width)).ToList());

			return Result<RetrieveAllLabelsQuery.Response>.Success(response);
		}
	}
}
