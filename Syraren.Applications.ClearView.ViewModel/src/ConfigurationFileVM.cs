/*
 * Lets the user load a configuration file into the active node or save the node's configuration to
 * a file, and keeps a list of recently used files. The constructor picks a recent-file manager
 * with motor or hub filters by node type, looks up the node's modified flag, part number and
 * error-logging field, and subscribes to change events. Loading starts from LoadConfigurationFile
 * (file dialog) or Load (recent entry), and both end in LoadToNode. LoadToNode pauses the network
 * poller, checks the file's part number against the node's, and restores the poller in every case.
 * Any change to the manager's recent list rebuilds RecentConfigs, and Dispose removes the event
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class ConfigurationFileVM : IRebindToActiveNode, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Settings key under which the recent-file list is stored; the motor and hub managers use
        /// the same key.
        /// </summary>
        private const string RECENT_FILES = "RecentConfigurationFiles";

        private const string FILE_EXTENSION_MTR = ".mtr";
        private const string FILE_EXTENSION_HUB = ".hub";

        /// <summary>
        /// Dialog filters in the Windows file-dialog "description|pattern" form; the first entry
        /// limits the list to .mtr files, the second shows everything.
        /// </summary>
        private static readonly string[] MotorFileFilter =
        { 
            $"Configuration Files (*{FILE_EXTENSION_MTR})|*{FILE_EXTENSION_MTR}",
            "All files (*.*)|*.*"
        };

        /// <summary>
        /// Same as the motor filter, with .hub as the default pattern.
        /// </summary>
        private static readonly string[] HubFileFilter = 
        {
            $@"Configuration Files (*{FILE_EXTENSION_HUB})|*{FILE_EXTENSION_HUB}", 
            "All files (*.*)|*.*"
        };

        private readonly IRecentFileManager m_recentFileManager;

        private readonly INode m_node;

        /// <summary>
        /// These three stay null when there is no node or the node lacks the parameter, so every
        /// use of them is null-guarded.
        /// </summary>
        private readonly IParameter<uint> m_nvModified;
        private readonly IParameter<string> m_partNumber;
        private readonly IParamField m_skipErrorLogging;
        private readonly IRelayCommand m_configLoadPrompt;
        private readonly IRelayCommand m_configSavePrompt;
        private readonly IRelayCommand m_clearRecentFileHistory;

        /// <summary>
        /// Motor part numbers: "CPM-ABCD-X1-Y2-1-2-3" gives family CPM, type AB (the first two
        /// letters of the four-letter series) and core X1. Matching is unanchored, so the number
        /// may sit anywhere in a line such as a file's PN line.
        /// </summary>
        private static readonly Regex CPM_PN_REGEX = new Regex(@"(?<family>CPM)-(?<series>(?<type>[a-zA-Z]{2})[a-zA-Z]{2})-(?<core>[a-zA-Z0-9]+)-(?<info>[a-zA-Z0-9]+)-(?<firmware>[0-9]+-[0-9]+-[dD0-9]+)");
        /// <summary>
        /// Same layout without a core group, e.g. "ML-ABCD-12-3-4-5" gives family ML and type AB;
        /// reading the core group of a match from this pattern yields an empty string.
        /// </summary>
        private static readonly Regex ML_PN_REGEX = new Regex(@"(?<family>ML)-(?<series>(?<type>[a-zA-Z]{2})[a-zA-Z]{2})-(?<info>[0-9]+)-(?<firmware>[0-9-]+-[0-9]+-[dD0-9]+)");
        /// <summary>
        /// Hub part numbers: "IO-HUB-4-E" gives family IO-HUB, a one-digit motor count 4 and
        /// enhancement E (only R or E match).
        /// </summary>
        private static readonly Regex HUB_PN_REGEX = new Regex(@"(?<family>IO-HUB)-(?<motors>[0-9])-(?<enhancement>[RE])");

        public static KeyGesture LoadPromptGesture { get; } = new KeyGesture(Key.O, ModifierKeys.Control);
        /// <summary>
        /// Converted once when the type loads, giving text such as Ctrl+O for display next to a
        /// menu item.
        /// </summary>
        public static string LoadPromptGestureText { get; } = new KeyGestureConverter().ConvertToString(LoadPromptGesture);
        public static KeyGesture SavePromptGesture { get; } = new KeyGesture(Key.S, ModifierKeys.Control);
        public static string SavePromptGestureText { get; } = new KeyGestureConverter().ConvertToString(SavePromptGesture);

        private readonly INetworkTree m_networkTree;
        private bool m_disposed;

        /// <summary>
        /// Binds to whichever node is active in the application-wide tree at construction time;
        /// m_node is readonly, so this instance stays tied to that node.
        /// </summary>
        public ConfigurationFileVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.NetworkTree)
        {
        }

        internal ConfigurationFileVM(INode node, INetworkTree networkTree)
        {
            m_node = node;

            // A null node falls through to the motor filter.
            if (m_node != null && m_node.NodeID == cliNodeIds.NODEID_IP_HUB)
            {
                m_recentFileManager = new RecentFileManager(HubFileFilter, "Syraren.Applications.ClearView", RECENT_FILES, 10, Environment.SpecialFolder.CommonApplicationData, true);
            }
            else
            {
                m_recentFileManager = new RecentFileManager(MotorFileFilter, "Syraren.Applications.ClearView", RECENT_FILES, 10, Environment.SpecialFolder.CommonApplicationData, true);
            }

            // With a null node the ?. skips the lookups and the parameter fields stay null.
            m_node?.TryGetParam(ParameterKeys.NvModified, out m_nvModified);
            m_node?.TryGetParam(ParameterKeys.PartNumber, out m_partNumber);
            m_node?.TryGetField(ParameterKeys.ConfigTune, "SkipConfigErrorLogging", out m_skipErrorLogging);
            m_nvModified?.ValueChanged.AddHandler(NvModified_ValueChanged);

            // Load and save are disabled when there is no node, while clearing the history is
            // always available.
            m_configLoadPrompt = new RelayCommandWrapper(LoadPromptCmd, HasNode);
            m_configSavePrompt = new RelayCommandWrapper(SavePromptCmd, HasNode);
            m_clearRecentFileHistory = new RelayCommandWrapper(ClearRecentFileHistoryCmd);

            m_recentFileManager.ActiveFileChanged.AddHandler(RecentFileManager_ActiveFileChanged);
            m_recentFileManager.RecentFilesChanged.AddHandler(RecentFileManager_RecentFilesChanged);
            
            m_networkTree = networkTree;
            // Builds the first list on a thread-pool thread, so RecentConfigs can be null briefly
            // after construction; PropertyChanged announces it once built.
            Task.Run(UpdateRecentConfigs);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        private void NvModified_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsModified));
        }

        private void RecentFileManager_ActiveFileChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ActiveConfig));
        }

        private void RecentFileManager_RecentFilesChanged(object sender, EventArgs e)
        {
            // The whole list is rebuilt on any change rather than patched.
            UpdateRecentConfigs();
        }

        public string ActiveConfig
        {
            get
            {
                // Without a node no active file is reported, even if the manager has one.
                if (m_node == null) return null;

                return m_recentFileManager.ActiveFile;
            }
        }

        public ObservableCollection<RecentConfigFileVM> RecentConfigs { get; private set; }

        /// <summary>
        /// Counts as modified when the node has no modified-flag parameter, so an unknown state is
        /// never shown as unmodified.
        /// </summary>
        public bool IsModified => m_nvModified == null || m_nvModified.Value != 0;

        public ICommand LoadPrompt => m_configLoadPrompt;

        private void LoadPromptCmd()
        {
            LoadConfigurationFile();
        }

        public bool LoadConfigurationFile()
        {
            // Returns true only when a file was chosen and loaded; every early exit and every
            // failure returns false.
            if (m_node == null) return false;

            m_node.NodeAccessLevel.Refresh();
            // The level is refreshed before comparing, and a node below Locked is refused without
            // a message.
            if (m_node.NodeAccessLevel.Current < cliNodeAccessLevel.READ_ONLY) return false;

            // For this node ID the load is refused with a message unless the ESM status is one of
            // the three listed states; if the node lacks the ESM parameter, the check is skipped.
            if (m_node.NodeID == cliNodeIds.NODEID_EC
                && m_node.TryGetParam(ParameterKeys.EsmState, out IParameter<uint> esmStatus)
                && esmStatus.Value != (uint)EsmState.Init
                && esmStatus.Value != (uint)EsmState.PreOp
                && esmStatus.Value != (uint)EsmState.Op)
            {
                App.ShowMessageBox(new MessageBoxParamGroup(
                    "Configuration file load is only available in INIT and PREOP ESM states.",
                    "ESM State Issue", MessageBoxButton.OK, MessageBoxImage.Information));
                return false;
            }

            // The first out value of the dialog is ignored; only the path is used.
            if (m_recentFileManager.PromptOpen(out _, out string filePath) == Result.Success)
            {
                if (filePath == null) throw new InvalidOperationException("Config file could not be opened");

                if (!LoadToNode(m_node, filePath))
                {
                    // Clearing ActiveFile after a failed load keeps ActiveConfig from naming a
                    // file that was not applied.
                    m_recentFileManager.ActiveFile = null;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called by each recent-file command with the path it captured; it shows no dialog and
        /// reports nothing to its caller.
        /// </summary>
        private void Load(string filePath)
        {
            if (m_node == null) return;

            if (m_node.NodeID == cliNodeIds.NODEID_EC
                && m_node.TryGetParam(ParameterKeys.EsmState, out IParameter<uint> esmStatus)
                && esmStatus.Value != (uint)EsmState.Init
                && esmStatus.Value != (uint)EsmState.PreOp
                && esmStatus.Value != (uint)EsmState.Op)
            {
                App.ShowMessageBox(new MessageBoxParamGroup(
                    "Configuration file load is only available in INIT and PREOP ESM states.",
                    "ESM State Issue", MessageBoxButton.OK, MessageBoxImage.Information));
                return;
            }

            // A null result from Open means the file was not opened, and nothing is loaded.
            if (m_recentFileManager.Open(filePath) != null)
            {
                if (!LoadToNode(m_node, filePath))
                {
                    m_recentFileManager.ActiveFile = null;
                }
            }
        }

        /// <summary>
        /// Returns true once the node accepted the file, and false if the user cancelled the
        /// warning or any exception occurred; exceptions are logged and shown, not rethrown.
        /// </summary>
        private bool LoadToNode(INode node, string filePath)
        {
            var network = m_networkTree[node.Address.Network];
            var poller = network.Poller;
            // Remembers whether polling was already stopped, so the finally block can return it to
            // that state after the load.
            var cancelled = poller.IsCancelled;
            poller.Cancel();

            if (node.TuningAdjuster != null)
            {
                // Initializing is raised for the duration of the load and cleared in the finally
                // block.
                node.TuningAdjuster.Initializing = true;
            }
            // Invoke runs synchronously on the UI thread, so the wait cursor is set before the
            // load starts, whichever thread calls this.
            Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = Cursors.Wait; });

            try
            {
                // Without a known node part number, the file is loaded with no part-number check.
                if (m_partNumber?.Value != null)
                {
                    IEnumerable<string> lines;
                    try
                    {
                        // Opening a reader first turns a missing or locked file into
                        // CN_CONFIG_FILE_OPEN_ERROR, which the catch below maps to its own
                        // message.
                        using (new System.IO.StreamReader(filePath))
                        {
                            lines = System.IO.File.ReadLines(filePath);
                        }
                    }
                    catch
                    {
                        throw new cnException(cliCNErrCode.MN_ERR_FILE_OPEN);
                    }

                    foreach (string line in lines)
                    {
                        // Only the first line starting with PN, in any letter case, is checked,
                        // because every path through the rest of the body leaves the loop; a file
                        // with no PN line skips the check.
                        if (!line.StartsWith("PN", StringComparison.InvariantCultureIgnoreCase)) continue;

                        bool partMismatch = false;
                        bool warn = false;

                        // For a hub, a different family fails the load, while a different motor
                        // count or enhancement only warns; e.g. file IO-HUB-4-E on an IO-HUB-4-R
                        // node asks for confirmation.
                        if (node.NodeID == cliNodeIds.NODEID_IP_HUB)
                        {
                            (string fileFamily, string fileMotors, string fileEnh) = ParseHubPartNumber(line);
                            (string nodeFamily, string nodeMotors, string nodeEnh) = ParseHubPartNumber(m_partNumber.Value);

                            partMismatch = !nodeFamily.Equals(fileFamily, StringComparison.OrdinalIgnoreCase);
                            warn = !nodeMotors.Equals(fileMotors, StringComparison.OrdinalIgnoreCase)
                                || !nodeEnh.Equals(fileEnh, StringComparison.OrdinalIgnoreCase);
                        }
                        else
                        {
                            (string fileType, string fileCore, string fileFW) = ParseMotorPartNumber(line);
                            (string nodeType, string nodeCore, string nodeFW) = ParseMotorPartNumber(m_partNumber.Value);

                            // Here the first two values are the parsed family and type, so CPM
                            // against ML or AB against AC fails the load; the third value is the
                            // core group, which only warns and is empty for ML-format numbers.
                            partMismatch = !nodeType.Equals(fileType, StringComparison.OrdinalIgnoreCase)
                                || !nodeCore.Equals(fileCore, StringComparison.OrdinalIgnoreCase);
                            warn = !nodeFW.Equals(fileFW, StringComparison.OrdinalIgnoreCase);
                        }

                        // Thrown inside the try, so it reaches the catch below and appears as the
                        // wrong-node-type message.
                        if (partMismatch) throw new cnException(cliCNErrCode.CN_CONFIG_FILE_VALUE_INCORRECT);

                        if (warn)
                        {
                            // Cancel is the default button; OK leaves the loop and continues to
                            // the load, and any other answer returns false without loading, with
                            // the finally block still restoring the poller.
                            if (App.ShowMessageBox(new MessageBoxParamGroup(
                                "The node type does not match the specified configuration file's node type!" +
                                "\n\nLoading this configuration file may result in unexpected behavior.\n\n"
                                + "Click \"OK\" to continue and load this configuration file into the node.\n"
                                + "Click \"Cancel\" to exit and not load this configuration file.",
                                "Safety Warning", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Cancel)) == MessageBoxResult.OK)
                                break;
                            
                            return false;
                        }
                        break;
                    }
                }

                // SkipConfigErrorLogging is set to 1 before ConfigurationLoad and back to 0 once
                // it finishes, whether it returns or throws.
                m_skipErrorLogging?.ValueSetRequest(1);
                try
                {
                    node.ConfigurationLoad(filePath, false);
                }
                finally
                {
                    m_skipErrorLogging?.ValueSetRequest(0);
                }
                return true;
            }
            catch (Exception ex)
            {
                string message = "There was a problem loading the configuration file!";
                // Known codes get a short message, and any other cnException shows its enum name
                // and text; other exceptions, such as the ArgumentException from an unparseable
                // part number, keep the generic message.
                if (ex is cnException cnEx)
                {
                    switch (cnEx.ErrorCode)
                    {
                        case cliCNErrCode.MN_ERR_CMD_ACCESS_LVL:
                            message = "Insufficient access level.";
                            break;

                        case cliCNErrCode.MN_ERR_FILE_WRITE:
                            message = "Configuration failed to write.";
                            break;

                        case cliCNErrCode.MN_ERR_FILE_OPEN:
                            message = "Configuration file failed to open.";
                            break;

                        case cliCNErrCode.CN_CONFIG_FILE_VALUE_INCORRECT:
                            message = "Configuration file is not valid or is for the wrong node type.";
                            break;

                        case cliCNErrCode.MN_ERR_FILE_BAD:
                            message = "Configuration file corrupt";
                            break;

                        case cliCNErrCode.CN_CONFIG_FILE_REQUIRES_DISABLE:
                            message = "Configuration file load requires node to be disabled.";
                            break;

                        default:
                            message = $"{Enum.GetName(typeof(cliCNErrCode), cnEx.ErrorCode)}: {cnEx.Message}";
                            break;
                    }
                }

                // The message is written to the message window for this node and also shown in a
                // modal box.
                MessageWindowLogger.LogMessage(message, node, true);
                App.ShowMessageBox(new MessageBoxParamGroup(message, "Failed to load configuration", MessageBoxButton.OK, MessageBoxImage.Error));
                return false;
            }
            finally
            {
                // Uses the low-level port object for this node to clear attention bits with its
                // accumulated status value; hubs skip this step.
                var cliNode = network.GetCliIPort().Nodes(node.Address.Node);
                if (node.NodeID != cliNodeIds.NODEID_IP_HUB)
                {
                    cliNode.Adv.Attn.ClearAttn(cliNode.Status.Accum.Value());
                }
                // Restart and refresh always run, and Cancel then stops polling again if it was
                // stopped on entry, so the poller ends in its prior state with fresh values.
                poller.Restart();
                poller.RefreshAll();
                if (cancelled)
                {
                    poller.Cancel();
                }
                
                if (node.TuningAdjuster != null)
                {
                    node.TuningAdjuster.Initializing = false;
                }

                Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = null; });
            }
        }

        /// <summary>
        /// Tries the CPM pattern first, then ML; a string matching neither throws
        /// ArgumentException, which LoadToNode reports with its generic failure message.
        /// </summary>
        private static (string family, string type, string core) ParseMotorPartNumber(string partNum)
        {
            Match m = CPM_PN_REGEX.Match(partNum);
            if (!m.Success)
            {
                m = ML_PN_REGEX.Match(partNum);
                if (!m.Success)
                {
                    throw new ArgumentException($"string '{partNum}' does not have a valid part number!");
                }
            }

            string family = m.Groups["family"].Value;
            string type = m.Groups["type"].Value;
            string core = m.Groups["core"].Value;

            return (family, type, core);
        }

        /// <summary>
        /// Same contract for hub numbers: no match throws ArgumentException.
        /// </summary>
        private static (string family, string motors, string enhancement) ParseHubPartNumber(string partNum)
        {
            Match m = HUB_PN_REGEX.Match(partNum);
            if (!m.Success)
            {
                throw new ArgumentException($"string '{partNum}' does not have a valid part number!");
            }

            string family = m.Groups["family"].Value;
            string motors = m.Groups["motors"].Value;
            string enhancement = m.Groups["enhancement"].Value;

            return (family, motors, enhancement);
        }

        public ICommand SavePrompt => m_configSavePrompt;

        private void SavePromptCmd()
        {
            if (m_node == null) return;

            try
            {
                // The suggested extension follows the node type; after a prompt that was not
                // cancelled, the save target is read from ActiveFile below.
                Result promptSaveResult = m_recentFileManager.PromptSave(nodeName: string.Empty, fileType: 
                    m_node.NodeID == cliNodeIds.NODEID_IP_HUB ? FILE_EXTENSION_HUB : FILE_EXTENSION_MTR);
                if (promptSaveResult == Result.Cancel) return;
            }
            catch (Exception ex)
            {
                App.ShowMessageBox(new MessageBoxParamGroup($"Save Config File Failed!\n\nError message:\n{ex.Message}", 
                    "Save Config File Failed", MessageBoxButton.OK, MessageBoxImage.Error));
                // The error is shown to the user and then rethrown to the command's caller.
                throw;
            }

            if (m_recentFileManager.ActiveFile != null) 
                m_node.ConfigurationSave(m_recentFileManager.ActiveFile);
            else
                throw new InvalidOperationException("Configuration could not be saved");
        }

        private bool HasNode()
        {
            return m_node != null;
        }

        public ICommand ClearRecentFileHistory => m_clearRecentFileHistory;

        private void ClearRecentFileHistoryCmd()
        {
            m_recentFileManager.Clear();
        }

        /// <summary>
        /// Can run on a thread-pool thread (from the constructor) or on whichever thread raises
        /// RecentFilesChanged.
        /// </summary>
        private void UpdateRecentConfigs()
        {
            var list = new ObservableCollection<RecentConfigFileVM>();

            int i = 0;
            foreach (string recentFile in m_recentFileManager.RecentFiles)
            {
                // Each command closes over its own path, so a click loads that entry and not the
                // last one in the list.
                string fileToLoad = recentFile;
                IRelayCommand loadCmd = new RelayCommandWrapper(() => { Load(fileToLoad); }, HasNode);

                // The index starts at 0; RecentConfigFileVM shows it 1-based.
                list.Add(new RecentConfigFileVM(loadCmd, i, recentFile));
                i++;
            }

            // The new list is published and announced before the old records are disposed and
            // cleared, so bindings move to it first.
            var old = RecentConfigs;
            RecentConfigs = list;
            OnPropertyChanged(nameof(RecentConfigs));

            if (old != null)
            {
                foreach (RecentConfigFileVM record in old)
                {
                    record.Dispose();
                }
                old.Clear();
            }
        }

        #region Event Handlers


        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Event Handlers

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dropping all subscribers stops any further notifications to views.
                    PropertyChanged = null;

                    if (RecentConfigs != null)
                    {
                        foreach (RecentConfigFileVM record in RecentConfigs)
                        {
                            record.Dispose();
                        }
                    }
                    RecentConfigs?.Clear();
                    RecentConfigs = null;

                    // Unsubscribing means the parameter and the manager no longer call into this
                    // disposed view model.
                    m_nvModified?.ValueChanged.RemoveHandler(NvModified_ValueChanged);
                    m_recentFileManager.ActiveFileChanged.RemoveHandler(RecentFileManager_ActiveFileChanged);
                    m_recentFileManager.RecentFilesChanged.RemoveHandler(RecentFileManager_RecentFilesChanged);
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
