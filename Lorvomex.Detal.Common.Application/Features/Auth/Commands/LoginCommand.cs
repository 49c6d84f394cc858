/*
 * Immutable MediatR request bundling user name, password and workstation id for a login, answered
 * with a non-generic IResult; all three are fixed by the constructor and cannot change afterwards.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Auth.Commands
{
    public class LoginCommand : IRequest<IResult>
    {
        public string UserName { get; }
        public string Password { get; }

        public int WorkstationId { get; }

        public LoginCommand(string userName, string password, int workstationId)
        {
            UserName = userName;
            Password = password;
            WorkstationId = workstationId;
        }
    }
}
