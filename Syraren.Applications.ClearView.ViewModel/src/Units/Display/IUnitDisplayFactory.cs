/*
 * Builds unit displays for a unit type. One method takes a display style and the fixed one takes
 * none; both accept optional counts and RPM label overrides.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Units.Display {

	internal interface IUnitDisplayFactory {
		IUnitDisplay CreateUnitDisplay(cliUnitTypes unitType, IUnitDisplayStyle displayStyle, string? unitOverrideCnts = null, string? unitOverrideRPM = null);
		IUnitDisplay CreateUnitDisplayFixed(cliUnitTypes cliUnitTypes, string? unitOverride = null);
	}
}
