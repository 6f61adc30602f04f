/*
 * Holds the five on/off flags that SoundEvents reads and EventSoundsVM writes. The constructor
 * applies the defaults, so a new instance has the shutdown and online/offline sounds on and the
 * other three off.
 */
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Sounds
{
    /// <summary>
    /// Settings for the 'Select Event Sounds' dialog.
    /// </summary>
    /// <seealso cref="ISerializable" />
    public class SoundSettings : ISerializable
    {
        public SoundSettings()
        {
            this.ApplyDefaults();
        }

        /// <summary>
        /// Public, so an existing instance can be reset to the same defaults the constructor sets.
        /// </summary>
        public void ApplyDefaults()
        {
            this.TorqueLimitSoundEnabled = false;
            this.VoltLimitSoundEnabled = false;
            this.LimitSwitchSoundEnabled = false;
            this.ShutdownSoundEnabled = true;
            this.OnlineOfflineSoundEnabled = true;
        }

        public bool TorqueLimitSoundEnabled { get; set; }

        public bool VoltLimitSoundEnabled { get; set; }

        public bool LimitSwitchSoundEnabled { get; set; }

        public bool ShutdownSoundEnabled { get; set; }

        public bool OnlineOfflineSoundEnabled { get; set; }
    }
}
