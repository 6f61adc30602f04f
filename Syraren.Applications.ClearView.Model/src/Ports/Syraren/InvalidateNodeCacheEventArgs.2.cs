/*
 * Event data carrying a single NodeAddress, set at construction and read-only afterwards.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal class InvalidateNodeCacheEventArgs : EventArgs
    {
        public InvalidateNodeCacheEventArgs(NodeAddress address)
        {
            Address = address;
        }

        public NodeAddress Address { get; }
    }
}
