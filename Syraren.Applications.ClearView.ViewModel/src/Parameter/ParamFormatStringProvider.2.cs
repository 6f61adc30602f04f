/*
 * Chooses the composite format string used to print a parameter value, either in drive units or in
 * application units. Drive formatting looks up a small per-key table and otherwise uses a grouped
 * format with up to four decimals. Application formatting for a classic parameter first checks a
 * per-key table, then the unit type, then the parameter's value type. An EtherCAT parameter is
 * formatted by its unit object and then by its value type. ParameterVM passes the result on as its
 * FormatString and uses GetDriveFormatString directly in drive view mode.
 */
#nullable enable

using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Parameter Format Strings
    /// </summary>
    internal static class ParamFormatStringProvider
    {
        /// <summary>
        /// Percent values print as whole numbers; this is the same text as INT_COMMA_FORMAT.
        /// </summary>
        internal const string PERCENT_FORMAT = "{0:N0}";
        internal const string VOLT_FORMAT = "{0:N1}";
        internal const string STRING_FORMAT = "{0}";

        internal const string DOUBLE_FORMAT = "{0:N2}";

        /// <summary>
        /// Thousands separators with no decimals: 12345.6 prints as 12,346.
        /// </summary>
        internal const string INT_COMMA_FORMAT = "{0:N0}";
        internal const string INT_FORMAT = "{0:0}";

        internal const string TRQ_LIMIT_FORMAT = "{0:0.0#}";

        internal const string DEFAULT_FORMAT = "{0:N}";
        /// <summary>
        /// Grouped with up to four optional decimals: 1234.5 prints as 1,234.5 and 2.0 prints as 2.
        /// </summary>
        internal const string DEFAULT_DRIVE_FORMAT = "{0:#,##0.####}";

        /// <summary>
        /// Per-key overrides for application display; they take priority over every unit-type rule
        /// in GetDefaultFormatString.
        /// </summary>
        private static readonly Dictionary<sFndCLIWrapper.ParameterKeys, string> AppKeySpecificFormat = new Dictionary<sFndCLIWrapper.ParameterKeys, string>
        {
            {sFndCLIWrapper.ParameterKeys.k_portSendClassInitialized, "{0:0}"},
            {sFndCLIWrapper.ParameterKeys.k_actualStateTimeMs, "{0:N0}"},
            {sFndCLIWrapper.ParameterKeys.k_cpuTemp, "{0:N0}"},
            {sFndCLIWrapper.ParameterKeys.k_fieldOrientationAngleElec_d, $"{{0:0}}"},

            //--------------Hex Format----------
            {sFndCLIWrapper.ParameterKeys.k_baseStatusWarnFlags, "0x{0:X4}"},
            {sFndCLIWrapper.ParameterKeys.k_baseStatusWarnFlags_ci, "0x{0:X4}"},

            [sFndCLIWrapper.ParameterKeys.k_torqueActualTargetCmd_d] = ParamFormatStringProvider.INT_FORMAT,
            [sFndCLIWrapper.ParameterKeys.k_ampsActualTargetCmd_d] = ParamFormatStringProvider.INT_COMMA_FORMAT,
            [sFndCLIWrapper.ParameterKeys.k_ampsActualTargetCmdQControl_d] = ParamFormatStringProvider.DOUBLE_FORMAT,

            {sFndCLIWrapper.ParameterKeys.k_busVoltageThreshold_d, "{0:N2}"},
            {sFndCLIWrapper.ParameterKeys.k_voltsActualTargetCmdQControl_d, "{0:#,##0.####}"}
        };

        /// <summary>
        /// Per-key overrides for drive display; every other key uses DEFAULT_DRIVE_FORMAT.
        /// </summary>
        private static readonly Dictionary<sFndCLIWrapper.ParameterKeys, string> DriveKeySpecificFormat = new Dictionary<sFndCLIWrapper.ParameterKeys, string>
        {
            //--------------Hex Format----------
            {sFndCLIWrapper.ParameterKeys.k_baseStatusWarnFlags, "0x{0:X4}"},
            {sFndCLIWrapper.ParameterKeys.k_baseStatusWarnFlags_ci, "0x{0:X4}"},
        };


        /// <summary>
        /// Used for both the value and the maximum value when the view mode is Drive.
        /// </summary>
        public static string GetDriveFormatString(sFndCLIWrapper.ParameterKeys key)
        {
            if (DriveKeySpecificFormat.TryGetValue(key, out string? driveFormatString))
            {
                return driveFormatString;
            }
            return ParamFormatStringProvider.DEFAULT_DRIVE_FORMAT;
        }


        /// <summary>
        /// Key overrides win first, then the unit type, and only unknown unit types fall through to
        /// checks on the value type.
        /// </summary>
        public static string GetDefaultFormatString(IParameterBase parameter)
        {
            if (AppKeySpecificFormat.TryGetValue(parameter.ParameterKey, out string? appFormatString))
            {
                return appFormatString;
            }

            switch (parameter.CliUnitTypes)
            {
                case sFndCLIWrapper.cliUnitTypes.UNITS_HEX:
                    // Hex should match the size
                    uint hexLength = parameter.Size * 2;
                    // Two hex digits per unit of Size, padded with zeros: Size 2 gives 0x{0:X4},
                    // so 255 prints as 0x00FF.
                    return $"0x{{0:X{hexLength}}}";
                case sFndCLIWrapper.cliUnitTypes.UNITS_TORQUE_LIMIT:
                    return ParamFormatStringProvider.TRQ_LIMIT_FORMAT;
                case sFndCLIWrapper.cliUnitTypes.UNITS_PERCENT:
                    return ParamFormatStringProvider.PERCENT_FORMAT;
                case sFndCLIWrapper.cliUnitTypes.UNITS_VOLTAGE:
                    return ParamFormatStringProvider.VOLT_FORMAT;
                // Count-like units print as whole numbers with grouping.
                case sFndCLIWrapper.cliUnitTypes.UNITS_NEG_ONE_INDEXED:
                case sFndCLIWrapper.cliUnitTypes.UNITS_POS_COUNTS:
                case sFndCLIWrapper.cliUnitTypes.UNITS_CONVERTABLE_COUNTS:
                case sFndCLIWrapper.cliUnitTypes.UNITS_NEG_ONE_INDEXED_POS_COUNTS:
                    return ParamFormatStringProvider.INT_COMMA_FORMAT;
                case sFndCLIWrapper.cliUnitTypes.UNITS_STRING:
                    return ParamFormatStringProvider.STRING_FORMAT;
                case sFndCLIWrapper.cliUnitTypes.UNITS_FRACTIONAL:
                case sFndCLIWrapper.cliUnitTypes.UNITS_GAIN:
                case sFndCLIWrapper.cliUnitTypes.UNITS_PERCENT_100:
                    return ParamFormatStringProvider.DOUBLE_FORMAT;
                // Any integer parameter type prints with grouping and no decimals.
                default:
                    // Default to Integer
                    if (parameter is IParameter<int> || parameter is IParameter<uint> ||
                        parameter is IParameter<short> || parameter is IParameter<ushort> ||
                        parameter is IParameter<long> || parameter is IParameter<ulong>)
                    {
                        return ParamFormatStringProvider.INT_COMMA_FORMAT;
                    }
                    else if (parameter is IParameter<double> doubleParam && doubleParam.ScaleFromBase == 1.0)
                    {
                        return ParamFormatStringProvider.INT_COMMA_FORMAT;
                    }

                    return ParamFormatStringProvider.DOUBLE_FORMAT;
            }
        }

        /// <summary>
        /// The unit object's type is checked in order, and TorqueLimit and Fractional print without
        /// decimals.
        /// </summary>
        public static string GetDefaultFormatString(IEcParameterBase parameter)
        {
            IUnit unit = parameter.UnitType;
            if (unit is TorqueLimit || unit is Fractional)
            {
                return ParamFormatStringProvider.PERCENT_FORMAT;
            }
            else if (unit is ElectricalPotential)
            {
                return ParamFormatStringProvider.VOLT_FORMAT;
            }
            else if (unit is Position || unit is Time)
            {
                return ParamFormatStringProvider.INT_COMMA_FORMAT;
            }
            else if (unit is Acceleration || unit is Velocity || unit is Jerk)
            {
                return ParamFormatStringProvider.DOUBLE_FORMAT;
            }
            else
            {
                // Default to Integer
                if (parameter is IEcParameter<int> || parameter is IEcParameter<uint> ||
                    parameter is IEcParameter<short> || parameter is IEcParameter<ushort> ||
                    parameter is IEcParameter<long> || parameter is IEcParameter<ulong>)
                {
                    return ParamFormatStringProvider.INT_COMMA_FORMAT;
                }

                return ParamFormatStringProvider.STRING_FORMAT;
            }
        }
    }
}
