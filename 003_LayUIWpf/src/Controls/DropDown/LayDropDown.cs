/*
 * Defines a ContentControl subclass with no members of its own, so it behaves exactly like
 * ContentControl.
 */
using System.Windows.Controls;

namespace LayUI.Wpf.Controls.DropDown
{
    public class LayDropDown : ContentControl
    {
    }
}
