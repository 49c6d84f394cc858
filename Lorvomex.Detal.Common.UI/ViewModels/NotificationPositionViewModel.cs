/*
 * Holds the title, date, description and type of one notification entry.
 */
using Lorvomex.Detal.Common.UI.Pages;

namespace Lorvomex.Detal.Common.UI.ViewModels
{
    public class NotificationPositionViewModel
    {
        public string Title { get; set; }
        public DateTime NotificationDate { get; set; }
        public string Description { get; set; }
        public NotificationType Type { get; set; }
    }
}
