/*
 * MediatR notification carrying only a user id, published to revoke all of that user's tokens; it
 * returns nothing.
 */
using MediatR;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class RevokeAllTokensCommand : INotification
    {
        public int UserId { get; }
        public RevokeAllTokensCommand(int userId)
        {
            UserId = userId;
        }
    }
}
