/*
 * Writes a temporary config file with one appSettings key and maps it under the name "mapped". It
 * then checks that ConfigManager reads the present key and gives null for a key the file lacks.
 */
using System.IO;
using Xunit;
using ZalmeVo.Core.Config;

namespace ZalmeVo.Tests
{
    public class ConfigManagerTests
    {
        [Fact]
        public void AMappedFileGivesItsSettingsAndNullForAKeyItLacks()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><configSections>" +
                                    "<section name=\"appSettings\" type=\"System.Configuration.AppSettingsSection, System.Configuration\" />" +
                                    "</configSections><appSettings><add key=\"Present\" value=\"yes\" /></appSettings></configuration>");
            ConfigManager.AddMappedConfigFileLocation("mapped", path);

            Assert.Equal("yes", ConfigManager.GetSettingMapped("mapped", "Present"));
            Assert.Null(ConfigManager.GetSettingMapped("mapped", "Missing"));
            File.Delete(path);
        }
    }
}
