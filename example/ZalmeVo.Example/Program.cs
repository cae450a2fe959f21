using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Runtime.CompilerServices;
using System.Threading;
using LabTech.Interfaces;
using ZalmeVo.Api;
using ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.LabTech.Server;

namespace ZalmeVo.Example
{
    /// <summary>
    /// Does the host's part and no more: the plug-in's classes that implement the host's
    /// interfaces are created and called as the host calls them.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            var host = new MockControlCenter6(settings["DbServer"], settings["DbUser"], settings["DbPassword"], settings["DbName"]);

            var plugin = new Plugin();
            Console.WriteLine($"Plugin: {plugin.Name} by {plugin.Author}, version {plugin.Version}: {plugin.About}");
            Console.WriteLine($"Compatible {plugin.IsCompatible(host)}, installed {plugin.Install(host)}, licensed {plugin.IsLicensed(host)}");

            var permissions = new Permissions();
            permissions.Initialize(host);
            Console.WriteLine($"Permissions: {permissions.GetPermissionSet(1, true, "").Count} tables and views");

            // The plug-in's tables, where a settings page stores the credentials, are made by the
            // server start; on a database that has them already, the credentials are in place
            // before the start, as on a host whose plug-in is set up.
            var sync2 = new Sync2();
            var installed = TablesExist(host);
            if (installed)
            {
                MakeCredentials(host, settings);
            }

            sync2.Initialize(host);
            Console.WriteLine("Sync2 initialized: tables, scripts, searches, groups, monitors, sites cached, timers running");
            if (!installed)
            {
                MakeCredentials(host, settings);
            }

            var sync = new Sync();
            sync.Initialize(host);
            sync.Syncronize();
            Console.WriteLine("Sync: old threat history purged");

            if (Type.GetType("System.Windows.Window, PresentationFramework") != null)
            {
                StartConsole(host);
            }
            else
            {
                Console.WriteLine("Console half (Menu, Tabs) skipped: it needs WPF, which this machine does not have.");
            }

            if (args.Length > 0)
            {
                Console.WriteLine($"Timers run for {args[0]} seconds...");
                Thread.Sleep(TimeSpan.FromSeconds(int.Parse(args[0])));
            }
            else
            {
                Console.WriteLine("Timers run; press Enter to stop.");
                Console.ReadLine();
            }

            sync2.Decommision();
            sync.Decommision();
            permissions.Decommision();
            Console.WriteLine("Decommissioned.");
            return 0;
        }

        private static bool TablesExist(MockControlCenter6 host)
        {
            return host.ParameterizedScalarQuery(new ParameterizedQuery { Query = "SHOW TABLES LIKE 'plugin\\_belnetia3\\_api'" }) != "";
        }

        /// <summary>
        /// The calls a settings page makes with the account the user enters.
        /// </summary>
        private static void MakeCredentials(MockControlCenter6 host, NameValueCollection settings)
        {
            var apiModel = new ApiModel(host)
            {
                ClientId = settings["ApiClientId"],
                ClientSecret = settings["ApiClientSecret"],
                Username = settings["ApiUsername"],
                Password = settings["ApiPassword"],
                ParentGsmKeyCode = settings["ApiParentGsmKeyCode"]
            };
            Console.WriteLine($"Credentials, as a settings page makes them: granted {new ApiCaller(apiModel).GrantCredentialAccess()}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartConsole(MockControlCenter6 host)
        {
            var menu = new Menu();
            menu.Initialize(host);
            Console.WriteLine($"Menu: {menu.CreateMainToolStrip().Length} toolbar button");
            new LabTech.ControlCenter.Tabs().Initialize(host);
            Console.WriteLine("Tabs initialized");
        }
    }
}
