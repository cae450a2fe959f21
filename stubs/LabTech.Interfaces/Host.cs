// Stand-in for the LabTech host's SDK (LabTech.Interfaces): the host's interfaces that the
// plug-in implements or calls, with only the members its code uses.
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace LabTech.Interfaces
{
    public interface IControlCenter
    {
        int SendCommand(int computerId, int commandId, string parameters);
    }

    public interface IControlCenter5 : IControlCenter
    {
        Form OpenComputerScreen(int computerId, string sectionName);
    }

    public interface IDatabaseAccess
    {
        DataSet ParameterizedQuery(IParameterizedQuery statement);
        void ParameterizedNonQuery(IParameterizedQuery statement);
        string ParameterizedScalarQuery(IParameterizedQuery statement);
    }

    public interface IControlCenter6 : IControlCenter5, IDatabaseAccess
    {
        string UserID { get; }
        ArrayList GetValues(string query);
    }

    public interface IPlugin
    {
        bool IsCompatible(IControlCenter host);
        bool Install(IControlCenter host);
        bool Remove(IControlCenter host);
        bool IsLicensed(IControlCenter host);
        string Name { get; }
        string Author { get; }
        int Version { get; }
        string About { get; }
        string hMD5 { get; set; }
        string Filename { get; set; }
    }

    public interface IMenu2
    {
        void Initialize(IControlCenter host);
        void Decommision();
        MenuItem[] CreateToolsMenu();
        MenuItem[] CreateViewMenu();
        MenuItem[] CreateMainMenu();
        ToolStripItem[] CreateMainToolStrip();
        string Name { get; }
    }

    public interface ITabs
    {
        void Initialize(IControlCenter host);
        void Decommision();
        TabPage ClientInit(int clientId);
        void ClientClose(int clientId);
        TabPage LocationInit(int locationId);
        void LocationClose(int locationId);
        TabPage ComputerInit(int computerId);
        void ComputerClose(int computerId);
        TabPage TicketInit(int ticketId);
        void TicketClose(int ticketId);
        TabPage DeviceInit(int deviceId);
        void DeviceClose(int deviceId);
        TabPage GroupInit(int groupId);
        void GroupClose(int groupId);
        TabPage ConfigInit();
        void ConfigClose();
        TabPage SearchInit();
        void SearchClose();
        TabPage AlertsInit();
        void AlertsClose();
        TabPage MonitorsInit();
        void MonitorsClose();
        string Name { get; }
    }

    public interface ISync
    {
        void Initialize(IControlCenter host);
        void Decommision();
        void Syncronize();
        string Name { get; }
    }

    public interface ISync2
    {
        void Initialize(IControlCenter host);
        void Decommision();
        void Syncronize();
        string Name { get; }
    }

    public interface IPermissions
    {
        void Initialize(IControlCenter host);
        void Decommision();
        Hashtable GetPermissionSet(int userId, bool isSuperAdmin, string userClasses);
        string Name { get; }
    }
}
