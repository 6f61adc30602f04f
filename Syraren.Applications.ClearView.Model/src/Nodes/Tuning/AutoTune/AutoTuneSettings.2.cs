/*
 * Holds ten numeric settings for an auto-tune step, each a plain double, and gives them fixed
 * starting values through ApplyDefaults.
 */
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    public class AutoTuneSettings : ObservableObject, ISerializable
    {
        public AutoTuneSettings()
        {
            // A new instance starts with the same values that a later ApplyDefaults call restores.
            ApplyDefaults();
        }

        /// <summary>
        /// Overwrites all ten properties, so calling it again discards any values set since
        /// construction.
        /// </summary>
        public void ApplyDefaults()
        {
            ResonMinAmplThresh = 0.006;
            ResonMinTrackAmplThresh = 0.001;
            ResonThreshDb = 10;
            ResonLowMinAmplThresh = 0.001;
            ResonLowThreshDb = 18;
            FftFiltLen = 230;
            KvDetuneMargin = 1.0;
            // This is the only negative default among the settings.
            ResonHighFreqAmplAdj = -10.0;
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
