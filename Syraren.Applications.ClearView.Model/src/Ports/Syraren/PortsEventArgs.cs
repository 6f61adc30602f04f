/*
 * Carries the set of networks that were current when PortProvider raised PortsChanged.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Networks;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
	internal class PortsEventArgs : EventArgs
	{
		/// <summary>
		/// Builds a new args object with an empty list on every access.
		/// </summary>
		internal static PortsEventArgs Empty => new PortsEventArgs(new List<INetwork>());

		public PortsEventArgs(IEnumerable<INetwork> ports)
		{
			Ports = ports;
		}

		public IEnumerable<INetwork> Ports { get; }
	}

}
