namespace LayUI.Wpf.ExtendSb.ESCControl
{
    /// <summary>
    /// The state of one ESC card. NotConnected is the first member, so an unset status reads as not
    /// connected.
    /// </summary>
    public enum ESCStatus
    {
        NotConnected,
        Connected,
        Writing,
        WriteComplete
    }
}
