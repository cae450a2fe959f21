/*
 * Declares a tab model contract extending IModel: a dashboard computer, three settable lists of
 * metric entries, three boolean flags and a refresh date.
 */
using System;
using System.Collections.Generic;
using ZalmeVo.Core.Interfaces;
using ZalmeVo.Dashboard.Computers.Interfaces;

namespace ZalmeVo.Tabs.Computer.ComputerSystem.Interfaces
{
    public interface IComputerTabComputerSystemModel : IModel
    {
        IDashboardComputersComputer Computer { get; set; }

        IList<IComputerTabComputerMetric> ShieldStatuses { get; set; }

        IList<IComputerTabComputerMetric> AgentInformation { get; set; }

        IList<IComputerTabComputerMetric> ScanStatistics { get; set; }

        bool AutoDeploy { get; set; }

        bool AutomateScans { get; set; }

        bool ProtectionEnabled { get; set; }

        /// <summary>
        /// Typed as a string, so callers format the date before assigning it.
        /// </summary>
        String LastDataRefreshDate { get; set; }
    }
}
