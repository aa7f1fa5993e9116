using System.IO;
using System.Xml.Serialization;

namespace CFRU_Builder {
    /// <summary>
    /// 画面の設定。exeと同じフォルダのsettings.xmlに保存する。保存されていない値はnullのままで、Form1の既定値が使われる。
    /// </summary>
    public class Settings {
        public string RomPath { get; set; }
        public string CfruPath { get; set; }
        public string DpePath { get; set; }
        public string CfruOffset { get; set; }
        public string DpeOffset { get; set; }
        public bool SearchFreeSpace { get; set; }

        private static string FilePath => Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location), "settings.xml");

        public static Settings Load() {
            if (!File.Exists(FilePath)) return new Settings();

            using (FileStream stream = File.OpenRead(FilePath)) {
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
        }

        public void Save() {
            using (FileStream stream = File.Create(FilePath)) {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }
    }
}
