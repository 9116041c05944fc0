/*
 * Each click handler opens one proxy-tool dialog modally, with a load object built from the cached
 * settings. ShowDialog blocks until the dialog closes, so a Conf.Update that follows saves
 * whatever the dialog changed in the shared config objects.
 */
using System.Windows;
using EvnoTia.Configs;
using EvnoTia.Model;
using EvnoTia.Tools;
using EvnoTia.View;

namespace EvnoTia
{
    /// <summary>
    /// The program's main window: one tab per part (ESC panel, backup tasks, proxy tools).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // 代理: each proxy-tool window opens with its load object.
        private void TxtImport_Click(object sender, RoutedEventArgs e)
        {
            // Source 1 tags these proxies as TXT imports; SourceEnum names only the Url source, 2.
            new TXTImport(new ImportLoad { popTitle = "TXT导入", source = 1 }).ShowDialog();
        }

        private void UrlImport_Click(object sender, RoutedEventArgs e)
        {
            new UrlImport(new ImportLoad { popTitle = "Url导入", source = (int)SourceEnum.url, url = Conf.Metadata().url }).ShowDialog();
        }

        private void ProxyUsePaw_Click(object sender, RoutedEventArgs e)
        {
            // Conf.proxyUsePaw is the object inside the cached Config, so whatever the dialog
            // edits on it is what Conf.Update writes.
            new ProxyUsePaw(Conf.proxyUsePaw).ShowDialog();
            Conf.Update();
        }

        private void VerifySet_Click(object sender, RoutedEventArgs e)
        {
            // VerifySets is the config's own list, so the dialog works on the cached verify
            // entries themselves.
            new VerifySet(new VerifyLoad { popTitle = "验证设置", VerifySets = Conf.Metadata().verifies, YZtimeout = Conf.Metadata().YZtimeout, YZthreadCount = Conf.Metadata().YZthreadCount }).ShowDialog();
        }

        private void AddVerifyUrl_Click(object sender, RoutedEventArgs e)
        {
            // null goes in as the first argument along with the config's own verify list, which
            // the following Conf.Update saves.
            new AddVerifyUrl(null, Conf.Metadata().verifies).ShowDialog();
            Conf.Update();
        }

        private void Declaration_Click(object sender, RoutedEventArgs e)
        {
            new Declaration().ShowDialog();
        }
    }
}
