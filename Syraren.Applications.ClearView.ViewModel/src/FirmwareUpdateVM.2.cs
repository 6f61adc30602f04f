/*
 * Drives a firmware update of motor nodes from an image file the user picks, exposing progress,
 * stage text and messages for a dialog to bind to. The flash command runs FlashProcess on the
 * thread pool. FlashProcess pauses network polling, narrows the port configuration to the active
 * node's port, calls Flash, then restores the ports, the selected node and polling. CanFlash runs
 * whenever the command's availability is re-queried. It checks the image header and picks the
 * nodes that differ and pass validation into m_nodesToProgram, which Flash and VerifyNodesDisabled
 * then read. Flash snapshots each node's settings, flashes it and restores its configuration; all
 * bound state changes go through the main window's dispatcher.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using sFndCLIWrapper;
    using Syraren.Applications.ClearView.Model;
    using Syraren.Applications.ClearView.Model.Events;
    using Syraren.Applications.ClearView.Model.Networks;
    using Syraren.Applications.ClearView.Model.Networks.Commands;
    using Syraren.Applications.ClearView.Model.Nodes.Commands;
    using Syraren.Applications.ClearView.ViewModel.Node.Commands;
    using Syraren.Applications.ClearView.Model.Nodes;
    using Syraren.Applications.ClearView.Model.Nodes.Flash;
    using Syraren.Applications.ClearView.Model.Nodes.Tuning;
    using Syraren.Applications.ClearView.Model.Parameters;
    using Syraren.Applications.ClearView.ViewModel.Parameter;
    using Syraren.Utilities.MvvmToolKit;
    using Syraren.Utilities.RecentFiles;
    using Syraren.Utilities.WeakEvents;
    using static sFndCLIWrapper.cliMNOptionReg;
    using static sFndCLIWrapper.cliNodeAccessLevel;

    /// <summary>
    /// Implements IRebindToActiveNode. A change of active node while no flash is running asks the
    /// view, through CloseWindow, to close.
    /// </summary>
    public class FirmwareUpdateVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Limit on the busy wait in RestoreNodeSettingsAfterFlash for a node to be found again
        /// after factory defaults are restored.
        /// </summary>
        private const int FIND_NODE_TIMEOUT = 5000; // ms
        /// <summary>
        /// Serves as the limit for each reconfigure or select step awaited in FlashProcess. It also
        /// bounds the wait for a node to report disabled before its saved configuration is
        /// reloaded.
        /// </summary>
        private const int NODE_READY_TIMEOUT = 10000; // ms
        /// <summary>
        /// Dispatcher of the main window. Updates to bound properties and to Messages that can
        /// happen on the flash worker thread are marshalled through it.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher m_dispatcher;
        private readonly INetworkTree m_networkTree;
        private readonly RelayCommand m_flashCommand;
        private readonly RelayCommand m_browseCommand;
        private readonly IRecentFileManager m_fileManager;
        private readonly FlashUpdater m_updater;

        private int m_percent;
        private string m_stage = "Idle";
        /// <summary>
        /// Written by CanFlash each time validation reaches the per-node stage, then read by Flash
        /// and VerifyNodesDisabled. It therefore reflects the most recent CanFlash evaluation.
        /// </summary>
        private IList<INode> m_nodesToProgram = new List<INode>();
        private bool m_isIndeterminate;
        private bool m_multiNodeFlash = false;
        /// <summary>
        /// False while FlashProcess runs. It is part of the flash command's can-execute condition
        /// and suppresses window closing on active node changes.
        /// </summary>
        private bool m_flashIdle = true;
        /// <summary>
        /// Once set by a failed progress event, later progress events stop changing Percent until
        /// Flash resets it at its next run.
        /// </summary>
        private bool m_didFail;
        /// <summary>
        /// Holds exactly one name, the active network's, when a flash starts; compared with
        /// m_restorePorts to decide whether ports must be reconfigured.
        /// </summary>
        private List<string> m_flashPort = new List<string>();
        /// <summary>
        /// Port names from the application settings at flash start; used to put the port
        /// configuration back after flashing.
        /// </summary>
        private List<string> m_restorePorts = new List<string>();
        private Task m_setupTask;
        private readonly WeakEvent<EventArgs> m_closeWindowWeakEvent;

        /// <summary>
        /// Shared by the two bounded waiting loops in RestoreNodeSettingsAfterFlash; it is
        /// restarted before and stopped after each one.
        /// </summary>
        private readonly Stopwatch m_waitTimeout;

        public FirmwareUpdateVM() : this(ClearView.Instance.NetworkTree) { }

        /// <summary>
        /// Requires Application.Current.MainWindow to exist, since its dispatcher is captured here
        /// and used for every bound update.
        /// </summary>
        internal FirmwareUpdateVM(INetworkTree networkTree)
        {
            var app = System.Windows.Application.Current;
            var window = app.MainWindow;
            this.m_dispatcher = window.Dispatcher;
            m_networkTree = networkTree;
            FileFilter = new[] { "ROM files (*.rom)|*.rom", "All files (*.*)|*.*" };
            // The EC image filter is chosen only from the active node's platform at construction;
            // later node changes do not alter it.
            if (m_networkTree.ActiveNode != null && m_networkTree.ActiveNode.HardwarePlatform == mnOptionRegHwPlatforms_Ec)
            {
                FileFilter = new[] { "ClearPath EC FW files (*.efw)|*.efw", "All files (*.*)|*.*" };
            }
            m_closeWindowWeakEvent = new WeakEvent<EventArgs>();

            m_networkTree.ActiveNodeChanged.AddHandler(ActiveNodeChanged);

            m_fileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "RecentFirmwareImages", 10,
                Environment.SpecialFolder.CommonApplicationData, true);
            // If ActivateMostRecent raises ActiveFileChanged, the handler runs before
            // m_flashCommand is assigned below, which is why that handler calls it with a
            // null-conditional.
            m_fileManager.ActiveFileChanged.AddHandler(FileManager_ActiveFileChanged);
            m_fileManager.ActivateMostRecent();

            // Execution hands FlashProcess to the thread pool. The can-execute check evaluates
            // CanFlash, so every re-query clears and rebuilds Messages and m_nodesToProgram.
            m_flashCommand = new RelayCommand(() => Task.Run(() => FlashProcess()), () => CanFlash && FlashIdle);
            m_browseCommand = new RelayCommand(Browse);
            m_updater = new FlashUpdater();
            m_updater.Progress.AddHandler(Updater_Progress);
            m_waitTimeout = new Stopwatch();
        }

        public IWeakEvent<EventArgs> CloseWindow
        {
            get { return m_closeWindowWeakEvent; }
        }

        /// <summary>
        /// During a flash the active node is deliberately reselected several times, so closing is
        /// requested only when FlashIdle is true.
        /// </summary>
        private void ActiveNodeChanged(object sender, EventArgs args)
        {
            if (FlashIdle)
            {
                m_closeWindowWeakEvent.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs on a pool thread. It sets FlashIdle false and cancels every network's poller, then
        /// optionally reconfigures ports to only the active network and reselects the node. After
        /// calling Flash it reconfigures back and reselects the original address. Each awaited
        /// setup step is bounded by NODE_READY_TIMEOUT through Task.WhenAny against a delay.
        /// </summary>
        public async void FlashProcess()
        {
            // Without an active network and node there is nothing to address, so the method
            // returns before FlashIdle or pollers are touched.
            if (m_networkTree.ActiveNetwork == null || m_networkTree.ActiveNode == null)
            {
                return;
            }
            FlashIdle = false;
            // Polling is stopped so it does not run while ports are reconfigured and nodes are
            // flashed; pollers are restarted near the end of this method.
            foreach (var network in m_networkTree.Networks)
            {
                network.Poller.Cancel();
            }
            // The address is captured now because reconfiguring ports and selecting nodes replaces
            // ActiveNode.
            var currentNode = m_networkTree.ActiveNode.Address;
            m_restorePorts = ClearView.Instance.Settings.PortSettings.PortNames;
            m_flashPort = new List<string> { m_networkTree.ActiveNetwork.Name };
            var timeout = NODE_READY_TIMEOUT;
            var nodeSelected = true;
            // Example: settings list ports A and B and the active network is B, so the lists
            // differ and the tree is rebuilt with only B. If settings already hold only B, no
            // reconfiguration happens and nodeSelected stays true.
            if (!m_restorePorts.SequenceEqual(m_flashPort))
            {
                // we have to reconfigure
                m_setupTask = ReconfigurePorts(m_flashPort);
                var v = m_setupTask;
                // If the delay finishes first, WhenAny returns the delay task and the comparison
                // fails; the reconfiguration task itself is not cancelled and keeps running.
                var hasReconfigured = await Task.WhenAny(m_setupTask, Task.Delay(timeout));
                if (v != hasReconfigured)
                {
                    FlashIdle = true;
                    Updater_Progress(this, new ProgressEventArgs("Failed to reconfigure ports before flash.", 10, true));
                    return;
                }
                // find the node again
                Model.Nodes.INode activeNode = null;
                // Only the node number is compared, because the network part of the address can
                // change once the tree holds a single port.
                foreach (var node in m_networkTree.ActiveNetwork.Nodes)
                {
                    if (node.Address.Node == currentNode.Node)
                    {
                        activeNode = node;
                        break;
                    }
                }

                if (activeNode == null)
                {
                    FlashIdle = true;
                    Updater_Progress(this, new ProgressEventArgs("Could not find node to flash", 10, true));
                    return;
                }

                // set them back up
                m_setupTask = SelectActiveNodeOnFlashNet(activeNode);
                // nodeSelected is false when the ten-second delay wins; flashing is then skipped
                // below, but port restoration still runs.
                var done = await Task.WhenAny(m_setupTask, Task.Delay(timeout));
                nodeSelected = done == m_setupTask;
            }


            if (!nodeSelected)
            {
                Updater_Progress(this, new ProgressEventArgs("Failed to select node before flash.", 10, true));
            }
            else
            {
                // Exceptions from Flash are turned into a failed progress event at 90 percent, so
                // the port and node restoration after this block still runs.
                try
                {
                    Flash();
                }
                catch (Exception ex)
                {
                    Updater_Progress(this, new ProgressEventArgs("Flashing failed: " + ex.Message, 90, true));
                }
            }

            // m_restorePorts and m_flashPort are unchanged since the first comparison, so ports
            // are restored exactly when they were reconfigured.
            if (!m_restorePorts.SequenceEqual(m_flashPort))
            {
                // reconfigure ports back
                m_setupTask = ReconfigurePorts(m_restorePorts);
                var v = m_setupTask;
                var hasReconfigured = await Task.WhenAny(m_setupTask, Task.Delay(timeout));
                if (v != hasReconfigured)
                {
                    FlashIdle = true;
                    Updater_Progress(this, new ProgressEventArgs("Failed to reconfigure ports after flash.", 90, true));
                    m_flashCommand.NotifyCanExecuteChanged();
                    return;
                }
            }

            //select active node will probably be wrong index on a big net after reconfiguring ports
            //this just sets it back from "0:1"
            m_setupTask = SelectActiveNodeFromMultiAddress(currentNode);
            // Awaiting WhenAny on a single task waits for it to finish without rethrowing any
            // exception it faulted with, and without a timeout.
            await Task.WhenAny(m_setupTask);

            foreach (var network in m_networkTree.Networks)
            {
                network.Poller.Restart();
            }

            // Setting FlashIdle already re-queries the command when the value changes; the
            // explicit call below re-queries even when it does not.
            FlashIdle = true;
            m_flashCommand.NotifyCanExecuteChanged();
        } // FlashProcess

        /// <summary>
        /// Selects by node number on network 0, the only network once the tree has been
        /// reconfigured to the single flash port.
        /// </summary>
        private Task SelectActiveNodeOnFlashNet(INode node)
        {
            var t = new Task(() => { m_networkTree.ActiveNodeSetOrDefault(0, node.Address.Node); });
            t.Start();
            return t;
        }

        /// <summary>
        /// Selects by the full address saved before the flash, putting the selection back on its
        /// original network once ports are restored.
        /// </summary>
        private Task SelectActiveNodeFromMultiAddress(NodeAddress nodeAddr)
        {
            var t = new Task(() => { m_networkTree.ActiveNodeSetOrDefault(nodeAddr.Network, nodeAddr.Node); });
            t.Start();
            return t;
        }

        /// <summary>
        /// Creates and starts the task on the thread pool so FlashProcess can race it against a
        /// timeout instead of blocking.
        /// </summary>
        private Task ReconfigurePorts(List<string> ports)
        {
            var t = new Task(() => { m_networkTree.ConfigureNetworkTree(ports); });
            t.Start();
            return t;
        }

        /// <summary>
        /// Validates in order: a node exists, a file is chosen, the flash utility exists for the
        /// platform, the header parses, and the version is within app limits. It then selects the
        /// nodes that need the image and drops those failing compatibility unless factory access
        /// overrides. Each failure adds a message and returns false; success stores
        /// m_nodesToProgram and reports a zero-percent ready stage.
        /// </summary>
        public bool CanFlash
        {
            get
            {
                // Messages always reflect only the latest evaluation, since the list is cleared on
                // every query.
                MessagesClear();

                // Make sure there is a node to flash
                if (m_networkTree.ActiveNode == null)
                {
                    MessagesAdd("There is no node connected!! Please close this form and connect to a device before attempting to flash.");
                    return false;
                }

                // If there's no file, we can't do anything regardless of mode
                if (string.IsNullOrWhiteSpace(ImagePath))
                {
                    MessagesAdd("Waiting for valid file to be selected...");
                    return false;
                }

                if (!m_updater.FlashUtilityPresent(m_networkTree.ActiveNode.HardwarePlatform))
                {
                    MessagesAdd("Important installation files are missing! Please reinstall ClearView and contact Syraren if the problem persists.");
                    return false;
                }

                FileInfoUDT fileInfo = new FileInfoUDT();

                // Only EC nodes get past this point; every other active node platform is rejected
                // in the else branch.
                if (m_networkTree.ActiveNode.HardwarePlatform == mnOptionRegHwPlatforms_Ec)
                {
                    EfwHeader header = new EfwHeader();
                    try
                    {
                        // BinaryReader reads the header little-endian as seven UInt16 values and
                        // one UInt32, 18 bytes in all. A shorter file throws EndOfStreamException,
                        // which the catch reports as unreadable.
                        using (var stream = File.OpenRead(ImagePath))
                        {
                            using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, false))
                            {
                                header.MagicNumber = reader.ReadUInt16();
                                header.Reserved = reader.ReadUInt16();
                                header.FwVersion = reader.ReadUInt16();
                                header.Model = reader.ReadUInt16();
                                header.Processor = reader.ReadUInt16();
                                header.RomSum = reader.ReadUInt16();
                                header.FileRomSum = reader.ReadUInt16();
                                header.FileLength = reader.ReadUInt32();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessagesAdd("'" + ImagePath + "' could not be read! Please select another file.");
                        return false;
                    }

                    // A file whose first UInt16 is not the expected marker value is reported as
                    // not valid.
                    if (header.MagicNumber != 0x08AA)
                    {
                        MessagesAdd("'" + ImagePath + "' is not a valid file! Please select another file.");
                        return false;
                    }
                    // 0xA5 = C2000
                    if ((header.Processor & 0xFF00) != 0xA500)
                    {
                        MessagesAdd("'" + ImagePath + "' is not a valid file! Please select another file.");
                        return false;
                    }

                    // The header's ROM sum, not the file sum, becomes the checksum compared with
                    // the node's FirmwareCheckSum parameter.
                    fileInfo.FileChecksum = header.RomSum;
                    fileInfo.FileChecksumStr = header.RomSum.ToString("X4");
                    // Version bits split as major 15:12, minor 11:8, build 7:0; for example
                    // FwVersion 0x2503 gives "2.5.3", which FileVersionUInt turns back into
                    // 0x2503.
                    fileInfo.FileVersion = "" + (header.FwVersion >> 12) + "." +
                        ((header.FwVersion >> 8) &0xF) + "." +
                        (header.FwVersion & 0xFF);
                    // We are allowing flashing with a mix of MN_SINGLE_DEVICE und TIC32EC fw
                    // They otherwise identify essentially the same and the field is not being filled by the EC compiler yet
                    fileInfo.FileChipName = ((header.Model >> 8) == 0x0F) ? $"TEK32EC{ header.Model & 0xFF }" : "";
                    fileInfo.FileChipType = ((header.Processor & 0xFF) == 0x0F) ? "F28388S" : "";
                }
                else
                {
                    MessagesAdd($"This application does not support flashing {m_networkTree.ActiveNode.HardwarePlatform} motors.");
                    return false;
                }
                // Do we support the firmware image?
                string supportStr = FirmwareSupportedByApp(fileInfo);
                if (!string.IsNullOrWhiteSpace(supportStr))
                {
                    MessagesAdd(supportStr);
                    return false;
                }

                var potentialNodes = new List<INode>();
                var activeNetwork = m_networkTree.ActiveNetwork;
                // In multi-node mode every node on the active network is considered; otherwise
                // only the active node. Either way a node is kept only when FirmwareDoesNotMatch
                // reports a difference.
                if (MultiNodeFlash && activeNetwork != null)
                {
                    foreach (var node in activeNetwork.Nodes)
                    {
                        if (FirmwareDoesNotMatch(node, fileInfo))
                            potentialNodes.Add(node);
                    }
                    if (potentialNodes.Count == 1)
                        MessagesAdd("Single node selected on port " + activeNetwork?.Name);
                    else if (potentialNodes.Count > 1)
                        MessagesAdd($"{potentialNodes.Count} nodes selected on port {activeNetwork?.Name}");
                }
                else if (FirmwareDoesNotMatch(m_networkTree.ActiveNode, fileInfo))
                {
                    potentialNodes.Add(m_networkTree.ActiveNode);
                    MessagesAdd("Single node selected on port " + activeNetwork?.Name);
                }

                if (!potentialNodes.Any())
                {
                    if (MultiNodeFlash)
                        MessagesAdd("All nodes have the selected firmware applied.");
                    else
                        MessagesAdd("The active node has the selected firmware applied.");
                    return false;
                }

                // A fresh list is built here, so nodes selected by an earlier evaluation never
                // carry over.
                m_nodesToProgram = new List<INode>();

                // From this point on, we know the firmware in the file is different from the node's firmware, so do not
                // prevent it from flashing due to lack of need.
                foreach (var node in potentialNodes)
                {
                    var currentFW = new FirmwareStringVM(node, ParamVMFactory.Instance, "Firmware");
                    MessagesAdd($"Node {node.Address}: Validating update from {currentFW.Value} to " +
                        $"{fileInfo.FileChipName} {fileInfo.FileVersion} 0x{fileInfo.FileChecksum:X4}");
                    bool fwTypeOk = true;
                    // Factory access level lets a node be programmed even when the compatibility
                    // checks below fail.
                    var factoryOverride = (node.NodeAccessLevel.Current == cliNodeAccessLevel_Factory);

                    string fwTypeResult = FlashFirmwareOK(fileInfo, node);
                    if (!string.IsNullOrWhiteSpace(fwTypeResult))
                    {
                        MessagesAdd("\t" + fwTypeResult);
                        fwTypeOk = false;
                    }

                    // Platform-specific checks; nodes of platforms not listed keep the result of
                    // FlashFirmwareOK.
                    switch (node.HardwarePlatform)
                    {
                        case mnOptionRegHwPlatforms_F28065:
                            // Compared against FileVersionUInt, so 0x1600 means version 1.6.0 as
                            // VersStrFromCode16 prints it.
                            uint minFwVers = 0x1600;
                            if (fileInfo.FileVersionUInt < minFwVers)
                            {
                                MessagesAdd("\tRequires firmware version " + VersStrFromCode16((int)minFwVers) + " or later.");
                                fwTypeOk = false;
                            }
                            break;
                        case mnOptionRegHwPlatforms_F28062:
                            // The hardware revision check applies only when the image's chip type
                            // is not "F28062" and both the hardware version and the board info
                            // PWBA field can be read.
                            if (!fileInfo.FileChipType.Equals("F28062")
                                && node.TryGetParam(ParameterKeys.HardwareVersion, out IParameter<string> hwVersParam)
                                && node.TryGetField(ParameterKeys.BoardInfo, "PWBA", out IParamField pwbaParam))
                            {
                                if (pwbaParam.Value == 0)
                                {
                                    // string.Compare here is a culture-aware, case-sensitive
                                    // ordering; for example "F9" sorts before "G2" and is
                                    // rejected, while "H1" passes.
                                    if (string.Compare(hwVersParam.Value, "G2", false) < 0)
                                    {
                                        MessagesAdd("\tTarget firmware requires HW revision G2 or greater.");
                                        fwTypeOk = false;
                                    }
                                }
                                else if (pwbaParam.Value == 1)
                                {
                                    if (string.Compare(hwVersParam.Value, "K2", false) < 0)
                                    {
                                        MessagesAdd("\tTarget firmware requires HW revision K2 or greater.");
                                        fwTypeOk = false;
                                    }
                                }
                            }
                            break;
                        case mnOptionRegHwPlatforms_Ec:
                            // For EC nodes the FlashFirmwareOK result is discarded. Acceptance
                            // depends only on the node's current firmware version, whose Complete
                            // value must be at least 0x2400, and it stays false if that parameter
                            // is missing or of another type.
                            fwTypeOk = false;
                            if (node.TryGetParamBase(ParameterKeys.FirmwareVersion, out var rawVersParam))
                            {
                                if (rawVersParam is IFirmwareVersionParam fwVersParam)
                                    fwTypeOk = (fwVersParam.Complete >= 0x2400);
                            }
                            break;
                    }

                    // A node that failed validation is still programmed under factory override,
                    // and the message records that it was the override that let it through.
                    if (fwTypeOk || factoryOverride)
                    {
                        m_nodesToProgram.Add(node);
                        if (fwTypeOk)
                            MessagesAdd($"\tValidated");
                        else
                            MessagesAdd($"\tValidation failed: factory unlock override");
                    }
                }

                if (!m_nodesToProgram.Any())
                {
                    MessagesAdd("The selected firmware is not compatible with your motor(s).");
                    return false;
                }

                // Example: two accepted nodes produce "Ready to flash the following nodes: "
                // followed by their two addresses joined by a comma.
                string nodesToFlash = string.Join(", ", m_nodesToProgram.Select(x => x.Address.ToString()));
                Updater_Progress(this, new ProgressEventArgs($"Ready to flash the following nodes: {nodesToFlash}", 0, false));
                return true;
            }
        }

        /// <summary>
        /// Returns true when the node's firmware version string differs from the image's, when its
        /// checksum differs, or when the node is at factory access level. It returns false when the
        /// version or checksum parameter is unavailable, so such nodes are never selected.
        /// </summary>
        private bool FirmwareDoesNotMatch(Model.Nodes.INode node, FileInfoUDT fwInfo)
        {
            if (node.TryGetParamBase(ParameterKeys.FirmwareVersion, out var rawVersParam))
            {
                if (rawVersParam is IFirmwareVersionParam fwVersParam)
                    if (node.TryGetParam(ParameterKeys.FirmwareCheckSum, out IParameter<uint> fwCheckSum))
                        return !((IBitFieldParam)fwVersParam).Value.Equals(fwInfo.FileVersion)
                        || (fwInfo.FileChecksum != fwCheckSum.Value)
                        || (node.NodeAccessLevel.Current == cliNodeAccessLevel_Factory);
            }
            return false; // we don't know of a firmware to update
        }

        public IRelayCommand FlashCommand
        {
            get
            {
                return m_flashCommand;
            }
        }

        public IRelayCommand BrowseCommand
        {
            get
            {
                return m_browseCommand;
            }
        }

        public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();

        public string Stage
        {
            get
            {
                return m_stage;
            }

            private set
            {
                // FlashStatusDisplay is computed from m_stage, so it must be raised alongside
                // Stage to refresh its binding.
                SetProperty(ref m_stage, value);
                OnPropertyChanged(nameof(FlashStatusDisplay));
            }
        }

        public string FlashStatusDisplay { get { return $"Flash Status - {m_stage}"; } }

        public int Percent
        {
            get
            {
                return m_percent;
            }

            set
            {
                SetProperty(ref m_percent, value);
            }
        }

        public bool IsIndeterminate
        {
            get
            {
                return m_isIndeterminate;
            }

            private set
            {
                SetProperty(ref m_isIndeterminate, value);
            }
        }

        public bool MultiNodeFlash
        {
            get
            {
                return m_multiNodeFlash;
            }
            set
            {
                // Switching modes changes which nodes CanFlash selects, so the command's
                // availability is re-queried only when the value actually changes.
                if (SetProperty(ref m_multiNodeFlash, value))
                    m_flashCommand.NotifyCanExecuteChanged();
            }
        }

        public bool FlashIdle
        {
            get { return m_flashIdle; }
            private set
            {
                // Re-queries the command so the flash button is disabled while a flash runs and
                // re-enabled afterwards.
                if (SetProperty(ref m_flashIdle, value))
                    m_flashCommand.NotifyCanExecuteChanged();
            }
        }

        public bool DidFail
        {
            get
            {
                return m_didFail;
            }

            private set
            {
                SetProperty(ref m_didFail, value);
            }
        }

        /// <summary>
        /// Backed by the recent file manager. Setting it raises ActiveFileChanged, whose handler
        /// republishes ImagePath and re-queries the flash command.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return m_fileManager.ActiveFile;
            }
            set
            {
                m_fileManager.ActiveFile = value;
            }
        }

        private void Browse()
        {
            string filepath = null;
            // An initial folder is supplied only when no file is active yet; otherwise null is
            // passed to the file manager's browse.
            if (m_fileManager.ActiveFile == null)
            {
                if (Debugger.IsAttached)
                {
                    if ("Syraren.Applications.ClearView".Contains("MSP")) filepath = @"C:\GIT\Firmware\CP1x_Firmware\";
                    else filepath = @"C:\GIT\Firmware\SC1x_Firmware\";
                }
                else
                {
                    filepath = @"C:\Program Files (x86)\Syraren\ClearView 3.0\Firmware\";
                }
            }
            // The browse result and chosen path are discarded; a selection reaches this view model
            // through the ActiveFileChanged handler.
            _ = m_fileManager.Browse(out _, filepath);
        }

        /// <summary>
        /// Re-runs CanFlash, refreshing m_nodesToProgram, then makes sure the motors are disabled.
        /// Settings of every selected node are snapshotted before any is flashed, and each node is
        /// flashed and restored in turn. It stops at the first node that cannot be found or
        /// restored, leaving later nodes unflashed.
        /// </summary>
        public void Flash()
        {
            if (!CanFlash)
            {
                Updater_Progress(this, new ProgressEventArgs("Firmware update not required!", 0));
                return;
            }
            // Clears the failure latch so progress from this run updates Percent again.
            DidFail = false;
            if (!VerifyNodesDisabled())
            {
                MessagesAdd("Node was not disabled! Flashing has been canceled.");
                return;
            }
            if (m_networkTree.ActiveNetwork == null)
            {
                MessagesAdd("Could not find the node to flash! Flashing has been canceled.");
                return;
            }
            // All snapshots are taken before flashing starts, because flashing and resets replace
            // node objects; later nodes are found again by serial number and address.
            IList<PersistedData> nodesInfo = new List<PersistedData>();
            // save a list of nodes to flash
            foreach (var node in m_nodesToProgram)
            {
                var target = GetPersistedSettings(node);
                nodesInfo.Add(target);
            }

            var count = 1;
            foreach (var target in nodesInfo)
            {
                // The node is looked up again for each target because earlier flashes and network
                // resets can replace the node objects.
                var node = FindTargetNodeFromPersistData(target);
                if (node == null)
                {
                    MessagesAdd("Could not find next node to flash! Flashing has been canceled.");
                    return;
                }

                // Save the name of the node's current firmware, will need it later for verification
                var initialFW = node.GetFirmwareNameString();

                Updater_Progress(this, new ProgressEventArgs(string.Empty, 0));
                Updater_Progress(this, new ProgressEventArgs("Saving Configuration", 2));

                // One temporary path is reused for every node; deleting it first means
                // ConfigurationSave writes a file for this node alone.
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flashConfig.mtr");
                if (File.Exists(path)) File.Delete(path);
                node.ConfigurationSave(path);

                // First throws InvalidOperationException if no network contains the node, which
                // FlashProcess reports as a flashing failure.
                var poller = m_networkTree.Networks.First(x => x.Nodes.Contains(node)).Poller;

                // The image is committed to the recent file list before it is handed to the
                // updater.
                m_fileManager.CommitActiveFile();
                m_updater.Flash(m_networkTree, poller, node.Address, m_fileManager.ActiveFile ?? string.Empty);

                // reset network if not Ec
                if (node.HardwarePlatform != mnOptionRegHwPlatforms_Ec)
                {
                    // Every network gets a warm reset, not only the one holding the flashed node.
                    foreach (var network in m_networkTree.Networks)
                    {
                        new ResetNetworkWarm(network).Execute();
                    }
                }

                // The reference is dropped because the node object may be stale after flashing;
                // restoration looks the node up again.
                node = null;

                //Restore node settings
                if(!RestoreNodeSettingsAfterFlash(target, initialFW, path))
                {
                    MessagesAdd($"Serial number {target.SerialNumber} could not be setup after flash! Flashing has been canceled.");
                    Updater_Progress(this, new ProgressEventArgs("No nodes required updates.", 90, true));
                    return;
                }

                // Example: with three nodes the messages read "Completed 1 of 3", "Completed 2 of
                // 3" and "Completed 3 of 3".
                Updater_Progress(this, new ProgressEventArgs($@"Completed {count} of {nodesInfo.Count}", 100));
                count++;
            }

            if(m_nodesToProgram.Count == 0)
                Updater_Progress(this, new ProgressEventArgs("No nodes required updates.", 100));
            else
                Updater_Progress(this, new ProgressEventArgs("Idle", 100));
        }

        /// <summary>
        /// Searches only the active network and requires both the serial number and the full
        /// address to match. If the snapshot has no serial number, the nullable comparison fails
        /// for every node and null is returned.
        /// </summary>
        private INode FindTargetNodeFromPersistData(PersistedData target)
        {
            if (m_networkTree.ActiveNetwork == null || m_networkTree.ActiveNetwork.Nodes == null)
                return null;
            foreach (var node in m_networkTree.ActiveNetwork.Nodes)
            {
                if (node.TryGetParam(ParameterKeys.SerialNumber, out IParameter<int> serialNumberParam) &&
                        target.SerialNumber == serialNumberParam.Value &&
                        target.Address == node.Address)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// After a flash, restores factory defaults with diagnostic access and waits for the node
        /// to reappear. It writes back the home positions and, when the firmware name did not
        /// change, the saved configuration and identity values. It then copies the firmware
        /// checksum into the flash checksum, saves to flash and clears exceptions. Any exception
        /// makes it return false.
        /// </summary>
        private bool RestoreNodeSettingsAfterFlash(PersistedData nodeInfo, string initialFW, string configPath)
        {
            var node = FindTargetNodeFromPersistData(nodeInfo);
            if (node == null)
            {
                MessagesAdd($"Could not find node with serial number {nodeInfo.SerialNumber} after flash! Flashing has been canceled.");
                return false;
            }

            Updater_Progress(this, new ProgressEventArgs("Resetting Config", 95));
            try
            {
                // Diagnostic access is requested before the factory-defaults command runs against
                // the node.
                node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel_Diagnostic);
                new RestoreFactoryDefaults(Model.Events.EventCollection.Instance, node, m_networkTree, true).Execute(App.ShowMessageBox);

                // Restoring defaults can make the node disappear briefly; this loop polls with no
                // delay between tries until it is found or FIND_NODE_TIMEOUT elapses.
                node = FindTargetNodeFromPersistData(nodeInfo);
                m_waitTimeout.Restart();
                while (node == null)
                {
                    if (m_waitTimeout.ElapsedMilliseconds > FIND_NODE_TIMEOUT)
                    {
                        MessagesAdd($"Could not find node with serial number {nodeInfo.SerialNumber} after restore to factory defaults! Flashing has been canceled.");
                        m_waitTimeout.Stop();
                        return false;
                    }
                    node = FindTargetNodeFromPersistData(nodeInfo);
                }
                m_waitTimeout.Stop();

                // Home positions are written back even when the firmware name changed; a snapshot
                // value of -1 means the parameter was not readable before the flash.
                node.TryGetParam(ParameterKeys.HomeShaftLocation, out IParameter<double> shaftLoc);
                shaftLoc?.ValueSetRequest(nodeInfo.ShaftHome);

                node.TryGetParam(ParameterKeys.StoredHomeLocation, out IParameter<double> loc);
                loc?.ValueSetRequest(nodeInfo.PrecisionHome);
                // The saved configuration is reloaded only when the firmware name is unchanged
                // from before the flash.
                if (node.GetFirmwareNameString() == initialFW)
                {
                    Updater_Progress(this, new ProgressEventArgs("Restoring Original Config", 98));

                    node.TryGetField(ParameterKeys.OperationReg, "Disabled", out IParamField disabled);
                    m_waitTimeout.Restart();
                    // Refreshes the Disabled field until it reads 1. On timeout, or if the field
                    // cannot be obtained, the loop simply exits and the configuration is loaded
                    // anyway.
                    while (disabled is null || disabled.Value != 1)
                    {
                        if (m_waitTimeout.ElapsedMilliseconds > NODE_READY_TIMEOUT)
                            break;
                        disabled?.Refresh();
                    }
                    m_waitTimeout.Stop();
                    node.ConfigurationLoad(configPath, false);

                    node.TryGetParam(ParameterKeys.LineThree, out IParameter<string> motorName);
                    // Identity strings are written only when both the parameter exists and the
                    // snapshot captured a value.
                    if (motorName != null && nodeInfo.MotorName != null) _ = motorName.ValueSetRequest(nodeInfo.MotorName);

                    node.TryGetParam(ParameterKeys.UserID, out IParameter<string> userID);
                    if (userID != null && nodeInfo.UserId != null) _ = userID.ValueSetRequest(nodeInfo.UserId);

                    node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> motorFileName);
                    _ = motorFileName?.ValueSetRequest(nodeInfo.MotorFilename ?? string.Empty);

                    node.TryGetField(ParameterKeys.ExecutingTuning, "ConfigFileSource", out var configFileSource);
                    configFileSource?.ValueSetRequest((uint)nodeInfo.TuningConfigSource);

                    // Written after ConfigurationLoad and the other restores, so the snapshot's
                    // counter is what the node ends up with.
                    node.TryGetParam(ParameterKeys.ModificationCounter, out IParameter<uint> modCounter);
                    modCounter?.ValueSetRequest(nodeInfo.ModificationCount);
                }

                // The node's flash checksum is set to its current firmware checksum; both
                // parameters must exist.
                if (node.TryGetParam(ParameterKeys.FirmwareCheckSum, out IParameter<uint> checkSumParam) &&
                    node.TryGetParam(ParameterKeys.FlashCheckSum, out IParameter<uint> flashChecksum))
                    flashChecksum?.ValueSetRequest(checkSumParam.Value);

                // Saves the modified parameters to the node's flash if the node offers that
                // command.
                var cmd = node.CommandShepherd.TryGetCommand(CommandKeysEnum.DSPCommandsSaveModsToFlash);
                cmd?.Execute();

                new ExceptionsClearAll(Model.Events.EventCollection.Instance, m_networkTree).Execute(null);
            }
            catch (Exception)
            {
                m_waitTimeout.Stop();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads each setting that may be lost on flashing. Missing values become defaults: tuning
        /// source 0, home positions -1, strings and serial number null, modification count 0.
        /// </summary>
        private PersistedData GetPersistedSettings(INode node)
        {
            var data = new PersistedData();
            data.TuningConfigSource = (TuningConfigSourceEnum)(node.TryGetField(ParameterKeys.ExecutingTuning, "ConfigFileSource", out var configFileSource)
                ? (int)configFileSource.Value : 0);
            data.ShaftHome = node.TryGetParam(ParameterKeys.HomeShaftLocation, out IParameter<double> shaftLoc) ? shaftLoc.Value : -1d;
            data.PrecisionHome = node.TryGetParam(ParameterKeys.StoredHomeLocation, out IParameter<double> loc) ? loc.Value : -1d;

            node.TryGetParam(ParameterKeys.LineThree, out IParameter<string> motorName);
            data.MotorName = motorName?.Value;

            node.TryGetParam(ParameterKeys.UserID, out IParameter<string> userID);
            data.UserId = userID?.Value;

            node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> motorFileName);
            data.MotorFilename = motorFileName?.Value;

            node.TryGetParam(ParameterKeys.ModificationCounter, out IParameter<uint> modCounter);
            data.ModificationCount = modCounter?.Value ?? 0;

            data.AccessLevel = node.NodeAccessLevel.Current;

            node.TryGetParam(ParameterKeys.SerialNumber, out IParameter<int> serialNumberParam);
            data.SerialNumber = serialNumberParam?.Value;

            data.Address = node.Address;
            data.HardwarePlatform = node.HardwarePlatform;
            return data;
        }
        
        /// <summary>
        /// Image details derived from the file header in CanFlash and consumed by the validation
        /// helpers.
        /// </summary>
        private struct FileInfoUDT
        {
            public string FileChipName;
            public string FileVersion;
            /// <summary>
            /// Parses the dotted FileVersion back into a 16-bit style code, for example "2.5.3"
            /// into 0x2503 and "1.7" into 0x1700. Convert.ToUInt32 throws FormatException on a
            /// non-numeric part, and more than three parts yield 0.
            /// </summary>
            public uint FileVersionUInt
            {
                get
                {
                    string[] fileVersionParts = FileVersion.Split('.');
                    switch (fileVersionParts.Length)
                    {
                        case 1:
                            return Convert.ToUInt32(fileVersionParts[0]) * 0x1000U;
                        case 2:
                            return Convert.ToUInt32(fileVersionParts[0]) * 0x1000U +
                                Convert.ToUInt32(fileVersionParts[1]) * 0x0100U;
                        case 3:
                            return Convert.ToUInt32(fileVersionParts[0]) * 0x1000U +
                                Convert.ToUInt32(fileVersionParts[1]) * 0x0100U +
                                Convert.ToUInt32(fileVersionParts[2]);
                        default:
                            return 0U;
                    }
                }
            }
            public int FileChecksum;
            public string FileChecksumStr;
            public string FileChipType;
        }

        /// <summary>
        /// Field order matches the read order in CanFlash: seven UInt16 fields followed by a
        /// UInt32.
        /// </summary>
        private struct EfwHeader
        {
            public UInt16 MagicNumber;
            public UInt16 Reserved;
            public UInt16 FwVersion;
            // (15:8): The chip family the firmware was built for (e.g. 0x0F = 4-5i5 / TIC32)
            // (7:0): the motor/chip CAN_ID the firmware was built for (e.g. 0x0E = 4i5 TIC32)
            public UInt16 Model;
            // (15:8):  0xA5 = C2000
            // (7:0):   the C2000 processor the firmware was built for (e.g. 0x0F = F28388S)
            public UInt16 Processor;
            public UInt16 RomSum;
            public UInt16 FileRomSum;
            public UInt32 FileLength;
        }

        /// <summary>
        /// Snapshot of a node's settings taken before flashing; SerialNumber and Address also serve
        /// as the key for finding the node again afterwards.
        /// </summary>
        private struct PersistedData
        {
            public TuningConfigSourceEnum TuningConfigSource;

            public double ShaftHome;
            public double PrecisionHome;

            public string MotorName;
            public string UserId;
            public string MotorFilename;

            public uint ModificationCount;
            public cliNodeAccessLevel AccessLevel;
            public int? SerialNumber;

            public NodeAddress Address;

            public cliMNOptionReg._hwPlatforms HardwarePlatform;
        }

        /// <summary>
        /// If any selected node requests enable, the user must confirm, with Cancel as the default.
        /// Each node is then told to disable, and the method waits the longest TimeToZeroVelocity
        /// plus one millisecond before checking again. It returns false if the user cancels or any
        /// node still requests enable.
        /// </summary>
        private bool VerifyNodesDisabled()
        {
            bool nodesAreEnabled = false;
            foreach (var node in m_nodesToProgram)
            {
                if (node.TryGetField(ParameterKeys.Enable, "EnableReq", out var enableParam))
                    nodesAreEnabled |= enableParam.Value == 1;
            }
            double maxDeceleration = 0;
            if (nodesAreEnabled)
            {
                if (App.ShowMessageBox(new MessageBoxParamGroup($"Motor(s) Enabled." + "\n\n" +
                    "* Click 'OK' to continue if disabling the motor will not cause any system damage." + "\n" +
                    "* Click 'Cancel' to stop the update process and leave the existing firmware.",
                    "Safety Warning", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                {
                    return false;
                }
                // disable the motor and delay until it's likely disabled on all nodes
                foreach (var node in m_nodesToProgram)
                {
                    if (node.TryGetField(ParameterKeys.Enable, "EnableReq", out var enableParam))
                        enableParam.ValueSetRequest(0);

                    double deceleration = 0;
                    if (node.TryGetParam(ParameterKeys.TimeToZeroVelocity, out IParameter<double> decelParam))
                    {
                        deceleration = decelParam.Value;
                    }
                    maxDeceleration = (maxDeceleration > deceleration) ? maxDeceleration : deceleration;
                }
            }

            // The wait always happens, lasting 1 ms when no node was enabled. A value of 250.7
            // becomes a 251 ms delay, since the cast truncates before the one is added.
            Task.Delay((int)maxDeceleration + 1).Wait();

            // verify the disable request took
            nodesAreEnabled = false;
            foreach (var node in m_nodesToProgram)
            {
                if (node.TryGetField(ParameterKeys.Enable, "EnableReq", out var enableParam))
                    nodesAreEnabled |= enableParam.Value == 1;
            }
            if (nodesAreEnabled)
            {
                _ = App.ShowMessageBox(new MessageBoxParamGroup("Motor(s) failed to disable. Firmware update aborted.", "Safety Warning",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                MessagesAdd("Motor(s) failed to disable. Firmware update aborted.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called by the updater and directly by this class, possibly from a worker thread. A
        /// Percent of 0 resets progress; otherwise Percent only grows. A failed event fixes Percent
        /// at 50, and later events then leave Percent unchanged until Flash clears DidFail.
        /// </summary>
        private void Updater_Progress(object sender, ProgressEventArgs args)
        {
            // FYI, sometimes we see these events out of order...
            var tempPct = 0;
            if (args.Percent != null)
            {
                // Example: current Percent is 60 and an event brings 40, so tempPct is 60; an
                // event with no percent leaves tempPct 0, which is then applied.
                tempPct = (args.Percent == 0) ? 0 : Math.Max(args.Percent.Value, Percent);
            }
            // Stage text is recorded even after a failure, so messages keep accumulating while the
            // percentage stays frozen.
            if (args.Stage != null && !string.IsNullOrWhiteSpace(args.Stage))
            {
                Stage = args.Stage;
                MessagesAdd(args.Stage);
            }

            if (!DidFail)
            {
                m_dispatcher.Invoke(new Action(() =>
                {
                    DidFail = args.Failed;
                }));

                if (DidFail)
                {
                    MessagesAdd("Failed");
                    Stage = $"Failed";
                    tempPct = 50;
                    m_dispatcher.Invoke(new Action(() =>
                    {
                        Percent = tempPct;
                    }));
                }
            }
            if (!DidFail)
            {
                m_dispatcher.Invoke(new Action(() =>
                {
                    Percent = tempPct;
                }));
            }
        }

        /// <summary>
        /// Raised by the file manager whenever the active file changes, including when ImagePath is
        /// set.
        /// </summary>
        private void FileManager_ActiveFileChanged(object sender, EventArgs e)
        {
            // Update our bindings
            OnPropertyChanged(nameof(ImagePath));

            // A new file can change the CanFlash result, so the command is re-queried.
            m_flashCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Returns an empty string when the image may go onto the node, or a message explaining why
        /// not. EC nodes always pass. Other nodes need an image within the app's supported range
        /// and a chip name matching the start of their current firmware string. The version must
        /// also be from 1.7.1 through 2.15.255, except that developers may flash below the minimum.
        /// </summary>
        private string FlashFirmwareOK(FileInfoUDT proposedFW, Model.Nodes.INode node)
        {
            if (node.HardwarePlatform == mnOptionRegHwPlatforms_Ec)
            {
                return string.Empty; // EC should be able to flash anything and match nodes can be skipped
            }
            // Do we support the firmware image?
            string supportStr = FirmwareSupportedByApp(proposedFW);
            if (!string.IsNullOrWhiteSpace(supportStr))
            {
                return supportStr;
            }

            var currentFW = new FirmwareStringVM(node, ParamVMFactory.Instance, "Firmware");
            if (currentFW.Value.StartsWith(proposedFW.FileChipName))
            {
                // 0x1701 prints as "1.7.1". Images above 0x2FFF are rejected with the text "less
                // than 3.0.0", since 0x2FFF / 0x1000 + 1 is 3.
                uint minVers = 0x1701U;
                if (proposedFW.FileVersionUInt >= minVers)
                {
                    uint maxVers = 0x2FFFU;
                    if (proposedFW.FileVersionUInt > maxVers)
                        return $"Cannot update: version must be less than {maxVers / 0x1000 + 1}.0.0";
                }
                else
                {
                    if (ClearView.Instance.Settings.SoftwareDeveloper())
                    {
                        MessagesAdd($"Skipping firmware version check for developer. Allowing flash to: {proposedFW.FileVersion} {proposedFW.FileChecksumStr}");
                    }
                    else
                    {
                        return $"Cannot update: minimum version {VersStrFromCode16((int)minVers)} required";
                    }
                }
            }
            else
            {
                return "The selected file does not contain firmware for this device type.";
            }

            return supportStr;
        }

        /// <summary>
        /// The maximum code is built as major &lt;&lt; 12, minor &lt;&lt; 8, plus 255. TEK32EC
        /// images get 0x25FF, printed as "2.5.255", and all others get 0x20FF, printed as
        /// "2.0.255".
        /// </summary>
        private string FirmwareSupportedByApp(FileInfoUDT fwInfo)
        {
            string supportStr = string.Empty;
            bool isSC40 = fwInfo.FileChipName.StartsWith("TEK32EC");
            int versMajor = isSC40 ? 2 : 2;
            int versMinor = isSC40 ? 5 : 0;
            int versBuild = 255;
            int maxVersCode = (versMajor << 12) + (versMinor << 8) + versBuild;
            if (maxVersCode != 0 && maxVersCode < fwInfo.FileVersionUInt)
            {
                supportStr = $"This application does not support flashing the selected firmware version. Maximum supported firmware version is {VersStrFromCode16(maxVersCode)}.";
            }
            return supportStr;
        }

        /// <summary>
        /// Inverse of the header version packing: 0x25FF gives "2.5.255". Minor keeps only four
        /// bits, so codes above 0xFFFF do not round-trip.
        /// </summary>
        private string VersStrFromCode16(int versionCode)
        {
            var versMajor = versionCode / 0x1000;
            var versMinor = (versionCode / 0x0100) & 0xF;
            var versBuild = (versionCode & 0xFF);
            return $"{versMajor}.{versMinor}.{versBuild}";
        }

        private void MessagesAdd(string msg)
        {
            // Invoke blocks until the UI thread adds the message, so messages appear in call order
            // even from the worker thread.
            m_dispatcher.Invoke(new Action(() =>
            {
                Messages.Add(msg);
            }));
        }

        private void MessagesClear()
        {
            m_dispatcher.Invoke(new Action(() =>
            {
                Messages.Clear();
            }));
        }

        /// <summary>
        /// Default filter used when the active node is not EC; the constructor replaces it for EC
        /// nodes.
        /// </summary>
        private static string[] FileFilter = new[] { "ROM files (*.rom)|*.rom", "All files (*.*)|*.*" };

        private const string FileExtension = ".rom";
        private const string EcFileExtension = ".efw";
        #region IDisposable Implementation
        /// <summary>
        /// See <see cref="ObservableObject"/>.<see cref="ObservableObject.Dispose(bool)"/> for more information from what
        /// calling this method entails.
        /// </summary>
        /// <param name="disposing">True if this is a user code explicit call, false otherwise.</param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing); // Allow base class to clean up first
                if (disposing)
                {
                    // Detaches from the network tree, file manager and updater so none of them
                    // calls back into a disposed instance.
                    m_networkTree.ActiveNodeChanged.RemoveHandler(ActiveNodeChanged);
                    m_fileManager.ActiveFileChanged.RemoveHandler(FileManager_ActiveFileChanged);
                    m_updater.Progress.RemoveHandler(Updater_Progress);
                    m_flashCommand.Dispose();
                    m_browseCommand.Dispose();
                }
            }
        }
        #endregion
    }
}
