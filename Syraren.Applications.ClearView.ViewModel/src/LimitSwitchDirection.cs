/*
 * Limit switch directions, with None as the default zero value.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum LimitSwitchDirection
    {
        None,
        Cw,
        Ccw
    }
}
