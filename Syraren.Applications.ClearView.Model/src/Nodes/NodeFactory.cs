/*
 * Builds the INode for a connected drive. Only STEP and IP node types are accepted, and within
 * them the node ID picks the concrete class. Any unmatched type or ID is logged and throws
 * InvalidOperationException, so callers never receive null. Every created node passes through
 * ConfigureBounds before it is returned.
 */
using System;
using Syraren.Utilities.Logging;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    internal class NodeFactory : INodeFactory
    {
        #region public funcs

        /// <summary>
        /// Determines which node object should be made and it first step completes the node configuration
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public INode CreateINode(cliINode node)
        {
            cliIInfo._nodeTypes type = node.Info.NodeType();
            switch (type)
            {
                case cliIInfo._nodeTypes.CLEARPATH_SC:
                case cliIInfo._nodeTypes.CLEARPATH_SC_ADV:
                case cliIInfo._nodeTypes.ntIP:
                    // CL_SV and CL_MV share ScNode; each other supported ID maps to its own class.
                    switch (node.Info.Ex.NodeID)
                    {
                        case cliNodeIds.NODEID_CS:
                        case cliNodeIds.NODEID_CP:
                            return ConfigureNodeBounds(new ScNode(node));
                        case cliNodeIds.NODEID_IP:
                            return ConfigureNodeBounds(new IpNode(node));
                        case cliNodeIds.NODEID_EC:
                            return ConfigureNodeBounds(new EcNode(node));
                        case cliNodeIds.NODEID_IP_NATIVE:
                            return ConfigureNodeBounds(new IpNativeNode(node));
                        case cliNodeIds.NODEID_IP_HUB:
                            return ConfigureNodeBounds(new IpHubNode(node));
                    }
                    // Reached when a STEP or IP node carries an ID not listed above.
                    TekLogger.LogError($"{nameof(CreateINode)} Does not support Node ID: {node.Info.Ex.NodeID}");
                    throw new InvalidOperationException($"{nameof(CreateINode)} Does not support Node ID: {node.Info.Ex.NodeID}");
            }
            TekLogger.LogError($"{nameof(CreateINode)} Does not support node type: {type}");
            throw new InvalidOperationException($"{nameof(CreateINode)} Does not support node type: {type}");
        }

        #endregion

        #region private helpers

        /// <summary>
        /// Configures the <see cref="ParameterKeys.LimitsMinimum"/> and <see cref="ParameterKeys.LimitsMaximum"/> values of feedrefs and cumulative commands <br/>
        /// without calling these command setters indiviudally.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static INode ConfigureNodeBounds(INode node)
        {
            // Called through INode. NodeBase's own explicit implementation has an empty body, so
            // for NodeBase-derived nodes any effect comes from the concrete type.
            node.ConfigureBounds();
            return node;
        }

        #endregion
    }
}
