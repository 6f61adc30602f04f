/*
 * Holds the on/off flags that SoundEvents checks before each cue. By default only the shutdown and
 * online/offline cues are on.
 */
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Sounds
{
	public class SoundSettings : ISerializable
	{
		public SoundSettings()
		{
			ApplyDefaults();
		}

		/// <summary>
		/// Can also be called later to reset every flag to these values.
		/// </summary>
		public void ApplyDefaults()
		{
			TorqueLimitSoundEnabled = false;
			VoltLimitSoundEnabled = false;
			LimitSwitchSoundEnabled = false;
			ShutdownSoundEnabled = true;
			OnlineOfflineSoundEnabled = true;
		}




		public bool TorqueLimitSoundEnabled { get; set; }
		public bool VoltLimitSoundEnabled { get; set; }
		public bool LimitSwitchSoundEnabled { get; set; }
		public bool ShutdownSoundEnabled { get; set; }
		public bool OnlineOfflineSoundEnabled { get; set; }
	}
}
