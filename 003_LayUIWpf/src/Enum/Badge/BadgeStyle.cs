/*
 * Lists four badge styles; Default comes first, so it is value zero and the value of any unset
 * field.
 */
using System;

namespace LayUI.Wpf.Enum.Badge
{
    public enum BadgeStyle
    {
        Default,
        Normal,
        Warm,
        Danger
    }
}
