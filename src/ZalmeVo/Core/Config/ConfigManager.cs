/*
 * Reads and writes appSettings entries, either in the running application's own config file or in
 * other config files registered under a caller-chosen name. A name must be passed to
 * AddMappedConfigFileLocation before the mapped read and write methods can use it. The write
 * methods save only changed entries and refresh the cached section. Configuration errors are
 * logged and swallowed, so writes fail silently and reads return null.
 */
using System.Collections.Specialized;
using System.Configuration;
using Shared.Core.Logging;

namespace ZalmeVo.Core.Config
{
    public static class ConfigManager
    {
        /// <summary>
        /// Shared by every mapped call; it maps a name to a file path and is filled only by
        /// AddMappedConfigFileLocation.
        /// </summary>
        private static NameValueCollection _settingsFiles;

        static ConfigManager()
        {
            _settingsFiles = new NameValueCollection();
        }

        public static void AddUpdateSetting(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                KeyValueConfigurationCollection settings = config.AppSettings.Settings;
                // A missing key is added and an existing one is overwritten, so repeated calls
                // with the same key keep one entry.
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }

                // Saving writes to disk, but AppSettings reads come from a cached section;
                // RefreshSection drops that cache so the next GetSetting call sees the new value.
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Only ConfigurationErrorsException is caught; any other exception reaches the
                // caller.
                FrameworkLogger.Instance.Error(ex, null);
            }
        }

        public static void AddUpdateMappedSetting(string name, string key, string value)
        {
            try
            {
                // The registered path is opened as a machine-level configuration file and written
                // back to that same file.
                Configuration config = ConfigurationManager.OpenMappedMachineConfiguration(new ConfigurationFileMap {MachineConfigFilename = _settingsFiles[name]});
                KeyValueConfigurationCollection settings = config.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }

                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                FrameworkLogger.Instance.Error(ex, null);
            }
        }

        public static void AddMappedConfigFileLocation(string name, string filepath)
        {
            try
            {
                // Registering a name again replaces its path.
                _settingsFiles[name] = filepath;
            }
            catch (ConfigurationErrorsException ex)
            {
                FrameworkLogger.Instance.Error(ex, null);
            }
        }

        public static string GetSetting(string key)
        {
            try
            {
                // Reads the cached section. A key that is not present gives null, the same result
                // as a logged error, so callers cannot tell the two apart.
                return ConfigurationManager.AppSettings[key];
            }
            catch (ConfigurationErrorsException ex)
            {
                FrameworkLogger.Instance.Error(ex, null);
                return null;
            }
        }

        public static string GetSettingMapped(string name, string key)
        {
            try
            {
                // The file is reopened on every call, so edits made elsewhere are seen here. A key
                // the file lacks gives null.
                return ConfigurationManager.OpenMappedMachineConfiguration(new ConfigurationFileMap {MachineConfigFilename = _settingsFiles[name]}).AppSettings.Settings[key]?.Value;
            }
            catch (ConfigurationErrorsException ex)
            {
                FrameworkLogger.Instance.Error(ex, null);
                return null;
            }
        }

        public static void RemoveSetting(string key)
        {
            try
            {
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Remove(key);
                // The removal is saved and the section refreshed in the same way as in
                // AddUpdateSetting.
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                FrameworkLogger.Instance.Error(ex, null);
            }
        }
    }
}
