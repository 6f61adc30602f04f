/*
 * Supplies a unit label that follows the display style. It subscribes to the style's change event
 * when built and computes its label at once. On every style change it recomputes the label and
 * republishes it through UnitsChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display
{
	internal class UnitDisplayDefault : IUnitDisplay
	{
		protected readonly IUnitDisplayStyle m_displayStyle;
		readonly IUnit m_unit;
		readonly string? m_unitOverrideCnts;
		readonly string? m_unitOverrideRPM;
		private readonly PersistentAppSettings m_settings = ClearView.Instance.Settings;

		readonly WeakEvent<string> m_unitsChanged = new WeakEvent<string>();

		public UnitDisplayDefault(IUnit unit, IUnitDisplayStyle displayStyle, string? unitOverrideCnts = null, string? unitOverrideRPM = null)
		{
			m_unit = unit;
			m_displayStyle = displayStyle;
			m_unitOverrideCnts = unitOverrideCnts;
			m_unitOverrideRPM = unitOverrideRPM;
			m_displayStyle.StyleChanged.AddHandler(Display_StyleChanged);
			UpdateUnitLabel();
		}

		~UnitDisplayDefault()
		{
			m_displayStyle.StyleChanged.RemoveHandler(Display_StyleChanged);
			m_unitsChanged.Dispose();
		}

		private void Display_StyleChanged(object? sender, EventArgs e) => UpdateUnitLabel();

		public IWeakEvent<string> UnitsChanged => m_unitsChanged;

		public string Units { get; private set; }

		public string DriveUnits => m_unit.ToString(IUnit.NameFormat.Short);

		/// <summary>
		/// Returns the currently selected unit for this display's unit type.
		///</summary>
		internal IUnit GetCurrentUnit()
		{
			var type = m_unit.GetType();
			m_displayStyle.TryLookupSelectedUnit(type, out var unit);
			// Throws when the style has no selection for this unit's type; the factory checks this
			// before constructing, and the constructor depends on it.
			return unit ?? throw new ArgumentException($"No unit found for {type.Name}!");
		}

		[MemberNotNull(nameof(Units))]
		protected void UpdateUnitLabel()
		{
			// The selected unit is looked up even when overrides will replace it, so a missing
			// selection throws here in either case.
			var currentUnit = GetCurrentUnit();
			string? units;
			var unitStyle = m_settings.UnitDisplayStyle;
			// With both overrides, Counts picks the counts label and any other stored style picks
			// the RPM label. With one override, that one is used whatever the style. With none,
			// the selected unit's mathematical name is shown.
			if (m_unitOverrideCnts != null && m_unitOverrideRPM != null)
			{
				units = unitStyle.Equals(UnitStyle.Counts)
						? m_unitOverrideCnts
						: m_unitOverrideRPM;
			}
			else if (m_unitOverrideCnts == null && m_unitOverrideRPM == null)
			{
				units = currentUnit.ToString(IUnit.NameFormat.Short);
			}
			else
			{
				units = m_unitOverrideCnts ?? m_unitOverrideRPM ?? string.Empty;
			}
			Units = units;
			m_unitsChanged.Invoke(this, units);
		}
	}
}
