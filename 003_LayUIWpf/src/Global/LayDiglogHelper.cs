using System;
using System.Windows;
using LayUI.Wpf.Enum;

namespace LayUI.Wpf.Global
{
    /// <summary>
    /// Modal message boxes on CustomMessageBox. They can be called from any thread: the box is shown
    /// on the UI thread and the caller waits until it is closed.
    /// </summary>
    public static class LayDiglogHelper
    {
        /// <summary>
        /// A confirmation with OK and Cancel. The callback runs on the UI thread and gets
        /// ButtonResult.OK for OK; Cancel or closing the box gives ButtonResult.Cancel.
        /// </summary>
        public static void ShowDialog(string message, Action<ILayDialogResult> callback)
        {
            OnUiThread(() =>
            {
                bool? ok = LayUI.Wpf.MessageBox.CustomMessageBox.Show(message, "提示", MessageBoxButton.OKCancel);
                callback?.Invoke(new LayDialogResult { Result = ok == true ? ButtonResult.OK : ButtonResult.Cancel });
            });
        }

        /// <summary>
        /// A notice with an OK button only.
        /// </summary>
        public static void ShowDialog(string message, string title = "提示")
        {
            OnUiThread(() => LayUI.Wpf.MessageBox.CustomMessageBox.Show(message, title));
        }

        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }
    }
}
