/*
 * Holds the state that changes during an auto-tuning run as observable properties, so any
 * PropertyChanged listener sees each change as the tuning logic writes it. Almost every property
 * is a plain wrapper whose setter calls ObservableObject.SetProperty. That call stores the value
 * and raises PropertyChanging and PropertyChanged only when the new value differs from the old
 * one. The constructor supplies two collaborators that are never replaced: the AutoTuneSettings
 * exposed as Settings, and a Stopwatch that TotalTime reads on every access. Only the FFT exponent
 * pair has setter rules of its own, and these keep the minimum no larger than the maximum.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// This data represents items that may change at run time.  It may be modified as necessary and as the algorithm
    /// proceeds.
    /// </summary>
    public class Inputs : ObservableObject
    {
        /// <summary>
        /// Keeps the Stopwatch by reference and never starts, stops or resets it, so TotalTime
        /// shows whatever the timer's owner does with it. A null timer is stored as given and makes
        /// TotalTime throw NullReferenceException on its first read; a null settings object simply
        /// appears as a null Settings.
        /// </summary>
        public Inputs(AutoTuneSettings settings, Stopwatch timer)
        {
            Settings = settings;
            m_timer = timer;
        }

        /// <summary>
        /// Shared with the constructor's caller; TotalTime is the only member that reads it.
        /// </summary>
        private readonly Stopwatch m_timer;
        /// <summary>
        /// Fields with an explicit initializer give a new instance its starting value before any
        /// setter runs, and all the others start at zero or false. The direction flag starts true
        /// and the two scale factors start at 1.0.
        /// </summary>
        private bool m_stepDirPositive = true;
        private double m_scaleVelAccFactor = 1.0;
        private double m_scopeRangeFactor = 1.0;
        private bool m_minorStateComplete;
        private bool m_stepRespComplete;
        private int m_stepTimeBase;
        private int m_posnStepSize;
        private int m_strokeMax;
        private int m_strokeMin;
        private bool m_unidirectional;
        private bool m_setupTrigger;
        private bool m_useOverSampling;
        private double m_stepRmsIncrease;
        private double m_servoCntsPerCmdCnt;
        private bool m_resonanceMoveComplete;
        private bool m_fullStrokeStarted;
        private bool m_detectLowResonances;
        private bool m_detuneTorque;
        private double m_pendingTorqueBias;
        private int m_torqueTableIndex;
        private int m_bestTrqIndex;
        private bool m_analyzeSettling;
        private bool m_checkResonance;
        private bool m_waitForScope;
        private bool m_waitForTrigger;
        private bool m_stopStimAfterAcq;
        private double m_stepMotion;
        private double m_refCrossTime;
        private double m_initRefCrossTime;
        private double m_settleTime;
        private double m_bestSettleTime;
        private uint m_initExpertRas;
        private double m_overshoot1Time;
        private bool m_ringing;
        private double m_lastOs1Ampl;
        private double m_os1Ampl;
        private double m_os2Ampl;
        private double m_refPosition;
        private int m_numOvershoots;
        private bool m_trqSatAtRefCross;
        private bool m_trqSatAtStimStart;
        private double m_os2Tare;
        private double m_resonLevel;
        private double m_resonFrequency;
        private int m_varPtsCount;
        private bool m_resonanceDetected;
        /// <summary>
        /// Starts true, like the torque bias, resonance stroke and Kv/Kp, Ki/Knv, Kfa, Kfv and Kfj
        /// flags below, so these read true until a caller sets them false.
        /// </summary>
        private bool m_enableResonanceTest = true;
        private bool m_forceFft;
        private bool m_forceSettleCalc;
        private bool m_tuneTrqBias = true;
        private bool m_tuneResonanceStroke = true;
        private bool m_pretunedTrqLoop;
        private uint m_tuneIteration;
        private bool m_kvAtMax;
        private double m_resonLowLevel;
        private double m_resonAmpl;
        private double m_resonFIR;
        private bool m_waitForIdle;
        private bool m_waitForSettled;
        private double m_ffDistLim;
        private int m_homePosn;
        private double m_kpIncrPct;
        private double m_triggerDeadline;
        private bool m_tuneTorque;
        private bool m_findSpecMove;
        private bool m_capturePosnStim;
        private bool m_captureProfMove;
        private bool m_tuneKvKp = true;
        private bool m_tuneKiKnv = true;
        private bool m_tuneKfa = true;
        private bool m_tuneKfv = true;
        private bool m_tuneKfj = true;
        private bool m_repeatTest;
        private bool m_pauseOnResonance;
        private bool m_pauseOnPlotChange;
        /// <summary>
        /// Each property forwards to its backing field through SetProperty. Writing the value the
        /// field already holds raises no event, so listeners can count changes but not writes.
        /// </summary>
        public bool StepDirPositive { get => m_stepDirPositive; set => SetProperty(ref m_stepDirPositive, value); }
        public double ScaleVelAccFactor { get => m_scaleVelAccFactor; set => SetProperty(ref m_scaleVelAccFactor, value); }
        public double ScopeRangeFactor { get => m_scopeRangeFactor; set => SetProperty(ref m_scopeRangeFactor, value); }
        public bool MinorStateComplete { get => m_minorStateComplete; set => SetProperty(ref m_minorStateComplete, value); }
        public bool StepRespComplete { get => m_stepRespComplete; set => SetProperty(ref m_stepRespComplete, value); }
        public int StepTimeBase { get => m_stepTimeBase; set => SetProperty(ref m_stepTimeBase, value); }
        public int PosnStepSize { get => m_posnStepSize; set => SetProperty(ref m_posnStepSize, value); }
        /// <summary>
        /// StrokeMax and StrokeMin have independent setters; unlike the FFT exponents, nothing here
        /// keeps StrokeMin at or below StrokeMax.
        /// </summary>
        public int StrokeMax { get => m_strokeMax; set => SetProperty(ref m_strokeMax, value); }
        public int StrokeMin { get => m_strokeMin; set => SetProperty(ref m_strokeMin, value); }
        public bool Unidirectional { get => m_unidirectional; set => SetProperty(ref m_unidirectional, value); }
        public bool SetupTrigger { get => m_setupTrigger; set => SetProperty(ref m_setupTrigger, value); }
        public bool UseOverSampling { get => m_useOverSampling; set => SetProperty(ref m_useOverSampling, value); }
        public double StepRmsIncrease { get => m_stepRmsIncrease; set => SetProperty(ref m_stepRmsIncrease, value); }
        public double ServoCntsPerCmdCnt { get => m_servoCntsPerCmdCnt; set => SetProperty(ref m_servoCntsPerCmdCnt, value); }
        public bool ResonanceMoveComplete { get => m_resonanceMoveComplete; set => SetProperty(ref m_resonanceMoveComplete, value); }
        public bool FullStrokeStarted { get => m_fullStrokeStarted; set => SetProperty(ref m_fullStrokeStarted, value); }
        public bool DetectLowResonances { get => m_detectLowResonances; set => SetProperty(ref m_detectLowResonances, value); }
        public bool DetuneTorque { get => m_detuneTorque; set => SetProperty(ref m_detuneTorque, value); }
        public double PendingTorqueBias { get => m_pendingTorqueBias; set => SetProperty(ref m_pendingTorqueBias, value); }
        public int TorqueTableIndex { get => m_torqueTableIndex; set => SetProperty(ref m_torqueTableIndex, value); }
        /// <summary>
        /// Has its own backing field, and nothing in this class copies TorqueTableIndex into it, so
        /// the two change only through their own setters.
        /// </summary>
        public int BestTorqueTableIndex { get => m_bestTrqIndex; set => SetProperty(ref m_bestTrqIndex, value); }
        public bool AnalyzeSettling { get => m_analyzeSettling; set => SetProperty(ref m_analyzeSettling, value); }
        public bool CheckResonance { get => m_checkResonance; set => SetProperty(ref m_checkResonance, value); }
        public bool WaitForScope { get => m_waitForScope; set => SetProperty(ref m_waitForScope, value); }
        public bool WaitForTrigger { get => m_waitForTrigger; set => SetProperty(ref m_waitForTrigger, value); }
        public bool StopStimAfterAcq { get => m_stopStimAfterAcq; set => SetProperty(ref m_stopStimAfterAcq, value); }
        public double StepMotion { get => m_stepMotion; set => SetProperty(ref m_stepMotion, value); }
        public double RefCrossTime { get => m_refCrossTime; set => SetProperty(ref m_refCrossTime, value); }
        public double InitRefCrossTime { get => m_initRefCrossTime; set => SetProperty(ref m_initRefCrossTime, value); }
        public double SettleTime { get => m_settleTime; set => SetProperty(ref m_settleTime, value); }
        public double BestSettleTime { get => m_bestSettleTime; set => SetProperty(ref m_bestSettleTime, value); }
        public uint InitExpertRas { get => m_initExpertRas; set => SetProperty(ref m_initExpertRas, value); }
        public double Overshoot1Time { get => m_overshoot1Time; set => SetProperty(ref m_overshoot1Time, value); }
        public bool Ringing { get => m_ringing; set => SetProperty(ref m_ringing, value); }
        public double LastOs1Ampl { get => m_lastOs1Ampl; set => SetProperty(ref m_lastOs1Ampl, value); }
        public double Os1Ampl { get => m_os1Ampl; set => SetProperty(ref m_os1Ampl, value); }
        public double Os2Ampl { get => m_os2Ampl; set => SetProperty(ref m_os2Ampl, value); }
        public double RefPosition { get => m_refPosition; set => SetProperty(ref m_refPosition, value); }
        public int NumOvershoots { get => m_numOvershoots; set => SetProperty(ref m_numOvershoots, value); }
        public bool TrqSatAtRefCross { get => m_trqSatAtRefCross; set => SetProperty(ref m_trqSatAtRefCross, value); }
        public bool TrqSatAtStimStart { get => m_trqSatAtStimStart; set => SetProperty(ref m_trqSatAtStimStart, value); }
        public double Os2Tare { get => m_os2Tare; set => SetProperty(ref m_os2Tare, value); }
        public double ResonLevel { get => m_resonLevel; set => SetProperty(ref m_resonLevel, value); }
        public double ResonFrequency { get => m_resonFrequency; set => SetProperty(ref m_resonFrequency, value); }
        public int VarPtsCount { get => m_varPtsCount; set => SetProperty(ref m_varPtsCount, value); }
        public bool ResonanceDetected { get => m_resonanceDetected; set => SetProperty(ref m_resonanceDetected, value); }
        public bool EnableResonanceTest { get => m_enableResonanceTest; set => SetProperty(ref m_enableResonanceTest, value); }
        public bool ForceFft { get => m_forceFft; set => SetProperty(ref m_forceFft, value); }
        public bool ForceSettleCalc { get => m_forceSettleCalc; set => SetProperty(ref m_forceSettleCalc, value); }
        public bool TuneTrqBias { get => m_tuneTrqBias; set => SetProperty(ref m_tuneTrqBias, value); }
        public bool TuneResonanceStroke { get => m_tuneResonanceStroke; set => SetProperty(ref m_tuneResonanceStroke, value); }
        public bool PretunedTrqLoop { get => m_pretunedTrqLoop; set => SetProperty(ref m_pretunedTrqLoop, value); }
        /// <summary>
        /// Computed on every read from the shared Stopwatch, converting its long millisecond count
        /// to double. Because there is no setter, no change notification is ever raised for it, so
        /// listeners see a new value only by reading it again.
        /// </summary>
        public double TotalTime => m_timer.ElapsedMilliseconds;

        /// <summary>
        /// Unsigned, so it cannot hold a negative count; the setter follows the same SetProperty
        /// rule as the other properties.
        /// </summary>
        public uint TuneIteration
        {
            get => m_tuneIteration;
            set => SetProperty(ref m_tuneIteration, value);
        }

        /// <summary>
        /// Starts as an empty string rather than null, so readers get a non-null string until
        /// someone assigns null.
        /// </summary>
        private string m_majorState = string.Empty;

        public string MajorState
        {
            get => m_majorState;
            set => SetProperty(ref m_majorState, value);
        }

        /// <summary>
        /// Starts empty like the major state; the two are independent and neither setter touches
        /// the other.
        /// </summary>
        private string m_minorState = string.Empty;

        public string MinorState
        {
            get => m_minorState;
            set => SetProperty(ref m_minorState, value);
        }

        public bool KvAtMax
        {
            get => m_kvAtMax;
            set => SetProperty(ref m_kvAtMax, value);
        }

        public double ResonLowLevel
        {
            get => m_resonLowLevel;
            set => SetProperty(ref m_resonLowLevel, value);
        }

        public double ResonAmpl
        {
            get => m_resonAmpl;
            set => SetProperty(ref m_resonAmpl, value);
        }

        public double ResonFIR
        {
            get => m_resonFIR;
            set => SetProperty(ref m_resonFIR, value);
        }

        public bool WaitForIdle
        {
            get => m_waitForIdle;
            set => SetProperty(ref m_waitForIdle, value);
        }

        public bool WaitForSettled
        {
            get => m_waitForSettled;
            set => SetProperty(ref m_waitForSettled, value);
        }

        public double FeedForwardDistLim
        {
            get => m_ffDistLim;
            set => SetProperty(ref m_ffDistLim, value);
        }

        public int HomePosition
        {
            get => m_homePosn;
            set => SetProperty(ref m_homePosn, value);
        }

        public double KpIncrPct
        {
            get => m_kpIncrPct;
            set => SetProperty(ref m_kpIncrPct, value);
        }

        public double TriggerDeadline
        {
            get => m_triggerDeadline;
            set => SetProperty(ref m_triggerDeadline, value);
        }

        public bool TuneTorque
        {
            get => m_tuneTorque;
            set => SetProperty(ref m_tuneTorque, value);
        }

        public bool FindSpecMove
        {
            get => m_findSpecMove;
            set => SetProperty(ref m_findSpecMove, value);
        }

        public bool CapturePosnStim
        {
            get => m_capturePosnStim;
            set => SetProperty(ref m_capturePosnStim, value);
        }

        public bool CaptureProfMove
        {
            get => m_captureProfMove;
            set => SetProperty(ref m_captureProfMove, value);
        }

        public bool TuneKvKp
        {
            get => m_tuneKvKp;
            set => SetProperty(ref m_tuneKvKp, value);
        }

        public bool TuneKiKnv
        {
            get => m_tuneKiKnv;
            set => SetProperty(ref m_tuneKiKnv, value);
        }

        public bool TuneKfa
        {
            get => m_tuneKfa;
            set => SetProperty(ref m_tuneKfa, value);
        }

        public bool TuneKfv
        {
            get => m_tuneKfv;
            set => SetProperty(ref m_tuneKfv, value);
        }

        public bool TuneKfj
        {
            get => m_tuneKfj;
            set => SetProperty(ref m_tuneKfj, value);
        }

        public bool RepeatTest
        {
            get => m_repeatTest;
            set => SetProperty(ref m_repeatTest, value);
        }

        /// <summary>
        /// The default range is -4 to -1, which already satisfies the rule, kept by both setters
        /// below, that the minimum never exceeds the maximum.
        /// </summary>
        private int m_fftMaxExponent = -1;
        private int m_fftMinExponent = -4;
        /// <summary>
        /// Accepts a new maximum only when it is not below the current minimum; any other value is
        /// dropped silently, with no event and no exception. With the defaults, setting -5 is
        /// ignored because -5 &lt; -4, while setting -2 succeeds.
        /// </summary>
        public int FftMaxExponent
        {
            get => m_fftMaxExponent;
            set
            {
                // Equality passes this check, so a single-exponent range such as -3 to -3 is
                // allowed.
                if (value >= m_fftMinExponent)
                {
                    SetProperty(ref m_fftMaxExponent, value);
                }
            }
        }
        /// <summary>
        /// Mirrors the maximum check: a new minimum is kept only when it does not exceed the
        /// current maximum. Because each setter compares against the other's current value,
        /// shifting the whole range upward means setting the maximum first. To go from -4..-1 to
        /// 1..3, setting FftMinExponent = 1 first is ignored because 1 &gt; -1, whereas
        /// FftMaxExponent = 3 followed by FftMinExponent = 1 succeeds.
        /// </summary>
        public int FftMinExponent
        {
            get => m_fftMinExponent;
            set
            {
                if (value <= m_fftMaxExponent)
                {
                    SetProperty(ref m_fftMinExponent, value);
                }
            }
        }

        public bool PauseOnResonance
        {
            get => m_pauseOnResonance;
            set => SetProperty(ref m_pauseOnResonance, value);
        }

        public bool PauseOnPlotChange
        {
            get => m_pauseOnPlotChange;
            set => SetProperty(ref m_pauseOnPlotChange, value);
        }

        /// <summary>
        /// Starts at 5, and the setter checks no range, so any uint including 0 is accepted.
        /// </summary>
        private uint m_minResonSpikeWidth = 5;
        public uint MinResonSpikeWidth
        {
            get => m_minResonSpikeWidth;
            set => SetProperty(ref m_minResonSpikeWidth, value);
        }

        /// <summary>
        /// Also starts at 5, with no range check on the setter.
        /// </summary>
        private uint m_consecutiveDetunesAllowed = 5;
        public uint ConsecutiveDetunesAllowed { get => m_consecutiveDetunesAllowed; set => SetProperty(ref m_consecutiveDetunesAllowed, value); }
        /// <summary>
        /// Assigned once in the constructor and get-only, so the reference never changes and raises
        /// no notification. Changes made inside the settings object are not relayed through Inputs.
        /// </summary>
        public AutoTuneSettings Settings { get; }

        /// <summary>
        /// Separate from PosnStepSize but follows the same pattern: a SetProperty wrapper whose
        /// field starts at zero.
        /// </summary>
        private int m_posnStepStart;
        public int PosnStepStart
        {
            get => m_posnStepStart;
            set => SetProperty(ref m_posnStepStart, value);
        }
    }
}
