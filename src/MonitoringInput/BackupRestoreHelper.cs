/*
 * Backs up the program's template, report, system, archive, incoming and outgoing folders plus the
 * InitTree file and the main config into one archive file, and restores them from such an archive.
 * Each part is stored under a section name from the constants below, and MakeRestore reads back
 * the same names, so the two sides must use identical values. Backup settings (the schedule and
 * the last backup time) live in Backup.config beside the executing assembly: they are read once
 * when the single instance is created and written back after a scheduled backup. IsNeedBackup
 * combines those two values to decide whether a backup is due now. All members share one static
 * lock, so backup, restore, file copying and config writes never overlap.
 */
using System;
using System.Xml.Linq;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Converter;
using Zip;
using System.Reflection;
using MonitoringInput.Classes;

namespace MonitoringInput
{
  public class BackupRestoreHelper : Shared.Base.BasePropertyChanged 
  {
    public const String FILE_PREFIX = "monitoring_backup";
    public const String BACKUP_CONFIG_FILE_NAME = "Backup.config";
    public const String BACKUP_FILE_EXTENTION = ".mzip";
    public const String CONFIG_FOLDER = "Config";
    public const String MAIN_CONFIG_FILE_NAME = "MonitoringInput.exe.config";
    public const String TEMPLATE = "Template";
    public const String REPORT = "Report";
    public const String SYSTEM = "System";
    public const String ARC = "Arc";
    public const String INCOMING = "Incoming";
    public const String OUTGOING = "Outgoing";

    private static Object __locker = new Object();
    /// <summary>
    /// Created on first access to Instance; the private constructor keeps every caller on this one
    /// object.
    /// </summary>
    private static BackupRestoreHelper __instance;

    /// <summary>
    /// The lock is re-entrant for the same thread, so the constructor's own calls that take
    /// __locker again (FullFileName through getAssemblyPath) do not block while it is held here.
    /// </summary>
    public static BackupRestoreHelper Instance
    {
      get
      {
        lock (__locker)
        {
          if (__instance == null)
            __instance = new BackupRestoreHelper();
          return __instance;
        }
      }
    }

    private Schedule _schedule;

    /// <summary>
    /// Computed on every access from the executing assembly's folder, so the settings file always
    /// sits next to the program.
    /// </summary>
    public String FullFileName
    {
      get { return Path.Combine(getAssemblyPath(), BACKUP_CONFIG_FILE_NAME); }
    }

    public Schedule Schedule
    {
      get { return _schedule; }
      set
      {
        _schedule = value;
        RaisePropertyChanged("Schedule");
      }
    }

    /// <summary>
    /// Only set by MakeBackup (when asked to save config) and by readBackupConfig; null means no
    /// backup has been recorded, which IsNeedBackup treats as due.
    /// </summary>
    public DateTime? LastBackupExecuted
    {
      get { return _lastBackupExecuted; }
      private set
      {
        _lastBackupExecuted = value;
        RaisePropertyChanged("LastBackupExecuted");
      }
    }
    private DateTime? _lastBackupExecuted = null;

    #region Constructor, Destructor

    private BackupRestoreHelper()
    {
      readBackupConfig();
    }
    #endregion

    #region Publics

    /// <summary>
    /// Вызов процедуры архивирования
    /// </summary>
    public void MakeBackup(String backupFileName, String uriPart, params String[] sourceFileNames)
    {
      // Refuses to touch an existing archive. Every file in sourceFileNames is zipped into the
      // same backupFileName under the uriPart section.
      lock (__locker)
      {
        if (File.Exists(backupFileName))
          throw new InvalidOperationException(String.Format("Файл \"{0}\" уже существует.", backupFileName));
        foreach (var item in sourceFileNames)
          Zip.Zip.ZipFile(item, backupFileName, uriPart);
      }
    }

