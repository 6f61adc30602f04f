/*
 * Updates the firmware of one servo drive or I/O hub from a WPF window. Each time the flash
 * command's CanExecute is queried, the chosen file is parsed and checked against the active node,
 * and the resulting node list and messages are posted to the UI. Running the command moves to a
 * worker thread: FlashProcess narrows the network tree to the active port, calls Flash, then
 * restores the original ports and reselects the node. Flash saves the node's configuration to a
 * temp file and hands the image to FlashUpdater. RestoreNodeSettingsAfterFlash then reloads
 * defaults, the saved configuration and key parameters before resetting the node and clearing
 * exceptions. FlashUpdater reports back through its Progress and HeaderInfo events, which update
 * Stage, Percent, DidFail and the parsed ROM header, and Messages is only changed on the main
 * window's dispatcher.
 */
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Flash;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;
using Syraren.Utilities.WeakEvents;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using sFndCLIWrapper;
using Application = System.Windows.Application;
using Syraren.Applications.ClearView.Model.Networks;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Implements IDisposable so the handlers the constructor adds to the network tree, file
    /// manager and updater are removed again. Disposing also restarts polling and restores
    /// diagnostic access when the window goes away.
    /// </summary>
    public class FirmwareUpdateVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Log shown to the user; only changed through MessagesAdd and MessagesClear, which run on
        /// the UI dispatcher so worker-thread flash steps can append lines in order.
        /// </summary>
        public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The parameterless constructor binds to the application-wide network tree held by
        /// ClearView.Instance; the internal overload lets another INetworkTree be supplied.
        /// </summary>
        public FirmwareUpdateVM() : this(ClearView.Instance.NetworkTree) { }

        internal FirmwareUpdateVM(INetworkTree networkTree)
        {
            // Captured once so worker-thread code can marshal UI updates; this requires
            // Application.Current.MainWindow to exist when the view model is built.
            m_dispatcher = ((DispatcherObject)Application.Current.MainWindow).Dispatcher;
            m_networkTree = networkTree;

            // The filter is static, so every instance shares it and this constructor resets it.
            // The default is ROM files. NODEID_EC switches it to EC .efw, NODEID_IP_NATIVE to native
            // .efw and NODEID_IP_HUB to .ef2; any other active node, or none, keeps the ROM filter.
            s_fileFilter = new[] { "ROM files (*.rom)|*.rom", "All files (*.*)|*.*" };
            if (m_networkTree.ActiveNode != null)
            {
                if (m_networkTree.ActiveNode.NodeID == cliNodeIds.NODEID_EC)
                {
                    s_fileFilter = new[] { "ClearPath EC FW files (*.efw)|*.efw", "All files (*.*)|*.*" };
                }
                if (m_networkTree.ActiveNode.NodeID == cliNodeIds.NODEID_IP_NATIVE)
                {
                    s_fileFilter = new[] { "ClearPath IP Native FW files (*.efw)|*.efw", "All files (*.*)|*.*" };
                }
                if (m_networkTree.ActiveNode.NodeID == cliNodeIds.NODEID_IP_HUB)
                {
                    s_fileFilter = new[] { "I/O Hub files (*.ef2)|*.ef2", "All files (*.*)|*.*" };
                }
            }

            m_closeWindowWeakEvent = new WeakEvent<EventArgs>();

            // Lets the window close itself when the active node changes while no flash is running.
            m_networkTree.ActiveNodeChanged.AddHandler(NetworkTree_ActiveNodeChanged);

            // The recent list keeps up to 10 images stored under the common application data
            // folder and uses the filter chosen above for its browse dialog.
            m_fileManager = new RecentFileManager(s_fileFilter, "Syraren.Applications.ClearView", "RecentFirmwareImages", 10, Environment.SpecialFolder.CommonApplicationData, true);
            m_fileManager.ActiveFileChanged.AddHandler(FileManager_ActiveFileChanged);
            // If this raises ActiveFileChanged, FlashCommand is still null at this point, so
            // FileManager_ActiveFileChanged must keep its null-conditional call.
            m_fileManager.ActivateMostRecent();

            // Execute starts FlashProcessStart on the thread pool without waiting, so the UI
            // thread is not held. CanExecute evaluates CanFlash first, which re-validates the file
            // and node and rewrites Messages on every query, and only then tests FlashIdle.
            FlashCommand = new RelayCommandWrapper(() => { Task.Run(FlashProcessStart); }, () => CanFlash && FlashIdle);
            BrowseCommand = new RelayCommandWrapper(Browse);

            // Progress drives Stage, Percent and DidFail, and HeaderInfo fills m_romHeader. Both
            // handlers must be attached before CanFlash asks the updater for a ROM header.
            m_updater = new FlashUpdater();
            m_updater.Progress.AddHandler(Updater_Progress);
            m_updater.HeaderInfo.AddHandler(Updater_HeaderInfo);

            // Reused by every bounded wait in RestoreNodeSettingsAfterFlash; each wait restarts it
            // before polling the elapsed time.
            m_waitTimeout = new Stopwatch();
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        /// <summary>
        /// Raised from NetworkTree_ActiveNodeChanged when no flash is running, so the view can
        /// close.
        /// </summary>
        public IWeakEvent<EventArgs> WindowClosed => m_closeWindowWeakEvent;

        /// <summary>
        /// Falls back to the unknown source when there is no active network.
        /// </summary>
        public cliNodeNetSource ActiveNetworkSource => m_networkTree.ActiveNetwork?.NetworkSource ?? cliNodeNetSource.UNKNOWN_NET;

        private readonly Dispatcher m_dispatcher;
        private readonly INetworkTree m_networkTree;
        private readonly IRecentFileManager m_fileManager;
        private readonly FlashUpdater m_updater;

        private int m_percent;
        /// <summary>
        /// Filled piecewise by Updater_HeaderInfo. A Chip item replaces the whole struct, so Chip
        /// must arrive before Version, Checksum and Processor or their values are lost.
        /// </summary>
        private RomHeader m_romHeader;
        private bool m_isIndeterminate;
        /// <summary>
        /// When true, CanFlash considers every node on the active network instead of only the
        /// active node.
        /// </summary>
        private bool m_multiNodeFlash;
        /// <summary>
        /// Latched by the first failed progress report. While it is set, Updater_Progress no longer
        /// changes Percent, and CanFlash keeps the old messages instead of clearing them.
        /// </summary>
        private bool m_didFail;
        private string m_stage = "Idle";
        /// <summary>
        /// Rebuilt on each CanFlash pass from the candidate nodes that passed per-node validation.
        /// </summary>
        private IList<INode> m_nodesToProgram = new List<INode>();

        private static string[] s_fileFilter = new[] { "ROM files (*.rom)|*.rom", "All files (*.*)|*.*" };

        /// <summary>
        /// Holds the latest ReconfigurePorts task so FlashProcess can race it against a
        /// NODE_READY_TIMEOUT delay.
        /// </summary>
        private Task m_setupTask;
        private bool m_flashIdle = true;
        private bool m_disposed;
        private readonly WeakEvent<EventArgs> m_closeWindowWeakEvent;
        /// <summary>
        /// Created anew for each ROM header request; Updater_HeaderInfo completes it when the
        /// Processor item arrives.
        /// </summary>
        private TaskCompletionSource<bool> m_headerParsedTcs;

        /// <summary>
        /// Firmware facts that CanFlash gathers from the selected file in a format-specific way,
        /// then compares against nodes and application limits.
        /// </summary>
        private struct FileInfoUDT
        {
            public string FileChipName;
            public string FileVersion;
            public int FileChecksum;
            public string FileChecksumStr;
            public string FileChipType;

            /// <summary>
            /// Packs a dotted version into the code style used by the limits: major×0x1000 +
            /// minor×0x100 + patch. For example "1.7.1" gives 0x1000+0x700+1 = 0x1701, "2.3" gives
            /// 0x2300 and "1" gives 0x1000. Null, empty or four-part versions give 0, and a
            /// non-numeric part throws from Convert.ToUInt32.
            /// </summary>
            public uint FileVersionUInt
            {
                get
                {
                    if (!string.IsNullOrEmpty(FileVersion))
                    {
                        string[] rawVersionData = FileVersion.Split('.');
                        switch (rawVersionData.Length)
                        {
                            case 1:
                                return Convert.ToUInt32(rawVersionData[0], CultureInfo.InvariantCulture) * 0x1000;
                            case 2:
                                return Convert.ToUInt32(rawVersionData[0], CultureInfo.InvariantCulture) * 0x1000 +
                                    Convert.ToUInt32(rawVersionData[1], CultureInfo.InvariantCulture) * 0x100;
                            case 3:
                                return Convert.ToUInt32(rawVersionData[0], CultureInfo.InvariantCulture) * 0x1000 +
                                    Convert.ToUInt32(rawVersionData[1], CultureInfo.InvariantCulture) * 0x100 +
                                        Convert.ToUInt32(rawVersionData[2], CultureInfo.InvariantCulture);
                        }
                    }

                    return 0;
                }
            }
        }

        private readonly Stopwatch m_waitTimeout;

        /// <summary>
        /// Layout of the leading block of an .ef2 image as CanFlash reads it: eight 32-bit words,
        /// 476 data bytes and an end word, 512 bytes in all. Only the three magic words are
        /// checked.
        /// </summary>
        private struct Ef2Header
        {
            public uint MagicStart0;
            public uint MagicStart1;
            public uint Flags;
            public uint TargetAddr;
            public uint PayloadSize;
            public uint BlockNo;
            public uint NumBlocks;
            public uint Reserved;
            public Byte[] Data;
            public uint MagicEnd;
        }

        /// <summary>
        /// The first 18 bytes of an .efw image (seven 16-bit words and a 32-bit length), read
        /// little-endian by BinaryReader in CanFlash and LoadEcEepromDataFromFirmwareImage.
        /// </summary>
        private struct EfwHeader
        {
            public ushort MagicNumber;
            public ushort Reserved;
            public ushort FwVersion;
            public ushort Model;
            public ushort Processor;
            public ushort RomSum;
            public ushort FileRomSum;
            public uint FileLength;
        }

        /// <summary>
        /// Returned by Flash; FlashProcess maps FLASH_FAILED onto DidFail.
        /// </summary>
        public enum FLASH_RESULTS { FLASH_PASSED = 0, FLASH_FAILED = 1 };

        /// <summary>
        /// Expected values at the start and end of the .ef2 leading block; a file with any other
        /// value is rejected.
        /// </summary>
        private const uint EF2_MAGIC_START_0 = 0x0A324655;
        private const uint EF2_MAGIC_START_1 = 0x9F5D5157;
        private const uint EF2_MAGIC_END = 0x0AC16F30;
        private const int EF2_DATA_SIZE = 476;
        private const string SYRAREN = "Syraren";
        /// <summary>
        /// Milliseconds. Passed as the wait to every TryGetTargetNode call and used as the
        /// Task.Delay bound when reconfiguring ports; HUB_READY_TIMEOUT bounds the hub's return
        /// after its configuration is reloaded.
        /// </summary>
        private const int NODE_READY_TIMEOUT = 10000;
        private const int HUB_READY_TIMEOUT = 5000;
        /// <summary>
        /// Byte offset used two ways. The .ef2 version trailer starts this many bytes before the
        /// end of the file, and in an .efw the EEPROM data length word sits this far past
        /// FileLength.
        /// </summary>
        private const uint CM_FW_LENGTH_OFFSET = 5;

        private const string FILE_EXTENSION = ".rom";
        private const string EC_IP_FILE_EXTENSION = ".efw";
        private const string IO_HUB_FILE_EXTENSION = ".ef2";
        /// <summary>
        /// Item names matched by Updater_HeaderInfo against the updater's header events.
        /// </summary>
        private const string HEADER_INFO_CHIP = "Chip";
        private const string HEADER_INFO_VERSION = "Version";
        private const string HEADER_INFO_CHECKSUM = "Checksum";
        private const string HEADER_INFO_PROCESSOR = "Processor";
        /// <summary>
        /// Single-entry port list holding the active network's name, used while flashing.
        /// m_restorePorts keeps the configured ports to bring back afterwards.
        /// </summary>
        private List<string> m_flashPort = new List<string>();
        private List<string> m_restorePorts = new List<string>();

        /// <summary>
        /// During a flash, FlashProcess clears and reselects the active node, so the close request
        /// is sent only when idle; the property notification always fires.
        /// </summary>
        private void NetworkTree_ActiveNodeChanged(object sender, EventArgs args)
        {
            if (FlashIdle)
            {
                m_closeWindowWeakEvent.Invoke(this, EventArgs.Empty);
            }
            OnPropertyChanged(nameof(ActiveNetworkSource));
        }

        /// <summary>
        /// Entry point for FlashCommand. An exception caught here is shown in an error message box
        /// that tells the user to contact support if the motor stays unresponsive.
        /// </summary>
        public async void FlashProcessStart()
        {
            Task flashTask = null;
            try
            {
                flashTask = Task.Run(FlashProcess);
                await flashTask;
            }
            catch (Exception e)
            {
                App.ShowMessageBox(new MessageBoxParamGroup("An unexpected error occurred during the flash process. If the problem persists or the motor is unresponsive, contact Syraren.\n\nError Message:\n" + e.Message, "Flash Process Failed", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
            }
            finally
            {
                flashTask?.ContinueWith(t => ViewModelShepherd.Flashing = false);
            }
        }

        /// <summary>
        /// Runs the whole flash for the active node. It freezes polling everywhere, narrows the
        /// tree to the active port, flashes, puts the original ports back and reselects the node,
        /// then resumes polling and regains PASSWORD1 access. Every early return after FlashIdle is
        /// cleared goes through FlashFailProc, which re-enables polling and sets FlashIdle back to
        /// true.
        /// </summary>
        private async Task FlashProcess()
        {
            // Without both an active network and an active node there is nothing to flash, and
            // FlashIdle is left untouched.
            if (m_networkTree.ActiveNetwork == null || m_networkTree.ActiveNode == null)
            {
                return;
            }

            // The saved port list, used to rebuild the full tree after the flash.
            m_restorePorts = ClearView.Instance.Settings.PortSettings.PortNames;
            // creating local list of port to use for flash process
            m_flashPort = new List<string>() { (m_networkTree.ActiveNetwork.Name) };
            // Clearing FlashIdle disables the command and keeps NetworkTree_ActiveNodeChanged from
            // closing the window while the tree is rebuilt.
            FlashIdle = false;

            // Polling is turned off on every network, so no poller touches nodes while ports are
            // reconfigured and the image is written. FlashFailProc or the success path turns it
            // back on.
            foreach (var network in m_networkTree.Networks)
            {
                network.Poller.DisablePolling = true;
            }

            // Address, node object and online count are captured before the tree is rebuilt,
            // because node objects obtained before the rebuild are not reused afterwards.
            NodeAddress currentNode = m_networkTree.ActiveNode.Address;
            INode theNode = m_networkTree.ActiveNode;
            int nodeCount = m_networkTree.NumberOfOnlineNodes();

            theNode?.Scope?.StopDataAcquisition();
            // Once the tree holds only the active port, the node is looked up with first address
            // part 0 and its original node number; for example node 2 becomes (0, 2).
            NodeAddress flashAddr = new NodeAddress(0, currentNode.Node);
            int timeout = NODE_READY_TIMEOUT;

            INode node = null;

            // Reconfiguration is skipped when the configured ports already equal the single active
            // port. Otherwise the active node is cleared first and the tree is rebuilt with only
            // that port. A timeout or a faulted task aborts the run, and the reconfigure task is
            // not cancelled on timeout.
            if (!m_restorePorts.SequenceEqual(m_flashPort))
            {
                m_networkTree.ActiveNodeSetNull();
                m_setupTask = ReconfigurePorts(m_flashPort);

                if (await Task.WhenAny(m_setupTask, Task.Delay(timeout)) != m_setupTask || m_setupTask.IsFaulted)
                {
                    FlashFailProc("Failed to reconfigure ports before flash.", 10);
                    return;
                }
            }

            // The return value is ignored here; a null node is what signals failure.
            m_networkTree.TryGetTargetNode(flashAddr, NODE_READY_TIMEOUT, out node);

            if (node == null)
            {
                FlashFailProc("Could not find node to flash", 10);
                return;
            }

            // Set only around the actual flash; every later exit clears it again.
            ViewModelShepherd.Flashing = true;

            // Flash blocks this worker thread until the image is written and the settings are
            // restored. Its result only sets DidFail, and the port restore below runs either way.
            FLASH_RESULTS result = Flash(node);
            DidFail = result == FLASH_RESULTS.FLASH_FAILED;

            // Passes the pre-flash online node count and the original node's address to the tree
            // before it is rebuilt.
            m_networkTree.ExpectedNodesSet(nodeCount, theNode?.Address);

            // Rebuilds the tree with the saved ports and passes the original address as the node
            // to reconnect to.
            m_setupTask = ReconfigurePorts(m_restorePorts, currentNode);
            if (await Task.WhenAny(m_setupTask, Task.Delay(timeout)) != m_setupTask)
            {
                FlashFailProc("Failed to reconfigure ports after flash.", 90);
                ViewModelShepherd.Flashing = false;
                return;
            }

            theNode = null; // theNode might be a disposed object reference here, so just use the currentNode

            // Looks the node up again by its pre-flash address. On failure the active node is
            // cleared before the failure is reported.
            if (!m_networkTree.TryGetTargetNode(currentNode, NODE_READY_TIMEOUT, out theNode))
            {
                m_networkTree.ActiveNodeSetNull();
                FlashFailProc("Could not reselect target node after flash!", 95);
                ViewModelShepherd.Flashing = false;
                return;
            }

            ViewModelShepherd.Flashing = false;

            foreach (var network in m_networkTree.Networks)
            {
                network.Poller.DisablePolling = false;
            }

            // Regains PASSWORD1 diagnostic access on the reselected node, as the restore steps and
            // Dispose also do.
            theNode?.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FACTORY);

            FlashIdle = true;
            // Re-queries CanExecute, which reruns CanFlash and so refreshes Messages for the
            // post-flash state.
            FlashCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Shared failure exit. It reports msg as a failed progress step, re-enables polling on all
        /// networks, then marks the run failed and idle.
        /// </summary>
        private void FlashFailProc(string msg, int? pct)
        {
            Updater_Progress(this, new ProgressEventArgs(msg, pct, true));
            foreach (var network in m_networkTree.Networks)
            {
                network.Poller.DisablePolling = false;
            }

            DidFail = true;
            FlashIdle = true;
        }

        /// <summary>
        /// True only when the active network reports more than one node; a null network gives
        /// false.
        /// </summary>
        public bool NetHasMultipleNodes => m_networkTree.ActiveNetwork?.Nodes.Count() > 1;

        /// <summary>
        /// Reconfigure (ports) to one port for flash or default ports after flash
        /// </summary>
        /// <param name="ports">defualt port list or newly created local current port list as flash port list</param>
        /// <param name="presetActiveNode">Active node to be reconnected to.</param>
        private Task ReconfigurePorts(List<string> ports , NodeAddress presetActiveNode = null)
        {
            //This is being wrapped in a task so that we don't get deadlocks from a .Wait()
            var tsk = new Task(() => {
                // presetActiveNode is null for the narrowing call and the original address for the
                // restore call.
                m_networkTree.ConfigureNetworkTree(ports, presetActiveNode);
                return;
            });
            // Started immediately. Callers bound it with Task.WhenAny and never cancel it, so
            // after a timeout it keeps running in the background.
            tsk.Start();
            return tsk;
        }

        /// <summary>
        /// Doubles as the flash command's CanExecute. Besides returning whether a flash may start,
        /// it clears and rewrites Messages, cancels the active network's poller, parses the image
        /// header and rebuilds m_nodesToProgram. Checks run in a fixed order, and each one that
        /// fails stops with a single explanatory message.
        /// </summary>
        public bool CanFlash
        {
            get
            {
                // While a flash runs this returns true without touching Messages; FlashCommand
                // stays disabled through its separate FlashIdle test.
                if (!m_flashIdle)
                {
                    return true;
                }

                // After a failure the old messages stay visible so the user can still read why it
                // failed.
                if (!DidFail)
                {
                    MessagesClear();
                }

                if (m_networkTree.ActiveNode == null)
                {
                    MessagesAdd("There is no node connected!! Please close this form and connect to a device before attempting to flash.");
                    return false;
                }

                // Waits up to NODE_READY_TIMEOUT ms for the node, so evaluating this property can
                // block its caller for that long.
                if (!m_networkTree.TryGetTargetNode(m_networkTree.ActiveNode.Address, NODE_READY_TIMEOUT, out var targetNode) || targetNode == null)
                {
                    MessagesAdd("Could not evaluate node for flash!");
                    return false;
                }

                m_networkTree.ActiveNetwork?.Poller.Cancel();

                if (string.IsNullOrWhiteSpace(ImagePath))
                {
                    MessagesAdd("Waiting for valid file to be selected...");
                    return false;
                }

                // Checked per node type, before the image file is opened.
                if (!FlashUpdater.FlashUtilityPresent(m_networkTree.ActiveNode.NodeID))
                {
                    MessagesAdd("Important installation files are missing! Please reinstall ClearView and contact Syraren if the problem persists.");
                    return false;
                }

                // A remembered path that no longer exists is cleared in the recent-file manager
                // before the user is asked for a file.
                if (!File.Exists(ImagePath))
                {
                    ImagePath = string.Empty;
                    MessagesAdd("Waiting for valid file to be selected...");
                    return false;
                }

                // Filled by whichever branch below matches the node type; fields a branch does not
                // set stay null or 0.
                FileInfoUDT fileInfo = new FileInfoUDT();

                switch (m_networkTree.ActiveNode.NodeID)
                {
                    // EC and native IP boards both take .efw files. The extension test is
                    // case-sensitive, so a name ending in ".EFW" is rejected.
                    case cliNodeIds.NODEID_EC:
                    case cliNodeIds.NODEID_IP_NATIVE:
                        if (Path.GetExtension(ImagePath) != EC_IP_FILE_EXTENSION)
                        {
                            MessagesAdd("'" + ImagePath + "' " + "is not a valid " + EC_IP_FILE_EXTENSION + " file");
                            return false;
                        }
                        EfwHeader header = new EfwHeader();

                        // Reads the 18-byte header; a file that cannot be read, or is shorter, is
                        // refused.
                        try
                        {
                            using (FileStream fs = File.OpenRead(ImagePath))
                            using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8, false))
                            {
                                header.MagicNumber = br.ReadUInt16();
                                header.Reserved = br.ReadUInt16();
                                header.FwVersion = br.ReadUInt16();
                                header.Model = br.ReadUInt16();
                                header.Processor = br.ReadUInt16();
                                header.RomSum = br.ReadUInt16();
                                header.FileRomSum = br.ReadUInt16();
                                header.FileLength = br.ReadUInt32();
                            }
                        }
                        catch (Exception)
                        {
                            MessagesAdd("'" + ImagePath + "' could not be read! Please select another file.");
                            return false;
                        }

                        // The magic word and the high byte of Processor must equal these fixed
                        // values, otherwise the file is refused.
                        if (header.MagicNumber != 0x08aa || (header.Processor & 0xFF00) != 0xA500)
                        {
                            MessagesAdd("'" + ImagePath + "' " + "is not a valid file! Please select another file.");
                            return false;
                        }

                        // The high byte of Model must agree with both the running firmware name
                        // and the node type: 0x0f for EC (TEK32EC firmware or NODEID_EC) and 0x10
                        // for IP (TEK32IP firmware or NODEID_IP_NATIVE). For example Model 0x0F03
                        // passes on an EC node and 0x1003 does not.
                        string fwName = m_networkTree.ActiveNode.GetFirmwareNameString();
                        if (fwName.Contains("TEK32EC"))
                        {
                            if ((header.Model >> 8) != 0x0f)
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid EC file! Please select another file.");
                                return false;
                            }
                        }
                        if (fwName.Contains("TEK32IP"))
                        {
                            if ((header.Model >> 8) != 0x10)
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid IP file! Please select another file.");
                                return false;
                            }
                        }
                        if (m_networkTree.ActiveNode.NodeID == cliNodeIds.NODEID_EC)
                        {
                            if ((header.Model >> 8) != 0x0f)
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid EC file! Please select another file.");
                                return false;
                            }
                        }
                        if (m_networkTree.ActiveNode.NodeID == cliNodeIds.NODEID_IP_NATIVE)
                        {
                            if ((header.Model >> 8) != 0x10)
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid IP file! Please select another file.");
                                return false;
                            }
                        }

                        // Version decoding takes the top 4 bits as major, the next 4 as minor and
                        // the low 8 as patch. FwVersion 0x1234 gives "1.2.52", which
                        // FileVersionUInt packs back to 0x1234. The checksum is shown as four hex
                        // digits, so 0x00AB gives "00AB".
                        fileInfo.FileChecksum = header.RomSum;
                        fileInfo.FileChecksumStr = header.RomSum.ToString("X4", CultureInfo.InvariantCulture);
                        fileInfo.FileVersion = (header.FwVersion >> 12).ToString(CultureInfo.InvariantCulture) + '.' +
                                                ((header.FwVersion >> 8) & 0xF).ToString(CultureInfo.InvariantCulture) + '.' +
                             (header.FwVersion & 0xFF).ToString(CultureInfo.InvariantCulture);
                        // The chip name is "TEK32IP" or "TEK32EC" plus the low byte of Model in
                        // decimal when the high byte is 0x0f, otherwise empty; for example Model
                        // 0x0F03 gives "TEK32EC3" on an EC node.
                        if (m_networkTree.ActiveNode.NodeID == cliNodeIds.NODEID_IP_NATIVE)
                        {
                            fileInfo.FileChipName = ((header.Model >> 8) == 0x0f) ?
                        string.Format("TEK32IP{0}", header.Model & 0xFF) : string.Empty;
                        }
                        else
                        {
                            fileInfo.FileChipName = ((header.Model >> 8) == 0x0f) ?
                        string.Format("TEK32EC{0}", header.Model & 0xFF) : string.Empty;
                        }
                        // A low Processor byte of 0x0F maps to chip type F28388S; any other value
                        // leaves it empty.
                        fileInfo.FileChipType = ((header.Processor & 0xFF) == 0x0F) ? "F28388S" : string.Empty;

                        // Rejects versions above the application's maximum for the chip name's
                        // family; an empty result means the file is accepted.
                        string fileCheckOk = FirmwareSupportedByApp(fileInfo);
                        if (!string.IsNullOrWhiteSpace(fileCheckOk))
                        {
                            MessagesAdd(fileCheckOk);
                            return false;
                        }
                        break;
                    // I/O hub images are .ef2, with the same case-sensitive extension test.
                    case cliNodeIds.NODEID_IP_HUB:
                        if (Path.GetExtension(ImagePath) != IO_HUB_FILE_EXTENSION)
                        {
                            MessagesAdd("'" + ImagePath + "' " + "is not a valid " + IO_HUB_FILE_EXTENSION + " file");
                            return false;
                        }
                        Ef2Header hubHeader = new Ef2Header();

                        // Reads the 512-byte leading block, then jumps to the 5-byte trailer at
                        // the end of the file: major, minor and type bytes followed by a 16-bit
                        // checksum. For example trailer bytes 02 01 05 give version "2.1.5".
                        try
                        {
                            using (FileStream fs = File.OpenRead(ImagePath))
                            using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8, false))
                            {
                                hubHeader.MagicStart0 = br.ReadUInt32();
                                hubHeader.MagicStart1 = br.ReadUInt32();
                                hubHeader.Flags = br.ReadUInt32();
                                hubHeader.TargetAddr = br.ReadUInt32();
                                hubHeader.PayloadSize = br.ReadUInt32();
                                hubHeader.BlockNo = br.ReadUInt32();
                                hubHeader.NumBlocks = br.ReadUInt32();
                                hubHeader.Reserved = br.ReadUInt32();
                                hubHeader.Data = br.ReadBytes(EF2_DATA_SIZE);
                                hubHeader.MagicEnd = br.ReadUInt32();
                                fs.Position = fs.Length - CM_FW_LENGTH_OFFSET;

                                uint verMajor = br.ReadByte();
                                uint verMinor = br.ReadByte();
                                uint verType = br.ReadByte();
                                int checksum = br.ReadUInt16();
                                fileInfo.FileVersion = verMajor.ToString() + "." + verMinor.ToString() + "." + verType.ToString();
                                fileInfo.FileChecksum = checksum;
                            }
                        }
                        catch (Exception)
                        {
                            MessagesAdd("'" + ImagePath + "' could not be read! Please select another file.");
                            return false;
                        }

                        // All three magic words must match. The trailer version was read before
                        // this check and is discarded when the file is rejected.
                        if (hubHeader.MagicStart0 != EF2_MAGIC_START_0 || hubHeader.MagicStart1 != EF2_MAGIC_START_1 ||
                            hubHeader.MagicEnd != EF2_MAGIC_END)
                        {
                            MessagesAdd("'" + ImagePath + "' " + "is not a valid file! Please select another file.");
                            return false;
                        }
                        // The hub limit code is major<<12 + minor<<8 with patch fixed at 0xFF. A
                        // 2.3 limit gives 0x23FF, reported as "2.3.255", so a file version "2.4.0"
                        // (0x2400) is refused.
                        var mj = ClearView.Instance.VersionInfo.IoHubMaxFwVersion.Major;
                        var mn = ClearView.Instance.VersionInfo.IoHubMaxFwVersion.Minor;
                        int verCode16 = 0xFF;
                        int maxVersion = (mj << 12) + (mn << 8) + verCode16;
                        if (maxVersion != 0 && maxVersion < fileInfo.FileVersionUInt)
                        {
                            MessagesAdd("This application does not support flashing the selected firmware version. Maximum supported firmware version is " + VersStrFromCode16(maxVersion) + ".");
                            return false;
                        }
                        break;
                    // Servo drives take .rom files, whose header is parsed by FlashUpdater rather
                    // than read here.
                    case cliNodeIds.NODEID_CS:
                    case cliNodeIds.NODEID_CP:
                    case cliNodeIds.NODEID_IP:
                        int curRomSum;
                        if (Path.GetExtension(ImagePath) != FILE_EXTENSION)
                        {
                            MessagesAdd("'" + ImagePath + "' " + "is not a valid " + FILE_EXTENSION + " file");
                            return false;
                        }

                        // New completion source per query. The updater's HeaderInfo events fill
                        // m_romHeader, and the Processor item completes the source.
                        m_headerParsedTcs = new TaskCompletionSource<bool>();

                        // Blocks until GetRomHeaderAsync finishes; a false result or a header
                        // without a chip name ends the check.
                        var headerTask = m_updater.GetRomHeaderAsync(ImagePath, m_headerParsedTcs).GetAwaiter();
                        if (!headerTask.GetResult() || string.IsNullOrWhiteSpace(m_romHeader.Chip))
                        {
                            MessagesAdd("Unable to get header info for '" + ImagePath + "'. Please make sure this is a valid " + FILE_EXTENSION + " file");
                            return false;
                        }

                        var activeNodeFwName = m_networkTree.ActiveNode.GetFirmwareNameString();
                        // A software developer with factory access may load a mismatched SC, MC/SD
                        // or IP image after a warning; only a TEK32GS image is refused outright.
                        // Everyone else is refused on any family mismatch between the running
                        // firmware name and the file's chip.
                        if (ClearView.Instance.Settings.SoftwareDeveloper() == true && m_networkTree.ActiveNode.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
                        {
                            if (m_romHeader.Chip.Contains("TEK32GS"))
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid ClearPath file! Please select another file.");
                                return false;
                            }
                            if ((activeNodeFwName.Contains("TEK32CS")) && (!m_romHeader.Chip.Contains("TEK32CS")))
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid SC file! DEVELOPER OVERRIDE ALLOWED.");
                            }
                            else
                            {
                                if ((activeNodeFwName.Contains("TEK32CP")) && (!m_romHeader.Chip.Contains("TEK32CP")))
                                {
                                    MessagesAdd("'" + ImagePath + "' " + "is not a valid MC/SD file! DEVELOPER OVERRIDE ALLOWED.");
                                }
                                else
                                {
                                    if ((activeNodeFwName.Contains("TEK32IP")) && (!m_romHeader.Chip.Contains("TEK32IP")))
                                    {
                                        MessagesAdd("'" + ImagePath + "' " + "is not a valid IP file! DEVELOPER OVERRIDE ALLOWED.");
                                    }
                                }
                            }

                        }
                        else
                        {
                            if ((activeNodeFwName.Contains("TEK32CS")) && (!m_romHeader.Chip.Contains("TEK32CS")))
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid SC file! Please select another file.");
                                return false;
                            }
                            if ((activeNodeFwName.Contains("TEK32CP")) && (!m_romHeader.Chip.Contains("TEK32CP")))
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid MC/SD file! Please select another file.");
                                return false;
                            }
                            if ((activeNodeFwName.Contains("TEK32IP")) && (!m_romHeader.Chip.Contains("TEK32IP")))
                            {
                                MessagesAdd("'" + ImagePath + "' " + "is not a valid IP file! Please select another file.");
                                return false;
                            }

                        }
                        // The non-short-circuit & always runs TryParse, so curRomSum is assigned
                        // before it is copied below; for example "1A2B" parses to 0x1A2B. The
                        // check fails only when all four header strings are empty and the checksum
                        // string is not hex.
                        if ((string.IsNullOrEmpty(m_romHeader.Chip) && string.IsNullOrEmpty(m_romHeader.RomSumStr) && string.IsNullOrEmpty(m_romHeader.FwVersion) && string.IsNullOrEmpty(m_romHeader.Processor)) &
                            !int.TryParse(m_romHeader.RomSumStr, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out curRomSum))
                        {
                            MessagesAdd("Couldn't parse header information from FW file: '" + ImagePath + "'");
                            return false;
                        }

                        // Copies the updater-reported header into the common FileInfoUDT shape, so
                        // the later checks treat all three formats alike.
                        fileInfo.FileChipName = m_romHeader.Chip;
                        fileInfo.FileChecksum = curRomSum;
                        fileInfo.FileChecksumStr = m_romHeader.RomSumStr;
                        fileInfo.FileVersion = m_romHeader.FwVersion;
                        fileInfo.FileChipType = m_romHeader.Processor;

                        string fileCheckOk2 = FirmwareSupportedByApp(fileInfo);
                        if (!string.IsNullOrWhiteSpace(fileCheckOk2))
                        {
                            MessagesAdd(fileCheckOk2);
                            return false;
                        }
                        break;
                    // Any other node type cannot be flashed from this window.
                    default:
                        MessagesAdd(string.Format("This application does not support flashing {0} motors.", m_networkTree.ActiveNode.NodeID));
                        return false;
                }

                // Candidates are only nodes whose firmware differs from the file, or that are
                // factory unlocked (see FirmwareDoesNotMatch); only they go on to per-node
                // validation.
                IList<INode> nodes = new List<INode>();
                if (MultiNodeFlash && m_networkTree.ActiveNetwork != null)
                {
                    foreach (var node in m_networkTree.ActiveNetwork.Nodes)
                    {
                        if (FirmwareDoesNotMatch(node, fileInfo))
                            nodes.Add(node);
                    }

                    if (nodes.Count == 1)
                        MessagesAdd("Single node selected on port " + m_networkTree.ActiveNetwork?.Name);
                    else if (nodes.Count > 1)
                        MessagesAdd(string.Format("{0} nodes selected on port {1}", nodes.Count, m_networkTree.ActiveNetwork?.Name));
                }
                else if (FirmwareDoesNotMatch(m_networkTree.ActiveNode, fileInfo))
                {
                    nodes.Add(m_networkTree.ActiveNode);
                    MessagesAdd("Single node selected on port " + m_networkTree.ActiveNetwork?.Name);
                }

                // Nothing is left to do when every candidate already runs this exact firmware.
                if (!nodes.Any())
                {
                    if (MultiNodeFlash)
                        MessagesAdd("All nodes have the selected firmware applied.");
                    else
                        MessagesAdd("The active node has the selected firmware applied.");
                    return false;
                }

                // Each candidate gets three flags. shouldFlashNode means it passed the version and
                // hardware checks, allConditionsMet is a hardware gate that factory access cannot
                // override, and nodeHasFactoryAccess lets a node that failed only the other checks
                // through.
                m_nodesToProgram = new List<INode>();
                foreach (var node in nodes)
                {
                    // Hubs skip the from/to line; other nodes show their current firmware string
                    // and the file's chip, version and checksum.
                    if (m_networkTree.ActiveNode.NodeID != cliNodeIds.NODEID_IP_HUB)
                    {
                        FirmwareStringVM currentFw = new FirmwareStringVM(node, ParamVMFactory.Instance, "Firmware");

                        MessagesAdd(string.Format("Node {0}: Validating update from {1} to ", node.Address, currentFw.Value) +
                                    string.Format("{0} {1} 0x{2:X4}", fileInfo.FileChipName, fileInfo.FileVersion, fileInfo.FileChecksum));
                    }
                    bool shouldFlashNode = true;
                    bool nodeHasFactoryAccess = node.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY;
                    bool allConditionsMet = true;
                    // An empty string means the file's family and version range fit this node; any
                    // text is shown and clears shouldFlashNode.
                    var gotFwOk = FlashFirmwareOK(fileInfo, node);

                    if (!string.IsNullOrWhiteSpace(gotFwOk))
                    {
                        MessagesAdd("\t" + gotFwOk);
                        shouldFlashNode = false;
                    }

                    // Per-type hardware rules. NODEID_IP_NATIVE has no case here and keeps the
                    // result of FlashFirmwareOK.
                    switch (node.NodeID)
                    {
                        case cliNodeIds.NODEID_CS:
                        case cliNodeIds.NODEID_CP:
                        case cliNodeIds.NODEID_IP:
                            // The hardware checks run only when the file reported a chip type.
                            if( fileInfo.FileChipType != null )
                            {
                                // This hardware platform needs file version 0x1600 ("1.6.0") or
                                // later; for example "1.5.9" packs to 0x1509 and is refused.
                                if( node.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_MICROLOOP )
                                {
                                    uint minFwVersion = 0x1600;
                                    if( fileInfo.FileVersionUInt < minFwVersion )
                                    {
                                        MessagesAdd( "\tRequires firmware version " + VersStrFromCode16( (int)minFwVersion ) + " or later." );
                                        shouldFlashNode = false;
                                    }
                                }
                                else
                                {
                                    // A part number counts as sealed when
                                    // PartNumberParser.IsSealed accepts its dash-separated parts
                                    // and the second part has no "EC" or "IN" plus two characters
                                    // anywhere in it, since the regex is unanchored. Sealed parts
                                    // skip the revision gate below.
                                    bool sealedPn = false;
                                    if( node.TryGetParam( ParameterKeys.PartNumber, out IParameter<string> partNumObj ) && partNumObj.Value != null )
                                    {
                                        string[] strArray = partNumObj.Value.Split( '-' );
                                        if( PartNumberParser.IsSealed( strArray ) && !Regex.IsMatch( strArray[ 1 ], @"(EC|IN)..") )
                                            sealedPn = true;
                                    }

                                    // The revision gate applies to unsealed parts whose file chip
                                    // type is not F28062 and whose PWA revision and TestPointIo PWBA
                                    // field can be read. PWBA 0 needs revision G2 or later and
                                    // PWBA 1 needs K2 or later, compared as codes from
                                    // HwRevStringToCode; other PWBA values pass.
                                    if( !sealedPn && !fileInfo.FileChipType.Equals( "F28062", StringComparison.OrdinalIgnoreCase ) && node.TryGetParam( ParameterKeys.HardwareRevision, out IParameter<string> hardwareRevObj ) && node.TryGetField( ParameterKeys.TestPointIo, "PWBA", out IParamField partStatusObj ) )
                                    {
                                        int target = HelperFunctions.HwRevStringToCode( hardwareRevObj.Value );

                                        if( partStatusObj.Value == 0 )
                                        {
                                            int hwRevCutOff = HelperFunctions.HwRevStringToCode( "G2" );
                                            if( target < hwRevCutOff )
                                            {
                                                this.MessagesAdd( "\tTarget firmware requires HW revision G2 or greater." );
                                                shouldFlashNode = false;
                                                allConditionsMet = false;
                                            }
                                        }
                                        else if( partStatusObj.Value == 1 )
                                        {
                                            int hwRevCutOff = HelperFunctions.HwRevStringToCode( "K2" );
                                            if( target < hwRevCutOff )
                                            {
                                                this.MessagesAdd( "\tTarget firmware requires HW revision K2 or greater." );
                                                shouldFlashNode = false;
                                                allConditionsMet = false;
                                            }
                                        }
                                    }

                                    // IP firmware needs IP sync hardware. Without it the node
                                    // fails allConditionsMet, which factory access alone cannot
                                    // override. A developer or sales-mode user can restore it only
                                    // by clicking OK in the warning, whose default is Cancel.
                                    if( null != fileInfo.FileChipName && fileInfo.FileChipName.Contains( "TEK32IP" ) && !HelperFunctions.HasIpSyncHardware( node, cliNodeIds.NODEID_IP ) )
                                    {
                                        allConditionsMet = false;
                                        this.MessagesAdd( "\tTarget firmware requires hardware revision " + HelperFunctions.GetIpSyncMinHwRev( node ) + " or greater" );
                                        if( ClearView.Instance.Settings.SoftwareDeveloper() == true || ClearView.Instance.Settings.SalesMode() )
                                        {
                                            if( System.Windows.MessageBoxResult.OK == App.ShowMessageBox( new MessageBoxParamGroup( "This is a motor without IP sync capability! Do not load IP firmware onto it unless you are explicitly debugging something to do with this and will revert back afterwards.\n\nClick OK to allow flash of a NON-IP SYNC MOTOR\nClick Cancel to disallow flash", "Warning: Creating Contraband", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel ) ) )
                                            {
                                                this.MessagesAdd( "\t\tHARDWARE REVISION CHECK HAS BEEN OVERRIDDEN." );
                                                allConditionsMet = true;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        // EC boards are flashed only when the complete core firmware version reads
                        // at least 0x2400. If that parameter is missing or of another type, the
                        // node is flashed only when factory unlocked.
                        case cliNodeIds.NODEID_EC:
                            shouldFlashNode = false;
                            if (node.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase partFwRaw))
                            {
                                if (partFwRaw is IFirmwareVersionParam fwParam)
                                {
                                    shouldFlashNode = fwParam.Complete >= 0x2400;
                                }
                            }
                            break;
                        // Hubs always pass this stage.
                        case cliNodeIds.NODEID_IP_HUB:
                            shouldFlashNode = true;
                            break;
                    }

                    // Final decision: a failed hardware gate always rejects. Otherwise a passing
                    // node, or a failing one with factory access, is queued, the latter with an
                    // override note.
                    if (!allConditionsMet)
                    {
                        MessagesAdd("\tValidation Failed: Target firmware requires a valid hardware revision!");
                    }
                    else if (shouldFlashNode || nodeHasFactoryAccess)
                    {
                        m_nodesToProgram.Add(node);

                        if (shouldFlashNode)
                        {
                            MessagesAdd("\tValidated");
                        }
                        else
                        {
                            MessagesAdd("\tValidation failed: factory unlock override");
                        }
                    }
                }

                // With no queued node the flash command stays disabled.
                if (!m_nodesToProgram.Any())
                {
                    MessagesAdd("The selected firmware is not compatible with your motor(s).");
                    return false;
                }

                // Lists the queued addresses joined by ", " and reports them as a non-failed step
                // at 0%, which resets Percent.
                string nodeList = string.Join(", ", m_nodesToProgram.Select(x => x.Address.ToString()));
                Updater_Progress(this, new ProgressEventArgs("Ready to flash the following nodes: " + nodeList, 0, false));
                return true;
            }
        }

        /// <summary>
        /// Returns true only when both the core firmware and RomSum parameters are
        /// present and the version string (case-insensitive) or that value differs from the file's
        /// version or checksum. For example a node at "1.7.1" with value 0x1234 and a file "1.7.1"
        /// with checksum 0x1234 gives false. A core firmware parameter that is not
        /// IFirmwareVersionParam skips the comparison and leaves the result true.
        /// </summary>
        private static bool FirmwareDoesNotMatch(INode node, FileInfoUDT fwInfo)
        {
            bool allowFlash = true;
            allowFlash &= node.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase partFwRaw);
            allowFlash &= node.TryGetParam(ParameterKeys.RomSum, out IParameter<uint> halFwChecksum);
            if (partFwRaw is IFirmwareVersionParam partFw && halFwChecksum != null)
            {
                allowFlash &= !partFw.Value.Equals(fwInfo.FileVersion, StringComparison.OrdinalIgnoreCase)
                              || fwInfo.FileChecksum != halFwChecksum.Value;
            }
            // If the motor is factory unlocked, always allow flash.
            if (node.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
                allowFlash = true;

            return allowFlash;
        }

        public IRelayCommand FlashCommand { get; }

        public IRelayCommand BrowseCommand { get; }

        /// <summary>
        /// The setter also raises FlashStatusDisplay, which is built from m_stage.
        /// </summary>
        public string Stage
        {
            get => m_stage;
            private set
            {
                SetProperty(ref m_stage, value);
                OnPropertyChanged(nameof(FlashStatusDisplay));
            }
        }

        public string FlashStatusDisplay => "Flash Status - " + m_stage;

        /// <summary>
        /// Raising FlashComplete here is needed because that property depends on Percent reaching
        /// 100.
        /// </summary>
        public int Percent
        {
            get => m_percent;
            set
            {
                SetProperty(ref m_percent, value);
                OnPropertyChanged(nameof(FlashComplete));
            }
        }

        public bool IsIndeterminate
        {
            get => m_isIndeterminate;
            private set => SetProperty(ref m_isIndeterminate, value);
        }

        /// <summary>
        /// Changing the mode re-queries the command, so CanFlash rebuilds the node list and
        /// messages for single or multi-node flashing.
        /// </summary>
        public bool MultiNodeFlash
        {
            get => m_multiNodeFlash;
            set
            {
                if (SetProperty(ref m_multiNodeFlash, value))
                {
                    FlashCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The early return stops repeated assignments from re-querying CanExecute, which would
        /// rerun CanFlash with all its side effects.
        /// </summary>
        public bool FlashIdle
        {
            get => m_flashIdle;
            private set
            {
                if (m_flashIdle == value)
                {
                    return;
                }

                if (SetProperty(ref m_flashIdle, value))
                {
                    FlashCommand.NotifyCanExecuteChanged();
                    OnPropertyChanged(nameof(FlashComplete));
                }
            }
        }

        /// <summary>
        /// True only after a run that ended at 100%; a failure path reports 50% and leaves this
        /// false.
        /// </summary>
        public bool FlashComplete => m_flashIdle && m_percent == 100;

        public bool DidFail
        {
            get => m_didFail;
            private set => SetProperty(ref m_didFail, value);
        }

        /// <summary>
        /// Reads and writes the recent-file manager's active file; FileManager_ActiveFileChanged
        /// turns changes there into property and command notifications.
        /// </summary>
        public string ImagePath
        {
            get => m_fileManager.ActiveFile;
            set => m_fileManager.ActiveFile = value;
        }

        public string NodeDescriptor => m_networkTree.ActiveNode is IIpHubNode ? "hub" : "drive";

        /// <summary>
        /// A start folder is supplied only when no file is active yet: a fixed developer folder
        /// when a debugger is attached, otherwise the Firmware folder under the install path.
        /// </summary>
        private void Browse()
        {
            string defaultDir = null;
            if (m_fileManager.ActiveFile == null)
            {
                if (Debugger.IsAttached)
                {
                    defaultDir = @"C:\GIT\Firmware\SC1x_Firmware\";
                }
                else
                {
                    defaultDir = ClearView.CLEARVIEW_INSTALL_PATH + @"Firmware\";
                }
            }

            string imagePath;
            m_fileManager.Browse(out imagePath, defaultDir);
        }

        /// <summary>
        /// Flashes one node end to end on the caller's thread. It checks that the motor is
        /// disabled, saves the configuration to a temp file, writes the image, confirms the node
        /// returns and then restores its settings. DidFail is reset first so Updater_Progress
        /// reports this run afresh.
        /// </summary>
        public FLASH_RESULTS Flash(INode node)
        {
            DidFail = false;

            // Stops if a hub has an enabled motor, the user declines disabling an enabled motor,
            // or the motor does not disable.
            if (!VerifyNodesDisabled(node))
            {
                MessagesAdd("Node was not disabled! Flashing has been canceled.");
                return FLASH_RESULTS.FLASH_FAILED;
            }

            if (m_networkTree.ActiveNetwork == null)
            {
                MessagesAdd("Could not find the node to flash! Flashing has been canceled.");
                return FLASH_RESULTS.FLASH_FAILED;
            }

            m_networkTree.ActiveNetwork.Poller.DisablePolling = true;
            // Settings are read before flashing so RestoreNodeSettingsAfterFlash can write them
            // back; the lookup address keeps the node number with first part 0.
            PersistedData persistedSettings = GetPersistedSettings(node);
            NodeAddress currentAddr = new NodeAddress(0, persistedSettings.Address.Node);

            // Compared after the flash: the saved drive configuration is reloaded only if the
            // firmware name is unchanged.
            string initialFWName = node.GetFirmwareNameString();

            Updater_Progress(this, new ProgressEventArgs(string.Empty, 0, false));
            bool isIoHub = node.NodeID == cliNodeIds.NODEID_IP_HUB;

            Updater_Progress(this, new ProgressEventArgs("Saving Configuration", 2, false));
            string path = "";

            // Drives and hubs save to different files in a Syraren folder under the temp
            // directory. Any earlier file at that path is deleted before saving.
            if( !isIoHub )
            {
                path = Path.Combine( Path.GetTempPath(), SYRAREN, "flashConfig.mtr" );
            }
            else
            {
                path = Path.Combine( Path.GetTempPath(), SYRAREN, "flashConfig.hub" );
            }

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            node.ConfigurationSave(path);

            // Uses the poller of whichever network holds this node; First throws if no network
            // holds it.
            INetworkPoller poller = m_networkTree.Networks.First(x => x.Nodes.Contains(node)).Poller;
            // Records the image in the recent-file list before writing it.
            m_fileManager.CommitActiveFile();
            // Synchronous call that reports through the Progress and HeaderInfo handlers attached
            // in the constructor; a null active file is passed as an empty string. A flash that
            // throws is reported and returned as failed, so FlashProcess still restores the ports
            // and polling.
            try
            {
                m_updater.Flash(m_networkTree, poller, node.Address, m_fileManager.ActiveFile ?? string.Empty);
            }
            catch (Exception e)
            {
                Updater_Progress(this, new ProgressEventArgs("Flashing failed: " + e.Message, 90, true));
                return FLASH_RESULTS.FLASH_FAILED;
            }

            // A hub's serial port must reappear under the flash port's name after flashing; if it
            // does not, the user is told to press the hub's reset button.
            if (isIoHub && !IsPortPresent(m_flashPort.FirstOrDefault()))
            {
                MessagesAdd( "IO-HUB port not detected after flash, click reset button on hub to exit bootloader." );
                Updater_Progress( this, new ProgressEventArgs( "IO-HUB not detected after flash.", 50, true ) );
                return FLASH_RESULTS.FLASH_FAILED;
            }

            INode theNode = null;
            if (!m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out theNode) || theNode == null)
            {
                Updater_Progress(this, new ProgressEventArgs("Could not find node after flash", 85, true));
                return FLASH_RESULTS.FLASH_FAILED;
            }

            // A restore failure is reported with 90%, but Updater_Progress shows 50% for the first
            // failure of a run.
            if (!RestoreNodeSettingsAfterFlash(persistedSettings, initialFWName, path))
            {
                MessagesAdd(string.Format("Serial number {0} could not be setup after flash! Flashing has been canceled.", persistedSettings.SerialNumber));
                Updater_Progress(this, new ProgressEventArgs("Node could not be setup after flash.", 90, true));
                return FLASH_RESULTS.FLASH_FAILED;
            }

            // Two reports: the first logs completion and the second returns Stage to Idle while
            // keeping Percent at 100.
            Updater_Progress(this, new ProgressEventArgs("Completed Flash", 100, false));
            Updater_Progress(this, new ProgressEventArgs("Idle", 100, false));
            return FLASH_RESULTS.FLASH_PASSED;
        }

        /// <summary>
        /// Checks the system to see if global IO ports are present
        /// </summary>
        /// <param name="portName"> The name of the comm port (i.e. COMX) </param>
        /// <returns></returns>
        public static bool IsPortPresent(string portName)
        {
            // Queries the WMI Win32_SerialPort class and compares each DeviceID, such as "COM5",
            // to portName ignoring case; returns false when nothing matches.
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
            {
                foreach (var device in searcher.Get())
                {
                    var deviceId = device["DeviceID"]?.ToString();
                    if (string.Equals(deviceId, portName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Brings a freshly flashed node back to its earlier state in a fixed order: factory
        /// defaults, EC EEPROM data, home references, then the saved drive or hub configuration,
        /// the firmware check value, a reset and finally clearing all exceptions. The node is
        /// looked up again by address after each step that can restart it, rather than reusing the
        /// previous INode. Any exception is logged and returned as false.
        /// </summary>
        private bool RestoreNodeSettingsAfterFlash(PersistedData nodeInfo, string initialFW, string configPath)
        {
            INode node;
            NodeAddress currentAddr = new NodeAddress(0, nodeInfo.Address.Node);

            if (!m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out node) || node == null)
            {
                MessagesAdd(string.Format("Could not find node with serial number {0} after flash!", nodeInfo.SerialNumber));
                return false;
            }
            try
            {
                // Diagnostic access is requested and the scope stopped before
                // RestoreFactoryDefaults runs; the command is disposed right after it executes.
                node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FACTORY);
                node?.Scope?.StopDataAcquisition();
                ViewModel.Node.Commands.RestoreFactoryDefaults restoreFactoryDefaults = new ViewModel.Node.Commands.RestoreFactoryDefaults(node, m_networkTree, true);
                restoreFactoryDefaults.Execute(App.ShowMessageBox);
                restoreFactoryDefaults.Dispose();

                if (!m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out node) || node == null)
                {
                    MessagesAdd(string.Format("Could not find node with serial number {0} after flash!", nodeInfo.SerialNumber));
                    return false;
                }
                node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FACTORY);
                node?.Scope?.StopDataAcquisition();

                // Hack for EC
                if (node != null && node.NodeID == cliNodeIds.NODEID_EC)
                {
                    // Only NODEID_EC nodes load the EEPROM data from the .efw. A false result is
                    // logged as skipped and does not stop the restore.
                    if (LoadEcEepromDataFromFirmwareImage(node))
                    {
                        MessagesAdd("EC EEPROM image loaded");
                    }
                    else
                    {
                        MessagesAdd("EC EEPROM image load skipped");
                    }
                }

                if (!m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out node) || node == null)
                {
                    MessagesAdd(string.Format("Could not find node with serial number {0} after flash! Flashing has been canceled.", nodeInfo.SerialNumber));
                    return false;
                }

                // Home references are written back on every node type. A missing parameter is
                // skipped, while a -1 from GetPersistedSettings is written as is.
                node.TryGetParam(ParameterKeys.ShaftHomeTarget, out IParameter<double> shaftHome);
                shaftHome?.ValueSetRequest(nodeInfo.ShaftHome);

                node.TryGetParam(ParameterKeys.PrecisionHomePosition, out IParameter<double> precisionHome);
                precisionHome?.ValueSetRequest(nodeInfo.PrecisionHome);

                // The full configuration restore runs only for non-hub nodes whose firmware name
                // did not change; otherwise the node keeps factory defaults plus the home
                // references.
                if (node.NodeID != cliNodeIds.NODEID_IP_HUB && node.GetFirmwareNameString() == initialFW)
                {
                    Updater_Progress(this, new ProgressEventArgs("Restoring Original Config", 98, false));
                    node.TryGetField(ParameterKeys.Status1Rt, "Disabled", out IParamField motorDisabled);
                    node.TryGetField(ParameterKeys.OutputRegister, "EnableReq", out IParamField motorEnableReq);
                    // The motor is asked to disable and polled for up to NODE_READY_TIMEOUT ms
                    // until Disabled reads 1. On timeout the restore carries on, and a missing
                    // Disabled field just runs the loop until the timeout.
                    motorEnableReq?.ValueSetRequest(0);

                    m_waitTimeout.Restart();
                    while ((motorDisabled == null) || motorDisabled.Value != 1)
                    {
                        if (m_waitTimeout.ElapsedMilliseconds > NODE_READY_TIMEOUT) // ~10 seconds
                        {
                            //flash process can continue with next command if timeout were to expire
                            break;
                        }
                        motorDisabled?.Refresh();
                    }
                    m_waitTimeout.Stop();

                    // Loads the configuration saved before flashing; the node is then looked up
                    // again before the individual values are written.
                    node?.ConfigurationLoad(configPath, false);
                    if (!m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out node) || node == null)
                    {
                        MessagesAdd(string.Format("Could not find node with serial number {0} after flash! Flashing has been canceled.", nodeInfo.SerialNumber));
                        return false;
                    }

                    // Name, creator, file name, config source and modification count come from
                    // PersistedData. Null name and creator are skipped, while a null file name is
                    // written as empty.
                    if (node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> motorName) && nodeInfo.MotorName != null)
                    {
                        motorName.ValueSetRequest(nodeInfo.MotorName);
                    }

                    if (node.TryGetParam(ParameterKeys.CFG_CREATOR, out IParameter<string> userId) && nodeInfo.UserId != null)
                    {
                        userId.ValueSetRequest(nodeInfo.UserId);
                    }

                    if (node.TryGetParam(ParameterKeys.MotorFilename, out IParameter<string> motorFilename))
                    {
                        motorFilename.ValueSetRequest(nodeInfo.MotorFilename ?? string.Empty);
                    }
                    if (node.TryGetField(ParameterKeys.ConfigTune, "ConfigFileSource", out IParamField configSource))
                    {
                        configSource.ValueSetRequest((uint)nodeInfo.TuningConfigSource);
                    }

                    if (node.TryGetParam(ParameterKeys.NvModified, out IParameter<uint> modCount))
                    {
                        modCount.ValueSetRequest(nodeInfo.ModificationCount);
                    }
                }
                else if (node.NodeID == cliNodeIds.NODEID_IP_HUB)
                {
                    // Hub path: wait up to 5 s for PASSWORD1 access, load the saved hub file, then
                    // wait up to HUB_READY_TIMEOUT for the hub to be found and again for access,
                    // before restoring its file and alias names.
                    m_waitTimeout.Restart();
                    do
                    {

                    } while (node.NodeAccessLevel.Diagnostic < cliNodeAccessLevel.FACTORY && m_waitTimeout.ElapsedMilliseconds < 5000);
                    m_waitTimeout.Stop();
                    Updater_Progress(this, new ProgressEventArgs("Restoring Original Config", 95, false));
                    node?.ConfigurationLoad(configPath, false);
                    Updater_Progress(this, new ProgressEventArgs("Check for Node Online after Config Reset", 96, false));
                    m_waitTimeout.Restart();
                    while (m_waitTimeout.ElapsedMilliseconds < HUB_READY_TIMEOUT)
                    {
                        if (m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out node))
                        {
                            m_waitTimeout.Stop();
                            break;
                        };
                    }
                    // Success needs a found node and a clock stopped before HUB_READY_TIMEOUT.
                    if (node == null || m_waitTimeout.ElapsedMilliseconds >= HUB_READY_TIMEOUT)
                    {
                        m_waitTimeout.Stop();
                        MessagesAdd(string.Format("Could not find node with serial number {0} after flash! Flashing has been canceled.", nodeInfo.SerialNumber));
                        return false;
                    }

                    // Waits up to HUB_READY_TIMEOUT for the re-found hub to report PASSWORD1
                    // access; the restore continues either way.
                    m_waitTimeout.Restart();
                    while (m_waitTimeout.ElapsedMilliseconds < HUB_READY_TIMEOUT)
                    {
                        if (node?.NodeAccessLevel.Diagnostic >= cliNodeAccessLevel.FACTORY)
                            break;
                    }
                    m_waitTimeout.Stop();

                    if (node.TryGetParam(ParameterKeys.MotorFilename, out IParameter<string> moduleName))
                    {
                        moduleName.ValueSetRequest(nodeInfo.MotorFilename ?? string.Empty);
                    }
                    if (node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> aliasName) && nodeInfo.MotorName != null)
                    {
                        aliasName.ValueSetRequest(nodeInfo.MotorName);
                    }
                }
                Updater_Progress(this, new ProgressEventArgs("Cleaning-up after Config Restore", 97, false));
                // FirmwareDoesNotMatch compares RomSum with the file checksum. Here
                // that value is also written to RomUpdateAck, but only when both parameters
                // exist.
                if (node.TryGetParam(ParameterKeys.RomSum, out IParameter<uint> halFwChecksum) &&
                     node.TryGetParam(ParameterKeys.RomUpdateAck, out IParameter<uint> fwChecksum) && fwChecksum != null)
                {
                    fwChecksum.ValueSetRequest(halFwChecksum.Value);
                }

                Updater_Progress(this, new ProgressEventArgs("Resetting Node", 98, false));
                // After the reset, waits up to 5 s for PASSWORD1 access, then looks the node up
                // again by address before the final steps.
                node.ResetNode();
                m_waitTimeout.Restart();
                //wait for node to settle after reset
                while (m_waitTimeout.ElapsedMilliseconds < 5000) // ~5 seconds
                {
                    if (node.NodeAccessLevel.Diagnostic >= cliNodeAccessLevel.FACTORY) break;
                }
                m_waitTimeout.Stop();
                Updater_Progress(this, new ProgressEventArgs("Check for Node Online", 99, false));
                if (!m_networkTree.TryGetTargetNode(currentAddr, NODE_READY_TIMEOUT, out node) || node == null)
                {
                    MessagesAdd(string.Format("Could not find node with serial number {0} after flash! Flashing has been canceled.", nodeInfo.SerialNumber));
                    return false;
                }

                node?.NodeAccessLevel?.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FACTORY);
                node?.Scope?.StopDataAcquisition();

                // Clears all exceptions across the tree with this view model as the command
                // argument, then disposes the command.
                ExceptionsClearAll clearAll = new ExceptionsClearAll(m_networkTree);
                clearAll.Execute(this);
                clearAll.Dispose();

            }
            catch (Exception e)
            {
                TekLogger.LogError(e.Message);
                m_waitTimeout.Stop();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the data appended after an EC firmware image to the node's HANDLE_CLFS_FILE
        /// command through a temp file. The length word read at FileLength + 5 is added to
        /// FileLength to find where that data starts. For example FileLength 1000, length word 200
        /// and a 1500-byte file give offset 1200 and 300 bytes sent. It reads ImagePath at call
        /// time and returns false with no data, no command, or any logged exception.
        /// </summary>
        bool LoadEcEepromDataFromFirmwareImage(INode theNode)
        {
            if (theNode == null)
            {
                return false;
            }

            try
            {
                uint dataLength = 0;
                EfwHeader header = new EfwHeader();

                using (FileStream fs = File.OpenRead(ImagePath))
                using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8, false))
                {
                    header.MagicNumber = br.ReadUInt16();
                    header.Reserved = br.ReadUInt16();
                    header.FwVersion = br.ReadUInt16();
                    header.Model = br.ReadUInt16();
                    header.Processor = br.ReadUInt16();
                    header.RomSum = br.ReadUInt16();
                    header.FileRomSum = br.ReadUInt16();
                    header.FileLength = br.ReadUInt32();
                    fs.Seek(header.FileLength + CM_FW_LENGTH_OFFSET, SeekOrigin.Begin);
                    dataLength = br.ReadUInt32();
                }

                Byte[] fileData = File.ReadAllBytes(ImagePath);
                UInt32 offset = header.FileLength + dataLength;
                // Nothing past the offset means there is no EEPROM data, which the caller logs as
                // skipped.
                if (offset >= fileData.Length)
                {
                    return false;
                }

                Byte[] clfsData = new Byte[fileData.Length - offset];
                System.Array.Copy(fileData, offset, clfsData, 0, clfsData.Length);

                var command = theNode.CommandFactory.TryGetCommand<string>(CommandKey.HANDLE_CLFS_FILE);
                if (command == null)
                {
                    return false;
                }

                // The temp file is removed after the command runs and disposes; if the command
                // throws, the catch below leaves it in place.
                var temp = Path.Combine(Path.GetTempPath(), SYRAREN, "TEK_FW_UPDATE_ESC_EEPROM.bin");
                File.WriteAllBytes(temp, clfsData);
                command.Execute(temp);
                ((IDisposable)command).Dispose();

                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }

                return true;
            }
            catch (Exception e)
            {
                TekLogger.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Snapshot of the values to write back after flashing. Missing parameters give null
        /// strings, -1 for the two home references and 0 for config source and modification count.
        /// Hubs record only file name, name, access level, serial number, address and platform.
        /// </summary>
        private static PersistedData GetPersistedSettings(INode node)
        {
            PersistedData persistedData = new PersistedData();

            node.TryGetParam(ParameterKeys.MotorFilename, out IParameter<string> motorFilename);
            persistedData.MotorFilename = motorFilename?.Value;

            node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> motorName);
            persistedData.MotorName = motorName?.Value;

            if (node.NodeID != cliNodeIds.NODEID_IP_HUB)
            {
                persistedData.TuningConfigSource = (TuningConfigSourceEnum)(node.TryGetField(ParameterKeys.ConfigTune, "ConfigFileSource", out IParamField configSource) ? configSource.Value : 0);
                persistedData.ShaftHome = node.TryGetParam(ParameterKeys.ShaftHomeTarget, out IParameter<double> shaftHome)
                    ? shaftHome.Value
                    : -1;
                persistedData.PrecisionHome = node.TryGetParam(ParameterKeys.PrecisionHomePosition, out IParameter<double> precisionHome)
                    ? precisionHome.Value
                    : -1;

                node.TryGetParam(ParameterKeys.CFG_CREATOR, out IParameter<string> userId);
                persistedData.UserId = userId?.Value;
                node.TryGetParam(ParameterKeys.NvModified, out IParameter<UInt32> modCount);
                persistedData.ModificationCount = (uint)(modCount != null ? (int)modCount.Value : 0);
            }
            persistedData.AccessLevel = node.NodeAccessLevel.Current;

            node.TryGetParam(ParameterKeys.EncoderDensity, out IParameter<int> serialNum);
            persistedData.SerialNumber = serialNum?.Value;

            persistedData.Address = node.Address;
            persistedData.HardwarePlatform = node.HardwarePlatform;

            return persistedData;
        }

        /// <summary>
        /// Pre-flash check that returns false to cancel. A hub with any of its four motor status
        /// fields equal to 2 is refused with a warning. An enabled motor needs the user's consent
        /// (default Cancel); it is then asked to disable, and EnableReq is read again after a wait.
        /// </summary>
        private bool VerifyNodesDisabled(INode node)
        {
            node.TryGetField(ParameterKeys.OutputRegister, "EnableReq", out IParamField enableField);
            bool initialEnable = enableField != null && enableField.Value == 1;
            int disableTime = 0;

            if (node.NodeID == cliNodeIds.NODEID_IP_HUB)
            {
                node.TryGetField(ParameterKeys.StatusRegister, "Mtr0Status", out IParamField Mtr0Status);
                node.TryGetField(ParameterKeys.StatusRegister, "Mtr1Status", out IParamField Mtr1Status);
                node.TryGetField(ParameterKeys.StatusRegister, "Mtr2Status", out IParamField Mtr2Status);
                node.TryGetField(ParameterKeys.StatusRegister, "Mtr3Status", out IParamField Mtr3Status);

                if ((Mtr0Status != null && Mtr0Status.Value == 2) || (Mtr1Status != null && Mtr1Status.Value == 2) || (Mtr2Status != null && Mtr2Status.Value == 2) || (Mtr3Status != null && Mtr3Status.Value == 2))
                {
                    WindowHelper.ShowMessageBoxGlobal(new MessageBoxParamGroup(
                        "Unable to flash device as there are enabled motors connected!\n" + "\n" +
                        "Either disable or disconnect the motors before retrying this operation", "Safety Warning",
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                    return false;
                }

            }
            if (initialEnable)
            {
                var allowOrCancel = App.ShowMessageBox(
                    new MessageBoxParamGroup("Motor(s) Enabled." + "\n" + "\n" +
                                             "* Click 'OK' to continue if disabling the motor will not cause any system damage." + "\n" +
                                             "* Click 'Cancel' to stop the update process and leave the existing firmware.",
                        "Safety Warning",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Information,
                        MessageBoxResult.Cancel));


                if (allowOrCancel != MessageBoxResult.OK)
                {
                    return false;
                }

                enableField?.ValueSetRequest(0);
                node.TryGetParam(ParameterKeys.MN_LIMITS_ACCEL_DECEL_MIN, out IParameter<double> minDecelParam);
                double minDecelTime = minDecelParam != null ? minDecelParam.Value : 0;
                // Thread.Sleep takes milliseconds, so the parameter value is used as milliseconds
                // and truncated; for example 250.7 gives a 251 ms sleep after the +1. With no
                // parameter the wait is 1 ms.
                disableTime = disableTime > minDecelTime ? disableTime : (int)minDecelTime;
            }

            Thread.Sleep(disableTime + 1);
            // A value of 1 on the re-read means the drive did not disable, so the update is
            // aborted with both a message box and a log line.
            if (enableField != null && enableField.Value == 1)
            {
                App.ShowMessageBox(new MessageBoxParamGroup("Motor(s) failed to disable. Firmware update aborted.",
                    "Safety Warning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK));
                MessagesAdd("Motor(s) failed to disable. Firmware update aborted.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single sink for progress from the updater and this class. Percent never moves backwards
        /// except for 0, which resets it (current 85 and new 60 stay at 85), and a null percent
        /// counts as 0. The first failed report latches DidFail, logs "Failed", sets Stage to
        /// Failed and Percent to 50. Later reports still change Stage and Messages but not Percent.
        /// </summary>
        private void Updater_Progress(object sender, ProgressEventArgs args)
        {
            int tempPct = 0;

            if (args.Percent != null)
            {
                tempPct = args.Percent == 0 ? 0 : Math.Max((int)args.Percent, Percent);
            }

            // Non-blank stages become Stage and are also appended to Messages.
            if (args.Stage != null && !string.IsNullOrWhiteSpace(args.Stage))
            {
                Stage = args.Stage;
                MessagesAdd(Stage);
            }

            if (!DidFail)
            {
                // DidFail and Percent are set through the UI dispatcher, while Stage is set on the
                // calling thread.
                m_dispatcher.Invoke(() => DidFail = args.Failed);

                if (DidFail)
                {
                    MessagesAdd("Failed");
                    Stage = "Failed";
                    tempPct = 50;
                    m_dispatcher.Invoke(() => Percent = tempPct);
                }
            }

            if (!DidFail)
            {
                m_dispatcher.Invoke(() => Percent = tempPct);
            }
        }

        /// <summary>
        /// Builds m_romHeader from the updater's header items. Chip starts a fresh struct, so it
        /// must come first; Processor is expected last and completes m_headerParsedTcs, releasing
        /// the wait in CanFlash. Unknown items are ignored.
        /// </summary>
        private void Updater_HeaderInfo(object sender, HeaderInfoEventArgs args)
        {
            string itemName = args.Item;
            switch (itemName)
            {
                case HEADER_INFO_CHIP:
                    m_romHeader = new RomHeader()
                    {
                        Chip = args.Data
                    };
                    break;
                case HEADER_INFO_VERSION:
                    m_romHeader.FwVersion = args.Data;
                    break;
                case HEADER_INFO_CHECKSUM:
                    m_romHeader.RomSumStr = args.Data;
                    break;
                case HEADER_INFO_PROCESSOR:
                    m_romHeader.Processor = args.Data;
                    m_headerParsedTcs?.TrySetResult(true);
                    break;
            }
        }

        /// <summary>
        /// Strings as the updater reports them; CanFlash parses RomSumStr as hex.
        /// </summary>
        private struct RomHeader
        {
            public string Chip;
            public string FwVersion;
            public string RomSumStr;
            public string Processor;
        }

        /// <summary>
        /// Each file change re-queries the command, so CanFlash validates the new file straight
        /// away.
        /// </summary>
        private void FileManager_ActiveFileChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ImagePath));
            FlashCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Per-node family and version check for drives; EC, native IP and hub nodes always get an
        /// empty string. The application maximum is checked first, then the node's current firmware
        /// must start with the file's chip name (case-insensitive). Unless the user is a software
        /// developer, the version must then be between 0x1701 and 0x2FFF. For example "1.7.0"
        /// (0x1700) gets "minimum version 1.7.1 required" and "3.0.0" (0x3000) gets "less than
        /// 3.0.0".
        /// </summary>
        private string FlashFirmwareOK(FileInfoUDT proposedFW, INode node)
        {
            if (node.NodeID == cliNodeIds.NODEID_EC || node.NodeID == cliNodeIds.NODEID_IP_NATIVE || node.NodeID == cliNodeIds.NODEID_IP_HUB) return string.Empty;

            string supportedStatus = FirmwareSupportedByApp(proposedFW);
            if (!string.IsNullOrWhiteSpace(supportedStatus))
            {
                return supportedStatus;
            }

            FirmwareStringVM currentFw = new FirmwareStringVM(node, ParamVMFactory.Instance, "Firmware");

            if (currentFw.Value.StartsWith(proposedFW.FileChipName, StringComparison.InvariantCultureIgnoreCase))
            {
                const uint fwMinFor124129 = 0x1701;
                if (ClearView.Instance.Settings.SoftwareDeveloper())
                {
                    MessagesAdd("Skipping firmware version check for developer. Allowing flash to: " + proposedFW.FileVersion + " " + proposedFW.FileChecksumStr);
                }
                else if (proposedFW.FileVersionUInt >= fwMinFor124129)
                {
                    const uint fwMaxFor124129 = 0x2FFF;
                    if (proposedFW.FileVersionUInt > fwMaxFor124129)
                    {
                        return string.Format("Cannot update: version must be less than {0}.0.0", (fwMaxFor124129 / 0x1000) + 1);
                    }
                }
                else
                {
                    return "Cannot update: minimum version " + VersStrFromCode16((int)fwMinFor124129) +
                           " required";
                }
            }
            else
            {
                return "The selected file does not contain firmware for this device type.";
            }

            // Empty at this point, because a non-empty status was returned earlier.
            return supportedStatus;
        }

        /// <summary>
        /// Compares the file version with the application's maximum for its family, chosen by
        /// chip-name prefix. TEK32EC, TEK32IP and TEK32IN have their own limits and anything else
        /// uses the SC limit. A 2.3 limit becomes 0x23FF, so "2.4.0" (0x2400) is refused and
        /// reported as "2.3.255". A null chip name is rejected first, and an empty return means
        /// supported.
        /// </summary>
        private static string FirmwareSupportedByApp(FileInfoUDT fwInfo)
        {
            string retVal = string.Empty;

            if (fwInfo.FileChipName == null)
            {
                retVal = "Invalid file specified, please select a different file.";
                return retVal;
            }

            var mj = ClearView.Instance.VersionInfo.ScMaxFwVersion.Major;
            var mn = ClearView.Instance.VersionInfo.ScMaxFwVersion.Minor;

            if (fwInfo.FileChipName.StartsWith("TEK32EC", StringComparison.InvariantCultureIgnoreCase))
            {
                mj = ClearView.Instance.VersionInfo.EcMaxFwVersion.Major;
                mn = ClearView.Instance.VersionInfo.EcMaxFwVersion.Minor;
            }
            else if (fwInfo.FileChipName.StartsWith("TEK32IP", StringComparison.InvariantCultureIgnoreCase))
            {
                mj = ClearView.Instance.VersionInfo.IpMaxFwVersion.Major;
                mn = ClearView.Instance.VersionInfo.IpMaxFwVersion.Minor;
            }
            else if (fwInfo.FileChipName.StartsWith("TEK32IN", StringComparison.InvariantCultureIgnoreCase))
            {
                mj = ClearView.Instance.VersionInfo.IpNativeMaxFwVersion.Major;
                mn = ClearView.Instance.VersionInfo.IpNativeMaxFwVersion.Minor;
            }

            int verCode16 = 0xFF;
            int maxVersion = (mj << 12) + (mn << 8) + verCode16;
            if (maxVersion != 0 && maxVersion < fwInfo.FileVersionUInt)
            {
                retVal = "This application does not support flashing the selected firmware version. Maximum supported firmware version is " + VersStrFromCode16(maxVersion) + ".";
            }

            return retVal;
        }
        /// <summary>
        /// Inverse of FileVersionUInt: the code divided by 0x1000 gives major, bits 8–11 give minor
        /// and the low byte gives patch. For example 0x1701 gives "1.7.1" and 0x23FF gives
        /// "2.3.255".
        /// </summary>
        private static string VersStrFromCode16(int versionCode)
        {
            double major = (double)versionCode / 0x1000;
            int minor = (versionCode >> 8) & 0x0f;
            int patch = (versionCode >> 0) & 0xff;

            return string.Format("{0}.{1}.{2}", (int)major, minor, patch);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a worker-thread caller waits until the line is
        /// added on the UI thread and messages keep their order.
        /// </summary>
        private void MessagesAdd(string msg)
        {
            m_dispatcher.Invoke(() => Messages.Add(msg));
        }

        private void MessagesClear()
        {
            m_dispatcher.Invoke(() => Messages.Clear());
        }

        /// <summary>
        /// Values read before flashing by GetPersistedSettings and written back by
        /// RestoreNodeSettingsAfterFlash.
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
        /// Runs its cleanup only once. It removes the handlers added in the constructor, restarts
        /// the active network's poller, requests PASSWORD1 access on the active node and clears
        /// ViewModelShepherd.Flashing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_networkTree != null)
                    {
                        m_networkTree.ActiveNodeChanged.RemoveHandler(NetworkTree_ActiveNodeChanged);
                        m_networkTree.ActiveNetwork?.Poller.Restart();
                        m_networkTree.ActiveNode?.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FACTORY);
                    }
                    m_fileManager.ActiveFileChanged.RemoveHandler(FileManager_ActiveFileChanged);

                    m_updater.Progress.RemoveHandler(Updater_Progress);
                    m_updater.HeaderInfo.RemoveHandler(Updater_HeaderInfo);

                    ViewModelShepherd.Flashing = false;
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
