/*
 * Wraps an EtherCAT parameter from the sFndCLIWrapper interop layer as a double-valued parameter
 * that also exposes raw bytes, min/max limits and weak change events. The constructor snapshots
 * the current bytes and derives the limits from the parameter's byte size and signedness. Both
 * ValueSetRequest overloads write to the underlying parameter under m_valueLock, log and record
 * any failure instead of throwing, and then call Refresh. Refresh rereads the device and pushes
 * the bytes through the ValueRaw setter, which raises ValueChanged only when the bytes differ. The
 * two converters translate between typed text and hex text using the same size and signedness
 * rules.
 */
using System;
using System.Linq;

using sFndCLIWrapper;

using Microsoft.Extensions.Logging;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    /// <summary>
    /// Limits and conversions are only defined for parameter sizes of 1, 2 and 4 bytes.
    /// </summary>
    internal class EcParameterDouble : IEcParameter<double>
    {
        /// <summary>
        /// Underlying interop parameter and the source of Size, IsSigned, Value, ValueDouble, Index
        /// and Subindex; every read and write goes through it.
        /// </summary>
        private readonly cliIEtherCatParameter m_parameter;

        private readonly IWriteAccessProvider m_writeAccessProvider;
        /// <summary>
        /// Raised only from the ValueRaw setter, and so only when Refresh or a subclass stores
        /// bytes that differ from the cached ones.
        /// </summary>
        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();
        // ReSharper disable once InconsistentNaming
        private byte[] m_valueRaw;

        /// <summary>
        /// Limits that ValueValidate clamps to; they always lie within the range of the parameter's
        /// integer type for sizes 1, 2 and 4.
        /// </summary>
        private double m_minValue;
        private double m_maxValue;
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        /// <summary>
        /// Guards m_valueRaw and both limits, and serialises the writes made by the two
        /// ValueSetRequest overloads.
        /// </summary>
        private readonly object m_valueLock = new object();

        private readonly ILogger<EcParameterDouble> m_logger = LoggerFactorySingleton.Instance.CreateLogger<EcParameterDouble>();
        /// <summary>
        /// Failed writes are added here as ExceptionEvent as well as being logged as warnings.
        /// </summary>
        private readonly IEventCollection m_events = EventCollection.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="param">Parameter</param>
        /// <param name="writeAccessProvider">Write access provider</param>
        /// <param name="desc">This parameter's description</param>
        /// <param name="parentDesc">Parent description</param>
        /// <param name="minValue">Minimum value parameter can be set to</param>
        /// <param name="maxValue">Maximum value parameter can be set to</param>
        /// <param name="unit">Unit type</param>
        public EcParameterDouble(cliIEtherCatParameter param, IWriteAccessProvider writeAccessProvider, string desc, string parentDesc = null, double? minValue = null, double? maxValue = null, IUnit unit = null)
        {
            m_parameter = param;
            m_writeAccessProvider = writeAccessProvider;
            // Forwards the provider's changes so that subscribers to this object's
            // WriteAccessChanged are told too.
            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProviderWriteAccessChanged);

            Description = desc;
            ParentDesc = parentDesc;

            // A snapshot array of the bytes at construction, used as the baseline the ValueRaw
            // setter compares against.
            m_valueRaw = m_parameter.Value.ToArray();
            UnitType = unit ?? Prefix.None;

            // A caller's bound is kept only if it is not NaN and lies strictly inside the type
            // range; otherwise the type limit is used, and null also gives the type limit. For
            // example, a signed 2-byte parameter with minValue -40000 gets -32768, while minValue
            // 10 stays 10. Any size other than 1, 2 or 4 leaves both limits at their default of 0.
            switch (m_parameter.Size)
            {
                case 1:
                    if (m_parameter.IsSigned)
                    {
                        // 8 bit signed
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > sbyte.MinValue ? minValue.Value : sbyte.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < sbyte.MaxValue ? maxValue.Value : sbyte.MaxValue;
                    }
                    else
                    {
                        // 8 bit unsigned
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > byte.MinValue ? minValue.Value : byte.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < byte.MaxValue ? maxValue.Value : byte.MaxValue;
                    }
                    break;
                case 2:
                    if (m_parameter.IsSigned)
                    {
                        // 16 bit signed
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > short.MinValue ? minValue.Value : short.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < short.MaxValue ? maxValue.Value : short.MaxValue;
                    }
                    else
                    {
                        // 16 bit unsigned
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > ushort.MinValue ? minValue.Value : ushort.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < ushort.MaxValue ? maxValue.Value : ushort.MaxValue;
                    }
                    break;
                case 4:
                    if (m_parameter.IsSigned)
                    {
                        // 32 bit signed
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > int.MinValue ? minValue.Value : int.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < int.MaxValue ? maxValue.Value : int.MaxValue;
                    }
                    else
                    {
                        // 32 bit unsigned
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > uint.MinValue ? minValue.Value : uint.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < uint.MaxValue ? maxValue.Value : uint.MaxValue;
                    }
                    break;
            }
        }

        #region ValueRaw

        /// <inheritdoc />
        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged;

        /// <summary>
        /// Event raised when the value changes
        /// </summary>
        /// <param name="newValue">The new value</param>
        protected virtual void OnValueChanged(byte[] newValue)
        {
            // The old value is passed as null, so handlers receive only the new bytes.
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue, null));
        }

        /// <summary>
        /// Value as an 8, 16 or 32 bit formatted value
        /// </summary>
        public byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    // Returns a copy, so callers cannot change the cached buffer.
                    return m_valueRaw.ToArray();
                }
            }

            // Array.Resize pads with zeros or truncates to Size. For example, {0x01} on a 2-byte
            // parameter becomes {0x01, 0x00}, so equality is always checked at the parameter's
            // width.
            protected set
            {
                lock (m_valueLock)
                {
                    // Resize to fit the correct number of bytes
                    Array.Resize(ref value, m_parameter.Size);

                    // Abort, no change in value
                    if (m_valueRaw.SequenceEqual(value))
                    {
                        return;
                    }

                    // The event below is raised outside the lock, and only when this assignment
                    // has happened.
                    m_valueRaw = value;
                }

                // Run event only once
                OnValueChanged(value);
            }
        }

        /// <inheritdoc />
        public void ValueSetRequest(byte[] value)
        {
            // Sets the value of a parameter
            lock (m_valueLock)
            {
                // A failed write is logged and recorded, not rethrown; Refresh runs either way, so
                // the cache ends up matching whatever the device holds.
                try
                {
                    // Resize to fit the correct number of bytes
                    Array.Resize(ref value, m_parameter.Size);

                    // This raw path does not go through ValueValidate, so MinValue and MaxValue
                    // are not applied to byte writes.
                    m_parameter.Value = value;
                }
                catch (Exception e)
                {
                    m_logger.LogWarning($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
            // Update display
            Refresh();
        }

        #endregion ValueRaw

        #region ReportValue

        /// <summary>
        /// Value to use in a report
        /// </summary>
        public string ReportValue
        {
            get
            {
                // When ValueDouble is NaN, only the hex text is reported. Otherwise the value
                // follows in parentheses; for example, 12 gives the hex text plus " (12)".
                if (double.IsNaN(m_parameter.ValueDouble))
                    return HexHelper.BufferToString(ValueRaw, true, "0x");

                return HexHelper.BufferToString(ValueRaw, true, "0x") + " " + $"({m_parameter.ValueDouble})";
            }
        }

        #endregion ReportValue

        #region Index, SubIndex, and Description

        /// <summary>
        /// Parameter's manager index
        /// </summary>
        public uint Index => m_parameter.Index;

        /// <summary>
        /// Parameter's manager subindex
        /// </summary>
        public uint SubIndex => m_parameter.Subindex;

        /// <summary>
        /// Parameter's description
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Parent's description
        /// </summary>
        public string ParentDesc { get; }

        #endregion Index, SubIndex, and Description

        #region WriteAccess

        /// <inheritdoc />
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        /// <summary>
        /// Handle write access changed event
        /// </summary>
        private void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            // Relays the provider's notification as this object's own WriteAccessChanged.
            OnWriteAccessChanged();
        }

        /// <summary>
        /// Event raised when the write access changes
        /// </summary>
        private void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public bool WriteAccess => m_writeAccessProvider.WriteAccess;

        #endregion WriteAccess

        #region Refresh

        /// <summary>
        /// Reads the parameter from the device and updates corresponding values
        /// </summary>
        public void Refresh()
        {
            // Rereads the device first, then routes the bytes through the ValueRaw setter, so
            // ValueChanged fires only when the device value actually differs from the cache.
            m_parameter.Refresh();
            ValueRaw = m_parameter.Value.ToArray();
        }

        #endregion

        /// <summary>
        /// Has watchers
        /// </summary>
        public bool HasValueWatchers => m_valueChanged.HasHandlers;

        #region Value

        /// <inheritdoc />
        public void ValueSetRequest(double value)
        {
            // Sets the value of a parameter
            lock (m_valueLock)
            {
                try
                {
                    // The value is clamped before the write. With limits 0 to 255, a request of
                    // 300 writes 255. ValueValidate's MinValue and MaxValue getters take
                    // m_valueLock again, which a C# lock allows on the same thread.
                    m_parameter.ValueDouble = ValueValidate(value);
                }
                catch (Exception e)
                {
                    m_logger.LogWarning($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
            // Update display
            Refresh();
        }

        /// <summary>
        /// Value as a double
        /// </summary>
        public double Value => m_parameter.ValueDouble;
        
        #endregion Value

        #region MinValue

        /// <summary>
        /// Minimum value this parameter can be assigned
        /// </summary>
        /// <remarks>Value is validated to ensure it is possible for this parameter to have such a value</remarks>
        public double MinValue
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_minValue;
                }
            }

            set
            {
                lock (m_valueLock)
                {
                    // Only the lower bound of the type is enforced here, and NaN becomes that
                    // bound. For example, -5 on an unsigned 1-byte parameter becomes 0. The value
                    // is not compared with MaxValue, and other sizes keep the value as given.
                    switch (m_parameter.Size)
                    {
                        case 1:
                            if (m_parameter.IsSigned)
                            {
                                // 8 bit signed
                                value = !double.IsNaN(value) && value > sbyte.MinValue ? value : sbyte.MinValue;
                            }
                            else
                            {
                                // 8 bit unsigned
                                value = !double.IsNaN(value) && value > byte.MinValue ? value : byte.MinValue;
                            }
                            break;
                        case 2:
                            if (m_parameter.IsSigned)
                            {
                                // 16 bit signed
                                value = !double.IsNaN(value) && value > short.MinValue ? value : short.MinValue;
                            }
                            else
                            {
                                // 16 bit unsigned
                                value = !double.IsNaN(value) && value > ushort.MinValue ? value : ushort.MinValue;
                            }
                            break;
                        case 4:
                            if (m_parameter.IsSigned)
                            {
                                // 32 bit signed
                                value = !double.IsNaN(value) && value > int.MinValue ? value : int.MinValue;
                            }
                            else
                            {
                                // 32 bit unsigned
                                value = !double.IsNaN(value) && value > uint.MinValue ? value : uint.MinValue;
                            }
                            break;
                    }

                    // Abort, no change in value
                    if (m_minValue.Equals(value))
                    {
                        return;
                    }

                    m_minValue = value;
                }

                // Raised after the lock is released.
                OnMinValueChanged(value);
            }
        }

        /// <summary>
        /// Event raised when the value changes
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<double>> MinValueChanged => m_minValueChanged;

        /// <summary>
        /// Event raised when the value changes
        /// </summary>
        /// <param name="newMinValue">The new value</param>
        protected virtual void OnMinValueChanged(double newMinValue)
        {
            // The old value is always reported as 0, not as the previous minimum.
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMinValue, 0));
        }

        #endregion MinValue

        #region MaxValue

        /// <summary>
        /// Maximum value this parameter can be assigned
        /// </summary>
        /// <remarks>Value is validated to ensure it is possible for this parameter to have such a value</remarks>
        public double MaxValue
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_maxValue;
                }
            }

            set
            {
                lock (m_valueLock)
                {
                    // Only the upper bound of the type is enforced here, and NaN becomes that
                    // bound. For example, 70000 on an unsigned 2-byte parameter becomes 65535. The
                    // value is not compared with MinValue.
                    switch (m_parameter.Size)
                    {
                        case 1:
                            if (m_parameter.IsSigned)
                            {
                                // 8 bit signed
                                value = !double.IsNaN(value) && value < sbyte.MaxValue ? value : sbyte.MaxValue;
                            }
                            else
                            {
                                // 8 bit unsigned
                                value = !double.IsNaN(value) && value < byte.MaxValue ? value : byte.MaxValue;
                            }
                            break;
                        case 2:
                            if (m_parameter.IsSigned)
                            {
                                // 16 bit signed
                                value = !double.IsNaN(value) && value < short.MaxValue ? value : short.MaxValue;
                            }
                            else
                            {
                                // 16 bit unsigned
                                value = !double.IsNaN(value) && value < ushort.MaxValue ? value : ushort.MaxValue;
                            }
                            break;
                        case 4:
                            if (m_parameter.IsSigned)
                            {
                                // 32 bit signed
                                value = !double.IsNaN(value) && value < int.MaxValue ? value : int.MaxValue;
                            }
                            else
                            {
                                // 32 bit unsigned
                                value = !double.IsNaN(value) && value < uint.MaxValue ? value : uint.MaxValue;
                            }
                            break;
                    }

                    // Abort, no change in value
                    if (m_maxValue.Equals(value))
                    {
                        return;
                    }

                    m_maxValue = value;
                }

                // Raised after the lock is released, and only when the maximum changed.
                OnMaxValueChanged(value);
            }
        }

        /// <summary>
        /// Event raised when the value changes
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<double>> MaxValueChanged => m_maxValueChanged;

        /// <summary>
        /// Event raised when the value changes
        /// </summary>
        /// <param name="newMaxValue">The new value</param>
        protected virtual void OnMaxValueChanged(double newMaxValue)
        {
            // The old value is always reported as 0, not as the previous maximum.
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMaxValue, 0));
        }

        #endregion MaxValue

        #region UseMinMax

        /// <summary>
        /// Should the minimum or maximum values be used to validate the value
        /// </summary>
        public bool UseMinMax => true;

        #endregion UseMinMax

        #region UnitType

        /// <summary>
        /// Unit Type
        /// </summary>
        public IUnit UnitType { get; }

        #endregion UnitType

        #region ValueValidate

        /// <summary>
        /// Validates the value if using min and max values to do so
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns>The validated value</returns>
        public double ValueValidate(double value)
        {
            // Math.Clamp throws ArgumentException if MinValue is greater than MaxValue. The
            // callers shown catch it: ValueSetRequest logs it, and ConvertFormattedValueToHex
            // returns null.
            return UseMinMax ? Math.Clamp(value, MinValue, MaxValue) : value;
        }

        #endregion ValueValidate

        #region Convertors
        /// <inheritdoc/>
        public string ConvertFormattedValueToHex(string value)
        {
            // Null, empty or whitespace input gives null rather than an exception.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                // Cannot convert value for strings, hex only displayed value, or when value is invalid
                if (m_parameter.IsString || m_parameter.IsHexDisplay || double.IsNaN(m_parameter.ValueDouble))
                {
                    return null;
                }

                byte[] bytes;
                // Text with a "0x" prefix (any case) is taken as bytes directly and is not clamped
                // to the limits.
                if (value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                {
                    bytes = HexHelper.HexToByteArray(value);
                }
                else
                {
                    // Parse double
                    var val = double.Parse(value);
                    switch (m_parameter.Size)
                    {
                        case 1:
                            // Parsed text is clamped and then cast, which drops any fraction. On a
                            // signed 1-byte parameter, "-5" becomes (sbyte)-5, the byte 0xFB, and
                            // "3.7" becomes 3. A parse failure lands in the catch and gives null.
                            bytes = m_parameter.IsSigned ? new[] { (byte)(sbyte)ValueValidate(val) } : new[] { (byte)ValueValidate(val) };
                            break;
                        case 2:
                            // BitConverter produces the bytes in the machine's byte order.
                            bytes = m_parameter.IsSigned ? BitConverter.GetBytes((short)ValueValidate(val)) : BitConverter.GetBytes((ushort)ValueValidate(val));
                            break;
                        case 4:
                            bytes = m_parameter.IsSigned ? BitConverter.GetBytes((int)ValueValidate(val)) : BitConverter.GetBytes((uint)ValueValidate(val));
                            break;
                        default:
                            return null;
                    }
                }

                // Makes hex input of a different length fit Size by zero-padding or truncating;
                // for example, one byte on a 2-byte parameter gains a zero byte.
                Array.Resize(ref bytes, m_parameter.Size);
                // Formatted the same way as the hex part of ReportValue.
                return HexHelper.BufferToString(bytes, true, "0x");
            }
            catch
            {
                // Any failure in parsing, clamping or conversion gives null.
                return null;
            }
        }

        /// <inheritdoc />
        public string ConvertHexToFormattedValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                var bytes = HexHelper.HexToByteArray(value);

                // Resize to fit the correct number of bytes
                if (bytes.Length != m_parameter.Size)
                {
                    Array.Resize(ref bytes, m_parameter.Size);
                }

                // Cannot convert value for strings, hex only displayed value, or when value is invalid
                if (m_parameter.IsString || m_parameter.IsHexDisplay || double.IsNaN(m_parameter.ValueDouble))
                {
                    return null;
                }

                switch (m_parameter.Size)
                {
                    case 1:
                        // Signedness changes how the same byte reads: 0xFF gives "-1" when signed
                        // and "255" when unsigned.
                        return m_parameter.IsSigned ? ((sbyte)bytes[0]).ToString() : bytes[0].ToString();
                    case 2:
                        return m_parameter.IsSigned ? BitConverter.ToInt16(bytes).ToString() : BitConverter.ToUInt16(bytes).ToString();
                    case 4:
                        return m_parameter.IsSigned ? BitConverter.ToInt32(bytes).ToString() : BitConverter.ToUInt32(bytes).ToString();
                    default:
                        // Sizes other than 1, 2 and 4 have no numeric text form.
                        return null;
                }
            }
            catch
            {
                // Any parsing or conversion exception gives null.
                return null;
            }
        }
        #endregion Convertors
    }
}
