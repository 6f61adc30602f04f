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
			{ cliUnitTypes.DX_REV, Position.Revolutions },
			{ cliUnitTypes.DX_TICK, Position.Counts },

			// Velocity
			// ---------------------------------------
			{ cliUnitTypes.VEL_RPM, new Velocity(Position.Revolutions, Time.Minutes) },
			{ cliUnitTypes.VEL_RPS, new Velocity(Position.Revolutions, Time.Seconds) },
			{ cliUnitTypes.VEL_TICK_SAMPLE, new Velocity(Position.Counts, Time.MilliSeconds) }, // sfnd's conversion of CNTS/CTRLPERIOD
			{ cliUnitTypes.VEL_TICKS_S, new Velocity(Position.Counts, Time.Seconds) }, 
			
			// Acceleration
			// ---------------------------------------
			{ cliUnitTypes.VEL_TICKS_S2, new Acceleration(Position.Counts, Time.Seconds, Time.Seconds) },
			{ cliUnitTypes.VEL_TICK_SAMPLE2, new Acceleration(Position.Counts, Time.MilliSeconds, Time.MilliSeconds) }, // sfnd's conversion of CNTS/CTRLPERIOD/CTRLPERIOD
			
			// Electical Potential
			// ---------------------------------------
			{ cliUnitTypes.VOLT, ElectricalPotential.Voltage },
			{ cliUnitTypes.M_VOLT, new PrefixedUnit(Prefix.Milli, ElectricalPotential.Voltage) }, // Internal voltage variable
			
			// Electical Current
			// ---------------------------------------
			{ cliUnitTypes.CURRENT, ElectricalCurrent.Amperage },
			{ cliUnitTypes.U_AMP, new PrefixedUnit(Prefix.Micro, ElectricalCurrent.Amperage) }, // Internal amps variable

			// Temperature
			// ---------------------------------------
			{ cliUnitTypes.DEG_C, Temperature.Celsius },

			// Angle
			// ---------------------------------------
			{ cliUnitTypes.DEGREES, ElectricalAngle.Degrees },

			// Time
			// ---------------------------------------
			{ cliUnitTypes.HOURS, Time.Hours },
			{ cliUnitTypes.TIME_MIN, Time.Minutes },
			{ cliUnitTypes.TIME_S, Time.Seconds },
			{ cliUnitTypes.TIME_MSEC, Time.MilliSeconds },
			{ cliUnitTypes.TIME_USEC, Time.MicroSeconds },
			{ cliUnitTypes.TIME_SAMPLE, Time.SampleTime },

			// Frequency
			// ---------------------------------------
			{ cliUnitTypes.UNIT_HZ, Frequency.Hertz },
			{ cliUnitTypes.SERVO, Frequency.Hertz },
			// Percent
			// ---------------------------------------
			{ cliUnitTypes.PERCENT_MAX, Fractional.Percent },
			{ cliUnitTypes.TORQUE_LIMIT, Fractional.TrqLim },
			{ cliUnitTypes.PCNT_SHUTDOWN, Fractional.PercentShutdown }, //Special case for nullable doubles in stat monitoring

			// Torque Limit
			// ---------------------------------------
			{ cliUnitTypes.CURRENT_2, TorqueLimit.Amps },

			// Electical Power
			// ---------------------------------------
			{ cliUnitTypes.VOLTS_PER_KRPM, new ElectricalPower(ElectricalPotential.Voltage, Velocity.KiloRpm) }, // This is for KE calc, 
			{ cliUnitTypes.VPEAK_PER_KRPM, new ElectricalPower(ElectricalPotential.Vpeak, Velocity.KiloRpm) }, // This is for KE calc, 

			// Stall
			// ---------------------------------------
			{ cliUnitTypes.CNTS_PER_REV, new CountsPerRevolution(Position.Counts, Position.Revolutions) }, // This is for a unit switch stat in Ethernet, not for EtherCAT.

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
