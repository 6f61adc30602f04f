/*
 * Holds the editable parameters and measured results of an auto-tune run as one observable object,
 * together with the AutoTuneSettings and Stopwatch handed in at construction. Nearly every value
 * is a private field with an initialiser that sets its starting value, plus a public property
 * whose setter goes through the base class's SetProperty. The two FFT exponent setters add a rule
 * that keeps the minimum from passing the maximum, so the order in which they are assigned
 * matters. TotalTime is computed from the shared stopwatch on every read. As the Inputs type
 * argument of IAutoTuneState, one of these is passed to every state method.
 */
using System;
using System.Diagnostics;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using Syraren.Utilities.Numerics;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Derives from ObservableObject so the setters can use its SetProperty. All state lives in the
    /// fields below and in the two references given to the constructor.
    /// </summary>
    public class Inputs : ObservableObject
    {
        /// <summary>
        /// The caller owns this stopwatch. It is only read here, through TotalTime, so starting,
        /// stopping and resetting it are left to the code that created it.
        /// </summary>
        readonly Stopwatch m_timer;
        /// <summary>
        /// Passed in by the caller and exposed unchanged through Settings. Because the field is
        /// readonly, the reference is never replaced after construction.
        /// </summary>
        readonly AutoTuneSettings m_settings;

        #region Public member variables

        /// <summary>
        /// Each pair below follows the same pattern: a private field with its starting value, and a
        /// property whose getter returns the field and whose setter hands the new value to
        /// SetProperty. Only the FFT exponent pair adds a rule of its own.
        /// </summary>
        bool m_minorStateComplete = false;
        public bool MinorStateComplete { get => m_minorStateComplete; set => SetProperty(ref m_minorStateComplete, value); }

        bool m_stepRespComplete = false;
        public bool StepRespComplete { get => m_stepRespComplete; set => SetProperty(ref m_stepRespComplete, value); }

        /// <summary>
        /// These integer step and stroke values all start at 0. Their setters accept any int,
        /// including negatives, and StrokeMin is not compared with StrokeMax here, so any ordering
        /// between them is left to whoever assigns them.
        /// </summary>
        int m_stepTimeBase = 0;
        public int StepTimeBase { get => m_stepTimeBase; set => SetProperty(ref m_stepTimeBase, value); }

        int m_posnStepSize = 0;
        public int PosnStepSize { get => m_posnStepSize; set => SetProperty(ref m_posnStepSize, value); }

        int m_strokeMax = 0;
        public int StrokeMax { get => m_strokeMax; set => SetProperty(ref m_strokeMax, value); }

        int m_strokeMin = 0;
        public int StrokeMin { get => m_strokeMin; set => SetProperty(ref m_strokeMin, value); }

        bool m_unidirectional = false;
        public bool Unidirectional { get => m_unidirectional; set => SetProperty(ref m_unidirectional, value); }

        /// <summary>
        /// Starts true, unlike the other flags in this block, which start false.
        /// </summary>
        bool m_stepDirPositive = true;
        public bool StepDirPositive { get => m_stepDirPositive; set => SetProperty(ref m_stepDirPositive, value); }

        /// <summary>
        /// Both factors start at 1.0 rather than 0 and accept any double, including zero or
        /// negative values.
        /// </summary>
        double m_scaleVelAccFactor = 1.0;
        public double ScaleVelAccFactor { get => m_scaleVelAccFactor; set => SetProperty(ref m_scaleVelAccFactor, value); }

        double m_scopeRangeFactor = 1.0;
        public double ScopeRangeFactor { get => m_scopeRangeFactor; set => SetProperty(ref m_scopeRangeFactor, value); }

        bool m_setupTrigger = false;
        public bool SetupTrigger { get => m_setupTrigger; set => SetProperty(ref m_setupTrigger, value); }

        bool m_useOverSampling = false;
        public bool UseOverSampling { get => m_useOverSampling; set => SetProperty(ref m_useOverSampling, value); }

        double m_stepRmsIncrease = 0.0;
        public double StepRmsIncrease { get => m_stepRmsIncrease; set => SetProperty(ref m_stepRmsIncrease, value); }

        double m_servoCntsPerCmdCnt = 0.0;
        public double ServoCntsPerCmdCnt { get => m_servoCntsPerCmdCnt; set => SetProperty(ref m_servoCntsPerCmdCnt, value); }

        bool m_resonanceMoveComplete = false;
        public bool ResonanceMoveComplete { get => m_resonanceMoveComplete; set => SetProperty(ref m_resonanceMoveComplete, value); }

        bool m_fullStrokeStarted = false;
        public bool FullStrokeStarted { get => m_fullStrokeStarted; set => SetProperty(ref m_fullStrokeStarted, value); }

        bool m_detectLowResonances = false;
        public bool DetectLowResonances { get => m_detectLowResonances; set => SetProperty(ref m_detectLowResonances, value); }

        bool m_detuneTorque = false;
        public bool DetuneTorque { get => m_detuneTorque; set => SetProperty(ref m_detuneTorque, value); }

        /// <summary>
        /// Initialised with the int literal 0, which converts implicitly to 0.0.
        /// </summary>
        double m_pendingTorqueBias = 0;
        public double PendingTorqueBias { get => m_pendingTorqueBias; set => SetProperty(ref m_pendingTorqueBias, value); }

        /// <summary>
        /// Both table indexes start at 0, and nothing here bounds them against a table size.
        /// </summary>
        int m_torqueTableIndex = 0;
        public int TorqueTableIndex { get => m_torqueTableIndex; set => SetProperty(ref m_torqueTableIndex, value); }

        int m_bestTrqIndex = 0;
        public int BestTorqueTableIndex { get => m_bestTrqIndex; set => SetProperty(ref m_bestTrqIndex, value); }

        bool m_analyzeSettling = false;
        public bool AnalyzeSettling { get => m_analyzeSettling; set => SetProperty(ref m_analyzeSettling, value); }

        bool m_checkResonance = false;
        public bool CheckResonance { get => m_checkResonance; set => SetProperty(ref m_checkResonance, value); }

        bool m_waitForScope = false;
        public bool WaitForScope { get => m_waitForScope; set => SetProperty(ref m_waitForScope, value); }

        bool m_waitForTrigger = false;
        public bool WaitForTrigger { get => m_waitForTrigger; set => SetProperty(ref m_waitForTrigger, value); }

        bool m_stopStimAfterAcq = false;
        public bool StopStimAfterAcq { get => m_stopStimAfterAcq; set => SetProperty(ref m_stopStimAfterAcq, value); }

        double m_stepMotion = 0.0;
        public double StepMotion { get => m_stepMotion; set => SetProperty(ref m_stepMotion, value); }

        double m_refCrossTime = 0.0;
        public double RefCrossTime { get => m_refCrossTime; set => SetProperty(ref m_refCrossTime, value); }

        double m_initRefCrossTime = 0.0;
        public double InitRefCrossTime { get => m_initRefCrossTime; set => SetProperty(ref m_initRefCrossTime, value); }

        double m_settleTime = 0.0;
        public double SettleTime { get => m_settleTime; set => SetProperty(ref m_settleTime, value); }

        double m_bestSettleTime = 0.0;
        public double BestSettleTime { get => m_bestSettleTime; set => SetProperty(ref m_bestSettleTime, value); }

        /// <summary>
        /// As a uint this value cannot go below 0. Assigning a negative int to it needs an explicit
        /// cast, which wraps the value in an unchecked context.
        /// </summary>
        uint m_initExpertRas = 0;
        public uint InitExpertRas { get => m_initExpertRas; set => SetProperty(ref m_initExpertRas, value); }

        double m_overshoot1Time = 0;
        public double Overshoot1Time { get => m_overshoot1Time; set => SetProperty(ref m_overshoot1Time, value); }

        bool m_ringing = false;
        public bool Ringing { get => m_ringing; set => SetProperty(ref m_ringing, value); }

        double m_lastOs1Ampl = 0.0;
        public double LastOs1Ampl { get => m_lastOs1Ampl; set => SetProperty(ref m_lastOs1Ampl, value); }

        double m_os1Ampl = 0.0;
        public double Os1Ampl { get => m_os1Ampl; set => SetProperty(ref m_os1Ampl, value); }

        double m_os2Ampl = 0.0;
        public double Os2Ampl { get => m_os2Ampl; set => SetProperty(ref m_os2Ampl, value); }

        double m_refPosition = 0.0;
        public double RefPosition { get => m_refPosition; set => SetProperty(ref m_refPosition, value); }

        int m_numOvershoots = 0;
        public int NumOvershoots { get => m_numOvershoots; set => SetProperty(ref m_numOvershoots, value); }

        bool m_trqSatAtRefCross = false;
        public bool TrqSatAtRefCross { get => m_trqSatAtRefCross; set => SetProperty(ref m_trqSatAtRefCross, value); }

        bool m_trqSatAtStimStart = false;
        public bool TrqSatAtStimStart { get => m_trqSatAtStimStart; set => SetProperty(ref m_trqSatAtStimStart, value); }

        double m_os2Tare = 0.0;
        public double Os2Tare { get => m_os2Tare; set => SetProperty(ref m_os2Tare, value); }

        double m_resonLevel = 0.0;
        public double ResonLevel { get => m_resonLevel; set => SetProperty(ref m_resonLevel, value); }

        double m_resonFrequency = 0;
        public double ResonFrequency { get => m_resonFrequency; set => SetProperty(ref m_resonFrequency, value); }

        int m_varPtsCount = 0;
        public int VarPtsCount { get => m_varPtsCount; set => SetProperty(ref m_varPtsCount, value); }

        bool m_resonanceDetected = false;
        public bool ResonanceDetected { get => m_resonanceDetected; set => SetProperty(ref m_resonanceDetected, value); }

        /// <summary>
        /// Starts true, while the ForceFft and ForceSettleCalc flags that follow start false.
        /// </summary>
        bool m_enableResonanceTest = true;
        public bool EnableResonanceTest { get => m_enableResonanceTest; set => SetProperty(ref m_enableResonanceTest, value); }

        bool m_forceFft = false;
        public bool ForceFft { get => m_forceFft; set => SetProperty(ref m_forceFft, value); }

        bool m_forceSettleCalc = false;
        public bool ForceSettleCalc { get => m_forceSettleCalc; set => SetProperty(ref m_forceSettleCalc, value); }

        /// <summary>
        /// TuneTrqBias and TuneResonanceStroke start true, and PretunedTrqLoop starts false.
        /// </summary>
        bool m_tuneTrqBias = true;
        public bool TuneTrqBias { get => m_tuneTrqBias; set => SetProperty(ref m_tuneTrqBias, value); }

        bool m_tuneResonanceStroke = true;
        public bool TuneResonanceStroke { get => m_tuneResonanceStroke; set => SetProperty(ref m_tuneResonanceStroke, value); }

        bool m_pretunedTrqLoop = false;
        public bool PretunedTrqLoop { get => m_pretunedTrqLoop; set => SetProperty(ref m_pretunedTrqLoop, value); }

        /// <summary>
        /// Read-only and recalculated on every get from the shared stopwatch's ElapsedMilliseconds,
        /// converted to double. It reads 0 if the stopwatch has never run and keeps growing while
        /// it runs. Because it has no backing field and never goes through SetProperty, assigning
        /// it is impossible and its changes are not routed through SetProperty.
        /// </summary>
        public double TotalTime { get => m_timer.ElapsedMilliseconds; }

        uint m_tuneIteration = 0;
        /// <summary>
        /// As a uint, incrementing past uint.MaxValue wraps to 0 in an unchecked context.
        /// </summary>
        public uint TuneIteration { get => m_tuneIteration; set => SetProperty(ref m_tuneIteration, value); }

        /// <summary>
        /// Both names start as empty strings rather than null. This class does not derive them from
        /// the AtMajorState a state object reports, so callers must keep them current.
        /// </summary>
        string m_majorState = String.Empty;
        public string MajorState { get => m_majorState; set => SetProperty(ref m_majorState, value); }

        string m_minorState = String.Empty;
        public string MinorState { get => m_minorState; set => SetProperty(ref m_minorState, value); }

        bool m_kvAtMax = false;
        public bool KvAtMax { get => m_kvAtMax; set => SetProperty(ref m_kvAtMax, value); }

        double m_resonLowLevel = 0.0;
        public double ResonLowLevel { get => m_resonLowLevel; set => SetProperty(ref m_resonLowLevel, value); }

        double m_resonAmpl = 0.0;
        public double ResonAmpl { get => m_resonAmpl; set => SetProperty(ref m_resonAmpl, value); }

        double m_resonFIR = 0.0;
        public double ResonFIR { get => m_resonFIR; set => SetProperty(ref m_resonFIR, value); }

        bool m_waitForIdle = false;
        public bool WaitForIdle { get => m_waitForIdle; set => SetProperty(ref m_waitForIdle, value); }

        bool m_waitForSettled = false;
        public bool WaitForSettled { get => m_waitForSettled; set => SetProperty(ref m_waitForSettled, value); }

        double m_ffDistLim = 0.0;
        public double FeedForwardDistLim { get => m_ffDistLim; set => SetProperty(ref m_ffDistLim, value); }

        int m_homePosn = 0;
        public int HomePosition { get => m_homePosn; set => SetProperty(ref m_homePosn, value); }

        double m_kpIncrPct = 0.0;
        public double KpIncrPct { get => m_kpIncrPct; set => SetProperty(ref m_kpIncrPct, value); }

        double m_triggerDeadline = 0;
        public double TriggerDeadline { get => m_triggerDeadline; set => SetProperty(ref m_triggerDeadline, value); }

        /// <summary>
        /// These flags all start false, while the TuneKvKp through TuneKfj flags after them all
        /// start true.
        /// </summary>
        bool m_tuneTorque = false;
        public bool TuneTorque { get => m_tuneTorque; set => SetProperty(ref m_tuneTorque, value); }

        bool m_findSpecMove = false;
        public bool FindSpecMove { get => m_findSpecMove; set => SetProperty(ref m_findSpecMove, value); }

        bool m_capturePosnStim = false;
        public bool CapturePosnStim { get => m_capturePosnStim; set => SetProperty(ref m_capturePosnStim, value); }

        bool m_captureProfMove = false;
        public bool CaptureProfMove { get => m_captureProfMove; set => SetProperty(ref m_captureProfMove, value); }

        bool m_tuneKvKp = true;
        public bool TuneKvKp { get => m_tuneKvKp; set => SetProperty(ref m_tuneKvKp, value); }

        bool m_tuneKiKnv = true;
        public bool TuneKiKnv { get => m_tuneKiKnv; set => SetProperty(ref m_tuneKiKnv, value); }

        bool m_tuneKfa = true;
        public bool TuneKfa { get => m_tuneKfa; set => SetProperty(ref m_tuneKfa, value); }

        bool m_tuneKfv = true;
        public bool TuneKfv { get => m_tuneKfv; set => SetProperty(ref m_tuneKfv, value); }

        bool m_tuneKfj = true;
        public bool TuneKfj { get => m_tuneKfj; set => SetProperty(ref m_tuneKfj, value); }

        bool m_repeatTest = false;
        public bool RepeatTest { get => m_repeatTest; set => SetProperty(ref m_repeatTest, value); }

        /// <summary>
        /// Upper bound of the FFT exponent range, starting at -1 with the lower bound at -4.
        /// Example: with the minimum at -4, setting this to -2 is stored, but setting it to -5 is
        /// ignored.
        /// </summary>
        int m_fftMaxExponent = -1;
        public int FftMaxExponent { get => m_fftMaxExponent; 
            set { 
                // Compared against the current minimum. A value below it is dropped silently: no
                // exception is thrown and SetProperty is not called, so the old value stays.
                if (value >= m_fftMinExponent)
                {
                    SetProperty(ref m_fftMaxExponent, value);
                }
            } 
        }

        /// <summary>
        /// Lower bound of the FFT exponent range, starting at -4. Example: with the maximum at -2,
        /// setting this to -1 is ignored, while -3 is stored.
        /// </summary>
        int m_fftMinExponent = -4;
        public int FftMinExponent { get => m_fftMinExponent;
            set
            {
                // Because each bound checks the other's current value, shifting the whole range
                // upward needs the maximum set first. For a target of 0 to 2 from the defaults,
                // setting the maximum to 2 and then the minimum to 0 succeeds. Setting the minimum
                // to 0 first is refused, because 0 is above -1.
                if (value <= m_fftMaxExponent)
                {
                    SetProperty(ref m_fftMinExponent, value);
                }
            }
        }

        bool m_pauseOnResonance = false;
        public bool PauseOnResonance { get => m_pauseOnResonance; set => SetProperty(ref m_pauseOnResonance, value); }

        bool m_pauseOnPlotChange = false;
        public bool PauseOnPlotChange { get => m_pauseOnPlotChange; set => SetProperty(ref m_pauseOnPlotChange, value); }

        /// <summary>
        /// Both counts are uint values starting at 5. Any non-negative value, including 0, is
        /// accepted.
        /// </summary>
        uint m_minResonSpikeWidth = 5;
        public uint MinResonSpikeWidth { get => m_minResonSpikeWidth; set => SetProperty(ref m_minResonSpikeWidth, value); }

        uint m_consecutiveDetunesAllowed = 5;
        public uint ConsecutiveDetunesAllowed { get => m_consecutiveDetunesAllowed; set => SetProperty(ref m_consecutiveDetunesAllowed, value); }

        #endregion Public member variables

        /// <summary>
        /// Returns the settings reference given to the constructor. There is no setter, so it
        /// cannot be swapped afterwards.
        /// </summary>
        public AutoTuneSettings Settings { get => m_settings; }

        /// <summary>
        /// Stores both references as given. The stopwatch is shared rather than copied, so
        /// TotalTime follows whatever the caller later does to it.
        /// </summary>
        public Inputs(AutoTuneSettings settings, Stopwatch timer)
        {
            m_settings = settings;
            m_timer = timer;
        }
    }
}
