using System;
using System.IO;
using System.Reflection;

namespace ZalmeVo.Core
{
    /// <summary>
    /// The host loads the plug-in from its own folder, where the plug-in's dependencies lie; this
    /// lets the app domain find them there.
    /// </summary>
    public static class ResolveAssemblies
    {
        private static bool _isSetup;

        /// <summary>
        /// Safe to call many times: the handler is added once.
        /// </summary>
        public static void SetupAssemblyResolveOnCurrentAppDomain()
        {
            if (_isSetup)
            {
                return;
            }

            _isSetup = true;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPluginFolder;
        }

        private static Assembly ResolveFromPluginFolder(object sender, ResolveEventArgs args)
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var path = Path.Combine(folder ?? "", new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
