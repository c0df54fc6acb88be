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
        /// True when another process with the same process name is already running.
        /// </summary>
        public static bool PrevInstance()
        {
            string My = Process.GetCurrentProcess().ProcessName;
            if (Process.GetProcessesByName(My).Length > 1) { return true; }
            return false;
        }
    }
}
