/*
 * Holds composite format strings for velocity and acceleration values by unit style; velocity
 * keeps up to two decimals in both styles, acceleration up to three in Counts and none in Rpm,
 * with separators taken from the formatting culture.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Units
{
	/// <summary>
	/// This class defines how unit numerical values are formatted for display to the user.
	/// <para>
	/// The decimal precision of display units are defined with Format Specifiers as defined by Microsoft.
	/// See <see href="https://docs.microsoft.com/en-us/dotnet/standard/base-types/standard-numeric-format-strings">Microsoft Docs</see> for information on the specification of these strings.
	/// </para></summary>
	class UnitFormatting
	{
		internal static readonly Dictionary<UnitStyle, string> VelocityDecimalPlaces = new Dictionary<UnitStyle, string>
		{
			{ UnitStyle.Counts, FORMAT_COMMA_SEPARATED_ZERO_MIN_TWO_MAX_DECIMAL_PLACES },
			{ UnitStyle.Rpm, FORMAT_COMMA_SEPARATED_ZERO_MIN_TWO_MAX_DECIMAL_PLACES }
		};

		/// <summary>
		/// Only Counts and Rpm are keys, so an indexer lookup with any other style throws
		/// KeyNotFoundException.
		/// </summary>
		internal static readonly Dictionary<UnitStyle, string> AccelerationDecimalPlaces = new Dictionary<UnitStyle, string>
		{
			{ UnitStyle.Counts, FORMAT_COMMA_SEPARATED_ZERO_MIN_THREE_MAX_DECIMAL_PLACES },
			{ UnitStyle.Rpm, FORMAT_COMMA_SEPARATED_ZERO_MIN_ZERO_MAX_DECIMAL_PLACES }
		};

		/// <summary>
		/// In en-US, 1234.5678 gives 1,234.568 and 5 gives 5, since # decimal places are dropped
		/// when they are zero.
		/// </summary>
		internal const string FORMAT_COMMA_SEPARATED_ZERO_MIN_THREE_MAX_DECIMAL_PLACES = "{0:#,##0.###}";
		internal const string FORMAT_COMMA_SEPARATED_ZERO_MIN_TWO_MAX_DECIMAL_PLACES = "{0:#,##0.##}";
		internal const string FORMAT_COMMA_SEPARATED_ZERO_MIN_ZERO_MAX_DECIMAL_PLACES = "{0:N0}";
	}
}
