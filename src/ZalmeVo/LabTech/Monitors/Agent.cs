/*
 * Minimal Agents row that MonitorManager looks up by Name and writes AlertAction back to.
 */
using System.Xml.Serialization;

namespace ZalmeVo.LabTech.Monitors
{
    public class Agent
    {
        public int AgentID { get; set; }
        public string Name { get; set; }
        public int AlertAction { get; set; }
    }
}
