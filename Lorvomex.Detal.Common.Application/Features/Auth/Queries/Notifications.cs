/*
 * Two empty MediatR notifications, one for login and one for logout, carrying no data, so handlers
 * react to the type alone.
 */
using MediatR;

namespace Lorvomex.Detal.Common.Application.Features.Auth.Queries
{
    public class LoginNotification : INotification
    {
    }

    public class LogoutNotification : INotification
    {
    }
}
