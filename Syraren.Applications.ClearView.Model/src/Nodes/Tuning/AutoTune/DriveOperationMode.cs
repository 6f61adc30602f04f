/*
 * Values of the drive's operating-mode field (the "Mode" field of its mode configuration) that
 * the tuning code writes. General tuning is the software-command mode (20 in the mode field's
 * states), in which the drive takes its moves from the software.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Drive operating modes written by auto-tuning.
    /// </summary>
    public enum DriveOperationMode : uint
    {
        GeneralTuning = 20
    }
}
