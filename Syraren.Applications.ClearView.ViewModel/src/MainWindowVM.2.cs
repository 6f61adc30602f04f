/*
 * Main window view model that gathers the menus, node commands, status flags and title the window
 * binds to. The internal constructor builds every menu and command once, against the node active
 * at that moment or against the whole network tree, and subscribes to unit-style, active-node and
 * expert-mode events. When the active node changes, NetworkTree_ActiveNodeChanging recomputes the
 * connection and hardware-platform flags and reruns NodePresentSetup, which refreshes IsAdvanced,
 * the DontAskAboutLoad field and the firmware check. Message-box delegates are pushed into both
 * App and Win32Helper so the two stay in step. Dispose unsubscribes the three handlers before
 * releasing every owned menu and command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Brakes;
using Syraren.Applications.ClearView.Model.Nodes.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Util;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Node.ACSourceType;
using Syraren.Applications.ClearView.ViewModel.Node.Brakes;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Status;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MainWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private const string SYRAREN = "Syraren";
        private const string AppName = "ClearView";
        private const string ReleaseStatus = "";   // User-facing release status.
        /// <summary>
        /// Filled once by the static constructor, so every instance shares the same version text.
        /// </summary>
        private static readonly string VersionString;

        private readonly IUnitDisplayStyleSelector m_unitSelector;
        private readonly INetworkTree m_networkTree;

        private bool m_connected;
        private AccessLevelMenuVM m_accessLevelMenuVM;
        private BrakeControlMenu m_brakeControlMenu0;
        private BrakeControlMenu m_brakeControlMenu1;
        private ACSourceTypeMenu m_acSourceTypeMenu;
        private bool m_isEtherCat;
        private bool m_isACGreen;
        private bool m_isMicroLoop;

        static MainWindowVM()
        {
            VersionString = GetAppVersion();
        }
        public MainWindowVM()
            : this(ClearView.Instance.Settings, ClearView.Instance.NetworkTree, UnitDisplayStyleDefault.Selector)
        { }

        /// <summary>
        /// Passes straight through to the ClearView singleton; this class neither creates nor
        /// disposes it.
        /// </summary>
        public Syraren.Applications.ClearView.ViewModel.NetworkTree.NetworkTreeVM NetworkTreeVM
        {
            get
            {
                return ClearView.Instance.NetworkTreeVM;
            }
        }
        private readonly IEventCollection m_events = EventCollection.Instance;

        /// <summary>
        /// Node-specific commands are bound to the node active now, and network-wide ones to the
        /// tree. The event subscriptions at the end must be matched by the RemoveHandler calls in
        /// Dispose.
        /// </summary>
        internal MainWindowVM(PersistentAppSettings settings, INetworkTree networkTree, IUnitDisplayStyleSelector unitSelector)
        {
            m_networkTree = networkTree;
            m_unitSelector = unitSelector;

            INode node = m_networkTree.ActiveNode;

            AccessLevelMenuVM = new AccessLevelMenuVM(m_networkTree);
            BrakeControlMenu0 = new BrakeControlMenu(node, BrakeNumber.Brake0);
            BrakeControlMenu1 = new BrakeControlMenu(node, BrakeNumber.Brake1);
            ConfigurationFileVM = new ConfigurationFileVM(node, m_networkTree);
            ACSourceTypeMenu = new ACSourceTypeMenu(m_networkTree);

            // Read once here; DeveloperEnabled is get-only, so later settings changes are not seen
            // by this instance.
            DeveloperEnabled = settings.SoftwareDeveloper();

            PositionZero = new PositionZero(m_events, node);
            EStop = new EStop(m_events, node);
            EStopAll = new EStopAll(m_events, m_networkTree);
            ExceptionsClearAll = new ExceptionsClearAll(m_events, m_networkTree);
            EnableAll = new EnableAll(m_events, m_networkTree);
            DisableAll = new DisableAll(m_events, m_networkTree);
            StopStatusClear = new StopStatusClear(m_events, node);
            ResetRmsPeak = new ResetRmsPeak(m_events, node);
            ResetNode = new ResetNode(m_events, node);
            ResetNet = new ResetNet(m_events, m_networkTree);
            ExceptionHistoryClear = new ExceptionHistoryClear(m_events, node);
            RestoreFactoryDefaults = new RestoreFactoryDefaults(m_events, node, m_networkTree, false);
            RestoreTuningDefaults = new RestoreTuningDefaults(m_events, node, m_networkTree);

            FirmwareManager = new FirmwareManager();

            Title = BuildAppTitle();

            CreateTraceDumpFile = new RelayCommand(() =>
            {
                // The file name is "TraceDump_" plus the current local time as
                // year_month_day_hour_minute_second, then "_" and the active network name. With no
                // active network the name part formats as empty, leaving a trailing underscore
                // before ".dat".
                String timestampString = String.Format("TraceDump_{0:yyyy_MM_dd_HH_mm_ss}_{1}.dat", DateTime.Now, m_networkTree.ActiveNetwork?.Name);
                // The dump is placed under the common application data folder in a
                // Syraren\Syraren.Applications.ClearView subfolder.
                String file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SYRAREN, "Syraren.Applications.ClearView", timestampString);
                // With no active network the path is built but nothing is written.
                m_networkTree.ActiveNetwork?.CreateTraceDumpFile(file);
            });
            StartDataAcq = new RelayCommand(() =>
            {
                // The active node is looked up at execution time, not at construction, so these
                // commands follow active-node changes.
                m_networkTree.ActiveNode?.Scope.StartDataAcquisition();
            });
            StopDataAcq = new RelayCommand(() =>
            {
                m_networkTree.ActiveNode?.Scope.StopDataAcquisition();
            });


            IsConnected = node != null;
            // The node null check repeats IsConnected, which was just derived from it.
            if (IsConnected && node != null)
            {
                NodePresentSetup(node);
            }

            // With a null node the lifted comparison gives false, so both flags start false when
            // nothing is connected.
            IsACGreen = node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.CONNECT_334;
            IsMicroLoop = node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.MICROLOOP;

            m_unitSelector.StyleChanged.AddHandler(UnitSelector_StyleChanged);
            m_networkTree.ActiveNodeChanging.AddHandler(NetworkTree_ActiveNodeChanging);
            RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(App_ExpertModeChanged);
        }

        private void App_ExpertModeChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ExpertEnabled));
        }
        /// <summary>
        /// Runs only for a non-null node, both at construction and on each active-node change.
        /// </summary>
        private void NodePresentSetup(INode node)
        {
            IsEtherCat = node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ETHERCAT;

            IParamField field;
            IsAdvanced = false;
            if (node.TryGetField(ParameterKeys.PUBLIC_STATUS_AMP, "Advanced", out field))
            {
                // The "Advanced" status bit alone decides when it is nonzero; EtherCAT forces true
                // only if that field exists. If TryGetField fails, IsAdvanced stays false even on
                // EtherCAT.
                IsAdvanced = field.Value != 0 || IsEtherCat;
            }
            // IsAdvanced is an auto-property, so the change notification has to be raised by hand.
            OnPropertyChanged(nameof(IsAdvanced));

            // The previous field view model is released and cleared before a new one may be
            // created, so a node below full access ends with DontAskAboutLoad null.
            DontAskAboutLoad?.Dispose();
            DontAskAboutLoad = null;
            // Refreshing first makes the FULL comparison use the node's current level rather than
            // a cached one.
            node.NodeAccessLevel.Refresh();
            if (node.NodeAccessLevel.Current >= AccessLevelEnum.FULL)
            {
                if (node.TryGetField(ParameterKeys.PROTECTED_LOAD_INERTIA, "DontAskAboutLoad", out IParamField field2))
                {
                    DontAskAboutLoad = FieldVMFactory.Instance.Create(field2);
                }
            }
            OnPropertyChanged(nameof(DontAskAboutLoad));

            FirmwareManager.CheckFirmware(node);
        }

        public string Title { get; }
        public StyleEnum UnitStyle
        {
            get { return m_unitSelector.CurrentStyle; }
            set { m_unitSelector.CurrentStyle = value; }
        }

        public bool IsConnected
        {
            get { return m_connected; }
            private set { SetProperty(ref m_connected, value); }
        }
        public bool IsEtherCat
        {
            get { return m_isEtherCat; }
            private set
            {
                SetProperty(ref m_isEtherCat, value);
                // MotorSupported is derived from IsEtherCat, so its binding is told to re-read
                // here.
                OnPropertyChanged(nameof(MotorSupported));
            }
        }
        public bool IsACGreen
        {
            get { return m_isACGreen; }
            private set { SetProperty(ref m_isACGreen, value); }
        }
        public bool IsMicroLoop
        {
            get { return m_isMicroLoop; }
            private set { SetProperty(ref m_isMicroLoop, value); }
        }
        public bool MotorSupported { get { return IsEtherCat || DeveloperEnabled; } }
        public FirmwareManager FirmwareManager { get; }
        /// <summary>
        /// Developer mode forces this true, and the setter is then ignored. Otherwise it reads and
        /// writes the shared runtime setting, whose change event re-raises this property through
        /// App_ExpertModeChanged.
        /// </summary>
        public bool ExpertEnabled
        {
            get
            {
                return this.DeveloperEnabled || RuntimeAppSettings.Instance.ExpertMode;
            }
            set
            {
                if (!this.DeveloperEnabled)
                {
                    RuntimeAppSettings.Instance.ExpertMode = value;
                }
            }
        }
        public bool IsAdvanced { get; private set; }
        public bool DeveloperEnabled { get; }

        #region Node Commands
        public IRelayCommand EStopAll { get; }
        public IRelayCommand ExceptionsClearAll { get; }
        public IRelayCommand EnableAll { get; }
        public IRelayCommand DisableAll { get; }
        public IRelayCommand PositionZero { get; }
        public IRelayCommand EStop { get; }
        public IRelayCommand StopStatusClear { get; }
        public IRelayCommand ResetRmsPeak { get; }
        public IRelayCommand ResetNode { get; }
        public IRelayCommand ResetNet { get; }
        public IRelayCommand ExceptionHistoryClear { get; }
        public IRelayCommand RestoreFactoryDefaults { get; }
        public IRelayCommand RestoreTuningDefaults { get; }
        public IRelayCommand StartDataAcq { get; }
        public IRelayCommand CreateTraceDumpFile { get; }
        public IRelayCommand StopDataAcq { get; }
        #endregion

        public AccessLevelMenuVM AccessLevelMenuVM
        {
            get { return m_accessLevelMenuVM; }
            // Each menu setter disposes the outgoing menu before storing the new one. In this
            // class they are only assigned in the constructor, when the old value is null.
            private set
            {
                m_accessLevelMenuVM?.Dispose();
                SetProperty(ref m_accessLevelMenuVM, value);

            }
        }
        public BrakeControlMenu BrakeControlMenu0
        {
            get { return m_brakeControlMenu0; }
            private set
            {
                m_brakeControlMenu0?.Dispose();
                SetProperty(ref m_brakeControlMenu0, value);
            }
        }
        public BrakeControlMenu BrakeControlMenu1
        {
            get { return m_brakeControlMenu1; }
            private set
            {
                m_brakeControlMenu1?.Dispose();
                SetProperty(ref m_brakeControlMenu1, value);
            }
        }
        public ConfigurationFileVM ConfigurationFileVM { get; }
        public ACSourceTypeMenu ACSourceTypeMenu
        {
            get { return m_acSourceTypeMenu; }
            private set
            {
                m_acSourceTypeMenu?.Dispose();
                SetProperty(ref m_acSourceTypeMenu, value);
            }
        }


        // May be null!
        public IFieldVM DontAskAboutLoad { get; private set; }

        private void UnitSelector_StyleChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(UnitStyle));
        }
        /// <summary>
        /// Only the flags and NodePresentSetup are refreshed here. The menus and node commands
        /// created in the constructor keep the node they were built with.
        /// </summary>
        private void NetworkTree_ActiveNodeChanging(object sender, EventArgs args)
        {
            INode node = m_networkTree.ActiveNode;
            IsConnected = node != null;
            IsEtherCat = node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.ETHERCAT;
            IsACGreen = node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.CONNECT_334;
            IsMicroLoop = node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.MICROLOOP;
            // When no node is active, NodePresentSetup is skipped, so IsAdvanced and
            // DontAskAboutLoad keep their values from the last node.
            if (IsConnected && node != null)
            {
                NodePresentSetup(node);
            }
        }

        /// <summary>
        /// With ReleaseStatus blank, the title is "ClearView &lt;version&gt;". A non-blank status
        /// is appended after one more space.
        /// </summary>
        private string BuildAppTitle()
        {
            StringBuilder builder = new StringBuilder(AppName);
            builder.Append(" ");
            builder.Append(VersionString);
            if (!string.IsNullOrWhiteSpace(ReleaseStatus))
            {
                builder.Append(" ");
                builder.Append(ReleaseStatus);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads the product version from the file resource of the executing assembly, the same way
        /// as the About dialog.
        /// </summary>
        private static string GetAppVersion()
        {
            Assembly codeAssembly = Assembly.GetExecutingAssembly();
            return FileVersionInfo.GetVersionInfo(codeAssembly.Location).ProductVersion;
        }

        #region MessageBox Interactions
        public MessageBoxCreator ShowMessageBox => App.ShowMessageBox;

        /// <summary>
        /// Both App and Win32Helper hold their own copy of the delegate, so the two must be updated
        /// together to keep every message box going through the same creator.
        /// </summary>
        public void UpdateShowMessageBoxVM(MessageBoxCreator msgBoxCreator)
        {
            App.ShowMessageBox = msgBoxCreator;
            Win32Helper.ShowMessageBoxGlobal = msgBoxCreator;
        }
        public void UpdateWaitForMessageBoxVM(Action waitFunc)
        {
            App.WaitForMessageBox = waitFunc;
            Win32Helper.WaitForMessageBoxGlobal = waitFunc;
        }
        #endregion
        /// <summary>
        /// Handlers are removed first so no event reaches a half-disposed instance. Each command is
        /// cast to IDisposable, and that cast throws if a command type does not implement it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_unitSelector.StyleChanged.RemoveHandler(UnitSelector_StyleChanged);
                    m_networkTree.ActiveNodeChanging.RemoveHandler(NetworkTree_ActiveNodeChanging);
                    RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(App_ExpertModeChanged);

                    m_accessLevelMenuVM?.Dispose();
                    m_brakeControlMenu0?.Dispose();
                    m_brakeControlMenu1?.Dispose();
                    m_acSourceTypeMenu?.Dispose();
                    ConfigurationFileVM.Dispose();
                    FirmwareManager.Dispose();

                    ((IDisposable)PositionZero).Dispose();
                    ((IDisposable)EStop).Dispose();

                    ((IDisposable)EStopAll).Dispose();
                    ((IDisposable)ExceptionsClearAll).Dispose();
                    ((IDisposable)EnableAll).Dispose();
                    ((IDisposable)DisableAll).Dispose();

                    ((IDisposable)StopStatusClear).Dispose();
                    ((IDisposable)ResetRmsPeak).Dispose();
                    ((IDisposable)ResetNode).Dispose();
                    ((IDisposable)ResetNet).Dispose();
                    ((IDisposable)ExceptionHistoryClear).Dispose();
                    ((IDisposable)RestoreFactoryDefaults).Dispose();
                    ((IDisposable)RestoreTuningDefaults).Dispose();

                    ((IDisposable)CreateTraceDumpFile).Dispose();
                    ((IDisposable)StartDataAcq).Dispose();
                    ((IDisposable)StopDataAcq).Dispose();

                    // May be null when the last node had less than full access or lacked the
                    // field.
                    DontAskAboutLoad?.Dispose();
                }
            }
        }
    }
}
