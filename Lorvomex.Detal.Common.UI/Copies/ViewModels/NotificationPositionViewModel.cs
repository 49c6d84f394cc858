/*
 * Plain data for one notification. Its date is stored as text and is never parsed here.
 */
using Lorvomex.Detal.Common.UI.Pages;

namespace Lorvomex.Detal.Common.UI.ViewModels
{
    public class NotificationPositionViewModel
    {
		public int NotificationId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string NotificationDate { get; set; }
		public NotificationType Type { get; set; }

    }
}
