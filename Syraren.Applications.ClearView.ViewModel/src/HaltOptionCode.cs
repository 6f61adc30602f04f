/*
 * Halt codes; Abrupt is -1 here, unlike -2 in the quick-stop and disable enums.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum HaltOptionCode
    {
        Abrupt = -1,
        RampAtQuickStop = 2 //Does not stop until the Enable signal is de-asserted (if using ClearPath drive Enable).
    }
}
