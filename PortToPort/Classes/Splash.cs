using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PortToPort.Classes
{
    /// <summary>
    /// A small start-up window on its own thread, so it stays drawn while the main thread loads.
    /// EndDisplay may be called any number of times and from any thread.
    /// </summary>
    internal static class Splash
    {
        private static Dispatcher _dispatcher;
        private static Window _window;
        private static TextBlock _message;

        public static void BeginDisplay()
        {
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _message = new TextBlock { Text = "Starting...", Margin = new Thickness(0, 8, 0, 0) };
                _window = new Window
                {
                    Content = new StackPanel
                    {
                        Margin = new Thickness(24),
                        Children = { new TextBlock { Text = "PortToPort", FontSize = 20 }, _message }
                    },
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = false,
                    Topmost = true
                };
                _window.Show();
                _dispatcher = Dispatcher.CurrentDispatcher;
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.Wait();
        }

        public static void Loading(string message)
        {
            _dispatcher?.InvokeAsync(() => _message.Text = message);
        }

        public static void EndDisplay()
        {
            // Only the first call finds the dispatcher; later calls do nothing.
            Dispatcher dispatcher = Interlocked.Exchange(ref _dispatcher, null);
            dispatcher?.InvokeAsync(() =>
            {
                _window.Close();
                dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            });
        }
    }
}
