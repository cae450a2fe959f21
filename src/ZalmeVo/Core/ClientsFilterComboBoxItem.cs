namespace ZalmeVo.Core
{
    /// <summary>
    /// One entry of a client filter: Id 0 stands for all clients, -1 for no client.
    /// </summary>
    public class ClientsFilterComboBoxItem
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
