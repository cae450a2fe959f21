/*
 * Holds process-wide static slots for the host's database access and a logger; Decommision clears
 * only the database access and leaves Logger set.
 */
using LabTech.Interfaces;
using Shared.Core;
using Shared.Core.Logging;
using ZalmeVo.Core;
using ZalmeVo.Properties;

namespace ZalmeVo.LabTech.Server
{
    public class ServerInstance
    {
        public static IDatabaseAccess DatabaseAccess { get; set; }
        public static ApplicationLogger Logger { get; set; }

        public static void Decommision()
        {
            DatabaseAccess = null;
        }
    }
}
