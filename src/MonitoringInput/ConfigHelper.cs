/*
 * Gives the rest of the program one static place to read settings, mostly from the application's
 * appSettings, with a per-run ExternalValues dictionary that is checked first and so overrides
 * them. Values naming files become absolute paths next to the executable unless they already
 * contain a drive colon, and a few keys, when empty, get a default that is cached in
 * ExternalValues and appended to the executable's config file. The static constructor loads the
 * distribution member list from the XML file named in settings, and InitFolders later creates each
 * member's upload folder from that list. The folder-creation, file-check and copy methods run
 * under one shared lock and copy templates and XML files from the external data folder into the
 * working folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Converter;
using Converter.ExcelConvert;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;

namespace MonitoringInput
{
    public class ConfigHelper
    {
        /// <summary>
        /// Runs once, before the first use of any member, and after the field initializers such as
        /// __locker have run.
        /// </summary>
        static ConfigHelper()
        {
            // ExternalValues must exist before InitMemberCollection is called, because resolving
            // DistributionFullFileName goes through getValue, which reads this dictionary first.
            ExternalValues = new Dictionary<string, string>();
            // Null here means "not parsed yet"; CanSelectAppLevels fills it on its first read.
            _canSelectAppLevels = null;
            _members = new List<Member>();
            InitMemberCollection();
        }

        /// <summary>
        /// Can be called again to reload the distribution file; the same list instance is cleared
        /// and refilled, so a list taken earlier from DistributeMembers shows the new members.
        /// </summary>
        public static void InitMemberCollection()
        {
            initMemberCollection(DistributionFullFileName);
        }

        private static void initMemberCollection(string distributionFileName)
        {
            // When the file is absent the method returns without touching the list, so a reload
            // keeps whatever members were loaded before.
            if (!File.Exists(distributionFileName))
                return;

            XElement x =
                XElement.Parse(
                    Utils.ReadFile(distributionFileName));

            if (_members == null)
                _members = new List<Member>();
            else
                _members.Clear();

            // Only direct Member children of the root element are read, each becoming one list
            // entry in document order.
            foreach (XElement item in x.Elements("Member"))
                DistributeMembers.Add(Member.Parse(item, null));
        }

        #region Внешние значения

        /// <summary>
        /// When the key has no value, builds "&lt;SystemFolder&gt;\OrgMembers.xml", caches it in
        /// ExternalValues so later reads in this run find it there, and appends it to the config
        /// file so the setting exists there from then on; the next four properties follow the same
        /// steps with their own defaults.
        /// </summary>
        public static string OrgMembersFileName
        {
            get
            {
                string fileName = getValue("OrgMembersFileName");
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Path.Combine(SystemFolder, "OrgMembers.xml");
                    ExternalValues.Add("OrgMembersFileName", fileName);
                    addElementToConfigFile(createConfigElement("OrgMembersFileName", fileName));
                    return fileName;
                }
                return fileName;
            }
        }

        public static string OrgMembersStorageFileName
        {
            get
            {
                string fileName = getValue("OrgMembersStorageFileName");
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Path.Combine(SystemFolder, "OrgMembersStorage.xml");
                    ExternalValues.Add("OrgMembersStorageFileName", fileName);
                    addElementToConfigFile(createConfigElement("OrgMembersStorageFileName", fileName));
                    return fileName;
                }
                return fileName;
            }
        }
        public static string PeakLevelsFileName
        {
            get
            {
                string fileName = getValue("PeakLevelsFileName");
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Path.Combine(SystemFolder, "PeakLevels.xml");
                    ExternalValues.Add("PeakLevelsFileName", fileName);
                    addElementToConfigFile(createConfigElement("PeakLevelsFileName", fileName));
                    return fileName;
                }
                return fileName;
            }
        }
        public static string PhoneTypes
        {
            get
            {
                string types = getValue("PhoneTypes");
                if (string.IsNullOrEmpty(types))
                {
                    // The default is a comma-separated pair of type names, stored and returned as
                    // a single string.
                    types = "Рабочий,Личный";
                    ExternalValues.Add("PhoneTypes", types);
                    addElementToConfigFile(createConfigElement("PhoneTypes", types));
                    return types;
                }
                return types;
            }
        }
        public static string EmailTypes
        {
            get
            {
                string types = getValue("EmailTypes");
                if (string.IsNullOrEmpty(types))
                {
                    // Same default list as PhoneTypes, cached and written back the same way.
                    types = "Рабочий,Личный";
                    ExternalValues.Add("EmailTypes", types);
                    addElementToConfigFile(createConfigElement("EmailTypes", types));
                    return types;
                }
                return types;
            }
        }

        /// <summary>
        /// Both user properties come from the CurrentUser singleton, not from settings.
        /// </summary>
        public static string UserName
        {
            get { return CurrentUser.Instance.OrganizationName; }
        }

        public static string UserId
        {
            get { return CurrentUser.Instance.IdOrganization.ToString(); }
        }

        /// <summary>
        /// The folder properties return the setting as written, without the assembly-directory
        /// resolution the file-name properties apply; a key that is in neither source gives null.
        /// </summary>
        public static string OutgoingRootFolder
        {
            get { return getValue("OutgoingRootFolder"); }
        }

        public static string IncomingRootFolder
        {
            get { return getValue("IncomingRootFolder"); }
        }

        public static string TemplateFolder
        {
            get { return getValue("TemplateFolder"); }
        }

        public static string ReportFolder
        {
            get { return getValue("ReportFolder"); }
        }

        public static string OutgoingUpLevelFolder
        {
            get { return getValue("OutgoingUpLevelFolder"); }
        }

        public static string OutgoingDownLevelFolder
        {
            get { return getValue("OutgoingDownLevelFolder"); }
        }

        public static string BackupFolder
        {
            get { return getValue("BackupFolder"); }
        }

        public static string SystemFolder
        {
            get { return getValue("SystemFolder"); }
        }

        /// <summary>
        /// Routed through getNormalFileName, so a relative value such as "System\LocalStorage.xml"
        /// resolves to "&lt;exe folder&gt;\System\LocalStorage.xml".
        /// </summary>
        public static string LocalStorageFile
        {
            get { return getNormalFileName(getValue("LocalStorage")); }
        }
        public static string DistributionFullFileName
        {
            get { return getNormalFileName(getValue("DistributionFileName")); }
        }

        public static string CurrentUserFileName
        {
            get { return getNormalFileName(getValue("CurrentUserFileName")); }
        }

        public static string UpLevelUserFileName
        {
            get { return getNormalFileName(getValue("UpLevelUserFileName")); }
        }

        public static string MonitoringInputApp
        {
            get { return getValue("MonitoringInputApp"); }
        }

        public static string TreeFileName
        {
            get { return getNormalFileName(getValue("TreeFileName")); }
        }

        public static string LogFileName
        {
            get { return getNormalFileName(getValue("LogFileName")); }
        }

        public static string InitTree
        {
            get { return getNormalFileName(getValue("InitTree")); }
        }

        /// <summary>
        /// Read straight from appSettings, so an ExternalValues entry with this key has no effect;
        /// the flag, code and folder properties further down do the same.
        /// </summary>
        public static string ExternalDataFolder
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["ExternalDataFolder"]; }
        }

        public static string ArcFolderRoot
        {
            get { return getValue("ArcFolderRoot"); }
        }

        public static int LocalStorageBackupItemsCount
        {
            // Int32.Parse throws when the key is absent or its value is not a whole number; no
            // default is applied.
            get { return Int32.Parse(getValue("LocalStorageBackupItemsCount")); }
        }

        #endregion

        /// <summary>
        /// Parses the CanSelectLevels setting once and keeps the result for the rest of the
        /// process, so later changes to the setting are not seen.
        /// </summary>
        public static IEnumerable<AppLevelEnum> CanSelectAppLevels
        {
            get
            {
                if (_canSelectAppLevels == null)
                {
                    var mapDictionary = new Dictionary<string, AppLevelEnum>()
                    {
                        {"0", AppLevelEnum.Top}
                        , {"1", AppLevelEnum.Middle}
                        , {"2", AppLevelEnum.Down}
                    };

                    // Any of , . ; : - separates codes and empty pieces are dropped; pieces are
                    // not trimmed, so "0, 1" yields "0" and " 1", of which only "0" matches a
                    // code.
                    string[] allCodes = canSelectLevels
                        .Split(new[] {",", ".", ";", ":", "-"}, StringSplitOptions.RemoveEmptyEntries);

                    _canSelectAppLevels = new List<AppLevelEnum>();
                    // Unknown codes are skipped and repeated levels kept once, in order of first
                    // appearance: "2;0-2;5" gives Down, Top.
                    foreach (string code in allCodes)
                        if (mapDictionary.ContainsKey(code))
                        {
                            AppLevelEnum appLevel = mapDictionary[code];
                            if (!_canSelectAppLevels.Contains(appLevel))
                                _canSelectAppLevels.Add(appLevel);
                        }
                }

                return _canSelectAppLevels;
            }
        }

        private static string canSelectLevels
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["CanSelectLevels"]; }
        }

        /// <summary>
        /// ExternalValues wins over appSettings for the same key.
        /// </summary>
        private static string getValue(string key)
        {
            if (ExternalValues.ContainsKey(key))
                return ExternalValues[key];
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }
        /// <summary>
        /// Public, so other code can add entries that override appSettings for the rest of the run;
        /// the default-producing getters above also add to it.
        /// </summary>
        public static Dictionary<string, string> ExternalValues;
        /// <summary>
        /// bool.Parse accepts "true" or "false" in any letter case; a missing key or any other text
        /// ends in the catch and reads as false.
        /// </summary>
        public static bool CanChangeUser
        {
            get
            {
                bool result;
                try
                {
                    result = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CanChangeUser"]);
                }
                catch
                {
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Same parsing and false fallback as CanChangeUser.
        /// </summary>
        public static bool CanEditTree
        {
            get
            {
                bool result;
                try
                {
                    result = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CanEditTree"]);
                }
                catch
                {
                    result = false;
                }
                return result;
            }
        }
        public static string TreeFullFileName { get { return TreeFileName; } }

        /// <summary>
        /// Returns the live list, not a copy, so any change made through it alters what InitFolders
        /// walks.
        /// </summary>
        public static List<Member> DistributeMembers { get { return _members; } }

        #region Constructor, private methods,

        private static string getAssemblyPath()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string assemblyPath = Path.GetDirectoryName(assembly.Location);
            return assemblyPath;
        }

        /// <summary>
        /// A colon marks the value as already absolute: "D:\Data\Tree.xml" is returned unchanged,
        /// while "Tree.xml" becomes "&lt;exe folder&gt;\Tree.xml". The lock is re-entrant, so calls
        /// from inside the other locked methods on the same thread do not block.
        /// </summary>
        private static string getNormalFileName(string fileName)
        {
            lock (__locker)
            {
                if (fileName.Contains(":"))
                    return fileName;

                // Получить путь к исполняемой директории
                return Path.Combine(getAssemblyPath(), fileName);
            }
        }

        /// <summary>
        /// Rewrites the whole executable config file: parses it, appends the element under
        /// appSettings, deletes the old file and writes the new text; the root must have an
        /// appSettings element for the append to work.
        /// </summary>
        private static void addElementToConfigFile(XElement e)
        {
            XDocument doc = XDocument.Parse(Utils.ReadFile(ConfigPropertyEditor.ConfigFileName));
            XElement root = doc.Root;
            root.Element("appSettings").Add(e);
            if (File.Exists(ConfigPropertyEditor.ConfigFileName))
                File.Delete(ConfigPropertyEditor.ConfigFileName);
            Utils.WriteFile(ConfigPropertyEditor.ConfigFileName, doc.ToString());
        }

        /// <summary>
        /// Builds an &lt;add key="..." value="..."/&gt; entry in the shape appSettings uses.
        /// </summary>
        private static XElement createConfigElement(string key, string value)
        {
            XElement e = new XElement("add");
            e.Add(new XAttribute("key", key));
            e.Add(new XAttribute("value", value));
            return e;
        }

        #endregion

        /// <summary>
        /// Creates every configured non-empty folder and each distribution member's upload folder,
        /// returning false when any of them is still missing afterwards; a folder that fails does
        /// not stop the loop, but an exception ends the whole run with false.
        /// </summary>
        public static bool InitFolders()
        {
            lock (__locker)
            {
                bool result = true;
                try
                {
                    // These properties go through getValue, so ExternalValues overrides apply to
                    // the folders created here.
                    string[] folders = new[]
                    {
                        TemplateFolder, ReportFolder, OutgoingRootFolder, IncomingRootFolder, OutgoingUpLevelFolder,
                        OutgoingDownLevelFolder, BackupFolder, SystemFolder, ArcFolderRoot
                    };

                    foreach (var folder in folders.Where(a => !string.IsNullOrEmpty(a)))
                    {
                        if (!Directory.Exists(folder))
                            Directory.CreateDirectory(folder);
                        // Existence is checked again after creating, so a folder that could not be
                        // made is reported in the result.
                        if (!Directory.Exists(folder))
                            result = false;
                    }
                    foreach (var member in DistributeMembers)
                    {
                        if (!Directory.Exists(member.UploadFolder.FullName))
                            Directory.CreateDirectory(member.UploadFolder.FullName);
                        if (!Directory.Exists(member.UploadFolder.FullName))
                            result = false;
                    }
                }
                catch
                {
                    result = false;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null when everything is in place, otherwise one message line per problem, joined
        /// by CRLF.
        /// </summary>
        public static string CheckExistsFiles()
        {
            lock (__locker)
            {
                string result = "";
                // These files must already exist; each missing one adds a "file not found" line,
                // e.g. two missing files give two lines, the first without a leading line break.
                var inFiles = new[] {CurrentUserFileName, UpLevelUserFileName, TreeFileName, LocalStorageFile, InitTree};
                foreach (var inFile in inFiles)
                {
                    if (!File.Exists(inFile))
                        result = string.Format("{0}{1}Файл \"{2}\" не найден.", result, result.Length == 0 ? "" : "\r\n",
                                               inFile);
                }

                // These may be absent as long as their folder exists; a missing folder adds a
                // "path not found" line. Reading OrgMembersFileName, PeakLevelsFileName or
                // OrgMembersStorageFileName here can itself write their defaults into the config
                // file.
                var outFiles = new[]
                {
                    DistributionFullFileName, LogFileName, OrgMembersFileName, PeakLevelsFileName,
                    OrgMembersStorageFileName
                };
                foreach (var outFile in outFiles)
                {
                    if (!File.Exists(outFile))
                    {
                        var path = Path.GetDirectoryName(outFile);
                        if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                            result = string.Format("{0}{1}Путь \"{2}\" не найден.", result, result.Length == 0 ? "" : "\r\n", path);
                    }
                }

                if (result == "") return null;
                else return result;
            }
        }
        /// <summary>
        /// Brings .mrpt templates from the top level of ExternalDataFolder into TemplateFolder: a
        /// file is copied when it is absent there or when its MTemplate checksum differs from the
        /// installed copy's, and the result is true if at least one file was copied.
        /// </summary>
        public static bool CopySourceTemplates()
        {
            lock (__locker)
            {
                bool result = false;
                // The extension test is an exact, case-sensitive string comparison, so a file
                // ending in ".MRPT" is not picked up.
                var files = Directory.GetFiles(ExternalDataFolder, "*", SearchOption.TopDirectoryOnly).Where(fileName => Path.GetExtension(fileName) == ".mrpt");
                foreach (var sourceFileName in files)
                {
                    string destFileName = Path.Combine(TemplateFolder, Path.GetFileName(sourceFileName));
                    if (!File.Exists(destFileName))
                    {
                        File.Copy(sourceFileName, destFileName);
                        result = true;
                    }
                    else
                    {
                        if (MTemplate.GetChecksum(sourceFileName) != MTemplate.GetChecksum(destFileName))
                        {
                            // Attributes are reset first so that a read-only installed copy can be
                            // deleted and replaced.
                            File.SetAttributes(destFileName, FileAttributes.Normal);
                            File.Delete(destFileName);
                            File.Copy(sourceFileName, destFileName);
                            result = true;
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Applies the same absent-or-different test as CopySourceTemplates to every file but
        /// changes none, returning true if at least one template would be copied.
        /// </summary>
        public static bool IsExistsNewTemplates()
        {
            lock (__locker)
            {
                bool result = false;
                var files = Directory.GetFiles(ExternalDataFolder, "*", SearchOption.TopDirectoryOnly).Where(fileName => Path.GetExtension(fileName) == ".mrpt");
                foreach (var sourceFileName in files)
                {
                    string destFileName = Path.Combine(TemplateFolder, Path.GetFileName(sourceFileName));
                    if (!File.Exists(destFileName))
                    {
                        result = true;
                    }
                    else
                    {
                        // As in CopySourceTemplates, a template counts as new when its checksum
                        // differs from the installed copy's, so the answer matches what copying does.
                        if (MTemplate.GetChecksum(sourceFileName) != MTemplate.GetChecksum(destFileName))
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Copies .xml files from the top level of ExternalDataFolder into SystemFolder, skipping
        /// the one whose file name matches InitTree's; the result is true if anything was copied.
        /// </summary>
        public static bool CopySourceCLS()
        {
            lock (__locker)
            {
                bool result = false;
                var files = Directory.GetFiles(ExternalDataFolder, "*", SearchOption.TopDirectoryOnly).Where(fileName => Path.GetExtension(fileName) == ".xml"
                                                                                                                          && Path.GetFileName(fileName) != Path.GetFileName(InitTree));
                foreach (var sourceFileName in files)
                {
                    string destFileName = Path.Combine(SystemFolder, Path.GetFileName(sourceFileName));
                    if (!File.Exists(destFileName))
                    {
                        File.Copy(sourceFileName, destFileName);
                        result = true;
                    }
                    else
                    {
                        FileInfo sInfo = new FileInfo(sourceFileName);
                        FileInfo dInfo = new FileInfo(destFileName);
                        // An existing copy is replaced only when the source file's creation time
                        // is later than the copy's; contents are not compared.
                        if (sInfo.CreationTime > dInfo.CreationTime)
                        {
                            File.SetAttributes(destFileName, FileAttributes.Normal);
                            File.Delete(destFileName);
                            File.Copy(sourceFileName, destFileName);
                            result = true;
                        }
                    }
                }
 
                return result;
            }
        }
        /// <summary>
        /// Shared member list, filled by initMemberCollection and handed out by DistributeMembers.
        /// </summary>
        private static List<Member> _members;
        private static List<AppLevelEnum> _canSelectAppLevels;
        /// <summary>
        /// One lock for path resolution and the folder, file-check and copy methods; the other
        /// classes use their own lock objects.
        /// </summary>
        private static object __locker = new object();


        /// <summary>
        /// Код организации, корневой для построения дерева организаций, в которых пользователю
        /// разрешена работа.
        /// Дерево организаций строится только вверх, отсюда и корневая.
        /// </summary>
        public static string RootOrgCode
        {
            // Read straight from appSettings; null when the key is absent.
            get { return System.Configuration.ConfigurationManager.AppSettings["RootOrgCode"]; }
        }

        /// <summary>
        /// Код шаблона, который второпал попадать в дерево бюджетов при входе пользователя в Систему.
        /// </summary>
        public static string InputTemplateCode
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["InputTemplateCode"]; }
        }

        /// <summary>
        /// Строка подключения к серверу OLAP
        /// </summary>
        public static string OlapConnectionString
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["OLAPConnectionString"]; }
        }


        #region Output, Print, Temp folder

        /// <summary>
        /// Папка для сохранения временных файлов
        /// </summary>
        public static string TempFolder
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["TempFolder"]; }
        }

        /// <summary>
        /// Папка для сохранения сформированных документов
        /// </summary>
        public static string DocumentCacheFolder
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["DocumentCacheFolder"]; }
        }

        /// <summary>
        /// Папка с шаблонами, по которым формируюстя печатные формы
        /// </summary>
        public static string PrintTemplateFolder
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["PrintTemplateFolder"]; }
        }

        #endregion
    }
}
