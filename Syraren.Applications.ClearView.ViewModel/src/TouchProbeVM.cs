/*
 * Builds the view model for one drive's touch probe screen. The constructor checks whether the
 * node is a fieldbus node or a native node, looks up each probe parameter and each named bit of
 * the probe status, and wraps whatever it finds through the parameter and field factories.
 * Anything the node lacks becomes a labelled empty placeholder, so every property gets a value.
 * All properties are read-only and fixed once construction ends, so showing another node takes a
 * new instance. Dispose releases every wrapper once, and a flag makes repeated calls do nothing.
 */
using System;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.ComponentModel;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Field;


namespace Syraren.Applications.ClearView.ViewModel
{
	/// <summary>
	/// VM for the Touch Probe tab. Defines the individual 
	/// touch probe parameters that can be modified *per node*.
	/// </summary>
	public class TouchProbeVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		#region Fields

		/// <summary>
		/// Becomes true after the first Dispose call, so later calls skip releasing the wrappers
		/// again.
		/// </summary>
		private bool m_disposed = false;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs the Touch Probe VM using the current active node.
		/// </summary>
		public TouchProbeVM()
			: this( ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance )
		{
		}

		/// <summary>
		/// Constructs the Touch Probe VM to refer to the node's settings.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="paramVmFactory"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public TouchProbeVM( INode node, IParamVMFactory paramVmFactory )
		{
			// The node's runtime type picks the lookup style: fieldbus nodes address parameters by
			// an object index plus a subindex, and native nodes use a parameter key. Each lookup
			// has its own placeholder fallback, so one missing object never stops the others from
			// being wrapped.
			if( node is IEcNode ecNode )
			{
				// Only this branch can fill the second probe's values, counts and status bits, so
				// the view can use this flag to tell the two cases apart.
				IsEtherCAT = true;

				// Every fieldbus lookup uses the same subindex. On a failed lookup the row becomes
				// a ParamEmptyVM that carries its label. For example, a drive without the function
				// object shows an empty "Touch Probe Function" row, and the remaining lookups
				// still run.
				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbeFunction, IECC.SubIndex.Value, out IEcParameterBase tpf ) )
					TouchProbeFunction = paramVmFactory.Create( ecNode, tpf );
				else
					TouchProbeFunction = new ParamEmptyVM( "Touch Probe Function" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, out IEcParameterBase tps ) )
					TouchProbeStatus = paramVmFactory.Create( ecNode, tps );
				else
					TouchProbeStatus = new ParamEmptyVM( "Touch Probe Status" );

				// The positive and negative edge positions of each probe are separate objects, so
				// a drive that holds only one of them still shows the other as a placeholder.
				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe1PositiveVal, IECC.SubIndex.Value, out IEcParameterBase tp1pos ) )
					TouchProbe1PosVal = paramVmFactory.Create( ecNode, tp1pos );
				else
					TouchProbe1PosVal = new ParamEmptyVM( "Touch Probe 1 Positive" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe1NegativeVal, IECC.SubIndex.Value, out IEcParameterBase tp1neg ) )
					TouchProbe1NegVal = paramVmFactory.Create( ecNode, tp1neg );
				else
					TouchProbe1NegVal = new ParamEmptyVM( "Touch Probe 1 Negative" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe2PositiveVal, IECC.SubIndex.Value, out IEcParameterBase tp2pos ) )
					TouchProbe2PosVal = paramVmFactory.Create( ecNode, tp2pos );
				else
					TouchProbe2PosVal = new ParamEmptyVM( "Touch Probe 2 Positive" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe2NegativeVal, IECC.SubIndex.Value, out IEcParameterBase tp2neg ) )
					TouchProbe2NegVal = paramVmFactory.Create( ecNode, tp2neg );
				else
					TouchProbe2NegVal = new ParamEmptyVM( "Touch Probe 2 Negative" );

				// The edge counts follow the same pattern, one object per probe and edge, each
				// with its own fallback label.
				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe1PosCnt, IECC.SubIndex.Value, out IEcParameterBase tp1PosCnt ) )
					TouchProbe1PosCnt = paramVmFactory.Create( ecNode, tp1PosCnt );
				else
					TouchProbe1PosCnt = new ParamEmptyVM( "Touch Probe 1 Positive Count" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe1NegCnt, IECC.SubIndex.Value, out IEcParameterBase tp1NegCnt ) )
					TouchProbe1NegCnt = paramVmFactory.Create( ecNode, tp1NegCnt );
				else
					TouchProbe1NegCnt = new ParamEmptyVM( "Touch Probe 1 Negative Count" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe2PosCnt, IECC.SubIndex.Value, out IEcParameterBase tp2PosCnt ) )
					TouchProbe2PosCnt = paramVmFactory.Create( ecNode, tp2PosCnt );
				else
					TouchProbe2PosCnt = new ParamEmptyVM( "Touch Probe 2 Positive Count" );

				if( ecNode.TryGetParamBase( ( uint )IECC.PA.TouchProbe2NegCnt, IECC.SubIndex.Value, out IEcParameterBase tp2NegCnt ) )
					TouchProbe2NegCnt = paramVmFactory.Create( ecNode, tp2NegCnt );
				else
					TouchProbe2NegCnt = new ParamEmptyVM( "Touch Probe 2 Negative Count" );


				// Status bits are found by name inside the status object rather than as separate
				// parameters. These lookups do not depend on whether the whole status parameter
				// was found above. They go through FieldVMFactory.Instance directly, so only the
				// parameter wrappers come from the factory passed in.
				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP1 Enabled", out var f1 ) )
					TpStatus1Enabled = FieldVMFactory.Instance.Create( f1 );
				else
					TpStatus1Enabled = new ParamEmptyVM( "Touch Probe Status 1 Enabled" );

				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP1 Pos Edge Stored", out var f2 ) )
					TpStatus1PosEdgeStored = FieldVMFactory.Instance.Create( f2 );
				else
					TpStatus1PosEdgeStored = new ParamEmptyVM( "Touch Probe Status 1 Pos Edge Stored" );

				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP1 Neg Edge Stored", out var f3 ) )
					TpStatus1NegEdgeStored = FieldVMFactory.Instance.Create( f3 );
				else
					TpStatus1NegEdgeStored = new ParamEmptyVM( "Touch Probe Status 1 Neg Edge Stored" );

				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP1 Signal State", out var f4 ) )
					TpStatus1SignalState = FieldVMFactory.Instance.Create( f4 );
				else
					TpStatus1SignalState = new ParamEmptyVM( "Touch Probe Status 1 Signal State" );

				// The second probe's bits come from the same status object under their own names,
				// and each one falls back on its own.
				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP2 Enabled", out var f5 ) )
					TpStatus2Enabled = FieldVMFactory.Instance.Create( f5 );
				else
					TpStatus2Enabled = new ParamEmptyVM( "Touch Probe Status 2 Enabled" );

				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP2 Pos Edge Stored", out var f6 ) )
					TpStatus2PosEdgeStored = FieldVMFactory.Instance.Create( f6 );
				else
					TpStatus2PosEdgeStored = new ParamEmptyVM( "Touch Probe Status 2 Pos Edge Stored" );

				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP2 Neg Edge Stored", out var f7 ) )
					TpStatus2NegEdgeStored = FieldVMFactory.Instance.Create( f7 );
				else
					TpStatus2NegEdgeStored = new ParamEmptyVM( "Touch Probe Status 2 Neg Edge Stored" );

				if( ecNode.TryGetField( ( uint )IECC.PA.TouchProbeStatus, IECC.SubIndex.Value, "TP2 Signal State", out var f8 ) )
					TpStatus2SignalState = FieldVMFactory.Instance.Create( f8 );
				else
					TpStatus2SignalState = new ParamEmptyVM( "Touch Probe Status 2 Signal State" );

			}
			else if( node is IIpNativeNode ipNativeNode )
			{
				// The native branch fills only the first probe from the drive. The second probe's
				// properties get placeholders below without any lookup.
				IsEtherCAT = false;

				// Native parameters are wrapped with the long name display format. The fieldbus
				// branch leaves that choice to the factory's default.
				if( ipNativeNode.TryGetParamBase( ParameterKeys.TouchProbeFunction, out INodeParameterBase pbTpF ) )
					TouchProbeFunction = paramVmFactory.Create( ipNativeNode, pbTpF,
						nameFormat: ParamNameFormat.DisplayLong );
				else
					TouchProbeFunction = new ParamEmptyVM( "Touch Probe Function" );

				if( ipNativeNode.TryGetParamBase( ParameterKeys.TouchProbeStatus, out INodeParameterBase pbTpS ) )
					TouchProbeStatus = paramVmFactory.Create( ipNativeNode, pbTpS,
						nameFormat: ParamNameFormat.DisplayLong );
				else
					TouchProbeStatus = new ParamEmptyVM( "Touch Probe Status" );

				if( ipNativeNode.TryGetParamBase( ParameterKeys.TouchProbe1PositiveVal, out INodeParameterBase pbTp1Pos ) )
					TouchProbe1PosVal = paramVmFactory.Create( ipNativeNode, pbTp1Pos,
						nameFormat: ParamNameFormat.DisplayLong );
				else
					TouchProbe1PosVal = new ParamEmptyVM( "Touch Probe 1 Positive" );

				if( ipNativeNode.TryGetParamBase( ParameterKeys.TouchProbe1NegativeVal, out INodeParameterBase pbTp1Neg ) )
					TouchProbe1NegVal = paramVmFactory.Create( ipNativeNode, pbTp1Neg,
						nameFormat: ParamNameFormat.DisplayLong );
				else
					TouchProbe1NegVal = new ParamEmptyVM( "Touch Probe 1 Negative" );

				if( ipNativeNode.TryGetParamBase( ParameterKeys.TouchProbe1PosCnt, out INodeParameterBase pbTp1PosCnt ) )
					TouchProbe1PosCnt = paramVmFactory.Create( ipNativeNode, pbTp1PosCnt, nameFormat: ParamNameFormat.DisplayLong );
				else
					TouchProbe1PosCnt = new ParamEmptyVM( "Touch Probe 1 Positive Count" );

				if( ipNativeNode.TryGetParamBase( ParameterKeys.TouchProbe1NegCnt, out INodeParameterBase pbTp1NegCnt ) )
					TouchProbe1NegCnt = paramVmFactory.Create( ipNativeNode, pbTp1NegCnt, nameFormat: ParamNameFormat.DisplayLong );
				else
					TouchProbe1NegCnt = new ParamEmptyVM( "Touch Probe 1 Negative Count" );

				// The bit names match the fieldbus branch, so the view binds the same properties
				// whichever link the drive uses.
				if( ipNativeNode.TryGetField( ParameterKeys.TouchProbeStatus, "TP1 Enabled", out var f1 ) )
					TpStatus1Enabled = FieldVMFactory.Instance.Create( f1 );
				else
					TpStatus1Enabled = new ParamEmptyVM( "Touch Probe Status 1 Enabled" );

				if( ipNativeNode.TryGetField( ParameterKeys.TouchProbeStatus, "TP1 Pos Edge Stored", out var f2 ) )
					TpStatus1PosEdgeStored = FieldVMFactory.Instance.Create( f2 );
				else
					TpStatus1PosEdgeStored = new ParamEmptyVM( "Touch Probe Status 1 Pos Edge Stored" );
				
				if( ipNativeNode.TryGetField( ParameterKeys.TouchProbeStatus, "TP1 Neg Edge Stored", out var f3 ) )
					TpStatus1NegEdgeStored = FieldVMFactory.Instance.Create( f3 );
				else
					TpStatus1NegEdgeStored = new ParamEmptyVM( "Touch Probe Status 1 Neg Edge Stored" );

				if( ipNativeNode.TryGetField( ParameterKeys.TouchProbeStatus, "TP1 Signal State", out var f4 ) )
					TpStatus1SignalState = FieldVMFactory.Instance.Create( f4 );
				else
					TpStatus1SignalState = new ParamEmptyVM( "Touch Probe Status 1 Signal State" );

				//These touch probes are unsupported in this integration
				TouchProbe2PosVal = new ParamEmptyVM( "Touch Probe 2 Positive" );
				// No lookup is attempted, so on a native node these rows are always empty
				// placeholders, whatever parameters the node has.
				TouchProbe2NegVal = new ParamEmptyVM( "Touch Probe 2 Negative" );
				TouchProbe2PosCnt = new ParamEmptyVM( "Touch Probe 2 Positive Count" );
				TouchProbe2NegCnt = new ParamEmptyVM( "Touch Probe 2 Negative Count" );

				// The second probe's status bits are likewise always placeholders here, which
				// keeps every property assigned before the constructor returns.
				TpStatus2Enabled = new ParamEmptyVM( "Touch Probe Status 2 Enabled" );
				TpStatus2PosEdgeStored = new ParamEmptyVM( "Touch Probe Status 2 Pos Edge Stored" );
				TpStatus2NegEdgeStored = new ParamEmptyVM( "Touch Probe Status 2 Neg Edge Stored" );
				TpStatus2SignalState = new ParamEmptyVM( "Touch Probe Status 2 Signal State" );
			}
			else
				throw new ArgumentNullException( nameof( node ) );
		}

		#endregion

		#region Properties

		/// <summary>
		/// Builds a new two-entry list of drive identifiers on every read, and nothing in this
		/// class consults it.
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
																new List<cliNodeIds>
																{
																	cliNodeIds.NODEID_EC,
																	cliNodeIds.NODEID_IP_NATIVE,
																};

		/// <summary>
		/// Set once in the constructor: true for fieldbus nodes and false for native nodes.
		/// </summary>
		public bool IsEtherCAT { get; }

		public IParameterVM TouchProbeFunction { get; }
		/// <summary>
		/// Holds the whole status parameter, while the TpStatus properties below expose single
		/// named bits of that same object.
		/// </summary>
		public IParameterVM TouchProbeStatus { get; }
		public IParameterVM TouchProbe1PosVal { get; }
		public IParameterVM TouchProbe1NegVal { get; }
		public IParameterVM TouchProbe2PosVal { get; }
		public IParameterVM TouchProbe2NegVal { get; }
		public IParameterVM TouchProbe1PosCnt { get; }
		public IParameterVM TouchProbe1NegCnt { get; }
		public IParameterVM TouchProbe2PosCnt { get; }
		public IParameterVM TouchProbe2NegCnt { get; }

		/// <summary>
		/// ParamEmptyVM fills these too when a bit is missing, so it has to serve as an IFieldVM as
		/// well as an IParameterVM.
		/// </summary>
		public IFieldVM TpStatus1Enabled { get; }
		public IFieldVM TpStatus1PosEdgeStored { get; }
		public IFieldVM TpStatus1NegEdgeStored { get; }
		public IFieldVM TpStatus1SignalState { get; }
		public IFieldVM TpStatus2Enabled { get; }
		public IFieldVM TpStatus2PosEdgeStored { get; }
		public IFieldVM TpStatus2NegEdgeStored { get; }
		public IFieldVM TpStatus2SignalState { get; }

		#endregion

		#region Disposal

		/// <summary>
		/// Follows the usual dispose pattern. With disposing true, every wrapper is released,
		/// whether it is real or a placeholder. With false, only the flag is set and no other
		/// object is touched.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if( !m_disposed )
			{
				if( disposing )
				{
					// Both constructor branches assign all eighteen properties, so every property
					// called here has been set. The order matches the property declarations.
					TouchProbeFunction.Dispose();
					TouchProbeStatus.Dispose();
					TouchProbe1PosVal.Dispose();
					TouchProbe1NegVal.Dispose();
					TouchProbe2PosVal.Dispose();
					TouchProbe2NegVal.Dispose();
					TouchProbe1PosCnt.Dispose();
					TouchProbe1NegCnt.Dispose();
					TouchProbe2PosCnt.Dispose();
					TouchProbe2NegCnt.Dispose();

					// The bit wrappers come from a different factory than the parameters, but they
					// are released the same way.
					TpStatus1Enabled.Dispose();
					TpStatus1PosEdgeStored.Dispose();
					TpStatus1NegEdgeStored.Dispose();
					TpStatus1SignalState.Dispose();
					TpStatus2Enabled.Dispose();
					TpStatus2PosEdgeStored.Dispose();
					TpStatus2NegEdgeStored.Dispose();
					TpStatus2SignalState.Dispose();
				}

				// Set outside the disposing check, so any second call, with either argument, falls
				// through without releasing anything.
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			// Passes true because this is an explicit call from code. It then tells the runtime to
			// skip finalizing this object, since its cleanup is already done.
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		#endregion
	}
}
