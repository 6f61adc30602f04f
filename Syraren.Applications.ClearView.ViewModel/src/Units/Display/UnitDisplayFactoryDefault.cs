/*
 * Builds unit label displays from drive unit codes, handing back the shared blank display whenever
 * no label can be produced.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display
{
	internal class UnitDisplayFactoryDefault : IUnitDisplayFactory
	{
		private readonly IUnitDisplay m_unitDisplayNone = UnitDisplayNone.Instance;

		public UnitDisplayFactoryDefault()
		{ }

		public IUnitDisplay CreateUnitDisplay(cliUnitTypes cliUnitTypes, IUnitDisplayStyle unitDisplayStyle, string? unitOverrideCnts = null, string? unitOverrideRPM = null)
		{
			if (!UnitMapping.TryMapUnit(cliUnitTypes, out var unit) || unitDisplayStyle is null)
				return m_unitDisplayNone;

			var key = unit.GetType();
			// Checked here so the new display's constructor, which throws on a missing selection,
			// never sees an unsupported type.
			if (unitDisplayStyle.TryLookupSelectedUnit(key, out var _))
			{
				return new UnitDisplayDefault(unit, unitDisplayStyle, unitOverrideCnts, unitOverrideRPM );
			}
			else
				return m_unitDisplayNone;
		}

		/// <summary>
		/// A non-null override wins even for an unmapped code; otherwise the mapped unit's name is
		/// used, and failing that the blank display is returned.
		/// </summary>
		public IUnitDisplay CreateUnitDisplayFixed(cliUnitTypes cliUnitTypes, string? unitOverride = null)
		{
			// Return the override immediately if it is valid
			if (unitOverride != null)
				return new UnitDisplayFixed(unitOverride);

			// Return the lookup display if the unit type is found
			if (UnitMapping.TryMapUnit(cliUnitTypes, out var unit))
				return new UnitDisplayFixed(unit);

			return m_unitDisplayNone;
		}
	}
}
