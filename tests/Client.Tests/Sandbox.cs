using ConfigService;
using NotifyCommon;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Client.Tests
{
    /// <summary>
    /// Points the per-user data folders at a temporary folder and clears what the tests leave there.
    /// </summary>
    internal static class Sandbox
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }

        /// <summary>
        /// Empties the data folders and the env file beside the library.
        /// </summary>
        public static void Reset()
        {
            var data = Path.Combine(Root, "data");
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            File.Delete(Path.Combine(NotifyContext.CurrentPluginDirectory, "env"));
            Environment.SetEnvironmentVariable("HTTPCLIENTFACTORY_REDIRECT", null);
        }

        /// <summary>
        /// Starts the config-service stand-in on a free port, serving a new folder, and sends the
        /// HttpClientFactory's requests to it.
        /// </summary>
        public static ConfigServiceServer StartService(out string servedRoot)
        {
            servedRoot = Path.Combine(Root, "served-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(servedRoot);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new ConfigServiceServer(port, servedRoot);
            server.Start();
            Environment.SetEnvironmentVariable("HTTPCLIENTFACTORY_REDIRECT", $"http://127.0.0.1:{port}");
            return server;
        }

        public static void WriteFile(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }
    }
}
