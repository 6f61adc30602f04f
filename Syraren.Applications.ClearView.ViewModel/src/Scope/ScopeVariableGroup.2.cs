/*
 * Groups of scope variables: standard, expert, internal, and two firmware-specific groups.
 */
namespace Syraren.Applications.ClearView.ViewModel.Scope {

    public enum ScopeVariableGroup {
        Standard,
        Expert,
        Internal,
        Firmware1R0,
        Firmware2R0
    }
}
