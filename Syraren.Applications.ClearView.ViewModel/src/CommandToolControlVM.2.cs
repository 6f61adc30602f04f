/*
 * Binds a view to one node's run-tool command and keeps a numbered list of saved command and
 * description pairs in the persistent settings. Construction looks up the node's run-tool command,
 * wraps it for the view and subscribes to its responses. Changing CommandIndex loads the pair
 * stored at that index into the editable properties. SaveCommand writes those properties back to
 * the two settings lists, growing the lists as needed. Each response arriving from the node saves
 * the current pair before the reply is shown, and Dispose detaches that handler.
 */
using System;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class CommandToolControlVM : ObservableObject, IRebindToActiveNode
    {
        private readonly PersistentAppSettings m_settings;
        /// <summary>
        /// Null when the node has no run-tool command taking and returning strings, so every use
        /// goes through the null-conditional operator.
        /// </summary>
        private readonly ICommand<string, string> m_cmdTool;

        private string m_commandResponse;
        private int m_commandIndex;

        /// <summary>
        /// Takes the active node, active network and settings from the application singleton, so it
        /// throws ArgumentNullException when no node or network is active.
        /// </summary>
        public CommandToolControlVM() : this(ClearView.Instance.NetworkTree.ActiveNode,
                                             ClearView.Instance.NetworkTree.ActiveNetwork,
                                             ClearView.Instance.Settings)
        {
        }

        internal CommandToolControlVM(INode node, INetwork network, PersistentAppSettings settings)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (network == null)
                throw new ArgumentNullException(nameof(network));

            // settings is kept without a null check, and both SetUpForCommand and SaveCommand
            // dereference it.
            m_settings = settings;

            CommandToolDescription = "Description";
            CommandToolCommand = string.Empty;

            m_cmdTool = node.CommandShepherd.TryGetCommand<string, string>(CommandKeysEnum.RunTool);
            
            // CommandTool is built from the node even when m_cmdTool is null, so the view always
            // has a command to bind.
            CommandTool = new NodeCommand<string>(EventCollection.Instance, node, CommandKeysEnum.RunTool);

            m_cmdTool?.Response.AddHandler(CommandToolResponseChanged);
            m_commandResponse = string.Empty;

            SaveDescription = new RelayCommand(() => SaveCommand());
        }

        /// <summary>
        /// Command to run a diagnostic
        /// </summary>
        public NodeCommand<string> CommandTool { get; }

        /// <summary>
        /// Command to save the description of the current command
        /// </summary>
        public RelayCommand SaveDescription { get; }

        /// <summary>
        /// The description of the command tool
        /// </summary>
        public string CommandToolDescription { get; set; }

        /// <summary>
        /// The repurposcd command tool for saving and running common commands
        /// </summary>
        public string CommandToolCommand { get; set; }

        /// <summary>
        /// The response to the command tool command
        /// </summary>
        public string CommandToolResponse
        {
            get => m_commandResponse;
            private set => SetProperty(ref m_commandResponse, value);
        }

        public int CommandIndex
        {
            get => m_commandIndex;
            set
            {
                // SetUpForCommand runs on every assignment, even when the value is unchanged, so
                // setting the same index again reloads the stored pair over unsaved edits.
                SetProperty(ref m_commandIndex, value);
                SetUpForCommand();
            }
        }

        #region Private Methods

        /// <summary>
        /// Persists the pair being edited at CommandIndex before publishing the reply, so any
        /// command that got a response is kept in the settings lists.
        /// </summary>
        private void CommandToolResponseChanged(object sender, string args)
        {
            SaveCommand();
            CommandToolResponse = args;
        }

        private void SetUpForCommand()
        {
            // An index past the end of either list leaves the matching property at its previous
            // value; with 2 stored descriptions and index 3, the description text is not replaced.
            if (m_settings.MultiCommandToolDescs.Count > CommandIndex)
            {
                CommandToolDescription = m_settings.MultiCommandToolDescs[CommandIndex];

                // CommandToolDescription is an auto-property that raises no notification itself,
                // so the change is announced here by name.
                OnPropertyChanged(nameof(CommandToolDescription));
            }

            if (m_settings.MultiCommandToolCmds.Count > CommandIndex)
            {
                CommandToolCommand = m_settings.MultiCommandToolCmds[CommandIndex];

                OnPropertyChanged(nameof(CommandToolCommand));
            }
        }

        public void SaveCommand()
        {
            // If the command tool descriptions and commands do not have an
            // entry for the index, then fill the list up to the index and add at the end
            while (m_settings.MultiCommandToolDescs.Count < CommandIndex)
                m_settings.MultiCommandToolDescs.Add(string.Empty);
            // Example: with 1 stored description and CommandIndex 3, the loop adds two empty
            // strings to reach a count of 3, and this branch appends the description as index 3.
            // With 5 stored, index 3 is overwritten instead.
            if (m_settings.MultiCommandToolDescs.Count <= CommandIndex)
            {
                m_settings.MultiCommandToolDescs.Add(CommandToolDescription);
            }
            else
            {
                m_settings.MultiCommandToolDescs[CommandIndex] = CommandToolDescription;
            }

            // Commands are padded and then appended or overwritten separately from descriptions,
            // so both lists hold an entry at CommandIndex afterwards even if their lengths
            // differed before.
            while (m_settings.MultiCommandToolCmds.Count < CommandIndex)
                m_settings.MultiCommandToolCmds.Add(string.Empty);
            if (m_settings.MultiCommandToolCmds.Count <= CommandIndex)
            {
                m_settings.MultiCommandToolCmds.Add(CommandToolCommand);
            }
            else
            {
                m_settings.MultiCommandToolCmds[CommandIndex] = CommandToolCommand;
            }
        }

        #endregion

        /// <summary>
        /// Cleans up all event handlers from the model
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Unsubscribing stops the node's command from calling SaveCommand on this view
                    // model after disposal.
                    m_cmdTool?.Response.RemoveHandler(CommandToolResponseChanged);
                    CommandTool.Dispose();
                    SaveDescription.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
