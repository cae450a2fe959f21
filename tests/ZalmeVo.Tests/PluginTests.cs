/*
 * Checks that Plugin takes its name, author, about text and version from the assembly's resources.
 * It also checks that Permissions grants full rights on every plug-in table and view.
 */
using System;
using System.Resources;
using Xunit;
using ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.LabTech.Server;

namespace ZalmeVo.Tests
{
    public class PluginTests
    {
        private static readonly ResourceManager Resources = new ResourceManager("ZalmeVo.Properties.Resources", typeof(Plugin).Assembly);

        [Fact]
        public void IdentityComesFromTheResources()
        {
            var plugin = new Plugin();

            Assert.Equal(Resources.GetString("PluginName"), plugin.Name);
            Assert.Equal(Resources.GetString("PluginAuthor"), plugin.Author);
            Assert.Equal(Resources.GetString("PluginAbout"), plugin.About);
            Assert.Equal(int.Parse(Resources.GetString("PluginVersion")), plugin.Version);
            // All four host checks return true even when the host is null.
            Assert.True(plugin.IsCompatible(null) && plugin.Install(null) && plugin.Remove(null) && plugin.IsLicensed(null));
        }

        [Fact]
        public void PermissionSetGrantsEveryPluginTableAndView()
        {
            // The permissions are asked for user 1, who is not a super admin and has no user
            // classes.
            var permissions = new Permissions().GetPermissionSet(1, false, "");

            // The set must hold 21 entries. Every key must carry the plug-in prefix and be granted
            // the same four statements.
            Assert.Equal(21, permissions.Count);
            foreach (string table in permissions.Keys)
            {
                Assert.StartsWith("plugin_belnetia3_", table);
                Assert.Equal("SELECT,INSERT,UPDATE,DELETE", permissions[table]);
            }
            Assert.True(permissions.ContainsKey("plugin_belnetia3_v_computersdatagrid"));
            Assert.True(permissions.ContainsKey("plugin_belnetia3_threathistory"));
        }
    }
}
