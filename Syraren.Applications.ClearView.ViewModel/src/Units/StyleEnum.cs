/*
 * The two unit display styles: encoder counts and RPM.
 */
namespace Syraren.Applications.ClearView.ViewModel.Units {
    public enum UnitStyle {
        Counts,
        Rpm,
    }
}
