/*
 * Drives the last step of the auto-tune wizard. Three commands start, pause or emergency-stop an
 * IAutoTuner on thread-pool tasks. The view model copies the tuner's State and ProgressPercent
 * changes into bindable flags that enable or disable the Back, Next, Run and Pause buttons.
 * SoundEvents.Disabled is set while tuning runs and is cleared again on pause, e-stop, completion,
 * a shown error or disposal. StopUpdates and StartUpdates turn progress and error reporting off
 * and on, and Reset restores the starting flags for another run.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Sounds;
using Syraren.Utilities.MvvmToolKit;
using Settings = Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
   public class ProgressVM : ObservableObject, IDisposable
   {
      /// <summary>
      /// The lookup result is not checked, so this may be null; it is only used through a
      /// null-conditional call.
      /// </summary>
      readonly IParamField m_fldOpMode;
      /// <summary>
      /// Required field; when its value is above zero, an Error state does not raise
      /// ShowTuningError.
      /// </summary>
      readonly IParamField m_alertPresent;
      readonly IAutoTuner m_autoTuner;
   
      bool m_tuningComplete;
      bool m_showTuningError;
      bool m_tuningStopped;
      /// <summary>
      /// When false, progress events from the tuner are ignored and an Error state does not show
      /// the error popup.
      /// </summary>
      bool m_shouldUpdate;
      bool m_disposed;

      internal ProgressVM(INode node, IAutoTuner autoTuner)
      {
         IParameter<uint> opMode = null;

         // Only these two node types get an op-mode parameter; for any other node opMode stays
         // null and the Run command skips writing it.
         if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC)
         {
            node.TryGetParam(sFndCLIWrapper.ParameterKeys.SimulatedOpMode, out opMode);
         }
         else if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE)
         {
            node.TryGetParam(sFndCLIWrapper.ParameterKeys.SimulatedOpMode, out opMode);
         }

         node.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigApp, "Mode", out IParamField fldOpMode);
         // A missing AlertPresent field is the only failed lookup here that aborts construction.
         if (!node.TryGetField(sFndCLIWrapper.ParameterKeys.Status1Rt, "AlertPresent", out IParamField alertPresent))
         {
            throw new InvalidOperationException(
               "Error initializing AutoTune - ProgressVM: AutoTuner, Parameter, or Field missing.");
         }

         m_fldOpMode = fldOpMode;
         m_alertPresent = alertPresent;
         m_shouldUpdate = true;
         m_autoTuner = autoTuner;
         // The subscription lasts for the object's lifetime; Dispose removes the handler so the
         // tuner stops calling into this instance.
         m_autoTuner.PropertyChanged += AutoTuner_PropertyChanged;

         RunAutoTune = new RelayCommandWrapper(() =>
         {
            // The work runs on a thread-pool task so the command returns at once; whether the
            // button is enabled comes from RunEnabled.
            System.Threading.Tasks.Task.Run(() =>
            {
               opMode?.ValueSetRequest(0u);
               AutoTuneAborted = false;

               // With both flags set, no tuning runs: the step is marked complete at 100 percent,
               // which also enables Next.
               if (LeaveTuning && DeveloperMode)
               {
                  if (node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP)
                  {
                     m_fldOpMode?.ValueSetRequest((uint)DriveOperationMode.GeneralTuning);
                  }
                  TuningComplete = true;
                  ProgressPercent = 100;
                  OnPropertyChanged(nameof(ProgressPercent));
               }
               else
               {
                  // Every tuning stage is switched on before StartTuning, so each run tunes all of
                  // them.
                  m_autoTuner.Inputs.TuneKvKp = true;
                  m_autoTuner.Inputs.TuneKiKnv = true;
                  m_autoTuner.Inputs.TuneKfa = true;
                  m_autoTuner.Inputs.TuneKfv = true;
                  m_autoTuner.Inputs.TuneKfj = true;
                  m_autoTuner.Inputs.TuneTrqBias = true;
                  m_autoTuner.Inputs.TuneResonanceStroke = true;

                  // Sounds stay off until TuningComplete or ShowTuningError becomes true, or until
                  // Pause, EStop or Dispose runs.
                  SoundEvents.Disabled = true;
                  m_autoTuner.StartTuning();
               }
            });
         }, () => RunEnabled);

         PauseAutoTune = new RelayCommandWrapper(() => {
            System.Threading.Tasks.Task.Run(() =>
            {
               m_autoTuner.PauseTuning();
               SoundEvents.Disabled = false;
            });
         }, () => EStopOrPauseEnabled);

         // No can-execute predicate is given, so this command stays enabled in every state.
         EStopAutoTune = new RelayCommandWrapper(() => {
            System.Threading.Tasks.Task.Run(() =>
            {
               SoundEvents.Disabled = false;
               // The e-stop command is executed and waited on with a 10000 timeout before the
               // tuner is told to stop, and the EStop object is disposed afterwards.
               var estop = new EStop(node);
               estop.Execute(this);
               estop.WaitForExecution(10000);
               estop.Dispose();
               m_autoTuner.StopTuning();
               // Setting this after StopTuning refreshes Back and Next and requeries Pause, which
               // EStopOrPauseEnabled now reports as disabled.
               AutoTuneAborted = true;
            });
         });
      }

      /// <summary>
      /// Clears progress and flags for a new run; ShowTuningError is left as it is.
      /// </summary>
      internal void Reset()
      {
         ProgressPercent = 0;
         OnPropertyChanged(nameof(ProgressPercent));
         AutoTuneAborted = false;
         TuningComplete = false;
         LeaveTuning = false;
         m_shouldUpdate = true;
      }

      internal void StopUpdates()
      {
         m_shouldUpdate = false;
      }

      /// <summary>
      /// Progress changes were dropped while updates were off, so the current value is copied once
      /// here to catch up.
      /// </summary>
      internal void StartUpdates()
      {
         m_shouldUpdate = true;
         ProgressPercent = m_autoTuner.ProgressPercent;
         OnPropertyChanged(nameof(ProgressPercent));
      }

      /// <summary>
      /// Property names are compared case-insensitively; the progress branch depends on the tuner
      /// also naming its property ProgressPercent.
      /// </summary>
      private void AutoTuner_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName.Equals("State", StringComparison.OrdinalIgnoreCase))
         {
            TuningComplete = m_autoTuner.State == AutoTuneRunState.Complete;
            // The error popup needs all three conditions: the tuner is in Error, AlertPresent is
            // zero or below, and updates are enabled.
            ShowTuningError = m_autoTuner.State == AutoTuneRunState.Error && m_alertPresent.Value <= 0 && m_shouldUpdate;
            OnPropertyChanged(nameof(BackEnabled));
            RunAutoTune.NotifyCanExecuteChanged();
            PauseAutoTune.NotifyCanExecuteChanged();
         }
         else if (e.PropertyName.Equals(nameof(ProgressPercent), StringComparison.OrdinalIgnoreCase) &&
                  m_shouldUpdate)
         {
            ProgressPercent = m_autoTuner.ProgressPercent;
            OnPropertyChanged(nameof(ProgressPercent));
         }
      }

      /// <summary>
      /// An auto-property with a private setter raises no change event, so every assignment is
      /// followed by an explicit OnPropertyChanged.
      /// </summary>
      public int ProgressPercent { get; private set; }

      public static bool DeveloperMode => ClearView.Instance.Settings.SoftwareDeveloper();
      public static bool ExpertMode => Settings.RuntimeAppSettings.Instance.ExpertMode;

      public bool LeaveTuning { get; set; }

      /// <summary>
      /// True after an e-stop; it keeps Pause disabled until the next Run or Reset clears it.
      /// </summary>
      private bool AutoTuneAborted
      {
         get => m_tuningStopped;
         set
         {
            if (SetProperty(ref m_tuningStopped, value))
            {
               OnPropertyChanged(nameof(BackEnabled));
               OnPropertyChanged(nameof(NextEnabled));
               PauseAutoTune.NotifyCanExecuteChanged();
            }
         }
      }

      /// <summary>
      /// Set from the tuner's State on each State change; becoming true re-enables sounds, and this
      /// flag alone decides NextEnabled.
      /// </summary>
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

      public bool ShowTuningError
      {
         get => m_showTuningError;
         private set
         {
            if (SetProperty(ref m_showTuningError, value) && m_showTuningError)
            {
               SoundEvents.Disabled = false;
            }
         }
      }

      public CommunityToolkit.Mvvm.Input.IRelayCommand RunAutoTune { get; }
      public CommunityToolkit.Mvvm.Input.IRelayCommand PauseAutoTune { get; }
      public CommunityToolkit.Mvvm.Input.IRelayCommand EStopAutoTune { get; }

      public bool BackEnabled => m_autoTuner.State == AutoTuneRunState.Idle ||
                                 m_autoTuner.State == AutoTuneRunState.Error;
      public bool NextEnabled => TuningComplete;
      /// <summary>
      /// Ready, Paused and Error all enable Run; any other state counts as running.
      /// </summary>
      private bool RunEnabled => m_autoTuner.State == AutoTuneRunState.Idle ||
                                 m_autoTuner.State == AutoTuneRunState.Paused ||
                                 m_autoTuner.State == AutoTuneRunState.Error;

      /// <summary>
      /// True only while the tuner is in a running state, has not finished, and no e-stop has been
      /// issued since the last Run or Reset.
      /// </summary>
      private bool EStopOrPauseEnabled =>
         !RunEnabled && !AutoTuneAborted && m_autoTuner.State != AutoTuneRunState.Complete;

      protected virtual void Dispose(bool disposing)
      {
         if (!m_disposed)
         {
            if (disposing)
            {
               ShowTuningError = false;  // Turns off the popup
               SoundEvents.Disabled = false;

               // Unhooking here ends all state and progress updates from the tuner.
               m_autoTuner.PropertyChanged -= AutoTuner_PropertyChanged;
            }
            m_disposed = true;
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
