/*
 * Result of RefreshTokenCommand, field for field the same as IssueTokenCommandResponse but a
 * separate type.
 */
namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class RefreshTokenCommandResponse
    {
        public string Token { get; init; }
        public string RefreshToken { get; init; }
        public DateTime ExpireDateUtc { get; init; }
    }
}
