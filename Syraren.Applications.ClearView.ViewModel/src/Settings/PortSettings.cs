/*
 * Holds the serial ports the network tree opens at start and after a firmware update. An empty
 * list, the default, leaves the choice to port auto-detection.
 */
using System.Collections.Generic;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Settings
{
    /// <summary>
    /// Port selection saved with the application settings.
    /// </summary>
    /// <seealso cref="ISerializable" />
    public class PortSettings : ISerializable
    {
        public PortSettings()
        {
            ApplyDefaults();
        }

        public void ApplyDefaults()
        {
            PortNames = new List<string>();
        }

        /// <summary>
        /// Port names such as "COM3", at most three of which become networks.
        /// </summary>
        public List<string> PortNames { get; set; }
    }
}
