/*
 * Holds a node's position as a network number plus a node index of 0 to 15, convertible to and
 * from one packed multi-node integer. Equality and hashing use both parts, so two separately built
 * addresses compare equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Store node address information.
	/// This translates from multi-node address to net & node values.
	/// </summary>
	public class NodeAddress
	{
		#region Public Constants

		/// <summary>
		/// Unknown node address value.
		/// </summary>
		public static NodeAddress Unknown { get; } = new NodeAddress(-1, -1);

		#endregion

		#region Private Constants


		/// <summary>
		/// Maximum number of nodes per net.
		/// </summary>
		private const int MAX_NODES = 16;

		#endregion


		/// <summary>
		/// Network address.
		/// </summary>
		public int Network { get; }

		/// <summary>
		/// Node address.
		/// </summary>
		public int Node { get; }

		/// <summary>
		/// The originating "multi-node" address.
		/// </summary>
		public int MultiAddress => (Network * MAX_NODES) | Node;


		/// <summary>
		/// Constructs a node address from a multi-node address.
		///
		/// A multi-node is represented where bits 0..3 of the value
		/// are the node value, and bits 4..7 are the net/port value.
		/// </summary>
		/// <param name="multiAddress">Multi-node value with bits 0..3 as node, and 4..7 as net/port.</param>
		public NodeAddress(int multiAddress)
		{
			// For example, 53 gives Network 53 / 16 = 3 and Node 53 & 15 = 5.
			Network = multiAddress / MAX_NODES;
			Node = multiAddress & (MAX_NODES - 1);
		}

		/// <summary>
		/// Construct a node address from net and node addresses.
		/// </summary>
		/// <param name="networkAddress">Network/Port Address.</param>
		/// <param name="nodeAddress">Node Address.</param>
		public NodeAddress(int networkAddress, int nodeAddress)
		{
			Network = networkAddress;
			Node = nodeAddress;
		}

		/// <inheritdoc />
		public override bool Equals(object? obj)
		{
			// Any object that is not a NodeAddress, including null, compares unequal.
			return Equals(obj as NodeAddress);
		}

		/// <inheritdoc />
		public bool Equals([AllowNull] NodeAddress other)
		{
			if (other is null)
			{
				return false;
			}

			return Network == other.Network && Node == other.Node;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return HashCode.Combine(Network, Node);
		}

		/// <inheritdoc />
		public static bool operator ==(NodeAddress? x, NodeAddress? y)
		{
			// Two nulls are equal and one null is unequal, so the operator never dereferences a
			// null operand.
			if (x is null && y is null)
			{
				return true;
			}
			else if (x is null || y is null)
			{
				return false;
			}

			return x.Equals(y);
		}

		/// <inheritdoc />
		public static bool operator !=(NodeAddress x, NodeAddress y)
		{
			return !(x == y);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Produces text such as "[3,5]", or "[-1,-1]" for Unknown.
			return $"[{Network},{Node}]";
		}
	}
}
