/*
 * Holds what the combined torque-limit window needs to know about the active node. The constructor
 * accepts only three drive IDs and records whether the node is an Ethernet drive. The object holds
 * no resources and keeps no subscriptions.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
	using System;
	using System.Collections.Generic;
	using Model.Nodes;
	using CommunityToolkit.Mvvm.ComponentModel;
	using sFndCLIWrapper;

	public class CombinedTorqueLimitWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		private bool m_disposed;
		public CombinedTorqueLimitWindowVM() : this(ClearView.Instance.NetworkTree.ActiveNode) { }

		public CombinedTorqueLimitWindowVM(INode node)
		{
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			// A null node fails first with ArgumentNullException, and any other ID fails with
			// NotSupportedException.
			if (node.NodeID != cliNodeIds.NODEID_IP && node.NodeID != cliNodeIds.NODEID_EC && node.NodeID != cliNodeIds.NODEID_IP_NATIVE)
			{
				throw new NotSupportedException("Window is only supported for ClearPath-IP/EC/IP-Native motors.");
			}

			// True for the EC and IP-native IDs and false for NODEID_IP, the only other ID that gets
			// past the check above.
			IsEtherDrive = node.NodeID == cliNodeIds.NODEID_EC || node.NodeID == cliNodeIds.NODEID_IP_NATIVE;
		}

		/// <summary>
		/// Lists the same three IDs the constructor accepts, as a new list on each read.
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
		{
			cliNodeIds.NODEID_EC, 
			cliNodeIds.NODEID_IP, 
			cliNodeIds.NODEID_IP_NATIVE
		};

		public bool IsEtherDrive { get; }

		/// <summary>
		/// Only sets the flag; there is nothing to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_disposed)
				return;

			m_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
