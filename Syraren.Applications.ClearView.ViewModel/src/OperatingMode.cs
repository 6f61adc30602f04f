/*
 * Operating modes held as fixed numeric codes 11, 13 and 20.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum OperatingMode
    {
        StepAndDirection = 11,
        QuadratureAB = 13,
        SoftwareCommand = 20
    }
}
