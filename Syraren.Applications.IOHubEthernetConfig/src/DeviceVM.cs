/*
 * Presents the selected hub to the UI and drives renaming and group-config loading for it. The
 * device manager's select, unselect, update and refresh events set the shared hub, name and
 * connection fields, all guarded by one lock, and then queue property-change notifications on the
 * app task runner. Renames and config loads run as queued background tasks. A load either keeps
 * the network settings and renames the selected entry, or resets the hub and reconnects by MAC
 * address once the next device refresh ends. Init must follow construction so that the recent-file
 * change handler is already wired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Utilities.MvvmToolKit;
using System.Threading;
using Syraren.Applications.IOHubEthernetConfig.Model;
using Syraren.Applications.IOHubEthernetConfig.Model.Events;
using Syraren.Applications.IOHubEthernetConfig.Model.Hub;
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;
using Syraren.Utilities.RecentFiles;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;
using CommunityToolkit.Mvvm.Input;
using Syraren.IoHub.EthernetComms;
using Syraren.Utilities.WeakEvents;
using System.Windows;

namespace Syraren.Applications.IOHubEthernetConfig.ViewModel
{
    /// <summary>
    /// View model for one selected device, holding what the bindings read. Disposing it detaches it
    /// from the device manager and the progress tracker.
    /// </summary>
    public class DeviceVM : ObservableObject, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool m_disposed;

        // Constants
        private const string HUB_FILE_EXTENSION = ".hub";
        /// <summary>
        /// Stage text shown before the first progress report and restored on every reset.
        /// </summary>
        private const string INITIAL_TRACKER_STAGE = "Starting...";

        // Device Manager
        private readonly IDeviceManager m_deviceManager;
        /// <summary>
        /// Guards every backing field below. Several members take it while already holding it
        /// (ResetConfigLoadProgress sets properties that lock again), so they depend on the lock
        /// allowing re-entry from the same thread.
        /// </summary>
        private readonly System.Threading.Lock m_fieldLock = new System.Threading.Lock();
        /// <summary>
        /// Starts empty rather than null because the DeviceName setter calls Equals on it.
        /// </summary>
        private string m_deviceName = "";

        // Target device
        private IHub m_deviceHub;

        // Config load settings
        private string m_configLoadExpectedMacAddress;

        /// <summary>
        /// The flags below are read by bindings and written from device-manager and task-runner
        /// callbacks, so each one goes through a locked property.
        /// </summary>
        private bool m_isRefreshing;
        private bool m_isChangingNetworkSettings;
        private bool m_deviceConnected;
        private EipDeviceInfo m_info = EipDeviceInfo.Empty;
        private bool m_updatingDeviceName;
        private IRecentFileManager m_fileManager;
        private bool m_configLoadComplete;
        private bool m_configLoadInProgress;
        private bool m_configLoadFailed;
        #region For Binding    
        // Enabling network setting UI components 
        public bool IsConnected => Hub?.IsConnected ?? false;

        // IDeviceManager bindings
        public bool IsRefreshing
        {
            // Only the device manager's refresh-begin and refresh-end handlers write this. It is
            // published by UpdateUIProperties, not by the setter.
            get { lock (m_fieldLock) return m_isRefreshing; }
            set { lock (m_fieldLock) m_isRefreshing = value; }
        }
        public bool IsChangingNetworkSettings
        {
            get { lock (m_fieldLock) return m_isChangingNetworkSettings; }
            set
            {
                lock (m_fieldLock)
                {
                    // SetProperty raises PropertyChanged for this property while the lock is held.
                    // The header is raised as well because its text depends on this flag.
                    SetProperty(ref m_isChangingNetworkSettings, value);
                    OnPropertyChanged(nameof(DeviceSettingsHeader));
                }
            }
        }
        public string DeviceSettingsHeader
        {
            get
            {
                // The checks run in priority order and the first match wins. For example, a
                // connected hub with ClearView full access that is also changing network settings
                // shows only the ClearView reason.
                if (!IsConnected) return $"Device Settings (Disabled - No Device Selected)";
                if (CVFullAccess) return $"Device Settings (Disabled - ClearView Has Full Access)";
                if (IsChangingNetworkSettings) return $"Device Settings (Disabled - Changing Network Settings)";
                if (!HasConfigFeature) return $"Device Settings (Disabled - Firmware Too Old)";

                return $"Device Settings";
            }
        }

        // IHub bindings
        public bool CVFullAccess => Hub?.AnyMotorHasWarning(MotorWarningBits.CvFullAccess) ?? false;

        // DeviceVM bindings
        public IHub Hub
        {
            // The hub reference can be null when nothing is selected. It is replaced on select and
            // cleared on unselect.
            get { lock (m_fieldLock) return m_deviceHub; }
            private set { lock (m_fieldLock) m_deviceHub = value; }
        }
        public bool DeviceConnected
        {
            // Set to true only when selection delivers a non-null hub. It is separate from
            // IsConnected, which asks the hub itself each time it is read.
            get { lock (m_fieldLock) return m_deviceConnected; }
            private set { lock (m_fieldLock) m_deviceConnected = value; }
        }
        /// <summary>
        /// False whenever no hub is selected. When false, the header reports the firmware as too
        /// old.
        /// </summary>
        public bool HasConfigFeature => Hub?.HasFeature(HubFeatures.EIP_CONFIG) ?? false;
        public EipDeviceInfo Info
        {
            get { lock (m_fieldLock) return m_info; }
            // Replaced on every selection. Unselect leaves it unchanged.
            private set { lock (m_fieldLock) m_info = value; }
        }
        public string DeviceName
        {
            // Returns the name cached from the hub, not the text most recently typed. The cache
            // only changes after the hub confirms a rename.
            get { lock (m_fieldLock) return m_deviceName; }
            set
            {
                // An ordinal match with the cached name skips the hub round trip. A null value
                // never matches, so it goes on to SetDeviceName.
                lock (m_fieldLock) { if (m_deviceName.Equals(value, StringComparison.Ordinal)) return; }
                SetDeviceName(value);
            }
        }

        private string WindowTitleTags
        {
            get
            {
                // Appends " [DISCONNECTED]" when the hub is not connected and an error tag when
                // FatalError differs from zero.
                lock (m_fieldLock) return (IsConnected ? "" : " [DISCONNECTED]") + (Hub?.FatalError != 0 ? $" [Error: {Hub?.FatalError}]" : "");
            }
        }

        public string WindowTitle
        {
            get
            {
                // The text is fixed, so hub state never changes it.
                lock (m_fieldLock) return "ClearPath-IP Machine Commissioning Tool 1.5";
            }
        }

        public bool UpdatingDeviceName
        {
            get { lock (m_fieldLock) return m_updatingDeviceName; }
            // Set while a rename awaits the hub, and cleared once the new name has been read back.
            set { lock (m_fieldLock) m_updatingDeviceName = value; }
        }

        // FileManager
        private IRecentFileManager FileManager
        {
            // Assigned once in the constructor, so it is never null after construction.
            get { lock (m_fieldLock) return m_fileManager; }
        }

        // Commands
        public IRelayCommand BrowseCommand { get; }
        /// <summary>
        /// Can only execute while ConfigPath is non-blank. FileManager_ActiveFileChanged asks the
        /// UI to check this again whenever the active file changes.
        /// </summary>
        public IRelayCommand LoadConfigCommand { get; }

        // Config Load Progress
        private ProgressTracker ConfigLoadProgressTracker { get; } = new ProgressTracker(-1, 100, INITIAL_TRACKER_STAGE);

        // Flags
        private bool ConfigLoadComplete
        {
            // The display treats this as done only when ConfigLoadFailed is false, because the
            // failure check comes first.
            get { lock (m_fieldLock) return m_configLoadComplete; }
            set { lock (m_fieldLock) m_configLoadComplete = value; }
        }

        /// <summary>
        /// Returns the progress value, the stage text and all three flags to idle in a single
        /// locked step, so a binding never sees a mix of old and new state.
        /// </summary>
        private void ResetConfigLoadProgress()
        {
            lock (m_fieldLock)
            {
                // The tracker raises its own change events here, and those events also queue
                // notifications.
                ConfigLoadProgressTracker.SetCurrentProgress(0);
                ConfigLoadProgressTracker.TrackerStage = INITIAL_TRACKER_STAGE;
                ConfigLoadInProgress = false;
                ConfigLoadFailed = false;
                ConfigLoadComplete = false;
                NotifyConfigLoadPropertiesChanged();
            }
        }

        // ConfigLoad bindings
        public bool ConfigLoadInProgress
        {
            // Set by LoadConfigFile before the background task starts, and cleared only when the
            // task succeeds or a reset runs.
            get { lock (m_fieldLock) return m_configLoadInProgress; }
            set { lock (m_fieldLock) m_configLoadInProgress = value; }
        }
        public int ConfigLoadPercent
        {
            // Read straight from the tracker, so it follows the reports that SendConfig writes
            // into it.
            get { lock (m_fieldLock) return ConfigLoadProgressTracker.CurrentProgress; }
        }
        public bool ConfigLoadFailed
        {
            // The setter is private. LoadConfigFile, StartConfigLoad and the reset are the only
            // writers.
            get { lock (m_fieldLock) return m_configLoadFailed; }
            private set { lock (m_fieldLock) m_configLoadFailed = value; }
        }
        public string ConfigLoadStatusDisplay
        {
            get
            {
                // Failure is checked first, so a failed load keeps the last stage reached. For
                // example, a failure during the reset stage shows "Config Load - Failed
                // (Resetting...)".
                if (ConfigLoadFailed) return "Config Load - Failed (" + ConfigLoadProgressTracker.TrackerStage + ")";
                if (ConfigLoadComplete) return "Config Load - Complete";
                if (!ConfigLoadInProgress) return "Config Load - Not Active";

                // This typeface is only used to measure the text for the width step below.
                var font = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"),
                                                             System.Windows.FontStyles.Normal,
                                                             System.Windows.FontWeights.Normal,
                                                             System.Windows.FontStretches.Normal);
                // While a load runs, the stage label at font size 14 is padded to a width of 200
                // with the typeface above, and the percent is appended. For example, stage
                // "Resetting..." at 40% gives the padded label followed by " (40%)".
                return StringUtils.ForceStringWidth("Config Load - " + ConfigLoadProgressTracker.TrackerStage, 14, font, 200) + $" ({ConfigLoadPercent}%)";
            }
        }

        /// <summary>
        /// Progress can be reported from background tasks, so the four bindings are always raised
        /// on the app task runner and not on the caller's thread.
        /// </summary>
        private void NotifyConfigLoadPropertiesChanged()
        {
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() =>
            {
                OnPropertyChanged(nameof(ConfigLoadStatusDisplay));
                OnPropertyChanged(nameof(ConfigLoadPercent));
                OnPropertyChanged(nameof(ConfigLoadInProgress));
                OnPropertyChanged(nameof(ConfigLoadFailed));
            });
        }

        #endregion

        #region Binding Events
        /// <summary>
        /// Reads and writes go to the recent-file manager. Setting it raises ActiveFileChanged,
        /// which refreshes this binding and the load command.
        /// </summary>
        public string ConfigPath
        {
            get
            {
                lock (m_fieldLock) return FileManager.ActiveFile;
            }
            set
            {
                lock (m_fieldLock) FileManager.ActiveFile = value;
            }
        }

        /// <summary>
        /// Read when a load starts and again after SendConfig returns. When false, the hub is reset
        /// and then found again by its MAC address.
        /// </summary>
        public bool MaintainNetworkSettings { get; set; }
        #endregion

        #region Construction
        /// <summary>
        /// Subscriptions are made here and released in Dispose. The hub's own events are attached
        /// later, one hub at a time, through AddHubHandlers.
        /// </summary>
        public DeviceVM(IDeviceManager deviceManager)
        {
            m_deviceManager = deviceManager;

            // Each rename runs as a queued task that needs a selected hub. The cached name only
            // changes after the hub reads it back, so a failed rename leaves the displayed name as
            // it was.
            m_fileManager = new RecentFileManager(FileFilter, "Syraren.Applications.IOHubEthernetConfig", "", 1, Environment.SpecialFolder.CommonApplicationData, true);

            // Browsing and loading run through the recent-file manager, and loading also needs a
            // selected hub.
            BrowseCommand = new RelayCommandWrapper(BrowseForConfigFile);
            LoadConfigCommand = new RelayCommandWrapper(LoadConfigFile, () => !string.IsNullOrWhiteSpace(ConfigPath));

            // Wired before Init activates the most recent file, so that first change reaches the
            // bindings.
            FileManager.ActiveFileChanged.AddHandler(FileManager_ActiveFileChanged);

            // Device Manager events
            m_deviceManager.DeviceSelected.AddHandler(OnDeviceSelected);
            // These handlers keep Hub, DeviceName, Info and the refresh flag in step with the
            // device manager.
            m_deviceManager.DeviceUnSelected.AddHandler(OnDeviceUnSelected);
            m_deviceManager.SelectedDeviceUpdated.AddHandler(OnDeviceUpdated);
            m_deviceManager.DevicesRefreshBegin.AddHandler(OnDeviceRefreshBegin);
            m_deviceManager.DevicesRefreshEnd.AddHandler(OnDeviceRefreshEnd);

            // Every report from SendConfig through the tracker leads to a queued refresh of the
            // config-load bindings.
            ConfigLoadProgressTracker.ProgressChanged.AddHandler(OnProgressChange);
            ConfigLoadProgressTracker.TrackerStageChanged.AddHandler(OnProgressTrackerStageChange);
        }

        /// <summary>
        /// Call once after construction. Activating the most recent file fills ConfigPath and so
        /// enables LoadConfigCommand.
        /// </summary>
        internal void Init()
        {
            // Activate the most recent config file
            FileManager.ActivateMostRecent();
        }

        #endregion

        #region IHub Events

        // Only for when connection information changes via the Ethernet Settings
        private void Hub_Connected(object sender, HubEventArgs e)
        {
            // Reads the name with a blocking wait on the task, so the event thread stops until the
            // hub replies.
            if (e.Hub != null)
            {
                var name = e.Hub.GetDeviceName(true).Result;
                lock (m_fieldLock) m_deviceName = name;
            }

            // Runs whether or not the event carried a hub, so the connection state shown is
            // refreshed either way.
            UpdateUIProperties();
        }

        private void Hub_Disconnected(object sender, HubEventArgs e)
        {
            // Only republishes state. Hub stays selected, and IsConnected now reads false from it.
            UpdateUIProperties();
        }

        #endregion

        #region IDeviceManager Events

        /// <summary>
        /// Adopts the newly selected hub. The name is read first, then the hub handlers are
        /// attached, and only then is the reference published to Hub.
        /// </summary>
        private void OnDeviceSelected(object sender, HubEventArgs e)
        {
            if (e.Hub != null)
            {
                // Blocks the event thread until the hub returns its name.
                var name = e.Hub.GetDeviceName(true).Result;
                lock (m_fieldLock) m_deviceName = name;

                AddHubHandlers(e.Hub);
                // A null hub in the event clears the connection flag but is still stored below,
                // which leaves Hub null.
                DeviceConnected = true;
            }
            else
            {
                DeviceConnected = false;
            }
            Hub = e.Hub;
            Info = e.DeviceInfo;

            // Queue Reset
            ConfigApplication.Instance.AsyncTaskRunner.QueueTask(ResetConfigLoadProgress, TaskCategory.APPLICATION, () => true);

            UpdateUIProperties();
        }

        /// <summary>
        /// Detaches from the outgoing hub before the reference is dropped, so its events stop
        /// reaching this view model.
        /// </summary>
        private void OnDeviceUnSelected(object sender, HubEventArgs e)
        {
            if (e.Hub != null)
            {
                RemoveHubHandlers(e.Hub);
            }
            lock (m_fieldLock)
            {
                m_deviceName = string.Empty;
            }
            Hub = null;

            DeviceConnected = false;
            UpdateUIProperties();
        }

        /// <summary>
        /// Raises every device-related binding in one queued batch. Each getter then re-reads the
        /// locked fields on the app runner's thread.
        /// </summary>
        public void UpdateUIProperties()
        {
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() => {
                OnPropertyChanged(nameof(Info));
                OnPropertyChanged(nameof(Hub));
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(DeviceName));
                OnPropertyChanged(nameof(DeviceConnected));
                OnPropertyChanged(nameof(DeviceSettingsHeader));
                OnPropertyChanged(nameof(IsRefreshing));
                OnPropertyChanged(nameof(CVFullAccess));
                OnPropertyChanged(nameof(HasConfigFeature));
            });
        }

        /// <summary>
        /// Takes the hub name from the updated device info. If the hub, the info or the name is
        /// null, the cached name is kept.
        /// </summary>
        private void OnDeviceUpdated(object sender, EventArgs e)
        {
            lock (m_fieldLock) m_deviceName = Hub?.DeviceInfo?.HubName ?? m_deviceName;
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() => OnPropertyChanged(nameof(DeviceName)));
        }

        /// <summary>
        /// These pair with OnDeviceRefreshEnd to bracket a device-manager refresh for the
        /// IsRefreshing binding.
        /// </summary>
        private void OnDeviceRefreshBegin(object sender, EventArgs e) {
            IsRefreshing = true;
            UpdateUIProperties();
        }

        private void OnDeviceRefreshEnd(object sender, EventArgs eventArgs) {
            IsRefreshing = false;
            UpdateUIProperties();
        }

        #endregion

        #region ConfigLoadProgress Events
        /// <summary>
        /// Progress and stage events both lead to the same full notification, because the status
        /// text includes both values.
        /// </summary>
        private void OnProgressChange(object sender, EventArgs e)
        {
            NotifyConfigLoadPropertiesChanged();
        }

        private void OnProgressTrackerStageChange(object sender, EventArgs e)
        {
            NotifyConfigLoadPropertiesChanged();
        }
        #endregion

        #region EventHub Events

        /// <summary>
        /// Raised when any motor tab's warning register changes. The ClearView lock bit can change
        /// CVFullAccess and therefore the header.
        /// </summary>
        private void OnAssemblyChanged(object sender, EventArgs e)
        {
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() =>
            {
                OnPropertyChanged(nameof(CVFullAccess));
                OnPropertyChanged(nameof(DeviceSettingsHeader));
            });
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Must stay the mirror image of RemoveHubHandlers. Every handler attached here has to be
        /// removed for the same hub when it is unselected.
        /// </summary>
        private void AddHubHandlers(IHub hub)
        {
            // Subscribes to every motor tab present at the time of selection.
            hub.Assembly.MotorAssemblyTabs.ForEach(x => x.WarningReg.ValueChanged.AddHandler(OnAssemblyChanged));

            // Add device VM handlers
            hub.HubConnected.AddHandler(Hub_Connected);
            hub.HubDisconnected.AddHandler(Hub_Disconnected);
        }

        /// <summary>
        /// Takes the same hub instance that AddHubHandlers received, so each registration is
        /// removed from the object it was added to.
        /// </summary>
        private void RemoveHubHandlers(IHub hub)
        {
            hub.Assembly.MotorAssemblyTabs.ForEach(x => x.WarningReg.ValueChanged.RemoveHandler(OnAssemblyChanged));
            // Remove device VM handlers
            hub.HubConnected.RemoveHandler(Hub_Connected);
            hub.HubDisconnected.RemoveHandler(Hub_Disconnected);
        }

        /// <summary>
        /// Shows the loading cursor, then queues the rename on the device manager's network runner
        /// with a condition that a hub is selected. Both trailing callbacks remove the cursor, and
        /// the last one also queues the error dialog.
        /// </summary>
        private void SetDeviceName(string name)
        {
            ConfigApplication.Instance.SetLoadingCursor();
            m_deviceManager.TaskRunner.QueueTask(() => UpdateDeviceName(name),
                                                 TaskCategory.NETWORK,
                                                 () => Hub != null,
                                                 0,
                                                 null,
                                                 exception =>
                                                 {
                                                     ConfigApplication.Instance.RemoveCursor();
                                                     return true;
                                                 },
                                                 () =>
                                                 {
                                                     ConfigApplication.Instance.RemoveCursor();
                                                     ShowHubNameChangeErrorWindow();
                                                 }
            );
        }

        /// <summary>
        /// Queued on the app task runner, so it can be called from any thread.
        /// </summary>
        private static void ShowHubNameChangeErrorWindow()
        {
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() =>
            {
                MessageBox.Show("Check to make sure you do not have full access through ClearView.",
                    "Error Changing Hub Name",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// Sends the new name with a one-second timeout, then reads the name back. The value the
        /// hub reports, not the one requested, is cached and written to the selected device entry.
        /// </summary>
        private async Task UpdateDeviceName(string name)
        {
            try
            {
                // Takes one snapshot of Hub, so a deselection during the awaits cannot switch to
                // another hub partway through.
                if (Hub is not { } hub)
                    return;

                UpdatingDeviceName = true;
                // If the hub does not answer within 1000 ms, WaitAsync throws a TimeoutException,
                // which leads to the error dialog.
                await hub.SetDeviceName(name).WaitAsync(TimeSpan.FromMilliseconds(1000));

                var deviceName = await hub.GetDeviceName();
                lock (m_fieldLock) m_deviceName = deviceName;
                m_deviceManager.EditSelectedDevice(device => device.With(hubName: deviceName), out var deviceInfo);

                UpdatingDeviceName = false;
            }
            catch (Exception)
            {
                ShowHubNameChangeErrorWindow();
            }
            finally
            {
                // Runs on success, on failure and on the early return, so the cursor is always
                // removed once this method finishes.
                ConfigApplication.Instance.RemoveCursor();
            }
        }

        #endregion

        #region File Operations

        /// <summary>
        /// Windows file-dialog filter pairs in "label|pattern" form: hub group files first, then
        /// all files.
        /// </summary>
        private static readonly string[] FileFilter = new string[] { $"Group Config Files (*{HUB_FILE_EXTENSION})|*{HUB_FILE_EXTENSION}", "All files (*.*)|*.*" };

        private void FileManager_ActiveFileChanged(object sender, EventArgs e)
        {
            // Raises the path binding and asks the UI to re-check whether the load button can be
            // used.
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() => {
                OnPropertyChanged(nameof(ConfigPath));
                LoadConfigCommand.NotifyCanExecuteChanged();
            });
        }

        /// <summary>
        /// With no active file, a starting directory is passed to Browse. Otherwise null is passed
        /// and the manager chooses.
        /// </summary>
        private void BrowseForConfigFile()
        {
            string specificDirectory = null;

            // If we don't have a config file, start from the common application data folder
            if (FileManager.ActiveFile == null) specificDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            FileManager.Browse(out _, specificDirectory);
        }

        /// <summary>
        /// Clears any earlier load state before any check, so even an early return leaves the
        /// display at "Not Active".
        /// </summary>
        private void LoadConfigFile()
        {
            ResetConfigLoadProgress();

            if (FileManager.ActiveFile == null) return;
            // A null Hub makes this comparison null == false, which is false, so a missing hub
            // gets past this check and is reported as a failure below.
            if (Hub?.CanSendConfig() == false) return;

            ConfigLoadInProgress = true;
            NotifyConfigLoadPropertiesChanged();

            ConfigApplication.Instance.SetLoadingCursor();

            if (Hub == null)
            {
                // Marks the load as failed without contacting a device.
                ConfigLoadFailed = true;
                NotifyConfigLoadPropertiesChanged();
                ConfigApplication.Instance.RemoveCursor();
                return;
            }
            // Run
            StartConfigLoad(Hub, FileManager.ActiveFile);
        }

        /// <summary>
        /// A null exception shows an empty message. After the modal box is closed, the network
        /// settings view model tries the connection again.
        /// </summary>
        private static void ShowConfigError(Exception exception)
        {
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() =>
            {
                MessageBox.Show(exception?.Message ?? "", "Error Loading Config", MessageBoxButton.OK, MessageBoxImage.Error);

                // Force a reconnect to fix the window
                ConfigApplication.Instance.NetworkSettingsVM.ReattemptConnection();
            });        
        }
        
    /// <summary>
    /// A one-shot handler added before a reset. It removes itself first, so later refreshes cannot
    /// trigger a second reconnect.
    /// </summary>
    private void DeviceRefresh_ConnectFromChangedSettings(object sender, EventArgs args)
        {
            // Remove the handler
            m_deviceManager.DevicesRefreshEnd.RemoveHandler(DeviceRefresh_ConnectFromChangedSettings);

            // Check to see if we loaded a config file
            if (m_configLoadExpectedMacAddress != null)
            {
                // The MAC was stored without colons. For example, "AA:BB:CC:DD:EE:FF" is stored as
                // "AABBCCDDEEFF", turned back into bytes in the same order, and formatted as a MAC
                // address again.
                var macAddress = EIPUtil.ConvertBytesToMacAddress(EIPUtil.ConvertHexStringToBytes(m_configLoadExpectedMacAddress, false));
                // Set the selected device. Can make the assumption we should only have one in the list due to impelementation of this window.
                m_deviceManager.ConnectToDeviceFromMac(macAddress, false).Wait();
                // Cleared after the blocking connect, so any later refresh finds nothing pending.
                m_configLoadExpectedMacAddress = null;
            }
        }
        /// <summary>
        /// Runs the whole load on the async runner's network category, but only while the hub is
        /// not disposed, after a 500 ms delay. All flag changes and notifications happen
        /// inside the task.
        /// </summary>
        private void StartConfigLoad(IHub hub, string file)
        {
            // Begin
            ConfigApplication.Instance.AsyncTaskRunner.QueueTask(() =>
            {
                try
                {
                    // Passes the inverse of MaintainNetworkSettings, and the tracker receives the
                    // progress reports. It returns the hub name from the file, or an exception.
                    var (name, exception) = hub.SendConfig(file, !MaintainNetworkSettings, ConfigLoadProgressTracker);
                    // A null name counts as failure even without an exception. In that case
                    // ShowConfigError receives null and shows an empty message.
                    if (name == null || exception != null)
                    {
                        ConfigLoadFailed = true;
                        NotifyConfigLoadPropertiesChanged();
                        ConfigApplication.Instance.RemoveCursor();
                        ShowConfigError(exception);
                        return;
                    }

                    // The device is reset and is expected to come back on the network with the
                    // settings from the file.
                    if (!MaintainNetworkSettings)
                    {
                        // except this to reconnect on its own because maintain setting was off and device reset
                        m_configLoadExpectedMacAddress = hub.DeviceInfo.MacAddress.Replace(":", "");
                        // Register event to connect
                        
                        m_deviceManager.DevicesRefreshEnd.AddHandler(DeviceRefresh_ConnectFromChangedSettings);

                        // Shown as "Config Load - Resetting..." with the current percent until the
                        // flags below mark the load complete.
                        ConfigLoadProgressTracker.TrackerStage = "Resetting...";
                        NotifyConfigLoadPropertiesChanged();

                        // Kick off the reset
                        hub.ResetDevice().Wait(5000);

                        // Wait a bit to let it reset
                        Task.Delay(3500).Wait();

                        // Set flags
                        ConfigLoadFailed = false;
                        // Complete is reported before the refresh, and the reconnect happens later
                        // in the refresh-end handler.
                        ConfigLoadInProgress = false;
                        ConfigLoadComplete = true;

                        // Notify
                        NotifyConfigLoadPropertiesChanged();
                        ConfigApplication.Instance.RemoveCursor();

                        // Start Refresh
                        m_deviceManager.Refresh();
                    }
                    else
                    {
                        // Change hub name if we are maintaining settings, this only changes the name in the settings on the controller, we have to change the discoverable name
                        m_deviceManager.EditSelectedDevice(x => x.With(hubName: name), out var deviceInfo);

                        // Set flags
                        ConfigLoadFailed = false;
                        // No reset happens on this path, so the device stays connected and only
                        // its entry's name is updated.
                        ConfigLoadInProgress = false;
                        ConfigLoadComplete = true;

                        // Notify
                        NotifyConfigLoadPropertiesChanged();
                        ConfigApplication.Instance.RemoveCursor();
                    }
                }
                catch (Exception exception)
                {
                    // The flag is set right away, but notifying, removing the cursor and showing
                    // the error are queued on the app runner, and only while the hub is not
                    // disposed.
                    ConfigLoadFailed = true;
                    ConfigApplication.Instance.AppTaskRunner.QueueTask(() =>
                    {
                        // Notify
                        NotifyConfigLoadPropertiesChanged();
                        ConfigApplication.Instance.RemoveCursor();

                        // Show error
                        ShowConfigError(exception);
                    }, validStateCheck:() => !hub.Disposed);
                }
            }, TaskCategory.NETWORK, validStateCheck: () => !hub.Disposed, delay: 500);
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Standard dispose pattern. With disposing false only the flag is set, and managed
        /// subscriptions are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // The null checks allow disposal with no hub selected.
                    Hub?.HubConnected?.RemoveHandler(Hub_Connected);
                    Hub?.HubDisconnected?.RemoveHandler(Hub_Disconnected);
                    Hub?.Assembly.MotorAssemblyTabs.ForEach(x => x.WarningReg.ValueChanged.RemoveHandler(OnAssemblyChanged));

                    m_deviceManager.DeviceSelected.RemoveHandler(OnDeviceSelected);
                    m_deviceManager.DeviceUnSelected.RemoveHandler(OnDeviceUnSelected);
                    m_deviceManager.SelectedDeviceUpdated.RemoveHandler(OnDeviceUpdated);
                    m_deviceManager.DevicesRefreshBegin.RemoveHandler(OnDeviceRefreshBegin);
                    m_deviceManager.DevicesRefreshEnd.RemoveHandler(OnDeviceRefreshEnd);

                    ConfigLoadProgressTracker.ProgressChanged.RemoveHandler(OnProgressChange);
                    ConfigLoadProgressTracker.TrackerStageChanged.RemoveHandler(OnProgressTrackerStageChange);
                }
                // Set even when disposing is false, so managed cleanup cannot run later.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Once Dispose has run, no finalizer call is made for this object.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
