/*
 * Gives the tests a real MySQL server on the local machine. Each NewDatabase call drops and
 * recreates the labtech database, loads a seed SQL file from the repository and returns a
 * MockControlCenter6 connected to it. Execute, Rows and Scalar each open their own short-lived
 * connection, so tests can query the same database the plug-in code writes to. The assembly
 * attribute turns off parallel test runs, because every test shares and drops that one database.
 */
using System;
using System.Data;
using System.IO;
using System.Resources;
using MySql.Data.MySqlClient;
using Xunit;
using ZalmeVo.Api;
using ZalmeVo.Core.Database;
using ZalmeVo.LabTech.ControlCenter;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalmeVo.Tests
{
    /// <summary>
    /// The host's part in the tests: a fresh `labtech` database with the host database stand-in
    /// loaded, and MockControlCenter6 over it as the host.
    /// </summary>
    internal static class TestHost
    {
        private const string Server = "127.0.0.1";
        private const string User = "labtech";
        private const string Password = "labtech";

        /// <summary>
        /// Found once, when the class is first used. It is null if no parent folder of the test
        /// binaries holds ZalmeVo.sln, and Load then throws because Path.Combine is given null.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        public static MockControlCenter6 NewDatabase()
        {
            // This connection names no database because labtech is about to be dropped.
            using (var connection = new MySqlConnection($"server={Server};uid={User};pwd={Password};"))
            {
                connection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS labtech; CREATE DATABASE labtech;", connection).ExecuteNonQuery();
            }

            Load("labtech.sql");
            return new MockControlCenter6(Server, User, Password, "labtech");
        }

        /// <summary>
        /// A fresh database with the plug-in's own tables made from its schema, as its start-up
        /// makes them.
        /// </summary>
        public static MockControlCenter6 NewPluginDatabase()
        {
            var host = NewDatabase();
            // Reads the DatabaseSchema string resource from the assembly that holds Plugin and
            // creates the plug-in tables from it on the fresh database.
            var schema = new ResourceManager("ZalmeVo.Properties.Resources", typeof(Plugin).Assembly).GetString("DatabaseSchema");
            new DatabaseCreator(schema, host).CreateDatabase();
            return host;
        }

        /// <summary>
        /// The API account of the stand-in's seed, granted as a settings page grants it.
        /// </summary>
        public static ApiModel GrantedApiModel(MockControlCenter6 host)
        {
            var model = new ApiModel(host)
            {
                ClientId = ApiStandIn.ClientId,
                ClientSecret = ApiStandIn.ClientSecret,
                Username = ApiStandIn.Username,
                Password = ApiStandIn.Password,
                ParentGsmKeyCode = ApiStandIn.GsmKeyCode
            };
            // Fails the test at once if granting credentials returns false, so callers always
            // receive a model with a granted account.
            Assert.True(new ApiCaller(model).GrantCredentialAccess());
            return model;
        }

        /// <summary>
        /// Runs a SQL file of stubs/hostdb against `labtech`.
        /// </summary>
        public static void Load(string file)
        {
            Execute(File.ReadAllText(Path.Combine(RepoRoot, "stubs", "hostdb", file)));
        }

        public static void Execute(string sql)
        {
            // The SQL text may hold several statements separated by semicolons, as the seeds in
            // the tests do.
            using (var connection = new MySqlConnection($"server={Server};uid={User};pwd={Password};database=labtech;"))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public static DataTable Rows(string sql)
        {
            using (var connection = new MySqlConnection($"server={Server};uid={User};pwd={Password};database=labtech;"))
            {
                var table = new DataTable();
                // Fill opens and closes the connection itself, so this method needs no Open call.
                new MySqlDataAdapter(sql, connection).Fill(table);
                return table;
            }
        }

        public static string Scalar(string sql)
        {
            using (var connection = new MySqlConnection($"server={Server};uid={User};pwd={Password};database=labtech;"))
            {
                connection.Open();
                // Convert.ToString turns a DBNull value or a null result from an empty query into
                // an empty string.
                return Convert.ToString(new MySqlCommand(sql, connection).ExecuteScalar());
            }
        }

        private static string FindRepoRoot()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder one parent at a time until it finds a folder
            // holding ZalmeVo.sln or passes the root.
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "ZalmeVo.sln")))
            {
                directory = directory.Parent;
            }

            return directory?.FullName;
        }
    }
}
