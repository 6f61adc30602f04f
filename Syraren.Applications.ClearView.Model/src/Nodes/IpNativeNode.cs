/*
 * Wraps a ClearPath-SC native node, giving it its own output control and one extra
 * home-sensor-inversion parameter on top of the shared ScNode behaviour.
 */
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using cliINode = sFndCLIWrapper.cliINode;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Handle all the ClearPath-SC node nuances such as setting the user unit scale
	/// factor and push/pull parameter display.
	/// </summary>
	internal class IpNativeNode : ScNode, IIpNativeNode
	{
		/// <summary>
		/// Constructs a new <see cref="INode"/> instance.
		/// </summary>
		/// <param name="node">The underlying CLI node that will be wrapped.</param>
		public IpNativeNode(cliINode node)
			: this(node, new NodeParamGenerator())
		{
		}

		/// <summary>
		/// Constructs a new <see cref="INode"/> instance.
		/// </summary>
		/// <param name="node">The underlying CLI node that will be wrapped.</param>
		/// <param name="paramGenerator">Generates the parameter instances for this node.</param>
		internal IpNativeNode(cliINode node, INodeParamGenerator paramGenerator)
			: base(node, paramGenerator)
		{
			// Built after base construction, so NodeAccessLevel is already available to the output
			// control.
			IoControl = new IpNativeOutputControl(this, NodeAccessLevel);

			AddApplicationParams(m_paramTable);
		}


		/// <summary>
		/// Add all the application specific parameters to the given collection.
		/// </summary>
		/// <param name="parameters">The container of all node parameters.</param>
		private static void AddApplicationParams(IParameterTable parameters)
		{
			// The wrapper receives the same table it is added to, so it can read other entries
			// already present there.
			parameters.Add(new IpHomeSensorInverted(parameters));
		}
	}
}
