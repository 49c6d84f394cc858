/*
 * MediatR notification recording a user's log-in and its type; being an INotification, it returns
 * nothing and goes to every registered handler.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class LoggedInUserCommand : INotification
    {
        public int UserId { get; }
        public AppEnums.LogInType Type { get; }
        public DateTime LogInDateUtc { get; }

        public LoggedInUserCommand(int userId, AppEnums.LogInType type)
        {
            UserId = userId;
            Type = type;
            // The time is stamped with DateTime.UtcNow at construction, so its Kind is always Utc
            // and LoggedInUserCommandValidator's check passes.
            LogInDateUtc = DateTime.UtcNow;
        }
    }
}
