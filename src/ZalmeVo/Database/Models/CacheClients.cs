/*
 * Holds one client's ID and name with its site keycode and site ID.
 */
namespace ZalmeVo.Database.Models
{
    public class CacheClients
    {
        public int ClientID { get; set; }
        public string ClientName { get; set; }
        public string BelnetiaSitekeycode { get; set; }
        public string BelnetiaSiteID { get; set; }
    }
}
