/*
 * Limit switch direction, with None as the zero value.
 */
namespace Syraren.Applications.ClearView.ViewModel {
    public enum LimitSwitchDirection {
        None,
        CW,
        CCW
    }
}
