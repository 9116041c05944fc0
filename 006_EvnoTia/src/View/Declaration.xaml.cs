/*
 * Shows a fixed window whose close button and OK button both just close it; it keeps no state and
 * reports nothing back to whoever opened it.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvnoTia.View
{
    /// <summary>
    /// 申明
    /// </summary>
    public partial class Declaration : Window
    {
        public Declaration()
        {
            InitializeComponent();
        }

        private void CloseMessage_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Okmessage_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
