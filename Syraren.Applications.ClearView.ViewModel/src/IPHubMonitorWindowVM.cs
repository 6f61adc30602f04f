/*
 * Builds the view model behind a diagnostic window for one hub node. The constructor rejects any
 * node that is not an IIpHubNode. It then wraps every hub-level and per-motor value in one of
 * three forms: a parameter view model from the injected factory, a ParamStatsVM built directly, or
 * a list of view models for the visible bits of a bit-field parameter. Seven relay commands send
 * keep-alive service commands to the node, each looked up by id only when it runs. The node's
 * access-level event drives HasFullAccess, and Dispose both releases every child view model built
 * here and removes that event handler.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
	/// <summary>
	/// Window to display instantaneous IP-Hub parameter data.
	/// </summary>
	public class IPHubMonitorWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		/// <summary>
		/// Set at the end of Dispose(bool), so a second Dispose call skips all the release work
		/// instead of disposing the children twice.
		/// </summary>
		private bool m_disposed;
		/// <summary>
		/// Kept after construction for two uses: HasFullAccess reads its access level, and Dispose
		/// detaches the access-level handler from it; the command lambdas capture the constructor's
		/// node argument instead, which is the same object.
		/// </summary>
		private readonly INode m_node;


		/// <summary>
		/// Lets the window be created with no arguments by binding to whatever node is currently
		/// active in the application's network tree and to the shared ParamVMFactory instance; if
		/// that active node is not a hub node, the chained constructor throws.
		/// </summary>
		public IPHubMonitorWindowVM()
			: this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
		{
		}

		/// <summary>
		/// Everything the window shows is created here, once, and the properties are get-only, so a
		/// view model never switches to another node; binding to a different node means building a
		/// new instance and disposing the old one.
		/// </summary>
		public IPHubMonitorWindowVM(INode node, IParamVMFactory paramVmFactory)
		{
			// The pattern test fails both for a null node and for a node of any other type, so
			// both cases reach the throw, and both surface as ArgumentNullException. On success
			// the same object is available as ipHubNode for the typed factory calls below.
			if (!(node is IIpHubNode ipHubNode))
			{
				throw new ArgumentNullException(nameof(node));
			}

			m_node = node;
			// Registered before any child view model is built; Dispose removes it with
			// RemoveHandler, so the subscription lasts until this object is disposed.
			m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

			// Pull out params for display
			{

				// Option Register
				(_, OptionReg) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.OptionRegister,
						nameFormat: ParamNameFormat.DisplayLong);

				// [Info] Motor RPI
				(_, MotorRPI) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_NET_MOTOR_RPI,
						nameFormat: ParamNameFormat.DisplayShort);

				// [Info] Baud Rate
				(_, BaudRate) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_NET_MAIN_BAUDRATE,
						nameFormat: ParamNameFormat.DisplayLong);

				// Keep-alive Timeout
				(_, KeepAliveTimeout) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_KATIMEOUT,
						nameFormat: ParamNameFormat.DisplayLong);

				// Cycles per Interrupt
				(_, CyclesPerInterrupt) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PNID_MONITOR__CYCLESPERINT,
						nameFormat: ParamNameFormat.DisplayLong);

				// Isr Overruns
				(_, IsrOverruns) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PNID_MONITOR__ISR_OVERRUN_COUNTER,
						nameFormat: ParamNameFormat.DisplayLong);

				// Packet Info
				(_, IPHubPacketInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_PKTINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Isr Max Cycles
				IsrMaxCycles = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_ISRMAXCYCLES,
					label: string.Empty);

				// FG Time
				FgTime = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PNID_MONITOR__FG_TIME,
					label: string.Empty);

				// IO MPI Avg
				(_, IoMpiMeas) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_IOMPIMEAS,
						nameFormat: ParamNameFormat.DisplayLong);

				// IO MPI Std Dev
				(_, IoMpiStdDev) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_IOMPISTDDEV,
						nameFormat: ParamNameFormat.DisplayLong);

				// IO MPI Min
				(_, IoMpiMin) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_IOMPIMIN,
						nameFormat: ParamNameFormat.DisplayLong);

				// IO MPI Max
				(_, IoMpiMax) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_IOMPIMAX,
						nameFormat: ParamNameFormat.DisplayLong);

				// Ethernet Errors
				EthernetErrInfoFields = new List<IFieldVM>();
				// Each bit-field block follows one pattern: the list is created first and stays
				// empty when the node has no such parameter, so the view and Dispose can iterate
				// it without a null check. In this block no whole-parameter view model is made for
				// the Ethernet error info, only the per-bit list.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_ETHERNETERRINFO,
					bitField: out IBitFieldParam ethernetStatusBitFieldParam))
				{
					// Fields are taken in the order GetAllFields returns them, and that order is
					// the display order of the bits.
					foreach (IParamField field in ethernetStatusBitFieldParam.GetAllFields())
					{
						// Hidden fields are skipped, so the list can be shorter than the number of
						// fields in the parameter. For example, a parameter with eight fields of
						// which two are not visible yields six field view models.
						if (field.Visible)
						{
							// Field view models come from the FieldVMFactory singleton rather than
							// the injected factory, so only the parameter view models follow the
							// factory passed to the constructor.
							EthernetErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Packet Info
				IPHubPacketInfoFields = new List<IFieldVM>();
				// PK_IPHUB_PKTINFO was already wrapped whole as IPHubPacketInfo above; here the
				// same parameter is split into its visible bits. This lets the window show the raw
				// value and the individual flags side by side, and Dispose releases both.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_PKTINFO,
					bitField: out IBitFieldParam ipHubPktInfoBitFieldParam))
				{
					foreach (IParamField field in ipHubPktInfoBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							IPHubPacketInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}


				// Reset Isr Info
				ResetIsrInfoCommand = new RelayCommandWrapper(
					() =>
					{
						// Every command is resolved from the node's command factory each time it
						// is executed, not at construction. All seven commands share the
						// CK_IPHUB_KEEPALIVE key and differ only in the command id passed here.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_RESET_ISR_INFO);
						// When the factory returns no command for this key and id, the
						// null-conditional call makes the button do nothing and report nothing.
						command?.Execute();
					});

				// Force Drives Offline
				ForceMotorsOfflineCommand = new RelayCommandWrapper(
					() =>
					{
						// Same key as the other service commands, with the id that forces the
						// attached drives offline.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_FORCE_DRIVES_OFFLINE);
						command?.Execute();
					});

				// Enable Test Mode
				EnableTestModeCommand = new RelayCommandWrapper(
					() =>
					{
						// Same lookup, with the id that enables test mode on the hub.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_ENABLE_TEST_MODE);
						command?.Execute();
					});

				// Modify Rx Data
				SabatogeModifyRxCommand = new RelayCommandWrapper(
					() =>
					{
						// The four Sabatoge commands form a grid of modify or drop, crossed with
						// the receive or transmit direction. This one uses the modify-receive id,
						// and each of them sends just its single id with no arguments.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_SABOTAGE_MODIFY_RX);
						command?.Execute();
					});

				// Modify Tx Data
				SabatogeModifyTxCommand = new RelayCommandWrapper(
					() =>
					{
						// Modify-transmit variant of the same keep-alive command.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_SABOTAGE_MODIFY_TX);
						command?.Execute();
					});

				// Drop Rx Data
				SabatogeDropRxCommand = new RelayCommandWrapper(
					() =>
					{
						// Drop-receive variant of the same keep-alive command.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_SABOTAGE_DROP_RX);
						command?.Execute();
					});

				// Drop Tx Data
				SabatogeDropTxCommand = new RelayCommandWrapper(
					() =>
					{
						// Drop-transmit variant; like the others, it does nothing when the lookup
						// yields no command.
						INodeCommand command = node.CommandFactory.TryGetCommand(
							CommandKey.CK_IPHUB_KEEPALIVE,
							CommandIds.IPHUB_KEEPALIVE_SABOTAGE_DROP_TX);
						command?.Execute();
					});
			}

			// Motor 0
			{
				
				// Error Recovery Enabled
				if(node.TryGetBitFieldParam(
					key: ParameterKeys.kErrorRecoveryStatus,
					bitField: out IBitFieldParam errorRecoveryLoopConfigParam)
					&& errorRecoveryLoopConfigParam.TryGetField("M0RecoveryEnabled",
						   out IParamField m0ErrorRecoveryEnabledField)
					&& errorRecoveryLoopConfigParam.TryGetField("M1RecoveryEnabled",
						   out IParamField m1ErrorRecoveryEnabledField)
					&& errorRecoveryLoopConfigParam.TryGetField("M2RecoveryEnabled",
						   out IParamField m2ErrorRecoveryEnabledField)
					&& errorRecoveryLoopConfigParam.TryGetField("M3RecoveryEnabled",
						   out IParamField m3ErrorRecoveryEnabledField))
				{
					// Reached only when the recovery status parameter exists and all four named
					// fields are found. Because the condition short-circuits, a single missing field
					// leaves all four ErrorRecoveryEnabled properties null, which is why Dispose
					// calls them with ?. while it calls the other members directly.
					M0ErrorRecoveryEnabled =
						FieldVMFactory.Instance.Create(m0ErrorRecoveryEnabledField);
					// The recovery flags for motors 1 to 3 are set here, inside the Motor 0 block,
					// because all four come from the one shared recovery status register; the later
					// motor blocks do not touch them.
					M1ErrorRecoveryEnabled =
						FieldVMFactory.Instance.Create(m1ErrorRecoveryEnabledField);
					M2ErrorRecoveryEnabled =
						FieldVMFactory.Instance.Create(m2ErrorRecoveryEnabledField);
					M3ErrorRecoveryEnabled =
						FieldVMFactory.Instance.Create(m3ErrorRecoveryEnabledField);
				}
				// Motor 0 BaudRate
				(_, M0BaudRate) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0BAUDRATE,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 0 Comm Error Info
				(_, M0CommErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0COMMERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 0 Recieve Info
				(_, M0RecvInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0RECVINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 0 Send Info
				(_, M0SendInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0SENDINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 0 Serial Error Info
				(_, M0SerialErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0SERIALERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Rx Counter
				(_, M0ErrorRecoveryRxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0ERRRECRXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Tx Counter
				(_, M0ErrorRecoveryTxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M0ERRRECTXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				//Motor 0 Tx Utilization
				M0TxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M0TXUTIL_MAX,
					label: "Tx Max Channel Utilization (%)");

				//Motor 0 Rx Utilization
				M0RxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M0RXUTIL_MAX,
					label: "Rx Max Channel Utilization (%)");

				// Motor 0 Update Time
				M0UpdateTime = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M0UPDATETIME,
					label: string.Empty);

				// Motor 0 Send Q Max
				M0SendQueueMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M0SENDQMAX,
					label: string.Empty);

				// Motor 0 Recv Q Low Max
				M0RecvQueueLowMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M0RECVQLOWMAX,
					label: string.Empty);

				// Motor 0 Recv Q High Max
				M0RecvQueueHighMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M0RECVQHIGHMAX,
					label: string.Empty);

				// Motor 0 Comm Error Info bits
				M0CommErrInfoFields = new List<IFieldVM>();
				// As with packet info, each of the four per-motor info parameters appears twice:
				// once as a whole-parameter view model (M0CommErrInfo) and once as the list of its
				// visible bits built from the same key.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M0COMMERRINFO,
					bitField: out IBitFieldParam m0CommErroringBitFieldParam))
				{
					foreach (IParamField field in m0CommErroringBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M0CommErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 0 Recv Info bits
				M0RecvInfoFields = new List<IFieldVM>();
				// Receive info bits for motor 0; the list stays empty when the parameter is
				// absent.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M0RECVINFO,
					bitField: out IBitFieldParam m0RecvBitFieldParam))
				{
					foreach (IParamField field in m0RecvBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M0RecvInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 0 Send Info bits
				M0SendInfoFields = new List<IFieldVM>();
				// Send info bits for motor 0, built the same way.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M0SENDINFO,
					bitField: out IBitFieldParam m0SendBitFieldParam))
				{
					foreach (IParamField field in m0SendBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M0SendInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 0 Serial Error Info bits
				M0SerialErrInfoFields = new List<IFieldVM>();
				// Serial error info bits for motor 0, the last of its four bit lists.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M0SERIALERRINFO,
					bitField: out IBitFieldParam m0SerialBitFieldParam))
				{
					foreach (IParamField field in m0SerialBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M0SerialErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}
			}

			// Motor 1
			{
				
				// Motor 1 BaudRate
				(_,M1BaudRate) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1BAUDRATE,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 1 Comm Error Info
				(_,M1CommErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1COMMERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 1 Recieve Info
				(_,M1RecvInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1RECVINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 1 Send Info
				(_,M1SendInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1SENDINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 1 Serial Error Info
				(_,M1SerialErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1SERIALERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Rx Counter
				(_, M1ErrorRecoveryRxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1ERRRECRXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Tx Counter
				(_, M1ErrorRecoveryTxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M1ERRRECTXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				//Motor 1 Tx Utilization
				M1TxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M1TXUTIL_MAX,
					label: "Tx Max Channel Utilization (%)");

				//Motor 1 Rx Utilization
				M1RxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M1RXUTIL_MAX,
					label: "Rx Max Channel Utilization (%)");

				// Motor 1 Update Time
				M1UpdateTime = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M1UPDATETIME,
					label: "Maximum RPI Time (us)");

				// Motor 1 Send Q Max
				M1SendQueueMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M1SENDQMAX,
					label: string.Empty);

				// Motor 1 Recv Q Low Max
				M1RecvQueueLowMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M1RECVQLOWMAX,
					label: string.Empty);

				// Motor 1 Recv Q High Max
				M1RecvQueueHighMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M1RECVQHIGHMAX,
					label: string.Empty);

				// Motor 1 Comm Error Info bits
				M1CommErrInfoFields = new List<IFieldVM>();
				// Motor 1 repeats the Motor 0 block with the M1 keys, except for two things: its
				// recovery flag was already set in the Motor 0 block, and M1UpdateTime carries the
				// display name "Maximum RPI Time (us)" where M0UpdateTime is given an empty one.
				// When adding a value for one motor, the matching lines in all four blocks and in
				// all four Dispose blocks need the same change.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M1COMMERRINFO,
					bitField: out IBitFieldParam m1CommErroringBitFieldParam))
				{
					foreach (IParamField field in m1CommErroringBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M1CommErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 1 Recv Info bits
				M1RecvInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M1RECVINFO,
					bitField: out IBitFieldParam m1RecvBitFieldParam))
				{
					foreach (IParamField field in m1RecvBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M1RecvInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 1 Send Info bits
				M1SendInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M1SENDINFO,
					bitField: out IBitFieldParam m1SendBitFieldParam))
				{
					foreach (IParamField field in m1SendBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M1SendInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 1 Serial Error Info bits
				M1SerialErrInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M1SERIALERRINFO,
					bitField: out IBitFieldParam m1SerialBitFieldParam))
				{
					foreach (IParamField field in m1SerialBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M1SerialErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}
			}
			// Motor 2
			{
				
				// Motor 2 BaudRate
				(_,M2BaudRate) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2BAUDRATE,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 2 Comm Error Info
				(_,M2CommErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2COMMERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 2 Recieve Info
				(_,M2RecvInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2RECVINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 2 Send Info
				(_,M2SendInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2SENDINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 2 Serial Error Info
				(_,M2SerialErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2SERIALERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Rx Counter
				(_, M2ErrorRecoveryRxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2ERRRECRXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Tx Counter
				(_, M2ErrorRecoveryTxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M2ERRRECTXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				//Motor 2 Tx Utilization
				M2TxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M2TXUTIL_MAX,
					label: "Tx Max Channel Utilization (%)");

				//Motor 2 Rx Utilization
				M2RxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M2RXUTIL_MAX,
					label: "Rx Max Channel Utilization (%)");

				// Motor 2 Update Time
				M2UpdateTime = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M2UPDATETIME,
					label: "Maximum RPI Time (us)");

				// Motor 2 Send Q Max
				M2SendQueueMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M2SENDQMAX,
					label: string.Empty);

				// Motor 2 Recv Q Low Max
				M2RecvQueueLowMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M2RECVQLOWMAX,
					label: string.Empty);

				// Motor 2 Recv Q High Max
				M2RecvQueueHighMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M2RECVQHIGHMAX,
					label: string.Empty);

				// Motor 2 Comm Error Info bits
				M2CommErrInfoFields = new List<IFieldVM>();
				// Motor 2 follows the Motor 1 layout with the M2 keys, including the named
				// update-time statistic.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M2COMMERRINFO,
					bitField: out IBitFieldParam m2CommErroringBitFieldParam))
				{
					foreach (IParamField field in m2CommErroringBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M2CommErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 2 Recv Info bits
				M2RecvInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M2RECVINFO,
					bitField: out IBitFieldParam m2RecvBitFieldParam))
				{
					foreach (IParamField field in m2RecvBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M2RecvInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 2 Send Info bits
				M2SendInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M2SENDINFO,
					bitField: out IBitFieldParam m2SendBitFieldParam))
				{
					foreach (IParamField field in m2SendBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M2SendInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 2 Serial Error Info bits
				M2SerialErrInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M2SERIALERRINFO,
					bitField: out IBitFieldParam m2SerialBitFieldParam))
				{
					foreach (IParamField field in m2SerialBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M2SerialErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}
			}

			// Motor 3
			{
				
				// Motor 3 BaudRate
				(_,M3BaudRate) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3BAUDRATE,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 3 Comm Error Info
				(_,M3CommErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3COMMERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 3 Recieve Info
				(_,M3RecvInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3RECVINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 3 Send Info
				(_,M3SendInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3SENDINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Motor 3 Serial Error Info
				(_,M3SerialErrInfo) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3SERIALERRINFO,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Rx Counter
				(_, M3ErrorRecoveryRxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3ERRRECRXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				// Error Recovery Tx Counter
				(_, M3ErrorRecoveryTxCount) =
					paramVmFactory.TryCreate(
						node: ipHubNode,
						key: ParameterKeys.PK_IPHUB_M3ERRRECTXCOUNT,
						nameFormat: ParamNameFormat.DisplayLong);

				//Motor 3 Tx Utilization
				M3TxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M3TXUTIL_MAX,
					label: "Tx Max Channel Utilization (%)");

				//Motor 3 Rx Utilization
				M3RxUtilization = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M3RXUTIL_MAX,
					label: "Rx Max Channel Utilization (%)");

				// Motor 3 Update Time
				M3UpdateTime = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M3UPDATETIME,
					label: "Maximum RPI Time (us)");

				// Motor 3 Send Q Max
				M3SendQueueMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M3SENDQMAX,
					label: string.Empty);

				// Motor 3 Recv Q Low Max
				M3RecvQueueLowMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M3RECVQLOWMAX,
					label: string.Empty);

				// Motor 3 Recv Q High Max
				M3RecvQueueHighMax = new ParamStatsVM(
					node: ipHubNode,
					key: ParameterKeys.PK_IPHUB_M3RECVQHIGHMAX,
					label: string.Empty);

				// Motor 3 Comm Error Info bits
				M3CommErrInfoFields = new List<IFieldVM>();
				// Motor 3 follows the same layout with the M3 keys, ending the per-motor blocks.
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M3COMMERRINFO,
					bitField: out IBitFieldParam m3CommErroringBitFieldParam))
				{
					foreach (IParamField field in m3CommErroringBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M3CommErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 3 Recv Info bits
				M3RecvInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M3RECVINFO,
					bitField: out IBitFieldParam m3RecvBitFieldParam))
				{
					foreach (IParamField field in m3RecvBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M3RecvInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 3 Send Info bits
				M3SendInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M3SENDINFO,
					bitField: out IBitFieldParam m3SendBitFieldParam))
				{
					foreach (IParamField field in m3SendBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M3SendInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}

				// Motor 3 Serial Error Info bits
				M3SerialErrInfoFields = new List<IFieldVM>();
				if (node.TryGetBitFieldParam(
					key: ParameterKeys.PK_IPHUB_M3SERIALERRINFO,
					bitField: out IBitFieldParam m3SerialBitFieldParam))
				{
					foreach (IParamField field in m3SerialBitFieldParam.GetAllFields())
					{
						if (field.Visible)
						{
							M3SerialErrInfoFields.Add(FieldVMFactory.Instance.Create(field));
						}
					}
				}
			}
			
			// The four status-word lists are built after the motor blocks and have no
			// whole-parameter view model, only the visible bits. Each list stays empty when its
			// parameter is missing.
			M0Statusword = new List<IFieldVM>();
			if (node.TryGetBitFieldParam(
				    key: ParameterKeys.PK_IPHUB_M0STATUSWORD,
				    bitField: out IBitFieldParam m0StatuswordBitFieldParam))
			{
				foreach (IParamField field in m0StatuswordBitFieldParam.GetAllFields())
				{
					if (field.Visible)
					{
						M0Statusword.Add(FieldVMFactory.Instance.Create(field));
					}
				}
			}
			// Motor 1 status-word bits, built the same way.
			M1Statusword = new List<IFieldVM>();
			if (node.TryGetBitFieldParam(
				    key: ParameterKeys.PK_IPHUB_M1STATUSWORD,
				    bitField: out IBitFieldParam m1StatuswordBitFieldParam))
			{
				foreach (IParamField field in m1StatuswordBitFieldParam.GetAllFields())
				{
					if (field.Visible)
					{
						M1Statusword.Add(FieldVMFactory.Instance.Create(field));
					}
				}
			}
			// Motor 2 status-word bits.
			M2Statusword = new List<IFieldVM>();
			if (node.TryGetBitFieldParam(
				    key: ParameterKeys.PK_IPHUB_M2STATUSWORD,
				    bitField: out IBitFieldParam m2StatuswordBitFieldParam))
			{
				foreach (IParamField field in m2StatuswordBitFieldParam.GetAllFields())
				{
					if (field.Visible)
					{
						M2Statusword.Add(FieldVMFactory.Instance.Create(field));
					}
				}
			}
			// Motor 3 status-word bits.
			M3Statusword = new List<IFieldVM>();
			if (node.TryGetBitFieldParam(
				    key: ParameterKeys.PK_IPHUB_M3STATUSWORD,
				    bitField: out IBitFieldParam m3StatuswordBitFieldParam))
			{
				foreach (IParamField field in m3StatuswordBitFieldParam.GetAllFields())
				{
					if (field.Visible)
					{
						M3Statusword.Add(FieldVMFactory.Instance.Create(field));
					}
				}
			}	
		}
		
		/// <summary>
		/// Each read allocates a new one-element list, so CN_IPHUB1 is the only node id this view
		/// model accepts.
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
			new List<cliNodeIds> { cliNodeIds.NODEID_IP_HUB };
		
		/// <summary>
		/// Filled once in the constructor; Dispose releases every item in these lists inside its
		/// motor blocks.
		/// </summary>
		public List<IFieldVM> M0Statusword { get; }
		public List<IFieldVM> M1Statusword { get; }
		public List<IFieldVM> M2Statusword { get; }
		public List<IFieldVM> M3Statusword { get; }
		/// <summary>
		/// Relies on the ordering of AccessLevel values, so it is true for FullControl and for any
		/// level that compares above it. The view re-reads it only when the handler below raises a
		/// change notification.
		/// </summary>
		public bool HasFullAccess => m_node?.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL;

		/// <summary>
		/// Ignores its arguments and only raises the change notification for HasFullAccess, which
		/// makes bound controls re-evaluate the access check.
		/// </summary>
		private void Node_AccessLevelChanged(object? s, EventArgs e)
		{
			OnPropertyChanged(nameof(HasFullAccess));
		}

		/// <summary>
		/// Each command is created once in the constructor, so these properties are never null,
		/// even when the node cannot supply the underlying command.
		/// </summary>
		public IRelayCommand ResetIsrInfoCommand { get; }
		public IRelayCommand ForceMotorsOfflineCommand { get; }
		public IRelayCommand EnableTestModeCommand { get; }
		public IRelayCommand SabatogeModifyRxCommand { get; }
		public IRelayCommand SabatogeModifyTxCommand { get; }
		public IRelayCommand SabatogeDropRxCommand { get; }
		public IRelayCommand SabatogeDropTxCommand { get; }
		/// <summary>
		/// Assigned from the second element of TryCreate's result; the first element is discarded,
		/// so nothing in the constructor checks whether creation succeeded.
		/// </summary>
		public IParameterVM OptionReg { get; }
		public IParameterVM MotorRPI { get; }
		public IParameterVM BaudRate { get; }
		public IParameterVM KeepAliveTimeout { get; }
		public IParameterVM CyclesPerInterrupt { get; }
		public IParameterVM IsrOverruns { get; }
		/// <summary>
		/// Built directly as ParamStatsVM with an empty display name rather than through the
		/// factory, so the name format used for the other hub values does not apply.
		/// </summary>
		public ParamStatsVM IsrMaxCycles { get; }
		public ParamStatsVM FgTime { get; }
		public IParameterVM IoMpiMeas { get; }
		public IParameterVM IoMpiStdDev { get; }
		public IParameterVM IoMpiMax { get; }
		public IParameterVM IoMpiMin { get; }
		/// <summary>
		/// Bit list only; unlike packet info and the motor info values, there is no matching
		/// whole-parameter view model for the Ethernet error info.
		/// </summary>
		public IList<IFieldVM> EthernetErrInfoFields { get; }

		/// <summary>
		/// Whole-parameter view of the packet info; its bits are listed separately in the next
		/// property, both from the same key.
		/// </summary>
		public IParameterVM IPHubPacketInfo { get; }
		public IList<IFieldVM> IPHubPacketInfoFields { get; }

		/// <summary>
		/// Each motor group pairs a parameter view model with the list of its bits for the comm
		/// error, receive, send and serial error info, all built from the same key.
		/// </summary>
		public IParameterVM M0BaudRate { get; }  
		public IParameterVM M0CommErrInfo { get; }
		public IList<IFieldVM> M0CommErrInfoFields { get; }
		public IParameterVM M0RecvInfo { get; }
		public IList<IFieldVM> M0RecvInfoFields { get; }
		public IParameterVM M0SendInfo { get; }
		public IList<IFieldVM> M0SendInfoFields { get; }
		public IParameterVM M0SerialErrInfo { get; }
		public IList<IFieldVM> M0SerialErrInfoFields { get; }
		/// <summary>
		/// Null unless the constructor found the recovery status parameter and all four recovery
		/// fields.
		/// </summary>
		public IFieldVM M0ErrorRecoveryEnabled { get; }
		public IParameterVM M0ErrorRecoveryRxCount { get; }
		public IParameterVM M0ErrorRecoveryTxCount { get; }

		/// <summary>
		/// Same set of members as motor 0, taken from the M1 keys.
		/// </summary>
		public IParameterVM M1BaudRate { get; }
		public IParameterVM M1CommErrInfo { get; }
		public IList<IFieldVM> M1CommErrInfoFields { get; }
		public IParameterVM M1RecvInfo { get; }
		public IList<IFieldVM> M1RecvInfoFields { get; }
		public IParameterVM M1SendInfo { get; }
		public IList<IFieldVM> M1SendInfoFields { get; }
		public IParameterVM M1SerialErrInfo { get; }
		public IList<IFieldVM> M1SerialErrInfoFields { get; }
		/// <summary>
		/// Same rule as M0ErrorRecoveryEnabled: all four recovery flags are either all set or all
		/// null.
		/// </summary>
		public IFieldVM M1ErrorRecoveryEnabled { get; }
		public IParameterVM M1ErrorRecoveryRxCount { get; }
		public IParameterVM M1ErrorRecoveryTxCount { get; }

		/// <summary>
		/// Same set of members as motor 0, taken from the M2 keys.
		/// </summary>
		public IParameterVM M2BaudRate{ get; } 
		public IParameterVM M2CommErrInfo { get; }
		public IList<IFieldVM> M2CommErrInfoFields { get; }
		public IParameterVM M2RecvInfo { get; }
		public IList<IFieldVM> M2RecvInfoFields { get; }
		public IParameterVM M2SendInfo { get; }
		public IList<IFieldVM> M2SendInfoFields { get; }
		public IParameterVM M2SerialErrInfo { get; }
		public IList<IFieldVM> M2SerialErrInfoFields { get; }
		/// <summary>
		/// Null under the same condition as the other three recovery flags.
		/// </summary>
		public IFieldVM M2ErrorRecoveryEnabled { get; }
		public IParameterVM M2ErrorRecoveryRxCount { get; }
		public IParameterVM M2ErrorRecoveryTxCount { get; }

		/// <summary>
		/// Same set of members as motor 0, taken from the M3 keys.
		/// </summary>
		public IParameterVM M3BaudRate { get; }
		public IParameterVM M3CommErrInfo { get; }
		public IList<IFieldVM> M3CommErrInfoFields { get; }
		public IParameterVM M3RecvInfo { get; }
		public IList<IFieldVM> M3RecvInfoFields { get; }
		public IParameterVM M3SendInfo { get; }
		public IList<IFieldVM> M3SendInfoFields { get; }
		public IParameterVM M3SerialErrInfo { get; }
		public IList<IFieldVM> M3SerialErrInfoFields { get; }
		/// <summary>
		/// Null under the same condition as the other three recovery flags.
		/// </summary>
		public IFieldVM M3ErrorRecoveryEnabled { get; }
		public IParameterVM M3ErrorRecoveryRxCount { get; }
		public IParameterVM M3ErrorRecoveryTxCount { get; }

		/// <summary>
		/// The per-motor statistics view models are created directly with fixed labels. The Tx and
		/// Rx utilization entries are labelled as percentages for every motor, and the update-time
		/// labels differ between motor 0 and the others.
		/// </summary>
		public ParamStatsVM M0UpdateTime { get; }
		public ParamStatsVM M0TxUtilization { get; }
		public ParamStatsVM M0RxUtilization { get; }
		public ParamStatsVM M0SendQueueMax { get; }
		public ParamStatsVM M0RecvQueueHighMax { get; }
		public ParamStatsVM M0RecvQueueLowMax { get; }
		public ParamStatsVM M1UpdateTime { get; }
		public ParamStatsVM M1TxUtilization { get; }
		public ParamStatsVM M1RxUtilization { get; }
		public ParamStatsVM M1SendQueueMax { get; }
		public ParamStatsVM M1RecvQueueHighMax { get; }
		public ParamStatsVM M1RecvQueueLowMax { get; }
		public ParamStatsVM M2UpdateTime { get; }
		public ParamStatsVM M2TxUtilization { get; }
		public ParamStatsVM M2RxUtilization { get; }
		public ParamStatsVM M2SendQueueMax { get; }
		public ParamStatsVM M2RecvQueueHighMax { get; }
		public ParamStatsVM M2RecvQueueLowMax { get; }
		public ParamStatsVM M3UpdateTime { get; }
		public ParamStatsVM M3TxUtilization { get; }
		public ParamStatsVM M3RxUtilization { get; }
		public ParamStatsVM M3SendQueueMax { get; }
		public ParamStatsVM M3RecvQueueHighMax { get; }
		public ParamStatsVM M3RecvQueueLowMax { get; }


		// Dispose
		protected virtual void Dispose(bool disposing)
		{
			// Makes repeated calls do nothing; the flag is set whether or not disposing is true.
			if (!m_disposed)
			{
				// Child view models and the event handler are released only on the disposing path,
				// which is the path the public Dispose takes.
				if (disposing)
				{
					// The hub-level parameter view models go first; the packet info, ISR and MPI
					// values and the Ethernet bits are released after the four motor blocks.
					OptionReg.Dispose();
					MotorRPI.Dispose();
					KeepAliveTimeout.Dispose();
					BaudRate.Dispose();
					CyclesPerInterrupt.Dispose();

					// Motor 0
					{
						// For each info value, the per-bit view models are disposed, then the list
						// is cleared, then the whole-parameter view model built from the same key
						// is disposed, so nothing in the list refers to a released field.
						foreach (IFieldVM ipHubFieldVm in M0CommErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						// Clearing after disposal leaves the bound list empty rather than holding
						// disposed items.
						M0CommErrInfoFields.Clear();
						M0CommErrInfo.Dispose();

						// Receive info bits, then their parent, in the same order as above.
						foreach (IFieldVM ipHubFieldVm in M0RecvInfoFields)
						{
							ipHubFieldVm.Dispose();
						}

						M0RecvInfoFields.Clear();
						M0RecvInfo.Dispose();

						// Send info bits, then their parent.
						foreach (IFieldVM ipHubFieldVm in M0SendInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M0SendInfoFields.Clear();
						M0SendInfo.Dispose();

						// Serial error info bits, then their parent.
						foreach (IFieldVM ipHubFieldVm in M0SerialErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M0SerialErrInfoFields.Clear();
						M0SerialErrInfo.Dispose();

						// The statistics and remaining parameter view models for motor 0 have no
						// bit list, so each is disposed directly.
						M0UpdateTime.Dispose();
						M0BaudRate.Dispose();
						M0TxUtilization.Dispose();
						M0RxUtilization.Dispose();
						M0SendQueueMax.Dispose();
						M0RecvQueueHighMax.Dispose();
						M0RecvQueueLowMax.Dispose();
						// The null-conditional call covers the case where the constructor left the
						// recovery flags unset.
						M0ErrorRecoveryEnabled?.Dispose();
						M0ErrorRecoveryRxCount.Dispose();
						M0ErrorRecoveryTxCount.Dispose();
						// The status-word items are disposed here, inside the motor block,
						// although the constructor built the status words after all four motor
						// blocks.
						foreach (IFieldVM field in M0Statusword)
						{
							field.Dispose();
						}
					}

					// Motor 1
					{
						// Motor 1 releases its members in the same order as motor 0.
						foreach (IFieldVM ipHubFieldVm in M1CommErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M1CommErrInfoFields.Clear();
						M1CommErrInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M1RecvInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M1RecvInfoFields.Clear();
						M1RecvInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M1SendInfoFields)
						{
							ipHubFieldVm.Dispose();
						}

						M1SendInfoFields.Clear();
						M1SendInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M1SerialErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M1SerialErrInfoFields.Clear();
						M1SerialErrInfo.Dispose();

						M1UpdateTime.Dispose();
						M1BaudRate.Dispose();
						M1TxUtilization.Dispose();
						M1RxUtilization.Dispose();
						M1SendQueueMax.Dispose();
						M1RecvQueueHighMax.Dispose();
						M1RecvQueueLowMax.Dispose();
						// Same null case as M0ErrorRecoveryEnabled.
						M1ErrorRecoveryEnabled?.Dispose();
						M1ErrorRecoveryRxCount.Dispose();
						M1ErrorRecoveryTxCount.Dispose();
						foreach (IFieldVM field in M1Statusword)
						{
							field.Dispose();
						}
					}

					// Motor 2

					{
						// Motor 2 releases its members in the same order as motor 0.
						foreach (IFieldVM ipHubFieldVm in M2CommErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M2CommErrInfoFields.Clear();
						M2CommErrInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M2RecvInfoFields)
						{
							ipHubFieldVm.Dispose();
						}

						M2RecvInfoFields.Clear();
						M2RecvInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M2SendInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M2SendInfoFields.Clear();
						M2SendInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M2SerialErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M2SerialErrInfoFields.Clear();
						M2SerialErrInfo.Dispose();

						M2UpdateTime.Dispose();
						M2BaudRate.Dispose();
						M2TxUtilization.Dispose();
						M2RxUtilization.Dispose();
						M2SendQueueMax.Dispose();
						M2RecvQueueHighMax.Dispose();
						M2RecvQueueLowMax.Dispose();
						// Same null case as the other recovery flags.
						M2ErrorRecoveryEnabled?.Dispose();
						M2ErrorRecoveryRxCount.Dispose();
						M2ErrorRecoveryTxCount.Dispose();
						foreach (IFieldVM field in M2Statusword)
						{
							field.Dispose();
						}
					}

					// Motor 3
					{
						// Motor 3 releases its members in the same order as motor 0.
						foreach (IFieldVM ipHubFieldVm in M3CommErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M3CommErrInfoFields.Clear();
						M3CommErrInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M3RecvInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M3RecvInfoFields.Clear();
						M3RecvInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M3SendInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M3SendInfoFields.Clear();
						M3SendInfo.Dispose();

						foreach (IFieldVM ipHubFieldVm in M3SerialErrInfoFields)
						{
							ipHubFieldVm.Dispose();
						}
						M3SerialErrInfoFields.Clear();
						M3SerialErrInfo.Dispose();

						M3UpdateTime.Dispose();
						M3BaudRate.Dispose();
						M3TxUtilization.Dispose();
						M3RxUtilization.Dispose();
						M3SendQueueMax.Dispose();
						M3RecvQueueHighMax.Dispose();
						M3RecvQueueLowMax.Dispose();
						// Same null case as the other recovery flags.
						M3ErrorRecoveryEnabled?.Dispose();
						M3ErrorRecoveryRxCount.Dispose();
						M3ErrorRecoveryTxCount.Dispose();
						foreach (IFieldVM field in M3Statusword)
						{
							field.Dispose();
						}
					}

					// Packet info follows the bits-then-parent order used for the motor info
					// values.
					foreach (IFieldVM ipHubFieldVm in IPHubPacketInfoFields)
					{
						ipHubFieldVm.Dispose();
					}
					IPHubPacketInfoFields.Clear();
					IPHubPacketInfo.Dispose();

					// The ISR, foreground-time and MPI view models have no bit lists and are
					// disposed directly.
					IsrOverruns.Dispose();
					IsrMaxCycles.Dispose();
					FgTime.Dispose();
					IoMpiMeas.Dispose();
					IoMpiStdDev.Dispose();
					IoMpiMin.Dispose();
					IoMpiMax.Dispose();
					
					// The Ethernet error bits have no whole-parameter view model, so only the list
					// items are released and the list is cleared.
					foreach (IFieldVM ipHubFieldVm in EthernetErrInfoFields)
					{
						ipHubFieldVm.Dispose();
					}
					EthernetErrInfoFields.Clear();

					// Removes the handler added in the constructor; after this, access-level
					// changes on the node no longer raise HasFullAccess notifications here.
					m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
				}
				

				// Set outside the disposing branch, so a call with disposing false also marks the
				// object as disposed and blocks any later full release.
				m_disposed = true;
			}
		}
		/// <summary>
		/// Public entry point: runs the full release with disposing true, then tells the garbage
		/// collector to skip finalization for this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
