/*
 * Notification severities numbered from 1: Error is 1, Warning 2 and Information 3.
 */
namespace Lorvomex.Detal.Common.UI.Pages
{
    public enum NotificationType { Error=1, Warning, Information  }
}
