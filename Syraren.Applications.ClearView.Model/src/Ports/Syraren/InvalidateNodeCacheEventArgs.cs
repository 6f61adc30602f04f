/*
 * Carries the address of a single node whose cached values should be dropped.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    /// <summary>
    /// An event fired by callbacks from the node to update the retain storage specific to the node.
    /// </summary>
    internal class InvalidateNodeCacheEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor and property initialization.
        /// </summary>
        /// <param name="address"></param>
        public InvalidateNodeCacheEventArgs(NodeAddress address)
        {
            // The address is fixed at construction; the class has no way to change it.
            Address = address;
        }

        /// <summary>
        /// The NodeAddress of this particular node.
        /// </summary>
        public NodeAddress Address { get; }
    }
}
