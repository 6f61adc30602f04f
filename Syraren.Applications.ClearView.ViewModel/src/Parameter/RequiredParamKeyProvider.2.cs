/*
 * Maps a unit type, a parameter key or a unit object to the key of another parameter whose value
 * is needed to convert it. In most cases that parameter is the position scaler. Each
 * LookupRequiredParam overload reads exactly one static table. On a miss it returns false and sets
 * linkedKey to the enum's default value. ParamVMFactory uses the key table first and the unit-type
 * table second.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.SupportClasses;
using Syraren.Utilities.Units;
using sFndCLIWrapper;
using CLIWrapper = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// The three tables are private, and the code here only reads them.
    /// </summary>
    public static class RequiredParamKeyProvider
    {
        /// <summary>
        /// Nine unit types map to cliPositionScaler and UNIT_POS_RPM maps to cliEncoderDensity. Any
        /// unit type not listed returns false.
        /// </summary>
        public static bool LookupRequiredParam(CLIWrapper.cliUnitTypes unitType, out CLIWrapper.ParameterKeys linkedKey)
        {
            return UnitTypeDictionary.TryGetValue(unitType, out linkedKey);
        }

        /// <summary>
        /// Three keys map to cliPositionScaler and cliDistanceToNextWp maps to
        /// cliWaypointDistanceScaler. Because ParamVMFactory checks this table first, an entry here
        /// decides the link before the unit type is looked at.
        /// </summary>
        public static bool LookupRequiredParam(CLIWrapper.ParameterKeys key, out CLIWrapper.ParameterKeys linkedKey)
        {
            return ParamKeyDictionary.TryGetValue(key, out linkedKey);
        }

        /// <summary>
        /// The lookup uses the dictionary's default comparer for IUnit, so a match depends on the
        /// argument's Equals and GetHashCode agreeing with one of the four listed unit objects.
        /// </summary>
        public static bool LookupRequiredParam(IUnit unit, out CLIWrapper.ParameterKeys linkedKey)
        {
            return UnitDictionary.TryGetValue(unit, out linkedKey);
        }

        // Acts as a map between an UnitType and the linked key needed to calculate the value.
        private static readonly IDictionary<CLIWrapper.cliUnitTypes, CLIWrapper.ParameterKeys> UnitTypeDictionary = new Dictionary<CLIWrapper.cliUnitTypes, CLIWrapper.ParameterKeys>()
        {
            {
                CLIWrapper.cliUnitTypes.UNIT_VEL_COUNTS_PER_SEC,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_ENCODERPOSITION,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_ACC_SAMPLES_PER_SEC_SQ,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_CURVE_SAMPLES,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_HOSTPOSITION,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_POSITION,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_VELOCITY,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_ACCELERATION,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_ACC_COUNTS_PER_SEC_SQ,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.cliUnitTypes.UNIT_POS_RPM,
                CLIWrapper.ParameterKeys.cliEncoderDensity
            }
        };

        // Acts as a map between an individual Parameter and the linked key needed to calculate the value.
        private static readonly IDictionary<CLIWrapper.ParameterKeys, CLIWrapper.ParameterKeys> ParamKeyDictionary = new Dictionary<CLIWrapper.ParameterKeys, CLIWrapper.ParameterKeys>()
        {
            {
                CLIWrapper.ParameterKeys.cliTrackingErrLimit,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.ParameterKeys.cliDistanceToNextWp,
                CLIWrapper.ParameterKeys.cliWaypointDistanceScaler
            },
            {
                CLIWrapper.ParameterKeys.cliMonitorAmplitude,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                CLIWrapper.ParameterKeys.cliSineCommandAmplitude,
                CLIWrapper.ParameterKeys.cliPositionScaler
            }
        };

        // Acts as a map between an individual Unit and the linked key needed to calculate the value.
        private static readonly Dictionary<IUnit, CLIWrapper.ParameterKeys> UnitDictionary = new Dictionary<IUnit, CLIWrapper.ParameterKeys>()
        {
            {
                Velocity.CountsPerSecond,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                Velocity.RPM,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                Acceleration.CountsPerSecondSquared,
                CLIWrapper.ParameterKeys.cliPositionScaler
            },
            {
                Acceleration.RpmPerSecond,
                CLIWrapper.ParameterKeys.cliPositionScaler
            }
        };
    }
}
