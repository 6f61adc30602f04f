/*
 * Builds view models for a node's foldback and move-done settings, for nodes on platform E only.
 * It combines a status-field view model and parameter view models from the injected factories with
 * four homing in-range EtherCAT parameters. Those four are mandatory and are looked up before any
 * view model is created, so a missing one throws with nothing yet to dispose. Dispose releases all
 * seven view models.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Production.Logging;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class MoveFoldbackVM
        : ObservableObject, IRebindToActiveNode
    {
		#region Member Variables
        #endregion

        #region Constructors
        public MoveFoldbackVM()
			: this( ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance, ParamVMFactory.Instance )
		{ }
		public MoveFoldbackVM( INode node, IFieldVMFactory fieldViewModelFactory, IParamVMFactory paramViewModelFactory )
		{
			// A null node, or a node on any platform other than E, is rejected.
			if ( node == null || node.HardwarePlatform != cliMNOptionReg._hwPlatforms.E )
			{
				throw new ArgumentNullException( nameof( node ) );
			}

			// The || chain stops at the first missing parameter and throws, so reaching the next
			// statement means all four out variables hold parameters.
			if (!node.TryGetParam( ParameterKeys.ET_HomingInRangeWindow, 0, out IEcParameter<double> inRangeWindowParam ) ||
				!node.TryGetParam( ParameterKeys.ET_HomingInRangeWindowTime, 0, out IEcParameter<double> inRangeWindowTimeParam ) ||
				!node.TryGetParam( ParameterKeys.ET_HomingInRangeVelocity, 0, out IEcParameter<double> inRangeVelocityParam ) ||
				!node.TryGetParam( ParameterKeys.ET_HomingInRangeVelocityTime, 0, out IEcParameter<double> inRangeVelocityTimeParam ) )
				throw new Exception( "Required parameters are not present" );
			
			(var foldbackEnableResult, FoldbackEnabled) = fieldViewModelFactory.TryCreate( node, ParameterKeys.StatusRT, "FoldbackMoveDone" );
			(var foldbackResult, Foldback) = paramViewModelFactory.TryCreate( node, ParameterKeys.FoldbackMoveVI, units: "Torque", message: "% of Peak Rated Torque", messagePopUp: "% of Peak Rated Torque" );
			(var moveDoneTimeResult, MoveDoneTime) = paramViewModelFactory.TryCreate( node, ParameterKeys.MoveDoneTc, ParamNameFormatEnum.Long, null, "Move Done Verify Time" );
			// The EtherCAT in-range view models come from the shared EcParamVmFactory instance,
			// not from the injected factories.
			InRangeWindow = EcParamVmFactory.Instance.Create( node, inRangeWindowParam );
			InRangeWindowTime = EcParamVmFactory.Instance.Create( node, inRangeWindowTimeParam );
			InRangeVelocity = EcParamVmFactory.Instance.Create( node, inRangeVelocityParam );
			InRangeVelocityTime = EcParamVmFactory.Instance.Create( node, inRangeVelocityTimeParam );
		}
		#endregion

		#region Properties and Events
		/// <summary>
		/// Built from the FoldbackMoveDone field of the StatusRT parameter.
		/// </summary>
		public IFieldVM FoldbackEnabled { get; }
		/// <summary>
		/// Created with Torque units and a percent-of-peak-rated-torque label and pop-up message.
		/// </summary>
		public IParameterVM Foldback { get; }
        public IEcParameterVM InRangeWindow { get; }
        public IEcParameterVM InRangeWindowTime { get; }
        public IEcParameterVM InRangeVelocity { get; }
        public IEcParameterVM InRangeVelocityTime { get; }
        public IParameterVM MoveDoneTime { get; }
        #endregion

        #region Methods
        /// <summary>
        /// The IsDisposed check skips all work once the object reports itself disposed. Otherwise
        /// the base class is disposed first, then every property's view model.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if ( !IsDisposed )
			{
				base.Dispose( disposing );
				if ( disposing )
				{
                    FoldbackEnabled.Dispose();
                    Foldback.Dispose();
                    MoveDoneTime.Dispose();
                    InRangeWindow.Dispose();
                    InRangeWindowTime.Dispose();
                    InRangeVelocity.Dispose();
                    InRangeVelocityTime.Dispose();
                }
			}
		}
		#endregion
	}
}
