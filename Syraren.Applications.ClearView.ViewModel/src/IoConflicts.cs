/*
 * Two independent flags, one for a configuration conflict and one for a brake conflict.
 */
namespace Syraren.Applications.ClearView.ViewModel;

internal struct IoConflicts
{
    public bool ConfigConflict;
    public bool BrakeConflict;
}
