/*
 * Lists three values, Left, Center and Right; Left is zero, so an unset field reads as Left.
 */
using System;

namespace LayUI.Wpf.Enum.GroupBox
{
    public enum GroupBoxStyle
    {
        Left,
        Center,
        Right
    }
}
