/*
 * Starts the WPF application by running the base startup handling first, then creating and showing
 * a new main window.
 */
using log4net;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Windows;
using EvnoTia.Model;

namespace EvnoTia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
