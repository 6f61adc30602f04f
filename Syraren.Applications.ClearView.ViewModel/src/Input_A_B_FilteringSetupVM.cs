/*
 * Backs an OK/Cancel dialog that edits the node's input A and input B parameters through shadow
 * view models. Edits stay in the shadows until OK commits both and sets DialogResult to true;
 * Cancel only sets DialogResult to false. HasFullAccess follows the node's access level through a
 * handler that Dispose removes.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Production.Logging;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class Input_A_B_FilteringSetupVM
        : ObservableObject, IRebindToActiveNode
    {
		#region Member Variables
		private readonly RelayCommand m_okCmd;
		private readonly RelayCommand m_cancelCmd;
		private bool? m_dialogResult;
		private readonly INodeAccessLevel m_nodeAccessLevel;
        #endregion

        #region Constructors
        public Input_A_B_FilteringSetupVM()
			: this( ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance )
		{ }
		public Input_A_B_FilteringSetupVM( INode node, IParamVMFactory paramViewModelFactory )
		{
			if ( node == null )
			{
				throw new ArgumentNullException( nameof( node ) );
			}

			// Commits before setting DialogResult, so the values are written before anything
			// watching DialogResult sees true.
			m_okCmd = new RelayCommand( () =>
			{
				SaveChanges();
				DialogResult = true;
			} );
			m_cancelCmd = new RelayCommand( () =>
			{
				DialogResult = false;
			} );

			(var inputAResult, InputA) = paramViewModelFactory.TryCreateShadow( node, ParameterKeys.ISL_ParamInputA );
			(var inputBResult, InputB) = paramViewModelFactory.TryCreateShadow( node, ParameterKeys.ISL_ParamInputB );
			
			m_nodeAccessLevel = node.NodeAccessLevel;
			m_nodeAccessLevel.AccessLevelChanged.AddHandler( AccessLevelChanged );
		}
		#endregion

		#region Properties and Events
		private void AccessLevelChanged( object s, EventArgs e )
		{
			OnPropertyChanged( nameof( HasFullAccess ) );
		}

		/// <summary>
		/// Re-announced on each access level change; true at Full or any higher level.
		/// </summary>
		public bool HasFullAccess => m_nodeAccessLevel.Current >= EAccessLevel.Full;

		public IParamShadowVM InputA { get; }
		public IParamShadowVM InputB { get; }

		#endregion

		#region Methods

		public void SaveChanges()
		{
			InputA.CommitValue();
			InputB.CommitValue();
		}

		/// <summary>
		/// Both commands read as null after disposal, so bindings get no disposed command to
		/// invoke.
		/// </summary>
		public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;
		public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;
		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty( ref m_dialogResult, value );
		}

		protected override void Dispose( bool disposing )
		{
			if ( !IsDisposed )
			{
				base.Dispose( disposing );
				if ( disposing )
				{
					// The handler is removed here so the node's access level no longer calls into
					// this object.
					m_nodeAccessLevel.AccessLevelChanged.RemoveHandler( AccessLevelChanged );
					InputA.Dispose();
					InputB.Dispose();
					m_okCmd.Dispose();
					m_cancelCmd.Dispose();
				}
			}
		}

		#endregion
	}
}
