/*
 * Keeps the app-wide unit display style in the persistent settings and works out, for a given unit
 * type, which unit to show under that style. One shared instance serves both as the style and as
 * its selector. Reading or setting CurrentStyle goes straight to the settings object, and every
 * change is reported through StyleChanged so displays can relabel. Lookups try the table for the
 * current style first and fall back to the default table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units
{
	/// <summary>
	/// The default implementation of the <see cref="IUnitDisplayStyle"/> interface.
	/// </summary>
	internal class UnitDisplayStyleDefault : IUnitDisplayStyle, IUnitDisplayStyleSelector
	{
		/// <summary>
		/// Created during type initialization from ClearView.Instance.Settings, so that instance
		/// must be available before Instance or Selector is first read.
		/// </summary>
		private static readonly UnitDisplayStyleDefault Singleton = new UnitDisplayStyleDefault(ClearView.Instance.Settings);

		/// <summary>
		/// Provides the static instance of a unit display style.
		/// </summary>
		public static IUnitDisplayStyle Instance => Singleton;

		/// <summary>
		/// Provides the unit display style selection dialog.
		/// </summary>
		public static IUnitDisplayStyleSelector Selector => Singleton;

		#region Static Tables

		private static readonly Dictionary<UnitStyle, string> StyleOptionStringDict = new Dictionary<UnitStyle, string>
		{
			{ UnitStyle.Counts, "Counts; cnts/sec; cnts/sec²" },
			{ UnitStyle.Rpm, "Counts; RPM; RPM/sec" }
		};

		/// <summary>
		/// The mapping of base unit types to their <see cref="UnitStyle.AppDefault"/> selections.
		/// </summary>
		private static readonly Dictionary<Type, IUnit> AppUnitsDefault = new Dictionary<Type, IUnit>
		{
			{ typeof(Prefix), Prefix.None },
			{ typeof(Time), Time.MilliSeconds },
			{ typeof(Position), Position.Counts },
			{ typeof(Velocity), Velocity.KiloCountsPerSecond },
			{ typeof(Acceleration), new PrefixedUnit(Prefix.Mega, new Acceleration(Velocity.CountsPerSecond, Time.Seconds)) },
			{ typeof(PrefixedUnit), new PrefixedUnit(Prefix.Mega, new Jerk(Position.Counts, Time.Seconds, Time.Seconds, Time.Seconds)) },
			{ typeof(ElectricalPotential), ElectricalPotential.Voltage },
			{ typeof(ElectricalCurrent), ElectricalCurrent.Amperage },
			{ typeof(ElectricalPower), new ElectricalPower(ElectricalPotential.Voltage, Velocity.RPM) },
			{ typeof(ElectricalResistance), ElectricalResistance.Ohm },
			{ typeof(Temperature), Temperature.Celsius },
			{ typeof(Fractional), Fractional.Percent },
			{ typeof(TorqueLimit), TorqueLimit.PercentMax },
			{ typeof(ElectricalAngle), ElectricalAngle.Degrees },
			{ typeof(Frequency), Frequency.Hertz }
		};

		/// <summary>
		/// The mapping of base unit types to their <see cref="UnitStyle.Counts"/> selections.
		/// </summary>
		private static readonly Dictionary<Type, IUnit> AppUnitsCounts = new Dictionary<Type, IUnit>();

		/// <summary>
		/// The mapping of base unit types to their <see cref="UnitStyle.Rpm"/> selections.
		/// </summary>
		private static readonly Dictionary<Type, IUnit> AppUnitsRPM = new Dictionary<Type, IUnit>
		{
			{ typeof(Velocity), Velocity.RPM },
			{ typeof(Acceleration), new Acceleration(Velocity.RPM, Time.Seconds)},
			{ typeof(ElectricalPower), new ElectricalPower(ElectricalPotential.Voltage, Velocity.KiloRpm) }
		};

		#endregion Static Tables

		private readonly WeakEvent<EventArgs> m_styleChanged = new WeakEvent<EventArgs>();
		private readonly PersistentAppSettings m_settings;

		internal UnitDisplayStyleDefault(PersistentAppSettings settings)
		{
			m_settings = settings;
			// Relays a change made directly on the settings object, which bypasses the
			// CurrentStyle setter, as a StyleChanged event; other property names are ignored.
			m_settings.PropertyChanged += (caller, args) =>
			{
				if (args.PropertyName is nameof(PersistentAppSettings.UnitDisplayStyle))
					m_styleChanged?.Invoke(this, new EventArgs());
			};
		}

		~UnitDisplayStyleDefault()
		{
			m_styleChanged.Dispose();
		}

		public IWeakEvent<EventArgs> StyleChanged => m_styleChanged;

		public UnitStyle CurrentStyle
		{
			get => m_settings.UnitDisplayStyle;
			set
			{
				// Setting the same style again does nothing and raises no event.
				if (value == m_settings.UnitDisplayStyle)
					return;

				m_settings.UnitDisplayStyle = value;
				m_styleChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Only Counts and Rpm have labels, so this throws KeyNotFoundException for any other
		/// stored style.
		/// </summary>
		public string OptionString => StyleOptionStringDict[m_settings.UnitDisplayStyle];

		/// <summary>
		/// Returns the currently selected unit for the given unit type.
		/// </summary>
		/// <param name="unitType">The type of unit to search for.</param>
		/// <param name="selectedUnit">The unit of the specified type that is currently selected.</param>
		/// <returns>True if the unit type is found.</returns>
		public bool TryLookupSelectedUnit(Type unitType, [NotNullWhen(true)] out IUnit? selectedUnit)
		{
			var displayStyle = CurrentStyle;
			// Needed because the switch has no default branch, so for AppDefault or any other
			// style neither TryGetValue runs.
			selectedUnit = null; // Initialize the out variable
			switch (displayStyle)
			{
				case UnitStyle.Counts:
					// The Counts table is empty, so this always misses and every Counts lookup
					// falls through to the defaults.
					AppUnitsCounts.TryGetValue(unitType, out selectedUnit);
					break;

				case UnitStyle.Rpm:
					AppUnitsRPM.TryGetValue(unitType, out selectedUnit);
					break;
			}

			// On a miss the default table is consulted and overwrites the out value. Keys match
			// exact runtime types: with Rpm, Velocity yields Velocity.RPM; with Counts it yields
			// KiloCountsPerSecond; Position yields Counts in every style; an unlisted type returns
			// false with null.
			return selectedUnit is not null || AppUnitsDefault.TryGetValue(unitType, out selectedUnit);
		}
	}
}
