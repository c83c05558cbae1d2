using System;
using System.Threading;

namespace ConfigService
{
    internal class Program
    {
        /// <summary>
        /// ConfigService.exe PORT FOLDER: serves FOLDER on 127.0.0.1:PORT until the process is ended.
        /// </summary>
        private static void Main(string[] args)
        {
            var server = new ConfigServiceServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine($"Config-service stand-in on http://127.0.0.1:{args[0]}/ serving {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
