/*
 * Keeps game plugin DLLs current. For each entry it reads an install folder from the Windows
 * registry and, if one is set, copies the DLL of the same name from the Plugins folder beside this
 * program into the game's plugin folder. A copy happens when the target is missing or its file
 * version string differs from the local one. Copy failures from I/O or access errors are logged,
 * and the loop moves on to the next entry.
 */
using System;
using System.Collections.Generic;

namespace DashServer
{
    public class PluginUpdater
    {
        /// <summary>
        /// Key and Value name a registry key and a value holding an install folder; AppendPath and
        /// FileName lead from that folder to the plugin.
        /// </summary>
        private class PluginInfo
        {
            public string Key;
            public string Value;
            public string AppendPath;
            public string FileName;
        };

        private static List<PluginInfo> PluginList;

        /// <summary>
        /// Built on first use; the last two entries share one key and put two builds of the plugin
        /// in different subfolders.
        /// </summary>
        private static void FillList()
        {
            PluginList = new List<PluginInfo>();
            PluginList.Add(new PluginInfo{
                Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 339790",
                Value = "InstallLocation",
                AppendPath = "\\Plugins\\",
                FileName = "DashPanel_RF1.dll"
            });
            PluginList.Add(new PluginInfo{
                Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 431600",
                Value = "InstallLocation",
                AppendPath = "\\Plugins\\",
                FileName = "DashPanel_RF1.dll"
            });
            PluginList.Add(new PluginInfo{
                Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 273840",
                Value = "InstallLocation",
                AppendPath = "\\Plugins\\",
                FileName = "DashPanel_RF1.dll"
            });

            PluginList.Add(new PluginInfo{
                Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 365960",
                Value = "InstallLocation",
                AppendPath = "\\Bin32\\Plugins\\",
                FileName = "DashPanel_RF2_32.dll"
            });
            PluginList.Add(new PluginInfo{
                Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 365960",
                Value = "InstallLocation",
                AppendPath = "\\Bin64\\Plugins\\",
                FileName = "DashPanel_RF2_64.dll"
            });
        }

        public static void CheckUpdatePlugins()
        {
            if(PluginList == null)
            {
                FillList();
            }

            foreach(PluginInfo p in PluginList)
            {
                string localPluginPath = AppDomain.CurrentDomain.BaseDirectory+"Plugins\\"+p.FileName;
                
                // Registry.GetValue gives null when the key is absent and the empty default when
                // the value is, so either case skips the entry.
                string s = (string)Microsoft.Win32.Registry.GetValue(p.Key, p.Value, "");
                if(string.IsNullOrEmpty(s))
                    continue;
                // AppendPath begins with a backslash, so an install folder X becomes X\Plugins\
                // followed by the file name.
                string des = s+p.AppendPath+p.FileName;
                
                bool addFile = false;

                if (!System.IO.File.Exists(des)) 
                     addFile = true;
                else
                {
                    string myFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(localPluginPath).FileVersion;

                    // Any difference, older or newer, counts; the versions are compared as
                    // strings, not ordered.
                    if(System.Diagnostics.FileVersionInfo.GetVersionInfo(des).FileVersion != myFileVersion)
                         addFile = true;
                }
                if(addFile)
                {
                    try
                    {
                        // Overwrites an existing target.
                        System.IO.File.Copy(localPluginPath,des,true);
                        DashServerProgram.Output("Copied plugin:"+Environment.NewLine+localPluginPath+Environment.NewLine+"To:"+Environment.NewLine+des+Environment.NewLine, false);
                    }
                    catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
                    {
                        DashServerProgram.Output("Attempt to copy plugin:"+Environment.NewLine+localPluginPath+Environment.NewLine+"To:"+Environment.NewLine+des+Environment.NewLine+"resulted in the following exception:", false);
                        DashServerProgram.Output(e.Message+Environment.NewLine+Environment.NewLine, false);
                    }
                }
            }
        }
    }
}
