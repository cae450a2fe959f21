namespace ZalmeVo.Services
{
    /// <summary>
    /// The buttons a message box offers.
    /// </summary>
    public enum MessageBoxType
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }
}
