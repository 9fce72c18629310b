// Stand-in of the Notifications.Wpf toast library, which no package registry here serves: the
// content class Jalvivex.UI derives from and a manager that shows it as a small toast window.
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public class NotificationContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class NotificationManager
    {
        /// <summary>
        /// Shows the toast on a thread of its own in the bottom right corner of the screen; it closes
        /// when clicked.
        /// </summary>
        public void Show(NotificationContent content)
        {
            var thread = new Thread(() =>
            {
                var text = new StackPanel { Margin = new Thickness(12) };
                text.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold });
                text.Children.Add(new TextBlock { Text = content.Message, TextWrapping = TextWrapping.Wrap });
                var toast = new Window
                {
                    Content = text,
                    Width = 320,
                    SizeToContent = SizeToContent.Height,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Left = SystemParameters.WorkArea.Right - 330,
                    Top = SystemParameters.WorkArea.Bottom - 150
                };
                toast.MouseLeftButtonUp += (s, e) => toast.Close();
                toast.Closed += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
                toast.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
