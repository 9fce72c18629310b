namespace Jalvivex.UI.Interfaces
{
    public interface IViewManager
    {
        IProgressBar ProgressBar { get; }
        INotificationService Notification { get; }
        ILoyalty Loyalty { get; }
    }

    public interface IProgressBar
    {
        /// <summary>
        /// Shows the progress window in place of an open one, without blocking.
        /// </summary>
        void Show(string title, string message);
        void Close();
    }

    public interface INotificationService
    {
        void Show(AurNotificationContent content);
    }

    public interface ILoyalty
    {
        /// <summary>
        /// Asks for the client's code or phone; "" when cancelled.
        /// </summary>
        string GetClientCode();
    }
}
