/*
 * Converts unit codes found in the device description into the program's unit objects. Lookup uses
 * the exact text, including the "#x" prefix and letter case, so a code written in another form, or
 * one not in the table, is not mapped.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
	internal static class EcUnitMapping
	{
		private static readonly Dictionary<string, IUnit> UnitDictionary = new()
		{
			{ "#xFD030000", Time.MilliSeconds },
			{ "#xF7030000", new PrefixedUnit(Prefix.Nano, Time.Seconds) },
			{ "#x00B50000", Position.Counts },
			{ "#x00B50300", Velocity.CountsPerSecond },
			{ "#x00B55700", Acceleration.CountsPerSecondSquared },
			{ "#x00B44700", Velocity.RPM },
			{ "#x00B40000", Position.Revolutions },
			{ "#x00C00000", ElectricalAngle.Degrees },
			{ "#x00040000", ElectricalCurrent.Amperage },
			{ "#xFD040000", new PrefixedUnit(Prefix.Milli, ElectricalCurrent.Amperage) },
			{ "#x00260000", ElectricalPotential.Voltage },
			{ "#xFD260000", new PrefixedUnit(Prefix.Milli, ElectricalPotential.Voltage) },
			{ "#x002D0000", Temperature.Celsius },
			{ "#x00C10000", Fractional.Percent },
			{ "#x00C20000", TorqueLimit.PercentMax },
			{ "#xFFC20000", new PrefixedUnit(Prefix.Deci, TorqueLimit.PercentMax) }
		};

		/// <summary>
		/// Returns false and a null unit for any code not in the table, and the parameter then has
		/// no unit.
		/// </summary>
		public static bool TryMapUnit(string cliUnit, [NotNullWhen(true)] out IUnit? unit)
		{
			return UnitDictionary.TryGetValue(cliUnit, out unit);
		}
	}
}
