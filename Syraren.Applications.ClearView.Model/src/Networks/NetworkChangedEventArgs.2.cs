/*
 * Carries which network raised a communication status change and whether it is now online; both
 * values are fixed by the constructor and exposed read-only.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Networks
{
    /// <summary>
    /// Event arguments for the <see cref="INetwork.CommunicationStatusChanged"/> event.
    /// </summary>
    public class NetworkChangedEventArgs : EventArgs
    {
        public NetworkChangedEventArgs(INetwork port, bool isOnline)
        {
            NetworkIsOnline = isOnline;
            Port = port;
        }

        public bool NetworkIsOnline { get; }

        public INetwork Port { get; }
    }
}
