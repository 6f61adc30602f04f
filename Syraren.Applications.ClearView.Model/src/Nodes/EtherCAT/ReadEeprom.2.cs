using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT {
	using sFndCLIWrapper;

	/// <summary>
	/// Represents a function that will read the contents of a devices EEPROM
	/// </summary>
	public class ReadEeprom : EepromAccessBase, ICommand<object, List<byte>>, INodeCommand<object> {
		public ReadEeprom(cliINode node, INodeAccessLevel accessLevel)
			: base(node, accessLevel) {
		}

		/// <summary>
		/// Return the contents of the devices EEPROM
		/// </summary>
		readonly WeakEvent<List<byte>> m_response = new WeakEvent<List<byte>>();
		/// <summary>Occurs when the response is available</summary>
		public IWeakEvent<List<byte>> Response {
			get { return m_response; }
		}

		/// <summary>
		/// Checks whether or not commands are available
		/// </summary>
		/// <returns></returns>
		public bool CanExecute() {
			return NodeHasFullAccess();
		}

		/// <summary>
		/// Executes a command and retrieves the response
		/// </summary>
		public void Execute() {
			OnExecuting();
			var data = new List<byte>();

			try {
				data.AddRange(m_node.Info.Ex.EtherCatEepromRead());
			} finally {
				OnResponse(data);
				OnExecuted();
			}
		}

		/// <summary>
		/// Completes handler for response event
		/// </summary>
		/// <param name="value"></param>
		protected virtual void OnResponse(List<byte> value) => m_response.Invoke(this, value);
	}
}
