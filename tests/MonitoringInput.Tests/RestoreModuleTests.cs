/*
 * Runs the built restore module as its own process against a temp folder. It checks that the
 * module copies a source folder over a destination folder and then starts a program from there.
 * The test lays out both folders, writes restore.xml beside a copy of the module, runs the module,
 * and then inspects the destination.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace MonitoringInput.Tests
{
    public class RestoreModuleTests
    {
        [Fact]
        public void RestoreModuleReplacesTheDestinationFilesAndStartsTheProgram()
        {
            using (var temp = new TempFolder())
            {
                temp.Write(@"Files/a.txt", "new a");
                temp.Write(@"Files/sub/b.txt", "new b");
                temp.Write(@"Files/start.sh", "#!/bin/sh\necho started > started.txt\n");
                string oldFile = temp.Write(@"Program/a.txt", "old a");
                // Making the old file read-only shows, through the assert below, that the module
                // can still replace a file that cannot be written directly.
                File.SetAttributes(oldFile, FileAttributes.ReadOnly);
                temp.Write(@"Program/keep.txt", "kept");
                // A fresh GUID in the mutex name keeps separate runs from sharing a mutex.
                var restore = new XElement("Restore",
                                           new XAttribute("SourceFileFolder", temp.Combine("Files")),
                                           new XAttribute("DestinationFileFolder", temp.Combine("Program")),
                                           new XAttribute("StartupObject", "start.sh"),
                                           new XAttribute("MutexName", "MonitoringInputTests" + Guid.NewGuid().ToString("N")));
                temp.Write("restore.xml", restore.ToString());
                string module = temp.Combine("MonitoringInput.restore.exe");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MonitoringInput.restore.exe"), module);
                // the program that the module starts must be executable
                Process.Start("chmod", "+x " + temp.Combine("Files", "start.sh")).WaitForExit();

                using (var process = Process.Start(new ProcessStartInfo(module) { UseShellExecute = false }))
                    Assert.True(process.WaitForExit(30000));

                Assert.Equal("new a", File.ReadAllText(oldFile));
                Assert.Equal("new b", File.ReadAllText(temp.Combine("Program", "sub", "b.txt")));
                // keep.txt has no source counterpart, so its survival shows that files are
                // replaced one by one rather than the whole folder.
                Assert.Equal("kept", File.ReadAllText(temp.Combine("Program", "keep.txt")));
                string started = temp.Combine("Program", "started.txt");
                // The script writes started.txt into its working directory, so finding it under
                // Program shows the program ran from the destination. The loop polls up to 100
                // times at 100 ms, about 10 seconds, since the program may start after the module
                // exits.
                for (int i = 0; i < 100 && !File.Exists(started); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(started));
            }
        }
    }
}
