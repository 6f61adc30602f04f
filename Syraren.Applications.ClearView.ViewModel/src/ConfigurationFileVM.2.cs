/*
 * Exposes loading and saving of drive configuration files for one node as commands, plus a
 * recently-used list where each entry has its own load command. A load first checks access level
 * and, on ML hardware, the ESM state. LoadToNode then pauses the network poller and compares the
 * file's "PN" line against the node's part number before calling ConfigurationLoad; its finally
 * block always restores the poller and cursor. The recent-file manager owns the active file and
 * the history, and its change events rebuild RecentConfigs and raise PropertyChanged. Dispose
 * unhooks those handlers and disposes the commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Works only on the node given at construction. Every node-dependent command uses HasNode as
    /// its CanExecute, so with no node they stay disabled and ActiveConfig reads null.
    /// </summary>
    public class ConfigurationFileVM : IRebindToActiveNode, IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static readonly string[] FileFilter = new[] { "Configuration Files (*.mtr)|*.mtr", "All files (*.*)|*.*" };
        private const string FileExtension = ".mtr";
        /// <summary>
        /// For "CPM-ABCD-1234-XY-1-0-D" this captures family CPM, series ABCD, type AB (the first
        /// two letters of the series), core 1234, info XY and firmware 1-0-D. Only family, type and
        /// core are used later.
        /// </summary>
        private static readonly Regex CPM_PN_REGEX
            = new Regex("(?<family>CPM)-(?<series>(?<type>[a-zA-Z]{2})[a-zA-Z]{2})-(?<core>[a-zA-Z0-9]+)-(?<info>[a-zA-Z0-9]+)-(?<firmware>[0-9]+-[0-9]+-[dD0-9]+)");
        /// <summary>
        /// This pattern has no core group. Two ML part numbers therefore never differ on core in
        /// LoadToNode, so matching family and type are enough to load without the warning.
        /// </summary>
        private static readonly Regex ML_PN_REGEX
            = new Regex("(?<family>ML)-(?<series>(?<type>[a-zA-Z]{2})[a-zA-Z]{2})-(?<info>[0-9]+)-(?<firmware>[0-9-]+-[0-9]+-[dD0-9]+)");

        /// <summary>
        /// Ctrl+O and Ctrl+S are exposed statically, with their display text, so menus and input
        /// bindings can share one definition.
        /// </summary>
        public static KeyGesture LoadPromptGesture { get; } = new KeyGesture(Key.O, ModifierKeys.Control);
        public static string LoadPromptGestureText { get; } = new KeyGestureConverter().ConvertToString(LoadPromptGesture);
        public static KeyGesture SavePromptGesture { get; } = new KeyGesture(Key.S, ModifierKeys.Control);
        public static string SavePromptGestureText { get; } = new KeyGestureConverter().ConvertToString(SavePromptGesture);

        private readonly IRecentFileManager m_recentFileManager;
        private readonly INode m_node;
        private readonly IParameter<uint> m_nvModified;
        private readonly IParameter<string> m_partNumber;
        private readonly RelayCommand m_configLoadPrompt;
        private readonly RelayCommand m_configSavePrompt;
        private readonly RelayCommand m_clearRecentFileHistory;
        private readonly INetworkTree m_networkTree;
        private ObservableCollection<RecentConfigFileVM> m_recentConfigFiles;
        private bool m_disposedValue;

        public ConfigurationFileVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.NetworkTree)
        { }

        internal ConfigurationFileVM(INode node, INetworkTree networkTree)
        {
            // History is capped at 10 entries and stored under the common application data folder,
            // using the file filter shown in the open and save dialogs.
            m_recentFileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", nameof(RecentConfigurationFiles),
                10, Environment.SpecialFolder.CommonApplicationData, true);
            m_node = node;
            // Either parameter may stay unset when the node lacks it. IsModified and LoadToNode
            // both allow for a null here.
            m_node?.TryGetParam(ParameterKeys.NV_MODIFIED_ADDR, out m_nvModified);
            m_node?.TryGetParam(ParameterKeys.MFG_PART_NUMBER, out m_partNumber);
            m_nvModified?.ValueChanged.AddHandler(NvModified_ValueChanged);
            m_configLoadPrompt = new RelayCommand(_LoadPrompt, HasNode);
            m_configSavePrompt = new RelayCommand(_SavePrompt, HasNode);
            m_clearRecentFileHistory = new RelayCommand(_ClearRecentFileHistory);
            m_recentFileManager.ActiveFileChanged.AddHandler(RecentFileManager_ActiveFileChanged);
            m_recentFileManager.RecentFilesChanged.AddHandler(RecentFileManager_RecentFilesChanged);
            m_networkTree = networkTree;
            // The first list is built on a worker thread, so RecentConfigs can still be null just
            // after construction. Later rebuilds come from RecentFilesChanged.
            Task.Run(UpdateRecentConfigs);
        }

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
            UpdateRecentConfigs();
        }

        #region public Methods
        /// <summary>
        /// Returns null when there is no node, even if the manager still holds an active file.
        /// </summary>
        public string ActiveConfig => m_node == null ? null : m_recentFileManager.ActiveFile;

        public ObservableCollection<RecentConfigFileVM> RecentConfigs => m_recentConfigFiles;

        /// <summary>
        /// A missing NV-modified parameter counts as modified. Otherwise any non-zero value means
        /// unsaved changes.
        /// </summary>
        public bool IsModified => m_nvModified == null || m_nvModified.Value != 0;

        public ICommand LoadPrompt => m_configLoadPrompt;

        public ICommand SavePrompt => m_configSavePrompt;

        public ICommand ClearRecentFileHistory => m_clearRecentFileHistory;

        private void _LoadPrompt()
        {
            LoadConfigurationFile();
        }

        /// <summary>
        /// Attempts to load a configuration file.
        /// </summary>
        /// <returns>Returns true if a configuration file was successfully loaded.</returns>
        public bool LoadConfigurationFile()
        {
            if (m_node == null) { return false; }
            // The access level is refreshed before it is read, so a change made on the drive is
            // seen. Below CFGURATION the method returns false without any message.
            m_node.NodeAccessLevel.Refresh();
            if (m_node.NodeAccessLevel.Current < cliMNOptionReg._accessLevels.CFGURATION) { return false; }

            // ML drives accept a load only in INIT, PREOP or QUICKSTOP. If the ESM parameter
            // cannot be read, this check is skipped and loading continues.
            if (m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ML
                && m_node.TryGetParam(ParameterKeys.ML_ESM_STATE_ADDR, out IParameter<uint> mlEsmState)
                && mlEsmState.Value != (uint)ML_ESM_STATES.INIT
                && mlEsmState.Value != (uint)ML_ESM_STATES.PREOP
                && mlEsmState.Value != (uint)ML_ESM_STATES.QUICKSTOP)
            {
                App.ShowMessageBox(new MessageBoxParamGroup(
                    "Configuration file load is only available in INIT and PREOP ESM states.",
                    "ESM State Issue",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information,
                    MessageBoxResult.OK));
                return false;
            }

            // Only ACCEPT goes on to load; any other dialog result falls through to return false.
            if (m_recentFileManager.PromptOpen(out string _, out string filePath, null)
                == Result.ACCEPT)
            {
                if (filePath == null)
                {
                    throw new InvalidOperationException("Config file could not be opened");
                }

                if (!LoadToNode(m_node, filePath))
                {
                    // clear active file
                    // this is so the user does not accidentally overwrite their existing config file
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
        /// Loads a path picked from the recent list without showing a dialog. It repeats the ESM
        /// check but not the access-level refresh and check done in LoadConfigurationFile.
        /// </summary>
        private void _Load(string filePath)
        {
            if (m_node == null) { return; }
            if (m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ML
                && m_node.TryGetParam(ParameterKeys.ML_ESM_STATE_ADDR, out IParameter<uint> mlEsmState)
                && mlEsmState.Value != (uint)ML_ESM_STATES.INIT
                && mlEsmState.Value != (uint)ML_ESM_STATES.PREOP
                && mlEsmState.Value != (uint)ML_ESM_STATES.QUICKSTOP)
            {
                App.ShowMessageBox(new MessageBoxParamGroup(
                    "Configuration file load is only available in INIT and PREOP ESM states.",
                    "ESM State Issue",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information,
                    MessageBoxResult.OK));
                return;
            }

            // When Open returns null, LoadToNode is never called and the active file is left as it
            // is.
            if (m_recentFileManager.Open(filePath) != null
                && !LoadToNode(m_node, filePath))
            {
                // clear active file
                // this is so the user does not accidentally overwrite their existing config file
                m_recentFileManager.ActiveFile = null;
            }
        }
        #endregion

        #region Private Methods and properties
        // Disable the Network Poller, use the node for the configuration load, then re-enable the poller

        private bool LoadToNode(INode node, string filePath)
        {
            // The poller belongs to the node's network, so polling stops for every node on that
            // network during the load.
            INetwork network = m_networkTree[node.Address.Network];
            INetworkPoller poller = network.Poller;
            bool pollerCancelledPrior = poller.IsCancelled; // if poller was cancelled before, cancel afterwards
            poller.Cancel();
            // The cursor is set through the dispatcher so the wait cursor appears even when this
            // runs off the UI thread.
            Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
            try
            {
                // Compares the part number of the currently loaded config file with that of the config file being laoded and
                // warns if the are incompatible.
                if (m_partNumber != null && m_partNumber.Value != null)
                {
                    IEnumerable<string> lines;
                    try
                    {
                        using (new StreamReader(filePath)) // test if we have access
                        {
                            // File.ReadLines is lazy, so the file is actually read in the foreach,
                            // after the reader above is closed. An error at that point is not
                            // turned into cliCNMNvmFileOpenFailure and ends up with the generic
                            // message.
                            lines = File.ReadLines(filePath);
                        }
                    }
                    catch
                    {
                        // Any failure to open becomes cnException(cliCNMNvmFileOpenFailure), so
                        // the catch below shows "Configuration file failed to open."
                        throw new cnException(cliCNErrCode.cliCNMNvmFileOpenFailure);
                    }
                    foreach (string line in lines)
                    {
                        // Only the first line starting with "PN" is examined, because that branch
                        // always breaks, returns or throws. If neither regex matches,
                        // ParsePartNumber's ArgumentException reaches the generic error message.
                        if (line.StartsWith("PN"))
                        {
                            (string fam, string type, string sof) = ParsePartNumber(line);
                            (string fam2, string type2, string sof2) = ParsePartNumber(m_partNumber.Value);
                            // A file part "CPM-ABCD-…" and a node part "CPM-ABEF-…" share family
                            // CPM and type AB, so they pass. A node part "ML-ABCD-…" differs in
                            // family and is rejected as the wrong node type.
                            if (!fam2.Equals(fam) || !type2.Equals(type)) // not the correct motor type
                            {
                                throw new cnException(cliCNErrCode.cliCNInvalidMNvmFile);
                            }
                            // Equal cores skip the prompt and break to the load. Different cores
                            // show a warning whose default is Cancel. OK breaks and loads; Cancel
                            // returns false, which the callers treat as a failed load and so clear
                            // the active file.
                            if (sof2.Equals(sof) || App.ShowMessageBox(new MessageBoxParamGroup(
                                "The motor type does not match the specified configuration file's motor type!\n\n" // same fam and type, different core
                                + "Loading this configuration file may result in unexpected behavior.\n\n"
                                + "Click \"OK\" to continue and load this configuration file into the motor.\n"
                                + "Click \"Cancel\" to exit and not load this configuration file.",
                                "Safety Warning",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Information,
                                MessageBoxResult.Cancel)) == MessageBoxResult.OK) { break; }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                node.ConfigurationLoad(filePath, false);
                return true;
            }
            catch (Exception ex)
            {
                // Used unchanged for any exception that is not a cnException, such as
                // ArgumentException from ParsePartNumber.
                string message = "There was a problem loading the configuration file!";
                if (ex is cnException cn)
                {
                    switch (cn.ErrorCode)
                    {
                        case cliCNErrCode.cliCNInvalidAccessLevel:
                            message = "Insufficient access level.";
                            break;
                        case cliCNErrCode.cliCNMNvmWriteFailed:
                            message = "Configuration failed to write.";
                            break;
                        case cliCNErrCode.cliCNMNvmFileOpenFailure:
                            message = "Configuration file failed to open.";
                            break;
                        case cliCNErrCode.cliCNInvalidMNvmFile:
                            message = "Configuration file is not valid or is for the wrong node type.";
                            break;
                        case cliCNErrCode.cliCNInvalidMNvmFileForNode:
                            message = "Configuration file corrupt";
                            break;
                        case cliCNErrCode.cliCNDeviceStatBlkNACK:
                            message = "Configuration file load requires node to be disabled.";
                            break;
                        default:
                            // Unlisted codes show the enum name and the exception text, for
                            // example "SomeCode: message".
                            message = $"{Enum.GetName(typeof(cliCNErrCode), cn.ErrorCode)}: {cn.Message}";
                            break;
                    }
                }
                // Every failure is both logged to the event collection against this node and shown
                // to the user.
                EventCollection.Instance.Add(new MessageEvent(message, node, EventSeverity.Error));
                App.ShowMessageBox(new MessageBoxParamGroup(
                    messageBoxText: message, 
                    caption: "Failed to load configuration",
                    buttons: MessageBoxButton.OK,
                    icon: MessageBoxImage.Error, 
                    defaultResult: MessageBoxResult.OK
                    ));
                return false;
            }
            finally
            {
                // The finally block runs after success, cancellation and failure alike. It clears
                // the node's attention bits using the current accumulated status value.
                cliINode sNode = network.GetCliIPort().Nodes(node.Address.Node);
                sNode.Adv.Attn.ClearAttn(sNode.Status.Accum.Value());
                // reset polling
                poller.Restart();
                poller.RefreshAll();
                // Re-cancelling leaves the poller in the same state it was in before the load
                // began.
                if (pollerCancelledPrior) { poller.Cancel(); }
                Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
            }
        }

        /// <summary>
        /// Tries the CPM pattern first, then ML, and throws ArgumentException when neither matches.
        /// Both part numbers in LoadToNode go through here, so an unparseable node part number also
        /// blocks the load.
        /// </summary>
        private (string family, string type, string corePN) ParsePartNumber(string partNum)
        {
            var cpmMatch = CPM_PN_REGEX.Match(partNum);
            if (!cpmMatch.Success)
            {
                cpmMatch = ML_PN_REGEX.Match(partNum);
                if (!cpmMatch.Success)
                {
                    throw new ArgumentException($"string '{partNum}' does not have a valid part number!");
                }
            }
            string family = cpmMatch.Groups["family"].Value;
            string type = cpmMatch.Groups["type"].Value;
            string corePN = cpmMatch.Groups["core"].Value;
            return (family, type, corePN);
        }

        private void _SavePrompt()
        {
            if (m_node == null) { return; }
            m_node.NodeAccessLevel.Refresh();
            // Uses the same refreshed access-level gate as loading: below CFGURATION nothing
            // happens.
            if (m_node.NodeAccessLevel.Current < cliMNOptionReg._accessLevels.CFGURATION) { return; }

            // Only QUIET_EXIT stops here. Any other result falls through and saves to whatever
            // ActiveFile then holds.
            if (m_recentFileManager.PromptSave(
                defaultFileName: string.Empty,
                defaultFileExtension: FileExtension,
                overwriteBehavior: OverwriteBehavior.PromptUser)
                == Result.QUIET_EXIT) { return; }
            if (m_recentFileManager.ActiveFile != null)
            {
                m_node.ConfigurationSave(m_recentFileManager.ActiveFile);
            }
            else
            {
                // Reached when the dialog did not exit quietly but left no active file. The
                // exception propagates out of the command.
                throw new InvalidOperationException("Configuration could not be saved");
            }
        }

        private bool HasNode()
        {
            return m_node != null;
        }

        private void _ClearRecentFileHistory()
        {
            m_recentFileManager.Clear();
        }

        /// <summary>
        /// Builds a new collection instead of changing the bound one. Index follows the manager's
        /// RecentFiles order, and each entry's command uses HasNode.
        /// </summary>
        private void UpdateRecentConfigs()
        {
            ObservableCollection<RecentConfigFileVM> recentConfigFiles = new ObservableCollection<RecentConfigFileVM>();
            int i = 0;
            foreach (string fileToLod in m_recentFileManager.RecentFiles)
            {
                // The foreach variable is a fresh variable on each pass, so each command loads its
                // own path.
                RelayCommand relayCommand = new RelayCommand(() => _Load(fileToLod), HasNode);
                recentConfigFiles.Add(new RecentConfigFileVM(relayCommand, i, fileToLod));
                i++;
            }
            // The old list is swapped out and the change announced before its entries are
            // disposed, so bindings move to the new commands before the old ones are torn down.
            ObservableCollection<RecentConfigFileVM> oldFiles = m_recentConfigFiles;
            m_recentConfigFiles = recentConfigFiles;
            OnPropertyChanged(nameof(RecentConfigs));
            // clean up
            if (oldFiles == null) { return; }
            foreach (RecentConfigFileVM recentFile in oldFiles)
            {
                recentFile.Dispose();
            }
            oldFiles.Clear();
        }
        #endregion

        #region INotifyPropertyChanged Support and Disposal Implementation
        //  INotifyPropertyChanged support
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing. Only managed cleanup exists, so
            // disposing=false merely sets the flag.
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    // Clearing PropertyChanged stops the handlers below from reaching the view if
                    // they fire during teardown.
                    PropertyChanged = null;
                    m_configLoadPrompt.Dispose();
                    m_configSavePrompt.Dispose();
                    m_clearRecentFileHistory.Dispose();
                    if (m_recentConfigFiles != null)
                    {
                        foreach (RecentConfigFileVM recentFile in m_recentConfigFiles)
                        {
                            recentFile.Dispose();
                        }
                    }
                    m_recentConfigFiles?.Clear();
                    m_recentConfigFiles = null;
                    m_nvModified?.ValueChanged.RemoveHandler(NvModified_ValueChanged);
                    m_recentFileManager.ActiveFileChanged.RemoveHandler(RecentFileManager_ActiveFileChanged);
                    m_recentFileManager.RecentFilesChanged.RemoveHandler(RecentFileManager_RecentFilesChanged);
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// One row of the recent-files list. It owns the load command it is given and disposes it in
    /// Dispose.
    /// </summary>
    public class RecentConfigFileVM : IRebindToActiveNode, IDisposable
    {
        private readonly RelayCommand m_command;

        internal RecentConfigFileVM(RelayCommand command, int index, string filePath)
        {
            Index = index;
            FileName = filePath;
            // The number shown is 1-based, and underscores are doubled so WPF does not treat them
            // as access-key markers. Index 0 with "a_b.mtr" gives "1. a__b.mtr".
            Display = $"{index + 1}. {filePath.Replace("_", "__")}";
            m_command = command;
        }

        public ICommand Load => m_command;

        public int Index { get; }

        public string FileName { get; }

        public string Display { get; }

        public void Dispose()
        {
            m_command.Dispose();
        }
    }
}
