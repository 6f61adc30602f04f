/*
 * Answers which drive parameter must be present before a given unit type, parameter key or unit
 * object can be used. It does this with three fixed lookup tables that are built once and only
 * read afterwards. Each LookupRequiredParam overload is a TryGetValue on its own table, so a false
 * return means no requirement is recorded and linkedKey holds the default key. SkipRequiredParam
 * also reads the parameter table, but treats an entry mapped to the default key as a marker that
 * the key needs nothing. RequiredParamNotAvailableException is a plain exception type that carries
 * a message and an optional inner exception.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    public static class RequiredParamKeyProvider
    {
        /// <summary>
        /// Several unit types share the same required key, and an unlisted unit type returns false
        /// rather than throwing.
        /// </summary>
        public static bool LookupRequiredParam(cliUnitTypes unitType, out ParameterKeys linkedKey)
        {
            return UnitTypeDictionary.TryGetValue(unitType, out linkedKey);
        }

        /// <summary>
        /// A true result can still carry the default key, as for the entry listed as having no
        /// required parameter, so callers must use SkipRequiredParam to tell that case apart.
        /// </summary>
        public static bool LookupRequiredParam(ParameterKeys key, out ParameterKeys linkedKey)
        {
            return ParamKeyDictionary.TryGetValue(key, out linkedKey);
        }

        /// <summary>
        /// Matching uses the dictionary's default equality on IUnit, so only the four listed unit
        /// objects, or units equal to them under their own equality, are found.
        /// </summary>
        public static bool LookupRequiredParam(IUnit unit, out ParameterKeys linkedKey)
        {
            return UnitDictionary.TryGetValue(unit, out linkedKey);
        }

        public static bool SkipRequiredParam(ParameterKeys key)
        {
            // Both conditions are needed because a missing key also leaves the out value at
            // default, so the TryGetValue result separates "not listed" from "listed as needing
            // nothing". For example, key 804 gives true, key 23 gives false because it maps to a
            // real key, and an unlisted key gives false.
            return ParamKeyDictionary.TryGetValue(key, out key) && key == default(ParameterKeys);
        }

        #region private members

        /// <summary>
        /// Lookup table of the parameter required based on the unit type.
        /// </summary>
        private static readonly IDictionary<cliUnitTypes, ParameterKeys> UnitTypeDictionary = new Dictionary<cliUnitTypes, ParameterKeys>
        {
            { cliUnitTypes.DX_REV, ParameterKeys.StepResActive },
            { cliUnitTypes.VEL_RPM, ParameterKeys.StepResActive },
            { cliUnitTypes.VEL_RPS, ParameterKeys.StepResActive },
            { cliUnitTypes.VEL_TICK_MSEC, ParameterKeys.StepResActive },
            { cliUnitTypes.VEL_TICKS_S, ParameterKeys.StepResActive },
            { cliUnitTypes.VEL_TICKS_S2, ParameterKeys.StepResActive },
            { cliUnitTypes.VEL_TICK_MSEC2, ParameterKeys.StepResActive },
            { cliUnitTypes.TORQUE_LIMIT, ParameterKeys.IMax }
        };

        /// <summary>
        /// Lookup table of linked parameters based on the selected key.
        /// </summary>
        private static readonly IDictionary<ParameterKeys, ParameterKeys> ParamKeyDictionary = new Dictionary<ParameterKeys, ParameterKeys>
        {
            { ParameterKeys.TrackingErrorLimit, ParameterKeys.StepResActive },
            { ParameterKeys.PulseVelocityAdj, ParameterKeys.StepResolution },
            { ParameterKeys.MonitorAmplitude, ParameterKeys.StepResActive },
            { ParameterKeys.MonitorAmplitude1, ParameterKeys.StepResActive },
            { (ParameterKeys)709, (ParameterKeys)814 },
            { (ParameterKeys)713, (ParameterKeys)815 },
            { (ParameterKeys)717, (ParameterKeys)816 },
            { (ParameterKeys)721, (ParameterKeys)817 },
            { (ParameterKeys)698, (ParameterKeys)814 },
            { (ParameterKeys)699, (ParameterKeys)814 },
            { (ParameterKeys)700, (ParameterKeys)815 },
            { (ParameterKeys)701, (ParameterKeys)815 },
            { (ParameterKeys)702, (ParameterKeys)816 },
            { (ParameterKeys)703, (ParameterKeys)816 },
            { (ParameterKeys)704, (ParameterKeys)817 },
            { (ParameterKeys)705, (ParameterKeys)817 },

            /* no required parameter */
            { ParameterKeys.IP_ENCODER_CURRENT_VELOCITY, default(ParameterKeys) }
        };

        /// <summary>
        /// Lookup table of linked units based on the selected unit.
        /// This is different from the key dictionaries because this mapping relies on the constructor selected the correct unit type.
        /// </summary>
        private static readonly Dictionary<IUnit, ParameterKeys> UnitDictionary = new Dictionary<IUnit, ParameterKeys>()
        {
            { Velocity.CountsPerSecond, ParameterKeys.StepResActive },
            { Velocity.RPM, ParameterKeys.StepResActive },

            { Acceleration.CountsPerSecondSquared, ParameterKeys.StepResActive },
            { Acceleration.RpmPerSecond, ParameterKeys.StepResActive }
        };

        #endregion
    }

    /// <summary>
    /// [Serializable] together with the protected (SerializationInfo, StreamingContext) constructor
    /// follows the standard serializable exception pattern.
    /// </summary>
    [Serializable]
    public class RequiredParamNotAvailableException : Exception
    {
        public RequiredParamNotAvailableException(string message) : base(message) { }
        public RequiredParamNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
        protected RequiredParamNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
