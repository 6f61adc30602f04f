/*
 * Chooses the .NET composite format string used to print a parameter. Drive mode uses
 * GetDriveFormatString, which special-cases only a few hex identifiers. Application-mode defaults
 * come from GetDefaultFormatString, which checks a per-key table first, then the parameter's unit
 * type, and falls back on the value's .NET type. The second overload does the same for EtherCAT
 * parameters, which describe their units with IUnit objects instead of the CLI unit enum.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.Units;

#nullable enable
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
	internal static class ParamFormatStringProvider
	{
		/// <summary>
		/// N0 groups thousands and shows no decimals, N1 and N2 show one or two decimals, 0.0#
		/// shows one or two decimals without grouping, and #,##0.#### groups thousands with up to
		/// four decimals and no trailing zeros. Example in an English culture: 12345.25 prints as
		/// 12,345 with N0, and as 12,345.25 with N2 and with the drive format.
		/// </summary>
		internal const string PERCENT_FORMAT = "{0:N0}";
		internal const string VOLT_FORMAT = "{0:N1}";
		internal const string STRING_FORMAT = "{0}";
		internal const string DOUBLE_FORMAT = "{0:N2}";
		internal const string INT_COMMA_FORMAT = "{0:N0}";
		internal const string INT_FORMAT = "{0:0}";
		internal const string TRQ_LIMIT_FORMAT = "{0:0.0#}";
		internal const string DEFAULT_FORMAT = "{0:N}";
		internal const string DEFAULT_DRIVE_FORMAT = "{0:#,##0.####}";

		/// <summary>
		/// Per-key overrides, checked before any unit-type rule. X4 prints at least four uppercase
		/// hex digits, so 171 prints as 0x00AB.
		/// </summary>
		private static readonly Dictionary<
			sFndCLIWrapper.ParameterKeys,
			string
		> AppKeySpecificFormat = new()
		{
			{sFndCLIWrapper.ParameterKeys.FMM_TIMEOUT,						INT_FORMAT },
			{sFndCLIWrapper.ParameterKeys.ANALOG_CMD_MIN_RANGE_MODE_1,		PERCENT_FORMAT },
			{sFndCLIWrapper.ParameterKeys.ANALOG_CMD_MAX_RANGE_MODE_1,		PERCENT_FORMAT },
			{sFndCLIWrapper.ParameterKeys.COMM_TIMEOUT,						INT_FORMAT },
			{sFndCLIWrapper.ParameterKeys.IDENTITY_VENDORID,				"0x{0:X4}" },
			{sFndCLIWrapper.ParameterKeys.IDENTITY_PRODUCTCODE,				"0x{0:X4}" },
			{sFndCLIWrapper.ParameterKeys.PWM_FREQ_HZ_1,					INT_FORMAT },
			{sFndCLIWrapper.ParameterKeys.ANALOG_CMD_DEADBAND_MODE_1,		INT_COMMA_FORMAT },
			{sFndCLIWrapper.ParameterKeys.PWM_FREQ_HZ_2,					DOUBLE_FORMAT },
			{sFndCLIWrapper.ParameterKeys.ANALOG_CMD_GAIN_MODE_1,			DOUBLE_FORMAT },
			{sFndCLIWrapper.ParameterKeys.GPIO_USB_COM_PORT_NAME,			DEFAULT_DRIVE_FORMAT },
		};


		/// <summary>
		/// Only these keys differ from DEFAULT_DRIVE_FORMAT in drive mode. X8 pads to eight hex
		/// digits.
		/// </summary>
		private static readonly Dictionary<
			sFndCLIWrapper.ParameterKeys,
			string
		> DriveKeySpecificFormat = new()
		{
			{sFndCLIWrapper.ParameterKeys.IDENTITY_VENDORID,				"0x{0:X4}"},
			{sFndCLIWrapper.ParameterKeys.IDENTITY_PRODUCTCODE,				"0x{0:X4}"},
			{sFndCLIWrapper.ParameterKeys.GPIO_UNIT_SER_ADR,				"0x{0:X8}"}
		};

		/// <summary>
		/// Get the string format for a Drive parameter with the given <paramref name="key"/>
		/// </summary>
		/// <param name="key"></param>
		/// <returns>A C# non-type-assumptive string format</returns>
		public static string GetDriveFormatString(sFndCLIWrapper.ParameterKeys key)
		{
			if(DriveKeySpecificFormat.TryGetValue(key, out var formatValue))
			{
				return formatValue;
			}
			return DEFAULT_DRIVE_FORMAT;
		}

		public static string GetDefaultFormatString(INodeParameterBase parameter)
		{
			// A key-specific entry wins even when the unit type would choose a different format.
			if(AppKeySpecificFormat.TryGetValue(parameter.ParamKey, out var formatValue))
			{
				return formatValue;
			}

			switch(parameter.CliUnitTypes)
			{
				case sFndCLIWrapper.cliUnitTypes.SHIFTED_32: // Bitfield
					// Gives Size times two hex digits; the doubled braces produce literal braces.
					// A Size of 4 gives "0x{0:X8}", so 255 prints as 0x000000FF.
					uint shiftMax = parameter.Size * 2;// formatting 2-character hex such as "CD" as "0xCD"
					return $"0x{{0:X{shiftMax}}}";

				case sFndCLIWrapper.cliUnitTypes.PERCENT_SIX_4: // Torque limit
					return TRQ_LIMIT_FORMAT;

				case sFndCLIWrapper.cliUnitTypes.VEL_RPM: // RPM
					return INT_COMMA_FORMAT;

				case sFndCLIWrapper.cliUnitTypes.VOLT:
					return VOLT_FORMAT;

				case sFndCLIWrapper.cliUnitTypes.DX_TICK: // Position counts
				case sFndCLIWrapper.cliUnitTypes.VEL_TICKS_S: // Velocity counts
				case sFndCLIWrapper.cliUnitTypes.VEL_TICKS_S2: // Acceleration counts
				case sFndCLIWrapper.cliUnitTypes.COUNTS_PER_S_3: // Jerk counts
					return INT_COMMA_FORMAT;

				case sFndCLIWrapper.cliUnitTypes.STRING:
					return STRING_FORMAT;

				case sFndCLIWrapper.cliUnitTypes.TIME_MSEC: // Time
				case sFndCLIWrapper.cliUnitTypes.TIME_S: // Hard Timeout
				case sFndCLIWrapper.cliUnitTypes.PER_MILLISECOND: // Load sensor process time
				case sFndCLIWrapper.cliUnitTypes.VOLTAGE_PER_S: // Load Loop Rate
				case sFndCLIWrapper.cliUnitTypes.TIME_USEC:
					return DOUBLE_FORMAT;

				// Integer types print grouped with no decimals, and so do double parameters whose
				// ScaleFromBase is 1. Scaled doubles and everything else get two decimals.
				default:
					// Unconvertables
					if(parameter is IParameter<int>
						|| parameter is IParameter<uint>
						|| parameter is IParameter<short>
						|| parameter is IParameter<ushort>
						|| parameter is IParameter<long>
						|| parameter is IParameter<ulong>
					)
					{
						return INT_COMMA_FORMAT;
					}
					else if(parameter is INodeParameter<double> dp				// Convertables
						&& dp.ScaleFromBase == 1							// Unscaled
					)
					{
						return INT_COMMA_FORMAT;
					}
					
					return DOUBLE_FORMAT;
			}
		}
		
		public static string GetDefaultFormatString(IEcParameterBase parameter)
		{
			// Get the string format for a parameter that has a unique UnitType structure, e.g. TorqueLimit
			IUnit unitType = parameter.UnitType;
			
			// Unit objects are tested in order. TorqueLimit and Fractional print as whole numbers
			// here, unlike the 0.0# torque format of the CLI overload. Parameters with no matching
			// unit print as grouped integers for integer types and as plain {0} otherwise.
			if(unitType is TorqueLimit || unitType is Fractional)
			{
				// Tq Limit
				return INT_COMMA_FORMAT;
			}
			else if(unitType is ElectricalPotential)
			{
				// Volts
				return VOLT_FORMAT;
			}
			else if(unitType is Position || unitType is Time)
			{
				// Position or Time
				return INT_COMMA_FORMAT;
			}
			else if(unitType is Acceleration || unitType is Velocity || unitType is Jerk)
			{
				// Acceleration, Velocity or Jerk
				return DOUBLE_FORMAT;
			}
			else
			{
				// Unconvertables
				if(parameter is IParameter<int>
					|| parameter is IParameter<uint>
					|| parameter is IParameter<short>
					|| parameter is IParameter<ushort>
					|| parameter is IParameter<long>
					|| parameter is IParameter<ulong>
				)
				{
					return INT_COMMA_FORMAT;
				}

				// This is the default format for EC parameters that have no unit type definitions
				return STRING_FORMAT;
			}
		}
	}
}
