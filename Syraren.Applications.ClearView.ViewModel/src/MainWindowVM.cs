/*
 * Main window state and commands for whichever node is active when the window is built. The
 * constructor captures the network tree's active node once and binds the node-level commands,
 * menus and firmware fields to it, while the network-wide commands act on the whole tree. Flags
 * such as IsEtherCat, BrakeControlVisible and IsAdvanced are recomputed in NodePresentSetup
 * whenever HandleConnection sees a non-null node, first from the constructor and later from the
 * tree's ActiveNodeChanging event. Event subscriptions are made at the end of construction, and
 * Dispose removes them and disposes every owned menu and command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Node.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Node.ACSourceType;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    // ObservableObject implements INotifyPropertyChanged and INotifyPropertyChanging, which we need to bind to
    public class MainWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region App Info Strings
        private const string SYRAREN = "Syraren";
        private const string APP_NAME = "ClearView";
        /// <summary>
        /// BuildAppTitle adds a suffix from this only when it holds non-whitespace text.
        /// </summary>
        private const string RELEASE_STATUS = "";
        #endregion

        /// <summary>
        /// Serves as a network index in HasPorts and as a node index in IsOnline, so changing it
        /// affects both checks.
        /// </summary>
        internal const int DEFAULT_ACTIVE_NODE_NETWORK_INDEX = 0;
        private static readonly string VersionString;

        private readonly IUnitDisplayStyleSelector m_unitSelector;
        private readonly INetworkTree m_networkTree;

        private AccessLevelMenuVM m_accessLevelMenuVM;
        private BrakeControlMenu m_brakeControlMenu0;
        private BrakeControlMenu m_brakeControlMenu1;
        private ACSourceTypeMenu m_acSourceTypeMenu;
        private bool m_isEtherCat;
        private bool m_isIpNative;
        private bool m_isIpHub;
        private bool m_disposed;
        /// <summary>
        /// Stays null when the constructor had no node. Lifted comparisons such as
        /// m_fwVersion?.Complete &lt; 9475u then give false, which turns off the EtherCat branches
        /// of BrakeControlVisible and IoManualControlEnabled.
        /// </summary>
        private readonly IFirmwareVersionParam m_fwVersion;

        /// These Commands link to node level, therefore non-static data
        /// These are listed as readonly properties, since that is the current design
        /// If they are ever needed to be swapped on the fly, they can be unmade as such
        /// and still not break the entire application
        private readonly NodeCommand m_positionZero;
        private readonly NodeCommand m_eStop;
        private readonly NetworkTreeCommand m_eStopAll;
        private readonly NetworkTreeCommand m_exceptionsClearAll;
        private readonly NetworkTreeCommand m_enableAll;
        private readonly NetworkTreeCommand m_disableAll;
        private readonly NodeCommand m_stopStatusClear;
        private readonly NodeCommand m_resetRmsPeak;
        private readonly NodeCommand m_resetNode;
        private readonly NetworkTreeCommand m_resetNet;
        private readonly NodeCommand m_exceptionHistoryClear;
        private readonly RestoreFactoryDefaults m_restoreFactoryDefaults;
        private readonly RestoreTuningDefaults m_restoreTuningDefaults;

        /// <summary>
        /// Reads the version once per process, before any instance exists, so BuildAppTitle can use
        /// it from the instance constructor.
        /// </summary>
        static MainWindowVM()
        {
            VersionString = GetAppVersion();
        }

        /// <summary>
        /// Pulls its dependencies from the ClearView singleton; the internal overload takes them
        /// directly.
        /// </summary>
        public MainWindowVM()
            : this(
                ClearView.Instance.Settings,
                ClearView.Instance.NetworkTree,
                UnitDisplayStyleDefault.Selector)
        {
        }

        public static NetworkTree.NetworkTreeVM NetworkTreeVM => ClearView.Instance.NetworkTreeVM;

        internal MainWindowVM(
            PersistentAppSettings settings, INetworkTree networkTree, IUnitDisplayStyleSelector unitSelector)
        {
            m_networkTree = networkTree;
            m_unitSelector = unitSelector;
            // ActiveNode is get-only, so every node-bound object built below keeps this node for
            // the life of the view model even after the tree's active node changes. It may be null
            // when the tree has no active node.
            var node0 = m_networkTree.ActiveNode;
            ActiveNode = node0;

            // We pass in the Network Tree because the change of ActiveNode also changes
            // ActiveNetwork. We need that link.
            // This may need to be changed later if we create layering for MNs or other tiers
            // of nodes that are connected outside the active network
            AccessLevelMenuVM = new AccessLevelMenuVM(m_networkTree);
            BrakeControlMenu0 = new BrakeControlMenu(node0, IoPointName.Brake0);
            BrakeControlMenu1 = new BrakeControlMenu(node0, IoPointName.Brake1);
            ConfigurationFileVM = new ConfigurationFileVM(node0, m_networkTree);
            ACSourceTypeMenu = new ACSourceTypeMenu(m_networkTree);

            // Both modes are read once here; ExpertEnabled and NodeSupported treat them as fixed
            // for this instance.
            DeveloperEnabled = settings.SoftwareDeveloper();
            SalesEnabled = settings.SalesMode();

            // NodeCommand instances target node0; NetworkTreeCommand instances take the tree and
            // so are not tied to one node.
            m_positionZero = new PositionZero(node0);
            m_eStop = new EStop(node0);
            m_eStopAll = new EStopAll(m_networkTree);
            m_exceptionsClearAll = new ExceptionsClearAll(m_networkTree);
            m_enableAll = new EnableAll(m_networkTree);
            m_disableAll = new DisableAll(m_networkTree);
            m_stopStatusClear = new StopStatusClear(node0);
            m_resetRmsPeak = new ResetRmsPeak(node0);
            m_resetNode = new ResetNode(node0);
            m_resetNet = new ResetNet(m_networkTree);
            m_exceptionHistoryClear = new ExceptionHistoryClear(node0);
            m_restoreFactoryDefaults = new RestoreFactoryDefaults(node0, m_networkTree, false);
            m_restoreTuningDefaults = new RestoreTuningDefaults(node0, m_networkTree);
            FirmwareManager = new();

            // Computed once from static data, so Title never changes after construction.
            Title = BuildAppTitle();

            // Writes to the temp folder under Syraren\Syraren.Applications.ClearView.
            // CreateDirectory does nothing when the folder already exists. The file name joins a
            // second-resolution local timestamp with the active network's name, so two dumps in
            // the same second for the same network get the same path.
            CreateTraceDumpFile = new RelayCommandWrapper(
                () =>
                {
                    var userFolder = Path.Combine(Path.GetTempPath(), SYRAREN, "Syraren.Applications.ClearView");
                    Directory.CreateDirectory(userFolder);
                    var filePath = Path.Combine(
                        userFolder, string.Format("TraceDump_{0:yyyy_MM_dd_HH_mm_ss}_{1}.dat", DateTime.Now, m_networkTree.ActiveNetwork?.Name));
                    // With no active network the folder is still created, but no dump is written.
                    // The name then ends in "_.dat" because the null name formats as nothing.
                    m_networkTree.ActiveNetwork?.CreateTraceDumpFile(filePath);
                }
            );

            // This will create the dump file for the currently active IP Hub
            CreateHubDumpFile = new RelayCommandWrapper(
                () =>
                {
                    var userFolder = Path.Combine(Path.GetTempPath(), SYRAREN, "Syraren.Applications.ClearView");
                    Directory.CreateDirectory(userFolder);
                    var filePath = Path.Combine(
                        userFolder, string.Format("HubDump_{0:yyyy_MM_dd_HH_mm_ss}_{1}.dat", DateTime.Now, m_networkTree.ActiveNetwork?.Name));
                    m_networkTree.ActiveNetwork?.CreateHubDumpFile(filePath);
                }
            );

            // These look up the tree's current active node on each call rather than node0, so they
            // follow node changes. A missing node or scope makes the call do nothing.
            StartDataAcq = new RelayCommandWrapper(() => m_networkTree.ActiveNode?.Scope?.StartDataAcquisition());
            StopDataAcq = new RelayCommandWrapper(() => m_networkTree.ActiveNode?.Scope?.StopDataAcquisition());
            // The cast assumes the parameter found under FirmwareVersion implements
            // IFirmwareVersionParam. If lookup fails, fwVersion is null and the cast yields null.
            if(node0 != null)
            {
                ((IParameterTable) node0).TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase fwVersion);
                m_fwVersion = (IFirmwareVersionParam) fwVersion;
            }

            // Runs the same connection setup as the ActiveNodeChanging handler, for the initial
            // node.
            HandleConnection(node0);

            // These three flags are fixed from node0 and are not recomputed on node changes.
            IsACGreen = node0?.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN;
            // For hiding the IR Encoder Res display
            IsMicroLoop = node0?.NodeID == cliNodeIds.NODEID_CP;
            IsScIp = node0?.NodeID == cliNodeIds.NODEID_IP;

            // For hiding the Vel moves only
            if (IsScIp)
            {
                // Only ScIp nodes read this field. Any nonzero value sets VelocityOnly, and a
                // missing field leaves it false.
                if (node0 != null && ((IParameterTable) node0).
                        TryGetField(ParameterKeys.OptionRegister,
                            "MotorVelocityMovesOnly", out var velField))
                    VelocityOnly = velField.Value != 0;
            }

            // Both NetworkChanged and NetworkTreeChanged go to the same handler. Each AddHandler
            // here has a matching RemoveHandler in Dispose, and the two lists must stay in step.
            m_unitSelector.StyleChanged.AddHandler(UnitSelector_StyleChanged);
            m_networkTree.ActiveNodeChanging.AddHandler(NetworkTree_ActiveNodeChanging);
            m_networkTree.NetworkChanged.AddHandler(NetworkTree_ActiveNetworkChanged);
            RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(App_ExpertModeChanged);
            m_networkTree.NetworkTreeChanged.AddHandler(NetworkTree_ActiveNetworkChanged);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        /// <summary>
        /// ExpertEnabled has no backing field, so the binding only refreshes when this event is
        /// relayed.
        /// </summary>
        private void App_ExpertModeChanged(object sender, EventArgs args)
        {
            // Need to trigger dependent property changed events manually
            OnPropertyChanged(nameof(ExpertEnabled));
        }

        /// <summary>
        /// Recomputes every node-dependent flag and raises change notifications for the computed
        /// ones that have no setter of their own. It is only called with a non-null node.
        /// </summary>
        private void NodePresentSetup(INode node)
        {
            IsEtherCat = node.NodeID == cliNodeIds.NODEID_EC; 
            IsIpNative = node.NodeID == cliNodeIds.NODEID_IP_NATIVE;                                                                                              
            IsIpHub = node.NodeID == cliNodeIds.NODEID_IP_HUB;                                                                                                    
            OnPropertyChanged(nameof(IsEtherDrive));                                                                                                      
            OnPropertyChanged(nameof(IoManualControlEnabled));  
            
            // True for the two SC hub node types on APP_NET, or for EtherCat when the firmware's
            // Complete value is below 9475. The property has a plain setter, so the manual
            // OnPropertyChanged below is what updates the binding.
            BrakeControlVisible = (node.NodeID == cliNodeIds.NODEID_CS && node.NetworkSource == cliNodeNetSource.APP_NET ||
                                   node.NodeID == cliNodeIds.NODEID_CP && node.NetworkSource == cliNodeNetSource.APP_NET) ||
                                   IsEtherCat && m_fwVersion?.Complete < 9475u;
            OnPropertyChanged(nameof(BrakeControlVisible));
            IsAdvanced = HelperFunctions.IsAdvanced(node.NodeID, node.NodeType);

            // The access level is refreshed before it is compared, so the Developer check uses the
            // node's current level. DontAskAboutLoad keeps its previous field VM when this check
            // fails.
            node.NodeAccessLevel.Refresh();
            if (node.NodeAccessLevel.Current >= cliNodeAccessLevel.FACTORY 
             && ((IParameterTable) node).TryGetField(ParameterKeys.ConfigTune,
                 "DontAskAboutLoad", out var dontAskField))
            {
                DontAskAboutLoad?.Dispose();
                DontAskAboutLoad = FieldVMFactory.Instance.Create(dontAskField);
            }

            // Runs for every non-null node that becomes active, including the initial one.
            FirmwareManager.CheckFirmware(node);
        }

        public INode ActiveNode { get; }
        public string Title { get; }

        public UnitStyle UnitStyle
        {
            get => m_unitSelector.CurrentStyle;
            set => m_unitSelector.CurrentStyle = value;
        }

        public bool IsConnected { get; private set; }

        public bool IsEtherCat
        {
            get => m_isEtherCat;
            private set
            {
                SetProperty(ref m_isEtherCat, value);
                OnPropertyChanged(nameof(NodeSupported));
            }
        }

        public bool HasPorts
        {
            get
            {
                // A single network with no controller card, or a port-zero request from the user,
                // short-circuits to false before any nodes are looked at.
                if (m_networkTree.Networks.Count == 0           // there are no networks
                    || m_networkTree[DEFAULT_ACTIVE_NODE_NETWORK_INDEX].NetState == NetworkState.NoNetController 
                                                                // no controller card
                    || m_networkTree.PortRequestedZero)         // user requested all nodes be put in port 0
                {
                    return false;
                }
                else
                {
                    // Any node other than the I/O hub is enough to report ports.
                    foreach (var node in m_networkTree.Nodes)
                    {
                        if (node.NodeID != cliNodeIds.NODEID_IP_HUB)
                            return true;
                    }

                    // This loop is reached only when every node is an I/O hub or there are
                    // none. For example, one network in TrialMode holding only I/O hubs
                    // nodes ends with false.
                    foreach (var network in m_networkTree.Networks)
                    {
                        if (network.NetState != NetworkState.TrialMode) 
                            return true;
                    }

                    return false;
                }
            }

            // No setting currently allowed for this property
            private set { }
        }

        /// <summary>
        /// True when the active network reports online, or when the active node index equals 0,
        /// whatever the network state.
        /// </summary>
        public bool IsOnline => m_networkTree.ActiveNetwork?.Online == true ||
                                m_networkTree.ActiveNodeIndex == DEFAULT_ACTIVE_NODE_NETWORK_INDEX;

        public bool IsIpNative
        {
            get => m_isIpNative;
            private set
            {
                SetProperty(ref m_isIpNative, value);
                OnPropertyChanged(nameof(NodeSupported));
            }
        }

        public bool IsIpHub
        {
            get => m_isIpHub;
            private set
            {
                SetProperty(ref m_isIpHub, value);
                OnPropertyChanged(nameof(NodeSupported));
            }
        }

        /// <summary>
        ///  bool showing and hiding blower functionality
        /// </summary>
        public bool CanHaveBlower => ActiveNode is not null && BlowerKitHelper.CanHaveBlower(ActiveNode);
        public bool IsScIp { get; }
        public bool IsEtherDrive => m_isEtherCat || m_isIpNative;
        /// <summary>
        /// EtherCat needs the firmware's Complete value above 9475; IpNative alone is enough.
        /// </summary>
        public bool IoManualControlEnabled => m_isEtherCat && m_fwVersion?.Complete > 9475u || m_isIpNative;
        public bool IsACGreen { get; }
        public bool IsMicroLoop { get; }

        public cliNodeNetSource ActiveNetworkSource =>
            m_networkTree.ActiveNetwork?.NetworkSource ?? cliNodeNetSource.UNKNOWN_NET;

        /// <summary>
        /// Change notifications come only from the three flag setters above, since IsScIp and
        /// DeveloperEnabled are fixed after construction.
        /// </summary>
        public bool NodeSupported => IsEtherCat || IsIpNative || IsScIp || IsIpHub || DeveloperEnabled;

        public FirmwareManager FirmwareManager { get; }

        /// <summary>
        /// When developer or sales mode is on, the getter is already true and the setter ignores
        /// writes, so the runtime setting is left untouched.
        /// </summary>
        public bool ExpertEnabled
        {
            get => DeveloperEnabled || SalesEnabled || RuntimeAppSettings.Instance.ExpertMode;
            set
            {
                if(!DeveloperEnabled && !SalesEnabled)
                    RuntimeAppSettings.Instance.ExpertMode = value;
            }
        }

        public bool IsAdvanced { get; private set; }
        public bool VelocityOnly { get; private set; }
        public bool DeveloperEnabled { get; }
        public bool SalesEnabled { get; }

        #region MenuBar Commands

        public IRelayCommand EStopAll => m_eStopAll;
        public IRelayCommand ExceptionsClearAll => m_exceptionsClearAll;
        public IRelayCommand EnableAll => m_enableAll;
        public IRelayCommand DisableAll => m_disableAll;
        public IRelayCommand PositionZero => m_positionZero;
        public IRelayCommand EStop => m_eStop;
        public IRelayCommand StopStatusClear => m_stopStatusClear;
        public IRelayCommand ResetRmsPeak => m_resetRmsPeak;
        public IRelayCommand ResetNode => m_resetNode;
        public IRelayCommand ResetNet => m_resetNet;
        public IRelayCommand ExceptionHistoryClear => m_exceptionHistoryClear;
        public IRelayCommand RestoreFactoryDefaults => m_restoreFactoryDefaults;
        public IRelayCommand RestoreTuningDefaults => m_restoreTuningDefaults;
        public IRelayCommand StartDataAcq { get; }
        public IRelayCommand CreateTraceDumpFile { get; }
        public IRelayCommand CreateHubDumpFile { get; }
        public IRelayCommand StopDataAcq { get; }
        #endregion

        public AccessLevelMenuVM AccessLevelMenuVM
        {
            get => m_accessLevelMenuVM;
            private set
            {
                // The instance being replaced is disposed before the new one is stored, so its
                // subscriptions end. The same pattern applies to the other menu setters.
                m_accessLevelMenuVM?.Dispose();
                SetProperty(ref m_accessLevelMenuVM, value);
            }
        }

        public BrakeControlMenu BrakeControlMenu0
        {
            get => m_brakeControlMenu0;
            private set
            {
                m_brakeControlMenu0?.Dispose();
                SetProperty(ref m_brakeControlMenu0, value);
            }
        }

        public BrakeControlMenu BrakeControlMenu1
        {
            get => m_brakeControlMenu1;
            private set
            {
                m_brakeControlMenu1?.Dispose();
                SetProperty(ref m_brakeControlMenu1, value);
            }
        }

        public bool BrakeControlVisible { get; set; }

        public ConfigurationFileVM ConfigurationFileVM { get; }

        public ACSourceTypeMenu ACSourceTypeMenu
        {
            get => m_acSourceTypeMenu;
            private set
            {
                m_acSourceTypeMenu?.Dispose();
                SetProperty(ref m_acSourceTypeMenu, value);
            }
        }

        public IFieldVM DontAskAboutLoad { get; private set; }

        private void UnitSelector_StyleChanged(object sender, EventArgs e) =>
            OnPropertyChanged(nameof(UnitStyle));

        private void NetworkTree_ActiveNodeChanging(object sender, ValueChangedEventArgs<INode> args) =>
            HandleConnection(args.NewValue);

        /// <summary>
        /// A null node clears IsConnected but skips NodePresentSetup. The node-type flags therefore
        /// keep the values from the last connected node.
        /// </summary>
        private void HandleConnection(INode? node)
        {
            IsConnected = node is not null;
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(IsOnline));

            if (IsConnected && node != null)
                NodePresentSetup(node);
        }

        /// <summary>
        /// Both properties read the tree directly on each get, so raising the notification is
        /// enough to refresh them.
        /// </summary>
        private void NetworkTree_ActiveNetworkChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ActiveNetworkSource));
            OnPropertyChanged(nameof(HasPorts));
        }

        private static string BuildAppTitle()
        {
            var titleString = new StringBuilder(APP_NAME);
            titleString.Append(' ');                             // some space
            titleString.Append(VersionString);                   // use the version string here.

            if (!string.IsNullOrWhiteSpace(RELEASE_STATUS))
            {
                titleString.Append(' ');                         // some space
                titleString.Append(RELEASE_STATUS);
            }

            return titleString.ToString();
        }

        /// <summary>
        /// Returns the executing assembly's file version resource; it can be null if that resource
        /// has none.
        /// </summary>
        private static string GetAppVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        public static MessageBoxCreator ShowMessageBox => App.ShowMessageBox;

        /// <summary>
        /// Sets both the App and WindowHelper globals so that every message box path uses the same
        /// creator. These are static, so the change applies to the whole application.
        /// </summary>
        public static void UpdateShowMessageBoxVM(MessageBoxCreator msgBoxCreator)
        {
            App.ShowMessageBox = msgBoxCreator;
            WindowHelper.ShowMessageBoxGlobal = msgBoxCreator;
        }

        public static void UpdateWaitForMessageBoxVM(Action waitFunc)
        {
            App.WaitForMessageBox = waitFunc;
            WindowHelper.WaitForMessageBoxGlobal = waitFunc;
        }

        /// <summary>
        /// m_disposed makes repeated calls do nothing. Only the disposing path releases managed
        /// objects and removes handlers, so events stop reaching this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_unitSelector.StyleChanged.RemoveHandler(UnitSelector_StyleChanged);
                    m_networkTree.ActiveNodeChanging.RemoveHandler(NetworkTree_ActiveNodeChanging);
                    m_networkTree.NetworkChanged.RemoveHandler(NetworkTree_ActiveNetworkChanged);
                    RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(App_ExpertModeChanged);
                    m_networkTree.NetworkTreeChanged.RemoveHandler(NetworkTree_ActiveNetworkChanged);
                    m_accessLevelMenuVM?.Dispose();
                    m_brakeControlMenu0?.Dispose();
                    m_brakeControlMenu1?.Dispose();
                    m_acSourceTypeMenu?.Dispose();
                    ConfigurationFileVM.Dispose();
                    FirmwareManager.Dispose();
                    m_positionZero.Dispose();
                    m_eStop.Dispose();
                    m_eStopAll.Dispose();
                    m_exceptionsClearAll.Dispose();
                    m_enableAll.Dispose();
                    m_disableAll.Dispose();
                    m_stopStatusClear.Dispose();
                    m_resetRmsPeak.Dispose();
                    m_resetNode.Dispose();
                    m_resetNet.Dispose();
                    m_exceptionHistoryClear.Dispose();
                    m_restoreFactoryDefaults.Dispose();
                    m_restoreTuningDefaults.Dispose();
                    DontAskAboutLoad?.Dispose();
                }

                // Set even when disposing is false, so a later Dispose(true) would skip the
                // managed cleanup.
                m_disposed = true;
            }
        }

        /// <summary>
        /// SuppressFinalize keeps the standard pattern in place for subclasses that add a
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
