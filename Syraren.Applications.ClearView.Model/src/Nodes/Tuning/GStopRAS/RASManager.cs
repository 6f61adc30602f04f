/*
 * Translates between a drive's command tuning register and the filter choices shown to the user.
 * The constructor looks up the register, its RASType, GStopFilter, GStopSubSamp and GStopDeep
 * fields, and the attack and GStop parameters, throwing ArgumentException if any is missing. It
 * then fills the parameters and option lists from the register. After that the register is the
 * single source of truth: setters and step methods work out new register bits and request a write,
 * and CmdTuneRegister_ValueChanged pushes the decoded attack and GStop values and refreshed lists
 * back out. Edits made directly to the attack or GStop parameters are checked against the register
 * and either written as a new mode or reverted.
 */
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS
{
    /// <inheritdoc cref="IRASManager"/>
    public class RASManager : IRASManager
    {
        /// <summary>
        /// Key into GStopConstants.IndexToGStopMode used whenever the register fields are out of
        /// range or an attack/GStop pair matches no known option.
        /// </summary>
        private const int GSTOP_MODE_INDEX_DEFAULT = 36;

        /// <summary>
        /// These two limits work as a pair: a GStop index above 1 caps attack at index 15, and an
        /// attack index above 15 caps GStop at index 1, so both can never be high together.
        /// </summary>
        private const int MAX_GSTOP_INDEX_FOR_MAX_ATTACK = 1;
        private const int MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF = 15;

        private const int RAS_CLASSIC_FILT_LSB = 1;
        private const int RAS_CLASSIC_FILT_MASK = 0x0F;

        private const int RAS_CLASSIC_SUBSAMP_LSB = 1024;
        private const int RAS_CLASSIC_SUBSAMP_MASK = 0x07;

        private const int TYPE_LSB = 16;
        private const int TYPE_MASK = 0x07;

        private const int GSTOP_FILT_LSB = 16384;
        private const int GSTOP_FILT_MASK = 0x1F;

        private const int GSTOP_SUBSAMP_LSB = 128;
        private const int GSTOP_SUBSAMP_MASK = 0x07;

        private const int GSTOP_DEEP_LSB = 8192;
        private const int GSTOP_DEEP_MASK = 0x01;

        /// <summary>
        /// Bit masks that select, within the 32-bit register value, the bits owned by the GStop
        /// mode and by the classic RAS mode respectively.
        /// </summary>
        private const int GSTOP_MASK = 517104;
        private const int RAS_CLASSIC_MASK = 7295;

        /// <summary>
        /// Shared register that every read and write of mode bits goes through; the three field
        /// objects below are views onto its fields.
        /// </summary>
        private readonly IBitFieldParam m_cmdTuneRegister;
        private readonly IParamField m_rasType;

        private readonly IParamField m_gStopIndex;
        private readonly IParamField m_gStopSubSamples;
        private readonly IParamField m_gStopDeep;

        private readonly IParameter<int> m_attack;
        private readonly IParameter<double> m_gStop;

        /// <summary>
        /// Maps each display label ("OFF" or "N ms") to its sample count; the setter of
        /// SelectedRASTime relies on labels being unique.
        /// </summary>
        private readonly IReadOnlyDictionary<string, int> m_rasNameToSamples;
        /// <summary>
        /// Multiplier turning a sample count into the millisecond figure used in every label.
        /// </summary>
        private readonly double m_sampleRate;

        private bool m_disposed;

        public RASManager(sFndCLIWrapper.cliINode node, IParameterTable paramTable)
        {
            m_sampleRate = TestAndGetParam<double>(paramTable, ParameterKeys.SampleRate).Value / 1000;

            m_cmdTuneRegister = TestAndGetBitFieldParam(paramTable, ParameterKeys.CmdTuneRegister);
            m_rasType = TestAndGetField(m_cmdTuneRegister, "RASType");

            // The first value enumerated from RasconToSamples is labelled "OFF" and the rest by
            // rounded milliseconds. Two sample counts that round to the same millisecond text
            // would make Dictionary.Add throw.
            var extResolution = new Dictionary<string, int>();
            bool first = true;
            foreach (int samples in GStopConstants.RasconToSamples.Values)
            {
                double sampleConv = samples * m_sampleRate;
                // For example, 5 samples at a factor of 0.0625 gives 0.3125, which rounds to the
                // label "0 ms".
                string tStr = first ? "OFF" : string.Format("{0} ms", Math.Round(sampleConv, MidpointRounding.AwayFromZero));
                first = false;
                extResolution.Add(tStr, samples);
            }
            m_rasNameToSamples = extResolution;

            m_gStopIndex = TestAndGetField(m_cmdTuneRegister, "GStopFilter");
            m_gStopSubSamples = TestAndGetField(m_cmdTuneRegister, "GStopSubSamp");
            m_gStopDeep = TestAndGetField(m_cmdTuneRegister, "GStopDeep");

            // Availability is decided once, in this order: the EtherCAT drive depends on its
            // firmware version code (Milestones.EcFwProfiledModes), the EtherNet/IP drive is
            // excluded when MotorVelocityMovesOnly is 1 and Enhanced is 0, and anything else
            // follows HelperFunctions.IsAdvanced.
            if (node.Info.Ex.NodeID == cliNodeIds.NODEID_EC)
            {
                GStopAvailable = node.Info.FirmwareVersionCode.Value() >= 9729u;
            } 
            else if (node.Info.Ex.NodeID == cliNodeIds.NODEID_IP && 
                paramTable.TryGetField(ParameterKeys.OptionRegister, "MotorVelocityMovesOnly", out var motorVelocityMovesOnly) && motorVelocityMovesOnly.Value == 1u &&
                paramTable.TryGetField(ParameterKeys.OptionRegister, "Enhanced", out var enhanced) && enhanced.Value == 0u)
            {
                GStopAvailable = false;
            }
            else if (HelperFunctions.IsAdvanced(node.Info.Ex.NodeID, node.Info.NodeType()))
            {
                GStopAvailable = true;
            } 
            else
            {
                GStopAvailable = false;
            }

            m_attack = TestAndGetParam<int>(paramTable, ParameterKeys.CmdTuneAttack);
            m_gStop = TestAndGetParam<double>(paramTable, ParameterKeys.CmdTuneGstop);
            // Seeds the attack and GStop parameters from the mode currently in the register. It
            // then narrows each list under the paired cap. For example, a GStop index of 2 limits
            // AttackValues to the range ..16, which is indices 0 to 15.
            var gStopModeOptions = GStopModeLookup();
            m_attack.ValueSetRequest(GStopConstants.AttackValues[gStopModeOptions.AttackIndex]);
            m_gStop.ValueSetRequest(GStopConstants.GStopValues[gStopModeOptions.GStopIndex]);
            GStopModeValues = gStopModeOptions.GStopModeItems.Select(item => item.Name + " " + $"({Math.Round(item.Samples * m_sampleRate, MidpointRounding.AwayFromZero)} ms)").ToList();
            AttackValues = gStopModeOptions.GStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK
                ? GStopConstants.AttackValues[..(MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF + 1)]
                : GStopConstants.AttackValues;
            GStopValues = gStopModeOptions.AttackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF
                ? GStopConstants.GStopValues[..(MAX_GSTOP_INDEX_FOR_MAX_ATTACK + 1)]
                : GStopConstants.GStopValues;

            // Handlers are attached only after every field and list is initialised, so a handler
            // never runs against a half-built manager.
            m_cmdTuneRegister.ValueChanged.AddHandler(CmdTuneRegister_ValueChanged);
            m_attack.ValueChanged.AddHandler(Attack_ValueChanged);
            m_gStop.ValueChanged.AddHandler(GStop_ValueChanged);
        }

        private static IBitFieldParam TestAndGetBitFieldParam(IParameterTable paramTable, ParameterKeys key)
        {
            if (paramTable.TryGetBitFieldParam(key, out INodeBitFieldParam param))
            {
                return param;
            }

            throw new ArgumentException($"Node must support the {key} parameter.");
        }

        private static IParamField TestAndGetField(IBitFieldParam parameter, string fieldName)
        {
            if (parameter.TryGetField(fieldName, out var field))
            {
                return field;
            }

            throw new ArgumentException($"Node must support the {parameter.Description}.{fieldName} field.");
        }

        private static IParameter<T> TestAndGetParam<T>(IParameterTable paramTable, ParameterKeys key) where T : IConvertible, IComparable
        {
            if (paramTable.TryGetParam(key, out IParameter<T> param))
            {
                return param;
            }
            throw new ArgumentException($"Node must support the {key} parameter.");
        }

        /// <summary>
        /// Runs on every register change. Type 1 re-derives attack, GStop and the lists from the
        /// new bits, type 0 leaves them alone, and any other type throws out of the event.
        /// </summary>
        private void CmdTuneRegister_ValueChanged(object sender, EventArgs e)
        {
            if (m_rasType.Value == 1u)
            {
                var gStopModeOptions = GStopModeLookup();
                m_attack.ValueSetRequest(GStopConstants.AttackValues[gStopModeOptions.AttackIndex]);
                m_gStop.ValueSetRequest(GStopConstants.GStopValues[gStopModeOptions.GStopIndex]);
                GStopModeValues = gStopModeOptions.GStopModeItems.Select(item => item.Name + " " + $"({Math.Round(item.Samples * m_sampleRate, MidpointRounding.AwayFromZero)} ms)").ToList();
                AttackValues = gStopModeOptions.GStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK
                    ? GStopConstants.AttackValues[..(MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF + 1)]
                    : GStopConstants.AttackValues;
                GStopValues = gStopModeOptions.AttackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF
                    ? GStopConstants.GStopValues[..(MAX_GSTOP_INDEX_FOR_MAX_ATTACK + 1)]
                    : GStopConstants.GStopValues;
            }
            else if (m_rasType.Value != 0u)
            {
                throw new ConstraintException($"Unknown RAS/GStop type found in CmdTuneReg {m_rasType.Value}");
            }
        }

        /// <summary>
        /// A mismatch with the register's attack means the parameter was edited directly. An edit
        /// that would break the paired cap is reverted to the register's value. Otherwise the new
        /// attack is written with the GStop index reset to 0.
        /// </summary>
        private void Attack_ValueChanged(object sender, EventArgs e)
        {
            var gStopModeOptions = GStopModeLookup();
            if (m_attack.Value != GStopConstants.AttackValues[gStopModeOptions.AttackIndex])
            {
                // IndexOf returns -1 when the value is not in the table, and that -1 is passed on
                // unchanged.
                int newAttack = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
                int newGStop = 0;
                if (gStopModeOptions.GStopIndex > MAX_GSTOP_INDEX_FOR_MAX_ATTACK && newAttack > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF)
                {
                    m_attack.ValueSetRequest(GStopConstants.AttackValues[gStopModeOptions.AttackIndex]);
                    return;
                }
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
        }
        /// <summary>
        /// Same check as for attack, but the current attack index is kept. A GStop index above 1 is
        /// refused while attack is above 15, and the parameter is set back.
        /// </summary>
        private void GStop_ValueChanged(object sender, EventArgs e)
        {
            var gStopModeOptions = GStopModeLookup();
            if (m_gStop.Value != GStopConstants.GStopValues[gStopModeOptions.GStopIndex])
            {
                int newGStop = Array.IndexOf(GStopConstants.GStopValues, m_gStop.Value);
                if (newGStop > MAX_GSTOP_INDEX_FOR_MAX_ATTACK && gStopModeOptions.AttackIndex > MAX_ATTACK_INDEX_FOR_TOP_GSTOP_HALF)
                {
                    m_gStop.ValueSetRequest(GStopConstants.GStopValues[gStopModeOptions.GStopIndex]);
                    return;
                }
                WriteSelectedIndexToRegister(gStopModeOptions.AttackIndex, newGStop);
            }
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<string> RASTimeValues => m_rasNameToSamples.Keys.ToList();

        /// <inheritdoc/>
        public string SelectedRASTime
        {
            get
            {
                // ValueRaw is padded or cut to four bytes before conversion. The type bit, which
                // lies inside the classic mask, is then cleared so the same lookup key serves both
                // types.
                byte[] regBytes = m_cmdTuneRegister.ValueRaw;
                Array.Resize(ref regBytes, 4);
                int rasRASCon = BitConverter.ToInt32(regBytes) & RAS_CLASSIC_MASK;
                rasRASCon &= ~TYPE_LSB; //clear type lsb
                if (GStopConstants.RasconToSamples.TryGetValue(rasRASCon, out int samples))
                {
                    // Maps the register code to samples and then back to the first label with that
                    // sample count; "N/A" is returned when the code is unknown.
                    return m_rasNameToSamples.FirstOrDefault((KeyValuePair<string, int> item) => item.Value.Equals(samples)).Key;
                }
                return "N/A";
            }
            set
            {
                // The indexer throws for a label not in RASTimeValues or a null value. A label
                // whose samples match no register code writes nothing.
                int rasPreProcessed = m_rasNameToSamples[value];
                KeyValuePair<int, int> kvp = GStopConstants.RasconToSamples.FirstOrDefault((KeyValuePair<int, int> item) => item.Value.Equals(rasPreProcessed));
                if (!kvp.Equals(default(KeyValuePair<int, int>)))
                {
                    WriteRASModeToRegister(kvp.Key);
                }
            }
        }

        /// <inheritdoc/>
        public bool GStopAvailable { get; }

        /// <inheritdoc/>
        public IReadOnlyCollection<string> GStopModeValues { get; private set; }

        /// <inheritdoc/>
        public string SelectedGStopMode
        {
            get
            {
                // Only type 1 reports a mode. Unlike the classic getter, this reads ValueRaw
                // directly, so it needs at least four bytes.
                if (m_rasType.Value == 1u)
                {
                    int rasPreProcessed = BitConverter.ToInt32(m_cmdTuneRegister.ValueRaw) & GSTOP_MASK;
                    var item = GStopModeLookup().GStopModeItems.FirstOrDefault((GStopConstants.GStopModeItem item) => item.Rascon == rasPreProcessed);
                    if (!item.Equals(default(GStopConstants.GStopModeItem)))
                    {
                        return item.Name + " " + $"({Math.Round(item.Samples * m_sampleRate, MidpointRounding.AwayFromZero)} ms)";
                    }
                }
                return "N/A";
            }
            set
            {
                if (value != null)
                {
                    // Only the text before the first space is matched, case-insensitively. This
                    // accepts both a bare name and a full label such as "Name (3 ms)" taken from
                    // GStopModeValues.
                    value = value.Split(' ')[0];
                    var item = GStopModeLookup().GStopModeItems.FirstOrDefault((GStopConstants.GStopModeItem item) => item.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                    if (!item.Equals(default(GStopConstants.GStopModeItem)))
                    {
                        WriteGStopModeToRegister(item.Rascon);
                    }
                }
            }
        }
        /// <inheritdoc/>
        public IReadOnlyCollection<int> AttackValues { get; private set; }

        /// <inheritdoc/>
        public IReadOnlyCollection<double> GStopValues { get; private set; }

        /// <summary>
        /// Decodes the three GStop fields into an option key. Invalid fields (sub-samples outside 1
        /// to 6, or a filter index outside 0 to 30) fall back to the default entry and write its
        /// first mode to the register. That write can raise the register's ValueChanged from inside
        /// a getter.
        /// </summary>
        private GStopConstants.GStopModeOption GStopModeLookup()
        {
            var gStopIndex = (int)m_gStopIndex.Value;
            var gStopSubSamples = (int)m_gStopSubSamples.Value;
            if (gStopSubSamples < 1 || gStopSubSamples > 6 || gStopIndex < 0 || gStopIndex > 30)
            {
                var options = GStopConstants.IndexToGStopMode[GSTOP_MODE_INDEX_DEFAULT];
                WriteGStopModeToRegister(options.GStopModeItems[0].Rascon);
                return options;
            }

            // Filter index takes the low bits, deep adds 32 and each sub-sample step above 1 adds
            // 64. For example, index 5 with deep set and 3 sub-samples gives 5 | 32 | 128 = 165.
            int concatGstopModes = gStopIndex | ((m_gStopDeep.Value == 1 ? 32 : 0) | ((gStopSubSamples - 1) * 64));
            return GStopConstants.IndexToGStopMode[concatGstopModes];
        }

        /// <summary>
        /// Does nothing when the register is not writable. Clearing the classic mask also clears
        /// the type bit, so the bit is put back when the current type is 1.
        /// </summary>
        private void WriteRASModeToRegister(int rasRASCon)
        {
            if (m_cmdTuneRegister.WriteAccess)
            {
                if (m_rasType.Value == 1u)
                {
                    rasRASCon |= TYPE_LSB;
                }

                byte[] regBytes = m_cmdTuneRegister.ValueRaw;
                Array.Resize(ref regBytes, 4);
                byte[] newVal = BitConverter.GetBytes((BitConverter.ToInt32(regBytes) & ~RAS_CLASSIC_MASK) | rasRASCon);
                // The write is requested only when the bytes actually change. This avoids a set
                // request, and the ValueChanged round trip it causes, when nothing differs.
                if (!newVal.SequenceEqual(m_cmdTuneRegister.ValueRaw))
                {
                    m_cmdTuneRegister.ValueSetRequest(newVal);
                }
            }
        }

        /// <summary>
        /// Falls back to the default option when no option has this attack/GStop pair. It writes
        /// that option's first mode and updates GStopModeValues at once, without waiting for the
        /// register event.
        /// </summary>
        private void WriteSelectedIndexToRegister(int attackIndex, int gStopIndex)
        {
            var gStopModeOption = GStopConstants.GStopModeOptions.FirstOrDefault((GStopConstants.GStopModeOption x) => x.AttackIndex == attackIndex && x.GStopIndex == gStopIndex);
            gStopModeOption = gStopModeOption.Equals(default(GStopConstants.GStopModeOption)) ? GStopConstants.IndexToGStopMode[GSTOP_MODE_INDEX_DEFAULT] : gStopModeOption;
            WriteGStopModeToRegister(gStopModeOption.GStopModeItems[0].Rascon);
            GStopModeValues = gStopModeOption.GStopModeItems.Select(item => item.Name + " " + $"({Math.Round(item.Samples * m_sampleRate, MidpointRounding.AwayFromZero)} ms)").ToList();
        }

        private void WriteGStopModeToRegister(int gStopRASCon)
        {
            // Silently skips the write unless the type is 1 and the register is writable. Callers
            // such as GStopModeLookup therefore change nothing while the classic type is selected.
            if (m_rasType.Value == 1u && m_cmdTuneRegister.WriteAccess)
            {
                byte[] regBytes = m_cmdTuneRegister.ValueRaw;
                Array.Resize(ref regBytes, 4);
                byte[] newVal = BitConverter.GetBytes((BitConverter.ToInt32(regBytes) & ~GSTOP_MASK) | gStopRASCon);
                if (!newVal.SequenceEqual(m_cmdTuneRegister.ValueRaw))
                {
                    m_cmdTuneRegister.ValueSetRequest(newVal);
                }
            }
        }

        /// <inheritdoc/>
        public void IncrementAttack()
        {
            // Attack steps reset GStop to index 0. The attack parameter itself is updated only
            // later, when the register write comes back through CmdTuneRegister_ValueChanged.
            int newAttack = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if (newAttack < GStopConstants.AttackValues.Length - 1)
            {
                newAttack++;
                int newGStop = 0;
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
        }

        /// <inheritdoc/>
        public void DecrementAttack()
        {
            // Stops at index 0. A value not found in the table gives -1, so nothing is written.
            int newAttack = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if (newAttack > 0)
            {
                newAttack--;
                int newGStop = 0;
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
        }

        /// <inheritdoc/>
        public void IncrementGStop()
        {
            // Walks the combined attack/GStop sequence. At the last attack index GStop may only
            // rise to 1. At any other attack it may rise to the last GStop index, and then it
            // rolls over to the next attack at GStop 0.
            var newGStop = Array.IndexOf(GStopConstants.GStopValues, m_gStop.Value);
            var newAttack = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if ((newGStop < 1 && newAttack == GStopConstants.AttackValues.Length - 1) || (newGStop < GStopConstants.GStopValues.Length - 1 && newAttack != GStopConstants.AttackValues.Length - 1))
            {
                newGStop++;
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
            else if (newAttack < GStopConstants.AttackValues.Length - 1)
            {
                newGStop = 0;
                newAttack++;
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
        }

        /// <inheritdoc/>
        public void DecrementGStop()
        {
            // The reverse walk. From GStop 0 it moves to the previous attack at the highest GStop
            // index, and it stops at attack 0, GStop 0.
            var newGStop = Array.IndexOf(GStopConstants.GStopValues, m_gStop.Value);
            var newAttack = Array.IndexOf(GStopConstants.AttackValues, m_attack.Value);
            if (newGStop > 0)
            {
                newGStop--;
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
            else if (newAttack > 0)
            {
                newGStop = GStopConstants.GStopValues.Length - 1;
                newAttack--;
                WriteSelectedIndexToRegister(newAttack, newGStop);
            }
        }

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            // Removing the handlers stops register and parameter changes from reaching this
            // instance. The flag makes repeated Dispose calls do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_cmdTuneRegister.ValueChanged.RemoveHandler(CmdTuneRegister_ValueChanged);
                    m_attack.ValueChanged.RemoveHandler(Attack_ValueChanged);
                    m_gStop.ValueChanged.RemoveHandler(GStop_ValueChanged);
                }
                m_disposed = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
