/*
 * Rotation is either limited, which is the zero value, or unlimited.
 */
namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune {
    public enum RotationLimitation {
        Limited = 0,
        Unlimited
    }
}
