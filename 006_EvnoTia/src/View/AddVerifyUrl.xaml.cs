using System.Collections.Generic;
using System.Windows;
using EvnoTia.Model;
using EvnoTia.Model.Tenant;
using EvnoTia.View.Tenant;
using EvnoTia.ViewModel.Tenant.Login;

namespace EvnoTia.View
{
    /// <summary>
    /// AddVerifyUrl.xaml 的交互逻辑
    /// </summary>
    public partial class AddVerifyUrl : Window
    {
        public AddVerifyUrl(Verify verify, List<Verify> list)
        {
            InitializeComponent();
            // Null verify means add mode; otherwise the dialog edits verify and prefills its
            // fields.
            if (verify == null)
            {
                PrimaryButton.Content = "添加";
                Title = "添加Url";
            }
            else
            {
                PrimaryButton.Content = "修改";
                Title = "修改Url";
                Url.Text = verify.Url;
                // Set before CheckHandle so that call sees the edited item's status.
                verifyHandle.CheckStatus = verify.CheckStatus;
                verifyHandle.CheckHandle();
            }
        }

        public void button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
