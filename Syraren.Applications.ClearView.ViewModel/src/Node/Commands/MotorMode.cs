/*
 * Values of an I/O hub motor's status field that restoring factory defaults checks; the numbers
 * are the field's states (0 disconnected, 1 disabled, 2 enabled, 3 shutdown).
 */
namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    /// <summary>
    /// Hub motor status.
    /// </summary>
    public enum MotorMode : uint
    {
        MOTR_OP_ENABLED = 2,
    }
}
