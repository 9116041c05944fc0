/*
 * Supplies the confirm dialog's title, message and button text, and closes the dialog with a Yes
 * result when confirm is pressed. OnDialogOpened copies in only the parameters that are non-null,
 * so missing ones keep the property defaults. Closing always goes through RequestClose, and
 * CanCloseDialog never blocks it.
 */
using LayUI.Wpf.Controls;
using LayUI.Wpf.Enum;
using System;
using System.Windows.Input;

namespace LayUI.Wpf.Global.Dialog
{
    public class ConfirmDialogViewModel : ILayDialogAware
    {
        public string Message { get; set; }
        public ICommand ConfirmCommand { get; }
        public string Title { get; set; } = "提示";
        public string ConfirmButtonText { get; set; } = "确认";
        public ConfirmDialogViewModel()
        {
            // With no subscriber on RequestClose, the null-conditional call makes clicking confirm
            // do nothing.
            ConfirmCommand = new RelayCommand(() =>
            {
                RequestClose?.Invoke(new LayDialogResult
                {
                    Result = ButtonResult.Yes
                });
            });
        }

        // 实现 ILayDialogAware 接口方法
        public bool CanCloseDialog() => true; // 允许关闭对话框
        public void OnDialogClosed() { } // 对话框关闭时的逻辑
        public void OnDialogOpened(ILayDialogParameter parameters) // 对话框打开时接收参数
        {
            // A null value keeps the default title, and the same rule applies to the message and
            // button text below.
            string title = parameters.GetValue<string>("Title");
            if (title is not null) Title = title;

            string message = parameters.GetValue<string>("Message");
            if (message is not null) Message = message;

            string confirmButtonText = parameters.GetValue<string>("ConfirmButtonText");
            if (confirmButtonText is not null) ConfirmButtonText = confirmButtonText;
        }

        // 实现 RequestClose 事件
        public event Action<ILayDialogResult> RequestClose;
    }
}
