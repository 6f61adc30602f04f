/*
 * Sends a raw command, typed as text, to one node over its port and reports the reply as
 * hexadecimal text. The constructor captures the node's port and address once. Execute trims the
 * input, asks the protocol's command factory to encode address plus text into bytes, runs them on
 * the port and raises ResponseReceived with the formatted reply. Parse failures and exceptions are
 * reported through the same event instead of being thrown. There is no access-level gate: only
 * disposal disables it.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Text;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Proprietary.CommandProtocol;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class CmdTool : ICommand<string, string>
	{
		#region General

		private bool m_disposed;

		private readonly cliIPort m_port;

		/// <summary>
		/// Converted once with the invariant culture; Convert.ToByte throws when the address cannot
		/// be represented as a byte, so construction fails for such a node.
		/// </summary>
		private readonly byte m_address;

		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		private readonly WeakEvent<string> m_response = new WeakEvent<string>();

		#endregion General

		#region Constructors and Destructors

		/// <param name="node">The connected node.</param>
		public CmdTool(cliINode node)
		{
			m_port = node.Port;
			m_address = Convert.ToByte(node.Info.Ex.Addr, System.Globalization.CultureInfo.InvariantCulture);
		}

		#endregion Constructors and Destructors

		#region Interface

		/// <inheritdoc />
		public IWeakEvent<string> ResponseReceived => this.m_response;
		/// <inheritdoc />
		public IWeakEvent<EventArgs> CanExecuteChanged => this.m_canExecuteChanged;
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executing
		{
			get { throw new NotSupportedException(); }
		}
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executed => this.m_executed;

		public bool CanExecute() => !this.m_disposed;
		public void Execute(string? input)
		{
			if (!this.CanExecute())
			{
				HelperFunctions.RaiseCommandFailedError($"CmdTool command with input [{input}] cannot execute.");
				return;
			}

			// A null input stays null after trimming and is handed to the parser as it is.
			string? command = input?.Trim();

			try
			{
				// On success the out list holds the encoded bytes that are sent on the port next.
				if (Syraren.Proprietary.CommandProtocol.CommandFactory.TryFromString(this.m_address, command, out List<byte> commandBytes))
				{
					List<byte> result = this.m_port.RunCommand(commandBytes);

					// Each byte takes two hex digits plus a space, hence three characters per
					// byte; for example a reply of 0x0A then 0xFF becomes "0A FF " with a trailing
					// space.
					StringBuilder sb = new StringBuilder(result.Count * 3);
					foreach (byte b in result)
					{
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X2} ", b);
					}
					this.OnResponse(sb.ToString());
					this.OnExecuted();
				}
				else
				{
					this.OnResponse("ERR: invalid command string");
				}
			}
			catch (Exception ex)
			{
				// Any failure from parsing or the port is reduced to its message and delivered as
				// a response, so callers never see it thrown.
				this.OnResponse(ex.Message);
			}
		}
		public void Execute()
		{
			throw new NotSupportedException();
		}
		/// <inheritdoc />
		protected virtual void OnCanExecuteChanged() => this.m_canExecuteChanged.Invoke(this, EventArgs.Empty);

		/// <inheritdoc />
		protected virtual void OnExecuted() => this.m_executed.Invoke(this, EventArgs.Empty);

		protected virtual void OnResponse(string? value) => this.m_response.Invoke(this, value);

		#endregion

		#region INodeCommand

		/// <summary>
		/// Same answer as the parameterless check; the input text is not examined here.
		/// </summary>
		public bool CanExecute(string? input) => !this.m_disposed;

		#endregion

		#region IDisposable

		/// <inheritdoc />
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					this.m_canExecuteChanged.Dispose();
					this.m_executed.Dispose();
					this.m_response.Dispose();
				}
				this.m_disposed = true;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			this.Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable
	}
}
