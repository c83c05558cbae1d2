/*
 * Stand-in for a downloaded product installer: it installs nothing, and records that it ran, with
 * its arguments, in SampleInstaller.log beside itself.
 */
using System;
using System.IO;

namespace SampleInstaller
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var line = "installed with: " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleInstaller.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
