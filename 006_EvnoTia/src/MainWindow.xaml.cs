using System.Windows;

namespace EvnoTia
{
    /// <summary>
    /// The program's main window: one tab per part (ESC panel, backup tasks, proxy tools).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
