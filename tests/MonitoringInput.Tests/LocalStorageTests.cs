/*
 * Checks that Storage keeps received scripts across a restart and trims its backup copies. The
 * first Save finds no file and makes no copy. Each of the four later saves copies the existing
 * file first, giving four copies, of which the two newest stay. A file in the backup folder that
 * does not match the storage's name pattern must survive the trimming.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Converter.Data;
using LocalStorage;
using Xunit;

namespace MonitoringInput.Tests
{
    public class LocalStorageTests
    {
        [Fact]
        public void SavedScriptsAreReadBackAndBackupsStayWithinTheCount()
        {
            using (var temp = new TempFolder())
            {
                string fileName = temp.Combine("System", "LocalStorage.xml");
                Directory.CreateDirectory(temp.Combine("System"));
                string backupFolder = temp.Combine("Backup");
                // other backups in the same folder are not the storage's to delete
                temp.Write(@"Backup/monitoring_backup20240105093007.mzip", "data backup");

                // With a count of 2, trimming keeps the two copies whose names sort last.
                Storage.CreateInstace(fileName, backupFolder, 2);
                Storage.Instance.Save();
                for (int i = 0; i < 4; i++)
                {
                    Storage.Instance.Scripts.Receive.Add(new Script { TargetType = "OrganizationTree" + i });
                    Storage.Instance.Save();
                    // backup copies are named to the millisecond
                    Thread.Sleep(20);
                }

                // Making the instance again reads the file written by the last Save, as a restart
                // would.
                Storage.CreateInstace(fileName, backupFolder, 2);

                Assert.Equal(new[] { "OrganizationTree0", "OrganizationTree1", "OrganizationTree2", "OrganizationTree3" },
                             Storage.Instance.Scripts.Receive.Select(a => a.TargetType).ToArray());
                var files = Directory.GetFiles(backupFolder).Select(Path.GetFileName).ToList();
                Assert.Equal(2, files.Count(a => a.StartsWith("LocalStorage_")));
                // This file does not match the LocalStorage_*.xml pattern, so trimming never lists
                // it.
                Assert.Contains("monitoring_backup20240105093007.mzip", files);
            }
        }
    }
}
