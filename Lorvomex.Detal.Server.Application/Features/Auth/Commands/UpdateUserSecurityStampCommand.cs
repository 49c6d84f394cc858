/*
 * MediatR notification carrying only a user id, published to update that user's security stamp; it
 * returns nothing.
 */
using MediatR;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class UpdateUserSecurityStampCommand : INotification
    {
        public int UserId { get; }

        public UpdateUserSecurityStampCommand(int userId)
        {
            UserId = userId;
        }
    }
}
