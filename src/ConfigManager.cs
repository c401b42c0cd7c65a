using System;
using System.IO;
using System.Xml;

namespace CPDev.ConfigManager
{
    /// <summary>
    /// Settings of the library, read from ConfigManager.xml in the program's folder; a missing
    /// file leaves the defaults.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// The one shared instance, with the settings read when it is first used.
        /// </summary>
        public static readonly ConfigManager ROM = new ConfigManager();

        XmlElement settings;

        ConfigManager()
        {
            InitializeConfigManager();
        }

        /// <summary>
        /// Name of the root element of the project description files.
        /// </summary>
        public string gCPDevRootConst { get; private set; }

        /// <summary>
        /// Reads the settings file again.
        /// </summary>
        public void InitializeConfigManager()
        {
            gCPDevRootConst = "CPDEV";
            settings = null;

            string fileName = Path.Combine(AppContext.BaseDirectory, "ConfigManager.xml");
            if (!File.Exists(fileName))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            settings = doc.DocumentElement;
            if (!String.IsNullOrEmpty(settings.GetAttribute("Root")))
                gCPDevRootConst = settings.GetAttribute("Root");
        }

        /// <summary>
        /// A key SECTION.Name reads attribute Name of element SECTION; a missing or non-integer
        /// value gives defaultValue.
        /// </summary>
        public int ReadConfigInt(string key, int defaultValue)
        {
            string[] parts = key.Split('.');
            XmlElement section = settings == null ? null : settings.SelectSingleNode(parts[0]) as XmlElement;

            int value;
            if (section != null && Int32.TryParse(section.GetAttribute(parts[1]), out value))
                return value;
            return defaultValue;
        }
    }
}
