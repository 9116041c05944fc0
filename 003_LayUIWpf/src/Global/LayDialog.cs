using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using LayUI.Wpf.Enum;

namespace LayUI.Wpf.Global
{
    /// <summary>
    /// Shows dialogs registered by name. A shown dialog is a window holding a new instance of the
    /// registered view, with a new instance of the registered view model as its DataContext.
    /// The class is not static so that extension methods (ConfirmDialogExtensions) can hang on it.
    /// </summary>
    public class LayDialog
    {
        private static readonly Dictionary<string, (Type View, Type ViewModel)> _dialogs = new Dictionary<string, (Type View, Type ViewModel)>();

        /// <summary>
        /// Registering a name again replaces the earlier registration.
        /// </summary>
        public static void RegisterDialog<TView, TViewModel>(string name)
            where TView : FrameworkElement
            where TViewModel : ILayDialogAware
        {
            _dialogs[name] = (typeof(TView), typeof(TViewModel));
        }

        /// <summary>
        /// Modeless: returns at once. The token names the window that owns the dialog (see FindOwner).
        /// </summary>
        public static void Show(string name, ILayDialogParameter parameters, string token = null)
        {
            CreateWindow(name, parameters, null, FindOwner(token), null).Show();
        }

        /// <summary>
        /// Modal: returns when the dialog is closed.
        /// </summary>
        public static void ShowDialog(string name, ILayDialogParameter parameters, string token = null)
        {
            CreateWindow(name, parameters, null, FindOwner(token), null).ShowDialog();
        }

        /// <summary>
        /// Modal, owned by the main window; the callback gets the result when the dialog closes. The
        /// windowName is the key of a Window style in the application resources that the dialog
        /// window takes; with no such style it keeps the plain look.
        /// </summary>
        public static void ShowDialogWindow(string name, ILayDialogParameter parameters, Action<ILayDialogResult> callback, string windowName = null)
        {
            CreateWindow(name, parameters, callback, FindOwner(null), windowName).ShowDialog();
        }

        /// <summary>
        /// With no token the owner is the main window. Otherwise it is the open window named token,
        /// or holding an element named token; if none matches, the main window.
        /// </summary>
        private static Window FindOwner(string token)
        {
            var app = Application.Current;
            if (app == null) return null;
            Window owner = null;
            if (!string.IsNullOrEmpty(token))
                owner = app.Windows.OfType<Window>().FirstOrDefault(w => w.Name == token || w.FindName(token) != null);
            owner ??= app.MainWindow;
            // A window can own another only once it has been shown.
            return owner != null && owner.IsLoaded ? owner : null;
        }

        private static Window CreateWindow(string name, ILayDialogParameter parameters, Action<ILayDialogResult> callback, Window owner, string windowName)
        {
            if (!_dialogs.TryGetValue(name, out var registration))
                throw new InvalidOperationException($"对话框 {name} 未注册");

            var view = (FrameworkElement)Activator.CreateInstance(registration.View);
            var viewModel = (ILayDialogAware)Activator.CreateInstance(registration.ViewModel);
            // Opened before the window binds to it, so the title binding reads the handed-in Title.
            viewModel.OnDialogOpened(parameters ?? new LayDialogParameter());
            var window = new Window
            {
                Content = view,
                // The view inherits this DataContext; the window title follows the view model's
                // Title where it has one.
                DataContext = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = owner
            };
            window.SetBinding(Window.TitleProperty, new Binding("Title"));
            if (!string.IsNullOrEmpty(windowName) && Application.Current?.TryFindResource(windowName) is Style style)
                window.Style = style;

            // Null until the view model asks to close, so closing the window any other way hands
            // back Cancel.
            ILayDialogResult result = null;
            Action<ILayDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            viewModel.RequestClose += requestClose;
            window.Closing += (s, e) =>
            {
                // A refused close keeps the dialog open and forgets the result it was asked to close with.
                if (!viewModel.CanCloseDialog())
                {
                    e.Cancel = true;
                    result = null;
                }
            };
            window.Closed += (s, e) =>
            {
                viewModel.RequestClose -= requestClose;
                viewModel.OnDialogClosed();
                callback?.Invoke(result ?? new LayDialogResult { Result = ButtonResult.Cancel });
            };

            return window;
        }
    }
}
