namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// The body that deactivates the endpoints given as a comma-separated id list.
    /// </summary>
    public class BelnetiaGsmDeactivateEndpointList
    {
        public BelnetiaGsmDeactivateEndpointList(string endpointsList)
        {
            EndpointsList = endpointsList;
        }

        public string EndpointsList { get; set; }
    }
}
