/*
 * Holds the network and node numbers that identify one device and packs them into a single
 * combined number, with the node in the low four bits, or unpacks them from it. Equality, hashing
 * and the operators all compare the two parts.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// The full address of a node on the network within an application
    /// </summary>
    public class NodeAddress
    {
        /// <summary>
        /// Shared sentinel with both parts set to -1. It equals any other instance built from -1,
        /// -1.
        /// </summary>
        public static NodeAddress Unknown { get; } = new NodeAddress(-1, -1);
        private const int MAX_NODES = 16;

        private readonly int m_networkAddress;

        public int Network => m_networkAddress;

        private readonly int m_nodeAddress;

        public int Node => m_nodeAddress;

        /// <summary>
        /// Multiplication binds tighter than |, so network 2 and node 5 give 2*16|5 = 37. The parts
        /// stay separate only while the node is within 0..15.
        /// </summary>
        public int MultiAddress => m_networkAddress * MAX_NODES | m_nodeAddress; 

        public NodeAddress(int multiAddress)
        {
            // Inverts MultiAddress: 37 yields network 2, node 5. Negative input does not
            // round-trip, since -1 yields network 0, node 15.
            m_networkAddress = multiAddress / MAX_NODES; // Upper bits are network
            m_nodeAddress = multiAddress & 0x0F;   // Low 4 bits are node
        }

        public NodeAddress(int networkAddress, int nodeAddress)
        {
            m_networkAddress = networkAddress;
            m_nodeAddress = nodeAddress;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a NodeAddress becomes null and compares unequal.
            return Equals(obj as NodeAddress);
        }

        public bool Equals(NodeAddress other)
        {
            if (other is null)
            {
                return false;
            }

            return this.Network == other.Network
                   && this.Node == other.Node;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal addresses hash alike.
            return HashCode.Combine(this.Network, this.Node);
        }

        public static bool operator ==(NodeAddress x, NodeAddress y)
        {
            // Null operands are settled here, so Equals is never called on a null x.
            if (x is null && y is null)
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Equals(y);
        }

        public static bool operator !=(NodeAddress x, NodeAddress y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return $"[{this.Network},{this.Node}]";
        }
    }
}
