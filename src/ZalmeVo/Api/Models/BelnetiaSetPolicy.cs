namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// The body that sets a policy on a site, or on the endpoints given as a comma-separated id
    /// list.
    /// </summary>
    public class BelnetiaSetPolicy
    {
        public string PolicyId { get; set; }
        public string EndpointsList { get; set; }
    }
}
