using System;
using System.Data;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;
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

        public static readonly string RepoRoot = FindRepoRoot();

        public static MockControlCenter6 NewDatabase()
        {
            using (var connection = new MySqlConnection($"server={Server};uid={User};pwd={Password};"))
            {
                connection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS labtech; CREATE DATABASE labtech;", connection).ExecuteNonQuery();
            }

            Load("labtech.sql");
            return new MockControlCenter6(Server, User, Password, "labtech");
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
                new MySqlDataAdapter(sql, connection).Fill(table);
                return table;
            }
        }

        public static string Scalar(string sql)
        {
            using (var connection = new MySqlConnection($"server={Server};uid={User};pwd={Password};database=labtech;"))
            {
                connection.Open();
                return Convert.ToString(new MySqlCommand(sql, connection).ExecuteScalar());
            }
        }

        private static string FindRepoRoot()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "ZalmeVo.sln")))
            {
                directory = directory.Parent;
            }

            return directory?.FullName;
        }
    }
}
