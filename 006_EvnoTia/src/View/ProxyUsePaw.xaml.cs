using System.Windows;
using EvnoTia.Model;

namespace EvnoTia.View
{
    /// <summary>
    /// ProxyUsePaw.xaml 的交互逻辑
    /// </summary>
    public partial class ProxyUsePaw : Window
    {
        public ProxyUsePaw(ProxyUsePawLoad data)
        {
            InitializeComponent();
            this.Pass.Password = data.Password;
            this.User.Text = data.User;
        }



        /// <summary>
        /// 保存点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveData_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-blank before either is stored, so the saved login is never
            // half updated.
            if (string.IsNullOrWhiteSpace(this.User.Text))
            {
                MyMessageBox.ShowDialog("账户不能为空");
                return;
            }
            if (string.IsNullOrWhiteSpace(this.Pass.Password))
            {
                MyMessageBox.ShowDialog("密码不能为空");
                return;
            }

            // These writes change the in-memory configuration; the main window saves it with
            // Conf.Update after this window closes.
            Configs.Conf.proxyUsePaw.User = this.User.Text;
            Configs.Conf.proxyUsePaw.Password = this.Pass.Password;
            MyMessageBox.ShowDialog("保存成功");
            this.Close();


        }
    }
}
