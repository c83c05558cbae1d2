/*
 * Deletes a shortcut by name from desktop and Start-menu folders, adding .lnk when the name lacks
 * it. Each candidate path is handed to FileHelper.TryDeleteFile. The methods return false only if
 * an exception escapes, for example from a null name. Otherwise they return true, whether or not
 * any file existed.
 */
using Uninstall.Utils;
using System;
using System.IO;
using System.Linq;

namespace Uninstall.ViewModels
{
    public static class ShortcutHelper
    {
        public static bool TryDeleteDesktopShortcut(string shortcutName)
        {
            try
            {
                // The check ignores case, so "App" becomes "App.lnk" and "App.LNK" is kept as is.
                if (!shortcutName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    shortcutName += ".lnk";
                }
                // Desktop and DesktopDirectory normally resolve to the same folder, so the same
                // delete may simply run twice. CommonDesktopDirectory covers the all-users
                // desktop.
                var shortcutDirs = new string[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
                };
                foreach (var shortcutDir in shortcutDirs)
                {
                    var shortcutPath = Path.Combine(shortcutDir, shortcutName);
                    FileHelper.TryDeleteFile(shortcutPath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryDeleteStartMenuShortcut(string folder, string shortcutName)
        {
            try
            {
                if (!shortcutName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    shortcutName += ".lnk";
                }
                var shortcutDirs = new string[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu)
                };
                // A blank folder targets <StartMenu>\Programs\name.lnk, and otherwise
                // <StartMenu>\Programs\<folder>\name.lnk. Both the per-user and the common Start
                // menu are tried.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    shortcutDirs = shortcutDirs.Select(d => Path.Combine(d, "Programs")).ToArray();
                }
                else
                {
                    shortcutDirs = shortcutDirs.Select(d => Path.Combine(d, "Programs", folder)).ToArray();
                }
                foreach (var shortcutDir in shortcutDirs)
                {
                    var shortcutPath = Path.Combine(shortcutDir, shortcutName);
                    FileHelper.TryDeleteFile(shortcutPath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
