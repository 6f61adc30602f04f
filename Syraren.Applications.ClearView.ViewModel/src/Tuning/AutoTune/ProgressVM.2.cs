/*
 * Drives the auto-tune progress step: three commands start, pause and emergency-stop the node's
 * auto-tuner on background tasks, and the tuner's PropertyChanged events become progress,
 * completion and error flags for the view. Event sounds are muted when tuning starts and unmuted
 * on pause, e-stop, completion, a shown tuning error or disposal. BackEnabled, NextEnabled and the
 * commands' CanExecute states are recomputed from the tuner's State and the abort flag whenever
 * either changes. Reset returns progress and the flags to their starting values before the step is
 * shown again.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;

using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Sounds;

using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using Syraren.Utilities.MvvmToolKit.Messenger;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
  public class ProgressVM : ObservableObject
  {
    #region Fields
    private readonly IParamField m_fldOpMode;
    private readonly uint? m_origOpMode;
    private readonly IParamField m_alertPresent;
    private readonly IAutoTuner m_autoTuner;

    private bool m_tuningComplete;
    private bool m_showTuningError;
    private bool m_tuningStopped;
    #endregion

    #region Constructor
    /// <summary>
    /// Throws when the node lacks the AlertPresent field of the supported-op-modes parameter; the
    /// op-mode field and the simulated op-mode parameter are optional and are null-checked where
    /// they are used.
    /// </summary>
    internal ProgressVM(INode node, IAutoTuner autoTuner)
    {
      node.TryGetParam(ParameterKeys.SimOpMode, out IParameter<uint> simOpMode);
      node.TryGetField(ParameterKeys.OpMode, "Mode", out IParamField f);
      if (!node.TryGetField(ParameterKeys.OpModesSupported, "AlertPresent", out IParamField i))
      {
        throw new Exception();
      }
      m_fldOpMode = f ;
      m_origOpMode = m_fldOpMode?.Value;
      m_alertPresent = i;
      m_autoTuner = autoTuner;
      // This subscription stays in place until Dispose removes it.
      m_autoTuner.PropertyChanged += AutoTuner_PropertyChanged;

      RunAutoTune = new RelayCommand(() =>
      {
        // Each command body runs on a thread-pool task, so the property notifications raised
        // inside it come from that task's thread, not from the caller's.
        Task task = Task.Run(() =>
        {
          simOpMode?.ValueSetRequest(0);
          AutoTuneAborted = false;
          // With LeaveTuning set in developer mode, tuning is skipped: the op mode is set to Ready
          // and the step reports 100% complete at once.
          if (LeaveTuning && DeveloperMode)
          {
            m_fldOpMode?.ValueSetRequest((uint)OpModes.Ready);
            TuningComplete = true;
            ProgressPercent = 100;
            OnPropertyChanged("ProgressPercent");
          }
          else
          {
            // Otherwise every tuning stage is switched on before starting, and sounds stay muted
            // until the run is paused, stopped, completed or fails with a shown error.
            m_autoTuner.Inputs.TuneKvKp = true;
            m_autoTuner.Inputs.TuneKiKnv = true;
            m_autoTuner.Inputs.TuneKfa = true;
            m_autoTuner.Inputs.TuneKfv = true;
            m_autoTuner.Inputs.TuneKfj = true;

            m_autoTuner.Inputs.TuneTrqBias = true;
            m_autoTuner.Inputs.TuneResonanceStroke = true;
            SoundEvents.Disabled = true;
            m_autoTuner.StartTuning();
          }
        });
      },
      () => RunEnabled);

      PauseAutoTune = new RelayCommand(() =>
      {
        Task task = Task.Run(() =>
        {
          m_autoTuner.PauseTuning();
          SoundEvents.Disabled = false;
        });
      },
      () => EStopOrPauseEnabled);

      EStopAutoTune = new RelayCommand(() =>
      {
        Task task = Task.Run(() =>
        {
          SoundEvents.Disabled = false;
          // The e-stop runs the EStop command over the event collection before telling the tuner
          // to stop, then marks the run as aborted, which enables Next and disables Back.
          IDictionaryCommand stopAll = new EStop(EventCollection.Instance, node);
          stopAll.Execute(this);
          m_autoTuner.StopTuning();
          AutoTuneAborted = true;
        });
      },
      () => EStopOrPauseEnabled);
    }
    #endregion

    #region Operations
    internal void Reset()
    {
      // ProgressPercent has no notifying setter, so each assignment to it is followed by an
      // explicit OnPropertyChanged.
      ProgressPercent = 0;
      OnPropertyChanged("ProgressPercent");
      AutoTuneAborted = false;
      TuningComplete = false;
      LeaveTuning = false;
    }
    #endregion

    #region Event Handlers
    private void AutoTuner_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("State"))
      {
        TuningComplete = m_autoTuner.State == AutoTuneRunState.Complete;
        // A failure shows the detailed error only when AlertPresent reads 0; a failure while an
        // alert is present leaves ShowTuningError false.
        ShowTuningError = (m_autoTuner.State == AutoTuneRunState.Failed &&
          m_alertPresent.Value == 0);

          OnPropertyChanged(nameof(BackEnabled));
        // State changes drive CanExecute: Run is allowed in NotStarted, Paused or Failed, and
        // Pause and E-stop in any other state unless the run was aborted.
        RunAutoTune.NotifyCanExecuteChanged();
        PauseAutoTune.NotifyCanExecuteChanged();
        EStopAutoTune.NotifyCanExecuteChanged();
      }
      else if (e.PropertyName.Equals("ProgressPercent"))
      {
        ProgressPercent = m_autoTuner.ProgressPercent;
        OnPropertyChanged("ProgressPercent");
      }
    }
    #endregion

    #region Properties
    public int ProgressPercent { get; private set; }

    /// <summary>
    /// DeveloperMode and ExpertMode are read from settings on each access and raise no change
    /// notification.
    /// </summary>
    public bool DeveloperMode
    {
      get { return ClearView.Instance.Settings.SoftwareDeveloper(); }
    }

    public bool ExpertMode
    {
      get { return RuntimeAppSettings.Instance.ExpertMode; }
    }

    /// <summary>
    /// LeaveTuning is read only when Run executes; Reset clears it.
    /// </summary>
    public bool LeaveTuning
    {
      get; set;
    }

    public bool AutoTuneAborted
    {
      get => m_tuningStopped;
      private set
      {
        if (SetProperty(ref m_tuningStopped, value))
        {
          OnPropertyChanged(nameof(BackEnabled));
          OnPropertyChanged(nameof(NextEnabled));
          PauseAutoTune.NotifyCanExecuteChanged();
          EStopAutoTune.NotifyCanExecuteChanged();
        }
      }
    }

    // This will also make the next/back buttons accordingly
    private bool TuningComplete
    {
      get => m_tuningComplete;
      set
      {
        if (SetProperty(ref m_tuningComplete, value))
        {
          if (m_tuningComplete)
          {
            SoundEvents.Disabled = false;
          }
          OnPropertyChanged(nameof(BackEnabled));
          OnPropertyChanged(nameof(NextEnabled));
        }
      }
    }

    // Used for displaying detailed error message
    public bool ShowTuningError
    {
      get => m_showTuningError;
      set
      {
        if (SetProperty(ref m_showTuningError, value))
        {
          if (m_showTuningError)
          {
            SoundEvents.Disabled = false;
          }
        }
      }
    }

    public IRelayCommand RunAutoTune { get; }
    public IRelayCommand PauseAutoTune { get; }
    public IRelayCommand EStopAutoTune { get; }

    public bool BackEnabled
    {
      // Back is allowed before tuning starts or after a failure, but not after an e-stop.
      get { return (m_autoTuner.State == AutoTuneRunState.NotStarted || m_autoTuner.State == AutoTuneRunState.Failed) && !AutoTuneAborted; }
    }

    public bool NextEnabled
    {
      get { return TuningComplete || AutoTuneAborted; }
    }

    // When is run enabled
    private bool RunEnabled
    {
      get { return (m_autoTuner.State == AutoTuneRunState.NotStarted || m_autoTuner.State == AutoTuneRunState.Paused || m_autoTuner.State == AutoTuneRunState.Failed); }
    }

    // When is either EStop or Pause enabled
    private bool EStopOrPauseEnabled
    {
      // Enabled in any state other than NotStarted, Paused or Failed, including Complete, unless
      // the run was aborted.
      get { return !RunEnabled && !AutoTuneAborted; }
    }
    #endregion

    #region Destructor
    protected override void Dispose(bool disposing)
    {
      // The IsDisposed check makes a repeated Dispose do nothing; disposal also unmutes sounds so
      // a closed step cannot leave them off.
      if (!IsDisposed)
      {
        base.Dispose(disposing);
        if (disposing)
        {
          SoundEvents.Disabled = false;
          m_autoTuner.PropertyChanged -= AutoTuner_PropertyChanged;
          RunAutoTune.Dispose();
          PauseAutoTune.Dispose();
          EStopAutoTune.Dispose();
        }
      }
    }
    #endregion
  }
}
