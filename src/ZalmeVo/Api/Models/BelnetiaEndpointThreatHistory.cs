using System;

namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// One threat record of a site's endpoint. Dates are UTC.
    /// </summary>
    public class BelnetiaEndpointThreatHistory
    {
        public string EndpointId { get; set; }
        public string MachineId { get; set; }
        public string FileName { get; set; }
        public string PathName { get; set; }
        public string MalwareGroup { get; set; }
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
    }
}
