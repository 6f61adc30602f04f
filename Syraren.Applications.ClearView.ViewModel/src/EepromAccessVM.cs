/*
 * Shows a drive's memory as a byte list, saves it to a binary file and writes a chosen image file
 * back to the drive. The constructor wires the node's read and write commands to this view model,
 * and the read command's response replaces Data whole. The read command's Executing and Executed
 * events, and the write-then-read sequence in LoadFilePrompt, toggle Processing, which drives a
 * wait cursor. A read is started at construction when the command allows it. Dispose detaches
 * every handler that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.RecentFiles;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EepromAccessVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Owns the read command. It is exposed as ReadEeprom and disposed in Dispose.
        /// </summary>
        private readonly NodeCommand m_readEeprom;
        
        /// <summary>
        /// This is the same command cast with `as`. It is null when the command is not of this
        /// typed shape, and then no read ever runs and Data stays empty.
        /// </summary>
        private readonly ICommand<object, List<byte>> m_readCommand;
        /// <summary>
        /// May be null when the node offers no write command. CanWriteEE then returns false, so
        /// WriteEeprom stays disabled.
        /// </summary>
        private readonly INodeCommand<string> m_writeCommand;

        //System save/load
        private readonly IRecentFileManager m_recentFileManager;

        //Command for saving
        private readonly IRelayCommand m_saveCommand;

        /// <summary>
        /// Starts as an empty collection so Data is never null before the first read response
        /// arrives.
        /// </summary>
        private ObservableCollection<byte> m_data = new ObservableCollection<byte>();

        /// <summary>
        /// Used during design time only
        /// </summary>
        public EepromAccessVM() : this(ClearView.Instance.NetworkTree.ActiveNode)
        { }

        /// <summary>
        /// Constructs a new instance of <see cref="EepromAccessVM"/>
        /// </summary>
        /// <param name="node">Node that the VM will control</param>
        /// <exception cref="ArgumentNullException"></exception>
        public EepromAccessVM(Model.Nodes.INode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            //Setup command for reading eeprom
            m_readEeprom = new NodeCommand(node, CommandKey.ReadEeprom);
            m_readCommand = m_readEeprom.Command as ICommand<object, List<byte>>;
            // Every read, whether from the constructor, ReadEeprom or after a write, replaces Data
            // through this handler.
            m_readCommand?.ResponseReceived.AddHandler(ReadCmd_ResponseReceived);
            m_readCommand?.Executing.AddHandler(ReadCmd_Executing);
            m_readCommand?.Executed.AddHandler(ReadCmd_Executed);

            //Setup command for writing eeprom
            m_writeCommand = node.CommandFactory.TryGetCommand<string>(CommandKey.WriteEeprom);
            // Forwards the node command's CanExecuteChanged to WriteEeprom, so the bound control
            // re-checks CanWriteEE whenever the drive's write availability changes.
            m_writeCommand?.CanExecuteChanged.AddHandler(WriteCmd_CanExecuteChanged);
            WriteEeprom = new RelayCommandWrapper(LoadFilePrompt, CanWriteEE);

            //System save/load, activate the most recent if potential
            m_recentFileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "Syraren_ClearPathEC_eeprom");
            m_recentFileManager.ActivateMostRecent();

            //Commmand for save prompt
            m_saveCommand = new RelayCommandWrapper(SavePromptCmd, () => Data.Count > 0);

            //Perform an initial read
            if (m_readCommand?.CanExecute() ?? false)
            {
                // Fills Data on open without the user pressing read.
                m_readCommand?.Execute();
            }
        }

        /// <summary>
        /// A new one-item list is built on every read; only the cliNodeCPEC node id is accepted.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
            new List<cliNodeIds>
            {
                cliNodeIds.NODEID_EC,
            };

        public ICommand SavePrompt => m_saveCommand;

        private void SavePromptCmd()
        {
            //Prompt user to pick location to save
            if (m_recentFileManager.PromptSave(string.Empty, FILE_EXTENSION) == Result.Canceled)
            {
                return;
            }
            //Save it
            if (m_recentFileManager.ActiveFile != null)
            {
                // Converts the current bytes to a fresh array, so the saved file is a snapshot of
                // Data at this moment.
                m_recentFileManager.SaveBinary(Data.ToList().ToArray());
            }
            else
            {
                // Reached when the prompt did not cancel but left no active file to save to.
                throw new InvalidOperationException("EEPROM data could not be saved");
            }
        }

        private void ReadCmd_Executed(object sender, EventArgs args)
        {
            Processing = false;
        }

        private void ReadCmd_Executing(object sender, EventArgs args)
        {
            Processing = true;
        }

        /// <summary>
        /// Used to trigger the loading of a file
        /// </summary>
        private void LoadFilePrompt()
        { 
            //Setup initial directory, if no active file.
            string initDirectory = null;
            // An initial directory is only suggested when no file has been used yet; otherwise
            // Browse is given null.
            if (m_recentFileManager.ActiveFile == null)
            {
                //Check to see if a debugger is attached, use our dev path if it is
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    initDirectory = @"C:\GIT\Firmware\etherpath_firmware\cm\icc\bin\";
                }
                else
                {
                    initDirectory = ClearView.CLEARVIEW_INSTALL_PATH + @"Firmware\ClearPath-EC";
                }
            }

            //Prompt them to pick a file to use.
            if (m_recentFileManager.Browse(out var filePath, initDirectory) != Result.Ok || filePath == null)
            {
                //return if cancel is pressed
                return;
            }

            //Process the command here
            Processing = true;
            // The image is written first and then the memory is read back. Data therefore shows
            // what the drive holds after the write, not the file contents.
            try
            {
                m_writeCommand?.Execute(filePath);
                m_readCommand?.Execute();
            }
            finally
            {
                // The finally resets Processing, and with it the wait cursor, even when the write
                // or read throws.
                Processing = false;
            }
        }

        private void WriteCmd_CanExecuteChanged(object sender, EventArgs args)
        {
            WriteEeprom.NotifyCanExecuteChanged();
        }

        private bool CanWriteEE() => m_writeCommand?.CanExecute() ?? false;

        private void ReadCmd_ResponseReceived(object sender, List<byte> args)
        {
            // Builds a new collection from the response instead of changing items in place. The
            // setter then raises one change notification for Data.
            Data = new ObservableCollection<byte>(args);
        }

        public IRelayCommand ReadEeprom => m_readEeprom;
        public IRelayCommand WriteEeprom { get; }
        public ObservableCollection<byte> Data
        {
            get => m_data;
            private set
            {
                m_data = value;
                OnPropertyChanged(nameof(Data));
                m_saveCommand?.NotifyCanExecuteChanged();
            }
        }

        private bool m_processing;

        public bool Processing
        {
            get => m_processing;
            private set
            {
                // SetProperty returns true only when the value actually changes, so the cursor is
                // updated only on transitions.
                if (SetProperty(ref m_processing, value))
                {
                    // Dispatcher.Invoke runs the cursor change on the UI thread, so Processing can
                    // be set from any thread. While true the cursor is Cursors.Wait; null restores
                    // the default.
                    Application.Current.Dispatcher.Invoke(
                        () => Mouse.OverrideCursor = m_processing ? Cursors.Wait : null);
                }
            }
        }

        private bool m_disposed;
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second call, so handlers are not removed twice.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_readCommand?.ResponseReceived.RemoveHandler(ReadCmd_ResponseReceived);
                    m_readCommand?.Executing.RemoveHandler(ReadCmd_Executing);
                    m_readCommand?.Executed.RemoveHandler(ReadCmd_Executed);
                    m_writeCommand?.CanExecuteChanged.RemoveHandler(WriteCmd_CanExecuteChanged);
                    // The write command is disposed here along with the read command wrapper.
                    m_writeCommand?.Dispose();
                    m_readEeprom.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private const string FILE_EXTENSION = ".bin";

        private static readonly string[] FileFilter = new[] { "EEPROM binary file (*.bin)|*.bin" };
    }
}
