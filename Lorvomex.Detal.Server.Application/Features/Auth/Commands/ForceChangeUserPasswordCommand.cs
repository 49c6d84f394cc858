/*
 * MediatR request that sets a new password for the user given by id, answered with a plain
 * IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class ForceChangeUserPasswordCommand : IRequest<IResult>
    {
        public int UserId { get; }
        public string NewPassword { get; init; }

        /// <summary>
        /// UserId is fixed here, and NewPassword is set through an object initializer.
        /// </summary>
        public ForceChangeUserPasswordCommand(int userId)
        {
            UserId = userId;
        }
    }
}
