/*
 * Contract for one network of drive nodes. It exposes the nodes, name, source, online flag and
 * state, a weak property-change event and the poller, plus network-wide actions such as emergency
 * stop and writing trace or hub dump files to a path. NetRefresher is an internal member, so only
 * this assembly can read it, and KeepAlivePolling can be set but not read.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Networks
{
    public interface INetwork : IDisposable
    {
        IEnumerable<INode> Nodes { get; }
        string Name { get; }
        cliNodeNetSource NetworkSource { get; }
        bool Online { get; }
        IWeakEvent<PropertyChangedEventArgs> PropertyChanged { get; }
        NetworkState NetState { get; }
        INetworkPoller Poller { get; }
        internal IRefresher NetRefresher { get; }
        bool KeepAlivePolling { set; } // true: operate at multipole/2 pole-cycle level, false: operate at 4 pole-cycle level
        void EStop(EStopType eStopType);
        cliIPort GetCliIPort();
        void ProcessNetChangedEvent();
        void SignalNetChanging();
        void CreateTraceDumpFile(string path);
        void CreateHubDumpFile(string path);
    }
}
