using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS
{
    public class RASManager : IRASManager
    {
        #region GStop register constants
        private const int GSTOP_MODE_INDEX_DEFAULT   = 0x24;    //Default GStop mode index
        private const int MAX_GSTOP_INDEX_FOR_MAX_ATTACK = 0x01;//GStopFilterIndex must be <= this value if the attack value is > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF or the drive faults
        private const int MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF = 0x0F;//AttackIndex must be <= this value if the GStop value is > the lower 2 elements of GStop list or the drive faults

        // 32-bit mask bit-field constants for RASmax (RAS classic mode)
        private const int RAS_CLASSIC_FILT_LSB     = 0x00000001;
        private const int RAS_CLASSIC_FILT_MASK    = 0x0000000F;
        private const int RAS_CLASSIC_SUBSAMP_LSB  = 0x00000400;
        private const int RAS_CLASSIC_SUBSAMP_MASK = 0x00000007;

        private const int TYPE_LSB  = 0x00000010;               // type bit-field LSB
        private const int TYPE_MASK = 0x00000007;               // type bit-field mask (3 bits)

        // 32-bit mask bit-field constant offsets for GStop in CmdTuneReg
        private const int GSTOP_FILT_LSB    = 0x00004000;
        private const int GSTOP_FILT_MASK   = 0x0000001F;
        private const int GSTOP_SUBSAMP_LSB = 0x00000080;
        private const int GSTOP_SUBSAMP_MASK = 0x00000007;
        private const int GSTOP_DEEP_LSB    = 0x00002000;
        private const int GSTOP_DEEP_MASK   = 0x00000001;
        private const int GSTOP_MASK        = (GSTOP_FILT_MASK * GSTOP_FILT_LSB)
                                            | (GSTOP_SUBSAMP_MASK * GSTOP_SUBSAMP_LSB)
                                            | (GSTOP_DEEP_MASK * GSTOP_DEEP_LSB)
                                            | (TYPE_MASK * TYPE_LSB);

        // 32-bit mask bit-field constant to Reset all of Rasmax plus TYPE
        private const int RAS_CLASSIC_MASK  = (RAS_CLASSIC_FILT_MASK * RAS_CLASSIC_FILT_LSB)
                                            | (RAS_CLASSIC_SUBSAMP_MASK * RAS_CLASSIC_SUBSAMP_LSB)
                                            | (TYPE_MASK * TYPE_LSB);
        #endregion
        #region Fields
        private readonly IBitFieldParam          m_cmdTuneRegister;     //CmdTuneReg
        private readonly IParamField             m_rasType;
        private readonly IParamField             m_gStopIndex;
        private readonly IParamField             m_gStopSubSamples;
        private readonly IParamField             m_gStopDeep;
        
        private readonly IParameter<int>         m_attack;
        private readonly IParameter<double>      m_gStop;
        private readonly IReadOnlyDictionary<string, int> m_rasNameToSamples;
        
        private readonly double                  m_sampleRate;
        #endregion
        #region Constructor
        public RASManager(cliINode node, IParamCollection paramCollection)
        {
            m_sampleRate = TestAndGetParam<double>(paramCollection, ParameterKeys.SampleRate).Value / 1000d;
            m_cmdTuneRegister = TestAndGetBitFieldParam(paramCollection, ParameterKeys.CmdTuneReg);
            m_rasType = TestAndGetField(m_cmdTuneRegister, "RASType");

            // Initialize RAS samples -> name dictionary.
            var tempDict = new Dictionary<string, int>();
            var firstItem = true;
            foreach (var sampleNum in GStopConstants.RasconToSamples.Values)
            {
                var delay = sampleNum * m_sampleRate;
                var key = firstItem ? "OFF" : $"{Math.Round(delay, MidpointRounding.AwayFromZero)} ms";
                firstItem = false;
                tempDict.Add(key, sampleNum);
            }
            m_rasNameToSamples = tempDict;

            m_gStopIndex = TestAndGetField(m_cmdTuneRegister, "GStopFilter");
            m_gStopSubSamples = TestAndGetField(m_cmdTuneRegister, "GStopSubSamp");
            m_gStopDeep = TestAndGetField(m_cmdTuneRegister, "GStopDeep");

            GStopAvailable = (node.Info.NodeType() == cliIInfo._nodeTypes.Servo) && 
                             !(node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.SC4_24Q);

            //Initialize attack and gStop params.
            m_attack = TestAndGetParam<int>(paramCollection, ParameterKeys.GStopVelFiltAttack);
            m_gStop = TestAndGetParam<double>(paramCollection, ParameterKeys.GStopTrqFiltClass);
            var gStopMode = GStopModeLookup();
            m_attack.ValueSetRequest(GStopConstants.AttackValues[gStopMode.AttackIndex]);
            m_gStop.ValueSetRequest(GStopConstants.GStopValues[gStopMode.GStopIndex]);
            GStopModeValues = gStopMode.GStopModeItems.Select(
                item => $"{item.Name} ({Math.Round((item.Samples * m_sampleRate), MidpointRounding.AwayFromZero)} ms)").ToList();
            AttackValues = gStopMode.GStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK ?
                GStopConstants.AttackValues[..(MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF + 1)] : GStopConstants.AttackValues;
            GStopValues = gStopMode.AttackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF ? 
                GStopConstants.GStopValues[..2] : GStopConstants.GStopValues;
            
            m_cmdTuneRegister.ValueChanged.AddHandler(CmdTuneRegisterChanged);
            m_attack.ValueChanged.AddHandler(AttackValueChanged);
            m_gStop.ValueChanged.AddHandler(GStopValueChanged);
        }

        private IBitFieldParam TestAndGetBitFieldParam(IParamCollection paramCollection, ParameterKeys key)
        {
            if (paramCollection.TryGetBitFieldParam(key, out var param))
            {
                return param;
            }
            throw new ArgumentException($"Node must support the {key} parameter.");
        }

        private IParamField TestAndGetField(IBitFieldParam parameter, string fieldName)
        {
            if (parameter.TryGetField(fieldName, out var field))
            {
                return field;
            }
            throw new ArgumentException("Node must support the " + parameter.Key + "." + fieldName + " field.");
        }

        private IParameter<T> TestAndGetParam<T>(IParamCollection paramCollection, ParameterKeys key) 
            where T : IConvertible, IComparable
        {
            if (paramCollection.TryGetParam<T>(key, out var param))
            {
                return param;
            }
            throw new ArgumentException($"Node must support the {key} parameter.");
        }
        #endregion
        #region IDisposable Implementation
        public void Dispose()
        {
            m_cmdTuneRegister.ValueChanged.RemoveHandler(CmdTuneRegisterChanged);
            m_attack.ValueChanged.RemoveHandler(AttackValueChanged);
            m_gStop.ValueChanged.RemoveHandler(GStopValueChanged);
            GStopModeValues = Array.Empty<string>();
            AttackValues = Array.Empty<int>();
            GStopValues = Array.Empty<double>();
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// This event handler stream-lines the creation of the GStop mode list and also forces both
        /// the Attack and GStop parameters to match the configuration of the currently selected
        /// mode in the list.
        /// </summary>
        private void CmdTuneRegisterChanged (object sender, EventArgs e)
        {
            if (m_rasType.Value == (int) cliMNFIG._rasType.GStop)
            {
                var gStopMode = GStopModeLookup();
                m_attack.ValueSetRequest(GStopConstants.AttackValues[gStopMode.AttackIndex]);
                m_gStop.ValueSetRequest(GStopConstants.GStopValues[gStopMode.GStopIndex]);
                GStopModeValues = gStopMode.GStopModeItems.Select(
                    item => $"{item.Name} ({Math.Round((item.Samples * m_sampleRate), MidpointRounding.AwayFromZero)} ms)").ToList();
                AttackValues = gStopMode.GStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK ?
                    GStopConstants.AttackValues[..(MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF + 1)] : GStopConstants.AttackValues;
                GStopValues = gStopMode.AttackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF ?
                    GStopConstants.GStopValues[..2] : GStopConstants.GStopValues;                 
            }
            else if (m_rasType.Value != (int) cliMNFIG._rasType.Classic)
            {
                var msg = $"Unknown RAS/GStop type found in CmdTuneReg {m_rasType.Value}";
                throw new Exception(msg);
            }
        }
        
        /// <summary>
        /// This event handler writes the GStop mode matching a newly set Attack value to the register
        /// when the Attack value doesn't match the currently selected GStop mode's attack index.
        /// 
        /// If the user attempts to set an Attack value that would cause the drive to fault, the attack
        /// parameter is written to the currently selected mode's attack index.
        /// </summary>
        private void AttackValueChanged(object sender, EventArgs e)
        {
            var currentMode = GStopModeLookup();
            if (m_attack.Value != GStopConstants.AttackValues[currentMode.AttackIndex])
            {
                var attackIndex = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
                var gStopIndex = 0;
                if ((currentMode.GStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK) &&
                    (attackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF))
                {
                    m_attack.ValueSetRequest(GStopConstants.AttackValues[currentMode.AttackIndex]);
                }
                else
                {
                    WriteSelectedIndexToRegister(attackIndex, gStopIndex);
                }
            }
        }
        
        /// <summary>
        /// This event handler writes the GStop mode matching a newly set GStop value to the register
        /// when the GStop value doesn't match the currently selected GStop mode's gStop index.
        /// 
        /// If the user attempts to set a GStop value that would cause the drive to fault, the GStop parameter
        /// is written to the currently selected mode's gStop index.
        /// </summary>
        private void GStopValueChanged(object sender, EventArgs e)
        {
            var currentMode = GStopModeLookup();
            if (m_gStop.Value != GStopConstants.GStopValues[currentMode.GStopIndex])
            {
                var gStopIndex = Array.IndexOf(GStopConstants.GStopValues, m_gStop.Value);
                if ((gStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK) &&
                    (currentMode.AttackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF))
                {
                    m_gStop.ValueSetRequest(GStopConstants.GStopValues[currentMode.GStopIndex]);
                }
                else
                {
                    WriteSelectedIndexToRegister(currentMode.AttackIndex, gStopIndex);
                }
            }
        }
        #endregion
        #region IRASManager Implementation
        public IReadOnlyCollection<string> RASTimeValues => m_rasNameToSamples.Keys.ToList();

        public string SelectedRASTime
        {
            get
            {
                if (m_rasType.Value == (int)cliMNFIG._rasType.Classic)
                {
                    var regValue = (Convert.ToInt32(m_cmdTuneRegister.Value, TYPE_LSB) & RAS_CLASSIC_MASK);
                    if (GStopConstants.RasconToSamples.TryGetValue(regValue, out var samples))
                    {
                        return m_rasNameToSamples.FirstOrDefault(item => item.Value.Equals(samples)).Key;
                    }
                }
                return "N/A";
            }
            set
            {
                var samples = m_rasNameToSamples[value];
                var rasPair = GStopConstants.RasconToSamples.FirstOrDefault(item => item.Value.Equals(samples));
                if (!rasPair.Equals(default(KeyValuePair<int, int>)))
                {
                    WriteRASModeToRegister(rasPair.Key);
                }
            }
        }
        
        public bool GStopAvailable { get; }

        public IReadOnlyCollection<string> GStopModeValues { get; private set; }
        
        public string SelectedGStopMode
        {
            get
            {
                if (m_rasType.Value == (int)cliMNFIG._rasType.GStop)
                {
                    var regValue = Convert.ToInt32(m_cmdTuneRegister.Value, TYPE_LSB) & GSTOP_MASK;
                    var gStopModeItem = GStopModeLookup().GStopModeItems
                        .FirstOrDefault(item => item.Rascon == regValue);
                    if (!gStopModeItem.Equals(default(GStopConstants.GStopModeItem)))
                    {
                        return gStopModeItem.Name + " " +
                               $"({Math.Round((gStopModeItem.Samples * m_sampleRate), MidpointRounding.AwayFromZero)} ms)";
                    }
                }
                return "N/A";
            }
            set
            {
                if (value != null)
                {
                    value = value.Split(' ')[0];
                    var gStopModeItem = GStopModeLookup().GStopModeItems
                        .FirstOrDefault(item => item.Name.Equals(value));
                    if (!gStopModeItem.Equals(default(GStopConstants.GStopModeItem)))
                    {
                        WriteGStopModeToRegister(gStopModeItem.Rascon);
                    }
                }
            }
        }
        
        public IReadOnlyCollection<int> AttackValues { get; private set; }
        public IReadOnlyCollection<double> GStopValues { get; private set; }

        /// <summary>
        /// Looks in the GStopConstants.IndexToGStopMode dictionary for a mode matching the current 
        /// GStopFilter, GStopSubSamples, GStopDeep field values. 
        ///
        /// If the field values are out of range, the default GStop mode is written to the register
        /// and returned.
        /// </summary>
        private GStopConstants.GStopModeOption GStopModeLookup()
        {
            var gStopIndex = (int)m_gStopIndex.Value;
            var gStopSubSamples = (int)m_gStopSubSamples.Value;
            if (gStopSubSamples is < 1 or > 6 || gStopIndex is < 0 or > 30)
            {
                // Range Failure: Catch if state invalid in any way
                var defaultMode = GStopConstants.IndexToGStopMode[GSTOP_MODE_INDEX_DEFAULT];
                WriteGStopModeToRegister(defaultMode.GStopModeItems[0].Rascon);
                return defaultMode;
            }

            var mode = gStopIndex 
                     | ((m_gStopDeep.Value == 1) ? 32 : 0) 
                     | (64 * (gStopSubSamples - 1));
            return GStopConstants.IndexToGStopMode[mode];
        }

        /// <summary>
        /// Combines the passed in rascon value to the current CmdTuneReg value (with RAS classic bits cleared)
        /// and writes the value to the CmdTuneReg register.
        /// </summary>
        /// <param name="rasRASCon">Integer RASCon sample value associated with a classic RAS mode.</param>
        private void WriteRASModeToRegister(int rasRASCon)
        {
            if (m_rasType.Value == (int) cliMNFIG._rasType.Classic && m_cmdTuneRegister.WriteAccess)
            {
                var valueWithTypeCleared = (Convert.ToInt32(m_cmdTuneRegister.Value, TYPE_LSB) & ~RAS_CLASSIC_MASK);
                var valueToWrite = $"0x{(valueWithTypeCleared | rasRASCon):X}";
                if (!valueToWrite.Equals(m_cmdTuneRegister.Value))
                {
                    m_cmdTuneRegister.ValueSetRequest(valueToWrite);
                }
            }
        }

        /// <summary>
        /// Looks in the GStopConstants.GStopModeOptions array for an item matching the input indices.
        /// If the mode isn't found, it defaults back to the global default mode. The mode is written
        /// to the register and the GStopModeValues list is updated.
        /// </summary>
        /// <param name="attackIndex">Index into AttackValues array</param>
        /// <param name="gStopIndex">Index into GStopValues list</param>
        private void WriteSelectedIndexToRegister(int attackIndex, int gStopIndex)
        {
            var gStopModeOption = GStopConstants.GStopModeOptions
                   .FirstOrDefault(x => x.AttackIndex == attackIndex && x.GStopIndex == gStopIndex);
            gStopModeOption = gStopModeOption.Equals(default(GStopConstants.GStopModeOption)) ?
                               GStopConstants.IndexToGStopMode[GSTOP_MODE_INDEX_DEFAULT] : gStopModeOption;
            WriteGStopModeToRegister(gStopModeOption.GStopModeItems[0].Rascon);
            GStopModeValues = gStopModeOption.GStopModeItems.Select(
                item => $"{item.Name} ({Math.Round((item.Samples * m_sampleRate), MidpointRounding.AwayFromZero)} ms)").ToList();
        }
        
        /// <summary>
        /// Combines the passed in rascon value to the current CmdTuneReg value (with GStop bits cleared)
        /// and writes the value to the CmdTuneReg register.
        /// </summary>
        /// <param name="gStopRASCon">Integer RASCon sample value associated with a GStop mode.</param>
        private void WriteGStopModeToRegister(int gStopRASCon)
        {
            if (m_rasType.Value == (int) cliMNFIG._rasType.GStop && m_cmdTuneRegister.WriteAccess)
            {
                var valueWithGStopCleared = (Convert.ToInt32(m_cmdTuneRegister.Value, TYPE_LSB) & ~GSTOP_MASK);
                var valueToWrite = $"0x{(valueWithGStopCleared | gStopRASCon):X}";
                if (!valueToWrite.Equals(m_cmdTuneRegister.Value))
                {
                    m_cmdTuneRegister.ValueSetRequest(valueToWrite);
                }
            }
        }
        
        /// <summary>
        /// Increments the current Attack parameter value by one index.
        /// </summary>
        public void IncrementAttack()
        {
            var attackIndex = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if (attackIndex < GStopConstants.AttackValues.Length - 1)
            {
                attackIndex++;
                var gStopIndex = 0;
                WriteSelectedIndexToRegister(attackIndex, gStopIndex);
            }
        }
        
        /// <summary>
        /// Decrements the current Attack parameter value by one index.
        /// </summary>
        public void DecrementAttack()
        {
            var attackIndex = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if (attackIndex > 0)
            {
                attackIndex--;
                var gStopIndex = 0;
                WriteSelectedIndexToRegister(attackIndex, gStopIndex);
            }
        }

        /// <summary>
        /// Increments the current GStop parameter value by one index.  Behaves very similarly to 
        /// the IncrementAttack() function except that it has to also cause the Attack parameter 
        /// to increment when the GStop parameter exceeds the range of valid indices for the
        /// currently selected Attack index.
        /// </summary>
        public void IncrementGStop()
        {
            var gStopIndex = Array.IndexOf(GStopConstants.GStopValues, m_gStop.Value);
            var attackIndex = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if ((gStopIndex < MAX_GSTOP_INDEX_FOR_MAX_ATTACK && attackIndex == GStopConstants.AttackValues.Length - 1) ||
                (gStopIndex < GStopConstants.GStopValues.Length - 1 && attackIndex != GStopConstants.AttackValues.Length - 1))
            {
                gStopIndex++;
                WriteSelectedIndexToRegister(attackIndex, gStopIndex);
            }
            else if(attackIndex < GStopConstants.AttackValues.Length - 1)
            {
                gStopIndex = 0;
                attackIndex++;
                WriteSelectedIndexToRegister(attackIndex, gStopIndex);
            }  
        }

        /// <summary>
        /// Decrements the current GStop parameter value by one index.  Behaves very similarly to 
        /// the DecrementAttack() function except that it has to also cause the Attack parameter 
        /// to decrement when the GStop parameter is already at the lowest valid index for the
        /// currently selected Attack index.
        /// </summary>
        public void DecrementGStop()
        {
            var gStopIndex = Array.IndexOf(GStopConstants.GStopValues, m_gStop.Value);
            var attackIndex = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if (gStopIndex > 0)
            {
                gStopIndex--;
                WriteSelectedIndexToRegister(attackIndex, gStopIndex);
            }
            else if(attackIndex > 0)
            {
                gStopIndex = GStopConstants.GStopValues.Length - 1;
                attackIndex--;
                WriteSelectedIndexToRegister(attackIndex, gStopIndex);
            }  
        }
        #endregion
    }
}
