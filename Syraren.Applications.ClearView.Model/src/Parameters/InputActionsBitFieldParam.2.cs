using sFndCLIWrapper;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>   Input actions bit field parameter. </summary>
    /// <seealso cref="T:BitFieldParam"/>
    internal class InputActionsBitFieldParam : IBitFieldParam
    {
        /// <summary>   The value lock. </summary>
        private readonly object m_valueLock = new object();
        /// <summary>   The value. </summary>
        private byte[] m_value;
        /// <summary>   True if initializing. </summary>
        private bool m_initializing;
        /// <summary>   The field dictionary. </summary>
        private readonly IDictionary<string, IParamField> m_fieldDictionary =
            new Dictionary<string, IParamField>();
        /// <summary>   The enable. </summary>
        private readonly IBitFieldParam m_enable;
        /// <summary>   The trigger. </summary>
        private readonly IBitFieldParam m_trigger;
        /// <summary>   The node stop. </summary>
        private readonly IBitFieldParam m_nodeStop;
        /// <summary>   The reset timer. </summary>
        private readonly IBitFieldParam m_resetTimer;
        /// <summary>   The attn 0. </summary>
        private readonly IBitFieldParam m_attn0;
        /// <summary>   The attn 1. </summary>
        private readonly IBitFieldParam m_attn1;
        /// <summary>   The at home. </summary>
        private readonly IBitFieldParam m_atHome;
        /// <summary>   The positive torque foldback. </summary>
        private readonly IBitFieldParam m_posTorqueFoldback;
        /// <summary>   The negative torque foldback. </summary>
        private readonly IBitFieldParam m_negTorqueFoldback;
        /// <summary>   The positive limit hit. </summary>
        private readonly IBitFieldParam m_posLimitHit;
        /// <summary>   The negative limit hit. </summary>
        private readonly IBitFieldParam m_negLimitHit;
        /// <summary>   The enable enabled. </summary>
        private readonly IParamField m_enableEnabled;
        /// <summary>   The trigger enabled. </summary>
        private readonly IParamField m_triggerEnabled;
        /// <summary>   The node stop enabled. </summary>
        private readonly IParamField m_nodeStopEnabled;
        /// <summary>   The reset timer enabled. </summary>
        private readonly IParamField m_resetTimerEnabled;
        /// <summary>   The attn 0 enabled. </summary>
        private readonly IParamField m_attn0Enabled;
        /// <summary>   The attn 1 enabled. </summary>
        private readonly IParamField m_attn1Enabled;
        /// <summary>   The at home enabled. </summary>
        private readonly IParamField m_atHomeEnabled;
        /// <summary>   The positive torque foldback enabled. </summary>
        private readonly IParamField m_posTorqueFoldbackEnabled;
        /// <summary>   The negative torque foldback enabled. </summary>
        private readonly IParamField m_negTorqueFoldbackEnabled;
        /// <summary>   The positive limit hit enabled. </summary>
        private readonly IParamField m_posLimitHitEnabled;
        /// <summary>   The negative limit hit enabled. </summary>
        private readonly IParamField m_negLimitHitEnabled;

        /// <summary>   The input a bit. </summary>
        private const uint INPUT_A_BIT = 0x40;
        /// <summary>   The input b bit. </summary>
        private const uint INPUT_B_BIT = 0x80;
        /// <summary>   The not input a bit. </summary>
        private const long NOT_INPUT_A_BIT = 8L << 5;
        /// <summary>   The not input b bit. </summary>
        private const long NOT_INPUT_B_BIT = 8L << 6;
        /// <summary>   The value changed. </summary>
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged =
            new WeakEvent<ValueChangedEventArgs<string>>();
        /// <summary>   The write access changed. </summary>
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        /// <summary>   Constructor. </summary>
        /// <param name="parameters">   The parameters. </param>
        public InputActionsBitFieldParam(IReadOnlyCollection<IParameterBase> parameters)
        {
            m_value = new byte[4];

            // Create var list of IParamField 'fields'
            IRegisterFields fields = new InputActionsFields();

            foreach (FieldDefinition definition in fields.GetFields())
                m_fieldDictionary.Add(definition.Name, new ParamField(this, definition.Name, definition.WordIndex, definition.Section, definition.States, definition.Visibility));

            // Now attempt to get references to all the other feature registers related to this one
            m_enable = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureEnable);
            m_trigger = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureTrig);
            m_nodeStop = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureNodeStop);
            m_resetTimer = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureResetTime);
            m_attn0 = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureAttnNode);
            m_attn1 = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureAttnMotion);
            m_atHome = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureSensorHoming);
            m_posTorqueFoldback = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeaturePosTorqueLimit);
            m_negTorqueFoldback = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureNegTorqueLimit);
            m_posLimitHit = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeaturePosLimitSensor);
            m_negLimitHit = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliFeatureNegLimitSensor);

            // Get references to the features' enabled registers
            var mh = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParameterKey == ParameterKeys.cliMotionHoming);

            mh?.TryGetField("EnableReq", out m_enableEnabled);
            mh?.TryGetField("Trigger", out m_triggerEnabled);
            mh?.TryGetField("NodeStop", out m_nodeStopEnabled);
            mh?.TryGetField("ResetTimer", out m_resetTimerEnabled);
            mh?.TryGetField("XPSattn0", out m_attn0Enabled);
            mh?.TryGetField("XPSattn1", out m_attn1Enabled);
            mh?.TryGetField("TerminateHomeMove", out m_atHomeEnabled);
            mh?.TryGetField("StartPosTrqFldBk", out m_posTorqueFoldbackEnabled);
            mh?.TryGetField("StartNegTrqFldBk", out m_negTorqueFoldbackEnabled);
            mh?.TryGetField("PosLimitHit", out m_posLimitHitEnabled);
            mh?.TryGetField("NegLimitHit", out m_negLimitHitEnabled);

            // Set up update behavior
            m_enable?.ValueChanged.AddHandler(PopulateRegisterEnabled);
            m_enable?.WriteAccessChanged.AddHandler(EnableWriteAccessChanged);
            m_enableEnabled?.ValueChanged.AddHandler(PopulateRegisterEnabled);
            PopulateRegisterEnabled(this, EventArgs.Empty);

            m_trigger?.ValueChanged.AddHandler(PopulateRegisterTrigger);
            m_triggerEnabled?.ValueChanged.AddHandler(PopulateRegisterTrigger);
            PopulateRegisterTrigger(this, EventArgs.Empty);

            m_nodeStop?.ValueChanged.AddHandler(PopulateRegisterNodeStop);
            m_nodeStopEnabled?.ValueChanged.AddHandler(PopulateRegisterNodeStop);
            PopulateRegisterNodeStop(this, EventArgs.Empty);

            m_resetTimer?.ValueChanged.AddHandler(PopulateRegisterResetTimer);
            m_resetTimerEnabled?.ValueChanged.AddHandler(PopulateRegisterResetTimer);
            PopulateRegisterResetTimer(this, EventArgs.Empty);

            m_attn0?.ValueChanged.AddHandler(PopulateRegisterAttention);
            m_attn1?.ValueChanged.AddHandler(PopulateRegisterAttention);
            m_attn0Enabled?.ValueChanged.AddHandler(PopulateRegisterAttention);
            m_attn1Enabled?.ValueChanged.AddHandler(PopulateRegisterAttention);
            PopulateRegisterAttention(this, EventArgs.Empty);

            m_atHome?.ValueChanged.AddHandler(PopulateRegisterAtHome);
            m_atHomeEnabled?.ValueChanged.AddHandler(PopulateRegisterAtHome);
            PopulateRegisterAtHome(this, EventArgs.Empty);

            m_posTorqueFoldback?.ValueChanged.AddHandler(PopulateRegisterTorqueFoldback);
            m_negTorqueFoldback?.ValueChanged.AddHandler(PopulateRegisterTorqueFoldback);
            m_posTorqueFoldbackEnabled?.ValueChanged.AddHandler(PopulateRegisterTorqueFoldback);
            m_negTorqueFoldbackEnabled?.ValueChanged.AddHandler(PopulateRegisterTorqueFoldback);
            PopulateRegisterTorqueFoldback(this, EventArgs.Empty);

            m_posLimitHit?.ValueChanged.AddHandler(PopulateRegisterLimitHit);
            m_negLimitHit?.ValueChanged.AddHandler(PopulateRegisterLimitHit);
            m_posLimitHitEnabled?.ValueChanged.AddHandler(PopulateRegisterLimitHit);
            m_negLimitHitEnabled?.ValueChanged.AddHandler(PopulateRegisterLimitHit);
            PopulateRegisterLimitHit(this, EventArgs.Empty);
        }

        /// <summary>   Gets the value. </summary>
        /// <value> is a string. </value>
        public string Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return HexHelper.BufferToString(m_value, true, "0x");
                }
            }
            private set
            {
                if (!WriteAccess)
                    return;

                byte[] setValue = HexHelper.HexToByteArray(value);
                if (m_value.Equals(setValue))
                    return;
                lock (m_valueLock)
                {
                    m_value = setValue;
                }
                OnValueChanged(value);
            }
        }
        /// <summary>   Event queue for all listeners interested in ValueChanged events. </summary>
        public IWeakEvent<ValueChangedEventArgs<string>> ValueChanged => m_valueChanged;
        /// <summary>   Event queue for all listeners interested in WriteAccessChanged events. </summary>
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;
        /// <summary>   Gets the parameter key. </summary>
        /// <value> The parameter key. </value>
        public string Key => "InputActions";
        /// <summary>   Gets the parameter key. </summary>
        /// <value> The parameter key. </value>
        public ParameterKeys ParameterKey => ParameterKeys.cliFeatureInputActions;
        /// <summary>   Gets the parameter group. </summary>
        /// <value> The parameter group. </value>
        public ParamGroups ParamGroup => ParamGroups.cliMotionHomingGroup;
        /// <summary>   Gets type of the parameter. </summary>
        /// <value> The type of the parameter. </value>
        public ParamTypes ParamType => ParamTypes.cliBoolean;
        /// <summary>   Number of bytes in the parameter. </summary>
        /// <value> The size. </value>
        public uint Size => 4;
        /// <summary>   
        /// Is the parameter in a state in which its value can be changed? Always true while the
        /// register is being populated, otherwise follows the write access of the enable feature register.
        /// </summary>
        public bool WriteAccess => m_initializing || m_enable != null && m_enable.WriteAccess;
        /// <summary>   Access level required to modify a parameter. </summary>
        /// <value> The access level. </value>
        public cliNodeAccessLevel AccessLevel => cliNodeAccessLevel.User;
        /// <summary>   Always returns true. </summary>
        public bool NonVolatile => true;
        /// <summary>   Writing to register is not applicable for this object.</summary>
        /// <value> True if write non volatile, false if not. </value>
        public bool WriteNonVolatile { get; set; }
        /// <summary>   Source for the cli unit type information. </summary>
        /// <value> The cli unit types. </value>
        public cliUnitTypes CliUnitTypes => cliUnitTypes.cliUnitTypeNumber;
        /// <summary>   Determines if any classes are watching this value. </summary>
        /// <value> True if this object has listeners, false if not. </value>
        public bool HasValueWatchers
        {
            get
            {
                if (ValueChanged.HasHandlers)
                    return true;
                return m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers);
            }
        }

        /// <summary>
        /// Write the given wordIndex and section to the drive and return the drive parameter index. This
        /// index is a combined value of an index and register offset.
        /// </summary>
        /// <returns>
        /// A ushort value representing the combined wordIndex and section to write the value to on the
        /// drive.
        /// </returns>
        public ushort DriveParamIndex() => ushort.MaxValue;

        /// <summary>   Executes the 'value changed' action. </summary>
        /// <param name="newValue"> The new value. </param> 
        protected virtual void OnValueChanged(string newValue)
        {
            foreach (var pair in m_fieldDictionary)
            {
                pair.Value.Refresh();
            }
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(newValue, null));
        }

        /// <summary>   Executes the 'write access changed' action. </summary>
        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }
        /// <summary>   Forwards a write access change of the enable feature register. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void EnableWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }
        /// <summary>   
        /// Reads and return the bit field represented by the index and section bit vector.
        /// </summary>
        /// <param name="wordIndex">    Index of the word. </param>
        /// <param name="section">      The section. </param>
        /// <returns>   An uint. </returns>
        /// <exception cref="IndexOutOfRangeException">Thrown when an Index Out of Range error condition
        /// occurs.</exception>
        public uint ReadField(ushort wordIndex, BitVector32.Section section)
        {
            ValidateWordIndex(wordIndex);
            var mask = ValidateMask(section);
            lock (m_valueLock)
            {
                uint value = 0;
                for (int i = 0, j = wordIndex * 4; j < m_value.Length && i < 4; i++, j++)
                    value |= (uint)m_value[j] << i * 8;

                var masked = (value & mask) >> section.Offset;
                return masked;
            }
        }
        /// <summary>   Does nothing; this register is not read from the drive. </summary>
        public void Refresh()
        {
        }
        /// <summary>   Load the default stored parameter setting. Not applicable for this object. </summary>
        public void ReloadDefault()
        {
        }
        /// <summary>   Attempts to get a field from the given key. </summary>
        /// <param name="key">      Key string identifying the field. </param>
        /// <param name="field">    [out] Fields. </param>
        /// <returns>   True if it succeeds, false if it fails. </returns>
        public bool TryGetField(string key, [NotNullWhen(true)] out IParamField field) => m_fieldDictionary.TryGetValue(key, out field);
        /// <summary>   
        /// Writes the given field value into the local register value. The given value will be shifted
        /// according to the given section. Section mask will be verified and an IndexOutOfRangeException
        /// will be thrown if the section mask is out of bounds for the full register.
        /// </summary>
        /// <param name="wordIndex">    Index of the word. </param>
        /// <param name="section">      The section. </param>
        /// <param name="value">        The value. </param>
        /// <exception cref="IndexOutOfRangeException">Thrown when an Index Out of Range error condition
        /// occurs.</exception>
        public void WriteField(ushort wordIndex, BitVector32.Section section, uint value)
        {
            ValidateWordIndex(wordIndex);
            var mask = BitConverter.GetBytes(ValidateMask(section));
            byte[] newValue;
            lock (m_valueLock)
            {
                newValue = new byte[m_value.Length];
                Array.Copy(m_value, newValue, m_value.Length);
                var bytes = BitConverter.GetBytes((uint)(value & section.Mask) << section.Offset);

                bool changed = false;
                for (int i = wordIndex * 4, j = 0; j < bytes.Length && i < newValue.Length; i++, j++)
                {
                    newValue[i] &= (byte)~mask[j];
                    newValue[i] |= bytes[j];

                    changed |= (newValue[i] != m_value[i]);
                }
                if (!changed)
                    return;
                m_value = newValue;
            }

            OnValueChanged(HexHelper.BufferToString(newValue, true, "0x"));
        }
        /// <summary>   Issues a request to set a specific value. </summary>
        /// <param name="value">    The value. </param>
        public void ValueSetRequest(string value) => Value = value;
        /// <summary>   Gets all fields in this parameter. </summary>
        /// <returns>   all fields. </returns>
        public IReadOnlyCollection<IParamField> GetAllFields() => (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;
        /// <summary>   Validate the word index. </summary>
        /// <exception cref="IndexOutOfRangeException"># Index Out of Range Exception</exception>
        /// <param name="wordindex">    The index of the word. </param>
        private void ValidateWordIndex(ushort wordindex)
        {
            // Input Actions register is only 1 word
            if (wordindex != 0)
            {
                throw new IndexOutOfRangeException("Word index must be 0");
            }
        }
        /// <summary>   Validate the mask. </summary>
        /// <exception cref="IndexOutOfRangeException"># Index Out of Range Exception</exception>
        /// <param name="section">  The section. </param>
        /// <returns>   An uint. </returns>
        private uint ValidateMask(BitVector32.Section section)
        {
            // check if section is outside register size
            // Get section from least significant bit to most significant bit
            long value = (long)section.Mask << section.Offset;

            // mask bits start at offset, so bits after (32 - offset) will be outside 32-bit boundary
            if ((ulong)value > uint.MaxValue)
            {
                throw new IndexOutOfRangeException("InputActionsBitFieldParam cannot cross the 32-bit boundary");
            }
            // check if a section of offset 30 with mask 1111 (i.e. 4 bits) out of range of the 4-byte, 32-bit register
            if (section.Offset + (int)Math.Log2(section.Mask + 1) > 32)
            {
                throw new IndexOutOfRangeException($"Field with mask 0x{section.Mask:X} and offset {section.Offset} " +
                                                   $"is outside bound of register with {4 / sizeof(ushort)} bytes");
            }
            return (uint)value;
        }
        /// <summary>   Populate register enabled. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterEnabled(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_enable, m_enableEnabled, "Enable");
            m_initializing = false;
        }
        /// <summary>   Populate register trigger. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterTrigger(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_trigger, m_triggerEnabled, "Trigger");
            m_initializing = false;
        }
        /// <summary>   Populate register node stop. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterNodeStop(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_nodeStop, m_nodeStopEnabled, "Node Stop");
            m_initializing = false;
        }
        /// <summary>   Populate register reset timer. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterResetTimer(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_resetTimer, m_resetTimerEnabled, "Timer Reset");
            m_initializing = false;
        }
        /// <summary>   Populate register attention. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterAttention(object sender, EventArgs e)
        {
            m_initializing = true;

            // Attn0 is always considered as the motor attention register
            // Attn1 is always considered as the commutation attention register

            // Customers can include either bit into either the commutation or motor attention groups
            CheckFeatureRegister(m_attn0, m_attn1, m_attn0Enabled, m_attn1Enabled, "Attention");
            m_initializing = false;
        }
        /// <summary>   Populate register at home. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterAtHome(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_atHome, m_atHomeEnabled, "Home Sensor");
            m_initializing = false;
        }
        /// <summary>   Populate register torque foldback. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterTorqueFoldback(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_posTorqueFoldback, m_negTorqueFoldback, m_posTorqueFoldbackEnabled, m_negTorqueFoldbackEnabled, "Torque Limiter");
            m_initializing = false;
        }
        /// <summary>   Populate register limit hit. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void PopulateRegisterLimitHit(object sender, EventArgs e)
        {
            m_initializing = true;
            CheckFeatureRegister(m_posLimitHit, m_negLimitHit, m_posLimitHitEnabled, m_negLimitHitEnabled, "Limit Sensor");
            m_initializing = false;
        }
        /// <summary>   Check feature register. </summary>
        /// <param name="featureReg">       The feature register. </param>
        /// <param name="featureEnabled">   The feature enabled. </param>
        /// <param name="key">              The key. </param>
        private void CheckFeatureRegister(IBitFieldParam featureReg, IParamField featureEnabled, string key)
        {
            var inputA = "Input A as";
            var inputB = "Input B as";
            // Read the hex value as an int
            var regValue = Convert.ToInt32(featureReg?.Value, 16);

            // Check if feature enabled && not 0, then make PositiveEdge the Input A ParamField selection
            if (featureEnabled is { Value: 1 } && ((INPUT_A_BIT == (regValue & INPUT_A_BIT))
                || (NOT_INPUT_A_BIT == (regValue & NOT_INPUT_A_BIT))))
            {
                m_fieldDictionary[inputA + " " + key].ValueSetRequest(1);
            }
            // Feature disabled or register bits don't have this feature selected, deselect just in case
            else if (!(featureEnabled is { Value: 1 }) || ((INPUT_A_BIT != (regValue & INPUT_A_BIT))
                     && (NOT_INPUT_A_BIT != (regValue & NOT_INPUT_A_BIT))))
            {
                m_fieldDictionary[inputA + " " + key].ValueSetRequest(0);
            }
            // Repeat for Input B
            if (featureEnabled is { Value: 1 } && ((INPUT_B_BIT == (regValue & INPUT_B_BIT))
                || (NOT_INPUT_B_BIT == (regValue & NOT_INPUT_B_BIT))))
            {
                m_fieldDictionary[inputB + " " + key].ValueSetRequest(1);
            }
            else if (!(featureEnabled is { Value: 1 }) || ((INPUT_B_BIT != (regValue & INPUT_B_BIT))
                     && (NOT_INPUT_B_BIT != (regValue & NOT_INPUT_B_BIT))))
            {
                m_fieldDictionary[inputB + " " + key].ValueSetRequest(0);
            }
        }
        /// <summary>   Check feature register. </summary>
        /// <param name="posFeatureReg">        The positive feature register. </param>
        /// <param name="negFeatureReg">        The negative feature register. </param>
        /// <param name="posFeatureEnabled">    The positive feature enabled. </param>
        /// <param name="negFeatureEnabled">    The negative feature enabled. </param>
        /// <param name="key">                  The key. </param>
        private void CheckFeatureRegister(IBitFieldParam posFeatureReg, IBitFieldParam negFeatureReg,
            IParamField posFeatureEnabled, IParamField negFeatureEnabled, string key)
        {
            var inputA = "Input A as";
            var inputB = "Input B as";
            // Read the hex value as an int
            var posRegValue = Convert.ToInt32(posFeatureReg?.Value, 16);
            var negRegValue = Convert.ToInt32(negFeatureReg?.Value, 16);

            // Check if any of these features are enabled && not 0, then make PositiveEdge the Input A ParamField selection
            if (posFeatureEnabled is { Value: 1 } && ((INPUT_A_BIT == (posRegValue & INPUT_A_BIT))
                || (NOT_INPUT_A_BIT == (posRegValue & NOT_INPUT_A_BIT)))
                || negFeatureEnabled is { Value: 1 } && ((INPUT_A_BIT == (negRegValue & INPUT_A_BIT))
                    || (NOT_INPUT_A_BIT == (negRegValue & NOT_INPUT_A_BIT))))
            {
                m_fieldDictionary[inputA + " " + key].ValueSetRequest(1);
            }
            // Features disabled or register bits don't have this feature selected, deselect just in case
            else if (!(posFeatureEnabled is { Value: 1 }) || ((INPUT_A_BIT != (posRegValue & INPUT_A_BIT))
                     && (NOT_INPUT_A_BIT != (posRegValue & NOT_INPUT_A_BIT))))
            {
                if (!(negFeatureEnabled is { Value: 1 }) || (INPUT_A_BIT != (negRegValue & INPUT_A_BIT))
                    && (NOT_INPUT_A_BIT != (negRegValue & NOT_INPUT_A_BIT)))
                {
                    m_fieldDictionary[inputA + " " + key].ValueSetRequest(0);
                }
            }
            // Repeat for Input B
            if (posFeatureEnabled is { Value: 1 } && ((INPUT_B_BIT == (posRegValue & INPUT_B_BIT))
                || (NOT_INPUT_B_BIT == (posRegValue & NOT_INPUT_B_BIT)))
                || negFeatureEnabled is { Value: 1 } && ((INPUT_B_BIT == (negRegValue & INPUT_B_BIT))
                    || (NOT_INPUT_B_BIT == (negRegValue & NOT_INPUT_B_BIT))))
            {
                m_fieldDictionary[inputB + " " + key].ValueSetRequest(1);
            }
            else if (!(posFeatureEnabled is { Value: 1 }) || ((INPUT_B_BIT != (posRegValue & INPUT_B_BIT))
                     && (NOT_INPUT_B_BIT != (posRegValue & NOT_INPUT_B_BIT))))
            {
                if (!(negFeatureEnabled is { Value: 1 }) || (INPUT_B_BIT != (negRegValue & INPUT_B_BIT))
                    && (NOT_INPUT_B_BIT != (negRegValue & NOT_INPUT_B_BIT)))
                {
                    m_fieldDictionary[inputB + " " + key].ValueSetRequest(0);
                }
            }
        }


        /// <summary>   Restore the Nvm Value. </summary>
        public void RestoreNvmValue()
        {
        }
    }
}
