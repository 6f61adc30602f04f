/*
 * Describes the auto-tuner a node offers. Callers set it up, start, pause or stop it, and save the
 * result, while observing ProgressPercent and State through INotifyPropertyChanged. Three weak
 * events carry scope data for raw, filtered and FFT plots. The remaining members expose tuning
 * helpers and diagnostics.
 */
using System;
using System.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Values are numbered implicitly from 0, so Idle is the default value of a fresh field.
    /// </summary>
    public enum AutoTuneRunState
    {
        Idle,
        Running,
        Complete,
        Paused,
        Error
    }

    public interface IAutoTuner : INotifyPropertyChanged, IDisposable
    {

        int ProgressPercent { get; }
        AutoTuneRunState State { get; }

        void SetupForAutoTune();

        void StartTuning();
        void PauseTuning();
        void StopTuning();

        void SaveTuning();
        void ResetTrackingError();
        void DoneOptimizing();

        Inputs Inputs { get; }

        void TestFft();
        void TorqueTune();
        /// <summary>
        /// Takes a MessageBoxCreator, so the move can put prompts to the user through the caller's
        /// UI.
        /// </summary>
        void PerformResonMove(MessageBoxCreator msgBoxCreator);
        void ContinuouslyProcessScopeData();
        /// <summary>
        /// Configures ContinuouslyProcessScopeData: a processing time, and whether to wait for a
        /// move first.
        /// </summary>
        uint ContinuousScopeProcessingTime { get; set; }
        bool ContinuousScopeProcessingWaitForMove { get; set; }

        void AdjustTorqueGains(int adjSteps);
        void RollLogs();
        void PrintWaitConditions();

        double DefaultMaxSpeed();

        IWeakEvent<ScopeDataEventArgs> UpdateScopeDataPlotEvent { get; }
        IWeakEvent<ScopeDataEventArgs> UpdateFilteredScopeDataPlotEvent { get; }
        IWeakEvent<ScopeDataEventArgs> UpdateFftScopeDataPlotEvent { get; }
    }
}
