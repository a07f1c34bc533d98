/*
 * Edits the executable's config file for the settings screen: one shared instance loads the file
 * into an XML document once, setters change values of existing appSettings entries in that
 * document and raise a property change, and Save writes the document back. Setting SystemFolder or
 * OutgoingRootFolder also rewrites the paths that sit under them. The file is the same one
 * ConfigHelper appends default entries to.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Converter;
using Shared.Base;

namespace MonitoringInput
{
    public class ConfigPropertyEditor : BasePropertyChanged
    {
        private static object __locker = new object();
        private static ConfigPropertyEditor _instance;
        /// <summary>
        /// The fixed file name next to the executing assembly, the same file that
        /// ConfigHelper.addElementToConfigFile rewrites.
        /// </summary>
        public static string ConfigFileName 
        { 
            get {
                return System.IO.Path.Combine(getAssemblyPath(), "MonitoringInput.exe.config");
            } 
        }

        // make Singleton
        private ConfigPropertyEditor()
        {
            loadFromFile();
        }

        /// <summary>
        /// Created lazily under the lock; the file is read only at that moment, so entries written
        /// to it later by other code are not in the document that Save writes back whole.
        /// </summary>
        public static ConfigPropertyEditor Instance
        {
            get
            {
                lock (__locker)
                {
                    if (_instance == null)
                        _instance = new ConfigPropertyEditor();

                    return _instance;
                }
            }
        }

        // Load from File
        private XDocument _doc;
        private void loadFromFile()
        {
            _doc = XDocument.Parse(Utils.ReadFile(ConfigFileName));
        }

        // Save to File
        private void saveToFile()
        {
            Utils.WriteFile(ConfigFileName, _doc.ToString());
        }
        public void Save()
        {
            saveToFile();
        }

        // Get AppSettings node
        private XElement _appSettings
        {
            get
            {
                // _doc is null only if loading did not happen, and then every lookup yields null.
                if (_doc == null)
                    return null;

                return _doc.Root.Element("appSettings");
            }
        }


        /// <summary>
        /// Returns the value of the first add element whose key matches, or null when none does.
        /// </summary>
        private string getConfigValue(string key)
        {
            if (_appSettings == null)
                return null;

            return _appSettings.Elements("add")
                               .Where(item => item.Attribute("key") != null && item.Attribute("key").Value == key)
                               .Select(item => item.Attribute("value").Value)
                               .FirstOrDefault();
        }

        /// <summary>
        /// Updates an existing entry only; the key must already have an add element in appSettings,
        /// because no new element is created here.
        /// </summary>
        private void setConfigValue(string key, string value)
        {
            var element =
                _appSettings.Elements("add")
                            .Where(item => item.Attribute("key") != null && item.Attribute("key").Value == key)
                            .FirstOrDefault();

            // Changes only the in-memory document; nothing reaches disk until Save.
            element.Attribute("value").Value = value;
        }

        public string TemplateFolder
        {
            get { return getConfigValue("TemplateFolder"); }
            set
            {
                setConfigValue("TemplateFolder", value);
                RaisePropertyChanged("TemplateFolder");
            }
        }

        public string ReportFolder
        {
            get { return getConfigValue("ReportFolder"); }
            set
            {
                setConfigValue("ReportFolder", value);
                RaisePropertyChanged("ReportFolder");
            }
        }

        public string BackupFolder
        {
            get { return getConfigValue("BackupFolder"); }
            set
            {
                setConfigValue("BackupFolder", value);
                RaisePropertyChanged("BackupFolder");
            }
        }

        public string SystemFolder
        {
            get { return getConfigValue("SystemFolder"); }
            set
            {
                setConfigValue("SystemFolder", value);
                RaisePropertyChanged("SystemFolder");

                // The six file paths are reset to fixed names inside the new folder, e.g. "D:\Sys"
                // gives "D:\Sys\Tree.xml"; a change notification is raised only for SystemFolder
                // itself.
                setConfigValue("DistributionFileName", System.IO.Path.Combine(value, "DistributionList.xml"));
                setConfigValue("CurrentUserFileName", System.IO.Path.Combine(value, "CurrentUser.xml"));
                setConfigValue("UpLevelUserFileName", System.IO.Path.Combine(value, "UpLevelUser.xml"));
                setConfigValue("TreeFileName", System.IO.Path.Combine(value, "Tree.xml"));
                setConfigValue("LogFileName", System.IO.Path.Combine(value, "Error.Log"));
                setConfigValue("LocalStorage", System.IO.Path.Combine(value, "LocalStorage.xml"));
            }
        }

        public string ArcFolderRoot
        {
            get { return getConfigValue("ArcFolderRoot"); }
            set
            {
                setConfigValue("ArcFolderRoot", value);
                RaisePropertyChanged("ArcFolderRoot");
            }
        }

        public string IncomingRootFolder
        {
            get { return getConfigValue("IncomingRootFolder"); }
            set
            {
                setConfigValue("IncomingRootFolder", value);
                RaisePropertyChanged("IncomingRootFolder");
            }
        }

        public string OutgoingRootFolder
        {
            get { return getConfigValue("OutgoingRootFolder"); }
            set
            {
                setConfigValue("OutgoingRootFolder", value);
                RaisePropertyChanged("OutgoingRootFolder");
                // The up-level and down-level outgoing folders become fixed subfolders of the new
                // root, and no notification is raised for them.
                setConfigValue("OutgoingUpLevelFolder", System.IO.Path.Combine(value, "Верхний Уровень"));
                setConfigValue("OutgoingDownLevelFolder", System.IO.Path.Combine(value, "Нижний Уровень"));
            }
        }

        /// <summary>
        /// Directory of the executing assembly, recomputed on every read of ConfigFileName.
        /// </summary>
        private static string getAssemblyPath()
        {
            lock (__locker)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                return System.IO.Path.GetDirectoryName(assembly.Location);
            }
        }
    }
}
