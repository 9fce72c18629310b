/*
 * Gives the UI services behind IViewManager, creating each one on first access and reusing it
 * afterwards.
 */
using Jalvivex.UI.Interfaces;

namespace Jalvivex.UI.Services
{
    public class JalvivexViewManager : IViewManager
    {
        private IProgressBar _progressBar;
        private INotificationService _notification;
        private ILoyalty _loyalty;
        /// <summary>
        /// The ?? assignment builds the instance only while the field is null.
        /// </summary>
        public IProgressBar ProgressBar => _progressBar ?? (_progressBar = new ProgressBar());

        public INotificationService Notification => _notification ?? (_notification = new UI.Notification.NotificationService());
        public ILoyalty Loyalty => _loyalty ?? (_loyalty = new Loyalty());
    }
}
