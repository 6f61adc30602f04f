/*
 * Wraps a ClearPath node that has no output control, adding only the home-sensor-inversion
 * parameter to the shared ScNode behaviour.
 */
using Syraren.Applications.ClearView.Model.Parameters;
using cliINode = sFndCLIWrapper.cliINode;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Handle all the ClearPath-SC node nuances such as setting the user unit scale
	/// factor and push/pull parameter display.
	/// </summary>
	internal class IpNode : ScNode, IIpNode
	{
		/// <summary>
		/// Constructs a new <see cref="INode"/> instance.
		/// </summary>
		/// <param name="node">The underlying CLI node that will be wrapped.</param>
		public IpNode(cliINode node)
			: this(node, new NodeParamGenerator())
		{
		}

		/// <summary>
		/// Constructs a new <see cref="IpNode"/> instance.
		/// </summary>
		/// <param name="node">The underlying CLI node that will be wrapped.</param>
		/// <param name="paramGenerator">Generates the parameter instances for this node.</param>
		internal IpNode(cliINode node, INodeParamGenerator paramGenerator)
			: base(node, paramGenerator)
		{
			// Explicitly null, so consumers must check IoControl before using it on this node
			// type.
			IoControl = null;

			AddApplicationParams(m_paramTable);
		}


		/// <summary>
		/// Add all the application specific parameters to the given collection.
		/// </summary>
		/// <param name="parameters">The container of all node parameters.</param>
		private static void AddApplicationParams(IParameterTable parameters)
		{
			// Runs after base construction, so the table already holds the node's generated
			// parameters when the wrapper is created.
			parameters.Add(new IpHomeSensorInverted(parameters));
		}
	}
}
