/*
 * Presents a node's following-error window and timeout as editable view models, and lets the user
 * switch the window's shutdown on or off. Turning shutdown off writes uint.MaxValue into the
 * window. The last other window value is kept so that turning shutdown back on can restore it.
 * Change events from the window and from the command resolution parameter raise property
 * notifications, which keep the shutdown switch, the one-eighth-revolution figure and the
 * minimum-window warning current. Dispose removes the handlers added in the constructor.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Streamer;
using Syraren.Applications.ClearView.ViewModel.Drive.StreamerVM;
using Syraren.Applications.ClearView.ViewModel.Drive.StreamerVM.DataSources;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Parameter.WarningMessages;
using Syraren.Production.Logging;
using Syraren.Utilities.Extension;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class FollowingErrorVM
		: ObservableObject, IRebindToActiveNode
	{
		#region Member Variables

		/// <summary>
		/// Null when the node lacks the window parameter. Every use below is null-conditional, so
		/// the shutdown switch then reads true and ignores writes, and the warning reads false.
		/// </summary>
		private readonly IEcParameter<double> m_followingErrorWindow;
		private readonly IParameter<int> m_activeCmdRes;

		/// <summary>
		/// Value requested when shutdown is re-enabled. It never holds uint.MaxValue: the seed is
		/// an int divided by four, and UpdateCntsBeforeDisable skips the sentinel.
		/// </summary>
		private double m_windowValueBeforeDisabled;

		#endregion

		#region Constructors

		public FollowingErrorVM()
			: this( ClearView.Instance.NetworkTree.ActiveNode )
		{ }
		public FollowingErrorVM( INode node )
		{
			// Only nodes whose platform is E are accepted; a null node or any other platform
			// throws.
			if ( node == null || node.HardwarePlatform != cliMNOptionReg._hwPlatforms.E )
			{
				throw new ArgumentNullException( nameof( node ) );
			}
			// A missing window parameter yields a placeholder view model, so FollowingErrorWindow
			// is never null and Dispose can call it unguarded.
			if ( !node.TryGetParam( ParameterKeys.ET_FollowingErrWindow, 0, out m_followingErrorWindow ) )
			{
				FollowingErrorWindow = new EcParamEmptyVM( "Following Error Window (cnts)" );
			}
			else
			{
				FollowingErrorWindow = EcParamVmFactory.Instance.Create( node, m_followingErrorWindow );
			}
			if ( !node.TryGetParam( ParameterKeys.ET_FollowingErrTimeOut, 0, out var followingErrorTimeout ) )
			{
				FollowingErrorTimeOut = new EcParamEmptyVM("Following Error Time Out (ms)" );
			}
			else
			{
				FollowingErrorTimeOut = EcParamVmFactory.Instance.Create( node, followingErrorTimeout );
			}
			node.TryGetParam( ParameterKeys.AccelGenMoveRes, out m_activeCmdRes );
			// Seeds the restore value from the command resolution by integer division, so the
			// default 51200 gives 12800. The next call overwrites it if the window parameter
			// exists and is not at uint.MaxValue.
			m_windowValueBeforeDisabled = ( m_activeCmdRes?.Value ?? 51200 ) / 4;
			UpdateCntsBeforeDisable();
			m_activeCmdRes?.ValueChanged.AddHandler( ActiveCmdResChanged );
			m_followingErrorWindow?.ValueChanged.AddHandler( FollowingErrorWindowValueChanged );
		}

		private void FollowingErrorWindowValueChanged( object sender, Model.Events.ValueChangedEventArgs<byte[]> args )
		{
			UpdateCntsBeforeDisable();
			OnPropertyChanged( nameof( ShowMinFollowingErrorWindowWarning ) );
			OnPropertyChanged( nameof( ShutdownEnabled ) );
		}

		private void UpdateCntsBeforeDisable()
		{
			// uint.MaxValue marks shutdown as disabled, so it must not replace the remembered
			// value; otherwise re-enabling would write the sentinel back.
			if ( m_followingErrorWindow?.Value == uint.MaxValue )
				return;
			m_windowValueBeforeDisabled = m_followingErrorWindow?.Value ?? m_windowValueBeforeDisabled;
		}

		#endregion

		#region Properties and Events

		/// <summary>
		/// Setting true while disabled requests the remembered value, and setting true while
		/// enabled does nothing. Setting false requests uint.MaxValue. The getter reads the
		/// parameter's current value, and FollowingErrorWindowValueChanged announces the change.
		/// </summary>
		public bool ShutdownEnabled
		{
			get => m_followingErrorWindow?.Value != uint.MaxValue;
			set
			{
				if ( value && m_followingErrorWindow?.Value == uint.MaxValue )
					m_followingErrorWindow?.ValueSetRequest( m_windowValueBeforeDisabled );
				if ( !value )
					m_followingErrorWindow?.ValueSetRequest( uint.MaxValue );
			}
		}

		public IEcParameterVM FollowingErrorWindow { get; }

		public IEcParameterVM FollowingErrorTimeOut { get; }

		#endregion

		#region Methods

		private void ActiveCmdResChanged( object sender, EventArgs args )
		{
			OnPropertyChanged( nameof( OneEighthRev ) );
			OnPropertyChanged( nameof( ShowMinFollowingErrorWindowWarning ) );
		}

		/// <summary>
		/// One eighth of the command resolution by integer division, so 51200 gives 6400; the
		/// result is -1 when the resolution parameter is absent.
		/// </summary>
		public int OneEighthRev => m_activeCmdRes == null ? -1 : m_activeCmdRes.Value / 8;

		/// <summary>
		/// Compares the window with one eighth of the resolution. A disabled window at
		/// uint.MaxValue is above any int, so it never raises the warning.
		/// </summary>
		public bool ShowMinFollowingErrorWindowWarning => m_followingErrorWindow != null && m_followingErrorWindow.Value < OneEighthRev;

		protected override void Dispose( bool disposing )
		{
			if ( !IsDisposed )
			{
				base.Dispose( disposing );
				if ( disposing )
				{
					m_activeCmdRes?.ValueChanged.RemoveHandler( ActiveCmdResChanged );
					m_followingErrorWindow?.ValueChanged.RemoveHandler( FollowingErrorWindowValueChanged );
					FollowingErrorWindow.Dispose();
					FollowingErrorTimeOut.Dispose();
				}
			}
		}

		#endregion
	}
}
