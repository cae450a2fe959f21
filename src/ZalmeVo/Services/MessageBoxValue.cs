namespace ZalmeVo.Services
{
    /// <summary>
    /// The button that closed a message box; None when it was closed another way.
    /// </summary>
    public enum MessageBoxValue
    {
        None,
        Ok,
        Cancel,
        Yes,
        No
    }
}
