/*
 * Creates the local storage singleton once, from the storage file, backup folder and backup count
 * in settings, and saves it at once. The two public flags are fields for other code to set and
 * read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LocalStorage;
using MonitoringInput.ExternalData;

namespace MonitoringInput
{
    public static class EntryPointHelper
    {
        public static bool IsIgnoreQuestionOnExit = false;
        public static bool IsShutDown = false;
        private static object __locker = new object();
        public static void InitLocalStorage()
        {
            lock (__locker)
            {
                // Only runs while Storage.Instance is null; the lock keeps two threads from both
                // creating it.
                if (Storage.Instance == null)
                {
                    string fileName = ConfigHelper.LocalStorageFile;

                    var path = Path.GetDirectoryName(fileName);
                    // A directory without a drive colon is taken as relative and combined with the
                    // executable's directory; a bare file name gives an empty directory and also
                    // takes this branch.
                    if (path.Contains(":"))
                    {
                        Storage.CreateInstace(fileName, ConfigHelper.BackupFolder, ConfigHelper.LocalStorageBackupItemsCount);
                    }
                    else
                    {
                        Assembly assembly = Assembly.GetExecutingAssembly();
                        string assemblyPath = Path.GetDirectoryName(assembly.Location);
                        fileName = Path.Combine(assemblyPath, fileName);
                        Storage.CreateInstace(fileName, ConfigHelper.BackupFolder, ConfigHelper.LocalStorageBackupItemsCount);
                    }

                    Storage.Instance.Save();
                }

            }
        }
    }
}
