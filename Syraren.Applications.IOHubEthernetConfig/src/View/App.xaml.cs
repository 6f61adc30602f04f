/*
 * The I/O hub configuration tool's application. At start-up it builds the shared task runners (one
 * serial queue per category, and a wrapper that runs work on the UI dispatcher), the device
 * manager with its discovery address from the settings file, and the two view models, shows the
 * main window and starts a first discovery. It also owns the busy cursor the view models set and
 * clear from any thread. On exit it disposes the view models and the manager and stops the
 * runners.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.IOHubEthernetConfig.Model;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.Applications.IOHubEthernetConfig.View;
using Syraren.Applications.IOHubEthernetConfig.ViewModel;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.IOHubEthernetConfig
{
    public partial class ConfigApplication : Application
    {
        public ConfigApplication()
        {
            Instance = this;
        }

        #region Properties

        public static ConfigApplication Instance { get; private set; }

        /// <summary>
        /// Background queues: NETWORK for device traffic, BACKGROUND for polling, UI and APPLICATION.
        /// </summary>
        public IAsyncTaskRunner AsyncTaskRunner { get; private set; }

        /// <summary>
        /// Runs queued work on the UI dispatcher.
        /// </summary>
        public ApplicationTaskRunner AppTaskRunner { get; private set; }

        public IDeviceManager DeviceManager { get; private set; }

        public DeviceVM DeviceVM { get; private set; }

        public NetworkSettingsVM NetworkSettingsVM { get; private set; }

        #endregion

        #region Start and Exit

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AsyncTaskRunner = new AsyncTaskRunner(
                [TaskCategory.NETWORK, TaskCategory.BACKGROUND, TaskCategory.UI, TaskCategory.APPLICATION],
                new ExceptionHandler(exception => TekLogger.LogError(exception)));
            AppTaskRunner = new ApplicationTaskRunner(AsyncTaskRunner);

            DeviceManager = new DeviceManager(AsyncTaskRunner);
            DiscoverySetting.Apply(DeviceManager, Path.Combine(AppContext.BaseDirectory, DiscoverySetting.FILE_NAME));

            DeviceVM = new DeviceVM(DeviceManager);
            DeviceVM.Init();
            NetworkSettingsVM = new NetworkSettingsVM(DeviceManager, DeviceVM);

            MainWindow = new MainWindow(DeviceManager) { DataContext = this };
            MainWindow.Show();

            DeviceManager.Refresh();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            NetworkSettingsVM?.Dispose();
            DeviceVM?.Dispose();
            DeviceManager?.Dispose();
            AsyncTaskRunner?.Shutdown(() => { });
            base.OnExit(e);
        }

        #endregion

        #region Cursor

        /// <summary>
        /// Shows the wait cursor over the whole application until RemoveCursor.
        /// </summary>
        public void SetLoadingCursor()
        {
            Dispatcher.BeginInvoke(() => Mouse.OverrideCursor = Cursors.Wait);
        }

        public void RemoveCursor()
        {
            Dispatcher.BeginInvoke(() => Mouse.OverrideCursor = null);
        }

        #endregion
    }
}
