using Jalvivex.UI.Interfaces;
using Notifications.Wpf;

namespace Jalvivex.UI.Notification
{
    /// <summary>
    /// Shows the content as a toast; it stays until it is clicked.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly NotificationManager _manager = new NotificationManager();

        public void Show(AurNotificationContent content)
        {
            _manager.Show(content);
        }
    }
}
