using System.IO;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// The program's settings, read once from SoftConfig.xml beside the program and shared by
    /// every part.
    /// </summary>
    public class SoftConfig
    {
        /// <summary>
        /// Base address of the scroll-text server; "/scrolltext.xml" is appended.
        /// </summary>
        public string ServerUrl
        {
            get { return m_serverUrl; } set { m_serverUrl = value; }
        }
        /// <summary>
        /// Base address of the official site; "/si.ashx?..." is appended.
        /// </summary>
        public string OfficialSite
        {
            get { return m_officialSite; } set { m_officialSite = value; }
        }
        /// <summary>
        /// Setup info submitted
        /// </summary>
        public bool SSI
        {
            get { return m_ssi; } set { m_ssi = value; }
        }
        /// <summary>
        /// Last submit time, as DateTime.ToString() writes it
        /// </summary>
        public string LST
        {
            get { return m_lst; } set { m_lst = value; }
        }
        /// <summary>
        /// Database file, joined to Tool.RootPath with no separator
        /// </summary>
        public string DataBasePath
        {
            get { return m_dataBasePath; } set { m_dataBasePath = value; }
        }
        /// <summary>
        /// Folder name of the skin under skin/
        /// </summary>
        public string SkinID
        {
            get { return m_skinID; } set { m_skinID = value; }
        }

        /// <summary>
        /// Read from the file on the first call only; later calls return the same object.
        /// </summary>
        public static SoftConfig GetInstance()
        {
            if (_instance == null)
            {
                using (FileStream fs = new FileStream(ConfigPath, FileMode.Open, FileAccess.Read))
                    _instance = (SoftConfig)Serializer.Deserialize(fs);
            }
            return _instance;
        }

        /// <summary>
        /// Writes the settings back to the file, so the next process reads them.
        /// </summary>
        public static void Save(SoftConfig config)
        {
            using (FileStream fs = new FileStream(ConfigPath, FileMode.Create, FileAccess.Write))
                Serializer.Serialize(fs, config);
        }

        private string m_serverUrl;
        private string m_officialSite;
        private bool m_ssi;
        private string m_lst = "";
        private string m_dataBasePath;
        private string m_skinID;
        private static readonly string ConfigPath = Tool.RootPath + "SoftConfig.xml";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SoftConfig));
        private static SoftConfig _instance = null;
    }
}
