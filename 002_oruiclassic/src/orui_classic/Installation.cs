namespace orui_classic
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// The program's installation: its settings file orui_classic.xml beside the program (the
    /// current product, and resource texts that replace the defaults the code passes), and its log.
    /// </summary>
    public class Installation
    {
        public enum LogType
        {
            info,
            error,
            warning
        }

        private static readonly object _logLock = new object();
        private readonly XmlDocument _settings = new XmlDocument();

        public Installation()
        {
            // Load throws when the file is missing or is not valid XML, so without it no
            // Installation, and neither mode, can start.
            _settings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orui_classic.xml"));
        }

        /// <summary>The product this installation runs, e.g. "esr".</summary>
        public string CurrentProduct
        {
            // Empty when the settings have no App/CurrentProduct element.
            get { return Resource("App/CurrentProduct", ""); }
        }

        /// <summary>Language of the report's dates: en, de, fr, es, it, pt or cn.</summary>
        public static string CurrentLanguage = "en";

        /// <summary>The program's data folder in the user's local application data; the log and the reports go there.</summary>
        public string AppDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "orui_classic"); }
        }

        /// <summary>Whether the installation holds several products; this one runs CurrentProduct alone.</summary>
        public bool IsSuite
        {
            get { return false; }
        }

        /// <summary>The folder of the product's log files.</summary>
        public string GetProductFolder()
        {
            return AppDataPath;
        }

        /// <summary>The folder of the product's recovery DLLs: the program's folder.</summary>
        public string ProductPath(string product)
        {
            // The trailing separator is removed, so "/opt/app/" becomes "/opt/app".
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>The text at the settings' XPath, or the default text when there is none
        /// (also when the key is no XPath, such as a recovery DLL's own text).</summary>
        public string Resource(string xpath, string defaultText)
        {
            try
            {
                XmlNode node = _settings.SelectSingleNode(xpath);
                // An element that is present but empty gives "", which replaces the default; only
                // a missing node keeps the default.
                return node != null ? node.InnerText : defaultText;
            }
            catch (XPathException)
            {
                return defaultText;
            }
        }

        /// <summary>Appends a line to orui_classic.log in the user's local application data; never throws.</summary>
        public void Log(LogType type, string text)
        {
            try
            {
                string folder = GetProductFolder();
                // CreateDirectory does nothing when the folder exists, so it can run for every
                // line.
                Directory.CreateDirectory(folder);
                // The lock is static, so lines written by several instances and threads in this
                // process do not interleave.
                lock (_logLock)
                {
                    // The time is local and carries no zone.
                    File.AppendAllText(Path.Combine(folder, "orui_classic.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The name with each character that a file name may not hold replaced by '_'.</summary>
        public static string GetValidateFileName(string name)
        {
            // Mono names only '\0' and '/' as invalid: Windows' characters are added.
            foreach (char c in new string(Path.GetInvalidFileNameChars()) + "\\/:*?\"<>|")
            {
                // Characters listed twice only cost an extra pass. For example, "a:b?.pst" becomes
                // "a_b_.pst".
                name = name.Replace(c, '_');
            }
            return name;
        }
    }
}
