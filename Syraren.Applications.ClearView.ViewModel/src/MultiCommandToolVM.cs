/*
 * Shows the text responses of the node's command-manager command. The constructor subscribes to
 * that command's Response event, if the command exists, and mirrors each response into the
 * bindable CommandToolResponse property. Dispose removes the handler.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MultiCommandToolVM : ObservableObject, IRebindToActiveNode
    {
        private readonly ICommand<string, string> m_cmdTool;
        private string m_commandResponse;

        public MultiCommandToolVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.NetworkTree.ActiveNetwork)
        {
        }

        /// <summary>
        /// Both node and network must be non-null, although only the node is used to find the
        /// command.
        /// </summary>
        internal MultiCommandToolVM(INode node, INetwork network)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (network == null)
            {
                throw new ArgumentNullException("network");
            }

            // A node without a command-manager command yields null, so no handler is attached and
            // the response stays empty.
            m_cmdTool = node.CommandShepherd.TryGetCommand<string, string>(CommandKeysEnum.CommandManager);
            if (m_cmdTool != null)
            {
                m_cmdTool.Response.AddHandler(CommandToolResponseChanged);
            }
            m_commandResponse = string.Empty;
        }


        #region Command Response Property (CommandToolResponse)

        /// <summary>
        /// Each response from the command replaces the previous text instead of adding to it.
        /// </summary>
        private void CommandToolResponseChanged(object sender, string args)
        {
           CommandToolResponse = args;
        }
        public string CommandToolResponse
        {
            get
            {
                return m_commandResponse;
            }
            private set
            {
                // SetProperty raises the change notification so bound views show the new response.
                SetProperty(ref m_commandResponse, value, "CommandToolResponse");
            }
        }

        #endregion


        /// <summary>
        /// On explicit disposal the response handler is removed before the base class is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (m_cmdTool != null)
                    {
                        m_cmdTool.Response.RemoveHandler(CommandToolResponseChanged);
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
