/*
 * Answers a liveness query with a successful result carrying the server's current local time, read
 * through DateTime.Now at the moment the request is handled.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

public class AliveQueryHandler : IRequestHandler<AliveQuery, IResult<AliveResponse>>
{
	public Task<IResult<AliveResponse>> Handle(AliveQuery request, CancellationToken cancellationToken)
	{
		return Result<AliveResponse>.SuccessAsync(new AliveResponse(DateTime.Now));
	}
}
