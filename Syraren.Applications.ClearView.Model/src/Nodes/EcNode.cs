/*
 * Wraps an EtherCAT-capable node by layering a table of EtherCAT (index, sub-index) parameters on
 * top of the base node's keyed parameter table. The constructor builds that table first, because
 * the output control depends on it. It then attempts to create the auto-tuner and the PDO handler,
 * logging any failure instead of aborting construction. All public lookups forward to the EtherCAT
 * table while the node is live, and report "not found" once it is disposed. A few EtherCAT entries
 * are also republished into the keyed table as scaled application parameters, so callers can reach
 * them by ordinary parameter key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.Logging;
using cliCNErrCode = sFndCLIWrapper.cliCNErrCode;
using cliIEtherCatParameter = sFndCLIWrapper.cliIEtherCatParameter;
using cliINode = sFndCLIWrapper.cliINode;
using cliNodeIds = sFndCLIWrapper.cliNodeIds;
using cliUnitTypes = sFndCLIWrapper.cliUnitTypes;
using ParameterKeys = sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	internal class EcNode : ScNode, IEcNode
	{
		/// <summary>
		/// Built once in the constructor and never replaced; it holds no entries unless the node
		/// reports itself as a ClearLink node.
		/// </summary>
		private readonly IEcParameterTable m_ecParamTable;
		/// <summary>
		/// Null when construction of the handler threw, which is why disposal uses a
		/// null-conditional call.
		/// </summary>
		private readonly PdoHandler? m_pdoHandler;

		public EcNode(cliINode node)
			: this(node, new NodeParamGenerator())
		{
		}

		internal EcNode(cliINode node, INodeParamGenerator paramGenerator)
			: base(node, paramGenerator)
		{
			// Create the parameters and convert parameters are needed.
			m_ecParamTable = CreateParamCollectionEc(m_node, m_paramTable, NodeAccessLevel);

			// Setup the node output IO control.
			IoControl = new EcOutputControl(m_ecParamTable, this, NodeAccessLevel);

			// Construction failures of the auto-tuner are logged and swallowed, so the node is
			// still usable without tuning support.
			try
			{
				AutoTuner = new AutoTuner(this, Scope, CommandFactory, MotionGenerator, TuningAdjuster, new AutoTuneSettings(), m_node, this);
			}
			catch (Exception e)
			{
				TekLogger.LogError("Failed to create AutoTuner:", e);
			}

			try
			{
				// A failure here is logged and leaves the field null; the rest of the node
				// continues to work.
				m_pdoHandler = new PdoHandler(this);
			}
			catch (Exception e)
			{
				TekLogger.LogError("Failed to create PdoHandler:", e);
			}
		}

		#region IEcNode implementation.

		/// <summary>
		/// Gets the EtherCAT parameters of the node.
		/// </summary>
		public IEnumerable<IEcParameterBase> EcParameters
		{
			get
			{
				// After disposal a fresh empty list is returned, so callers can enumerate without
				// a null check or touching the released table.
				if (IsDisposed)
				{
					return new List<IEcParameterBase>();
				}

				return m_ecParamTable.EcParameters;
			}
		}

		/// <summary>
		/// Gets a parameter for the given index and sub-index.
		/// </summary>
		/// <typeparam name="T">The type used to access the parameter.</typeparam>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="parameter">The parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IParameter<T>? parameter) where T : IConvertible, IComparable
		{
			// Each lookup below follows the same pattern: after disposal it sets the out value to
			// null and returns false without consulting the table.
			if (IsDisposed)
			{
				parameter = null;
				return false;
			}

			return m_ecParamTable.TryGetParam(index, subindex, out parameter);
		}

		/// <summary>
		/// Gets a parameter for the given index and sub-index.
		/// </summary>
		/// <typeparam name="T">The type used to access the parameter.</typeparam>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="parameter">The parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IEcParameter<T>? parameter) where T : IConvertible, IComparable
		{
			if (IsDisposed)
			{
				parameter = null;
				return false;
			}

			return m_ecParamTable.TryGetParam(index, subindex, out parameter);
		}

		/// <summary>
		/// Gets a parameter for the given index and sub-index.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="parameterBase">The parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IParameterBase? parameterBase)
		{
			if (IsDisposed)
			{
				parameterBase = null;
				return false;
			}

			return m_ecParamTable.TryGetParamBase(index, subindex, out parameterBase);
		}

		/// <summary>
		/// Gets a parameter for the given index and sub-index.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="parameterBase">The parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IEcParameterBase? parameterBase)
		{
			if (IsDisposed)
			{
				parameterBase = null;
				return false;
			}

			return m_ecParamTable.TryGetParamBase(index, subindex, out parameterBase);
		}

		/// <summary>
		/// Gets a bit field parameter for the given index and sub-index.  If exactly one field exists, it can be converted to an <see cref="IParameterField"/>.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="bitField">The bit field parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetBitFieldParam(uint index, uint subindex, [NotNullWhen(true)] out IBitFieldParam? bitField)
		{
			if (IsDisposed)
			{
				bitField = null;
				return false;
			}

			return m_ecParamTable.TryGetBitFieldParam(index, subindex, out bitField);
		}

		/// <summary>
		/// Gets a bit field parameter for the given index and sub-index.  If exactly one field exists, it can be converted to an <see cref="IEcParameterField"/>.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="bitField">The bit field parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetBitFieldParam(uint index, uint subindex, [NotNullWhen(true)] out IEcBitFieldParam? bitField)
		{
			if (IsDisposed)
			{
				bitField = null;
				return false;
			}

			return m_ecParamTable.TryGetBitFieldParam(index, subindex, out bitField);
		}

		/// <summary>
		/// Gets a bit field parameter for the given index and sub-index.  If exactly one field exists, it can be converted to an <see cref="IEcParameterField"/>.
		/// <br/>
		/// Fields are named in the format of "Field0", "Field1", "Field2", etc...  This overload allows you to retrieve a field by its name
		/// from a <see cref="IBitFieldParam"/> instance.  Since the names are defined by position, reorganizing the order of the fields could
		/// break your application due to field retrieval by incorrect name.  Please use this method with caution.
		/// </summary>
		/// <param name="index">The index of the parameter.</param>
		/// <param name="subindex">The sub-index of the parameter.</param>
		/// <param name="name">The name of the field within the parameter.</param>
		/// <param name="parameterField">The bit field parameter at the given index and sub-index.</param>
		/// <returns><c>true</c> if the parameter exists, otherwise <c>false</c>.</returns>
		public bool TryGetField(uint index, uint subindex, string name, [NotNullWhen(true)] out IParamField? parameterField)
		{
			if (IsDisposed)
			{
				parameterField = null;
				return false;
			}

			return m_ecParamTable.TryGetField(index, subindex, name, out parameterField);
		}

		#endregion


		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// Base disposal runs before the PDO handler is released; the IsDisposed check
				// above makes repeated calls do nothing.
				base.Dispose(disposing);

				if (disposing)
				{
					// dispose of managed resources
					m_pdoHandler?.Dispose();
				}
			}
		}


		#region Node (EtherCat) Based Methods.


		/// <summary>
		/// Returns null both when the node is disposed and when the underlying lookup throws; a
		/// throw is logged as a warning that includes the requested index.
		/// </summary>
		public cliIEtherCatParameter? GetEtherCatParam(ushort index)
		{
			if (IsDisposed)
			{
				return null;
			}

			try
			{
				return m_node.Info.Ex.GetEtherCatParameter(index);
			}
			catch (Exception e)
			{
				TekLogger.LogWarn($"Failed to load EC parameter with index: {index}; Msg: {e.Message}");

				return null;
			}
		}


		#endregion


		/// <summary>
		/// Only a ClearLink node gets EtherCAT parameters; any other node ID yields an
		/// EcParameterTable built from an empty list. The EtherCAT state is looked up first
		/// and may be null if the key is absent; it is passed to the generator either way.
		/// </summary>
		private static IEcParameterTable CreateParamCollectionEc(cliINode node, IParameterTable paramTable, INodeAccessLevel nodeAccessLevel)
		{
			List<IEcParameterBase> ecParams = new List<IEcParameterBase>();

			if (node.Info.Ex.NodeID == cliNodeIds.NODEID_EC)
			{
				EcParamGenerator ecGenerator = new EcParamGenerator(node);

				paramTable.TryGetParam(ParameterKeys.EsmState, out INodeParameter<uint>? esmState);

				ecParams = ecGenerator.GetEcParams(node, nodeAccessLevel, esmState);

				// Runs after the EtherCAT list is complete, because the scaled wrappers search
				// that list by index and sub-index.
				AddApplicationParamsEc(paramTable, ecParams);
			}

			return new EcParameterTable(ecParams);
		}


		/// <summary>
		/// Adds the application parameters when the firmware version is missing, or when its
		/// integer part shifted right by 8 bits equals the ClearLink node ID.
		/// </summary>
		private static void AddApplicationParamsEc(IParameterTable paramTable, IList<IEcParameterBase> ecParams)
		{
			// The double is cast to uint (dropping any fraction) before the shift removes the low
			// byte. Because of the short-circuit, fwVersion is only dereferenced when the lookup
			// succeeded.
			if (!paramTable.TryGetParam<double>(ParameterKeys.FirmwareVersion, out IParameter<double>? fwVersion) ||
				((uint)fwVersion.Value >> (8 * 1)) == (uint)cliNodeIds.NODEID_EC)
			{
				paramTable.Add(new EcHomeSensorInverted(ecParams));
				paramTable.Add(new DistIntoSwitch(paramTable.NodeParameters, ecParams));
				// Each call is silently skipped if no matching EtherCAT entry exists, so the keyed
				// table may lack some of these keys.
				TryAddScaledEcParam(paramTable, ecParams, 0x6062, 0, 0.1, ParameterKeys.PositionCmd, cliUnitTypes.DX_TICK);
				TryAddScaledEcParam(paramTable, ecParams, 0x60E0, 0, 0.1, ParameterKeys.VelocityCmd, cliUnitTypes.DX_TICK);
				TryAddScaledEcParam(paramTable, ecParams, 0x60E1, 0, 0.1, ParameterKeys.TrackingError, cliUnitTypes.DX_TICK);
				TryAddScaledEcParam(paramTable, ecParams, 0x6080, 0, 1.0, ParameterKeys.VelocityLimit, cliUnitTypes.VEL_TICKS_S);
			}
		}


		/// <summary>
		/// Takes the first entry with the exact index and sub-index; it is wrapped only if that
		/// entry is a double-typed parameter, otherwise nothing is added. Units default to Raw when
		/// not given.
		/// </summary>
		private static void TryAddScaledEcParam(IParameterTable parameters, ICollection<IEcParameterBase> ecParams, uint index, uint subIndex, double scale, ParameterKeys key, cliUnitTypes units = cliUnitTypes.NO_UNIT)
		{
			if (ecParams.FirstOrDefault(param => param.Index == index && param.SubIndex == subIndex) is IEcParameter<double> ecParam)
			{
				parameters.Add(new ScaledParam(ecParam, scale, key, units));
			}
		}
	}
}
