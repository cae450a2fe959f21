namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// A policy of the GSM console or of one site. DefaultSetting marks the site's default policy.
    /// </summary>
    public class BelnetiaPolicy
    {
        public string PolicyId { get; set; }
        public string PolicyName { get; set; }
        public bool DefaultSetting { get; set; }
    }
}
