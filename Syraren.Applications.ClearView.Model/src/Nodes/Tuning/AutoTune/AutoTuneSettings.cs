/*
 * Keeps ten numeric thresholds for automatic tuning as plain settable properties. The constructor
 * fills them through ApplyDefaults, and calling ApplyDefaults again later returns every one to its
 * default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Persistence;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    public class AutoTuneSettings : ObservableObject, ISerializable
    {
        /// <summary>
        /// Calls ApplyDefaults so a new instance starts with working thresholds rather than the
        /// zeros a double would otherwise hold.
        /// </summary>
        public AutoTuneSettings()
        {
            ApplyDefaults();
        }

        /// <summary>
        /// Overwrites all ten properties every time, discarding earlier values.
        /// </summary>
        public void ApplyDefaults()
        {
            ResonMinAmplThresh = 0.006;
            ResonMinTrackAmplThresh = 0.001;
            ResonThreshDb = 10;
            ResonLowMinAmplThresh = 0.001;
            ResonLowThreshDb = 18;
            FftFiltLen = 230;
            KvDetuneMargin = 1;
            // The setters take any double, and this default is negative, so no property can be
            // assumed non-negative.
            ResonHighFreqAmplAdj = -10;
            ResonTrackingThreshDb = 2;
            StepResonStartRefCrossPct = 75;
        }

        public double ResonMinAmplThresh { get; set; }

        public double ResonMinTrackAmplThresh { get; set; }

        public double ResonThreshDb { get; set; }

        public double ResonLowMinAmplThresh { get; set; }

        public double ResonLowThreshDb { get; set; }

        public double FftFiltLen { get; set; }

        public double KvDetuneMargin { get; set; }

        public double ResonHighFreqAmplAdj { get; set; }

        public double ResonTrackingThreshDb { get; set; }

        public double StepResonStartRefCrossPct { get; set; }
    }
}
