namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// An endpoint of a GSM site, with the name of the policy it runs.
    /// </summary>
    public class BelnetiaGsmEndpoint
    {
        public string EndpointId { get; set; }
        public string MachineId { get; set; }
        public string PolicyName { get; set; }
    }
}
