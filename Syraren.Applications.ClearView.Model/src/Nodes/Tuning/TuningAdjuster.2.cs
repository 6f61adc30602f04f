/*
 * Derives a servo node's gain scale factors, torque-loop adjustments and settling window from one
 * fine-tuning value, and keeps the effective-gain parameters equal to base gains times factors, or
 * base gains plus adjustments. The constructor looks up every required parameter and field,
 * throwing if any is missing, and subscribes handlers to their change events. A change to a base
 * gain, the fine-tune value or a mode field runs EvaluateTuningGains, which writes factors and
 * adjustments through TryToSetParam. When those outputs change, the matching effective-gain
 * handlers run again. The motor's torque-table section is found once at construction and then read
 * by index, and Dispose removes every subscription.
 */
using sFndCLIWrapper;
using System;
using System.Xml;
using System.Windows;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    public class TuningAdjuster : ITuningAdjuster, IDisposable
    {
        #region Constants

        /// <summary>
        /// Range of the fine-tuning value; DEFAULT_FINE_TUNING_VALUE is the neutral point where
        /// every factor works out to 1.
        /// </summary>
        private const int FINE_TUNE_MAX = 31;
        private const int FINE_TUNE_MIN = 0;
        private const int DEFAULT_FINE_TUNING_VALUE = 19; //Should match DEFAULT_FINE_TUNE setting in firmware\applications\motion_control_api\core\rtcm_Api.h 

        /// <summary>
        /// Slopes per fine-tune step, scaled by the gain delta: the INCR set applies at or above
        /// the default and the DECR set below it.
        /// </summary>
        private const double TARGET_KPZERO_INCR_SLOPE = 0.13;
        private const double TARGET_KPOUT_INCR_SLOPE = 0.15;
        private const double TARGET_KIZERO_INCR_SLOPE = 0.07;
        private const double TARGET_KIOUT_INCR_SLOPE = 0.08;
        private const double TARGET_KPZERO_DECR_SLOPE = 0.04;
        private const double TARGET_KPOUT_DECR_SLOPE = 0.06;
        private const double TARGET_KIOUT_DECR_SLOPE = 0.09;

        /// <summary>
        /// Floors on the Kp and Ki deltas as fractions of the zero-speed gain, so tuning still
        /// moves the gains when out and zero gains are equal.
        /// </summary>
        private const double MIN_KP_DELTA = 0.04;
        private const double MIN_KI_DELTA = 0.04;
        /// <summary>
        /// Lowest factors the decrease branch allows at fine-tune 0.
        /// </summary>
        private const double MIN_KPZERO_PCT = 0.50;
        private const double MIN_KPOUT_PCT = 0.40;
        private const double MIN_KIOUT_PCT = 0.25;
        /// <summary>
        /// At fine-tune 0, the torque-table index moves at most this fraction of the table size
        /// past TrqTableIndex.
        /// </summary>
        private const double MAX_TRQ_DETUNE = 0.3333333333333333;
        #endregion

        private readonly ILogger<TuningAdjuster> m_logger = LoggerFactorySingleton.Instance.CreateLogger<TuningAdjuster>();
        /// <summary>
        /// Per-motor table of Kip, Kii and Kr rows, read through m_xmlSection.
        /// </summary>
        private readonly TorqueTuningDB m_trqTunings;
        /// <summary>
        /// Set by NodeTypeSpecificSetup's lookup; it stays null when that method returns early, and
        /// IsReady then reports false.
        /// </summary>
        private XmlNode m_xmlSection;
        private bool m_disposedValue;

        #region Private Fields

        private readonly cliINode m_node;
        /// <summary>
        /// When 1, zero-speed effective gains mirror the output gains and the target window is
        /// forced to 0.
        /// </summary>
        private readonly IParamField m_disableNonLinearFld;
        /// <summary>
        /// When 0, EvaluateTuningGains resets every factor to 1 and both adjustments to 0.
        /// </summary>
        private readonly IParamField m_fineTuneFld;
        private readonly IParamField m_hwPlatform;
        /// <summary>
        /// The fine-tuning knob, expected within FineTuneMin..FineTuneMax with 19 as neutral.
        /// </summary>
        private readonly IParameter<uint> m_driveFineTune;
        private readonly IParameter<Int32> m_kp;
        private readonly IParameter<Int32> m_kpZero;
        /// <summary>
        /// Multipliers applied to the base gains by the effective-gain handlers.
        /// </summary>
        private readonly IParameter<Double> m_kpFactor;
        private readonly IParameter<Double> m_kpzFactor;
        private readonly IParameter<Int32> m_ki;
        private readonly IParameter<Int32> m_kiZero;
        private readonly IParameter<Double> m_kiFactor;
        private readonly IParameter<Int32> m_kip;
        /// <summary>
        /// Offsets added to Kip and Kii, written only by EvaluateTuningGains.
        /// </summary>
        private readonly IParameter<Int32> m_kipAdj;
        private readonly IParameter<Int32> m_kii;
        private readonly IParameter<Int32> m_kiiAdj;
        private readonly IParameter<Int32> m_targetWindow;
        /// <summary>
        /// Outputs written only through ValueInitialize by the Eff*_ValueChanged handlers.
        /// </summary>
        private readonly ParamApplication<Int32> m_effKpOut;
        private readonly ParamApplication<Int32> m_effKpZero;
        private readonly ParamApplication<Int32> m_effKiOut;
        private readonly ParamApplication<Int32> m_effKiZero;
        private readonly ParamApplication<Int32> m_effKii;
        private readonly ParamApplication<Int32> m_effKip;

        #endregion

        #region Private Methods

        /// <summary>
        /// Turns a missing parameter into an ArgumentException naming the key, so a node lacking
        /// any required parameter fails construction instead of leaving a null field.
        /// </summary>
        private IBitFieldParam TestAndGetBitFieldParam(IParamCollection paramCollection, ParameterKeys key)
        {
            if(paramCollection.TryGetBitFieldParam(key, out var param))
            {
                return param;
            }
            throw new ArgumentException($"Node must support the {key} parameter.");
        }

        /// <summary>
        /// Same as above for a named field inside a bit-field parameter.
        /// </summary>
        private IParamField TestAndGetField(IBitFieldParam parameter, string fieldName)
        {
            if(parameter.TryGetField(fieldName, out var field))
            {
                return field;
            }
            throw new ArgumentException("Node must support the " + parameter.Key + "." + fieldName + " field.");
        }

        private IParameter<T> TestAndGetParam<T>(IParamCollection paramCollection, ParameterKeys key) where T : IConvertible, IComparable
        {
            if(paramCollection.TryGetParam(key, out IParameter<T> param))
            {
                return param;
            }
            throw new ArgumentException($"Node must support the {key} parameter.");
        }

        /// <summary>
        /// A Kip change can move the base row, so the index is recomputed first;
        /// EvaluateTuningGains adds TrqTableIndex to the detune index and would otherwise use a
        /// stale row.
        /// </summary>
        private void TorqueTuningChanged(object sender, EventArgs args)
        {
            FindTrqTableIndex();
            EvaluateTuningGains();
        }

        private void EffKpOut_ValueChanged(object sender, EventArgs args)
        {
            // The cast truncates toward zero, e.g. Kp 1000 with factor 0.7837 gives 783.
            m_effKpOut.ValueInitialize((Int32)(m_kp.Value * m_kpFactor.Value));
        }

        private void EffKpZero_ValueChanged(object sender, EventArgs args)
        {
            // Here the Kp-out value and factor are used, so effective KpZero equals effective
            // KpOut and the KpZero factor is ignored.
            if(m_disableNonLinearFld.Value == 1)  // This means KpZero and Kp are same - firmware behavior
            {
                m_effKpZero.ValueInitialize((Int32)(m_kp.Value * m_kpFactor.Value));
            }
            else
            {
                m_effKpZero.ValueInitialize((Int32)(m_kpZero.Value * m_kpzFactor.Value));
            }            
        }

        private void EffKiOut_ValueChanged(object sender, EventArgs args)
        {
            m_effKiOut.ValueInitialize((Int32)(m_ki.Value * m_kiFactor.Value));
        }

        private void EffKiZero_ValueChanged(object sender, EventArgs args)
        {
            // Both branches use the Ki factor, because there is no separate zero-speed Ki factor.
            if(m_disableNonLinearFld.Value == 1) // Firmware behavior
            {
                m_effKiZero.ValueInitialize((Int32)(m_ki.Value * m_kiFactor.Value));
            }
            else
            {
                m_effKiZero.ValueInitialize((Int32)(m_kiZero.Value * m_kiFactor.Value));
            }            
        }

        private void EffKii_ValueChanged(object sender, EventArgs args)
        {
            if(m_kiiAdj != null)
            {
                // When the adjustment has been set to the table value minus Kii, this sum equals
                // the table's Kii; e.g. Kii 300 with adjustment -40 gives 260.
                m_effKii.ValueInitialize(m_kii.Value + m_kiiAdj.Value);
            }
            else
            {
                m_effKii.ValueInitialize(m_kii.Value);
            }            
        }

        private void EffKip_ValueChanged(object sender, EventArgs args)
        {
            if(m_kipAdj != null)
            {
                m_effKip.ValueInitialize(m_kip.Value + m_kipAdj.Value);
            }
            else
            {
                m_effKip.ValueInitialize(m_kip.Value);
            }            
        }

        /// <summary>
        /// Locates this motor's torque-table section from the node's model string, throwing on
        /// unsupported node types, bad part numbers or a motor missing from the table, then sets
        /// the starting table index.
        /// </summary>
        private void NodeTypeSpecificSetup()
        {
            string[] parts;
            switch(m_node.Info.NodeType())
            {
                case cliIInfo._nodeTypes.NODE_SDSK_HV:
                case cliIInfo._nodeTypes.NODE_SDHP_HV:
                    // The model string is split on "-", and at least three parts are needed to
                    // build the lookup key.
                    parts = m_node.Info.Model.Value().Split("-");
                    if(parts.Length >= 3)
                    {
                        if(m_hwPlatform == null)
                        {
                            throw new Exception($"TuningAdjuster.NodeTypeSpecificSetup Missing HW Platform field!");
                        }
                        if(m_hwPlatform.Value == 2) //MMII
                        { //For MMII core is 5 character motor type (logic matches RtcmInfoModel's)
                            // Returning here skips both the lookup and FindTrqTableIndex, so
                            // m_xmlSection stays null and TrqTableIndex stays 0.
                            return;
                        }
                        // The same high-voltage flag feeds both the core key and the power level,
                        // so they must agree.
                        bool highVolt = m_hwPlatform.Value == 1; //MMIII HV A230432 has power level 10, MMIII LV has power level 0
                        string key = PartNumberParser.CoreKey(parts, highVolt); //MMIII core is 2 or 3 character motor type (EqvMotorType matches RtcmInfoModel's)
                        if(m_trqTunings.IsReady && key != null)
                        {
                            // On success the out argument stores the motor's section in
                            // m_xmlSection for all later table reads.
                            if(!m_trqTunings.LookupMotorWithPowerLevel(key,
                                PartNumberParser.GetPowerLevel(parts, highVolt), PartNumberParser.IsModelSK(parts), out m_xmlSection))
                            {
                                throw new Exception("TuningAdjuster " + string.Format("- can't find this motor in XML :{0}, HV={1}", key, highVolt));
                            }
                        }
                        else
                        {
                            throw new Exception($"TuningAdjuster XML file not ready!");
                        }
                    }
                    else
                    {
                        throw new Exception( $"TuningAdjuster Part Number format problem: {m_node.Info.Model}");
                    }

                    break;
                // Only the two node types above are accepted, so construction fails for any other
                // node.
                default:
                    throw new Exception($"{nameof(TuningAdjuster)} Unsupported node type {m_node.Info.NodeType()}");
            }

            FindTrqTableIndex();
        }

        /// <summary>
        /// Scans indices 0 to size-2 and keeps the first row whose Kip is at or below the current
        /// Kip, or 0 if none matches; e.g. a four-row table compares rows 0, 1 and 2 only.
        /// </summary>
        private void FindTrqTableIndex() //Assumes Kip in XML file is ascending.
        {
            for(int ix = 0; ix < (m_trqTunings.GetTrqTblSize(m_xmlSection) - 1); ix++)
            {
                if(m_trqTunings.GetKip(ix, m_xmlSection) <= m_kip.Value)
                {
                    TrqTableIndex = ix;
                    return;
                }
            }
            TrqTableIndex = 0;
        } 

        #endregion

        public TuningAdjuster(cliINode node, IParamCollection paramCollection)
        {
            //get references to the node and parameters the indicator depends on
            m_node = node;

            //Collecting params/fields
            //Hardware platform
            var hardwareInfo = TestAndGetBitFieldParam(paramCollection, ParameterKeys.HARDWARE_INFO);
            m_hwPlatform = TestAndGetField(hardwareInfo, "HwPlatform");
            // The platform field is read first because its value chooses how the tuning table is
            // built.
            m_trqTunings = new TorqueTuningDB(m_hwPlatform.Value == 3); //MMIII

            var ovrdControl = TestAndGetBitFieldParam(paramCollection, ParameterKeys.OVERRIDE_CTRL); //Override control needed for default step response mode
            m_fineTuneFld = TestAndGetField(ovrdControl, "EnableFineTuning");
            m_disableNonLinearFld = TestAndGetField(ovrdControl, "DisableNonLinearGains");

            //Param7 for MMIII has accurate range for minimum limits.
            m_driveFineTune = TestAndGetParam<UInt32>(paramCollection, ParameterKeys.DRIVE_FINE_TUNING);
            // Base gains set by the user; the effective gains are derived from these.
            m_kp = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KP_OUT);
            m_kpZero = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KP_ZERO);
            m_ki = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KI_OUT);
            m_kiZero = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KI_ZERO);

            m_kpFactor = TestAndGetParam<Double>(paramCollection, ParameterKeys.KP_FACTOR);
            m_kpzFactor = TestAndGetParam<Double>(paramCollection, ParameterKeys.KPZ_FACTOR);
            m_kiFactor = TestAndGetParam<Double>(paramCollection, ParameterKeys.KI_FACTOR);

            m_targetWindow = TestAndGetParam<Int32>(paramCollection, ParameterKeys.TARGET_TOLERANCE);

            // Custom tuning feature
            m_kip = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KIP_OUT);
            m_kipAdj = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KIP_OUT_ADJ);
            m_kii = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KII_OUT);
            m_kiiAdj = TestAndGetParam<Int32>(paramCollection, ParameterKeys.KII_OUT_ADJ);

            // Control loop gain input parameters 
            // Initiators of Gain Output Parameter Evaluation
            m_fineTuneFld.ValueChanged.AddHandler(TuningValueChanged);
            m_disableNonLinearFld.ValueChanged.AddHandler(TuningValueChanged);
            m_kp.ValueChanged.AddHandler(TuningValueChanged);
            m_kpZero.ValueChanged.AddHandler(TuningValueChanged);
            m_ki.ValueChanged.AddHandler(TuningValueChanged);
            m_kiZero.ValueChanged.AddHandler(TuningValueChanged);
            m_driveFineTune.ValueChanged.AddHandler(TuningValueChanged);

            // Kip changes take their own path so the table index is refreshed before evaluation.
            m_kip.ValueChanged.AddHandler(TorqueTuningChanged);

            // Linearization Gain Evaluation
            // kpOut
            m_effKpOut = (ParamApplication<Int32>)TestAndGetParam<Int32>(paramCollection, ParameterKeys.KP_OUT_EFF);
            // Seeding each effective value before subscribing makes it valid even if its inputs
            // never raise a change.
            EffKpOut_ValueChanged(this, EventArgs.Empty);
            m_kp.ValueChanged.AddHandler(EffKpOut_ValueChanged);
            m_kpFactor.ValueChanged.AddHandler(EffKpOut_ValueChanged);

            // kpZero
            m_effKpZero = (ParamApplication<Int32>)TestAndGetParam<Int32>(paramCollection, ParameterKeys.KP_ZERO_EFF);
            EffKpZero_ValueChanged(this, EventArgs.Empty);
            m_disableNonLinearFld.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kp.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kpFactor.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kpZero.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kpzFactor.ValueChanged.AddHandler(EffKpZero_ValueChanged);

            // Integration Gain Evaluation
            // kiOut
            m_effKiOut = (ParamApplication<Int32>)TestAndGetParam<Int32>(paramCollection, ParameterKeys.KI_OUT_EFF);
            EffKiOut_ValueChanged(this, EventArgs.Empty);
            m_ki.ValueChanged.AddHandler(EffKiOut_ValueChanged);
            m_kiFactor.ValueChanged.AddHandler(EffKiOut_ValueChanged);

            // kiZero
            m_effKiZero = (ParamApplication<Int32>)TestAndGetParam<Int32>(paramCollection, ParameterKeys.KI_ZERO_EFF);
            EffKiZero_ValueChanged(this, EventArgs.Empty);
            m_disableNonLinearFld.ValueChanged.AddHandler(EffKiZero_ValueChanged);
            m_ki.ValueChanged.AddHandler(EffKiZero_ValueChanged);
            m_kiFactor.ValueChanged.AddHandler(EffKiZero_ValueChanged);
            m_kiZero.ValueChanged.AddHandler(EffKiZero_ValueChanged);

            // kii
            m_effKii = (ParamApplication<Int32>)TestAndGetParam<Int32>(paramCollection, ParameterKeys.KII_OUT_EFF);
            EffKii_ValueChanged(this, EventArgs.Empty);
            m_kii.ValueChanged.AddHandler(EffKii_ValueChanged);
            m_kiiAdj.ValueChanged.AddHandler(EffKii_ValueChanged);

            // kip
            m_effKip = (ParamApplication<Int32>)TestAndGetParam<Int32>(paramCollection, ParameterKeys.KIP_OUT_EFF);
            EffKip_ValueChanged(this, EventArgs.Empty);
            m_kip.ValueChanged.AddHandler(EffKip_ValueChanged);
            m_kipAdj.ValueChanged.AddHandler(EffKip_ValueChanged);

            // Runs last because FindTrqTableIndex reads m_kip and the table, and both must already
            // be set.
            try
            {
                NodeTypeSpecificSetup();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Base row in the torque table that the detune offset in EvaluateTuningGains starts from.
        /// </summary>
        public Int32 TrqTableIndex { get; private set; } = 0;
        #region Private Methods
        private void TuningValueChanged(object sender, EventArgs e)
        {
            EvaluateTuningGains();
        }

        /// <summary>
        /// Computes factors, torque adjustments and target window from the current fine-tune value
        /// and base gains; each write goes through TryToSetParam, so unchanged or read-only values
        /// are skipped.
        /// </summary>
        private void EvaluateTuningGains()
        {
            //Proprietary math settled on by control team to manipulate gains across default ranges
            if(m_fineTuneFld.Value == 0)
            {
                this.TryToSetParam(m_kpFactor, 1);
                this.TryToSetParam(m_kpzFactor, 1);
                this.TryToSetParam(m_kiFactor, 1);
                this.TryToSetParam(m_kipAdj, 0);
                this.TryToSetParam(m_kiiAdj, 0);
            }
            else
            {
                // E.g. Kp 1000 and KpZero 600 give 400; with both at 600 the floor 600*0.04 gives
                // 24.
                long kpDelt = (long)Math.Max(m_kp.Value - m_kpZero.Value, (m_kpZero.Value * MIN_KP_DELTA));
                // Adding 0.5 before the long cast rounds the floor; e.g. Ki and KiZero both 450
                // give 18.5, truncated to 18, while Ki 500 and KiZero 450 give 50.
                long kiDelt = (long)Math.Max(m_ki.Value - m_kiZero.Value, (m_kiZero.Value * MIN_KI_DELTA) + 0.5);

                // Raising the value above 19 only raises factors and clears the torque
                // adjustments; e.g. at 25 with Kp 1000, KpZero 600 and kpDelt 400, the Kp factor
                // is 1+6*400*0.15/1000 = 1.36 and the KpZero factor is 1+6*400*0.13/600 = 1.52.
                if(m_driveFineTune.Value >= DEFAULT_FINE_TUNING_VALUE)
                {
                    // Each zero-gain guard avoids dividing by zero; that factor then keeps its
                    // previous value.
                    if(m_kpZero.Value > 0)
                    {
                        this.TryToSetParam(m_kpzFactor, 1 + (m_driveFineTune.Value - DEFAULT_FINE_TUNING_VALUE) * kpDelt * TARGET_KPZERO_INCR_SLOPE / m_kpZero.Value);  // Adjust KpZero Factor
                    }
                    if(m_kp.Value > 0)
                    {
                        this.TryToSetParam(m_kpFactor, 1 + (m_driveFineTune.Value - DEFAULT_FINE_TUNING_VALUE) * kpDelt * TARGET_KPOUT_INCR_SLOPE / m_kp.Value);        // Adjust Kp Factor
                    }
                    if(m_ki.Value > 0)
                    {
                        this.TryToSetParam(m_kiFactor, 1 + (m_driveFineTune.Value - DEFAULT_FINE_TUNING_VALUE) * kiDelt * TARGET_KIOUT_INCR_SLOPE / m_ki.Value);        // Adjust Ki Factor
                    }

                    this.TryToSetParam(m_kipAdj, 0);
                    this.TryToSetParam(m_kiiAdj, 0);
                }
                else
                {
                    // Limit KPzero Factor values to be no less than 50% [0.5] of target values, See - WO113395
                    double io = (MIN_KPZERO_PCT * m_kpZero.Value);
                    // The test asks whether the full 19-step decrease would remove more than half
                    // of KpZero; if so, a straight line from 0.5 at value 0 to 1.0 at 19 is used
                    // instead. E.g. KpZero 600 and kpDelt 400 give 304 > 300, so value 10 yields
                    // 10*0.5/19+0.5 ≈ 0.763. A zero KpZero always takes this line, which avoids
                    // the division.
                    if(m_kpZero.Value == 0 || (kpDelt * TARGET_KPZERO_DECR_SLOPE * DEFAULT_FINE_TUNING_VALUE) > io)
                    {
                        this.TryToSetParam(m_kpzFactor, ((m_driveFineTune.Value * MIN_KPZERO_PCT)/DEFAULT_FINE_TUNING_VALUE + MIN_KPZERO_PCT));
                    }
                    else
                    {
                        this.TryToSetParam(m_kpzFactor, 1 + (((long)m_driveFineTune.Value - DEFAULT_FINE_TUNING_VALUE) * kpDelt * TARGET_KPZERO_DECR_SLOPE / m_kpZero.Value));  // Adjust KpZero Factor
                    }

                    // Limit KPout Factor values to be no less than 40% [0.4] of target values, See - WO113395
                    io = (0.60 * m_kp.Value);
                    // Same limit for Kp out: the allowed drop is 60 percent, and the fallback runs
                    // from 0.4 at value 0 to 1.0 at 19.
                    if(m_kp.Value == 0 || (kpDelt * TARGET_KPOUT_DECR_SLOPE * DEFAULT_FINE_TUNING_VALUE) > io)
                    {
                        this.TryToSetParam(m_kpFactor, ((m_driveFineTune.Value * 0.60)/DEFAULT_FINE_TUNING_VALUE + MIN_KPOUT_PCT));
                    }
                    else
                    {
                        this.TryToSetParam(m_kpFactor, 1 + (((long)m_driveFineTune.Value - DEFAULT_FINE_TUNING_VALUE) * kpDelt * TARGET_KPOUT_DECR_SLOPE / m_kp.Value));        // Adjust Kp Factor
                    }

                    // Limit KIout Factor values to be no less than 25% [0.25] of target values, See - WO113395
                    io = (MIN_KIOUT_PCT * 3 * m_ki.Value);
                    // Same limit for Ki out: the allowed drop is 75 percent, and the fallback runs
                    // from 0.25 at value 0 to 1.0 at 19.
                    if(m_ki.Value == 0 || (kiDelt * TARGET_KIOUT_DECR_SLOPE * DEFAULT_FINE_TUNING_VALUE) > io)
                    {
                        this.TryToSetParam(m_kiFactor, ((MIN_KIOUT_PCT * 3 * m_driveFineTune.Value)/DEFAULT_FINE_TUNING_VALUE + MIN_KIOUT_PCT));
                    }
                    else
                    {
                        this.TryToSetParam(m_kiFactor, 1 + (((long)m_driveFineTune.Value - DEFAULT_FINE_TUNING_VALUE) * kiDelt * TARGET_KIOUT_DECR_SLOPE / m_ki.Value));        // Adjust Ki Factor
                    }

                    // Below the default, the torque loop is detuned by moving to a later table row
                    // relative to TrqTableIndex.
                    if(m_kipAdj != null && m_kiiAdj != null)
                    {
                        int nTrqTblSize = m_trqTunings.GetTrqTblSize(m_xmlSection);
                        if (nTrqTblSize > 0)
                        {
                            // E.g. a 12-row table, TrqTableIndex 2 and value 10 give 12/3*(9/19)+2
                            // ≈ 3.89, rounded to 4; value 0 gives 6. Min keeps the index at or
                            // below the last row.
                            Int32 index = Convert.ToInt32(Math.Round(Math.Min(nTrqTblSize - 1, (MAX_TRQ_DETUNE * nTrqTblSize * ((DEFAULT_FINE_TUNING_VALUE - (double)m_driveFineTune.Value) / DEFAULT_FINE_TUNING_VALUE) + TrqTableIndex)), 0, MidpointRounding.AwayFromZero));
                            // The adjustment is the table Kip minus the base Kip, so effective Kip
                            // (base plus adjustment) equals the chosen row's Kip.
                            int newVal = m_trqTunings.GetKip(index, m_xmlSection) - m_kip.Value;

                            this.TryToSetParam(m_kipAdj, newVal);
                            this.TryToSetParam(m_kiiAdj, m_trqTunings.GetKii(index, m_xmlSection) - m_kii.Value);
                        }
                        else
                        {
                            // With an empty table there is no row to move to, so the adjustments
                            // are cleared.
                            this.TryToSetParam(m_kipAdj, 0);
                            this.TryToSetParam(m_kiiAdj, 0);
                        }
                    }
                }
            }

            if(m_disableNonLinearFld.Value == 1) // Step response mode enabled 
            {
                // Step response mode uses a target window of 0 regardless of the fine-tune value.
                this.TryToSetParam(m_targetWindow, 0);
            }
            else    // Otherwise
            {
                // Higher fine-tune values give a narrower window, from 5 at the bottom of the
                // range to 1 at the top; the default 19 gives 3.
                if (m_driveFineTune.Value <= 2)       // 0, 1, 2
                {
                    this.TryToSetParam(m_targetWindow, 5);
                }
                else if (m_driveFineTune.Value <= 8)  // 3, 4, 5, 6, 7, 8
                {
                    this.TryToSetParam(m_targetWindow, 4);
                }
                else if (m_driveFineTune.Value <= 22) // 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22
                {
                    this.TryToSetParam(m_targetWindow, 3);
                }
                else if (m_driveFineTune.Value <= 28)  // 23, 24, 25, 26, 27, 28
                {
                    this.TryToSetParam(m_targetWindow, 2);
                }
                else                                  // 29, 30, 31
                {
                    this.TryToSetParam(m_targetWindow, 1);
                }
            }
        }

        /// <summary>
        /// Writes only when the parameter has a value, the value differs and write access is
        /// granted. Failures are logged and posted as error events rather than rethrown, so
        /// EvaluateTuningGains goes on to its remaining writes.
        /// </summary>
        private void TryToSetParam<T>(IParameter<T> param, T value) where T : IConvertible, IComparable
        {
            if(param.Value != null) //Make sure param ready.
            {
                if(!param.Value.Equals(value) && param.WriteAccess)
                {
                    try
                    {
                        param.ValueSetRequest(value);
                    }
                    catch(Exception e)
                    {
                        // Prefers the enum name of the key, falling back to the raw key when it
                        // has none.
                        var name = Enum.GetName(typeof(ParameterKeys), param.ParameterKey) ?? param.Key;
                        var message = $"Error when attempting to set parameter {param.Key}[{name}]: ({e.GetType().Name}) {e.Message}";
                        m_logger.LogWarning(message);
                        EventCollection.Instance.Add(new MessageEvent(message, name, EventSeverity.Error));
                    }
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Exposes the accepted fine-tune range to callers.
        /// </summary>
        public Int32 FineTuneMax => FINE_TUNE_MAX;
        public Int32 FineTuneMin => FINE_TUNE_MIN;

        #endregion

        public bool IsReady()
        {
            // False when the table failed to load or no motor section was found, including the
            // early return in NodeTypeSpecificSetup.
            return m_trqTunings.IsReady && m_xmlSection != null;
        }

        /// <summary>
        /// These accessors pass m_xmlSection as it is; IsReady tells whether a section was found.
        /// </summary>
        public int TorqueTableSize()
        {
            return m_trqTunings.GetTrqTblSize(m_xmlSection);
        }

        public Int32 DefaultKip(int index)
        {
            return m_trqTunings.GetKip(index, m_xmlSection);
        }

        public Int32 DefaultKii(int index)
        {
            return m_trqTunings.GetKii(index, m_xmlSection);
        }

        public double DefaultKr(int index)
        {
            return m_trqTunings.GetKr(index, m_xmlSection);
        }

        #region IDisposable Support

        /// <summary>
        /// Removes every handler the constructor added so parameter events stop calling into this
        /// object; m_disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!m_disposedValue)
            {
                if(disposing)
                {
                    m_fineTuneFld.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_disableNonLinearFld.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_kp.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_kpZero.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_ki.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_kiZero.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_driveFineTune.ValueChanged.RemoveHandler(TuningValueChanged);
                    m_kip.ValueChanged.RemoveHandler(TorqueTuningChanged);
                    m_kp.ValueChanged.RemoveHandler(EffKpOut_ValueChanged);
                    m_kpFactor.ValueChanged.RemoveHandler(EffKpOut_ValueChanged);
                    m_disableNonLinearFld.ValueChanged.RemoveHandler(EffKpZero_ValueChanged);
                    m_kp.ValueChanged.RemoveHandler(EffKpZero_ValueChanged);
                    m_kpFactor.ValueChanged.RemoveHandler(EffKpZero_ValueChanged);
                    m_kpZero.ValueChanged.RemoveHandler(EffKpZero_ValueChanged);
                    m_kpzFactor.ValueChanged.RemoveHandler(EffKpZero_ValueChanged);
                    m_ki.ValueChanged.RemoveHandler(EffKiOut_ValueChanged);
                    m_kiFactor.ValueChanged.RemoveHandler(EffKiOut_ValueChanged);
                    m_disableNonLinearFld.ValueChanged.RemoveHandler(EffKiZero_ValueChanged);
                    m_ki.ValueChanged.RemoveHandler(EffKiZero_ValueChanged);
                    m_kiFactor.ValueChanged.RemoveHandler(EffKiZero_ValueChanged);
                    m_kiZero.ValueChanged.RemoveHandler(EffKiZero_ValueChanged);
                    m_kii.ValueChanged.RemoveHandler(EffKii_ValueChanged);
                    m_kiiAdj.ValueChanged.RemoveHandler(EffKii_ValueChanged);
                    m_kip.ValueChanged.RemoveHandler(EffKip_ValueChanged);
                    m_kipAdj.ValueChanged.RemoveHandler(EffKip_ValueChanged);
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
