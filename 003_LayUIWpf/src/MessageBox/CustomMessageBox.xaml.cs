/*
 * Shows a modal message window with a caption, text and a chosen set of buttons, and turns the
 * clicked button into a nullable bool. Each static Show overload sets up the window and then calls
 * the hiding ShowDialog, which blocks and then reads the DialogResult property that the button
 * handlers wrote. OK and Yes give true, and No gives false. Cancel, closing from the title bar or
 * an auto-close by the timer all give null. Only the first Show overload passes a close time; the
 * button-set overload always uses -1, meaning no timer.
 */
using System;
using System.Windows;

namespace LayUI.Wpf.MessageBox
{
    /// <summary>
    /// CustomMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// This hides Window.DialogResult with a plain property, so the click handlers record a
        /// choice without using the base dialog-result mechanism. The base ShowDialog return value
        /// is therefore ignored.
        /// </summary>
        new public bool? DialogResult { get; set; }
        public CustomMessageBox(int closeTime = -1)
        {
            InitializeComponent();
            // closeTime is in seconds. For example, 3 closes the window after three seconds with a
            // null result, and 0 or less starts no timer.
            if (closeTime > 0)
            {
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(closeTime);
                timer.Tick += Timer_Tick;
                // Stopping the timer on Closed covers every way the window can close, so the timer
                // doesn't keep ticking after the window is gone.
                Closed += (s, e) => timer.Stop();
                timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        public static bool? Show(string msg, string caption = "提示", int closeTime = -1)
        {
            CustomMessageBox messageBox = new CustomMessageBox(closeTime);
            messageBox.Title = caption;
            messageBox.MessageBoxText.Text = msg;
            // This overload shows only the OK button.
            messageBox.OkButton.Visibility = Visibility.Visible;
            Window mainWindow = System.Windows.Application.Current.MainWindow;
            // The owner is set only when a main window exists and is not itself a message box,
            // which also keeps a message box from owning itself. Setting it lets the box centre
            // over that owner.
            if (mainWindow != null && !(mainWindow is CustomMessageBox))
            {
                messageBox.Owner = mainWindow;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // The static type is CustomMessageBox, so this calls the hiding ShowDialog below, not
            // Window.ShowDialog.
            return messageBox.ShowDialog();
        }
        public static bool? Show(string msg, string caption, MessageBoxButton buttons)
        {
            CustomMessageBox messageBox = new CustomMessageBox();
            messageBox.Title = caption;
            messageBox.MessageBoxText.Text = msg;

            switch (buttons)
            {
                case MessageBoxButton.OK:
                    messageBox.OkButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    messageBox.OkButton.Visibility = Visibility.Visible;
                    messageBox.CancelButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    messageBox.YesButton.Visibility = Visibility.Visible;
                    messageBox.NoButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    messageBox.YesButton.Visibility = Visibility.Visible;
                    messageBox.NoButton.Visibility = Visibility.Visible;
                    messageBox.CancelButton.Visibility = Visibility.Visible;
                    break;
            }
            return messageBox.ShowDialog();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel records null, the same result as closing the window without clicking a
            // button.
            DialogResult = null;
            Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        new public bool? ShowDialog()
        {
            // This blocks until the window closes; after that, only the hiding DialogResult
            // decides the return value.
            base.ShowDialog();
            // Example: with YesNoCancel and No clicked, DialogResult is false, so the No check
            // returns false before the Cancel check is reached. Clicking Cancel leaves
            // DialogResult null, which falls through every check to the final null.
            if (OkButton.Visibility == Visibility.Visible && DialogResult == true)
            {
                return true;
            }
            if (YesButton.Visibility == Visibility.Visible && DialogResult == true)
            {
                return true;
            }
            if (NoButton.Visibility == Visibility.Visible && DialogResult == false)
            {
                return false;
            }
            if (CancelButton.Visibility == Visibility.Visible && DialogResult == false)
            {
                return null;
            }
            return null;
        }
    }
}
