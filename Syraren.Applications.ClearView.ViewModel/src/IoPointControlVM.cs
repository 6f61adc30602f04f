/*
 * Holds a fixed description of one hub I/O point for display: its name, its mode, whether it may
 * be edited, and its state, plus string forms for binding. A null node leaves every property at
 * its default. Rebinding accepts a single node id, and disposal only records that it happened.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class IoPointControlVM : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IRebindToActiveNode, IDisposable
    {
        private const sFndCLIWrapper.cliNodeIds HubNodeId = (sFndCLIWrapper.cliNodeIds)17;

        public IoPointControlVM(INode node, IoPointName name, IoPointConfig config, bool canModify, bool state)
        {
            if (node is null)
            {
                return;
            }

            this.Name = name;
            this.Config = config;
            this.CanModify = canModify;
            this.State = state;
        }
        /// <summary>
        /// A new one-element list is built on every read.
        /// </summary>
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds>() { HubNodeId };
        public IoPointName Name { get; }
        public string NameString => this.Name.ToString();
        public IoPointConfig Config { get; }
        public string ConfigString => this.Config.ToString();
        public bool CanModify { get; }
        /// <summary>
        /// The only property that can change after construction.
        /// </summary>
        public bool State { get; set; }

        #region IDisposable Support
        private bool m_disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (this.m_disposed)
            {
                return;
            }

            this.m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
