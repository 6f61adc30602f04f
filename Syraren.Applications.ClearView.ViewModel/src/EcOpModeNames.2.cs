/*
 * Gives each operating mode listed here a display name for the view.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel
{
    public struct EcOpModeNames
    {
        /// <summary>
        /// Holds exactly five entries; looking up a mode not listed here through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly IDictionary<EcOperatingModes, string> Names = new Dictionary<EcOperatingModes, string>
        {
            { EcOperatingModes.InternalMotionGen, "Internal Motion Generator"},
            { EcOperatingModes.Homing, "Homing"},
            { EcOperatingModes.CSP, "Cyclic Synchronous Position (CSP)"},
            { EcOperatingModes.CSV, "Cyclic Synchronous Velocity (CSV)"},
            { EcOperatingModes.CST, "Cyclic Synchronous Torque (CST)"}
        };
    }
}
