/*
 * Emergency-stop kinds whose numbers equal the matching NodeStopType entries; for example, Ramp
 * and EStopRamp are both 17.
 */
namespace Syraren.Applications.ClearView.Model.Nodes
{
    public enum EStopType
    {
        // Missing stop types are expected to be supported in the future
        Abrupt           = 16,
        Ramp             = 17,
        RampAtDecel      = 20,
        DisableRamp      = 145
    }
}
