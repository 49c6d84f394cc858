/*
 * Handles a keep-alive ping. It identifies the calling user, refreshes that user's session in the
 * session store, and replies with the server's current time.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;

using System;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries
{
	public class PingQueryHandler : IRequestHandler<PingQuery, IResult<PongResponse>>
	{
		private readonly ICurrentAppUserService currentAppUserService;

		private readonly IUserSessionStore sessionStore;

		public PingQueryHandler(ICurrentAppUserService currentAppUserService, IUserSessionStore sessionStore)
		{
			this.currentAppUserService = currentAppUserService;

			this.sessionStore = sessionStore;
		}

		public async Task<IResult<PongResponse>> Handle(PingQuery request, CancellationToken cancellationToken)
		{
			var currentUser = this.currentAppUserService.User();

			if (currentUser is null)
			{
				return Result<PongResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
			}

			// The refresh is given the user's Id together with the session Sid. A false result
			// means the session was not stored, and it is returned as a failure instead of a pong.
			bool res = await this.sessionStore.RefreshSessionAsync(currentUser.Id, currentUser.Sid);

			if (!res)
			{
				return Result<PongResponse>.Fail("An error has occurred during saving user session. User session could not be stored", ErrorCode.AUTH_FAILED_SESSION_SAVING);
			}

			// DateTime.Now is the server's local time, not UTC.
			return Result<PongResponse>.Success(new PongResponse(DateTime.Now));
		}
	}
}
