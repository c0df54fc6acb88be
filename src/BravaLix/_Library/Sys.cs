using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BravaLix._Library
{
    public static class Sys
    {
        public static readonly string ExePath;
        public static readonly string ExeDir;
        public static readonly string ExeName;

        static Sys()
        {
            ExePath = Application.ExecutablePath;
            ExeDir = Path.GetDirectoryName(ExePath) + @"\";
            ExeName = Path.GetFileName(ExePath);
        }

        /// <summary>
        /// True when another process with the same process name is already running, or, under
        /// Mono, a runtime process whose command line names this exe.
        /// </summary>
        public static bool PrevInstance()
        {
            string myName = Process.GetCurrentProcess().ProcessName;
            if (Process.GetProcessesByName(myName).Length > 1) { return true; }
            // Mono names another copy after the runtime, so its command line is read instead.
            int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                string cmdline = "/proc/" + p.Id + "/cmdline";
                try
                {
                    if (p.Id != self && p.ProcessName.StartsWith("mono") && File.Exists(cmdline)
                        && Array.Exists(File.ReadAllText(cmdline).Split('\0'), arg => Path.GetFileName(arg) == ExeName)) { return true; }
                }
                catch { }
            }
            return false;
        }
    }
}
