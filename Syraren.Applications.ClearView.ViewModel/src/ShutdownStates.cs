/*
 * Four shutdown stages in declaration order: Idle 0, Delay 1, Ramp 2, Stopped 3.
 */
namespace Syraren.Applications.ClearView.ViewModel;

internal enum ShutdownStates
{
    Idle,
    Delay,
    Ramp,
    Stopped
}
