/*
 * Holds the data-access settings and a string table of app settings, kept as one shared instance
 * loaded from an XML file named alpha.config. GetConfigInstance looks for the file in the current
 * directory first, then under the web application root when an HTTP request context exists, and
 * reads the settings by element position. CreateConfigFile writes the same element layout, so a
 * file it writes can be read back, but it does not touch the shared instance. When no file is
 * found the instance stays null and each later call searches again.
 */
using MySql.Data.MySqlClient;
using System;
using System.Xml;
using Alpha.Generic;
namespace Alpha
{
    public class AlphaConfiguration
    {
        #region ==== 字段 ====

        string _connectionString = null;
        string _dbProvider = null;
        string _dbProviderAssembly = null;
        bool _useCache = false;
        bool isWeb = false;
        /// <summary>
        /// Filled by GetConfigInstance from the add elements under AppSettings and written back in
        /// that form by CreateConfigFile.
        /// </summary>
        public ThreadSafeDictionary<string, string> AppSettings = new ThreadSafeDictionary<string, string>();
        #endregion

        #region ==== 加载配置 ====
        public const string DefualtProviderAssembly = "QuaraTra";
        public const string DefualtProvider = "Alpha.DataBase.MySQLProvider";
        /// <summary>
        /// A relative name, joined to the current directory with '/' or mapped under the web root
        /// as ~/alpha.config.
        /// </summary>
        public static string ConfigFilePath { get { return "alpha.config"; } }
        static readonly object syncObj = new object();
        /// <summary>
        /// Volatile so the unlocked null check in GetConfigInstance sees an instance only after it
        /// has been assigned.
        /// </summary>
        private static volatile AlphaConfiguration _instance = null;
        #endregion

        #region ==== 公开属性 ====
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string DBProvider
        {
            get { return _dbProvider; }
            set { _dbProvider = value; }
        }

        public string DBProviderAssembly
        {
            get { return _dbProviderAssembly; }
            set { _dbProviderAssembly = value; }
        }

        public bool UseCache
        {
            get { return _useCache; }
            set { _useCache = value; }
        }

        /// <summary>
        /// Set only while loading, and only when the file was not in the current directory; it then
        /// records whether a request context was present, whether or not the web file exists.
        /// </summary>
        public bool IsWeb
        {
            get
            {
                return isWeb;
            }
            internal set
            {
                isWeb = value;
            }
        }
        #endregion
        
        /// <summary>
        /// Element order here must match the positions GetConfigInstance reads: ConnectionString,
        /// DBProvider, DBProviderAssembly, then UseCache. XmlWriter.Create replaces any existing
        /// file at filePath.
        /// </summary>
        public static void CreateConfigFile(string filePath, AlphaConfiguration configInstance)
        {

            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;

            using (XmlWriter xw = XmlWriter.Create(filePath, xws))
            {
                xw.WriteStartDocument(true);
                xw.WriteStartElement("AlphaConfiguration");
                xw.WriteAttributeString("version", "1.0");

                xw.WriteStartElement("DataAccessProvidersConfig");
                xw.WriteElementString("ConnectionString", configInstance.ConnectionString);
                xw.WriteElementString("DBProvider", configInstance.DBProvider);
                xw.WriteElementString("DBProviderAssembly", configInstance.DBProviderAssembly);
                // bool.ToString gives True or False, which bool.Parse reads back.
                xw.WriteElementString("UseCache", configInstance.UseCache.ToString());
                xw.WriteEndElement();

                xw.WriteStartElement("AppSettings");
                {
                    // Each setting becomes an add element with key and value attributes, as
                    // GetConfigInstance reads it, so any string can be a key.
                    foreach (var setting in configInstance.AppSettings)
                    {
                        xw.WriteStartElement("add");
                        xw.WriteAttributeString("key", setting.Key);
                        xw.WriteAttributeString("value", setting.Value);
                        xw.WriteEndElement();
                    }
                }
                xw.WriteEndElement();

                xw.WriteEndElement();
                xw.WriteEndDocument();
                xw.Flush();
            }
        }

        /// <summary>
        /// Rewrites the whole file; an instance already loaded by GetConfigInstance keeps its old
        /// values.
        /// </summary>
        public static void ModifyConfigFile(string filePath, AlphaConfiguration modifiedInstance)
        {
            CreateConfigFile(filePath, modifiedInstance);
        }

        public static AlphaConfiguration GetConfigInstance()
        {
            // Double-checked locking: the outer check skips the lock once loaded, and the inner
            // one stops a thread that waited on the lock from loading a second time.
            if (_instance == null)
            {
                lock (syncObj)
                {
                    if (_instance == null)
                    {
                        XmlDocument document = new XmlDocument();
                        // With no resolver, DTDs or external entities named in the file are not
                        // fetched.
                        document.XmlResolver = null;
                        // Built in a local and published only when loaded, so another thread never
                        // sees a half-built instance and a failed load is not kept.
                        AlphaConfiguration instance = new AlphaConfiguration();
                        bool useWebPath = false;

                        bool configFound = System.IO.File.Exists(System.Environment.CurrentDirectory + System.IO.Path.AltDirectorySeparatorChar + ConfigFilePath);
                        if (!configFound)
                        {
                            // Only reached when the file is missing from the current directory;
                            // outside a request the search ends here with configFound false.
                            if (System.Web.HttpContext.Current != null)
                            {
                                configFound = System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath("~/" + ConfigFilePath));
                                useWebPath = true;
                                instance.IsWeb = true;
                            }
                            else
                            {
                                useWebPath = false;
                                instance.IsWeb = false;
                            }
                        }

                        if (configFound)
                        {
                            if (!useWebPath)
                            {
                                document.Load(System.Environment.CurrentDirectory + System.IO.Path.AltDirectorySeparatorChar + ConfigFilePath);
                            }
                            else
                            {
                                document.Load(System.Web.HttpContext.Current.Server.MapPath("~/" + ConfigFilePath));
                            }

                            // Values are read by position, not by name: the first child of the
                            // root must hold the four settings in the order CreateConfigFile
                            // writes them, and an XML comment among them would shift the indices.
                            instance.ConnectionString = document.DocumentElement.FirstChild.FirstChild.InnerText;
                            instance.DBProvider = document.DocumentElement.FirstChild.ChildNodes[1].InnerText;
                            instance.DBProviderAssembly = document.DocumentElement.FirstChild.ChildNodes[2].InnerText;
                            // bool.Parse ignores case and surrounding spaces; other text throws
                            // FormatException, which leaves the lock with _instance still null, so
                            // the next call loads again.
                            instance.UseCache = bool.Parse(document.DocumentElement.FirstChild.ChildNodes[3].InnerText);


                            // Takes the first AppSettings element anywhere in the document; a
                            // child without a key or value attribute gets null from the lookup and
                            // throws.
                            foreach (XmlNode childNode in document.DocumentElement.SelectNodes("//AppSettings")[0].ChildNodes)
                            {
                                instance.AppSettings.Add(childNode.Attributes["key"].Value, childNode.Attributes["value"].Value);
                            }
                        }
                        else
                        {
                            // Publishing null leaves the shared instance unset, so callers get
                            // null and the search repeats on the next call.
                            instance = null;
                        }
                        _instance = instance;
                    }

                }
            }
            return _instance;
        }
    }
}
