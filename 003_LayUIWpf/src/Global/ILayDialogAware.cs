using System;
using LayUI.Wpf.Enum;

namespace LayUI.Wpf.Global
{
    /// <summary>
    /// The view model of a dialog registered with LayDialog. It gets the parameters when the dialog
    /// opens and closes it by raising RequestClose with the result.
    /// </summary>
    public interface ILayDialogAware
    {
        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(ILayDialogParameter parameters);

        event Action<ILayDialogResult> RequestClose;
    }

    /// <summary>
    /// What a closed dialog hands to its callback: the button and any values it returns.
    /// </summary>
    public interface ILayDialogResult
    {
        ButtonResult Result { get; }

        ILayDialogParameter Parameters { get; }
    }

    public class LayDialogResult : ILayDialogResult
    {
        public ButtonResult Result { get; set; }

        /// <summary>
        /// Starts empty rather than null, so a callback can read a value the dialog did not set.
        /// </summary>
        public ILayDialogParameter Parameters { get; set; } = new LayDialogParameter();
    }
}
