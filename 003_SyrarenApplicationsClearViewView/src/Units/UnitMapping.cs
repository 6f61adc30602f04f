/*
 * Translates the drive wrapper's unit codes into the unit objects used by the display layer,
 * through one static lookup table that is built the first time the class is touched. Unitless
 * codes are absent, so a lookup on them fails and the caller falls back to a blank display.
 * Several codes share a target unit: HZ and SERVO both give Hertz, and TORQUECONST gives plain
 * amperes. The runtime type of each entry decides which display unit is later chosen for it, so
 * adding a code means picking an object of the intended type. Listing a code twice makes the
 * table's initialization throw.
 */
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.ViewModel.Units
{
	/// <summary>
	/// Defines the mapping of AType enumerations to proper application unit data types.
	/// </summary>
	internal static class UnitMapping
	{
		/// <summary>
		/// Returns true with the stored unit when the code is listed, otherwise false with null.
		/// Callers such as the display factory then use the result's type as the key for the style
		/// tables. CNTPERSEC yields a Velocity, so under Rpm it is shown as Velocity.RPM. MILLIVOLT
		/// yields a PrefixedUnit, so its selection is the entry listed under PrefixedUnit rather
		/// than one for volts. CNTPERSAMPLE is mapped to counts per millisecond, and SAMPLE to
		/// sample time.
		/// </summary>
		public static bool TryMapUnit(cliUnitTypes cliUnit, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out IUnit? unit)
			=> UnitDictionary.TryGetValue(cliUnit, out unit);

		// Implicitly unitless AType enumerations are not represented here.
		private static readonly Dictionary<cliUnitTypes, IUnit> UnitDictionary = new Dictionary<cliUnitTypes, IUnit>
		{
			// Position
			// ---------------------------------------
			{ cliUnitTypes.REV, Position.Revolutions },
			{ cliUnitTypes.CNT, Position.Counts },

			// Velocity
			// ---------------------------------------
			{ cliUnitTypes.RPM, new Velocity(Position.Revolutions, Time.Minutes) },
			{ cliUnitTypes.RPS, new Velocity(Position.Revolutions, Time.Seconds) },
			{ cliUnitTypes.CNTPERSAMPLE, new Velocity(Position.Counts, Time.MilliSeconds) }, // sfnd's conversion of CNTS/CTRLPERIOD
			{ cliUnitTypes.CNTPERSEC, new Velocity(Position.Counts, Time.Seconds) }, 
			
			// Acceleration
			// ---------------------------------------
			{ cliUnitTypes.CNTPERSECSQ, new Acceleration(Position.Counts, Time.Seconds, Time.Seconds) },
			{ cliUnitTypes.CNTPERSAMPLESQ, new Acceleration(Position.Counts, Time.MilliSeconds, Time.MilliSeconds) }, // sfnd's conversion of CNTS/CTRLPERIOD/CTRLPERIOD
			
			// Electical Potential
			// ---------------------------------------
			{ cliUnitTypes.VOLT, ElectricalPotential.Voltage },
			{ cliUnitTypes.MILLIVOLT, new PrefixedUnit(Prefix.Milli, ElectricalPotential.Voltage) }, // Internal voltage variable
			
			// Electical Current
			// ---------------------------------------
			{ cliUnitTypes.AMP, ElectricalCurrent.Amperage },
			{ cliUnitTypes.MICROAMP, new PrefixedUnit(Prefix.Micro, ElectricalCurrent.Amperage) }, // Internal amps variable

			// Temperature
			// ---------------------------------------
			{ cliUnitTypes.C, Temperature.Celsius },

			// Angle
			// ---------------------------------------
			{ cliUnitTypes.DEG, ElectricalAngle.Degrees },

			// Time
			// ---------------------------------------
			{ cliUnitTypes.HRS, Time.Hours },
			{ cliUnitTypes.MIN, Time.Minutes },
			{ cliUnitTypes.SEC, Time.Seconds },
			{ cliUnitTypes.MSEC, Time.MilliSeconds },
			{ cliUnitTypes.USEC, Time.MicroSeconds },
			{ cliUnitTypes.SAMPLE, Time.SampleTime },

			// Frequency
			// ---------------------------------------
			{ cliUnitTypes.HZ, Frequency.Hertz },
			{ cliUnitTypes.SERVO, Frequency.Hertz },
			// Percent
			// ---------------------------------------
			{ cliUnitTypes.PCT, Fractional.Percent },
			{ cliUnitTypes.PU, Fractional.TrqLim },
			{ cliUnitTypes.PCTSHUTDOWN, Fractional.PercentShutdown }, //Special case for nullable doubles in stat monitoring

			// Torque Limit
			// ---------------------------------------
			{ cliUnitTypes.AMP2, TorqueLimit.Amps },

			// Electical Power
			// ---------------------------------------
			{ cliUnitTypes.VOLTPERKRPM, new ElectricalPower(ElectricalPotential.Voltage, Velocity.KiloRpm) }, // This is for KE calc, 
			{ cliUnitTypes.VPEAKPERKRPM, new ElectricalPower(ElectricalPotential.Vpeak, Velocity.KiloRpm) }, // This is for KE calc, 

			// Stall
			// ---------------------------------------
			{ cliUnitTypes.ENCODERCOUNTS, new CountsPerRevolution(Position.Counts, Position.Revolutions) }, // This is for a unit switch stat in ehternet, not for ehter cat.

			// Electrical Resistance
			// ---------------------------------------
			{ cliUnitTypes.OHM, ElectricalResistance.Ohm },

			// Electrical Torque Constant
			// ---------------------------------------
			{ cliUnitTypes.TORQUECONST, ElectricalCurrent.Amperage },

			// Inertia
			// ---------------------------------------
			{ cliUnitTypes.INERTIA, new PrefixedUnit(Prefix.Mega, new Jerk(Position.Counts, Time.Seconds, Time.Seconds, Time.Seconds)) },
		};
	}
}
