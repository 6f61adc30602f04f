/*
 * Internal contract for the unit label shown next to a value and the label for the drive's native
 * units. It raises UnitsChanged with the new unit string whenever the shown units change.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display {

	internal interface IUnitDisplay {
		public delegate void UnitDelegate(string unitString);

		/// <summary>This fires when the client value units change.</summary>
		public IWeakEvent<string> UnitsChanged { get; }

		/// <summary>The label to be used for displaying a units label override</summary>
		public string Units { get; }

		/// <summary>The label to be used for displaying a Native units override</summary>
		public string DriveUnits { get; }
	}
}
