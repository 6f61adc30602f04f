/*
 * Carries a snapshot of port names, each mapped to whether it is plugged in, plus a flag marking
 * events raised from an enumeration pass.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
	/// <summary>
	/// This class is used to send more infromation to the subscriber so they know what com ports are plugged in.
	/// </summary>
	internal class ComPortChangedEventArgs : EventArgs
	{
        /// <summary>
        /// Constructor and property initialization
        /// </summary>
        /// <param name="comPorts"></param>
        /// <param name="isEnumeration"></param>
        public ComPortChangedEventArgs(Dictionary<string, bool> comPorts, bool isEnumeration = false)
        {
            // The dictionary reference is stored as given, so later changes made by the sender
            // show through.
            ComPorts = comPorts;
            IsEnumeration = isEnumeration;
        }

        /// <summary>
        /// An empty Dictionary of com ports
        /// </summary>
        internal static ComPortChangedEventArgs Empty
        {
            get
            {
                // Each access builds a new instance with its own empty dictionary, so callers
                // never share or alter a common one.
                return new ComPortChangedEventArgs(new Dictionary<string, bool>());
            }
        }

        /// <summary>
        /// This is a Dictionary of key value pairs of string port names and bool; true if port is plugged in.
        /// </summary>
        public Dictionary<string, bool> ComPorts { get; }

        /// <summary>
        /// This is a bool; true when being sent from a com port enumeration loop.
        /// </summary>
        public bool IsEnumeration { get; }
    }
}
