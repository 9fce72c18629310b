/*
 * Opens the progress window on a new STA background thread that runs its own dispatcher loop, and
 * closes it by invoking Close on that thread. Show closes any window already open before starting
 * the next one.
 */
using Jalvivex.UI.Interfaces;
using Jalvivex.UI.Material;
using Jalvivex.UI.ViewModel;
using System.Threading;
using System.Windows.Threading;

namespace Jalvivex.UI
{
    /// <summary>
    /// The progress window runs on a thread of its own, so the caller goes on while it shows.
    /// </summary>
    public class ProgressBar : IProgressBar
    {
        private ProgressWindow _window;

        public void Show(string title, string message)
        {
            Close();
            using (var shown = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    _window = new ProgressWindow { DataContext = new ProgressViewModel { Title = title, MessageText = message } };
                    // Closing the window stops Dispatcher.Run below, so the thread can end.
                    _window.Closed += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
                    _window.Show();
                    shown.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                // Blocks until _window is set and shown, so a Close right after Show finds it.
                shown.Wait();
            }
        }

        public void Close()
        {
            // The field is cleared first, so a second Close does nothing; Invoke blocks until the
            // window has closed on its own thread.
            var window = _window;
            _window = null;
            window?.Dispatcher.Invoke(window.Close);
        }
    }
}
