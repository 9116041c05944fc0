using System.Windows.Controls;

namespace LayUI.Wpf.Controls
{
    /// <summary>
    /// The library's check box. It adds no members of its own; IsChecked and the brushes are the
    /// ones CheckBox already has.
    /// </summary>
    public class LayCheckBox : CheckBox
    {
    }
}
