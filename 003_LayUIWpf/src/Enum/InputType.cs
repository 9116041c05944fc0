namespace LayUI.Wpf.Enum
{
    /// <summary>
    /// What a text box admits (see LayTextBoxHelper). Text is the first member, so an unset value
    /// admits anything.
    /// </summary>
    public enum InputType
    {
        Text,
        Number
    }
}
