/*
 * MediatR request checking a user name and password, answered with a plain IResult that carries no
 * token or cookie.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class ValidateUserByPasswordCommand : IRequest<IResult>
    {
        public string UserName { get; }
        public string Password { get; }

        public ValidateUserByPasswordCommand(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
