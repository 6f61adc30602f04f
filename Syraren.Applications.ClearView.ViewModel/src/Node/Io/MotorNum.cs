/*
 * Motor numbers; Unknown is -1, so each MotorN member's value equals its N.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    public enum MotorNum
    {
        Unknown = -1,
        Motor0,
        Motor1,
        Motor2,
        Motor3
    }
}
