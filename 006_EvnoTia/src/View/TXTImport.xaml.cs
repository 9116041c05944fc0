/*
 * Adds one proxy address typed by the user. The IP must be non-empty and pass
 * MongoDBHelper.checkIP, and the port must parse as a whole number in range; only then is it
 * stored with MongoDBHelper.AddProxyIP, passing 1 as the third value.
 */
using System.Windows;
using EvnoTia.Dao;
using EvnoTia.Model;

namespace EvnoTia.View
{
    /// <summary>
    /// TXTImport.xaml 的交互逻辑
    /// </summary>
    public partial class TXTImport : Window
    {
        public TXTImport(ImportLoad data)
        {
            InitializeComponent();
            this.Ip.Text = "";
            this.Port.Text = "";
        }


        public void LayButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Ip.Text == "")
            {
                MyMessageBox.ShowDialog("IP地址不能为空");
                return;
            }
            if (!MongoDBHelper.checkIP(this.Ip.Text))
            {
                MyMessageBox.ShowDialog("IP地址格式不合法");
                return;
            }
            // Only a port from 1 to 65535 is added.
            if (!int.TryParse(this.Port.Text, out int port) || port < 1 || port > 65535)
            {
                MyMessageBox.ShowDialog("端口格式不合法");
                return;
            }
            // Each failed check above shows a modal message and returns, keeping the window open
            // so the input can be corrected.
            MongoDBHelper.AddProxyIP(this.Ip.Text, port, 1);
            this.Close();
        }
    }
}
