/*
 * Internal source of ports: it holds the requested port names, reports whether there are none,
 * lists the networks and raises PortsChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal interface IPortProvider : IDisposable
    {
        IWeakEvent<PortsEventArgs> PortsChanged { get; }
        bool NoPorts { get; }

        /// <summary>
        /// Settable, so the requested port list can be replaced as a whole.
        /// </summary>
        IEnumerable<string> PortsRequested { get; set; }

        IEnumerable<INetwork> GetPorts();
    }
}
