/*
 * Lets the user type a free-form command for a node, send it through the node's command-tool
 * command, and see the reply, while keeping a saved description and command text for each slot
 * number. The node's command object is fetched once and shared: NodeCommand sends through it, and
 * this class listens to its ResponseReceived event. Each reply first stores the current
 * description and command under CommandIndex in the persistent settings dictionaries, then
 * publishes the reply text. Changing CommandIndex loads that slot's saved text back, so a reply is
 * saved into whichever slot is selected when it arrives.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// <para>Allows the user to send arbitrary commands to a node.</para>
    /// <para>Implements the <see cref="IDisposable"/> interface for restoring unmanaged resources.</para>
    /// </summary>
    public class CommandToolControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Settings associated with the 'CommandToolControl'
        /// </summary>
        private readonly PersistentAppSettings m_settings;

        /// <summary>
        /// Contains the string response from the command.
        /// </summary>
        private string m_commandResponse;

        /// <summary>
        /// Contains the command tool command
        /// </summary>
        private readonly ICommand<string, string> m_cmdTool;

        /// <summary>
        /// Contains a command ID, i.e. Command1, 2, or 3
        /// </summary>
        private uint m_commandIndex;

        /// <summary>
        /// <para>Implements the Dispose Pattern</para>
        /// <para>Flag to prevent multiple Dispose() calls. Set to true after disposal is finished.</para>
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="CommandToolControlVM"/> class.</para>
        /// <para>Overload that uses the <see cref="ClearView.Instance"/> to get the <see cref="INetwork"/> tree.</para>
        /// </summary>
        public CommandToolControlVM() : this(
            ClearView.Instance.NetworkTree.ActiveNode,
            ClearView.Instance.NetworkTree.ActiveNetwork,
            ClearView.Instance.Settings)
        {
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="CommandToolControlVM"/> class.</para>
        /// </summary>
        internal CommandToolControlVM(INode node, INetwork network, PersistentAppSettings settings)
        {
            // The node supplies the command factory used below, so checking it first gives a clear
            // ArgumentNullException instead of a failure inside TryGetCommand.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (network == null)
            {
                throw new ArgumentNullException(nameof(network));
            }

            // Settings are stored without a null check. They are read and written whenever
            // CommandIndex is set, a reply arrives or SaveDescription runs, so they must be
            // non-null by then.
            m_settings = settings;

            // These defaults stay in place until a slot with saved text is selected. The
            // constructor does not load slot 0, because SetUpForCommand only runs from the
            // CommandIndex setter.
            CommandToolDescription = "Description";
            CommandToolCommand = string.Empty;

            // Get the command that will be shared with the 'NodeCommand<string>'
            m_cmdTool = node.CommandFactory.TryGetCommand<string, string>(CommandKey.CmdTool) ??
                        throw new InvalidOperationException("Command Tool command must exist!");

            // Create a 'NodeCommand<string>' for access via the view
            CommandTool = new NodeCommand<string>(node, (INodeCommand<string>)m_cmdTool);

            // Registering this handler is what links sending to saving: every reply from the
            // shared command triggers SaveCommand and then updates CommandToolResponse. Dispose
            // removes the handler again.
            m_cmdTool.ResponseReceived.AddHandler(CommandTool_ResponseReceived);
            m_commandResponse = string.Empty;

            // Lets the view store the current description and command under the current slot
            // without sending anything to the node.
            SaveDescription = new RelayCommandWrapper(() =>
            {
                SaveCommand();
            });
        }

        /// <summary>
        /// Implements the allow node list for a command tool (any node).
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        /// <summary>
        /// <para>Capture response to the 'CommandToolCommand'.</para>
        /// <para>Saving command when a command is sent</para>
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="args">The arguments</param>
        private void CommandTool_ResponseReceived(object sender, string args)
        {
            // Saving happens before the reply is shown. It uses whatever CommandIndex is current
            // when the reply arrives, not the one that was current when the command was sent.
            SaveCommand();
            // Goes through the private setter, so SetProperty raises PropertyChanged only when the
            // reply text differs from the previous one.
            CommandToolResponse = args;
        }

        /// <summary>
        /// Set the description and command based of the associated command.
        /// Updates the associated properties.
        /// </summary>
        private void SetUpForCommand()
        {
            // Each dictionary is checked separately, so a slot may restore only its description or
            // only its command. A missing key leaves the current text untouched: switching from
            // slot 1 to an unsaved slot 2 keeps slot 1's text, and the next save writes that text
            // under slot 2.
            if (m_settings.MultiCommandToolDescs.ContainsKey(CommandIndex))
            {
                CommandToolDescription = m_settings.MultiCommandToolDescs[CommandIndex];
                // The description and command are plain auto-properties that raise no
                // notification, so these explicit calls are what make bindings refresh after a
                // slot change.
                OnPropertyChanged(nameof(CommandToolDescription));
            }

            if (m_settings.MultiCommandToolCmds.ContainsKey(CommandIndex))
            {
                CommandToolCommand = m_settings.MultiCommandToolCmds[CommandIndex];
                OnPropertyChanged(nameof(CommandToolCommand));
            }
        }

        /// <summary>
        /// Writes both texts under the current CommandIndex, adding the key if it is new and
        /// overwriting it otherwise. Nothing is read back.
        /// </summary>
        public void SaveCommand()
        {
            // Whenever data stored in these Dictionaries modifies
            // the binding source, the app property also updates
            // making sure the app knows to save settings.
            m_settings.MultiCommandToolDescs[CommandIndex] = CommandToolDescription;
            m_settings.MultiCommandToolCmds[CommandIndex] = CommandToolCommand;
        }

        /// <summary>
        /// Gets the 'CommandTool'
        /// </summary>
        public NodeCommand<string> CommandTool { get; }

        /// <summary>
        /// Gets the 'SaveDescription'
        /// </summary>
        public IRelayCommand SaveDescription { get; }

        /// <summary>
        /// Gets or sets the command description.
        /// </summary>
        public string CommandToolDescription { get; set; }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public string CommandToolCommand { get; set; }

        /// <summary>
        /// Gets or sets the command Response.
        /// </summary>
        public string CommandToolResponse
        {
            get => m_commandResponse;
            private set => SetProperty(ref m_commandResponse, value);
        }

        /// <summary>
        /// Gets or sets the parameter using the current command
        /// </summary>
        public uint CommandIndex
        {
            get => m_commandIndex;
            set
            {
                // SetUpForCommand runs even when the value did not change, so selecting the same
                // slot again reloads its saved text over any unsaved edits.
                SetProperty(ref m_commandIndex, value);
                SetUpForCommand();
            }
        }

        #region IDisposable Pattern

        /// <summary>
        /// <para>Protected implementation of Dispose pattern.</para>
        /// <para>Releases any unmanaged resources held by this class.</para>
        /// </summary>
        /// <param name="disposing">
        /// <para>Set to <see cref="true"/> to free both managed and unmanaged resources;
        /// otherwise, if <see cref="false"/>, only frees unmanaged resources.</para>
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Further dispose of managed resources.
                if (disposing)
                {
                    // The handler is removed before the command is disposed, so no further reply
                    // can call SaveCommand on this instance.
                    m_cmdTool.ResponseReceived.RemoveHandler(CommandTool_ResponseReceived);
                    
                    // The NodeCommand wraps m_cmdTool, so it is disposed first and the shared
                    // command object after it.
                    CommandTool.Dispose();
                    ((IDisposable)m_cmdTool).Dispose();
                }

                // Set object state to Disposed.
                m_disposed = true;
            }
        }

        /// <summary>
        /// <para>Releases all the unmanaged resources used by this instance.</para>
        /// <para>This method signals to the runtime that it does not need to call the
        /// <see cref="CommandToolControlVM"/>'s destructor (Finalize), because this method
        /// cleaned up all resource, making this instance greatly more efficient.</para>
        /// <para>Note that C# calls this method the destructor.</para>
        /// </summary>
        public void Dispose()
        {
            // Call the 'real' method to dispose both managed and unmanaged resources.
            Dispose(true);

            // Remove 'this' instance from the Finalization Queue, allowing GC to make
            // this object more efficient.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
