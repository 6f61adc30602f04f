/*
 * A single shared display with empty labels, used when no unit applies; its constructor is private
 * and its UnitsChanged event is never raised.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display
{
	internal class UnitDisplayNone : IUnitDisplay
	{
		#region Singleton Members

		public static IUnitDisplay Instance { get; } = new UnitDisplayNone();

		#endregion Singleton Members

		public IWeakEvent<string> UnitsChanged { get; } = new WeakEvent<string>();

		private UnitDisplayNone()
		{ }

		public string Units => string.Empty;

		public string DriveUnits => string.Empty;
	}
}
