/*
 * Carries COM port names, each mapped to a flag, plus whether the change came from a device
 * enumeration; Empty builds a new empty dictionary with the flag false on every access.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal class ComPortChangedEventArgs : EventArgs
    {
        private readonly Dictionary<string, bool> m_comPorts;
        private readonly bool m_isDeviceEnumeration;

        internal static ComPortChangedEventArgs Empty => new ComPortChangedEventArgs(new Dictionary<string,bool>(), false);

        public ComPortChangedEventArgs(Dictionary<string,bool> comPorts, bool isEnumeration = false)
        {
            m_comPorts = comPorts;
            m_isDeviceEnumeration = isEnumeration;
        }

        public Dictionary<string, bool> ComPorts => m_comPorts;

        public bool IsEnumeration => m_isDeviceEnumeration;
    }
}
