/*
 * Builds the command object for a requested key, matched to the kind of node it will drive. Each
 * call reads the node's ID, decides whether it is the I/O hub or the EtherNet/IP native drive, and
 * returns a new command wired to the node's motion, status or port, sharing the access level and
 * parameter table held here. The I/O hub, which has no motion, gets placeholder commands for
 * motion features, and keys a node cannot serve give null. The generic overloads reuse the same
 * switch and give null when the built command does not implement the requested interface.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class CommandFactory : ICommandFactory
	{
		/// <summary>Accessor for the associated node's access level.</summary>
		private readonly INodeAccessLevel m_accessLevel;

		/// <summary>
		/// Source of the parameters and bit fields behind jog, enable and runtime-flag commands;
		/// when one is missing the matching builder returns null rather than throwing.
		/// </summary>
		private readonly IParameterTable m_paramTable;

		private readonly cliINode m_node;

		internal CommandFactory(INodeAccessLevel accessLevel, IParameterTable paramTable, cliINode clinode)
		{
			this.m_accessLevel = accessLevel;
			this.m_paramTable = paramTable;
			this.m_node = clinode;
		}

		/// <summary>
		/// Mode defaults to 0; within the switch only the SetRuntimeFlags key makes use of it.
		/// </summary>
		public INodeCommand? TryGetCommand(CommandKey key) => this.TryGetCommand(key, 0);

		public INodeCommand<T?>? TryGetCommand<T>(CommandKey key) => this.TryGetCommand<T?>(key, 0);

		public ICommand<T?, U?>? TryGetCommand<T, U>(CommandKey key) => this.TryGetCommand<T?, U?>(key, 0);

		public INodeCommand? TryGetCommand(CommandKey key, long mode)
		{
			// The node kind is read again on every call rather than stored at construction. The
			// "power" node is the I/O hub, the one node without motion.
			bool nodeIsIpNative = this.m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
			bool nodeIsPower = this.m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_HUB;

			switch (key)
			{
				case CommandKey.JogStart:
					// Each motion command gets its own new SimpleMotion wrapper around the node's
					// motion object; on a drive the result may still be null when jog parameters
					// are missing.
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : JogStartGenerate(this.m_node.Info.Ex.NodeID, this.m_accessLevel, this.m_paramTable, new SimpleMotions.SimpleMotion(this.m_node.Motion));
				case CommandKey.JogStop:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new JogStop(this.m_accessLevel, new SimpleMotions.SimpleMotion(this.m_node.Motion));
				case CommandKey.AlertsClear:
					return new AlertsClear(this.m_node.Status, this.m_accessLevel);
				case CommandKey.StopStatusClear:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new StopStatusClear(this.m_node.Motion, this.m_accessLevel);
				case CommandKey.ExceptionsClear:
					// On a drive, exception clearing combines stop-status clearing with alert
					// clearing in one compound command; the hub has only alerts, so
					// AlertsClear alone serves it.
					return nodeIsPower ? new AlertsClear(this.m_node.Status, this.m_accessLevel) : new ExceptionsClear(new StopStatusClear(this.m_node.Motion, this.m_accessLevel), new AlertsClear(this.m_node.Status, this.m_accessLevel));
				case CommandKey.ExceptionHistoryClear:
					return new ExceptionHistoryClear(this.m_node, this.m_accessLevel);
				case CommandKey.EStop:
					// The hub's placeholder for E-stop is built able to execute, unlike the
					// other placeholders here, so E-stop on that node still runs and raises the
					// placeholder's events.
					return nodeIsPower ? new EmptyCommand(this.m_node, true) : new EStop(new SimpleMotions.SimpleMotion(this.m_node.Motion));
				case CommandKey.EnableRequestToggle:
					if (nodeIsPower)
					{
						return new EmptyCommand(this.m_node, false);
					}
					// The EtherNet/IP native drive keeps the enable request in its controlword
					// and builds the toggle with the TUNING restriction; other drives use the
					// priority enable register with no restriction.
					return nodeIsIpNative ? FieldToggleGenerate(this.m_paramTable, ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request", cliNodeAccessLevel.TUNE) : FieldToggleGenerate(this.m_paramTable, ParameterKeys.OutputRegister, "EnableReq");
				case CommandKey.EnableRequestSet:
					if (nodeIsPower)
					{
						return new EmptyCommand(this.m_node, false);
					}
					return nodeIsIpNative ? FieldSetGenerate(this.m_paramTable, ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request", cliNodeAccessLevel.TUNE) : FieldSetGenerate(this.m_paramTable, ParameterKeys.OutputRegister, "EnableReq");
				case CommandKey.EnableRequestClear:
					if (nodeIsPower)
					{
						return new EmptyCommand(this.m_node, false);
					}
					return nodeIsIpNative ? FieldClearGenerate(this.m_paramTable, ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request", cliNodeAccessLevel.TUNE) : FieldClearGenerate(this.m_paramTable, ParameterKeys.OutputRegister, "EnableReq");
				case CommandKey.CmdTool:
					return new CmdTool(this.m_node);
				case CommandKey.PositionZero:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new ZeroPosition(this.m_paramTable, new SimpleMotions.SimpleMotion(this.m_node.Motion), this.m_accessLevel);
				case CommandKey.ResetRmsPeak:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new ResetRmsPeak(this.m_paramTable);
				case CommandKey.RestoreFactoryDefaults:
					return new RestoreFactoryDefaults(this.m_node, this.m_paramTable, this.m_accessLevel);
				case CommandKey.RestoreTuningDefaults:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new RestoreTuningDefaults(this.m_node, this.m_accessLevel);
				case CommandKey.NodeStop:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new NodeStop(this.m_accessLevel, new SimpleMotions.SimpleMotion(this.m_node.Motion));
				case CommandKey.AddToPosition:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new AddToPosition(new SimpleMotions.SimpleMotion(this.m_node.Motion), this.m_accessLevel);
				case CommandKey.AbsolutePositionMove:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new AbsolutePositionMove(new SimpleMotions.SimpleMotion(this.m_node.Motion), this.m_accessLevel);
				case CommandKey.RelativePositionMove:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new RelativePositionMove(new SimpleMotions.SimpleMotion(this.m_node.Motion), this.m_accessLevel);
				case CommandKey.SyncPosition:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new SyncPosition(this.m_paramTable, new SimpleMotions.SimpleMotion(this.m_node.Motion), this.m_accessLevel);
				case CommandKey.SetAsHome:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : new SetAsHome(this.m_paramTable, new SimpleMotions.SimpleMotion(this.m_node.Motion), this.m_accessLevel);
				case CommandKey.ReadEeprom:
					// EEPROM commands are built only for the EClass50 EtherCAT node ID; any other
					// drive gets null, while the hub still gets a placeholder.
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : (this.m_node.Info.Ex.NodeID == cliNodeIds.NODEID_EC ? new ReadEeprom(this.m_node, this.m_accessLevel) : null);
				case CommandKey.WriteEeprom:
					return nodeIsPower ? new EmptyCommand(this.m_node, false) : (this.m_node.Info.Ex.NodeID == cliNodeIds.NODEID_EC ? new WriteEeprom(this.m_node, this.m_accessLevel) : null);
				case CommandKey.SetRuntimeFlags:
					// Uses the caller's mode with the runtime-flags bit field; a table lacking
					// that parameter gives null.
					if (this.m_paramTable.TryGetBitFieldParam(ParameterKeys.RuntimeFlags, out IBitFieldParam? bitFieldParam))
					{
						return new ParameterSet(bitFieldParam, mode);
					}
					return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// The pattern match gives null both when no command exists and when the built one has
		/// another type, e.g. asking for an int-typed command with the AddToPosition key, whose
		/// command takes a double.
		/// </summary>
		public INodeCommand<T?>? TryGetCommand<T>(CommandKey key, long mode) => this.TryGetCommand(key, mode) is INodeCommand<T?> command ? command : null;

		/// <summary>
		/// Only a command implementing ICommand with both type arguments passes, such as CmdTool
		/// with string input and string response.
		/// </summary>
		public ICommand<T?, U?>? TryGetCommand<T, U>(CommandKey key, long mode) => this.TryGetCommand(key, mode) is ICommand<T?, U?> command ? command : null;

		private static INodeCommand? JogStartGenerate(cliNodeIds nodeID, INodeAccessLevel accessLevel, IParameterTable paramTable,
			SimpleMotions.ISimpleMotion simpleMotion)
		{
			// All eight lookups must succeed for a jog command; the first missing parameter or
			// status field ends the chain and the method returns null.
			if (paramTable.TryGetParam<double>(ParameterKeys.AccelLimit, out IParameter<double>? accelLimitParam)
				&& paramTable.TryGetParam<double>(ParameterKeys.JogAccelLimit, out IParameter<double>? jogAccelParam)
				&& paramTable.TryGetParam<double>(ParameterKeys.JogVelocityLimit, out IParameter<double>? jogVelocityParam)
				&& paramTable.TryGetParam<double>(ParameterKeys.VelocityCmd, out IParameter<double>? velocityCmdParam)
				&& paramTable.TryGetBitFieldParam(ParameterKeys.Status1Rt, out IBitFieldParam? statusRTParam)
				&& statusRTParam.TryGetField("Ready", out IParamField? readyField)
				&& statusRTParam.TryGetField("Homing", out IParamField? homingField)
				&& statusRTParam.TryGetField("MoveBufAvail", out IParamField? moveBufAvailField))
			{
				// JogStart receives null for this register on any node ID other than the EtherCAT
				// and EtherNet/IP native drives checked below.
				IParameter<uint>? simOpMode = null;
				if (nodeID == cliNodeIds.NODEID_EC)
				{
					paramTable.TryGetParam<uint>(ParameterKeys.SimulatedOpMode, out simOpMode);
				} else if (nodeID == cliNodeIds.NODEID_IP_NATIVE)
				{
					paramTable.TryGetParam<uint>(ParameterKeys.SimulatedOpMode, out simOpMode);
				}

				return new JogStart(accessLevel, simpleMotion, readyField, homingField, moveBufAvailField,
					accelLimitParam, jogAccelParam, jogVelocityParam, velocityCmdParam, simOpMode);
			}
			return null;
		}

		private INodeCommand? FieldToggleGenerate(IParameterTable paramTable, ParameterKeys reg, string fieldKey, cliNodeAccessLevel? restrictedAccess = null)
		{
			try
			{
				// The indexer may throw for a key the table lacks, which the catch turns into
				// null; a parameter that is not a bit field, or lacks the named field, also gives
				// null.
				if (paramTable[reg] is IBitFieldParam bitField
					&& bitField.TryGetField(fieldKey, out IParamField? field))
				{
					// With a restriction level the command also gets the access level to check
					// against it; without one it is built from the field alone.
					if (restrictedAccess != null)
					{
						return new FieldToggle(field, this.m_accessLevel, restrictedAccess.Value);
					}
					return new FieldToggle(field);
				}
			}
			catch
			{
				// Parameter doesn't exist
			}
			return null;
		}

		private INodeCommand? FieldSetGenerate(IParameterTable paramTable, ParameterKeys reg, string fieldKey, cliNodeAccessLevel? restrictedAccess = null)
		{
			try
			{
				if (paramTable[reg] is IBitFieldParam bitField && bitField.TryGetField(fieldKey, out IParamField? field))
				{
					if (restrictedAccess != null)
					{
						return new FieldSet(field, this.m_accessLevel, restrictedAccess.Value);
					}
					return new FieldSet(field);
				}
			}
			catch
			{
				// Parameter doesn't exist
			}
			return null;
		}

		private INodeCommand? FieldClearGenerate(IParameterTable paramTable, ParameterKeys reg, string fieldKey, cliNodeAccessLevel? restrictedAccess = null)
		{
			try
			{
				// Looks the field up in one table call instead of through the indexer and a
				// bit-field cast as the toggle and set builders do.
				if (paramTable.TryGetField(reg, fieldKey, out IParamField? field))
				{
					if (restrictedAccess != null)
					{
						return new FieldClear(field, this.m_accessLevel, restrictedAccess.Value);
					}
					return new FieldClear(field);
				}
			}
			catch
			{
				// Parameter doesn't exist
			}
			return null;
		}
	}
}
