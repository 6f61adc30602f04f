/*
 * Backs a dialog that edits three move-completion parameters of one node: the in-range window, the
 * in-range velocity and the move-done time. The constructor creates a shadow view model for each
 * parameter, and edits stay in those shadows until the OK command commits all three and sets
 * DialogResult to true. Cancel only sets DialogResult to false and commits nothing. HasFullAccess
 * is re-raised whenever the node's access level changes, and Dispose detaches that handler and
 * disposes the shadows.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class MoveStatusIndicatorsVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		private readonly IRelayCommand m_okCmd, m_cancelCmd;
		private bool? m_dialogResult;
		private readonly INodeAccessLevel m_accessLevel;
		private bool m_disposed;
		/// <summary>
		/// Binds to the network tree's active node and the shared parameter factory, so the dialog
		/// always edits whichever node is active when it opens.
		/// </summary>
		public MoveStatusIndicatorsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance) { }
		public MoveStatusIndicatorsVM(INode node, IParamVMFactory paramVmFactory)
		{
			if (node is null) throw new ArgumentNullException(nameof(node));
			// Commits before setting DialogResult, so anything reacting to DialogResult becoming
			// true already sees the saved values.
			m_okCmd = new RelayCommandWrapper(() =>
			{
				SaveChanges();
				DialogResult = true;
			});
			m_cancelCmd = new RelayCommandWrapper(()=>
			{
				DialogResult = false;
			});
			(_, InRangeWindow) = paramVmFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.InRangeWindow, ParamNameFormat.DisplayLong);
			(_, InRangeVelocity) = paramVmFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.InRangeVelocity, ParamNameFormat.DisplayLong);
			(_, MoveDoneTc) = paramVmFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.MoveDoneTc, ParamNameFormat.DisplayLong);
			// Kept so that Dispose can remove the same handler from the same access-level object.
			m_accessLevel = node.NodeAccessLevel;
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
		}

		/// <inheritdoc/>
		public System.Collections.Generic.IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new System.Collections.Generic.List<sFndCLIWrapper.cliNodeIds>()
		{
			sFndCLIWrapper.cliNodeIds.NODEID_CS,
			sFndCLIWrapper.cliNodeIds.NODEID_CP
		};

		private void Node_AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(HasFullAccess));
		}

		/// <summary>
		/// Any level below FullAccess yields false.
		/// </summary>
		public bool HasFullAccess => m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
        public IParamShadowVM InRangeWindow { get; }
		public IParamShadowVM InRangeVelocity { get; }
		public IParamShadowVM MoveDoneTc { get; }
		/// <summary>
		/// Writes each shadow's pending edit to the node; the OK command calls it, and callers can
		/// also call it directly.
		/// </summary>
		public void SaveChanges()
		{
			InRangeWindow.CommitValue();
			InRangeVelocity.CommitValue();
			MoveDoneTc.CommitValue();
		}
		/// <summary>
		/// Returns null once disposed, so bindings can no longer run a command whose shadows have
		/// been disposed.
		/// </summary>
		public IRelayCommand OkClick => (!m_disposed) ? m_okCmd : null;

		public IRelayCommand CancelClick => (!m_disposed) ? m_cancelCmd : null;

		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty(ref m_dialogResult, value);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The m_disposed guard makes a second Dispose call a no-op.
			if (!m_disposed)
			{
				if (disposing)
				{
					m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
					InRangeWindow.Dispose();
					InRangeVelocity.Dispose();
					MoveDoneTc.Dispose();
				}
				m_disposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
