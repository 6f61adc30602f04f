/*
 * Maps each drive operating mode to its user-facing label through one shared static table.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Holds no instance data, so the struct only hosts the static table.
    /// </summary>
    public struct EcOpModeNames
    {
        /// <summary>
        /// Built once at type initialization with eight modes; indexing a mode not listed throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static readonly IDictionary<EcOperatingMode, string> Names =
            new Dictionary<EcOperatingMode, string> {
                { EcOperatingMode.InternalMotionGen, "Internal Motion Generator" },
                { EcOperatingMode.Pp, "Profile Position (PP)" },
                { EcOperatingMode.Pv, "Profile Velocity (PV)" },
                { EcOperatingMode.Tq, "Profile Torque (TQ)" },
                { EcOperatingMode.Homing, "Homing (HM)" },
                { EcOperatingMode.Csp, "Cyclic Synchronous Position (CSP)" },
                { EcOperatingMode.Csv, "Cyclic Synchronous Velocity (CSV)" },
                { EcOperatingMode.Cst, "Cyclic Synchronous Torque (CST)" }
            };
    }
}
