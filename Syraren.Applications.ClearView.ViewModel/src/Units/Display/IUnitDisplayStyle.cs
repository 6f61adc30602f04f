/*
 * Maps a unit type to the unit currently selected for it, and signals style switches through
 * StyleChanged. When TryLookupSelectedUnit returns true, the out unit is guaranteed non-null, so
 * callers should test the result before using it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display {
    public interface IUnitDisplayStyle {
        public IWeakEvent<EventArgs> StyleChanged { get; }

        /// <summary>Select a particular Unit object based on its type.</summary>
        /// <param name="unitType">Type, e.g. AccelerationUnit</param>
        /// <param name="selectedUnit">Currently selected Unit from EAccelerationUnit.</param>
        public bool TryLookupSelectedUnit(Type unitType, [NotNullWhen(true)] out IUnit? selectedUnit);
    }
}
