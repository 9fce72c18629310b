using Jalvivex.UI;
using Jalvivex.UI.Interfaces;
using Jalvivex.UI.Services;

namespace UDSGame.IIKO.UI
{
    /// <summary>
    /// The pre-bill's dialogs, all through one view manager.
    /// </summary>
    public static class UDSViewManager
    {
        private static readonly IViewManager viewManager = new JalvivexViewManager();

        /// <summary>
        /// The code the cashier typed; a phone comes back without its +7, which the pre-bill puts
        /// before any code longer than 8 characters. "" when cancelled.
        /// </summary>
        public static string ShowNumPadWindow()
        {
            var code = viewManager.Loyalty.GetClientCode();
            return code.StartsWith("+7") ? code.Substring(2) : code;
        }

        public static void ShowProgress(string title, string message) => viewManager.ProgressBar.Show(title, message);

        public static void CloseProgress() => viewManager.ProgressBar.Close();

        public static void ShowMessage(string message, string title) =>
            viewManager.Notification.Show(new AurNotificationContent { Title = title, Message = message });
    }
}
