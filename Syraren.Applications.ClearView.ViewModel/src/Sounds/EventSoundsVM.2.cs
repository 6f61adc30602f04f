/*
 * Backs a sound-settings dialog: five boolean properties read and write the enable flags in the
 * shared sound settings, and five commands play each event sound so the user can hear it. The
 * settings object is chosen at construction, either the running application's settings or one
 * passed in, and is kept for the object's life. The enable flags are written to the settings
 * object as soon as they are set, with no separate save or cancel step in this class. DialogResult
 * is the only property that raises a change notification.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Events;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.TargetCommand;
using Syraren.Applications.ClearView.ViewModel.Tuning;
using Syraren.Controls.Scope;
using Syraren.Controls.Scope.Library.DataModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Sounds
{
  public class EventSoundsVM : ObservableObject
  {

    private readonly PersistentAppSettings m_settings;

    #region Fields
    private bool? m_dialogResult;

    #endregion
    /// <summary>
    /// The parameterless form binds to the settings of the running application instance; the
    /// internal overload accepts any settings object.
    /// </summary>
    public EventSoundsVM():this(ClearView.Instance.Settings)
    { }



    #region Constructor
    internal EventSoundsVM(PersistentAppSettings settings)
    {
      m_settings = settings;
      // Sound Test
      TorqueLimitSoundSample = new RelayCommand(() =>
      {
        SoundEvents.ResetAndPlay(SoundEvents.TrqLimSound);
      });
      VoltLimitSoundSample = new RelayCommand(() =>
      {
        SoundEvents.ResetAndPlay(SoundEvents.VoltLimSound);
      });
      LimitSwitchSoundSample = new RelayCommand(() =>
      {
        SoundEvents.ResetAndPlay(SoundEvents.LimSwitchSound);
      });
      ShutdownSoundSample = new RelayCommand(() =>
      {
        SoundEvents.ResetAndPlay(SoundEvents.ShutdownSound);
      });
      // The online/offline sample plays only the online sound.
      OnlineOfflineSoundSample = new RelayCommand(() =>
      {
        SoundEvents.ResetAndPlay(SoundEvents.OnlineSound);
      });
    }
    #endregion

    #region Properties

    public bool? DialogResult
    {
      get
      {
        return m_dialogResult;
      }
      set
      {
        // SetProperty raises the change notification, so a bound view can react when the result is
        // set to true, false or null.
        SetProperty(ref m_dialogResult, value);
      }
    }

    /// <summary>
    /// Each Checked property reads and writes m_settings.SoundSettings directly and raises no
    /// PropertyChanged, so this class tells no other binding to the same flag that it changed.
    /// </summary>
    public bool TorqueLimitChecked
    {
      get { return m_settings.SoundSettings.TorqueLimitSoundEnabled; }
      set
      {
        m_settings.SoundSettings.TorqueLimitSoundEnabled = value;
      }
    }
    public bool VoltLimitChecked
    {
      get { return m_settings.SoundSettings.VoltLimitSoundEnabled; }
      set
      {
        m_settings.SoundSettings.VoltLimitSoundEnabled = value;
      }
    }
    public bool LimitSwitchChecked
    {
      get { return m_settings.SoundSettings.LimitSwitchSoundEnabled; }
      set
      {
        m_settings.SoundSettings.LimitSwitchSoundEnabled = value;
      }
    }
    public bool ShutdownChecked
    {
      get { return m_settings.SoundSettings.ShutdownSoundEnabled; }
      set
      {
        m_settings.SoundSettings.ShutdownSoundEnabled = value;
      }
    }
    public bool OnlineOfflineChecked
    {
      get { return m_settings.SoundSettings.OnlineOfflineSoundEnabled; }
      set
      {
        m_settings.SoundSettings.OnlineOfflineSoundEnabled = value;
      }
    }

    public IRelayCommand TorqueLimitSoundSample { get; }
    public IRelayCommand VoltLimitSoundSample { get; }
    public IRelayCommand LimitSwitchSoundSample { get; }
    public IRelayCommand ShutdownSoundSample { get; }
    public IRelayCommand OnlineOfflineSoundSample { get; }

    #endregion Properties

    #region Destructor
    /// <summary>
    /// Base disposal runs first; the five commands are disposed only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing)
      {
        TorqueLimitSoundSample.Dispose();
        VoltLimitSoundSample.Dispose();
        LimitSwitchSoundSample.Dispose();
        ShutdownSoundSample.Dispose();
        OnlineOfflineSoundSample.Dispose();
      }
    }
    #endregion Destructor
  }
}