    /// <summary>
    /// Формирование нового уникального имени для файла резервного копирования
    /// </summary>
    /// <returns></returns>
    public String GenerateBackupFileName()
    {
      lock (__locker)
      {
        // Создание уникального имени файла резервной копии
        DateTime now = DateTime.Now;
        // Produces monitoring_backupYYYYMMDDhhmmss.mzip in ConfigHelper.BackupFolder; the year has
        // four digits and each other field two, so two calls within the same second yield the same
        // name.
        String backupFileName = Path.Combine(ConfigHelper.BackupFolder, String.Format(@"{7}{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6}", 
          now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, BACKUP_FILE_EXTENTION, FILE_PREFIX));
        return backupFileName;
      }
    }

    /// <summary>
    /// Returns the archive path, or null when the user declines to overwrite an existing file.
    /// Passing isSaveConfig false makes a backup without recording it in LastBackupExecuted or
    /// Backup.config.
    /// </summary>
    public String MakeBackup(String extBackupFileName = null, Boolean isSaveConfig = true)
    {
      lock (__locker)
      {
        // Создание уникального имени файла резервной копии
        String backupFileName = GenerateBackupFileName();
        // A caller-supplied name replaces the generated one; the generated name is still built
        // first and then discarded.
        if (!String.IsNullOrEmpty(extBackupFileName))
          backupFileName = extBackupFileName;        
        if (File.Exists(backupFileName))
        {
          MessageBoxResult res = MessageBox.Show(String.Format("Формирование резервной копии данных.\r\n\r\n" +
            "Файл резервной копии {0} уже существует. Перезаписать его?", backupFileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
          if (res == MessageBoxResult.No)
            return null;
        }

        // Создание zip-файла и запись в него сконфиг-файла и всех нужных папок
        Zip.Zip.ZipFiles(ConfigHelper.TemplateFolder, backupFileName, TEMPLATE);
        Zip.Zip.ZipFiles(ConfigHelper.ReportFolder, backupFileName, REPORT);
        Zip.Zip.ZipFiles(ConfigHelper.SystemFolder, backupFileName, SYSTEM);
        // InitTree lives outside SystemFolder; it goes into the System section, from which
        // MakeRestore moves it back to ConfigHelper.InitTree.
        Zip.Zip.ZipFile(ConfigHelper.InitTree, backupFileName, SYSTEM);
        Zip.Zip.ZipFiles(ConfigHelper.ArcFolderRoot, backupFileName, ARC);
        Zip.Zip.ZipFiles(ConfigHelper.IncomingRootFolder, backupFileName, INCOMING);
        Zip.Zip.ZipFiles(ConfigHelper.OutgoingRootFolder, backupFileName, OUTGOING);
        
        Zip.Zip.ZipFile(Path.Combine(getAssemblyPath(), MAIN_CONFIG_FILE_NAME), backupFileName, CONFIG_FOLDER);
        // A recorded time here moves the next scheduled run forward, as IsNeedBackup measures from
        // LastBackupExecuted.
        if (isSaveConfig)
        {
          LastBackupExecuted = DateTime.Now;
          SaveConfig();
        }

        return backupFileName;
      }
    }

    /// <summary>
    /// Returns false when the user presses Cancel at an overwrite prompt; sections after that point
    /// are not restored, while those already copied stay in place.
    /// </summary>
    public Boolean MakeRestore(String backupFileName, Boolean askForOverwriteExists = true)
    {
      lock (__locker)
      {
        // Временный файл
        String tempFolder = Path.GetTempPath();
        // A new GUID in the name keeps each restore in its own temporary folder, so leftovers from
        // an earlier run cannot mix in.
        tempFolder = Path.Combine(tempFolder, String.Format(@"Monitoring{0}", Guid.NewGuid().ToString()));

        try
        {
          Zip.Zip.Unzip(backupFileName, tempFolder);

          // Sections are restored in a fixed order: Template, Report, System, Arc, Outgoing,
          // Incoming. Each runs only while res is still true.
          Boolean res = true;

          // Template
          if (res)
            res = copyFiles(tempFolder, TEMPLATE, ConfigHelper.TemplateFolder, askForOverwriteExists);

          if (res)
            res = copyFiles(tempFolder, REPORT, ConfigHelper.ReportFolder, askForOverwriteExists);

          // System
          if (res)
          {
            res = copyFiles(tempFolder, SYSTEM, ConfigHelper.SystemFolder, askForOverwriteExists);
            // A file named InitTree.xml that the System copy placed in SystemFolder is moved to
            // ConfigHelper.InitTree. Any existing target is deleted first, because File.Move fails
            // when the destination exists.
            String filename = Path.Combine(ConfigHelper.SystemFolder, "InitTree.xml");
            if (File.Exists(filename))
            {
              if (File.Exists(ConfigHelper.InitTree))
              {
                File.SetAttributes(ConfigHelper.InitTree, FileAttributes.Normal);
                File.Delete(ConfigHelper.InitTree);
              }
              File.Move(filename, ConfigHelper.InitTree);
            }
          }

          // Arc
          if (res)
            res = copyFiles(tempFolder, ARC, ConfigHelper.ArcFolderRoot, askForOverwriteExists);

          // Outgoing
          if (res)
            res = copyFiles(tempFolder, OUTGOING, ConfigHelper.OutgoingRootFolder, askForOverwriteExists);

          // Incoming
          if (res)
            res = copyFiles(tempFolder, INCOMING, ConfigHelper.IncomingRootFolder, askForOverwriteExists);

          return res;
        }
        finally
        {
          // Cleanup errors are swallowed so that they cannot replace the restore result or an
          // exception thrown inside the try.
          try
          {
            if (Directory.Exists(tempFolder))
              Directory.Delete(tempFolder, true);
          }
          catch
          {
          }
        }

      }
    }
    #endregion Publics

    #region Privates

    /// <summary>
    /// Mirrors one archive section onto targetFolder, keeping its subfolder layout. Yes or no
    /// prompt answers go file by file, and only Cancel aborts the whole section.
    /// </summary>
    private Boolean copyFiles(String sourceFolder, String sourceSubFolder, String targetFolder, Boolean askForOverwriteExists = true)
    {
      lock (__locker)
      {
        String sourceFolderName = Path.Combine(sourceFolder, sourceSubFolder);
        // An archive without this section counts as success, so older or partial backups still
        // restore their other sections.
        if (!Directory.Exists(sourceFolderName))
          return true;
        String[] sourceFileNames = Directory.GetFiles(sourceFolderName, "*", System.IO.SearchOption.AllDirectories);
        foreach (var sourceFileName in sourceFileNames)
        {
          // This is the path relative to the section root, used to rebuild the same subfolder
          // layout under the target, where a missing subfolder is created.
          String subFolder = Path.GetDirectoryName(sourceFileName).Substring(sourceFolderName.Length).Trim(new Char[] { '\\' });
          // Example: sourceFolderName ...\Report and file ...\Report\A\b.xml give subFolder "A"
          // and target targetFolder\A\b.xml; a file at the section root gives an empty subFolder
          // and lands directly in targetFolder.
          String targetFolderFullName = Path.Combine(targetFolder, subFolder);
          Directory.CreateDirectory(targetFolderFullName);

          String tgtFileName = Path.Combine(targetFolderFullName, Path.GetFileName(sourceFileName));
          if (File.Exists(tgtFileName))
          {
            if (askForOverwriteExists)
            {
              MessageBoxResult result = MessageBox.Show(String.Format("Файл\r\n\"{0}\"\r\nуже существует. Хотите его обновить?", tgtFileName), "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
              if (result == MessageBoxResult.No)
              {
                continue;
              }
              if (result == MessageBoxResult.Cancel)
                return false;
            }
            // если существует, то удаляем его
            File.SetAttributes(tgtFileName, FileAttributes.Normal);
            // Attributes are reset first because File.Delete throws on a read-only file; File.Copy
            // below would also fail if the target still existed.
            File.Delete(tgtFileName);
          }

          File.Copy(sourceFileName, tgtFileName);
        }
        return true;
      }
    }

    /// <summary>
    /// Without a schedule, or with it switched off, a backup is never due; with no recorded backup
    /// it is always due; modes not listed here give false.
    /// </summary>
    public Boolean IsNeedBackup
    {
      get
      {
        lock (__locker)
        {
          // Если расписания нет, то считаем бэкап не нужным
          if (Schedule == null)
            return false;
          // Если расписание отключено, то настоящий запуск не нужен
          if (!Schedule.IsOn)
            return false;
          // Если мы никогда не запускали бэкап, то запускаем его
          if (!LastBackupExecuted.HasValue)
            return true;
          if (Schedule.ScheduleItem.RunAt == ScheduleEnum.EveryStartProgramm)
            return true;
          // Example: last backup at 23:50 and now 00:05 on the next day: the dates differ, so a
          // backup is due.
          if (Schedule.ScheduleItem.RunAt == ScheduleEnum.EveryDay)
          {
            // Once a calendar day: due when the last backup was not made today.
            return LastBackupExecuted.Value.Date != DateTime.Now.Date;
          }
          if (Schedule.ScheduleItem.RunAt == ScheduleEnum.Interval)
          {
            // Both times are cut to whole seconds before comparison. Example: Day = 2 and last
            // backup at 10:00:00.7 give nextExecution two days later at 10:00:00; at 10:00:00.9
            // that day the backup is not yet due, and from 10:00:01 it is.
            DateTime lastBackup = new DateTime(LastBackupExecuted.Value.Year, LastBackupExecuted.Value.Month, LastBackupExecuted.Value.Day, LastBackupExecuted.Value.Hour, LastBackupExecuted.Value.Minute, LastBackupExecuted.Value.Second);
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            DateTime nextExecution = lastBackup.AddDays(Schedule.ScheduleItem.Day);
            return now > nextExecution;
          }
          return false;
        }
      }
    }

    #endregion Privates

    #region Work with config

    /// <summary>
    /// Чтение файла конфига
    /// </summary>
    private void readBackupConfig()
    {
      // Если файл не существует, то выходим
      if (!File.Exists(FullFileName))
        return;
      // A missing file, or one without a Schedule element, leaves Schedule and LastBackupExecuted
      // null, so IsNeedBackup reports false.
      XElement root = XElement.Parse(Utils.ReadFile(FullFileName));
        
      // Расписание
      if (root.Element("Schedule") == null)
        return;
      Schedule = Schedule.Parse(root.Element("Schedule"));
      XElement lastBackupExecutedElement = root.Element("LastBackupExecuted");
      // An empty value, which SaveConfig writes when no backup has been recorded, keeps
      // LastBackupExecuted null.
      if (!String.IsNullOrEmpty(lastBackupExecutedElement.Value))
        LastBackupExecuted = DateTime.Parse(lastBackupExecutedElement.Value);
    }    

    /// <summary>
    /// Rewrites the whole Backup.config with a Root element holding the schedule, when set, and a
    /// LastBackupExecuted element that is always present.
    /// </summary>
    public void SaveConfig()
    {
      lock (__locker)
      {
        XElement root = new XElement("Root");
        if (Schedule != null)
          root.Add(Schedule.ToXElement());
        XElement lastBackupExecutedElement = new XElement("LastBackupExecuted");
        if (LastBackupExecuted != null)
          lastBackupExecutedElement.Value = LastBackupExecuted.Value.ToString();
        root.Add(lastBackupExecutedElement);

        Utils.WriteFile(FullFileName, root.ToString());
      }
    }
    #endregion

    private static String getAssemblyPath()
    {
      lock (__locker)
      {
        Assembly curAssembly = Assembly.GetExecutingAssembly();
        String folderPath = Path.GetDirectoryName(curAssembly.Location);
        return folderPath;
      }
    }
  }
}
