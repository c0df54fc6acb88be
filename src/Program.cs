/*
 * Starts the monitor: it refuses a second running instance, sets code page 932 (Shift-JIS), fixes
 * the executable and data folders, then runs `MainWindow` on an STA thread. It also offers helpers
 * that dump raw bytes or a written-out object to uniquely named files in a `debug` folder and
 * silently ignore write failures. The three output flags are volatile, so a write on one thread is
 * seen by reads on others.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace NetMonitor
{
    static class Program
    {
        public static string ExeDir
        {
            get;
            private set;
        }

        public static string DataDir
        {
            get;
            private set;
        }

        public static DateTime StartTime
        {
            get;
            private set;
        }

        public static volatile bool FlagOutputAmf;
        public static volatile bool FlagOutputGz;
        public static volatile bool FlagOutputTxt;
        
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Set first, since `DataDir` and every output path are built by plain concatenation
            // onto it, which assumes it ends with a path separator.
            ExeDir = BravaLix._Library.Sys.ExeDir;

            // A second copy shows a message and exits before any window is created.
            if (BravaLix._Library.Sys.PrevInstance())
            {
                MessageBox.Show("二重に起動できません", "既に起動しています");
                return;
            }

            BravaLix._Library.LangManager.setEncode(932);
            DataDir = ExeDir + @"LoWData\";

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }

        /// <summary>
        /// Builds a name from the time down to ten-thousandths of a second plus a counter. If
        /// `&lt;stamp&gt;_0` with the given extension exists, `_1` is tried, then `_2`, and so on.
        /// The `debug` folder is created on first use.
        /// </summary>
        private static string getOutputpath(string ext, DateTime time)
        {
            string debugDir = ExeDir + @"debug\";
            if (!Directory.Exists(debugDir))
            {
                System.IO.Directory.CreateDirectory(debugDir);
            }
            string result;
            int i = 0;
            string dtstr = time.ToString("yyyyMMddHHmmssffff");
            while (true)
            {
                result = debugDir + dtstr + "_" + i.ToString() + ext;
                if (!File.Exists(result))
                    break;
                i++;
            }
            return result;
        }

        public static void OutputDebugFile(byte[] payload, string ext, DateTime time)
        {
            try
            {
                // Any exception is swallowed, so a failed dump never interrupts capture.
                File.WriteAllBytes(getOutputpath(ext, time), payload);
            }
            catch { }
        }

        public static void OutputDebugFile(NetMonitor.AmfFormat.AmfObjectData objData, string ext, DateTime time)
        {
            FileStream file = null;
            StreamWriter stream = null;
            try
            {
                file= new System.IO.FileStream(getOutputpath(ext, time), System.IO.FileMode.Create);
                stream = new System.IO.StreamWriter(file, System.Text.Encoding.UTF8);
                objData.Write(stream, 0, 999);
            }
            catch { }
            finally
            {
                // Closing the `StreamWriter` also closes the `FileStream`, so the file is closed
                // directly only when the writer was never created.
                if (stream != null)
                {
                    stream.Close();
                }
                else if(file != null)
                {
                    file.Close();
                }
            }
        }
    }
}
