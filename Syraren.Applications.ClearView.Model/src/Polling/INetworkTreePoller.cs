/*
 * Holds one poller per network and stops them all through StopPolling.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Polling
{
    public interface INetworkTreePoller
    {
        IList<INetworkPoller> NetworkPollers { get; }
        void StopPolling();
    }
}
