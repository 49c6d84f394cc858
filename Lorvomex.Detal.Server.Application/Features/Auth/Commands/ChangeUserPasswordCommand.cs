/*
 * MediatR request carrying the current and the new password, answered with a plain IResult; it
 * names no user.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class ChangeUserPasswordCommand : IRequest<IResult>
    {
        public string CurrentPassword { get; init; }
        public string NewPassword { get; init; }
    }
}
