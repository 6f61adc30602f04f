/*
 * Backs the event-sound dialog, where users turn each warning sound on or off and preview it. The
 * five checkbox properties read and write straight through to the shared SoundSettings object, so
 * a change applies at once, and there is no copy to commit or discard. Their setters raise no
 * change notification. The sample commands call SoundEvents.ResetAndPlay on the shared static
 * players, so previews respect SoundEvents.Disabled but ignore the checkbox states.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Sounds
{
    /// <summary>
    /// View model for the 'Select Event Sounds' dialog.
    /// </summary>
    /// <seealso cref="ObservableObject"/>
    /// <seealso cref="IDisposable"/>
    public class EventSoundsVM : ObservableObject, IDisposable
    {
        /// <summary>
        /// Settings object shared with the rest of the application; the checkbox setters change its
        /// SoundSettings in place.
        /// </summary>
        private readonly PersistentAppSettings m_settings;

        private bool? m_dialogResult;
        private bool m_disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventSoundsVM"/> class.
        /// </summary>
        public EventSoundsVM()
            : this(ClearView.Instance.Settings)
        {
        }

        /// <summary>
        /// For testing only.
        /// </summary>
        internal EventSoundsVM(PersistentAppSettings settings)
        {
            m_settings = settings;

            // Each preview plays through ResetAndPlay, so the clip restarts from the beginning,
            // and a request is dropped if another thread holds that player's lock.
            this.TorqueLimitSoundSample = new RelayCommandWrapper(() => SoundEvents.ResetAndPlay(SoundEvents.TrqLimSound));
            this.VoltLimitSoundSample = new RelayCommandWrapper(() => SoundEvents.ResetAndPlay(SoundEvents.VoltLimSound));
            this.LimitSwitchSoundSample = new RelayCommandWrapper(() => SoundEvents.ResetAndPlay(SoundEvents.LimSwitchSound));
            this.ShutdownSoundSample = new RelayCommandWrapper(() => SoundEvents.ResetAndPlay(SoundEvents.ShutdownSound));
            // The online/offline preview plays only OnlineSound; OfflineSound is never previewed
            // here.
            this.OnlineOfflineSoundSample = new RelayCommandWrapper(() => SoundEvents.ResetAndPlay(SoundEvents.OnlineSound));
        }

        #region To be implemented by legacy code
        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public bool? DialogResult
        {
            get => m_dialogResult;
            set => SetProperty(ref m_dialogResult, value);
        }
        #endregion

        /// <summary>
        /// The checkbox state is read from SoundEvents each time a sound could play, so a change
        /// affects the next event without restarting anything.
        /// </summary>
        public bool TorqueLimitChecked
        {
            get => m_settings.SoundSettings.TorqueLimitSoundEnabled;

            set => m_settings.SoundSettings.TorqueLimitSoundEnabled = value;
        }

        public bool VoltLimitChecked
        {
            get => m_settings.SoundSettings.VoltLimitSoundEnabled;

            set => m_settings.SoundSettings.VoltLimitSoundEnabled = value;
        }

        public bool LimitSwitchChecked
        {
            get => m_settings.SoundSettings.LimitSwitchSoundEnabled;

            set => m_settings.SoundSettings.LimitSwitchSoundEnabled = value;
        }

        public bool ShutdownChecked
        {
            get => m_settings.SoundSettings.ShutdownSoundEnabled;

            set => m_settings.SoundSettings.ShutdownSoundEnabled = value;
        }

        public bool OnlineOfflineChecked
        {
            get => m_settings.SoundSettings.OnlineOfflineSoundEnabled;

            set => m_settings.SoundSettings.OnlineOfflineSoundEnabled = value;
        }

        #region Sample Commands

        public CommunityToolkit.Mvvm.Input.IRelayCommand TorqueLimitSoundSample { get; }

        public CommunityToolkit.Mvvm.Input.IRelayCommand VoltLimitSoundSample { get; }

        public CommunityToolkit.Mvvm.Input.IRelayCommand LimitSwitchSoundSample { get; }

        public CommunityToolkit.Mvvm.Input.IRelayCommand ShutdownSoundSample { get; }

        public CommunityToolkit.Mvvm.Input.IRelayCommand OnlineOfflineSoundSample { get; }

        #endregion Sample Commands

        #region IDispose implementation per Microsoft pattern

        /// <summary>
        /// This view model holds no resources, so disposing it only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
