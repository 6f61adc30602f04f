/*
 * Area setup choices with fixed values Manual 0 and Powered 1.
 */
namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
    public enum AreaSetupType
    {
        Manual = 0,
        Powered = 1
    }
}
