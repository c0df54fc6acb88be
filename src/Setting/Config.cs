/*
 * Keeps the application settings in one shared `Instance`, which `Save` and `Load` write and read
 * as XML in `LowMonitor.config` next to the executable.
 */
using System.IO;
using System.Xml.Serialization;

namespace NetMonitor.Setting
{
    public class Config
    {
        // シングルトンパターンで実装
        public static Config Instance;

        public string ServerIP;
        public string LocalIP;

        static Config()
        {
            Instance = new Config();
        }

        private Config()
        {
        }

        /// <summary>
        /// Default number of simulation trials, kept when a loaded file has no value for it.
        /// </summary>
        public int NumberOfSimBattle = 20000;

        public static void Save()
        {
            string path = Program.ExeDir + "LowMonitor.config";
            XmlSerializer serializer = new XmlSerializer(typeof(Config));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, Instance);
            }
        }

        public static void Load()
        {
            string path = Program.ExeDir + "LowMonitor.config";
            XmlSerializer serializer = new XmlSerializer(typeof(Config));
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                // Replaces `Instance`, so references to the old object keep the old values. With
                // `FileMode.Open`, a missing file throws here rather than falling back to
                // defaults.
                Instance = (Config)(serializer.Deserialize(stream));
            }
        }
    }
}
