/*
 * Tells the scope legend view whether the node that was active at construction is the IP node. It
 * exposes two complementary flags, exactly one of which is true. The node is fixed for the life of
 * the instance. The default constructor throws ArgumentNullException when no node is active.
 * Rebinding is limited to motor nodes.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.ViewModel.Scope
{
    /// <summary>
    /// View model for <see cref="ScopeLegendView"/>.
    /// </summary>
    /// <seealso cref="ObservableObject"/>
    /// <seealso cref="IRebindToActiveNode"/>
    /// <seealso cref="IDisposable"/>
    public class ScopeLegendVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly INode m_node;
        private bool m_disposedValue;

        public ScopeLegendVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode)
        {
        }

        /// <summary>
        /// For testing only.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <see langword="null"/>.</exception>
        internal ScopeLegendVM(INode node)
        {
            // Checked up front so that IsIp and IsNotIp never dereference null.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_node = node;
        }

        #region IRebindToActiveNode
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;
        #endregion

        /// <summary>
        /// Compares against the IP node ID each time it is read; IsNotIp is always its negation.
        /// </summary>
        public bool IsIp
        {
            get => m_node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP;
        }

        public bool IsNotIp
        {
            get => m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP;
        }

        #region IDispose implementation

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                m_disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation, so Dispose can only be called through an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
