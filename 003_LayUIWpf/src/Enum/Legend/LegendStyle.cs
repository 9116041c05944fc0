/*
 * Holds the same three names as GroupBoxStyle but is a separate type; Left is zero and the
 * default.
 */
using System;

namespace LayUI.Wpf.Enum.Legend
{
    public enum LegendStyle
    {
        Left,
        Center,
        Right,
    }
}
