/*
 * MediatR notification naming one user and one Sid, so a single token entry can be targeted
 * instead of all of them.
 */
using MediatR;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class RevokeTokenCommand : INotification
    {
        public int UserId { get; }
        public Guid Sid { get; }
        public RevokeTokenCommand(int userId, Guid sid)
        {
            UserId = userId;
            Sid = sid;
        }
    }
}
