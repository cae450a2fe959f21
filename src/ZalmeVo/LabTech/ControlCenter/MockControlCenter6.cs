/*
 * Runs SQL against a MySQL database on behalf of callers of IControlCenter6, and answers a few
 * identity and command members with fixed values. The connection string is built once from the
 * constructor arguments. Every query method opens its own short-lived MySqlConnection from that
 * string, binds each IParameterizedQuery parameter by prefixing its name with "@", and runs the
 * statement. Failures are logged through FrameworkLogger rather than thrown, except for
 * uncategorised MySQL errors in ParameterizedNonQuery. GetDataSet and GetValues reuse
 * ParameterizedQuery, so they inherit its empty-result-on-failure behaviour.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using LabTech.Interfaces;
using MySql.Data.MySqlClient;
using Shared.Core.Logging;

namespace ZalmeVo.LabTech.ControlCenter
{
    /// <summary>
    /// No connection is kept between calls. Instance state is the connection string plus the flag
    /// and collection properties, so calls do not depend on one another's order.
    /// </summary>
    public class MockControlCenter6 : IControlCenter6
    {
        /// <summary>
        /// Read-only after construction; each of the three query methods creates a new
        /// MySqlConnection from it and disposes it before returning.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// The arguments are placed into the string as given, so the database is not contacted
        /// until the first query; for example, server "localhost" and database "lab" produce
        /// "server=localhost;uid=...;pwd=...;database=lab;".
        /// </summary>
        public MockControlCenter6(string server, string uid, string pwd, string database)
        {
            // UserID is always "1", whatever credentials are passed in.
            UserID = "1";
            _connectionString = $"server={server};uid={uid};pwd={pwd};database={database};";
        }

        public string UserID { get; }

        /// <summary>
        /// Opens a connection, binds the parameters, runs ExecuteScalar and returns the value's
        /// string form. It returns an empty string when the call fails for any reason, so callers
        /// cannot tell a failure from an empty value.
        /// </summary>
        public string ParameterizedScalarQuery(IParameterizedQuery statement)
        {
            // Stays empty unless ExecuteScalar completes and its ToString succeeds; every catch
            // path leaves it at this value.
            var scalarResult= string.Empty;

            using (var con = new MySqlConnection(_connectionString))
            {
                try
                {
                    con.Open();

                    var cmd = new MySqlCommand(statement.Query, con);

                    // Parameters must not be null here, because only the Count check stands in
                    // front of the loop. A null collection throws inside the try, is logged by the
                    // general catch, and leaves the result empty.
                    if (statement.Parameters.Count > 0)
                    {
                        foreach (var queryParameter in statement.Parameters)
                        {
                            // Parameter names are stored without the marker, so a parameter named
                            // "id" binds to "@id" in the query text.
                            cmd.Parameters.AddWithValue("@" + queryParameter.Name, queryParameter.Data);
                        }
                    }

                    // ExecuteScalar yields the first column of the first row. A database NULL
                    // comes back as DBNull, whose ToString is "". When no row is returned,
                    // ExecuteScalar gives null, the ToString call throws, and the general catch
                    // logs it, so the method still returns "".
                    scalarResult = cmd.ExecuteScalar().ToString();
                }
                catch (MySqlException ex)
                {
                    // Codes 0 and 1045 only choose the log message; every MySqlException is logged
                    // and swallowed here, and the method returns normally.
                    switch (ex.Number)
                    {
                        case 0:
                            FrameworkLogger.Instance.Error(ex, "Cannot connect to server.");
                            break;
                        case 1045:
                            FrameworkLogger.Instance.Error(ex, "Invalid username/password, please try again");
                            break;
                        default:
                            FrameworkLogger.Instance.Error(ex);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    FrameworkLogger.Instance.Error(ex);
                }
                finally
                {
                    // Runs on success and on every caught failure, before the using block disposes
                    // the connection.
                    con.Close();
                }
            }

            return scalarResult;
        }

        /// <summary>
        /// Runs a statement for its side effects, with the same connection and parameter binding as
        /// ParameterizedScalarQuery.
        /// </summary>
        public void ParameterizedNonQuery(IParameterizedQuery statement)
        {
            using (var con = new MySqlConnection(_connectionString))
            {
                try
                {
                    con.Open();

                    var cmd = new MySqlCommand(statement.Query, con);
                    if (statement.Parameters.Count > 0)
                    {
                        foreach (var queryParameter in statement.Parameters)
                        {
                            cmd.Parameters.AddWithValue("@" + queryParameter.Name, queryParameter.Data);
                        }
                    }

                    // The affected-row count that ExecuteNonQuery returns is discarded, so callers
                    // cannot see how many rows changed.
                    cmd.ExecuteNonQuery();
                }
                catch (MySqlException ex)
                {
                    // Codes 0 and 1045 are logged and swallowed. Any other MySQL error number is
                    // logged and then rethrown, so this is the one query method that can surface a
                    // database error to its caller.
                    switch (ex.Number)
                    {
                        case 0:
                            FrameworkLogger.Instance.Error(ex, "Cannot connect to server.");
                            break;
                        case 1045:
                            FrameworkLogger.Instance.Error(ex, "Invalid username/password, please try again");
                            break;
                        default:
                            FrameworkLogger.Instance.Error(ex);
                            // The exception leaves the method here; the sibling catch (Exception)
                            // below does not catch it. The finally block closes the connection
                            // before it propagates.
                            throw ex;
                    }
                }
                catch (Exception ex)
                {
                    // Non-MySQL failures, such as a null Parameters collection, are logged and
                    // swallowed, so the caller sees a normal return.
                    FrameworkLogger.Instance.Error(ex);
                }
                finally
                {
                    con.Close();
                }
            }
        }

        public Form FormMain()
        {
            throw new NotImplementedException();
        }

        public string SQLConnection()
        {
            // Returns a constant marker string; the real connection string stays private in
            // _connectionString.
            return "DOES NOT EXIST";
        }

        public Hashtable WindowsList()
        {
            throw new NotImplementedException();
        }

        public void AlertMessage(string feedback)
        {
            throw new NotImplementedException();
        }

        public void LogMessage(string feedback)
        {
            throw new NotImplementedException();
        }

        public void ReadProperty(ref LabTechProperty property)
        {
            throw new NotImplementedException();
        }

        public void WriteProperty(ref LabTechProperty property)
        {
            throw new NotImplementedException();
        }

        public void ReadStat(ref LabTechStat statistic)
        {
            throw new NotImplementedException();
        }

        public void WriteStat(ref LabTechStat statistic)
        {
            throw new NotImplementedException();
        }

        public void ReadState(ref LabTechState state)
        {
            throw new NotImplementedException();
        }

        public void WriteState(ref LabTechState state)
        {
            throw new NotImplementedException();
        }

        public void ReadExtraData(int extraDataFieldId, ref LabTechExtraData data)
        {
            throw new NotImplementedException();
        }

        public void WriteExtraData(int extraDataFieldId, ref LabTechExtraData data)
        {
            throw new NotImplementedException();
        }

        public void QueueScript(int targetId, IDDataTypes dataType, int scriptId, string parameters, DateTime runtime, bool repeat)
        {
            throw new NotImplementedException();
        }

        public int SendCommand(int computerId, int commandId, string parameters)
        {
            // No command is sent, and 0 is returned for every computer, command and parameter
            // combination.
            return 0;
        }

        public string GetCommandOutput(int commandId)
        {
            throw new NotImplementedException();
        }

        public ClientInfo GetClient(int id)
        {
            throw new NotImplementedException();
        }

        public ContactInfo GetContact(int id)
        {
            throw new NotImplementedException();
        }

        public TicketInfo GetTicket(int id)
        {
            throw new NotImplementedException();
        }

        public LocationInfo GetLocation(int id)
        {
            throw new NotImplementedException();
        }

        public ComputerInfo GetComputer(int id)
        {
            throw new NotImplementedException();
        }

        public GroupInfo GetGroup(int id)
        {
            throw new NotImplementedException();
        }

        public DeviceInfo GetDevice(int id)
        {
            throw new NotImplementedException();
        }

        public UserInfo GetUser(int id)
        {
            // Only ID reflects the argument; every requested id gets the same supervisor and
            // ticket-router profile with a fixed name and email.
            return new UserInfo()
            {
                ID = id,
                Supervisor = true,
                TicketRouter =  true,
                Name = "Developer Testing",
                Email = "test@test.com"
            };
        }

        public string GetReadingView(int id, bool html)
        {
            throw new NotImplementedException();
        }

        public bool SetClient(ClientInfo client)
        {
            throw new NotImplementedException();
        }

        public bool SetContact(ContactInfo contact)
        {
            throw new NotImplementedException();
        }

        public bool SetTicket(TicketInfo ticket)
        {
            throw new NotImplementedException();
        }

        public bool SetLocation(LocationInfo location)
        {
            throw new NotImplementedException();
        }

        public bool SetComputer(ComputerInfo computer)
        {
            throw new NotImplementedException();
        }

        public bool SetGroup(GroupInfo group)
        {
            throw new NotImplementedException();
        }

        public bool SetDevice(DeviceInfo device)
        {
            throw new NotImplementedException();
        }

        public void SetSQL(string query)
        {
            throw new NotImplementedException();
        }

        public int SetSQLWithID(string query)
        {
            throw new NotImplementedException();
        }

        public string GetSQL(string query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Wraps a raw SQL string with no parameters and delegates to ParameterizedQuery, which
        /// tolerates the unset parameter collection.
        /// </summary>
        public DataSet GetDataSet(string query)
        {
            var statement = new ParameterizedQuery()
            {
                Query = query
            };

            // ParameterizedQuery never returns null, so a failed query gives back an empty DataSet
            // with no tables.
            return ParameterizedQuery(statement);
        }

        /// <summary>
        /// Fills a new DataSet from the query through a MySqlDataAdapter. On any failure it logs
        /// and returns whatever the DataSet holds, which is empty when the error happens before
        /// Fill runs.
        /// </summary>
        public DataSet ParameterizedQuery(IParameterizedQuery statement)
        {
            // Created before the try so that every path, including a failed Open, returns a
            // non-null DataSet.
            var dataSet = new DataSet();

            using (var con = new MySqlConnection(_connectionString))
            {
                try
                {
                    con.Open();

                    // The adapter is handed an already opened connection, so Fill does not close
                    // it afterwards; the finally block below does that.
                    var adapter = new MySqlDataAdapter(statement.Query, con);
                    adapter.SelectCommand.CommandType = CommandType.Text;

                    // Unlike the scalar and non-query methods, a null Parameters collection is
                    // accepted here and simply means no bindings.
                    if (statement.Parameters != null && statement.Parameters.Count > 0)
                    {
                        foreach (var queryParameter in statement.Parameters)
                        {
                            adapter.SelectCommand.Parameters.AddWithValue("@"+ queryParameter.Name, queryParameter.Data);
                        }
                    }

                    // Fill adds one DataTable per result set the query produces; GetValues reads
                    // only the first.
                    adapter.Fill(dataSet);

                }
                catch (MySqlException ex)
                {
                    // Every MySqlException is logged and swallowed here, so callers detect failure
                    // only through an empty DataSet.
                    switch (ex.Number)
                    {
                        case 0:
                            FrameworkLogger.Instance.Error(ex, "Cannot connect to server.");
                            break;
                        case 1045:
                            FrameworkLogger.Instance.Error(ex, "Invalid username/password, please try again");
                            break;
                        default:
                            FrameworkLogger.Instance.Error(ex);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    FrameworkLogger.Instance.Error(ex);
                }
                finally
                {
                    // The state check avoids closing a connection that Open never opened.
                    if (con.State != ConnectionState.Closed)
                    {
                        con.Close();
                    }
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Collects the first column of every row of the first result table into an ArrayList; it
        /// returns an empty list when the query fails, yields no table, or yields no rows.
        /// </summary>
        public ArrayList GetValues(string query)
        {
            var list = new ArrayList();

            var dataSet = GetDataSet(query);

            // A failed query reaches here as a DataSet with no tables, so this check is what turns
            // errors into an empty list.
            if (dataSet.Tables.Count < 1)
            {
                return list;
            }

            var rows = dataSet.Tables[0].Rows;

            if (rows.Count < 1)
            {
                return list;
            }


            foreach (DataRow row in rows)
            {
                // Values are added as raw objects, so a SQL NULL becomes DBNull. For example, rows
                // (5, "a") and (7, "b") give the list [5, 7].
                list.Add(row.ItemArray[0]);
            }

            return list;
        }

        public int GetID(string name, IDDataTypes dataType, bool strictMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// These flags are plain stored values; no member of this class reads them.
        /// </summary>
        public bool IndicationUsed { get; set; }
        public bool IndicationFlagUsed { get; set; }
        public bool ClientExternalIDUsed { get; set; }
        public bool ContactExternalIDUsed { get; set; }
        public bool ClientGUIDUsed { get; set; }
        public bool ContactGUIDUsed { get; set; }
        public bool TicketSync { get; set; }
        public void RunRedirector(int redirectorId, int computerId, string ipAddress, int console, int targetComputerId)
        {
            throw new NotImplementedException();
        }

        public bool UserSystemAccess(UserPermissions permissions)
        {
            throw new NotImplementedException();
        }

        public bool UserGroupAccess(ComputerPermissions permissions, int groupId)
        {
            throw new NotImplementedException();
        }

        public bool UserClientAccess(ClientPermissions permissions, int clientId)
        {
            throw new NotImplementedException();
        }

        public bool UserComputerAccess(ComputerPermissions permissions, int computerId)
        {
            throw new NotImplementedException();
        }

        public bool UserCheckCommandSecurity(int command)
        {
            throw new NotImplementedException();
        }

        public void AuditAction(string message, int action, int id, string undo)
        {
            throw new NotImplementedException();
        }

        public byte[] getScreenShot(int computerId, int userId)
        {
            throw new NotImplementedException();
        }

        public bool UploadFile(string fileName, byte[] data)
        {
            throw new NotImplementedException();
        }

        public byte[] getFile(int computerId, int fileName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tunnels keeps whatever a caller assigns and starts as null.
        /// </summary>
        public Hashtable Tunnels { get; set; }
        /// <summary>
        /// These getter-only properties are never assigned in this class, so UserGetAccessGroups,
        /// UserClasses, UserEmailAddress and Plugins always read as null.
        /// </summary>
        public string UserGetAccessGroups { get; }
        public string UserClasses { get; }
        public string UserEmailAddress { get; }
        public IPluginAccess Plugins { get; }
        public string RaiseAlertTemplate(int templateId, int deviceType, int deviceId, string message, string replacements, int clientId = 0,
            int contactId = 0, int locationId = 0)
        {
            throw new NotImplementedException();
        }

        public void SendEmail(string body, string subject, string from, string toEmail, string[] ccEmails = null, string attachmentName = "",
            byte[] attachment = null)
        {
            throw new NotImplementedException();
        }

        public int CreateTicket(int clientId, int computerId, int projectId, string email, string carbonCopyEmails, string subject, int priority,
            int level = 0,
            int userId = 0, int category = 0, int monitorId = 0, int groupId = 0)
        {
            throw new NotImplementedException();
        }

        public int CreateTicketDataItem(int ticketId, int type, string data, string fileName, int userId, int clientId, int minutes,
            byte[] attachment = null, string address = "", string headers = "", int timeCategory = 1, string timeWhen = "NOW()",
            bool sendEmail = true)
        {
            throw new NotImplementedException();
        }

        public void OpenLabTechUrl(string url, bool external = false)
        {
            throw new NotImplementedException();
        }

        public void OpenClientScreen(int clientId)
        {
            throw new NotImplementedException();
        }

        public void OpenComputerScreen(int computerId)
        {
            throw new NotImplementedException();
        }

        public void OpenInternalMonitorScreen(int monitorId)
        {
            throw new NotImplementedException();
        }

        public void OpenLocationScreen(int locationId)
        {
            throw new NotImplementedException();
        }

        public void OpenNetworkDeviceScreen(int networkDeviceId)
        {
            throw new NotImplementedException();
        }

        public void OpenTicketScreen(int ticketId)
        {
            throw new NotImplementedException();
        }

        public void OpenGroupScreen(int groupId)
        {
            throw new NotImplementedException();
        }

        public void OpenRemoteMonitorScreen(int monitorId)
        {
            throw new NotImplementedException();
        }

        public Form OpenClientScreen(int clientId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenComputerScreen(int computerId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenInternalMonitorScreen(int monitorId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenLocationScreen(int locationId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenNetworkDeviceScreen(int networkDeviceId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenTicketScreen(int ticketId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenGroupScreen(int groupId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenRemoteMonitorScreen(int monitorId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenTemplateConfigScreen(int templateId, int computerId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public Form OpenContactScreen(int contactId, string sectionName)
        {
            throw new NotImplementedException();
        }

        public string CreateRedirector(int id, int computerId, string ipAddress, int console, int targetComputerId)
        {
            throw new NotImplementedException();
        }

        public bool CloseRedirector(string id)
        {
            throw new NotImplementedException();
        }

        public bool RedirectorRunning(string id)
        {
            throw new NotImplementedException();
        }

        public string RedirectorStatus(string id)
        {
            throw new NotImplementedException();
        }

        public bool WebRedirectorAvailable(int computerId)
        {
            throw new NotImplementedException();
        }

        public IAuditAction RegisterAuditAction(string auditActionName, AuditActionLevel auditActionLevel)
        {
            throw new NotImplementedException();
        }

        public IAuditAction GetAuditAction(string auditActionName)
        {
            throw new NotImplementedException();
        }

        public IAuditAction GetAuditAction(int auditActionId)
        {
            throw new NotImplementedException();
        }

        public void AuditAction(string message, IAuditAction action, string undo)
        {
            throw new NotImplementedException();
        }

        public void AuditAction(string message, IAuditAction action)
        {
            throw new NotImplementedException();
        }

        public bool UserPluginAccess(int flag, Guid pluginGuid)
        {
            throw new NotImplementedException();
        }

    }
}
