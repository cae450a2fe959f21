/*
 * Holds a computer's ID, client and location IDs, name, domain and username.
 */
namespace ZalmeVo.Database.Models
{
    public class Computers
    {
        public int ComputerID { get; set; }
        public int ClientID { get; set; }
        public int LocationID { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
    }
}
