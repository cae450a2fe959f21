using System;
using ZalmeVo.Tabs.Computer.ThreatHistory.Interfaces;

namespace ZalmeVo.Tabs.Computer.ThreatHistory
{
    public class ComputerTabThreatHistoryItem : IComputerTabThreatHistoryItem
    {
        public string FirstSeen { get; set; }
        public string LastSeen { get; set; }
        public string FileName { get; set; }
        public string PathName { get; set; }
        public string MalwareGroup { get; set; }

        public void CreateRandom(Random random)
        {
            // Next(60) gives 0 to 59, so the date lands between now and 59 days ago.
            // The "o" format writes ISO 8601 with the local offset, for example
            // 2019-02-25T10:15:30.0000000+01:00.
            FirstSeen = DateTime.Now.AddDays(-random.Next(60)).ToString("o");

            // LastSeen is drawn separately from FirstSeen, so FirstSeen can fall after LastSeen.
            LastSeen = DateTime.Now.AddDays(-random.Next(60)).ToString("o");

            FileName = new[] { "bad.exe", "trojan.exe", "xxx.exe", "porn.exe", "badfile.sh" }[random.Next(5)];
            // PathName is indexed apart from FileName, so the path need not end in the chosen file
            // name.
            PathName = new[] { "C:\\bad.exe", "C:\\trojan.exe", "C:\\xxx.exe", "C:\\porn.exe", "C:\\badfile.sh" }[random.Next(5)];
            MalwareGroup = new[] { "Extreme", "Critical", "Quarantined", "Other", "Etc" }[random.Next(5)];
        }
    }
}
