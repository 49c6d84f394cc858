/*
 * MediatR request that pairs an existing token with its refresh token and is answered with a new
 * pair and expiry in RefreshTokenCommandResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class RefreshTokenCommand : IRequest<IResult<RefreshTokenCommandResponse>>
    {
        public string Token { get; }
        public string RefreshToken { get; }
        /// <summary>
        /// RefreshTokenCommandValidator requires both values to be non-empty.
        /// </summary>
        public RefreshTokenCommand(string token, string refreshToken)
        {
            Token = token;
            RefreshToken = refreshToken;
        }
    }
}
