/*
 * Imports proxy addresses from an address kept in the configuration, and clears addresses imported
 * that way. The constructor fills APIurl with the local API address built from ListeningPort.
 * addIP either records a value without "://" in the urlImport list, or downloads the text, turns
 * its separators into lines and hands them to HttpRepository.ReadTxt, whose counts it returns.
 * Clearing asks for confirmation and deletes through MongoDBHelper with the url source code.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using EvnoTia.Configs;
using EvnoTia.Dao;
using EvnoTia.Model;
using EvnoTia.Tools;

namespace EvnoTia.View
{
    /// <summary>
    /// UrlImport.xaml 的交互逻辑
    /// </summary>
    public partial class UrlImport : Window
    {
        public UrlImport(ImportLoad data)
        {
            InitializeComponent();
            this.APIurl.Text = $"http://127.0.0.1:{Conf.Metadata().ListeningPort}/api/proxy/get";
        }
        /// <summary>
        /// 点击确定获取第三方API地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void IpmortButton_Click(object sender, RoutedEventArgs e)
        {
            // The address comes from Conf.Metadata().url; only a null result, which addIP returns
            // after showing the error, keeps the window open.
            string url = Conf.Metadata().url.ToString();
            if (addIP(url, (int)SourceEnum.url) == null)
                return;
            MyMessageBox.ShowDialog("保存成功");
            this.Close();
        }
        /// <summary>
        /// 点击清空按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The question is non-modal, so this returns at once; deletion happens later, and only
            // when the Yes button raises "Yes".
            MyMessageBoxCan.Show("确定要清空 Url http|https 导入的IP地址吗", (a, b) =>
                {
                    if (b.Result == "Yes")
                    {
                        MongoDBHelper.deleteUrlImportIP((int)SourceEnum.url);
                    }
                }
                );
        }
        /// <summary>
        /// 添加IP信息
        /// </summary>
        /// <param name="url">Url链接</param>
        /// <param name="source">内容</param>
        /// <returns></returns>
        public List<int> addIP(string url, int source)
        {
            // Three zeros are returned when url lacks "://"; on an exception the error is shown and
            // null is returned.
            List<int> counts = new List<int>() { 0, 0, 0 };
            string str;
            try
            {
                // For example "abc" has no "://", so it is not fetched but added to the
                // configuration by updateUrlImport.
                if (url.IndexOf("://") == -1)
                {
                    updateUrlImport(url, source);
                    return counts;
                }
                using HttpClient httpclient = new HttpClient();
                httpclient.Timeout = TimeSpan.FromMilliseconds(10000);//10s
                using HttpResponseMessage resp = httpclient.GetAsync(url).GetAwaiter().GetResult();
                resp.EnsureSuccessStatusCode();
                using (HttpContent httpContent = resp.Content)
                {
                    str = httpContent.ReadAsStringAsync().GetAwaiter().GetResult();
                    // Every splitStr character becomes a line break and carriage returns are then
                    // dropped: with ";" in splitStr, "a;b\r\n" becomes "a\nb\n".
                    foreach (char item in Conf.Metadata().splitStr)
                    {
                        str = str.Replace(item, '\n');
                    }
                    str = str.Replace("\r", "");
                    // Replaces the two-character text backslash-s, not whitespace, with a space.
                    str = str.Replace("\\s", " ");
                    Debug.WriteLine(str);
                    HttpRepository repository = new HttpRepository();
                    // A trailing newline or adjacent separators yield empty entries in lines.
                    string[] lines = str.Split('\n');

                    counts = repository.ReadTxt(source, lines);

                }
            }
            catch (System.Exception e)
            {
                Debug.WriteLine(e.Message);
                MyMessageBox.ShowDialog(e.Message);
                return null;
            }
            return counts;
        }
        /// <summary>
        /// 更新地址信息
        /// </summary>
        /// <param name="url"></param>
        /// <param name="source"></param>
        public void updateUrlImport(string url, int source)
        {
            // Urls are matched exactly, so an address already listed is not added again and the
            // configuration is written only when an entry is added.
            UrlImportConf? u = Conf.Metadata().urlImport.Find(a => a.Url == url);
            if (u != null)
            {
                return;
            }
            Conf.Metadata().urlImport.Add(new UrlImportConf() { Name = "API地址", Url = url, LastTime = null });
            Conf.Update();
        }
        public void APIlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the local API address through the shell, which hands it to the default
            // browser.
            Process.Start(new ProcessStartInfo { FileName = $"http://127.0.0.1:{Conf.Metadata().ListeningPort}/api/proxy/get", UseShellExecute = true });
        }
        public void APIlink_MouseEnter(object sender, MouseEventArgs e)
        {
            APIlink.Foreground = System.Windows.Media.Brushes.Orange;
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }
        public void APIlink_MouseLeave(object sender, MouseEventArgs e)
        {
            APIlink.Foreground = System.Windows.Media.Brushes.Blue;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
