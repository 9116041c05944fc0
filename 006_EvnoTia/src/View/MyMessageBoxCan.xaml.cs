/*
 * Shows a yes/no question window, modeless with a callback (Show) or modal (ShowDialog), built
 * like MyMessageBox. The answer reaches the callback through Result as the text "Yes" or "No": the
 * Yes button raises "Yes" and closes, while the No button only closes and leaves "No" to the
 * closing handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EvnoTia.View
{
    /// <summary>
    /// 提示窗口
    /// </summary>
    public partial class MyMessageBoxCan : Window
    {
        public event EventHandler<MessageBoxCanEventArgs> Result;
        public string Context { get; set; }

        /// <summary>
        /// 注解窗口
        /// </summary>
        public MyMessageBoxCan()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public static void Show(string context, EventHandler<MessageBoxCanEventArgs> result)
        {
            MyMessageBoxCan window = new()
            {
                DataContext = new
                {
                    Context = context,
                    Result = result,
                }
            };
            // This forwarder is the only link between Result and the caller's callback; a window
            // from ShowDialog has no subscriber, so both handlers skip raising.
            window.Result += (s, e) => { result(s, e); };
            window.Show();
        }
        public static MessageResultCan ShowDialog(string context)
        {
            MyMessageBoxCan window = new()
            {
                DataContext = new
                {
                    Context = context,
                }
            };
            window.ShowDialog();
            return null;
        }
        private void NoButton_click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void YesButton_click(object sender, RoutedEventArgs e)
        {
            if (this.Result != null)
                this.Result(this, new MessageBoxCanEventArgs("Yes"));
            this.Close();
        }
        /// <summary>
        /// When it handles the window's closing, this raises "No" on every close, including the
        /// close started by YesButton_click, so a callback can receive "Yes" and then "No".
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.DataContext == null)
                return;
            if (this.Result != null)
                this.Result(this, new MessageBoxCanEventArgs("No"));
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
        private void closeMessage()
        {
            this.Close();
        }
    }
}
