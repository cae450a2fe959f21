/*
 * Asks the control center to send one computer the command whose number is kept in the resources.
 * The two overloads take either a dashboard computer or its id and bitness.
 */
using System;
using ZalmeVo.Dashboard.Computers.Interfaces;
using ZalmeVo.Properties;
using LabTech.Interfaces;


namespace ZalmeVo.Service
{
    public class BelnetiaAction
    {
        public static bool PollManagementConsole(IControlCenter5 controlCenter5, IDashboardComputersComputer dashboardComputer)
        {
            // The bitness goes as the lowercase text "true" or "false", and true is returned once
            // the send call returns.
            controlCenter5.SendCommand(dashboardComputer.ComputerId, Convert.ToInt32(Resources.PollManagmentConsoleSvcCommandNumber), dashboardComputer.Is64Bit.ToString().ToLower());
            return true;
        }

        public static bool PollManagementConsole(IControlCenter5 controlCenter5, int computerId, bool is64Bit)
        {
            controlCenter5.SendCommand(computerId, Convert.ToInt32(Resources.PollManagmentConsoleSvcCommandNumber), is64Bit.ToString().ToLower());
            return true;
        }
    }
}
