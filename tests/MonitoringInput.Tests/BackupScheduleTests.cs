/*
 * Checks that an every-day backup schedule whose last backup is recorded as today reads that date
 * back and reports no backup due. The test writes the config file beside the helper's assembly,
 * reads the helper's instance, and deletes the file whatever the outcome.
 */
using System;
using System.IO;
using System.Xml.Linq;
using MonitoringInput.Classes;
using Xunit;

namespace MonitoringInput.Tests
{
    public class BackupScheduleTests
    {
        [Fact]
        public void EveryDayBackupIsNotDueAgainOnTheDayOfTheLastOne()
        {
            // BackupRestoreHelper reads Backup.config beside MonitoringInput.exe once, when first used
            string config = Path.Combine(Path.GetDirectoryName(typeof(BackupRestoreHelper).Assembly.Location), BackupRestoreHelper.BACKUP_CONFIG_FILE_NAME);
            var schedule = new Schedule { IsOn = true, ScheduleItem = new ScheduleItem { RunAt = ScheduleEnum.EveryDay } };
            // Today's time part is midnight, so the assertion below needs the date text read back
            // to exactly that value.
            File.WriteAllText(config, new XElement("Root", schedule.ToXElement(), new XElement("LastBackupExecuted", DateTime.Today.ToString())).ToString());
            try
            {
                Assert.Equal(DateTime.Today, BackupRestoreHelper.Instance.LastBackupExecuted);
                Assert.False(BackupRestoreHelper.Instance.IsNeedBackup);
            }
            finally
            {
                // Deleted in finally so a failed assertion leaves no config file behind.
                File.Delete(config);
            }
        }
    }
}
