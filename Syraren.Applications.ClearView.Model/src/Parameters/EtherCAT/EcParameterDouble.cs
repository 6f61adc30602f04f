/*
 * Wraps a drive parameter whose raw bytes hold a signed or unsigned integer of 1, 2 or 4 bytes,
 * and exposes it as a double held between a minimum and a maximum. The constructor and the
 * MinValue and MaxValue setters keep those limits inside the range of the integer type chosen by
 * Size and the wrapper's IsSigned flag, and they raise weak events when a limit changes. Writes
 * from a double or from raw bytes both go through ValueValidate, so they are clamped before they
 * reach the wrapper, and each write ends with Refresh. ConvertFormattedValueToHex and
 * ConvertHexToFormattedValue translate between decimal display text and a "0x" hex string of
 * exactly Size bytes.
 */
namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    using System;
    using System.Globalization;
    using Syraren.Applications.ClearView.Model.Events;
    using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
    using Syraren.Utilities.Logging;
    using Syraren.Utilities.Numerics;
    using Syraren.Utilities.Units;
    using Syraren.Utilities.WeakEvents;

    /// <summary>
    /// An ethercat parameter whose value is a double.
    /// </summary>
    /// <seealso cref="EcParameterBase" />
    /// <seealso cref="IEcParameter{T}" />
    internal class EcParameterDouble : EcParameterBase, IEcParameter<double>
    {
        /// <summary>
        /// Raised from the MinValue and MaxValue setters only when a limit actually changes; both
        /// holders are disposed in the finalizer.
        /// </summary>
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();

        /// <summary>
        /// The active limits used by ValueValidate; they are read and written under m_valueLock,
        /// the same lock the value writes take.
        /// </summary>
        private double m_minValue;
        private double m_maxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="EcParameterDouble"/> class.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="writeAccessProvider">The write access provider.</param>
        /// <param name="desc">The description.</param>
        /// <param name="pdoMapping">The pdo mapping.</param>
        public EcParameterDouble(sFndCLIWrapper.cliIEtherCatParameter param, IWriteAccessProvider writeAccessProvider, string desc, PdoOptions pdoMapping = PdoOptions.None, string parentDesc = null, double? minValue = null, double? maxValue = null, IUnit unit = null)
            : base(param, writeAccessProvider, desc, pdoMapping, parentDesc, unit)
        {
            // sizeof on these types is a compile-time constant of 1, 2 or 4, so the switch picks
            // the integer type by the parameter's byte width.
            switch (Size)
            {
                case sizeof(sbyte):
                    if (m_parameter.IsSigned)
                    {
                        // A given limit is kept only if it is present, not NaN and strictly inside
                        // the type's range; otherwise the type's own bound is used. For example, a
                        // signed 1-byte parameter with minValue -200 gets -128, and with minValue
                        // -50 it keeps -50.
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > sbyte.MinValue
                            ? minValue.Value : sbyte.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < sbyte.MaxValue
                            ? maxValue.Value : sbyte.MaxValue;
                    }
                    else
                    {
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > byte.MinValue
                            ? minValue.Value : byte.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < byte.MaxValue
                            ? maxValue.Value : byte.MaxValue;
                    }

                    break;
                case sizeof(short):
                    if (m_parameter.IsSigned)
                    {
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > short.MinValue
                            ? minValue.Value : short.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < short.MaxValue
                            ? maxValue.Value : short.MaxValue;
                    }
                    else
                    {
                        // Unsigned types start at zero, so a negative or NaN limit becomes 0:
                        // minValue -5 on a 2-byte unsigned parameter gives 0, while maxValue 1000
                        // stays 1000 because it is below 65535.
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > ushort.MinValue
                            ? minValue.Value : ushort.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < ushort.MaxValue
                            ? maxValue.Value : ushort.MaxValue;
                    }

                    break;
                case sizeof(int):
                    if (m_parameter.IsSigned)
                    {
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > int.MinValue
                            ? minValue.Value : int.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < int.MaxValue
                            ? maxValue.Value : int.MaxValue;
                    }
                    else
                    {
                        m_minValue = minValue.HasValue && !double.IsNaN(minValue.Value) && minValue > uint.MinValue
                            ? minValue.Value : uint.MinValue;
                        m_maxValue = maxValue.HasValue && !double.IsNaN(maxValue.Value) && maxValue < uint.MaxValue
                            ? maxValue.Value : uint.MaxValue;
                    }

                    break;
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="EcParameterDouble"/> is reclaimed by garbage collection.
        /// </summary>
        ~EcParameterDouble()
        {
            // Releases the two weak event holders when the object is collected.
            m_minValueChanged.Dispose();
            m_maxValueChanged.Dispose();
        }

        /// <summary>
        /// The Value Set Request.
        /// </summary>
        /// <param name="value">The value.</param>
        public void ValueSetRequest(byte[] value)
        {
            // Runs the raw bytes through ValueValidate, renders them as "0x" hex, turns that into
            // decimal text with ConvertHexToFormattedValue and parses it back to a double, so raw
            // writes get the same clamping as the double overload. That overload takes m_valueLock
            // again, which works because C# locks are reentrant on the same thread.
            lock (m_valueLock)
            {
                try
                {
                    var sValue = ConvertHexToFormattedValue(HexHelper.BufferToString(ValueValidate(value), true, "0x"));
                    // A null result means no decimal text could be produced, for example for a
                    // string or hex-display parameter or when the wrapper's double is NaN; nothing
                    // is written then.
                    if (sValue != null)
                    {
                        ValueSetRequest(TConverter.GetAsDouble(sValue));
                    }
                    else
                    {
                        TekLogger.LogWarn($"Failed to write to parameter {Index} {SubIndex} to {value} as it can't be converted");
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged and shown in the message window but not rethrown, so
                    // callers never get an exception from this method.
                    TekLogger.LogWarn($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    Helpers.MessageWindowLogger.LogMessage(e);
                }
            }

            // Refresh runs after the lock is released and on every path, including failed or
            // skipped writes, so the cached value is read again either way.
            Refresh();
        }

        /// <summary>
        /// Gets the raw value report in string format.
        /// </summary>
        /// <value>
        /// The report value.
        /// </value>
        public string ReportValue
        {
            get
            {
                // When the wrapper's double is NaN, the report shows only the hex bytes;
                // otherwise it takes the form of the hex bytes followed by the double in
                // parentheses.
                if (double.IsNaN(m_parameter.ValueDouble))
                {
                    return HexHelper.BufferToString(ValueRaw, true, "0x");
                }

                return $"{HexHelper.BufferToString(ValueRaw, true, "0x")} {$"({m_parameter.ValueDouble})"}";
            }
        }

        /// <summary>
        /// Sets the value request.
        /// </summary>
        /// <param name="value">The value.</param>
        public new void ValueSetRequest(double value)
        {
            lock (m_valueLock)
            {
                try
                {
                    // ValueValidate clamps to MinValue and MaxValue before the wrapper's
                    // ValueDouble setter does the write; with limits 0 and 100, a request of 150
                    // writes 100.
                    m_parameter.ValueDouble = ValueValidate(value);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    Helpers.MessageWindowLogger.LogMessage(e);
                }
            }

            Refresh();
        }

        /// <summary>
        /// Hides the base Value, so callers typed as this class read the wrapper's double directly.
        /// </summary>
        public new double Value => m_parameter.ValueDouble;

        public IWeakEvent<ValueChangedEventArgs<double>> MinValueChanged => m_minValueChanged;

        protected virtual void OnMinValueChanged(double newMinValue)
        {
            // Called by the MinValue setter after it has left m_valueLock, so the lock is not held
            // while handlers run.
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMinValue));
        }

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
                    // Only the lower side is bounded here: NaN, or anything at or below the type's
                    // minimum, becomes that minimum. For a 2-byte unsigned parameter, -3 becomes 0
                    // and 10 stays 10.
                    switch (Size)
                    {
                        case sizeof(sbyte):
                            if (m_parameter.IsSigned)
                            {
                                value = !double.IsNaN(value) && value > sbyte.MinValue
                                    ? value : sbyte.MinValue;
                            }
                            else
                            {
                                value = !double.IsNaN(value) && value > byte.MinValue
                                    ? value : byte.MinValue;
                            }

                            break;
                        case sizeof(short):
                            if (m_parameter.IsSigned)
                            {
                                value = !double.IsNaN(value) && value > short.MinValue
                                    ? value : short.MinValue;
                            }
                            else
                            {
                                value = !double.IsNaN(value) && value > ushort.MinValue
                                    ? value : ushort.MinValue;
                            }

                            break;
                        case sizeof(int):
                            if (m_parameter.IsSigned)
                            {
                                value = !double.IsNaN(value) && value > int.MinValue
                                    ? value : int.MinValue;
                            }
                            else
                            {
                                value = !double.IsNaN(value) && value > uint.MinValue
                                    ? value : uint.MinValue;
                            }

                            break;
                    }

                    // An unchanged limit returns early from inside the lock, so a repeated value
                    // raises no event.
                    if (m_minValue.Equals(value))
                    {
                        return;
                    }

                    m_minValue = value;
                }

                OnMinValueChanged(value);
            }
        }

        public IWeakEvent<ValueChangedEventArgs<double>> MaxValueChanged => m_maxValueChanged;

        protected virtual void OnMaxValueChanged(double newMaxValue)
        {
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMaxValue));
        }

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
                    // Mirrors the MinValue setter: NaN, or anything at or above the type's
                    // maximum, becomes that maximum, so 70000 on a 2-byte unsigned parameter
                    // becomes 65535.
                    switch (Size)
                    {
                        case sizeof(sbyte):
                            if (m_parameter.IsSigned)
                            {
                                value = !double.IsNaN(value) && value < sbyte.MaxValue
                                    ? value : sbyte.MaxValue;
                            }
                            else
                            {
                                value = !double.IsNaN(value) && value < byte.MaxValue
                                    ? value : byte.MaxValue;
                            }

                            break;
                        case sizeof(short):
                            if (m_parameter.IsSigned)
                            {
                                value = !double.IsNaN(value) && value < short.MaxValue
                                    ? value : short.MaxValue;
                            }
                            else
                            {
                                value = !double.IsNaN(value) && value < ushort.MaxValue
                                    ? value : ushort.MaxValue;
                            }

                            break;
                        case sizeof(int):
                            if (m_parameter.IsSigned)
                            {
                                value = !double.IsNaN(value) && value < int.MaxValue
                                    ? value : int.MaxValue;
                            }
                            else
                            {
                                value = !double.IsNaN(value) && value < uint.MaxValue
                                    ? value : uint.MaxValue;
                            }

                            break;
                    }

                    if (m_maxValue.Equals(value))
                    {
                        return;
                    }

                    m_maxValue = value;
                }

                // Raised only after a real change and after the lock is released, the same as for
                // the minimum.
                OnMaxValueChanged(value);
            }
        }

        /// <summary>
        /// Always true, so ValueValidate always clamps for this type.
        /// </summary>
        public new bool UseMinMax => true;

        public new double ValueValidate(double value)
        {
            // Math.Clamp throws ArgumentException when MinValue is greater than MaxValue, so the
            // two limits must stay in order; the write methods catch and log that exception.
            return UseMinMax ? Math.Clamp(value, MinValue, MaxValue) : value;
        }

        public string ConvertFormattedValueToHex(string value)
        {
            // Returns null for blank input and, below, for string or hex-display parameters and
            // when the wrapper's double is NaN; EcParameterString handles those formats.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                if (m_parameter.IsString || m_parameter.IsHexDisplay || double.IsNaN(m_parameter.ValueDouble))
                {
                    return null;
                }

                byte[] hexValue;

                // Text that starts with "0x" is taken as the raw bytes as written, without
                // clamping.
                if (value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                {
                    hexValue = HexHelper.HexToByteArray(value);
                }
                else
                {
                    // Decimal text is parsed in the current culture, clamped, then cast to the
                    // integer type of matching width, which truncates any fraction toward zero;
                    // "12.7" on a 2-byte parameter gives 12.
                    var doubleValue = double.Parse(value, CultureInfo.CurrentCulture);
                    switch (Size)
                    {
                        case sizeof(sbyte):
                            // A negative value goes through sbyte before byte so its
                            // two's-complement pattern is kept, and -1 becomes 0xFF; casting a
                            // negative double straight to byte has no specified result in C#.
                            hexValue = m_parameter.IsSigned
                                ? new[] { (byte)(sbyte)ValueValidate(doubleValue) }
                                : new[] { (byte)ValueValidate(doubleValue) };
                            break;
                        case sizeof(short):
                            // BitConverter writes bytes in the machine's byte order; on a
                            // little-endian machine, 300 as a ushort gives the bytes 0x2C, 0x01.
                            hexValue = m_parameter.IsSigned
                                ? BitConverter.GetBytes((short)ValueValidate(doubleValue))
                                : BitConverter.GetBytes((ushort)ValueValidate(doubleValue));
                            break;
                        case sizeof(int):
                            hexValue = m_parameter.IsSigned
                                ? BitConverter.GetBytes((int)ValueValidate(doubleValue))
                                : BitConverter.GetBytes((uint)ValueValidate(doubleValue));
                            break;
                        default:
                            return null;
                    }
                }

                // Pads with zero bytes or truncates so the result always has exactly Size bytes; a
                // 1-byte hex input on a 4-byte parameter gets three zero bytes appended.
                Array.Resize(ref hexValue, (int)Size);
                return HexHelper.BufferToString(hexValue, true, "0x");
            }
            catch
            {
                // Any parse or conversion failure, such as non-numeric text, gives null instead of
                // an exception.
                return null;
            }
        }

        public string ConvertHexToFormattedValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                var hexValue = HexHelper.HexToByteArray(value);
                // The bytes are padded with zeros or cut to Size before decoding, so the
                // BitConverter reads below always have enough bytes.
                if (hexValue.Length != Size)
                {
                    Array.Resize(ref hexValue, (int)Size);
                }

                if (m_parameter.IsString || m_parameter.IsHexDisplay || double.IsNaN(m_parameter.ValueDouble))
                {
                    return null;
                }

                switch (Size)
                {
                    case sizeof(sbyte):
                        // The bytes are read as the integer of matching width and sign and written
                        // in invariant culture; 0xFF gives "-1" when signed and "255" when
                        // unsigned.
                        return m_parameter.IsSigned
                            ? ((sbyte)hexValue[0]).ToString(CultureInfo.InvariantCulture)
                            : hexValue[0].ToString(CultureInfo.InvariantCulture);

                    case sizeof(short):
                        return m_parameter.IsSigned
                            ? BitConverter.ToInt16(hexValue).ToString(CultureInfo.InvariantCulture)
                            : BitConverter.ToUInt16(hexValue).ToString(CultureInfo.InvariantCulture);

                    case sizeof(int):
                        return m_parameter.IsSigned
                            ? BitConverter.ToInt32(hexValue).ToString(CultureInfo.InvariantCulture)
                            : BitConverter.ToUInt32(hexValue).ToString(CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                //do nothing
            }

            // Reached after an exception or when Size matches none of the cases.
            return null;
        }
    }
}
