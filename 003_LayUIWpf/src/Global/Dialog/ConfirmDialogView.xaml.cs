/*
 * Holds the confirm dialog's view and extension methods that register it and open it with text
 * parameters. Registration stores the view and its view model under the key "ConfirmDialog", which
 * both show methods then open. The parameter keys Message, Title and ConfirmButtonText must match
 * the names ConfirmDialogViewModel reads in OnDialogOpened. RegisterConfirmDialog has to run
 * before either show method so the key resolves.
 */
using LayUI.Wpf.Controls;
using LayUI.Wpf.Enum;
using System.Windows.Controls;

namespace LayUI.Wpf.Global.Dialog
{
    /// <summary>
    /// ConfirmDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmDialogView : UserControl
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
        }
    }

    public static class ConfirmDialogExtensions
    {
        public static void RegisterConfirmDialog(this LayDialog dialog)
        {
            // This key must stay identical to the one passed in ShowConfirm and ShowConfirmDialog.
            LayDialog.RegisterDialog<ConfirmDialogView, ConfirmDialogViewModel>("ConfirmDialog");
        }


        // 全局对话框服务

        // 无回调版本
        public static void ShowConfirm(this LayDialog dialog, string message, string? title = default, string? confirmText = default, string token = null)
        {
            LayDialogParameter parameters = new LayDialogParameter();
            parameters.Add("Message", message);
            // A null title or button text is left out of the parameters, so the view model keeps
            // its defaults "提示" and "确认".
            if (title is not null) parameters.Add("Title", title);
            if (confirmText is not null) parameters.Add("ConfirmButtonText", confirmText);
            LayDialog.Show("ConfirmDialog", parameters, token);
        }

        public static void ShowConfirmDialog(this LayDialog dialog, string message, string? title = default, string? confirmText = default, string token = null)
        {
            LayDialogParameter parameters = new LayDialogParameter();
            parameters.Add("Message", message);
            if (title is not null) parameters.Add("Title", title);
            if (confirmText is not null) parameters.Add("ConfirmButtonText", confirmText);
            // The only difference from ShowConfirm is that this calls LayDialog.ShowDialog instead
            // of LayDialog.Show; the parameters are built the same way.
            LayDialog.ShowDialog("ConfirmDialog", parameters, token);
        }
    }
}
