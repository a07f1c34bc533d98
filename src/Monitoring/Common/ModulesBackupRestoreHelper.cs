/*
 * Zips the directory of the executing assembly into the configured backup folder and restores a
 * chosen backup. A restore unpacks the archive into a fresh temp folder, writes a restore.xml
 * describing the copy, starts a copied restore executable and shuts the application down. Backup
 * names are prefix, 14-digit timestamp, underscore, version and .zip, and the listing methods
 * parse the version back out of that layout. One shared instance is created lazily under a lock.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using MonitoringInput;
using Zip;
using Converter;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace Monitoring.Common
{
	public class ModulesBackupRestoreHelper
	{
		/// <summary>
		/// Экземпляр класса ModulesBackupRestoreHelper
		/// </summary>
		public static ModulesBackupRestoreHelper Instance
		{
			get
			{
				lock (__locker)
				{
					if (__instance == null)
						__instance = new ModulesBackupRestoreHelper();
					return __instance;
				}
			}
		}
		
		private ModulesBackupRestoreHelper() { }
		
		/// <summary>
		/// Возвращает перечень сохраненных резервных копий
		/// </summary>
		/// <returns>Перечень сохраненных резервных копий</returns>
		public IEnumerable<Version> GetStoredVersions()
		{
			// Directory.GetFiles runs when the method is called, while filtering and Version
			// parsing run as the result is enumerated. Skipping the prefix plus 15 characters
			// drops the 14-digit timestamp and the underscore, so a name of the prefix, fourteen
			// digits and "_1.2.3.4.zip" yields version 1.2.3.4.
			return from file in Directory.GetFiles(ConfigHelper.BackupFolder, "*", SearchOption.TopDirectoryOnly)
				where Path.GetExtension(file) == BACKUP_FILE_EXTENTION && Path.GetFileName(file).StartsWith(FILE_PREFIX)
				let fileName = Path.GetFileName(file)
				let vStr = fileName.Replace(BACKUP_FILE_EXTENTION, "").Substring(FILE_PREFIX.Length + 15)
				let v = new Version(vStr)
				select v;
		}
		
		/// <summary>
		/// Возвращает перечень сохраненных резервных копий
		/// </summary>
		/// <returns>Перечень сохраненных резервных копий</returns>
		public IEnumerable<FileVersion> GetStoredFiles()
		{
			// Uses the same parsing as GetStoredVersions and keeps the full path returned by
			// Directory.GetFiles beside each version.
			return from file in Directory.GetFiles(ConfigHelper.BackupFolder, "*", SearchOption.TopDirectoryOnly)
				where Path.GetExtension(file) == BACKUP_FILE_EXTENTION && Path.GetFileName(file).StartsWith(FILE_PREFIX)
				let fileName = Path.GetFileName(file)
				let vStr = fileName.Replace(BACKUP_FILE_EXTENTION, "").Substring(FILE_PREFIX.Length + 15)
				let v = new Version(vStr)
				select new FileVersion { Version = v, FileName = file };
		}
		
		/// <summary>
		/// Определяет, содержится ли в каталоге резервных копий архив с указанной версией
		/// </summary>
		/// <param name="v">Версия</param>
		/// <returns>true если архив найден, иначе false</returns>
		public bool ContainsVersion(Version v)
		{
			// Uses Version equality, which compares every component, so 1.2 and 1.2.0 do not
			// match.
			return GetStoredVersions().Contains(v);
		}
		
		/// <summary>
		/// Создает резервную копию модулей монитора. В случае неудачи возникает исключение
		/// </summary>
		/// <param name="v">версия программы</param>
		public void BackupCurrentVersion(Version v)
		{
			Logger.Instance.Save(string.Format("Попытка создать резервную копию модулей программы версии {0}", v));
			DateTime now = DateTime.Now;
			// The zero-padded year, month, day, hour, minute and second give a fixed 14
			// characters, the length the listing methods skip.
			string datePart = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
			string file = Path.Combine(ConfigHelper.BackupFolder, string.Format("{0}{1}_{2}{3}", FILE_PREFIX, datePart, v, BACKUP_FILE_EXTENTION));
			// Two backups of the same version within one second would get the same name, so this
			// throws instead of overwriting.
			if (File.Exists(file))
				throw new InvalidOperationException(string.Format("Файл \"{0}\" уже существует", file));
			
			string assemblyPath = getAssemblyPath();
			Zip.Zip.ZipFiles(assemblyPath, file);
			Logger.Instance.Save(string.Format("Резервная копия модулей программы версии {0} создана успешно", v));
		}
		
		/// <summary>
		/// Метод распаковывает нужную версию во временный каталог, запускает MonitoringInput.restore.exe и закрывает MonitoringInput
		/// </summary>
		/// <param name="v">версия модуля</param>
		public void RestoreVersion(Version v)
		{
			Logger.Instance.Save(string.Format("Попытка восстановить версию модулей {0}", v));
			if (!ContainsVersion(v))
				throw new InvalidOperationException(string.Format("Среди списка архивов сохраненных модулей не найден модуль с версией {0}", v));
			
			var list = GetStoredFiles().Where(a => a.Version == v).ToList();
			// Backups of one version taken at different times share the version, so anything other
			// than exactly one match throws rather than picking one.
			if (list.Count != 1)
				throw new InvalidOperationException(string.Format("Для восстановления версии {0} выполняемых модулей программы найдено резервных копий: {1}", v, list.Count));
			var file = list[0];
			
			//restore
			string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// The unpacked files go into a Files subfolder of a GUID-named temp folder, next to
			// restore.xml and the restore executable.
			string tempFolderFiles = Path.Combine(tempFolder, "Files");
			//Create folders
			if (Directory.Exists(tempFolder))
				Directory.Delete(tempFolder);
			Directory.CreateDirectory(tempFolder);
			Directory.CreateDirectory(tempFolderFiles);
			Logger.Instance.Save(string.Format("Создан временный каталог {0} для копирования файлов программы версии {1}", tempFolder, v));
			//unpack restore file to temp folder tempFolderFiles
			Zip.Zip.Unzip(file.FileName, tempFolderFiles);
			Logger.Instance.Save(string.Format("Файлы версии {0} распакованы в каталог {1}", v, tempFolderFiles));
			//prepare restore.xml
			XElement restore = new XElement("Restore",
			                                new XAttribute("SourceFileFolder", tempFolderFiles),
			                                new XAttribute("DestinationFileFolder" , getAssemblyPath()),
			                                new XAttribute("StartupObject", "MonitoringInput.exe"),
			                                new XAttribute("MutexName", ConfigHelper.MonitoringInputApp));
			// restore.xml records where the unpacked files are, the program folder to write them
			// into, the executable name and the mutex name from ConfigHelper.MonitoringInputApp.
			string restorePath = Path.Combine(tempFolder, RESTORE_XML);
			Utils.WriteFile(restorePath, restore.ToString());

			//copy restore module
			string restoreFrom = Path.Combine(getAssemblyPath(), RESTORE_MODULE);
			string restoreTo = Path.Combine(tempFolder, RESTORE_MODULE);
			// The restore executable is copied out of the program folder and started from the temp
			// folder, so the started process does not run from DestinationFileFolder.
			File.Copy(restoreFrom, restoreTo);
			Logger.Instance.Save(string.Format("Скопирована программа обновления версии {0}", restoreFrom));
			var p = new Process();
			var info = new ProcessStartInfo{
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Normal,
				FileName = restoreTo
			};
			p.StartInfo = info;
			Logger.Instance.Save(string.Format("Останавливается программа MonitoringInput для изменения версии. Запускается программа {0}", restoreFrom));
			// Start does not wait for the restore program, and this application shuts down right
			// after.
			p.Start();
			
			//close App
			EntryPointHelper.IsIgnoreQuestionOnExit = true;
			System.Windows.Application.Current.Shutdown();
		}
		
		/// <summary>
		/// The directory that backups zip and that restores name as DestinationFileFolder.
		/// </summary>
		private static string getAssemblyPath()
		{
			lock (__locker)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				string assemblyPath = Path.GetDirectoryName(assembly.Location);
				return assemblyPath;
			}
		}
		
		
		public const string FILE_PREFIX = "module_backup";
		public const string BACKUP_FILE_EXTENTION = ".zip";
		public const string RESTORE_MODULE = "MonitoringInput.restore.exe";
		public const string RESTORE_XML = "restore.xml";
		public const string START_AFTER_RESTORE_FILE = "clearFolder.xml";
		
		/// <summary>
		/// Created on first use by Instance; __locker also guards getAssemblyPath.
		/// </summary>
		static ModulesBackupRestoreHelper __instance;
		static object __locker = new object();
	}
	
	/// <summary>
	/// Pairs a version parsed from a backup name with that archive's full path, as built by
	/// GetStoredFiles.
	/// </summary>
	public class FileVersion
	{
		public Version Version { get; set; }
		public string FileName { get; set; }
	}
}
