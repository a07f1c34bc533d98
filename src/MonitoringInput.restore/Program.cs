using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace MonitoringInput.Restore
{
    /// <summary>
    /// The restore module MonitoringInput.restore.exe. ModulesBackupRestoreHelper.RestoreVersion
    /// copies it beside the restore.xml it writes, starts it and ends the program. The module
    /// waits until no process holds the mutex MutexName, copies every file of SourceFileFolder,
    /// subfolders included, over DestinationFileFolder once each can be replaced, and starts
    /// StartupObject from there. It is copied alone, so it uses the framework only.
    /// </summary>
    public static class Program
    {
        public const string RESTORE_XML = "restore.xml";
        private static readonly TimeSpan REPLACE_TIMEOUT = TimeSpan.FromMinutes(1);

        public static void Main()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            XElement restore = XElement.Load(Path.Combine(folder, RESTORE_XML));
            string destination = restore.Attribute("DestinationFileFolder").Value;

            waitForRelease(restore.Attribute("MutexName").Value);
            copyFiles(restore.Attribute("SourceFileFolder").Value, destination);

            var info = new ProcessStartInfo(Path.Combine(destination, restore.Attribute("StartupObject").Value))
                {
                    WorkingDirectory = destination,
                    UseShellExecute = false
                };
            Process.Start(info);
        }

        /// <summary>
        /// Returns once the mutex is free: released, or left behind by a process that ended.
        /// </summary>
        private static void waitForRelease(string mutexName)
        {
            using (var mutex = new Mutex(false, mutexName))
            {
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // the holder ended without releasing it; the mutex is ours now
                }
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Files that are there, read-only ones too, are replaced; others stay.
        /// </summary>
        private static void copyFiles(string source, string destination)
        {
            Stopwatch waited = Stopwatch.StartNew();
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(destination, file.Substring(source.Length).TrimStart('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                replaceFile(file, target, waited);
            }
        }

        /// <summary>
        /// The program frees the mutex while its process is still ending, and its files cannot be
        /// replaced until it has ended: the copy is tried again every half second, and after about
        /// a minute in all the failure is thrown.
        /// </summary>
        private static void replaceFile(string file, string target, Stopwatch waited)
        {
            while (true)
            {
                try
                {
                    if (File.Exists(target))
                        File.SetAttributes(target, FileAttributes.Normal);
                    File.Copy(file, target, true);
                    return;
                }
                catch (IOException) when (waited.Elapsed < REPLACE_TIMEOUT)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
