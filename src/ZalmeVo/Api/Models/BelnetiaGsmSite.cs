namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// A site of the GSM console. The members are also the columns of plugin_belnetia3_sites,
    /// where CacheData writes the sites.
    /// </summary>
    public class BelnetiaGsmSite
    {
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public string Keycode { get; set; }
        public bool Deactivated { get; set; }
    }
}
