namespace LayUI.Wpf.Enum
{
    /// <summary>
    /// The button a dialog was closed with. None is the first member, so an unset result is not
    /// mistaken for a choice.
    /// </summary>
    public enum ButtonResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }
}
