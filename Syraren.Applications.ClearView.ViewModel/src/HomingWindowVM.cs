/*
 * Describes the homing window for the active node: it refuses a NODEID_IP drive set for velocity-only
 * moves and exposes two flags that tell the view which drive family the node belongs to.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class HomingWindowVM : ObservableObject, IRebindToActiveNode
	{
		public HomingWindowVM()
			: this(
				ClearView.Instance.NetworkTree.ActiveNode)
		{
		}

		public HomingWindowVM(INode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// A NODEID_IP node whose MotorVelocityMovesOnly field reads nonzero is rejected; when the
			// field is absent, TryGetField fails and the node is accepted.
			if (node.NodeID == cliNodeIds.NODEID_IP
				&& node.TryGetField(ParameterKeys.OptionRegister, "MotorVelocityMovesOnly", out var field)
				&& field.Value != 0)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// NODEID_EC counts as both EtherDrive and EtherCAT, while NODEID_IP_NATIVE and
			// NODEID_IP are EtherDrive only.
			IsEtherDrive = node.NodeID == cliNodeIds.NODEID_EC
				|| node.NodeID == cliNodeIds.NODEID_IP_NATIVE
				|| node.NodeID == cliNodeIds.NODEID_IP;
			IsEtherCat = node.NodeID == cliNodeIds.NODEID_EC;
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

		public bool IsEtherDrive { get; }
		public bool IsEtherCat { get; }

		private bool m_disposedValue;

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposedValue)
			{
				m_disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
