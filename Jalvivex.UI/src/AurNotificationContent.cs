/*
 * Notification content that adds an icon name, a time string and an icon brush to the base
 * NotificationContent.
 */
using Notifications.Wpf;

namespace Jalvivex.UI
{
    public class AurNotificationContent : NotificationContent
    {
        #region Properties

        public string Icon { get; set; }
        public string Time { get; set; }
        public object IconBrushColor { get; set; }
        #endregion
    }
}
