/*
 * Carries, read-only, which network changed state and whether it is now online, both set once at
 * construction.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Networks
{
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
