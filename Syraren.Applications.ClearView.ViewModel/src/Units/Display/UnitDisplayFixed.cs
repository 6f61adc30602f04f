/*
 * Holds a label set once at construction and never changed, so UnitsChanged is never raised and
 * DriveUnits equals Units.
 */
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display
{
	internal class UnitDisplayFixed : IUnitDisplay
	{
		readonly WeakEvent<string> m_unitsChanged = new WeakEvent<string>();

		public UnitDisplayFixed(IUnit unit, string? unitOverride = null)
		{
			if (unitOverride != null)
			{
				Units = unitOverride;
			}
			else
			{
				// Matches on the exact type name, so potential and current use the human name
				// format, while prefixed forms such as millivolts are PrefixedUnit and take the
				// mathematical form.
				switch (unit.GetType().Name)
				{
					case nameof(ElectricalPotential):
						Units = unit.ToString(IUnit.NameFormat.Long);
						break;

					case nameof(ElectricalCurrent):
						Units = unit.ToString(IUnit.NameFormat.Long);
						break;

					default:
						Units = unit.ToString(IUnit.NameFormat.Short);
						break;
				}
			}
		}

		public UnitDisplayFixed(string unitOverride)
		{
			Units = unitOverride;
		}

		~UnitDisplayFixed()
		{
			m_unitsChanged.Dispose();
		}

		public IWeakEvent<string> UnitsChanged => m_unitsChanged;

		public string Units { get; }
		public string DriveUnits => Units;
	}
}
