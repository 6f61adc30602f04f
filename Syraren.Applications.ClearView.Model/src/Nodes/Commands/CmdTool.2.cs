/*
 * Sends free-form command strings to one node and reports the reply as text. Execute trims the
 * input and asks CommandFactory to build a byte command for the node's address. It then runs the
 * command on the node's port and publishes the response bytes as hex through the Response event.
 * Parse failures and exceptions are reported through the same event. Only disposal disables it; no
 * access level is consulted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Syraren.Proprietary.CommandProtocol;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class CmdTool : ICommand<string, string>
    {
        private bool m_disposed;
        private readonly sFndCLIWrapper.cliIPort m_port;
        private readonly byte m_address;

        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private readonly WeakEvent<string> m_response = new WeakEvent<string>();

        #region Constructors
        public CmdTool(sFndCLIWrapper.cliINode node)
        {
            m_port = node.Port;
            // Convert.ToByte throws if the node address cannot be represented as a byte, and
            // construction then fails.
            m_address = Convert.ToByte(node.Info.Ex.Addr);
        }
        #endregion

        /// <summary>
        /// Carries every outcome of Execute: the hex reply, an error text for a command string that
        /// does not parse, or an exception message.
        /// </summary>
        public IWeakEvent<string> Response => m_response;

        #region INodeCommand<string,string> implementation
        /// <inheritdoc />
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executed => m_executed;

        /// <inheritdoc />
        public bool CanExecute()
        {
            return !m_disposed;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            m_disposed = true;
            // Raised so bound controls query again and see CanExecute turn false.
            OnCanExecuteChanged();
        }
        #endregion

        #region Implementing ICommand<in string, out string>

        /// <inheritdoc />
        public void Execute(string input)
        {
            // remove leading and trailing whitespace
            string trimmedInput = input.Trim();

            try
            {
                if (CommandFactory.TryFromString(m_address, trimmedInput,
                                                          out List<byte> cmd))
                {
                    var response = m_port.RunCommand(cmd);
                    StringBuilder responseString =
                        new StringBuilder(response.Count * 3);
                    foreach (byte b in response)
                    {
                        // Reply bytes 0x0A and 0xFF give "0A FF ", with a trailing space.
                        responseString.AppendFormat("{0:X2} ", b);
                    }
                    OnResponse(responseString.ToString());
                    // Executed follows Response and is raised only on a successful run, not on the
                    // error or exception paths.
                    OnExecuted();
                }
                else
                {
                    OnResponse("ERR: invalid command string");
                }
            }
            catch (Exception ex)
            {
                OnResponse(ex.Message);
            }
        }

        /// <inheritdoc />
        public void Execute()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Events raising methods

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnResponse(string value)
        {
            m_response.Invoke(this, value);
        }
        #endregion

        /// <inheritdoc />
        public bool CanExecute(string input)
        {
            return !m_disposed;
        }
    }
}
