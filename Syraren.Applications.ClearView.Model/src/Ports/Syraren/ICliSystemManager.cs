/*
 * Internal wrapper over the native system manager: it opens network ports at a given rate, signals
 * and reports network changes, closes all ports, and lists the resulting networks.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal interface ICliSystemManager : IDisposable
    {
        IWeakEvent<NetworkChangedEventArgs> NetworkChanged { get; }

        /// <summary>
        /// Takes the port names and one cliNetworkRates value, so every port listed is configured
        /// at the same rate.
        /// </summary>
        void ConfigureNetworkPorts(IEnumerable<string> ports, cliNetworkRates netRate);

        void SignalNetChanging();

        void CloseAllPorts();
        bool NetEventsPresent { get; }
        IEnumerable<INetwork> GetPorts();
    }
}
