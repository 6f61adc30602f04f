/*
 * Operating mode codes with explicit, gapped values 0, 1, 3, 4, 6, 8, 9 and 10. Casting 2, 5 or 7
 * to this type still succeeds, but the result matches no named member, so check raw numbers with
 * Enum.IsDefined.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum EcOperatingMode
    {
        /// <summary>Internal motion generation - profile type specified by the HM02-Motion profile type field</summary>
        InternalMotionGen = 0,
        /// <summary>Profile position</summary>
        Pp = 1,
        /// <summary>Profile velocity </summary>
        Pv = 3,
        /// <summary>Profile torque</summary>
        Tq = 4,
        /// <summary>Homing mode</summary>
        Homing = 6,
        /// <summary>Cyclic synchronous position - ClearLink pulse train</summary>
        Csp = 8,
        /// <summary>Cyclic synchronous velocity </summary>
        Csv = 9,
        /// <summary>Switched to Cyclic synchronous torque</summary>
        Cst = 10,
    }
}
