using System.Threading;
using System.Windows;
using Converter;


namespace MonitoringInput
{
    /// <summary>
    /// The start: holds the named mutex ConfigHelper.MonitoringInputApp for the whole run (the
    /// restore module waits on it, and a second instance ends at once), prepares the folders,
    /// hands the levels of CanSelectLevels to the tree, prepares the local storage, reports
    /// missing files and makes the scheduled data backup. There is no main window, so the
    /// program ends when that work is done.
    /// </summary>
    public partial class App : Application
    {
        private static Mutex __appMutex;
        private static bool __ownsAppMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            __appMutex = new Mutex(true, ConfigHelper.MonitoringInputApp, out __ownsAppMutex);
            if (!__ownsAppMutex)
            {
                Shutdown();
                return;
            }

            ConfigHelper.InitFolders();
            Distribute.Member.AvailableAppLevels = ConfigHelper.CanSelectAppLevels;
            EntryPointHelper.InitLocalStorage();

            string problems = ConfigHelper.CheckExistsFiles();
            if (problems != null)
            {
                MessageBox.Show(problems, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            if (BackupRestoreHelper.Instance.IsNeedBackup)
                BackupRestoreHelper.Instance.MakeBackup();

            Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (__ownsAppMutex)
                __appMutex.ReleaseMutex();
            __appMutex.Dispose();
            base.OnExit(e);
        }
    }

    /// <summary>
    /// The order Top, Middle, Down gives the underlying values 0, 1, 2.
    /// </summary>
    public enum AppLevelEnum
    {
        Top,    //ОСНОВН
        Middle, //ПРОМ
        Down,   //ЭКСП
    }
}
