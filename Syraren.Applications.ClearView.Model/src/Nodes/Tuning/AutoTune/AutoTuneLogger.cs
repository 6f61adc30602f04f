/*
 * Writes one tab-separated row per tuning step, combining the tuning run's current figures from
 * Inputs with live drive parameters read from the parameter table. The constructor resolves each
 * parameter handle once. Each LogStatus call then reads their current values and formats them in
 * the same column order as HEADERS. All instances write to one static log target, which is created
 * on first use and is also what RollLogs rolls over. Any parameter the table did not supply stays
 * null and leaves an empty cell rather than failing.
 */
using sFndCLIWrapper;
using System;
using System.Diagnostics;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    internal class AutoTuneLogger
    {
        /// <summary>
        /// nameof yields only the last identifier, so this evaluates to
        /// "Syraren.Applications.ClearView".
        /// </summary>
        private const string APP_NAME = nameof(Syraren) + "." + nameof(Applications) + "." + nameof(ClearView);
        /// <summary>
        /// Evaluates to "AutoTuneLog", the name of the property below.
        /// </summary>
        private const string LOG_FILE_NAME = nameof(AutoTuneLog);
        /// <summary>
        /// The column order must match the placeholder order in LogStatus.
        /// StepResonStartRefCrossPct appears twice here, and LogStatus passes that setting twice to
        /// keep the columns aligned.
        /// </summary>
        private const string HEADERS = "MsgType\tIteration\tElapsed Time\tDate\tTime" +
                                        "\tUserID\tMotorFileName\tFWVersion\tModelString" +
                                        "\tMajorState\tMinorState\tSettlingTime\tRefPosn\tNumOS\tRinging\tTrqSatAtStart\tTrqSatAtRef" +
                                        "\tOS1 ampl\tOS2 ampl" +
                                        "\tKv\tKpOut\tKiOut\tKpZero\tKiZero\tKnv\tKfv\tKfa\tKfj\tKip\tKii\tKr" +
                                        "\tTrqLim\tResonFreq\tResonLvl\tResonThreshDb\tTrqBias\tKvAtMax\tResonLowLvl\tResonating\tResonAmpl\tResonFIR\tResonMinAmplThresh\tResonLowMinAmplThresh" +
                                        "\tRefCrossTime\tStepResonStartRefCrossPct\tResonLowThreshDb" +
                                        "\tFFTFiltLen\tResonHighFreqAmplAdj\tKvDetuneMargin\tResTrackingThreshDb" +
                                        "\tStepResonStartRefCrossPct\tResonMinTrackAmplThresh" +
                                        "\tPosnCmd\tMotion\tRMSLvl" +
                                        "\tComment";

        /// <summary>
        /// A value of -1 means the log target has not been created yet. Because the field is
        /// static, every logger instance shares one target.
        /// </summary>
        private static int s_autoTuneLog = -1;
        private readonly IParameterTable m_paramTable;
        private readonly Inputs m_inputs;
        /// <summary>
        /// Each handle below stays null when the table lacks its key. LogStatus reads every handle
        /// with ?. so a missing parameter gives an empty cell.
        /// </summary>
        private readonly IParameter<string> m_userId;
        private readonly IParameter<string> m_motorFileName;
        private readonly IParameter<string> m_modelString;
        private readonly IFirmwareVersionParam m_firmwareVersion;
        private readonly IParameter<double> m_rmsLevel;
        private readonly IParameter<int> m_kv;
        private readonly IParameter<int> m_kp;
        private readonly IParameter<int> m_ki;
        private readonly IParameter<int> m_kpZero;
        private readonly IParameter<int> m_kiZero;
        private readonly IParameter<int> m_knv;
        private readonly IParameter<int> m_kfv;
        private readonly IParameter<int> m_kfa;
        private readonly IParameter<int> m_kfj;
        private readonly IParameter<int> m_kip;
        private readonly IParameter<int> m_kii;
        private readonly IParameter<double> m_kr;
        private readonly IParameter<int> m_posnCmd;
        private readonly IParameter<double> m_trqLim;
        private readonly IParameter<double> m_imax;
        private readonly IParameter<double> m_trqBias;

        public AutoTuneLogger(IParameterTable paramTable, Inputs inputs)
        {
            m_paramTable = paramTable;
            m_inputs = inputs;
            m_paramTable.TryGetParam(ParameterKeys.UserDesc, out m_userId);
            m_paramTable.TryGetParam(ParameterKeys.MotorFilename, out m_motorFileName);
            // The firmware version is kept only if the table entry implements
            // IFirmwareVersionParam; otherwise that field stays null.
            if (m_paramTable.TryGetParamBase(ParameterKeys.FirmwareVersion,
                out IParameterBase fwBase))
                if (fwBase is IFirmwareVersionParam fw)
                    m_firmwareVersion = fw;
            m_paramTable.TryGetParam(ParameterKeys.PartNumber, out m_modelString);
            m_paramTable.TryGetParam(ParameterKeys.RmsLevel, out m_rmsLevel);
            m_paramTable.TryGetParam(ParameterKeys.Kv, out m_kv);
            // If the primary position-gain key is missing, the client-view key is tried instead.
            // The same fallback is applied to Ki below.
            if (!m_paramTable.TryGetParam(ParameterKeys.Kp, out m_kp))
                m_paramTable.TryGetParam(ParameterKeys.Kp, out m_kp);
            if (!m_paramTable.TryGetParam(ParameterKeys.Ki, out m_ki))
                m_paramTable.TryGetParam(ParameterKeys.Ki, out m_ki);

            m_paramTable.TryGetParam(ParameterKeys.KpZero, out m_kpZero);
            m_paramTable.TryGetParam(ParameterKeys.KiZero, out m_kiZero);

            m_paramTable.TryGetParam(ParameterKeys.Knv, out m_knv);
            m_paramTable.TryGetParam(ParameterKeys.Kfv, out m_kfv);
            m_paramTable.TryGetParam(ParameterKeys.Kfa, out m_kfa);
            m_paramTable.TryGetParam(ParameterKeys.Kfj, out m_kfj);

            m_paramTable.TryGetParam(ParameterKeys.Kip, out m_kip);
            m_paramTable.TryGetParam(ParameterKeys.Kii, out m_kii);

            m_paramTable.TryGetParam(ParameterKeys.Kr, out m_kr);

            m_paramTable.TryGetParam(ParameterKeys.PositionCmd, out m_posnCmd);

            m_paramTable.TryGetParam(ParameterKeys.TorqueLimit, out m_trqLim);
            m_paramTable.TryGetParam(ParameterKeys.IMax, out m_imax);
            m_paramTable.TryGetParam(ParameterKeys.TorqueBias, out m_trqBias);
        }

        private static int AutoTuneLog
        {
            get
            {
                // The target is created lazily on first access, as a rolling file capped by size,
                // using HEADERS as its header line and "%m" to write each message as given.
                if (s_autoTuneLog == -1)
                    s_autoTuneLog = TekLogger.AddTargetRollingLogfile(APP_NAME, RollingStrategies.RollMaxSize(10000000),
                        20,
                        LogLevel.Default | LogLevel.Debug, LOG_FILE_NAME,
                        new LogFormat(HEADERS, "%m"));
                return s_autoTuneLog;
            }
        }

        /// <summary>
        /// The message fills the MsgType column, and comment fills the last column.
        /// </summary>
        public void LogStatus(string message, string comment = "")
        {
            // The position command is refreshed first so its cell shows a current reading, since
            // the other handles are logged as they stand.
            try
            {
                m_posnCmd?.Refresh();
            }
            catch (Exception)
            {
                // A failed refresh does not stop the row from being written; the cached position
                // value is logged instead. With the default empty comment, this leaves the Comment
                // cell empty and puts "REFRESH FAILED" in one extra column past the headers.
                comment += "\tREFRESH FAILED";
            }

            // Placeholder {2} holds a tab inside its date format, so it fills both the Date and
            // Time columns. The torque limit and bias are written as a percentage of Imax: for
            // example, a limit of 3 with Imax 6 gives 50. If either parameter is null, the lifted
            // arithmetic gives null and the cell is empty. Formats such as #,##0.000 turn 1234.5
            // into "1,234.500" under the current culture.
            TekLogger.LogTo(AutoTuneLog, LogLevel.Info, message + string.Format(
                    "\t{0}"
                    + "\t{1}\t{2:MM/dd/yyyy\thh:mm:ss tt}\t{3}\t{4}"
                    + "\t{5}"
                    + "\t{6}"
                    + "\t{7}\t{8}"
                    + "\t{9:#,##0.000}\t{10:#,##0.000}\t{11}"
                    + "\t{12}\t{13}\t{14}"
                    + "\t{15:#,##0.000}\t{16:#,##0.000}"
                    + "\t{17}\t{18}\t{19}\t{20}\t{21}\t{22}\t{23}\t{24}\t{25}\t{26}\t{27}\t{28}"
                    + "\t{29}\t{30}\t{31:#,##0.###}"
                    + "\t{32:#,##0.##}\t{33}"
                    + "\t{34}\t{35:#,##0.###}\t{36}\t{37}\t{38}\t{39}\t{40}"
                    + "\t{41}"
                    + "\t{42}\t{43}"
                    + "\t{44}\t{45}"
                    + "\t{46}\t{47}"
                    + "\t{48}\t{49}"
                    + "\t{50}\t{51}\t{52}"
                    + "\t{53}",
                    m_inputs.TuneIteration,
                    m_inputs.TotalTime,
                    DateTime.Now, m_userId?.Value, m_motorFileName?.Value,
                    m_firmwareVersion?.Value,
                    m_modelString?.Value,
                    m_inputs.MajorState, m_inputs.MinorState,
                    m_inputs.SettleTime, m_inputs.RefPosition, m_inputs.NumOvershoots, m_inputs.Ringing, m_inputs.TrqSatAtStimStart, m_inputs.TrqSatAtRefCross,
                    m_inputs.Os1Ampl, m_inputs.Os2Ampl,
                    m_kv?.Value, m_kp?.Value, m_ki?.Value, m_kpZero?.Value, m_kiZero?.Value, m_knv?.Value, m_kfv?.Value, m_kfa?.Value, m_kfj?.Value, m_kip?.Value, m_kii?.Value, m_kr?.Value,
                    m_trqLim?.Value / m_imax?.Value * 100, m_inputs.ResonFrequency, m_inputs.ResonLevel,
                    m_inputs.Settings.ResonThreshDb, m_trqBias?.Value / m_imax?.Value * 100,
                    m_inputs.KvAtMax, m_inputs.ResonLowLevel, m_inputs.ResonanceDetected, m_inputs.ResonAmpl, m_inputs.ResonFIR,
                    m_inputs.Settings.ResonMinAmplThresh, m_inputs.Settings.ResonLowMinAmplThresh,
                    m_inputs.RefCrossTime,
                    m_inputs.Settings.StepResonStartRefCrossPct, m_inputs.Settings.ResonLowThreshDb,
                    m_inputs.Settings.FftFiltLen, m_inputs.Settings.ResonHighFreqAmplAdj,
                    m_inputs.Settings.KvDetuneMargin, m_inputs.Settings.ResonTrackingThreshDb,
                    m_inputs.Settings.StepResonStartRefCrossPct, m_inputs.Settings.ResonMinTrackAmplThresh,
                    m_posnCmd?.Value, m_inputs.StepMotion, m_rmsLevel?.Value,
                    comment
                ));
        }

        /// <summary>
        /// Static, so it rolls the file shared by all instances. If no target exists yet, reading
        /// AutoTuneLog creates one first.
        /// </summary>
        public static void RollLogs()
        {
            // Only a RollingFileTraceListener target can be rolled; any other target type only
            // produces a warning.
            if (TekLogger.GetTarget(AutoTuneLog) is RollingFileTraceListener rollingListener)
                rollingListener.RollFile();
            else
                TekLogger.LogWarn("Could not roll AutoTune logs");
        }
    }
}
