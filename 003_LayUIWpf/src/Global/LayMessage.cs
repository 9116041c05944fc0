using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace LayUI.Wpf.Global
{
    /// <summary>
    /// Short notices that close by themselves after Delay seconds. They can be called from any
    /// thread: the notice is shown on the UI thread, and the caller does not wait for it.
    /// </summary>
    public static class LayMessage
    {
        public static void Success(string message, int Delay) => Show(message, Delay, Color.FromRgb(0x16, 0xB7, 0x77));

        public static void Error(string message, int Delay) => Show(message, Delay, Color.FromRgb(0xFF, 0x57, 0x22));

        public static void Warning(string message, int Delay) => Show(message, Delay, Color.FromRgb(0xFF, 0xB8, 0x00));

        public static void Default(string message, int Delay) => Show(message, Delay, Color.FromRgb(0x39, 0x3D, 0x49));

        private static void Show(string message, int delay, Color color)
        {
            var app = Application.Current;
            if (app == null) return;
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Centred on the main window once it is shown, else on the screen. It takes no focus
                // from the window the user works in.
                Window owner = app.MainWindow != null && app.MainWindow.IsLoaded ? app.MainWindow : null;
                var window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Owner = owner,
                    WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                    Content = new Border
                    {
                        Background = new SolidColorBrush(color),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(20, 10, 20, 10),
                        Child = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 }
                    }
                };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(delay) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    window.Close();
                };
                window.Show();
                timer.Start();
            }));
        }
    }
}
