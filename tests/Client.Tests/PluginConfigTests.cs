/*
 * Checks TryInitPluginConfig against the local config service. A plug-in is served as
 * "<name>_version", holding an integer, and "<name>_config.json", holding AB tests and Custom
 * data, under windows-inner/pc-service/PluginConfigs. The tests cover drawing roles by weight,
 * asking the service at most once a day, and fetching only a higher version. They also cover
 * keeping roles until a test's version rises, locked roles, and reading the local copy once the
 * server is gone. Recheck clears today's download mark so that the next call asks the service
 * again.
 */
using ConfigService;
using NotifyCommon;
using System;
using System.IO;
using Xunit;

namespace Client.Tests
{
    public class PluginConfigTests : IDisposable
    {
        private class Custom
        {
            public string Title { get; set; }
        }

        private readonly ConfigServiceServer _server;
        private readonly string _served;

        public PluginConfigTests()
        {
            Sandbox.Reset();
            _server = Sandbox.StartService(out _served);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Puts a plug-in config and its version on the config service.
        /// </summary>
        private void Serve(string name, int version, string config)
        {
            var dir = Path.Combine(_served, "windows-inner", "pc-service", "PluginConfigs");
            Sandbox.WriteFile(Path.Combine(dir, name + "_version"), version.ToString());
            Sandbox.WriteFile(Path.Combine(dir, name + "_config.json"), config);
        }

        private static string Config(string title, string abTests = "") =>
            "{ 'ABTestConfig': [" + abTests + "], 'Custom': { 'Title': '" + title + "' } }";

        /// <summary>
        /// Each test gets roles A and B. A weight of 0 keeps a role from being drawn, which makes
        /// the tests' outcomes fixed. LockedRoless is a comma-separated list of roles.
        /// </summary>
        private static string AbTest(string name, int version, int weightA, int weightB, string locked = null) =>
            $"{{ 'Name': '{name}', 'Version': {version}, 'LockedRoless': '{locked}', 'RoleItems': [ {{ 'Role': 'A', 'Weight': {weightA} }}, {{ 'Role': 'B', 'Weight': {weightB} }} ] }}";

        private static string Title => NotifyContext.GetCustomDataOrDefault<Custom>().Title;

        private static bool Recheck(string name)
        {
            // Without this, a second call on the same day does not fetch, as the once-a-day test
            // shows.
            PluginConfigUtility.RemoveDownloadedToday();
            return NotifyContext.TryInitPluginConfig(name);
        }

        [Fact]
        public void TryInitPluginConfig_DownloadsRolesAndCustomData()
        {
            Serve("main", 3, Config("hello", AbTest("Style", 1, 0, 1) + "," + AbTest("Size", 1, 1, 0)));

            Assert.True(NotifyContext.TryInitPluginConfig("main"));

            // Style has weights 0 for A and 1 for B, so it draws B, while Size draws A. IsRole
            // ignores case, an unknown test reads as "A", and each drawn role is added to the
            // analytics user info under the test's name.
            Assert.Equal("B", NotifyContext.GetRole("Style"));
            Assert.True(NotifyContext.IsRole("Style", "b"));
            Assert.Equal("A", NotifyContext.GetRole("Size"));
            Assert.Equal("A", NotifyContext.GetRole("Unknown"));
            Assert.Equal("hello", Title);
            Assert.Equal("B", NotifyContext.Analysis.Builder.BuildParams().Params.UserInfo["Style"]);
        }

        [Fact]
        public void TryInitPluginConfig_AsksOnceADayAndDownloadsOnlyANewerVersion()
        {
            Serve("daily", 3, Config("first"));
            Assert.True(NotifyContext.TryInitPluginConfig("daily"));

            // Version 4 is served, but a same-day call keeps "first". After Recheck, 4 is above 3
            // and "second" loads, while version 2 is older and is skipped.
            Serve("daily", 4, Config("second"));
            Assert.True(NotifyContext.TryInitPluginConfig("daily"));
            Assert.Equal("first", Title);

            Assert.True(Recheck("daily"));
            Assert.Equal("second", Title);

            Serve("daily", 2, Config("older"));
            Assert.True(Recheck("daily"));
            Assert.Equal("second", Title);
        }

        [Fact]
        public void TryInitPluginConfig_KeepsRolesUntilTestVersionRisesAndLockedRolesAlways()
        {
            Serve("roles", 1, Config("", AbTest("Kept", 1, 1, 0) + "," + AbTest("Locked", 1, 0, 1, "B, C")));
            Assert.True(NotifyContext.TryInitPluginConfig("roles"));
            Assert.Equal("A", NotifyContext.GetRole("Kept"));

            // Kept keeps test version 1, so its A stays even though only B now has weight. Locked
            // first drew B, which is in "B, C", so it keeps B as its version rises and its weights
            // turn to A.
            Serve("roles", 2, Config("", AbTest("Kept", 1, 0, 1) + "," + AbTest("Locked", 2, 1, 0, "B, C")));
            Assert.True(Recheck("roles"));
            Assert.Equal("A", NotifyContext.GetRole("Kept"));

            // Kept's test version rises to 2, so it is drawn again and gets B.
            Serve("roles", 3, Config("", AbTest("Kept", 2, 0, 1) + "," + AbTest("Locked", 3, 1, 0, "B, C")));
            Assert.True(Recheck("roles"));
            Assert.Equal("B", NotifyContext.GetRole("Kept"));
            // The locked role is stored in a file under ConfigDir/ABTest/<plug-in>/<test>.
            var lockedFile = Path.Combine(PluginConfigUtility.ConfigDir, "ABTest", "roles", "Locked");
            Assert.Contains("\"Role\":\"B\"", File.ReadAllText(lockedFile));
            Assert.Equal("B", NotifyContext.GetRole("Locked"));
        }

        [Fact]
        public void TryInitPluginConfig_NotFoundGivesDefaultsAndUnreachableReadsLocalCopyOrFails()
        {
            // A plug-in the service does not have still succeeds, giving role A for any test and
            // null Custom data.
            Assert.True(NotifyContext.TryInitPluginConfig("absent"));
            Assert.Equal("A", NotifyContext.GetRole("Any"));
            Assert.Null(Title);

            Serve("cached", 1, Config("local"));
            Assert.True(NotifyContext.TryInitPluginConfig("cached"));
            // With the server down, a plug-in fetched earlier loads from its local copy, while one
            // never fetched fails.
            _server.Dispose();
            Assert.True(Recheck("cached"));
            Assert.Equal("local", Title);
            Assert.False(NotifyContext.TryInitPluginConfig("unreachable"));
        }
    }
}
