/*
 * Exercises DatabaseEditor on plugin_belnetia3_computer_policies. It inserts four rows, then
 * deletes through DeleteNotIn, Delete and DeleteIn in turn, and after each step checks the
 * ComputerIds that remain, sorted and joined by commas.
 */
using System;
using System.Collections.Generic;
using Shared.Models;
using Xunit;
using ZalmeVo.Core.Database;

namespace ZalmeVo.Tests
{
    public class DatabaseEditorTests
    {
        private static string Ids()
        {
            return TestHost.Scalar("SELECT GROUP_CONCAT(ComputerId ORDER BY ComputerId) FROM plugin_belnetia3_computer_policies");
        }

        [Fact]
        public void ValuesAreBoundWhateverTheirTypeOrText()
        {
            var host = TestHost.NewPluginDatabase();
            var editor = new DatabaseEditor("plugin_belnetia3_computer_policies", typeof(PluginBelnetia3ComputerPolicy), host);
            var endpoints = new List<Guid> { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            for (var id = 1; id <= 4; id++)
            {
                // The values mix int, Guid text, bool and DateTime.MinValue. The names hold SQL
                // function text, which must be stored exactly as written.
                editor.Insert(new PluginBelnetia3ComputerPolicy
                {
                    ComputerId = id,
                    EndpointId = endpoints[id - 1].ToString(),
                    IsPolicyAssignmentTemporary = id == 2,
                    CurrentlyAssignedPolicyName = "AES_ENCRYPT Policy " + id,
                    TemporaryPolicyExpireTimeUtc = DateTime.MinValue
                }, true);
            }
            Assert.Equal("AES_ENCRYPT Policy 1", TestHost.Scalar("SELECT CurrentlyAssignedPolicyName FROM plugin_belnetia3_computer_policies WHERE ComputerId = 1"));

            // The list holds Guid objects while the column was written from their string form.
            // Rows 1 to 3 match, so only row 4 is deleted.
            editor.DeleteNotIn("EndpointId", new List<dynamic> { endpoints[0], endpoints[1], endpoints[2] });
            Assert.Equal("1,2,3", Ids());

            // Only row 2 was inserted as temporary, so "1,2,3" becomes "1,3".
            editor.Delete(new List<KeyValuePair<string, dynamic>> { new KeyValuePair<string, dynamic>("IsPolicyAssignmentTemporary", true) });
            Assert.Equal("1,3", Ids());

            // This removes row 1 by its endpoint, leaving "3".
            editor.DeleteIn("EndpointId", new List<dynamic> { endpoints[0] });
            Assert.Equal("3", Ids());
        }
    }
}
