/*
 * Two parameter views: Application 0, the default value, and Drive 1.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter;

public enum ParamViewMode
{
    Application,
    Drive,
}
