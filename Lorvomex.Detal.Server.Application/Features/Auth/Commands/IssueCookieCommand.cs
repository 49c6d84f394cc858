/*
 * MediatR request that takes a user name and password and yields an IssueCookieCommandResponse
 * holding a ClaimsPrincipal; IssueCookieCommandValidator rejects empty values for both.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class IssueCookieCommand : IRequest<IResult<IssueCookieCommandResponse>>
    {
        public string UserName { get; }
        public string Password { get; }

        public IssueCookieCommand(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
