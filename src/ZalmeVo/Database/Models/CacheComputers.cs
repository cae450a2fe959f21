/*
 * Holds one computer's ID and name, its client's ID and name, its machine ID, site keycode and
 * site ID.
 */
namespace ZalmeVo.Database.Models
{
    public class CacheComputers
    {
        public int ComputerID { get; set; }
        public string ComputerName { get; set; }
        public int ClientID { get; set; }
        public string ClientName { get; set; }
        public string MachineID { get; set; }
        public string BelnetiaSitekeycode { get; set; }
        public string BelnetiaSiteID { get; set; }
    }
}
