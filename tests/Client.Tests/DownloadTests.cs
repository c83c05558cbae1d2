/*
 * Runs the download-and-install path against a local config service. The constructor resets the
 * sandbox, starts the server on a free port with client requests redirected to it, and writes a
 * common config with two download infos for the fallback source package and platform. It then
 * copies the SampleInstaller build into the served bucket, so only target.app has a file behind
 * its info. One test follows the URL lookup, the download with progress and the installer launch;
 * the other checks the lookups that fail.
 */
using ConfigService;
using NotifyCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Client.Tests
{
    public class DownloadTests : IDisposable
    {
        private readonly ConfigServiceServer _server;
        private readonly string _served;

        public DownloadTests()
        {
            // Reset has to come before StartService, because Reset clears
            // HTTPCLIENTFACTORY_REDIRECT, which StartService then sets to the new port.
            Sandbox.Reset();
            _server = Sandbox.StartService(out _served);
            // Infos for the fallback source package and platform, as no service config is present.
            Sandbox.WriteFile(CommonConfigUtility.CommonConfigPath, @"{ 'DownloadInfos': [
                { 'SourcePackage': 'windows.netpower.powerfileopen', 'SourcePlatform': 'COM_WIN7', 'TargetPackage': 'target.app',
                  'BucketName': 'bucket', 'FilePath': 'packages/SampleInstaller.exe', 'Arguments': '--quiet' },
                { 'SourcePackage': 'windows.netpower.powerfileopen', 'SourcePlatform': 'COM_WIN7', 'TargetPackage': 'unserved.app',
                  'BucketName': 'bucket', 'FilePath': 'packages/none.exe' } ] }");
            var installer = Path.Combine(_served, "bucket", "packages", "SampleInstaller.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            // SampleInstaller.exe must sit beside the test assembly; if it does not, File.Copy
            // throws and every test in this class fails in setup.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(DownloadTests).Assembly.Location), "SampleInstaller.exe"), installer);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public async Task DownloadAndInstallAsync_DownloadsWithProgressAndStartsInstaller()
        {
            var info = NotifyContext.GetDownloadInfoConfig("target.app");
            // The URL ends with "/files/" followed by BucketName and FilePath, which the server
            // maps onto the served folder's bucket subfolders.
            Assert.EndsWith("/files/bucket/packages/SampleInstaller.exe", await NotifyContext.GetDownloadUrlAsync("target.app"));
            // The installer logs beside itself, so a log in the temp folder shows that the
            // downloaded copy there is the one started.
            var log = Path.Combine(Path.GetTempPath(), "SampleInstaller.log");
            // The stale log is deleted first, so the polling below waits for this run's log.
            File.Delete(log);
            var progress = new List<long>();

            // Every callback checks received against total, and the last received value must equal
            // the served file's length.
            await NotifyContext.DownloadAndInstallAsync(info, (received, total) => { progress.Add(received); Assert.True(received <= total); });

            var expected = new FileInfo(Path.Combine(_served, "bucket", "packages", "SampleInstaller.exe")).Length;
            Assert.Equal(expected, progress[progress.Count - 1]);
            Assert.Equal(expected, new FileInfo(Path.Combine(Path.GetTempPath(), "SampleInstaller.exe")).Length);
            // The installer is started without awaiting its exit, so the test polls up to 100 ×
            // 100 ms, which is 10 s, for the log.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.Contains("--quiet", File.ReadAllText(log));
        }

        [Fact]
        public async Task DownloadInfo_MissingInfoOrFileFails()
        {
            Assert.Null(NotifyContext.TryGetDownloadInfoConfig("other.app"));
            Assert.Throws<KeyNotFoundException>(() => NotifyContext.GetDownloadInfoConfig("other.app"));
            // unserved.app has an info but no file on the server, so fetching its URL ends in an
            // HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => NotifyContext.GetDownloadUrlAsync("unserved.app"));

            // Once the common config is gone, even target.app has no info and the lookup gives
            // null.
            File.Delete(CommonConfigUtility.CommonConfigPath);
            Assert.Null(NotifyContext.TryGetDownloadInfoConfig("target.app"));
        }
    }
}
