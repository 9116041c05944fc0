/*
 * Shows a message text in a window, either modeless with a callback (Show) or modal (ShowDialog).
 * Both static helpers set DataContext in the object initializer, which runs after the constructor,
 * so an anonymous object holding Context replaces the window itself as the binding source. Only
 * the Yes button raises Result, with "Yes", and then closes; closing the window any other way
 * raises nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EvnoTia.View
{
    /// <summary>
    /// 提示窗口
    /// </summary>
    public partial class MyMessageBox : Window
    {
        public event EventHandler<MessageBoxEventArgs> Result;
        public string Context { get; set; }

        /// <summary>
        /// 注解窗口
        /// </summary>
        public MyMessageBox()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public static void Show(string context, EventHandler<MessageBoxEventArgs> result)
        {
            MyMessageBox window = new()
            {
                DataContext = new
                {
                    Context = context,
                    Result = result,
                }
            };
            // The callback is reached through the instance event, so it runs inside
            // Yes_Button_Click before Close.
            window.Result += (s, e) => { result(s, e); };
            window.Show();
        }

        public static MessageResult ShowDialog(string context)
        {
            MyMessageBox window = new()
            {
                DataContext = new
                {
                    Context = context,
                }
            };
            window.ShowDialog();
            // Always null; control comes back to the caller only after the window has closed.
            return null;
        }

        public void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.Result != null)
                this.Result(sender, new MessageBoxEventArgs("Yes"));
            this.Close();

        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        public void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
