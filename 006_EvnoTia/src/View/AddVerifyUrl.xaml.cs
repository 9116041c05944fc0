/*
 * Adds a new Verify to a list the caller supplies, or edits an existing Verify in place, depending
 * on whether one is passed in. The dialog changes the caller's list or object directly when the
 * button is clicked, then closes itself.
 */
using System.Collections.Generic;
using System.Windows;
using EvnoTia.Model;

namespace EvnoTia.View
{
    /// <summary>
    /// AddVerifyUrl.xaml 的交互逻辑
    /// </summary>
    public partial class AddVerifyUrl : Window
    {
        private readonly Verify verify;
        private readonly List<Verify> list;

        /// <summary>
        /// A null verify puts the dialog in add mode; otherwise its fields are filled from the
        /// given object. The list is only changed in add mode.
        /// </summary>
        public AddVerifyUrl(Verify verify, List<Verify> list)
        {
            InitializeComponent();
            this.verify = verify;
            this.list = list;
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
                verifyHandle.CheckStatus = verify.CheckStatus;
                verifyHandle.CheckHandle();
            }
        }

        public void button_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only input is rejected and the window stays open, so nothing is
            // changed.
            if (string.IsNullOrWhiteSpace(Url.Text))
            {
                MyMessageBox.ShowDialog("验证Url不能为空");
                return;
            }
            if (verify == null)
            {
                list.Add(new Verify { Url = Url.Text, CheckStatus = verifyHandle.CheckStatus });
            }
            else
            {
                // Edits are written to the passed object itself, so the caller sees them without
                // any return value.
                verify.Url = Url.Text;
                verify.CheckStatus = verifyHandle.CheckStatus;
            }
            this.Close();
        }
    }
}
