using System.Collections.Generic;
using System.ComponentModel;
using ZalmeVo.Dashboard.Computers.Interfaces;

namespace ZalmeVo.Tabs.Computer.ThreatHistory.Interfaces
{
    /// <summary>
    /// The threat history of one computer and the time of the last data refresh.
    /// </summary>
    public interface IComputerTabThreatHistoryModel : INotifyPropertyChanged
    {
        IDashboardComputersComputer Computer { get; set; }
        IList<IComputerTabThreatHistoryItem> AllThreatHistoryItems { get; set; }
        string LastDataRefreshDate { get; set; }
        void Load(bool loadMock);
    }
}
