namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// The body that creates a site. Emails is a comma-separated distribution list.
    /// </summary>
    public class BelnetiaGsmCreateSite
    {
        public string SiteName { get; set; }
        public int Seats { get; set; }
        public string Comments { get; set; }
        public string BillingCycle { get; set; }
        public string BillingDate { get; set; }
        public bool GlobalPolicies { get; set; }
        public bool GlobalOverrides { get; set; }
        public string PolicyId { get; set; }
        public string Emails { get; set; }
        public bool Trial { get; set; }
    }
}
