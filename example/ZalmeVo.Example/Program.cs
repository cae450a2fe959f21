using System;
using System.Configuration;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using ZalmeVo.Api;
using ZalmeVo.Core.Database;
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

            // A settings page stores the credentials in the plug-in's own table, which the
            // plug-in's schema makes; it is made first so that the page's calls can be made before
            // the server start.
            var schema = new ResourceManager("ZalmeVo.Properties.Resources", typeof(Plugin).Assembly).GetString("DatabaseSchema");
            new DatabaseCreator(schema, host).CreateDatabase();
            var apiModel = new ApiModel(host)
            {
                ClientId = settings["ApiClientId"],
                ClientSecret = settings["ApiClientSecret"],
                Username = settings["ApiUsername"],
                Password = settings["ApiPassword"],
                ParentGsmKeyCode = settings["ApiParentGsmKeyCode"]
            };
            Console.WriteLine($"Credentials, as a settings page makes them: granted {new ApiCaller(apiModel).GrantCredentialAccess()}");

            var sync2 = new Sync2();
            sync2.Initialize(host);
            Console.WriteLine("Sync2 initialized: tables, scripts, searches, groups, monitors, sites cached, timers running");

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartConsole(MockControlCenter6 host)
        {
            var menu = new Menu();
            menu.Initialize(host);
            Console.WriteLine($"Menu: {menu.CreateMainToolStrip().Length} toolbar button");
            new Tabs().Initialize(host);
            Console.WriteLine("Tabs initialized");
        }
    }
}
