/*
 * Wraps a ClearPath-HUB node, which has no motion, tuning or scope features, so those components
 * are cleared after base construction. Loading a configuration also reapplies the hub's network
 * settings at its node address. The firmware name is derived from the device ID and model bytes of
 * raw parameter 0. Assemblies are read back as concatenated byte blocks for the run and idle
 * states.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using cliCNErrCode = sFndCLIWrapper.cliCNErrCode;
using cliHub = sFndCLIWrapper.cliHub;
using cliINode = sFndCLIWrapper.cliINode;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Handle all the ClearPath-HUB node nuances such as clearing the components
	/// which do not apply and applying the network settings.
	/// </summary>
	internal class IpHubNode : NodeBase, IIpHubNode
	{
		/// <summary>
		/// Constructs a new <see cref="INode"/> instance.
		/// </summary>
		/// <param name="node">The underlying CLI node that will be wrapped.</param>
		public IpHubNode(cliINode node)
			: this(node, new NodeParamGenerator())
		{
		}

		/// <summary>
		/// Constructs a new <see cref="INode"/> instance.
		/// </summary>
		/// <param name="node">The underlying CLI node that will be wrapped.</param>
		/// <param name="paramGenerator">Generates the parameter instances for this node.</param>
		internal IpHubNode(cliINode node, INodeParamGenerator paramGenerator)
			: base(node, paramGenerator)
		{
			// Assigned before the components are cleared; this is the only feature component a hub
			// keeps.
			IoControl = new IpHubIoControl(m_paramTable, node.Info.Ex.NodeID);

			//
			// Special notes for ClearPath-HUB:
			// (Clear all components which do not apply)
			//
			MotionGenerator = null;
			TuningAdjuster = null;
			Scope = null;
			AutoTuner = null;
			RASManager = null;
			AccuracyEnhancementSetup = null;
			RORefinementSetup = null;
		}

		#region IClearPathHub implementation.

		/// <summary>
		/// Save the current parameter state to the given file.
		/// </summary>
		/// <param name="filePath">The location/filename to write the file to.</param>
		public override void ConfigurationSave(string filePath)
		{
			if (IsDisposed)
			{
				return;
			}

			m_cliISetup.ConfigSave(filePath);

			// Refreshes the cached node filename so it reflects the file just written.
			m_nodeFilename?.Refresh();
		}

		/// <inheritdoc />
		public override void ConfigurationLoad(string filePath, bool reset = false)
		{
			if (IsDisposed)
			{
				return;
			}

			m_cliISetup.ConfigLoad(filePath, reset);

			// The network settings are pushed after the load; the returned error code is ignored
			// here, unlike in ApplyNetSettings.
			cliHub.ApplyNetSettings((ushort)m_node.Info.Ex.Addr);

			m_nodeFilename?.Refresh();
		}

		/// <inheritdoc />
		public override bool GetKeyAndSerialNumber([NotNullWhen(true)] out string? key, [NotNullWhen(true)] out int? serialNum)
		{
			// Hubs never provide a key or serial number, so callers always see false with both
			// outputs null.
			key = null;
			serialNum = null;
			return false;
		}

		/// <inheritdoc />
		public override string GetFirmwareNameString()
		{
			var firmwareValue = m_node.Info.Ex.ParameterRaw(0);

			// Reads the first two bytes in machine byte order; the low byte is the model and the
			// high byte is the device ID.
			ushort deviceID = System.BitConverter.ToUInt16(firmwareValue);
			int deviceModel = deviceID & 0xFF;

			deviceID >>= 8;

			// For example, a high byte equal to the HUB ID and a low byte of 3 produce
			// "TEK32HU03"; any other ID returns the fallback name.
			if (deviceID == (ushort)sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB)
			{
				return $"TEK32HU{deviceModel:00}";
			}

			// This should never occur, but just in case.
			return FW_NAME_FALLBACK;
		}

		/// <summary>
		/// The hub does not have configuration based bounds.
		/// </summary>
		void INode.ConfigureBounds()
		{
			// Intentionally left empty.
		}

		/// <inheritdoc />
		public (List<byte>, List<byte>) GetAssemblies()
		{
			// We should get the PREVIOUS "run" assembly.
			m_node.AsmGet(true, true, 0);

			// Run blocks 0 through 8 are appended in order into one list, so a block's position
			// depends on the lengths of the blocks before it.
			List<byte> runAsm = new List<byte>(m_node.AsmGet(true, false, 0));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 1)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 2)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 3)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 4)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 5)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 6)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 7)));
			runAsm.AddRange(new List<byte>(m_node.AsmGet(true, false, 8)));


			// Idle data uses blocks 0 through 5 only, concatenated in the same way.
			List<byte> idleAsm = new List<byte>(m_node.AsmGet(false, false, 0));
			idleAsm.AddRange(new List<byte>(m_node.AsmGet(false, false, 1)));
			idleAsm.AddRange(new List<byte>(m_node.AsmGet(false, false, 2)));
			idleAsm.AddRange(new List<byte>(m_node.AsmGet(false, false, 3)));
			idleAsm.AddRange(new List<byte>(m_node.AsmGet(false, false, 4)));
			idleAsm.AddRange(new List<byte>(m_node.AsmGet(false, false, 5)));

			return (runAsm, idleAsm);
		}

		/// <inheritdoc />
		public bool ApplyNetSettings()
		{
			// True only when the hub reports Success; every other error code maps to false.
			if (cliHub.ApplyNetSettings((ushort)m_node.Info.Ex.Addr)== cliCNErrCode.MN_OK)
				return true;
			return false;
		}
		#endregion


		/// <summary>
		/// Add all the application specific parameters to the given collection.
		/// </summary>
		/// <param name="node">The node to get parameters from.</param>
		/// <param name="parameters">The container of all node parameters.</param>
		protected override void AddApplicationParams(cliINode node, IList<INodeParameterBase> parameters)
		{
			// current StatusSwAccum will only be present in firmware 9.5.0.x, which predates clearlink support
			if (parameters.FirstOrDefault(x => x.ParamKey == sFndCLIWrapper.ParameterKeys.Status1SwAccum) != null)
			{
				// The wrapper is added after the existing StatusSwAccum entry, which it receives
				// through the same list.
				parameters.Add(new StatusSwAccumReg(node, parameters));
			}
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Adds no cleanup of its own beyond the base, and repeated calls are ignored.
			if (!IsDisposed)
			{
				// Dispose base components first.
				base.Dispose(disposing);
			}
		}
	}
}
