/*
 * Uses NotifyContext as a notification plug-in would. Start the config-service stand-in first and
 * point HTTPCLIENTFACTORY_REDIRECT at it (see the README).
 */
using NotifyCommon;
using System;
using System.IO;
using System.Threading;

namespace NotifyExample
{
    internal class Program
    {
        private class SampleCustomData
        {
            public string Title { get; set; }
            public int MaxShowsPerDay { get; set; }
        }

        private static void Main(string[] args)
        {
            // This host is not one that NotifyContext starts analytics for, so it calls Init itself.
            NotifyContext.Init();
            Console.WriteLine($"plug-in version: {NotifyContext.PluginVersion}");

            // The env file beside the plug-in.
            if (NotifyContext.GetInstallTime() == null)
                NotifyContext.SetEnvValue("InstallTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            NotifyContext.TrySetEnvValue("SourcePackage", "windows.netpower.powerfileopen");
            Console.WriteLine($"env InstallTime: {NotifyContext.GetInstallTime()}");
            Console.WriteLine($"env SourcePackage: {NotifyContext.GetEnvValue("SourcePackage")}");

            // Plug-in data with an expiry.
            NotifyContext.SetData("LastGreeting", "hello at " + DateTime.Now.ToString("HH:mm:ss"), TimeSpan.FromMinutes(1));
            var firstSeen = NotifyContext.GetOrSetData("FirstSeen", TimeSpan.FromDays(1), key => DateTime.Now.ToString("HH:mm:ss"));
            Console.WriteLine($"data LastGreeting: {NotifyContext.GetData<string>("LastGreeting")}; FirstSeen: {firstSeen}");

            // The service config, or its fallback when PCUpdateConfig.json is absent.
            var serviceConfig = NotifyContext.LoadServiceConfigOrDefault();
            Console.WriteLine($"service config: {serviceConfig.SourcePackage} on {serviceConfig.SourcePlatform}");

            // The plug-in config and its A/B roles from the config service.
            if (NotifyContext.TryInitPluginConfig("example"))
            {
                var custom = NotifyContext.GetCustomDataOrDefault<SampleCustomData>();
                Console.WriteLine($"role NotifyStyle: {NotifyContext.GetRole("NotifyStyle")}; role ShowTime: {NotifyContext.GetRole("ShowTime")}");
                Console.WriteLine($"custom data: {custom.Title}, {custom.MaxShowsPerDay} a day");
            }
            else
            {
                Console.WriteLine("plug-in config: the config service did not answer");
            }

            // A package download with the sample common config.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonConfig.json"), CommonConfigUtility.CommonConfigPath, true);
            var downloadInfo = NotifyContext.GetDownloadInfoConfig("windows.netpower.sampleapp");
            Console.WriteLine($"download address: {NotifyContext.GetDownloadUrlAsync(downloadInfo).Result}");
            var log = Path.Combine(Path.GetTempPath(), "SampleInstaller.log");
            File.Delete(log);
            NotifyContext.DownloadAndInstallAsync(downloadInfo, (received, total) => Console.WriteLine($"downloaded {received} of {total} bytes")).Wait();
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Console.WriteLine("installer: " + (File.Exists(log) ? File.ReadAllText(log).Trim() : "did not run"));
        }
    }
}
