// Stand-in for the LabTech host's SDK (LabTech.Interfaces): the remaining types that the
// plug-in's code names. Most appear only in MockControlCenter6's signatures and stay empty.
namespace LabTech.Interfaces
{
    public enum AuditActionLevel
    {
    }

    public interface IAuditAction
    {
    }

    public interface IPluginAccess
    {
    }

    public class UserInfo
    {
        public int ID { get; set; }
        public bool Supervisor { get; set; }
        public bool TicketRouter { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public enum IDDataTypes
    {
    }

    public enum UserPermissions
    {
    }

    public enum ComputerPermissions
    {
    }

    public enum ClientPermissions
    {
    }

    public class LabTechProperty
    {
    }

    public class LabTechStat
    {
    }

    public class LabTechState
    {
    }

    public class LabTechExtraData
    {
    }

    public class ClientInfo
    {
    }

    public class ContactInfo
    {
    }

    public class TicketInfo
    {
    }

    public class LocationInfo
    {
    }

    public class ComputerInfo
    {
    }

    public class GroupInfo
    {
    }

    public class DeviceInfo
    {
    }
}
