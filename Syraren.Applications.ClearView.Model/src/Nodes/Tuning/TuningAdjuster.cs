/*
 * Converts the drive's fine-tune setting into gain scale factors, torque-gain adjustments and a
 * target window. It also keeps six effective-gain parameters equal to a base gain times its
 * factor, or a base gain plus its adjustment. The constructor fetches every parameter from the
 * table, throwing if one is absent, and subscribes handlers to their change events. It then seeds
 * the effective gains directly and loads the motor's torque tuning section and starting table
 * index, all while Initializing is true so no tuning evaluation runs. Afterwards any change to the
 * fine-tune enable, the non-linear disable, the fine-tune value or a base gain reruns
 * EvaluateTuningGains, whose write requests in turn drive the effective-gain handlers. Dispose
 * removes exactly the handlers the constructor added.
 */
using System;
using System.IO;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    public class TuningAdjuster : ITuningAdjuster, IDisposable
    {
        #region Constants

        // Expected guide line boundaries
        private const int FINE_TUNE_MAX = 31;
        private const int FINE_TUNE_MIN = 0;

        // From control tuning guide #4, fine tune setting of 19 automatically configures a system so it is ~20% less damped 
        // than the menu selected setting.  Fine tune settings between 0 and 19 de-tune a system down by reducing gains.  
        private const int DEFAULT_FINE_TUNING_VALUE = 19;

        // From control tuning guide #6 - multiplying factor for each increment/decrement change in fine tuning above/below the default value of 19
        private const double TARGET_KPZERO_INCR_SLOPE = 0.13;
        private const double TARGET_KPOUT_INCR_SLOPE = 0.15;
        private const double TARGET_KIZERO_INCR_SLOPE = 0.07;
        private const double TARGET_KIOUT_INCR_SLOPE = 0.08;

        /// <summary>
        /// Per-step slopes for settings below 19; when the whole 19-step drop would cross the floor
        /// threshold, the branch switches to a straight interpolation instead.
        /// </summary>
        private const double TARGET_KPZERO_DECR_SLOPE = 0.04;
        private const double TARGET_KPOUT_DECR_SLOPE = 0.06;
        private const double TARGET_KIOUT_DECR_SLOPE = 0.09;

        // Minimum increment / decrement created when NL gain = 0 and sliding mode gain is non-zero
        private const double MIN_KP_DELTA = 0.04;
        private const double MIN_KI_DELTA = 0.04;

        // From control tuning guide #8 - minimum values for non-linear gains
        private const double MIN_KPZERO_PCT = 0.50;
        private const double MIN_KPOUT_PCT = 0.40;
        private const double MIN_KIOUT_PCT = 0.25;

        // From control tuning guide #9 - max % for (1 - TrqTableSize) to limit torque detuning when at minimum fine tuning
        private const double MAX_TRQ_DETUNE = (1.0 / 3.0);

        /// <summary>
        /// Created once in the constructor; its IsReady state gates the motor lookup.
        /// </summary>
        private readonly TorqueTuningDB m_trqTunings;

        #endregion Constants

        /// <summary>
        /// Motor section filled by the lookup in NodeTypeSpecificSetup and read by
        /// FindTrqTableIndex, EvaluateTuningGains and the Default accessors. It stays null if setup
        /// returns before the lookup, which IsReady reports.
        /// </summary>
        private System.Xml.XmlNode m_xmlSection = null;

        /// <summary>
        /// While true, EvaluateTuningGains returns at once.
        /// </summary>
        private bool m_initializing;
        private bool m_disposed;

        private readonly cliINode m_node;
        private readonly IParamField m_disableNonLinearFld;
        private readonly IParamField m_fineTuneFld;
        private readonly IParamField m_hwPlatform;
        private readonly IParameter<uint> m_driveFineTune;
        private readonly IParameter<int> m_kp;
        private readonly IParameter<int> m_kpZero;
        private readonly IParameter<double> m_kpFactor;
        private readonly IParameter<double> m_kpzFactor;
        private readonly IParameter<int> m_ki;
        private readonly IParameter<int> m_kiZero;
        private readonly IParameter<double> m_kiFactor;
        private readonly IParameter<int> m_kip;
        private readonly IParameter<int> m_kipAdj;
        private readonly IParameter<int> m_kii;
        private readonly IParameter<int> m_kiiAdj;
        private readonly IParameter<int> m_targetWindow;
        /// <summary>
        /// Derived outputs written only with ValueInitialize from their own handlers, never through
        /// TryToSetParam.
        /// </summary>
        private readonly ParamApplication<int> m_effKpOut;
        private readonly ParamApplication<int> m_effKpZero;
        private readonly ParamApplication<int> m_effKiOut;
        private readonly ParamApplication<int> m_effKiZero;
        private readonly ParamApplication<int> m_effKii;
        private readonly ParamApplication<int> m_effKip;

        #region Properties

        /// <summary>
        /// Row of the torque table whose Kip first falls at or below the live Kip; the de-tune
        /// branch offsets from this row when choosing replacement Kip and Kii.
        /// </summary>
        public int TrqTableIndex { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Throws ArgumentException when a required parameter or field is missing, and the
        /// exceptions of NodeTypeSpecificSetup for an unsupported node, a bad model string or
        /// missing tuning data.
        /// </summary>
        public TuningAdjuster(cliINode node, IParameterTable paramTable)
        {
            // Set first so the handlers run during construction, and the Kp and Ki
            // TrackGainsParameter instances, see the initializing state; the closing line clears
            // it.
            Initializing = true;

            m_node = node;

            IBitFieldParam misc = TestAndGetBitFieldParam(paramTable, ParameterKeys.OptionRegister);
            m_hwPlatform = TestAndGetField(misc, "HwPlatform");

            // The flag passed is true only for the EtherCAT and EtherNet/IP node IDs.
            m_trqTunings = new TorqueTuningDB((m_node.Info.Ex.NodeID == cliNodeIds.NODEID_EC) || (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP));

            IBitFieldParam trackingControl = TestAndGetBitFieldParam(paramTable, ParameterKeys.ConfigTune);
            m_fineTuneFld = TestAndGetField(trackingControl, "EnableFineTuning");
            m_disableNonLinearFld = TestAndGetField(trackingControl, "DisableNonLinearGains");

            m_driveFineTune = TestAndGetParam<uint>(paramTable, ParameterKeys.DriveFineTune);
            m_kp = TestAndGetParam<int>(paramTable, ParameterKeys.Kp);
            m_kpZero = TestAndGetParam<int>(paramTable, ParameterKeys.KpZero);
            m_ki = TestAndGetParam<int>(paramTable, ParameterKeys.Ki);
            m_kiZero = TestAndGetParam<int>(paramTable, ParameterKeys.KiZero);
            m_kpFactor = TestAndGetParam<double>(paramTable, ParameterKeys.DriveKpFactor);
            m_kpzFactor = TestAndGetParam<double>(paramTable, ParameterKeys.DriveKpzFactor);
            m_kiFactor = TestAndGetParam<double>(paramTable, ParameterKeys.DriveKiFactor);
            m_targetWindow = TestAndGetParam<int>(paramTable, ParameterKeys.TargetWin);
            m_kip = TestAndGetParam<int>(paramTable, ParameterKeys.Kip);
            m_kipAdj = TestAndGetParam<int>(paramTable, ParameterKeys.KipAdj);
            m_kii = TestAndGetParam<int>(paramTable, ParameterKeys.Kii);
            m_kiiAdj = TestAndGetParam<int>(paramTable, ParameterKeys.KiiAdj);


            // Set event handlers, then call them to do initial calculation and setting
            m_fineTuneFld.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_disableNonLinearFld.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_kp.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_kpZero.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_ki.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_kiZero.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_driveFineTune.ValueChanged.AddHandler(Tuning_ValueChanged);
            m_kii.ValueChanged.AddHandler(Tuning_ValueChanged);
            // Kip goes to Kip_ValueChanged instead of Tuning_ValueChanged because TrqTableIndex
            // depends on Kip and must be recomputed before the gains are evaluated.
            m_kip.ValueChanged.AddHandler(Kip_ValueChanged);  // want access to torq_kip in case of tabs being switched

            // Each effective gain is fetched, computed once by calling its handler directly
            // because no change event has fired yet, then subscribed to every input it reads. The
            // cast needs the table to return a ParamApplication<int> for these keys.
            m_effKpOut = (ParamApplication<int>)TestAndGetParam<int>(paramTable, ParameterKeys.EffKpout);
            EffKpOut_ValueChanged(this, EventArgs.Empty);
            m_kp.ValueChanged.AddHandler(EffKpOut_ValueChanged);
            m_kpFactor.ValueChanged.AddHandler(EffKpOut_ValueChanged);

            m_effKpZero = (ParamApplication<int>)TestAndGetParam<int>(paramTable, ParameterKeys.EffKpzero);
            EffKpZero_ValueChanged(this, EventArgs.Empty);
            m_disableNonLinearFld.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kp.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kpFactor.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kpZero.ValueChanged.AddHandler(EffKpZero_ValueChanged);
            m_kpzFactor.ValueChanged.AddHandler(EffKpZero_ValueChanged);

            m_effKiOut = (ParamApplication<int>)TestAndGetParam<int>(paramTable, ParameterKeys.EffKiout);
            EffKiOut_ValueChanged(this, EventArgs.Empty);
            m_ki.ValueChanged.AddHandler(EffKiOut_ValueChanged);
            m_kiFactor.ValueChanged.AddHandler(EffKiOut_ValueChanged);

            m_effKiZero = (ParamApplication<int>)TestAndGetParam<int>(paramTable, ParameterKeys.EffKizero);
            EffKiZero_ValueChanged(this, EventArgs.Empty);
            m_disableNonLinearFld.ValueChanged.AddHandler(EffKiZero_ValueChanged);
            m_ki.ValueChanged.AddHandler(EffKiZero_ValueChanged);
            m_kiFactor.ValueChanged.AddHandler(EffKiZero_ValueChanged);
            m_kiZero.ValueChanged.AddHandler(EffKiZero_ValueChanged);

            m_effKii = (ParamApplication<int>)TestAndGetParam<int>(paramTable, ParameterKeys.EffKii);
            EffKii_ValueChanged(this, EventArgs.Empty);
            m_kii.ValueChanged.AddHandler(EffKii_ValueChanged);
            m_kiiAdj.ValueChanged.AddHandler(EffKii_ValueChanged);

            m_effKip = (ParamApplication<int>)TestAndGetParam<int>(paramTable, ParameterKeys.EffKip);
            EffKip_ValueChanged(this, EventArgs.Empty);
            m_kip.ValueChanged.AddHandler(EffKip_ValueChanged);  // must know about torq_kip as part of loop
            m_kipAdj.ValueChanged.AddHandler(EffKip_ValueChanged);

            // Must follow the parameter lookups because it reads m_hwPlatform and m_kip; it loads
            // m_xmlSection and sets TrqTableIndex. If it throws, the handlers added above are
            // removed before the exception leaves the constructor.
            try
            {
                NodeTypeSpecificSetup();
            }
            catch
            {
                Dispose();
                throw;
            }

            // Clearing the flag does not start an evaluation; the factors keep their stored values
            // until an input changes.
            Initializing = false;
        }

        /// <summary>
        /// Lookup helpers turn a missing key or field into an ArgumentException naming it, so
        /// construction stops instead of leaving a null field.
        /// </summary>
        private static IBitFieldParam TestAndGetBitFieldParam(IParameterTable paramTable, ParameterKeys key)
        {
            IBitFieldParam param;

            if (paramTable.TryGetBitFieldParam(key, out param))
            {
                return param;
            }

            throw new ArgumentException(string.Format("Node must support the {0} parameter.", key));
        }

        private static IParamField TestAndGetField(IBitFieldParam parameter, string fieldName)
        {
            IParamField field;

            if (parameter.TryGetField(fieldName, out field))
            {
                return field;
            }

            throw new ArgumentException("Node must support the " + parameter.Description + "." + fieldName + " field.");
        }

        private static INodeParameter<T> TestAndGetParam<T>(IParameterTable paramTable, ParameterKeys key) where T : IConvertible, IComparable
        {
            INodeParameter<T> param;

            if (paramTable.TryGetParam<T>(key, out param))
            {
                return param;
            }

            throw new ArgumentException(string.Format("Node must support the {0} parameter.", key));
        }

        /// <summary>
        /// TrqTableIndex is refreshed first because the de-tune branch offsets from it.
        /// </summary>
        private void Kip_ValueChanged(object sender, EventArgs args)
        {
            FindTrqTableIndex();

            EvaluateTuningGains();
        }

        /// <summary>
        /// The (int) cast truncates toward zero: Kp 999 with factor 1.24 gives 1238.76, stored as
        /// 1238.
        /// </summary>
        private void EffKpOut_ValueChanged(object sender, EventArgs args)
        {
            m_effKpOut.ValueInitialize((int)(m_kp.Value * m_kpFactor.Value));
        }

        /// <summary>
        /// With non-linear gains disabled (field value 1), the zero-speed gain mirrors the outer
        /// one, Kp*KpFactor, and ignores KpZero and KpzFactor; otherwise it is KpZero*KpzFactor,
        /// e.g. 600*1.3467 gives 808.
        /// </summary>
        private void EffKpZero_ValueChanged(object sender, EventArgs args)
        {
            if (m_disableNonLinearFld.Value == 1)
            {
                m_effKpZero.ValueInitialize((int)(m_kp.Value * m_kpFactor.Value));
            }
            else
            {
                m_effKpZero.ValueInitialize((int)(m_kpZero.Value * m_kpzFactor.Value));
            }
        }

        private void EffKiOut_ValueChanged(object sender, EventArgs args)
        {
            m_effKiOut.ValueInitialize((int)(m_ki.Value * m_kiFactor.Value));
        }

        /// <summary>
        /// Unlike the Kp pair, both branches use KiFactor, because there is no separate zero-speed
        /// Ki factor.
        /// </summary>
        private void EffKiZero_ValueChanged(object sender, EventArgs args)
        {
            if (m_disableNonLinearFld.Value == 1)
            {
                m_effKiZero.ValueInitialize((int)(m_ki.Value * m_kiFactor.Value));
            }
            else
            {
                m_effKiZero.ValueInitialize((int)(m_kiZero.Value * m_kiFactor.Value));
            }
        }

        /// <summary>
        /// Live Kii plus its adjustment; EvaluateTuningGains sets the adjustment to 0 when fine
        /// tuning is off or the setting is 19 or more.
        /// </summary>
        private void EffKii_ValueChanged(object sender, EventArgs args)
        {
            if (m_kiiAdj != null)
            {
                m_effKii.ValueInitialize(m_kii.Value + m_kiiAdj.Value);
            }
            else
            {
                m_effKii.ValueInitialize(m_kii.Value);
            }
        }

        /// <summary>
        /// Live Kip plus its adjustment, under the same rule as Kii.
        /// </summary>
        private void EffKip_ValueChanged(object sender, EventArgs args)
        {
            if (m_kipAdj != null)
            {
                m_effKip.ValueInitialize(m_kip.Value + m_kipAdj.Value);
            }
            else
            {
                m_effKip.ValueInitialize(m_kip.Value);
            }
        }

        // adjust logic based on servo type
        private void NodeTypeSpecificSetup()
        {
            // Only the ClearPath-SC and ClearPath-SC advanced node types are accepted. The model string must
            // split on '-' into at least three tokens, from which PartNumberParser builds the core
            // key, power level and SK flag used for the lookup.
            string modelKey;
            string[] toks;
            switch (m_node.Info.NodeType())
            {
                case cliIInfo._nodeTypes.CLEARPATH_SC:
                case cliIInfo._nodeTypes.CLEARPATH_SC_ADV:
                    {
                        toks = m_node.Info.Model.Value().Split("-");
                        if (toks.Length >= 3)
                        {
                            if (m_hwPlatform == null)
                            {
                                throw new InvalidOperationException("TuningAdjuster.NodeTypeSpecificSetup Missing HW Platform field!");
                            }
                            // The MicroLoop returns here, before the lookup and before
                            // FindTrqTableIndex. That leaves m_xmlSection null and TrqTableIndex
                            // 0, so IsReady returns false.
                            if (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_CP)
                            {
                                return;
                            }


                            // HwPlatform value 1 selects the HV form of the key and power level.
                            bool hv = m_hwPlatform.Value == 1;
                            modelKey = PartNumberParser.CoreKey(toks, hv);
                            // A null key fails the same way as tuning data that is not ready.
                            if (m_trqTunings.IsReady && modelKey != null)
                            {
                                if (!m_trqTunings.LookupMotorWithPowerLevel(modelKey, PartNumberParser.GetPowerLevel(toks, hv), PartNumberParser.IsModelSK(toks), out m_xmlSection))
                                {
                                    throw new FileFormatException("TuningAdjuster " +
                                        $"- can't find this motor in XML :{modelKey}, HV={hv}");
                                }
                            }
                            else
                            {
                                throw new InvalidOperationException("TuningAdjuster XML file not ready!");
                            }
                        }
                        else
                        {
                            throw new FormatException("TuningAdjuster " +
                                $"Part Number format problem: {m_node.Info.Model}");
                        }


                    }
                    break;

                default:
                    throw new NotSupportedException(
                        $"{nameof(TuningAdjuster)} Unsupported node type {m_node.Info.NodeType()}");
            }

            // Reached only after a successful lookup.
            FindTrqTableIndex();
        }

        /// <summary>
        /// Scans from row 0 and keeps the first row whose table Kip is at or below the live Kip:
        /// rows 900, 700 and 500 with Kip 650 give index 2. If no row qualifies, the last row is
        /// used; an empty table yields -1.
        /// </summary>
        private void FindTrqTableIndex()
        {
            for (int i = 0; i < TorqueTuningDB.GetTrqTableSize(m_xmlSection); i++)
            {
                if (TorqueTuningDB.GetKip(i, m_xmlSection) <= m_kip.Value)
                {
                    TrqTableIndex = i;
                    return;
                }
            }
            TrqTableIndex = TorqueTuningDB.GetTrqTableSize(m_xmlSection) - 1;
        }

        #endregion Constructors

        #region Methods

        #region Event Handlers

        private void Tuning_ValueChanged(object sender, EventArgs e)
        {
            EvaluateTuningGains();
        }

        #endregion Event Handlers

        /// <summary>
        /// Writes the factors, adjustments and target window through TryToSetParam, which sends a
        /// request only when a value differs, so a rerun with unchanged inputs sends nothing.
        /// </summary>
        private void EvaluateTuningGains()
        {
            if (Initializing)
            {
                return;
            }

            // Factors of 1.0 and adjustments of 0 make every effective gain equal its base gain.
            if (m_fineTuneFld.Value == 0)
            {
                // fine tuning is disabled, so set back to defaults
                TryToSetParam(m_kpFactor, 1.0);
                TryToSetParam(m_kpzFactor, 1.0);
                TryToSetParam(m_kiFactor, 1.0);
                TryToSetParam<int>(m_kipAdj, 0);
                TryToSetParam<int>(m_kiiAdj, 0);
            }
            else
            {
                // fine tuning is enabled, so make some adjustments
                long trqLinScale = (long)Math.Max((m_kp.Value - m_kpZero.Value), (m_kpZero.Value * MIN_KP_DELTA));
                long trqIntScale = (long)Math.Max((m_ki.Value - m_kiZero.Value), (m_kiZero.Value * MIN_KI_DELTA) + 0.5);

                // The (double) casts below keep setting minus 19 from wrapping as a uint, which
                // matters in the else branch, where the difference is negative.
                if (m_driveFineTune.Value >= DEFAULT_FINE_TUNING_VALUE)
                {
                    // Each factor is written only when its base gain is positive, which avoids
                    // dividing by zero; otherwise the previous factor stays.
                    if (m_kpZero.Value > 0)
                    {
                        TryToSetParam(m_kpzFactor, 1.0 + (m_driveFineTune.Value - (double)DEFAULT_FINE_TUNING_VALUE) * trqLinScale * TARGET_KPZERO_INCR_SLOPE / m_kpZero.Value);
                    }

                    if (m_kp.Value > 0)
                    {
                        TryToSetParam(m_kpFactor, 1.0 + (m_driveFineTune.Value - (double)DEFAULT_FINE_TUNING_VALUE) * trqLinScale * TARGET_KPOUT_INCR_SLOPE / m_kp.Value);
                    }

                    if (m_ki.Value > 0)
                    {
                        TryToSetParam(m_kiFactor, 1.0 + (m_driveFineTune.Value - (double)DEFAULT_FINE_TUNING_VALUE) * trqIntScale * TARGET_KIOUT_INCR_SLOPE / m_ki.Value);
                    }

                    // Torque gains are only de-tuned, so above the default their adjustments are
                    // cleared.
                    TryToSetParam<int>(m_kipAdj, 0);
                    TryToSetParam<int>(m_kiiAdj, 0);
                }
                else
                {
                    // Each de-tune factor follows its per-step slope below 1.0, unless the base
                    // gain is 0 or the full 19-step drop exceeds the threshold; then it uses the
                    // floor interpolation. E.g. setting 10, KpZero 600, trqLinScale 400:
                    // 400*0.04*19 = 304 exceeds 300, so KpzFactor = 10/19*0.5 + 0.5 ≈ 0.763.
                    double minKpzValue = (MIN_KPZERO_PCT * m_kpZero.Value);
                    if ((m_kpZero.Value == 0) || ((trqLinScale * MIN_KP_DELTA * DEFAULT_FINE_TUNING_VALUE) > minKpzValue))
                    {
                        TryToSetParam(m_kpzFactor, (((double)m_driveFineTune.Value / DEFAULT_FINE_TUNING_VALUE) * MIN_KPZERO_PCT) + MIN_KPZERO_PCT);
                    }
                    else
                    {
                        TryToSetParam(m_kpzFactor, 1.0 + (m_driveFineTune.Value - (double)DEFAULT_FINE_TUNING_VALUE) * trqLinScale * MIN_KP_DELTA / m_kpZero.Value);
                    }

                    // With Kp 1000 and trqLinScale 400: 400*0.06*19 = 456 does not exceed 600, so
                    // setting 10 gives 1 - 9*400*0.06/1000 = 0.784.
                    double minKpValue = ((1 - MIN_KPOUT_PCT) * m_kp.Value);
                    if ((m_kp.Value == 0) || ((trqLinScale * TARGET_KPOUT_DECR_SLOPE * DEFAULT_FINE_TUNING_VALUE) > minKpValue))
                    {
                        TryToSetParam(m_kpFactor, (((double)m_driveFineTune.Value / DEFAULT_FINE_TUNING_VALUE) * (1 - MIN_KPOUT_PCT)) + MIN_KPOUT_PCT);
                    }
                    else
                    {
                        TryToSetParam(m_kpFactor, 1.0 + (m_driveFineTune.Value - (double)DEFAULT_FINE_TUNING_VALUE) * trqLinScale * TARGET_KPOUT_DECR_SLOPE / m_kp.Value);
                    }

                    // Ki uses trqIntScale: Ki 500 with KiZero 300 gives a scale of 200, and
                    // 200*0.09*19 = 342 is under 375, so setting 10 gives 1 - 9*200*0.09/500 =
                    // 0.676.
                    double minKiValue = ((1 - MIN_KIOUT_PCT) * m_ki.Value);
                    if ((m_ki.Value == 0) || ((trqIntScale * TARGET_KIOUT_DECR_SLOPE * DEFAULT_FINE_TUNING_VALUE) > minKiValue))
                    {
                        TryToSetParam(m_kiFactor, (((double)m_driveFineTune.Value / DEFAULT_FINE_TUNING_VALUE) * (1 - MIN_KIOUT_PCT)) + MIN_KIOUT_PCT);
                    }
                    else
                    {
                        TryToSetParam(m_kiFactor, 1.0 + (m_driveFineTune.Value - (double)DEFAULT_FINE_TUNING_VALUE) * trqIntScale * TARGET_KIOUT_DECR_SLOPE / m_ki.Value);
                    }

                    if ((m_kipAdj != null) && (m_kiiAdj != null))
                    {
                        // Picks a row further past TrqTableIndex as the setting drops, capped at
                        // the last row and rounded half away from zero, then stores that row's Kip
                        // and Kii minus the live values. E.g. 12 rows, TrqTableIndex 2, setting
                        // 10: 12/3*(1 - 10/19) ≈ 1.895, plus 2 is 3.895, so row 4 is used.
                        int tableSize = TorqueTuningDB.GetTrqTableSize(m_xmlSection);
                        if (tableSize > 0)
                        {
                            int index = (int)Math.Round(Math.Min((tableSize - 1), (MAX_TRQ_DETUNE * tableSize * (1.0 - ((double)m_driveFineTune.Value / DEFAULT_FINE_TUNING_VALUE))) + this.TrqTableIndex), 0, MidpointRounding.AwayFromZero);
                            TryToSetParam(m_kipAdj, (TorqueTuningDB.GetKip(index, m_xmlSection) - m_kip.Value));
                            TryToSetParam(m_kiiAdj, (TorqueTuningDB.GetKii(index, m_xmlSection) - m_kii.Value));
                        }
                        else
                        {
                            // An empty table leaves Kip and Kii unadjusted.
                            TryToSetParam<int>(m_kipAdj, 0);
                            TryToSetParam<int>(m_kiiAdj, 0);
                        }
                    }
                }
            }

            // target window should be zeroed out if non-linear terms are zeroed out.
            if (m_disableNonLinearFld.Value == 1)
            {
                // The target window is written on every evaluation, including when fine tuning is
                // disabled.
                TryToSetParam<int>(m_targetWindow, 0);
            }
            else
            {
                // to determine appropriate Target Window Time, see control tuning guide - Table 4
                if (m_driveFineTune.Value <= 2)
                {
                    // By setting: 0 to 2 gives 5, 3 to 8 gives 4, 9 to 22 gives 3 (so the default
                    // of 19 gets 3), 23 to 28 gives 2, and 29 or more gives 1.
                    TryToSetParam<int>(m_targetWindow, 5);
                }
                else if (m_driveFineTune.Value <= 8)
                {
                    TryToSetParam<int>(m_targetWindow, 4);
                }
                else if (m_driveFineTune.Value <= 22)
                {
                    TryToSetParam<int>(m_targetWindow, 3);
                }
                else if (m_driveFineTune.Value <= 28)
                {
                    TryToSetParam<int>(m_targetWindow, 2);
                }
                else
                {
                    TryToSetParam<int>(m_targetWindow, 1);
                }
            }
        }

        /// <summary>
        /// Requests a write only for a node parameter whose value is non-null, differs from the new
        /// one and is writable. An exception from the request is logged under the key's enum name,
        /// or under the description if the key has none, then swallowed so the remaining writes
        /// still run.
        /// </summary>
        private static void TryToSetParam<T>(IParameter<T> param, T value) where T : IConvertible, IComparable
        {
            if (param is INodeParameter<T> nodeParam && nodeParam.Value != null)
            {
                if (!nodeParam.Value.Equals(value) && nodeParam.WriteAccess)
                {
                    try
                    {
                        nodeParam.ValueSetRequest(value);
                    }
                    catch (Exception ex)
                    {
                        string paramName = Enum.GetName(typeof(ParameterKeys), nodeParam.ParamKey) ?? nodeParam.Description;
                        MessageWindowLogger.LogMessage(
                            $"Error when attempting to set parameter {nodeParam.Description}[{paramName}]: " +
                            $"({ex.GetType().Name}) {ex.Message}",
                            paramName, true);
                    }
                }
            }
        }

        #endregion Methods

        #region ITuningAdjuster Members

        public int FineTuneMax => FINE_TUNE_MAX;
        public int FineTuneMin => FINE_TUNE_MIN;
        /// <summary>
        /// The setter also forwards the flag to Kp and Ki when they are TrackGainsParameter
        /// instances.
        /// </summary>
        public bool Initializing
        {
            get { return m_initializing; }
            set
            {
                m_initializing = value;
                if (m_kp is TrackGainsParameter kpTrackGains)
                {
                    kpTrackGains.Initializing = value;
                }
                if (m_ki is TrackGainsParameter kiTrackGains)
                {
                    kiTrackGains.Initializing = value;
                }
            }
        }

        /// <summary>
        /// False when the tuning data is not ready or no motor section was loaded, which includes
        /// the early return for the MicroLoop.
        /// </summary>
        public bool IsReady()
        {
            return m_trqTunings.IsReady && m_xmlSection != null;
        }

        public int TorqueTableSize()
        {
            return TorqueTuningDB.GetTrqTableSize(m_xmlSection);
        }

        /// <summary>
        /// Row accessors read from the motor section; index is a table row from 0 to
        /// TorqueTableSize() - 1.
        /// </summary>
        public int DefaultKip(int index)
        {
            return TorqueTuningDB.GetKip(index, m_xmlSection);
        }

        public int DefaultKii(int index)
        {
            return TorqueTuningDB.GetKii(index, m_xmlSection);
        }

        public double DefaultKr(int index)
        {
            return TorqueTuningDB.GetKr(index, m_xmlSection);
        }

        #endregion ITuningAdjuster Members

        #region IDisposable Members

        /// <summary>
        /// Removes every handler the constructor added, pair for pair, so a new subscription in the
        /// constructor needs a matching removal here. Calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    m_fineTuneFld.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_disableNonLinearFld.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_kp.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_kpZero.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_ki.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_kiZero.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_driveFineTune.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_kii.ValueChanged.RemoveHandler(Tuning_ValueChanged);
                    m_kip.ValueChanged.RemoveHandler(Kip_ValueChanged);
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
                this.m_disposed = true;
            }
        }
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members
    }
}
