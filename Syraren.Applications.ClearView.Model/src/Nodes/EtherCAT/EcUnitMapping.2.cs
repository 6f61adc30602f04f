/*
 * Translates the unit text from an ESI Unit element into a unit object by exact string match.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT {
	internal static class EcUnitMapping {
		/// <summary>
		/// Keys must match the ESI text exactly, including the "#x" prefix and letter case, since
		/// the dictionary uses its default ordinal comparer.
		/// </summary>
		private static readonly Dictionary<string, IUnit> UnitDictionary = new Dictionary<string, IUnit>() {
			{ "#xFD030000", Utilities.Units.Time.MilliSeconds },
			{ "#xF7030000", new PrefixedUnit(Prefix.Nano, Utilities.Units.Time.Seconds) },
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
			{ "#x00C10000", TorqueLimit.PercentMax },
			{ "#xFFC10000", new PrefixedUnit(Prefix.Deci, TorqueLimit.PercentMax) }
		};

		/// <summary>
		/// Returns false with a null unit for any text not listed; GetEcParams then leaves the
		/// parameter without a unit.
		/// </summary>
		public static bool TryMapUnit(string cliUnit, [NotNullWhen(true)]out IUnit unit) => UnitDictionary.TryGetValue(cliUnit, out unit);
	}
}
