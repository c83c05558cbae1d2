/*
 * Plain stand-in for the maker's background-service installer (Netpower.ServiceInstaller), which
 * switches and removes Windows services: here it only keeps the states that it was given.
 */
using System.Collections.Generic;

namespace Netpower.ServiceInstaller
{
    public static class ServiceInstallerHelper
    {
        private static readonly Dictionary<string, bool> s_states = new Dictionary<string, bool>();

        public static void SetState(string name, bool enabled)
        {
            s_states[name] = enabled;
        }

        public static void Uninstall()
        {
            s_states.Clear();
        }
    }
}
