/*
 * Carries the networks reported after a port reconfiguration to PortsChanged handlers.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Networks;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal class PortsEventArgs : EventArgs
    {
        /// <summary>
        /// Each access builds a new instance with an empty list.
        /// </summary>
        internal static PortsEventArgs Empty => new PortsEventArgs(new List<INetwork>());

        private readonly IEnumerable<INetwork> m_ports;
        
        public PortsEventArgs(IEnumerable<INetwork> ports)
        {
            m_ports = ports;
        }

        public IEnumerable<INetwork> Ports => m_ports;
    }
}
