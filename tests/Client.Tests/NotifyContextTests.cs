/*
 * Tests NotifyContext's local state in the sandbox. Covered are the env file of key=value lines
 * beside the plug-in, the service config file that overrides env values and built-in defaults, and
 * the expiring data store. Also covered are the analytics builder filled by Init and
 * TargetInstaller's per-target saved config. Sandbox.Reset runs before each test, so no env file,
 * service config or stored data carries over between tests.
 */
using Netpower.Models.App;
using NotifyCommon;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Client.Tests
{
    public class NotifyContextTests
    {
        public NotifyContextTests()
        {
            // xUnit creates a new instance for each test, so this reset runs once per test.
            Sandbox.Reset();
        }

        /// <summary>
        /// This is the same env file path that Sandbox.Reset deletes.
        /// </summary>
        private static string EnvFile => Path.Combine(NotifyContext.CurrentPluginDirectory, "env");

        private static void WriteServiceConfig(string json) => Sandbox.WriteFile(ServiceConfigUtility.ServiceConfigPath, json);

        [Fact]
        public void Init_StartsAnalyticsWithPlatformVersionAndCampaignFields()
        {
            // Init maps Sem_Kid to "kid" and Sem_ClickId to "qhclickid". It copies SourcePackage
            // as is and prefixes each Params key with "Source_", so "channel" becomes
            // "Source_channel".
            WriteServiceConfig("{ 'SourcePackage': 'pkg', 'SourcePlatform': 'COM_WIN7', 'Sem_Kid': 'k1', 'Sem_ClickId': 'c1', 'Params': { 'channel': 'abc' } }");

            NotifyContext.Init();

            var builder = NotifyContext.Analysis.Builder;
            Assert.Equal(PublishPlatform.COM_WIN7, builder.AppOptions.Platform);
            // The app version is the plug-in version read from the package json, as the next test
            // also expects.
            Assert.Equal("2.3.4", builder.AppOptions.AppVersion);
            var userInfo = builder.BuildParams().Params.UserInfo;
            Assert.Equal("k1", userInfo["kid"]);
            Assert.Equal("c1", userInfo["qhclickid"]);
            Assert.Equal("pkg", userInfo["SourcePackage"]);
            Assert.Equal("abc", userInfo["Source_channel"]);
        }

        [Fact]
        public void PluginVersion_IsReadFromPackageJson()
        {
            Assert.Equal(new Version(2, 3, 4), NotifyContext.PluginVersion);
        }

        [Fact]
        public void EnvFile_ValuesAndTimesAreWrittenAndReadBack()
        {
            NotifyContext.SetEnvValue("InstallTime", "2024-01-02 03:04:05");
            Assert.True(NotifyContext.TrySetEnvValue("LAST_SHOW_TIME", "2024-02-03 04:05:06"));
            NotifyContext.SetEnvValue("SourcePlatform", "COM_WIN7");

            // Keys match case-insensitively, so "sourceplatform" finds the value set as
            // "SourcePlatform".
            Assert.Equal("COM_WIN7", NotifyContext.GetEnvValue("sourceplatform"));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), NotifyContext.GetInstallTime());
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6), NotifyContext.GetLastNotifyTime());
            // A missing key gives null rather than throwing.
            Assert.Null(NotifyContext.GetEnvValue("Missing"));
        }

        [Fact]
        public void EnvFile_LinesSplitAtFirstEqualsAndLaterKeyWins()
        {
            // Each line is split at its first '='. "a=b=c" gives a → "b=c", "empty=" gives an
            // empty value, and "no equals" is dropped. KEY=1 followed by key=2 leaves "2" for any
            // casing. An unparsable InstallTime reads as null, and LAST_SHOW_TIME is absent here,
            // so the last notify time is null too.
            File.WriteAllLines(EnvFile, new[] { "a=b=c", "empty=", "no equals", "KEY=1", "key=2", "InstallTime=not a date" });

            Assert.Equal("b=c", NotifyContext.GetEnvValue("a"));
            Assert.Equal("", NotifyContext.GetEnvValue("empty"));
            Assert.Null(NotifyContext.GetEnvValue("no equals"));
            Assert.Equal("2", NotifyContext.GetEnvValue("Key"));
            Assert.Null(NotifyContext.GetInstallTime());
            Assert.Null(NotifyContext.GetLastNotifyTime());
        }

        [Fact]
        public void EnvironmentDictionary_ConvertsEnumsByNumberOrName()
        {
            // GetValue<T> turns an enum from its number ("0") or its name and looks keys up
            // case-insensitively. Unlike GetEnvValue, it throws KeyNotFoundException for a missing
            // key.
            var env = new PluginEnvironmentDictionary { ["Platform"] = "0", ["Named"] = "COM_WIN7", ["Count"] = "7" };

            Assert.Equal(PublishPlatform.COM_WIN7, env.GetValue<PublishPlatform>("platform"));
            Assert.Equal(PublishPlatform.COM_WIN7, env.GetValue<PublishPlatform>("Named"));
            Assert.Equal(7, env.GetValue<int>("Count"));
            Assert.Throws<KeyNotFoundException>(() => env.GetValue<int>("Missing"));
        }

        [Fact]
        public void SourcePlatformAndPackage_PreferServiceConfigThenEnvFile()
        {
            // With no service config file, both properties come from the env file.
            NotifyContext.SetEnvValue("SourcePackage", "env.pkg");
            NotifyContext.SetEnvValue("SourcePlatform", "ENV_PLATFORM");
            Assert.Equal("env.pkg", NotifyContext.SourcePackage);
            Assert.Equal("ENV_PLATFORM", NotifyContext.SourcePlatform);

            // Once the service config file exists, its values win over the env file.
            WriteServiceConfig("{ 'SourcePackage': 'service.pkg', 'SourcePlatform': 'COM_WIN7' }");
            Assert.Equal("service.pkg", NotifyContext.SourcePackage);
            Assert.Equal("COM_WIN7", NotifyContext.SourcePlatform);
        }

        [Fact]
        public void ServiceConfig_LoadsFileElseFallsBackToEnvThenDefaults()
        {
            // With no service config file, LoadServiceConfig throws an IOException subtype.
            // LoadServiceConfigOrDefault instead falls back to the default package and platform.
            Assert.ThrowsAny<IOException>(() => ServiceConfigUtility.LoadServiceConfig());
            var fallback = NotifyContext.LoadServiceConfigOrDefault();
            Assert.Equal("windows.netpower.powerfileopen", fallback.SourcePackage);
            Assert.Equal("COM_WIN7", fallback.SourcePlatform);

            NotifyContext.SetEnvValue("SourcePackage", "env.pkg");
            // An env value takes precedence over the built-in default.
            Assert.Equal("env.pkg", NotifyContext.LoadServiceConfigOrDefault().SourcePackage);

            WriteServiceConfig("{ 'SourcePackage': 'service.pkg', 'Sem_PlanId': 'p1' }");
            var config = NotifyContext.LoadServiceConfigOrDefault();
            Assert.Equal("service.pkg", config.SourcePackage);
            Assert.Equal("p1", config.Sem_PlanId);
        }

        [Fact]
        public void Data_IsSavedReadAndRemoved()
        {
            // A null expiry stores the value with no time limit.
            NotifyContext.SetData("count", 5, null);
            Assert.Equal(5, NotifyContext.GetData<int>("count"));

            int created = 0;
            // The factory runs only when the key is missing, so the second call returns the stored
            // "made" and created stays at 1.
            Assert.Equal("made", NotifyContext.GetOrSetData("made", TimeSpan.FromHours(1), key => { created++; return "made"; }));
            Assert.Equal("made", NotifyContext.GetOrSetData("made", TimeSpan.FromHours(1), key => { created++; return "again"; }));
            Assert.Equal(1, created);

            Assert.Equal(7, NotifyContext.GetOrSetData("number", null, key => 7));
            Assert.Equal(7, NotifyContext.GetData<int>("number"));

            Assert.True(NotifyContext.RemoveData("made"));
            Assert.False(NotifyContext.TryGetData<string>("made", out _));
            // RemoveData reports true even for a key that was never set, and TrySetData refuses a
            // null value.
            Assert.True(NotifyContext.RemoveData("never-set"));
            Assert.False(NotifyContext.TrySetData<string>("null", null, null));
        }

        [Fact]
        public void Data_ExpiredValueReadsAsMissingAndIsCreatedAgain()
        {
            // A negative lifetime stores an entry that is already expired, so TrySetData still
            // returns true.
            Assert.True(NotifyContext.TrySetData("old", "stale", TimeSpan.FromSeconds(-1)));

            Assert.Null(NotifyContext.GetData<string>("old"));
            Assert.False(NotifyContext.TryGetData<string>("old", out _));
            // GetOrSetData treats the expired entry as missing and stores the factory's result in
            // its place.
            Assert.Equal("fresh", NotifyContext.GetOrSetData("old", null, key => "fresh"));
            Assert.Equal("fresh", NotifyContext.GetData<string>("old"));

            Assert.True(NotifyContext.TrySetData("oldNumber", 1, TimeSpan.FromSeconds(-1)));
            // Expiry works the same way for value types.
            Assert.Equal(2, NotifyContext.GetOrSetData("oldNumber", null, key => 2));
        }

        [Fact]
        public void TargetInstaller_SavesServiceFieldsForTargetAndLoadsThem()
        {
            // Without a service config file there is nothing to save for the target, so this
            // returns false.
            Assert.False(TargetInstaller.TrySaveTargetInstallConfig("target.pkg", "WIN"));

            WriteServiceConfig("{ 'SourcePackage': 'service.pkg', 'Sem_Kid': 'k9', 'Params': { 'a': 'b' } }");
            Assert.True(TargetInstaller.TrySaveTargetInstallConfig("target.pkg", "WIN"));

            // Fields are saved per target package and platform, so the same package under "OTHER"
            // loads null.
            var loaded = TargetInstaller.TryLoadTargetInstallConfig("target.pkg", "WIN");
            Assert.Equal("target.pkg", loaded.TargetPackage);
            Assert.Equal("service.pkg", loaded.SourcePackage);
            Assert.Equal("k9", loaded.Sem_Kid);
            Assert.Equal("b", loaded.Params["a"]);
            Assert.Null(TargetInstaller.TryLoadTargetInstallConfig("target.pkg", "OTHER"));
        }
    }
}
