namespace ZalmeVo.Tabs.Computer.ThreatHistory.Interfaces
{
    /// <summary>
    /// One threat found on a computer, as the computer tab shows it.
    /// </summary>
    public interface IComputerTabThreatHistoryItem
    {
        string FirstSeen { get; set; }
        string LastSeen { get; set; }
        string FileName { get; set; }
        string PathName { get; set; }
        string MalwareGroup { get; set; }
    }
}
