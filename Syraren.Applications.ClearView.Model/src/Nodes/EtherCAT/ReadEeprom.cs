/*
 * Command that reads the drive's whole EEPROM into a byte list when the user has full access, and
 * reports the bytes through ResponseReceived.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
	public partial class ReadEeprom : EepromAccessBase, ICommand<object, List<byte>>
	{
		private readonly WeakEvent<List<byte>> m_response = new();

		public ReadEeprom(sFndCLIWrapper.cliINode node, INodeAccessLevel accessLevel) : base(node, accessLevel)
		{

		}

		public IWeakEvent<List<byte>> ResponseReceived => m_response;

		public bool CanExecute()
		{
			return NodeHasFullAccess();
		}

		public void Execute()
		{
			OnExecuting();
			List<byte> res = new();
			// If the read throws, the finally block still raises ResponseReceived with an empty
			// list, then Executed, and only then does the exception propagate, so listeners always
			// see an Executed for each Executing.
			try
			{
				res.AddRange(m_node.Info.Ex.EtherCatEepromRead());
			}
			finally
			{
				OnResponse(res);
				OnExecuted();
			}
		}

		protected virtual void OnResponse(List<byte> value)
		{
			m_response.Invoke(this, value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_response.Dispose();
			base.Dispose(disposing);
		}

		#region INodeCommand<object> implementation
		public void Execute(object input) {
			throw new NotSupportedException();
		}

		public bool CanExecute(object input) {
			throw new NotSupportedException();
		}
		#endregion
	}
}
