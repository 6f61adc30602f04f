/*
 * Maintains a 4-byte virtual register whose bit fields record, for each drive feature, whether
 * input A or input B is assigned to it. The constructor builds the field table, finds each
 * feature's input-action parameter and its enable field in FeatureStateFlag1, subscribes to both,
 * and runs each handler once to seed the bits. Each handler sets m_initializing so WriteAccess
 * reports true, then CheckFeatureRegister decodes the source register and sets or clears the
 * matching "Input A as …" and "Input B as …" fields. Every access to the byte array is taken under
 * m_valueLock, and change events are raised only after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
	internal class InputActionsBitFieldParam : INodeBitFieldParam
	{
		/// <summary>
		/// Register image, read low byte first by ReadField. It is always replaced as a whole and
		/// never edited in place.
		/// </summary>
		private byte[] m_value;
		/// <summary>
		/// Guards every read and replacement of m_value. Neither write path raises its event while
		/// holding it.
		/// </summary>
		private readonly object m_valueLock = new object();
		/// <summary>
		/// Field name to ParamField, filled once in the constructor. CheckFeatureRegister looks
		/// fields up by composed names such as "Input A as Enable".
		/// </summary>
		private readonly IDictionary<string, IParamField> m_fieldDictionary = new Dictionary<string, IParamField>();

		public InputActionsBitFieldParam(IEnumerable<INodeParameterBase> parameters)
		{
			m_value = new byte[4];
			// Must finish before any handler below is called, because CheckFeatureRegister indexes
			// this dictionary. Dictionary.Add throws if two field definitions share a name.
			foreach (var field in new InputActionsFields().GetFields())
			{
				m_fieldDictionary.Add(field.Name, new ParamField(this, field.Name, field.WordIndex, field.Section, field.States, field.Visibility));
			}

			// A missing parameter leaves the member null, and every later use is null-conditional.
			// A parameter with the key that is not an IBitFieldParam makes the explicit cast throw
			// InvalidCastException.
			m_enable = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatEnable);
			m_trigger = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatTrigger);
			m_nodeStop = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatNodeStop);
			m_resetTimer = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatResetTimer);
			m_attn0 = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatAttn0);
			m_attn1 = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatAttn1);
			m_atHome = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatAtHome);
			m_posTorqueFoldback = (IBitFieldParam)parameters.FirstOrDefault( param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatPosTorqueFoldback );
			m_negTorqueFoldback = (IBitFieldParam)parameters.FirstOrDefault( param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatNegTorqueFoldback );
			m_posLimitHit = (IBitFieldParam)parameters.FirstOrDefault( param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatInPosLimit );
			m_negLimitHit = (IBitFieldParam)parameters.FirstOrDefault(param => param.ParamKey == sFndCLIWrapper.ParameterKeys.XpsFeatInNegLimit);
			IBitFieldParam
				enableFeature = (IBitFieldParam)parameters.FirstOrDefault( param => param.ParamKey == sFndCLIWrapper.ParameterKeys.OutputRegister ),
				triggerFeature = enableFeature; // The trigger feature is also enabled by OutputRegister
			// With no flag register the call is skipped, and a missing name makes TryGetField
			// return null. Either way the enable field stays null, which CheckFeatureRegister
			// treats as disabled.
			enableFeature?.TryGetField("EnableReq", out m_enableEnabled);
			triggerFeature?.TryGetField("Trigger", out m_triggerEnabled);
			enableFeature?.TryGetField("NodeStop", out m_nodeStopEnabled);
			enableFeature?.TryGetField("ResetTimer", out m_resetTimerEnabled);
			enableFeature?.TryGetField("XPSattn0", out m_attn0Enabled);
			enableFeature?.TryGetField("XPSattn1", out m_attn1Enabled);
			enableFeature?.TryGetField("TerminateHomeMove", out m_atHomeEnabled);
			enableFeature?.TryGetField("StartPosTrqFldBk", out m_posTorqueFoldbackEnabled );
			enableFeature?.TryGetField("StartNegTrqFldBk", out m_negTorqueFoldbackEnabled );
			enableFeature?.TryGetField("PosLimitHit", out m_posLimitHitEnabled );
			enableFeature?.TryGetField("NegLimitHit", out m_negLimitHitEnabled );

			// The input-action register and its enable field feed the same handler, so a change to
			// either recomputes that feature's A and B bits. The direct call seeds the bits from
			// values already loaded.
			m_enable?.ValueChanged.AddHandler(Enabled_ValueChanged);
			m_enable?.WriteAccessChanged.AddHandler(Enable_WriteAccessChanged);
			m_enableEnabled?.ValueChanged.AddHandler(Enabled_ValueChanged);
			Enabled_ValueChanged(this, EventArgs.Empty);

			m_trigger?.ValueChanged.AddHandler(Trigger_ValueChanged);
			m_triggerEnabled?.ValueChanged.AddHandler(Trigger_ValueChanged);
			Trigger_ValueChanged(this, EventArgs.Empty);

			m_nodeStop?.ValueChanged.AddHandler(NodeStop_ValueChanged);
			m_nodeStopEnabled?.ValueChanged.AddHandler(NodeStop_ValueChanged);
			NodeStop_ValueChanged(this, EventArgs.Empty);

			m_resetTimer?.ValueChanged.AddHandler(ResetTimer_ValueChanged);
			m_resetTimerEnabled?.ValueChanged.AddHandler(ResetTimer_ValueChanged);
			ResetTimer_ValueChanged(this, EventArgs.Empty);

			// Both attention registers share one pair of A/B fields, so all four sources drive one
			// handler.
			m_attn0?.ValueChanged.AddHandler(AttentionRegister_ValueChanged);
			m_attn1?.ValueChanged.AddHandler(AttentionRegister_ValueChanged);
			m_attn0Enabled?.ValueChanged.AddHandler(AttentionRegister_ValueChanged);
			m_attn1Enabled?.ValueChanged.AddHandler(AttentionRegister_ValueChanged);
			AttentionRegister_ValueChanged(this, EventArgs.Empty);

			m_atHome?.ValueChanged.AddHandler(AtHome_ValueChanged);
			m_atHomeEnabled?.ValueChanged.AddHandler(AtHome_ValueChanged);
			AtHome_ValueChanged(this, EventArgs.Empty);

			m_posTorqueFoldback?.ValueChanged.AddHandler( TrqFoldback_ValueChanged );
			m_negTorqueFoldback?.ValueChanged.AddHandler( TrqFoldback_ValueChanged );
			m_posTorqueFoldbackEnabled?.ValueChanged.AddHandler( TrqFoldback_ValueChanged );
			m_negTorqueFoldbackEnabled?.ValueChanged.AddHandler( TrqFoldback_ValueChanged );
			TrqFoldback_ValueChanged( this, EventArgs.Empty );

			m_posLimitHit?.ValueChanged.AddHandler( LimitHit_ValueChanged );
			m_negLimitHit?.ValueChanged.AddHandler( LimitHit_ValueChanged );
			m_posLimitHitEnabled?.ValueChanged.AddHandler( LimitHit_ValueChanged );
			m_negLimitHitEnabled?.ValueChanged.AddHandler( LimitHit_ValueChanged );
			LimitHit_ValueChanged( this, EventArgs.Empty );
		}

		/// <summary>
		/// On finalization, removes every handler the constructor added, then disposes both weak
		/// events.
		/// </summary>
		~InputActionsBitFieldParam()
		{
			m_enable?.ValueChanged.RemoveHandler(Enabled_ValueChanged);
			m_enable?.WriteAccessChanged.RemoveHandler(Enable_WriteAccessChanged);
			m_enableEnabled?.ValueChanged.RemoveHandler(Enabled_ValueChanged);

			m_trigger?.ValueChanged.RemoveHandler(Trigger_ValueChanged);
			m_triggerEnabled?.ValueChanged.RemoveHandler(Trigger_ValueChanged);

			m_nodeStop?.ValueChanged.RemoveHandler(NodeStop_ValueChanged);
			m_nodeStopEnabled?.ValueChanged.RemoveHandler(NodeStop_ValueChanged);

			m_resetTimer?.ValueChanged.RemoveHandler(ResetTimer_ValueChanged);
			m_resetTimerEnabled?.ValueChanged.RemoveHandler(ResetTimer_ValueChanged);

			m_attn0?.ValueChanged.RemoveHandler(AttentionRegister_ValueChanged);
			m_attn1?.ValueChanged.RemoveHandler(AttentionRegister_ValueChanged);
			m_attn0Enabled?.ValueChanged.RemoveHandler(AttentionRegister_ValueChanged);
			m_attn1Enabled?.ValueChanged.RemoveHandler(AttentionRegister_ValueChanged);

			m_atHome?.ValueChanged.RemoveHandler(AtHome_ValueChanged);
			m_atHomeEnabled?.ValueChanged.RemoveHandler(AtHome_ValueChanged);

			m_posTorqueFoldback?.ValueChanged.RemoveHandler( TrqFoldback_ValueChanged );
			m_negTorqueFoldback?.ValueChanged.RemoveHandler( TrqFoldback_ValueChanged );
			m_posTorqueFoldbackEnabled?.ValueChanged.RemoveHandler( TrqFoldback_ValueChanged );
			m_negTorqueFoldbackEnabled?.ValueChanged.RemoveHandler( TrqFoldback_ValueChanged );

			m_posLimitHit?.ValueChanged.RemoveHandler( LimitHit_ValueChanged );
			m_negLimitHit?.ValueChanged.RemoveHandler( LimitHit_ValueChanged );
			m_posLimitHitEnabled?.ValueChanged.RemoveHandler( LimitHit_ValueChanged );
			m_negLimitHitEnabled?.ValueChanged.RemoveHandler( LimitHit_ValueChanged );

			m_valueChanged.Dispose();
			m_writeAccessChanged.Dispose();
		}

		#region IParameterBase

		private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();

		public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged;

		/// <summary>
		/// Each field's Refresh runs before subscribers of the register's own ValueChanged are
		/// told.
		/// </summary>
		protected virtual void OnValueChanged(byte[] newValue)
		{
			foreach (var kvp in m_fieldDictionary)
				kvp.Value.Refresh();

			m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue, null));
		}

		public byte[] ValueRaw
		{
			get
			{
				lock (m_valueLock)
				{
					// Returns a copy, so callers never hold the stored array.
					return m_value.ToArray();
				}
			}
			private set
			{
				// Outside the handlers' initialization window, this follows the enable parameter's
				// WriteAccess. A request made while that is read-only or absent is dropped with no
				// error and no event.
				if (!WriteAccess)
					return; // Refuse to write when read-only

				lock (m_valueLock) {
					// Pads a short input with zeros or truncates a long one, e.g. {0x40} becomes
					// {0x40,0,0,0}.
					Array.Resize(ref value, (int)Size);

					if (m_value.SequenceEqual(value)) // Nothing changed
						return;

					m_value = value;
				}

				// Raised outside the lock with a fresh copy of the stored bytes.
				OnValueChanged(ValueRaw);
			}
		}

		/// <summary>
		/// Goes through the private setter, so its WriteAccess check, resizing and equality test
		/// all apply.
		/// </summary>
		public void ValueSetRequest(byte[] value)
		{
			this.ValueRaw = value;
		}

		public byte[] ValueValidate(byte[] value)
		{
			// Make sure the value is the correct size
			Array.Resize(ref value, (int)Size);

			// No other validity checks to run
			return value;
		}

		private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

		public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

		protected virtual void OnWriteAccessChanged()
		{
			m_writeAccessChanged.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// WriteAccess follows the enable register, so its change is forwarded as this register's.
		/// </summary>
		private void Enable_WriteAccessChanged(object sender, EventArgs e)
		{
			OnWriteAccessChanged();
		}

		public bool WriteAccess
		{
			get
			{
				// Always allow write access when initializing the values for display in the UI
				if (m_initializing)
				{
					return true;
				}

				// If the enable register doesn't exist then there is no write access.
				return m_enable?.WriteAccess ?? false;
			}
		}

		public void Refresh()
		{
			// All of the fields in this register are read from the drive when the applicable parameters are read
		}

		/// <summary>
		/// True if anyone listens to the register itself or to any single field.
		/// </summary>
		public bool HasValueWatchers => ValueChanged.HasHandlers || m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers);

		public string Description => "InputActions";

		public sFndCLIWrapper.ParameterKeys ParamKey => sFndCLIWrapper.ParameterKeys.InputActions;

		public sFndCLIWrapper.ParamGroups ParamGroup => sFndCLIWrapper.ParamGroups.IOInfo;

		public sFndCLIWrapper.ParamTypes ParamType => sFndCLIWrapper.ParamTypes.NonVolatile;

		public uint Size => 4;

		public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => sFndCLIWrapper.cliNodeAccessLevel.READ_ONLY;

		public bool NonVolatile => true;

		public bool WriteNonVolatile { get; set; }

		public sFndCLIWrapper.cliUnitTypes CliUnitTypes => sFndCLIWrapper.cliUnitTypes.NO_UNIT;

		public ushort DriveParamIndex() => ushort.MaxValue;

		/// <summary>
		/// Always throws; this register has no default to reload.
		/// </summary>
		public void ReloadDefault()
		{
			throw new NotSupportedException();
		}

		public void RestoreNvmValue()
		{
			// All of the parameters that affect this are loaded after connecting to the drive
		}

		public bool TryGetField(string key, [NotNullWhen(true)] out IParamField? field) => m_fieldDictionary.TryGetValue(key, out field);

		/// <summary>
		/// Rebuilds the 32-bit word from m_value low byte first, then masks and shifts it down.
		/// Example: mask 1 at offset 7 with bytes {0x80,0,0,0} gives 0x80 &amp; 0x80 = 0x80, and
		/// shifting right by 7 gives 1.
		/// </summary>
		public uint ReadField(ushort wordIndex, BitVector32.Section section)
		{
			ValidateWordIndex(wordIndex);

			var mask = ValidateMask(section);

			// Thread-safe read of all four bytes stored in the 32-bit word
			lock (m_valueLock)
			{
				uint readValue = 0;
				// The loop stops at the array end, so any missing bytes read as zero. With the
				// word index fixed at 0, it reads bytes 0 to 3.
				for (int i = 0, l = wordIndex * 4; l < m_value.Length && i < 4; ++i, ++l)
				{
					readValue |= ((uint)m_value[l]) << i * 8;
				}

				// Return the masked and shifted value at the correct location
				return (readValue & mask) >> section.Offset;
			}
		}

		/// <summary>
		/// Read-modify-write of one section. It copies the current bytes, clears the section's bits
		/// and ORs in the new ones, then stores and announces the copy only if some byte changed.
		/// WriteAccess is not consulted here.
		/// </summary>
		public void WriteField(ushort wordIndex, BitVector32.Section section, uint value)
		{
			ValidateWordIndex(wordIndex);

			var maskBytes = BitConverter.GetBytes(ValidateMask(section));
			byte[] newValueRaw;

			// Extra scope to minimize use of the original field m_value, assuring that it does not get used
			// 'in transit'
			lock (m_valueLock)
			{
				newValueRaw = m_value.ToArray();

				// Bits of value wider than the section are dropped before shifting. Example: value
				// 3 into mask 1 at offset 6 gives (3 & 1) << 6 = 0x40.
				var maskedValue = (value & section.Mask) << section.Offset;
				var maskedValueBytes = BitConverter.GetBytes(maskedValue);

				bool dirty = false;

				// There should only ever be one word index, but to be safe we are including word-index logic.
				for (int byteIndex = wordIndex * 4, i = 0; i < maskedValueBytes.Length & byteIndex < newValueRaw.Length; ++byteIndex, ++i)
				{
					// Clearing first means writing 0 removes a set bit rather than only adding
					// bits.
					newValueRaw[byteIndex] &= (byte)~maskBytes[i];
					newValueRaw[byteIndex] |= maskedValueBytes[i];
					// Compares with the untouched m_value, so dirty means a byte really differs
					// from what was stored.
					dirty |= newValueRaw[byteIndex] != m_value[byteIndex];
				}

				// Writing a bit with the value it already has, e.g. 1 over 1, raises no event.
				if (!dirty)
				{
					return;
				}

				m_value = newValueRaw;
			}

			// newValueRaw is now the stored array itself, not a copy.
			OnValueChanged(newValueRaw);
		}

		public IReadOnlyCollection<IParamField> GetAllFields() => (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;

		/// <summary>
		/// Word 0 is the only word in this 4-byte register; any other index throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		static void ValidateWordIndex(ushort wordindex)
		{
			if (wordindex != 0)
			{
				throw new ArgumentOutOfRangeException(nameof(wordindex), "Word index must be 0");
			}
		}

		/// <summary>
		/// Returns the section mask shifted into place, rejecting sections that reach past bit 31.
		/// The shift is done in long so the overflow can be detected instead of wrapping.
		/// </summary>
		static uint ValidateMask(BitVector32.Section section)
		{
			// Check for overlap between the 32-bit boundary
			var maskL = (long)section.Mask << section.Offset;
			// Example: mask 0xFF at offset 28 gives 0xFF0000000, which is above 0xFFFFFFFF, so
			// this throws.
			if (maskL > uint.MaxValue)
			{
				throw new ArgumentOutOfRangeException(nameof(maskL), $"{nameof(InputActionsBitFieldParam)} cannot cross the 32-bit boundary");
			}

			// Check that the mask and offset are in the correct register
			var lowestNeededSpace = section.Offset + (int)Math.Log2(section.Mask + 1);
			// For a mask of n set bits, Log2(mask + 1) is n, so this is the bit just past the
			// field. Example: mask 0x3 at offset 30 gives 30 + 2 = 32, which passes.
			if (lowestNeededSpace > 32)
			{
				throw new ArgumentOutOfRangeException($"Field with mask 0x{section.Mask:X} and offset {section.Offset} " +
				                                      $"is outside bound of register with {2} bytes");
			}

			// The first check guarantees maskL fits in a uint here.
			return (uint)maskL;
		}

		#endregion IParameterBase

		#region Parameter Interdependency

		// This class handles the link between the Param_InputActionEnable, Param_InputAction<feature>,
		// and Param_FeatureStateFlag1.

		bool m_initializing;

		// Parameters
		readonly IBitFieldParam m_enable;
		/// <summary>
		/// Like m_enable, each of these is null when the constructor found no parameter with the
		/// matching key.
		/// </summary>
		readonly IBitFieldParam m_trigger;
		readonly IBitFieldParam m_nodeStop;
		readonly IBitFieldParam m_resetTimer;
		readonly IBitFieldParam m_attn0;
		readonly IBitFieldParam m_attn1;
		readonly IBitFieldParam m_atHome;
		readonly IBitFieldParam m_posTorqueFoldback;
		readonly IBitFieldParam m_negTorqueFoldback;
		readonly IBitFieldParam m_posLimitHit;
		readonly IBitFieldParam m_negLimitHit;

		/// <summary>
		/// Bits tested in each input-action register: 0x40 marks input A and 0x80 marks input B.
		/// </summary>
		const uint INPUT_A_BIT = 0x40;
		const uint INPUT_B_BIT = 0x80;
		/// <summary>
		/// The A and B bits shifted up by two, giving 0x100 and 0x200. Either form of a bit counts
		/// as the feature using that input.
		/// </summary>
		const long NOT_INPUT_A_BIT = INPUT_A_BIT << 2;
		const long NOT_INPUT_B_BIT = INPUT_B_BIT << 2;

		// Params from the Param_FeatureStateFlag1 register
		readonly IParamField m_enableEnabled;
		/// <summary>
		/// Any of these is null when FeatureStateFlag1 is missing or lacks the named field.
		/// </summary>
		readonly IParamField m_triggerEnabled;
		readonly IParamField m_nodeStopEnabled;
		readonly IParamField m_resetTimerEnabled;
		readonly IParamField m_attn0Enabled;
		readonly IParamField m_attn1Enabled;
		readonly IParamField m_atHomeEnabled;
		readonly IParamField m_posTorqueFoldbackEnabled;
		readonly IParamField m_negTorqueFoldbackEnabled;
		readonly IParamField m_posLimitHitEnabled;
		readonly IParamField m_negLimitHitEnabled;

		/// <summary>
		/// Every handler sets m_initializing so WriteAccess reports true while the fields are
		/// written, then clears it. The sender and event data are ignored.
		/// </summary>
		private void Enabled_ValueChanged(object sender, EventArgs e)
		{
			m_initializing = true;
			CheckFeatureRegister(m_enable, m_enableEnabled, "Enable");
			m_initializing = false;
		}

		private void Trigger_ValueChanged(object sender, EventArgs e)
		{
			m_initializing = true;
			CheckFeatureRegister(m_trigger, m_triggerEnabled, "Trigger");
			m_initializing = false;
		}

		private void NodeStop_ValueChanged(object sender, EventArgs e)
		{
			m_initializing = true;
			CheckFeatureRegister(m_nodeStop, m_nodeStopEnabled, "Node Stop");
			m_initializing = false;
		}

		private void ResetTimer_ValueChanged(object sender, EventArgs e)
		{
			m_initializing = true;
			CheckFeatureRegister(m_resetTimer, m_resetTimerEnabled, "Timer Reset");
			m_initializing = false;
		}

		private void AttentionRegister_ValueChanged(object sender, EventArgs e)
		{
			m_initializing = true;
			CheckFeatureRegister(m_attn0, m_attn1, m_attn0Enabled, m_attn1Enabled, "Attention");
			m_initializing = false;
		}

		private void AtHome_ValueChanged(object sender, EventArgs e)
		{
			m_initializing = true;
			CheckFeatureRegister(m_atHome, m_atHomeEnabled, "Home Sensor");
			m_initializing = false;
		}

		private void TrqFoldback_ValueChanged( object sender, EventArgs e )
		{
			m_initializing = true;
			CheckFeatureRegister( m_posTorqueFoldback, m_negTorqueFoldback, m_posTorqueFoldbackEnabled, m_negTorqueFoldbackEnabled, "Torque Limiter" );
			m_initializing = false;
		}

		private void LimitHit_ValueChanged( object sender, EventArgs e )
		{
			m_initializing = true;
			CheckFeatureRegister( m_posLimitHit, m_negLimitHit, m_posLimitHitEnabled, m_negLimitHitEnabled, "Limit Sensor" );
			m_initializing = false;
		}

		// Set/unset bits in the Input A as/Input B as fields, based on
		// whether the given param is enabled/disabled and either the A or B bit is set/unset
		private void CheckFeatureRegister(IBitFieldParam featureReg, IParamField featureEnabled, string key)
		{
			// Field names are built as prefix, space, key, e.g. "Input B as Home Sensor". A key
			// with no such field makes the dictionary indexer throw KeyNotFoundException.
			const string input_aKey = "Input A as", input_bKey = "Input B as";
			var featureRegValue = 0;

			// A missing register leaves the value at 0, so both bits end up cleared.
			if (featureReg != null)
			{
				byte[] byteValues = featureReg.ValueRaw;
				// Pads or truncates the raw bytes to exactly 4, so ToInt32 always gets a full
				// word.
				Array.Resize(ref byteValues, 4);
				featureRegValue = BitConverter.ToInt32(byteValues);
			}

			// The else-if is this test negated, so one branch always runs and the field is
			// rewritten every time. Example: enable 1 with register 0x100 sets A to 1 and B to 0.
			// A null enable field never equals 1, so it clears both.
			if (featureEnabled?.Value == 1 && ((featureRegValue & INPUT_A_BIT) == INPUT_A_BIT ||
			                                  (featureRegValue & NOT_INPUT_A_BIT) == NOT_INPUT_A_BIT))
			{
				// Set the A bit
				m_fieldDictionary[input_aKey + " " + key].ValueSetRequest(1);
			}
			else if (!(featureEnabled?.Value == 1 && ((featureRegValue & INPUT_A_BIT) == INPUT_A_BIT ||
			                                          (featureRegValue & NOT_INPUT_A_BIT) == NOT_INPUT_A_BIT)))
			{
				// Unset the A bit
				m_fieldDictionary[input_aKey + " " + key].ValueSetRequest(0);
			}

			if (featureEnabled?.Value == 1 && ((featureRegValue & INPUT_B_BIT) == INPUT_B_BIT ||
			                                  (featureRegValue & NOT_INPUT_B_BIT) == NOT_INPUT_B_BIT))
			{
				// Set the B bit
				m_fieldDictionary[input_bKey + " " + key].ValueSetRequest(1);
			}
			else if (!(featureEnabled?.Value == 1 && ((featureRegValue & INPUT_B_BIT) == INPUT_B_BIT ||
			                                          (featureRegValue & NOT_INPUT_B_BIT) == NOT_INPUT_B_BIT)))
			{
				// Unset the B bit
				m_fieldDictionary[input_bKey + " " + key].ValueSetRequest(0);
			}
		}

		/// <summary>
		/// Same rule as the single-register overload, but a bit is set when either side is enabled
		/// and uses that input. Example: positive enabled with 0x80 and negative disabled with 0x40
		/// give A = 0 and B = 1.
		/// </summary>
		private void CheckFeatureRegister(IBitFieldParam posFeatureReg, IBitFieldParam negFeatureReg, IParamField posFeatureEnabled, IParamField negFeatureEnabled, string key )
		{
			const string input_aKey = "Input A as", input_bKey = "Input B as";
			var posFeatureRegValue = 0;

			if (posFeatureReg != null)
			{
				byte[] byteValues = posFeatureReg.ValueRaw;
				Array.Resize(ref byteValues, 4);
				posFeatureRegValue = BitConverter.ToInt32(byteValues);
			}

			var negFeatureRegValue = 0;
			if (negFeatureReg != null)
			{
				byte[] byteValues = negFeatureReg.ValueRaw;
				Array.Resize(ref byteValues, 4);
				negFeatureRegValue = BitConverter.ToInt32(byteValues);
			}

			// && binds tighter than ||, so each side's enable test pairs with its own register
			// bits. The else-if is the exact negation, so the A field is always rewritten.
			if (posFeatureEnabled?.Value == 1 && ((posFeatureRegValue & INPUT_A_BIT) == INPUT_A_BIT || (posFeatureRegValue & NOT_INPUT_A_BIT) == NOT_INPUT_A_BIT) ||
				negFeatureEnabled?.Value == 1 && ((negFeatureRegValue & INPUT_A_BIT) == INPUT_A_BIT || (negFeatureRegValue & NOT_INPUT_A_BIT) == NOT_INPUT_A_BIT))
			{
				// Set the A bit
				m_fieldDictionary[input_aKey + " " + key].ValueSetRequest(1);
			}
			else if ( !( posFeatureEnabled?.Value == 1 && ( ( posFeatureRegValue & INPUT_A_BIT ) == INPUT_A_BIT || ( posFeatureRegValue & NOT_INPUT_A_BIT ) == NOT_INPUT_A_BIT ) ) && 
					  !( negFeatureEnabled?.Value == 1 && ( ( negFeatureRegValue & INPUT_A_BIT ) == INPUT_A_BIT || ( negFeatureRegValue & NOT_INPUT_A_BIT ) == NOT_INPUT_A_BIT ) ) )
			{
				// Unset the A bit
				m_fieldDictionary[input_aKey + " " + key].ValueSetRequest(0);
			}

			if ( posFeatureEnabled?.Value == 1 && ( ( posFeatureRegValue & INPUT_B_BIT ) == INPUT_B_BIT || ( posFeatureRegValue & NOT_INPUT_B_BIT ) == NOT_INPUT_B_BIT ) ||
				negFeatureEnabled?.Value == 1 && ( ( negFeatureRegValue & INPUT_B_BIT ) == INPUT_B_BIT || ( negFeatureRegValue & NOT_INPUT_B_BIT ) == NOT_INPUT_B_BIT ) )
			{
				// Set the B bit
				m_fieldDictionary[ input_bKey + " " + key ].ValueSetRequest( 1 );
			}
			else if ( !( posFeatureEnabled?.Value == 1 && ( ( posFeatureRegValue & INPUT_B_BIT ) == INPUT_B_BIT || ( posFeatureRegValue & NOT_INPUT_B_BIT ) == NOT_INPUT_B_BIT ) ) &&
				!( negFeatureEnabled?.Value == 1 && ( ( negFeatureRegValue & INPUT_B_BIT ) == INPUT_B_BIT || ( negFeatureRegValue & NOT_INPUT_B_BIT ) == NOT_INPUT_B_BIT ) ) )
			{
				// Unset the B bit
				m_fieldDictionary[input_bKey + " " + key].ValueSetRequest(0);
			}
		}

		#endregion Parameter Interdependency
	}
}
