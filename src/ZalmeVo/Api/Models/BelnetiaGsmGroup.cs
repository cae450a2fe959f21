namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// A group of a GSM site. No caller reads its values yet.
    /// </summary>
    public class BelnetiaGsmGroup
    {
    }
}
