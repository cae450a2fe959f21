using ZalmeVo.Properties;

namespace Shared.Core.Logging
{
    /// <summary>
    /// The plug-in's one logger: an ApplicationLogger writing to the folder named after the
    /// plug-in. Debug lines go to the info log at the most detailed level.
    /// </summary>
    public class FrameworkLogger : ApplicationLogger
    {
        private static FrameworkLogger _instance;

        private FrameworkLogger() : base(Resources.PluginNameWithoutUnity)
        {
        }

        public static FrameworkLogger Instance => _instance ?? (_instance = new FrameworkLogger());

        public void Debug(string message)
        {
            Info("[DEBUG] " + message, Verbosity.All);
        }
    }
}
