using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT {
	using sFndCLIWrapper;

	/// <summary>
	/// Represents a function that will write the contents of a devices EEPROM
	/// </summary>
	public class WriteEeprom : EepromAccessBase, INodeCommand<string> {
		public WriteEeprom(cliINode node, INodeAccessLevel accessLevel)
			: base(node, accessLevel) {
		}

		/// <summary>
		/// Executes a command and retrieves the response
		/// </summary>
		/// <param name="filename">The file to be written to the eeprom</param>
		public void Execute(string filename) {
			OnExecuting();

			try {
				m_node.Info.Ex.EtherCatEepromLoad(filename);
			} finally {
				OnExecuted();
			}
		}

		public bool CanExecute(string filename) => CanExecute(); // It's a wrapper just to match the interface

		#region INodeCommand implementation
		public void Execute() {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Indicates whether or not commands are available
		/// </summary>
		/// <returns></returns>
		public bool CanExecute() {
			return NodeHasFullAccess();
		}
		#endregion
	}
}
