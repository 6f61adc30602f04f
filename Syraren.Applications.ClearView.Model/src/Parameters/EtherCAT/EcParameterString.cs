/*
 * Wraps a drive parameter whose value is shown as text: UTF-8 text when the wrapper's IsString is
 * set, and otherwise a "0x" hex string of the raw bytes. It has no limits, so MinValue and
 * MaxValue are empty and UseMinMax is false. A write turns the input into a hex string of exactly
 * Size bytes with ConvertFormattedValueToHex, decodes that to bytes for the wrapper and then calls
 * Refresh; ConvertHexToFormattedValue does the reverse for display.
 */
namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    using System;
    using System.Text;
    using Syraren.Applications.ClearView.Model.Events;
    using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
    using Syraren.Utilities.Logging;
    using Syraren.Utilities.Numerics;
    using Syraren.Utilities.Units;
    using Syraren.Utilities.WeakEvents;

    /// <summary>
    /// An ethercat parameter whose value is a string.
    /// </summary>
    /// <seealso cref="EcParameterBase" />
    /// <seealso cref="IEcParameter{T}" />
    internal class EcParameterString : EcParameterBase, IEcParameter<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EcParameterString"/> class.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="writeAccessProvider">The write access provider.</param>
        /// <param name="desc">The description.</param>
        /// <param name="pdoMapping">The pdo mapping.</param>
        public EcParameterString(sFndCLIWrapper.cliIEtherCatParameter param, IWriteAccessProvider writeAccessProvider, string desc, PdoOptions pdoMapping = PdoOptions.None, string parentDesc = null, IUnit unit = null)
            : base(param, writeAccessProvider, desc, pdoMapping, parentDesc, unit)
        {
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
                // Same report format as the numeric parameter: Value's text when the wrapper's
                // double is NaN, and otherwise the hex bytes followed by the double in
                // parentheses.
                if (double.IsNaN(m_parameter.ValueDouble))
                {
                    return Value.ToString();
                }

                return $"{HexHelper.BufferToString(ValueRaw, true, "0x")} {$"({m_parameter.ValueDouble})"}";
            }
        }

        /// <summary>
        /// Nothing in this class raises these events, since its limits cannot be set.
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<string>> MinValueChanged { get; } = new WeakEvent<ValueChangedEventArgs<string>>();

        public IWeakEvent<ValueChangedEventArgs<string>> MaxValueChanged { get; } = new WeakEvent<ValueChangedEventArgs<string>>();

        /// <summary>
        /// Sets the value request.
        /// </summary>
        /// <param name="value">The value.</param>
        public new void ValueSetRequest(string value)
        {
            lock (m_valueLock)
            {
                try
                {
                    // Blank or unconvertible input gives null, and then nothing is written, though
                    // Refresh still runs afterwards.
                    var hexValue = ConvertFormattedValueToHex(value);

                    if (!string.IsNullOrWhiteSpace(hexValue))
                    {
                        m_parameter.Value = HexHelper.HexToByteArray(hexValue);
                    }
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to write to parameter {Index} {SubIndex}");
                    Helpers.MessageWindowLogger.LogMessage(e);
                }
            }

            Refresh();
        }

        public new string Value
        {
            get
            {
                // Text parameters decode the raw bytes as UTF-8; all others show the bytes as "0x"
                // hex.
                if (m_parameter.IsString)
                {
                    return Encoding.UTF8.GetString(ValueRaw);
                }
                else
                {
                    return HexHelper.BufferToString(ValueRaw, true, "0x");
                }
            }
        }

        public new string MinValue
        {
            // The limits are empty and the setters throw NotSupportedException, because text has
            // no range.
            get => string.Empty;
            set => throw new NotSupportedException();
        }

        public new string MaxValue
        {
            get => string.Empty;
            set => throw new NotSupportedException();
        }

        public new bool UseMinMax => false;

        /// <summary>
        /// Returns its input unchanged, since there is nothing to clamp.
        /// </summary>
        public new string ValueValidate(string value)
        {
            return value;
        }

        public string ConvertFormattedValueToHex(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                byte[] hexValue;

                // Text parameters take the UTF-8 bytes of the input. Other parameters accept only
                // hex, and only when the parameter is hex-display, its double is NaN, or the input
                // starts with "0x"; decimal text for a numeric parameter returns null.
                if (m_parameter.IsString)
                {
                    hexValue = Encoding.UTF8.GetBytes(value);
                }
                else if (m_parameter.IsHexDisplay || double.IsNaN(m_parameter.ValueDouble)
                    || value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                {
                    hexValue = HexHelper.HexToByteArray(value);
                }
                else
                {
                    return null;
                }

                // Pads with zero bytes or truncates to Size; "abc" on an 8-byte text parameter
                // becomes 61 62 63 followed by five zero bytes.
                Array.Resize(ref hexValue, (int)Size);
                return HexHelper.BufferToString(hexValue, true, "0x");
            }
            catch
            {
                // Malformed hex or any other failure gives null, which ValueSetRequest treats as
                // nothing to write.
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
                if (hexValue.Length != Size)
                {
                    Array.Resize(ref hexValue, (int)Size);
                }

                if (m_parameter.IsString)
                {
                    // Removes the zero padding that resizing adds, so "abc" stored in 8 bytes
                    // reads back as "abc".
                    return Encoding.UTF8.GetString(hexValue).Replace("\0", string.Empty);
                }
                else if (m_parameter.IsHexDisplay || double.IsNaN(m_parameter.ValueDouble))
                {
                    // Hex-display and NaN parameters get the hex written out again at exactly Size
                    // bytes.
                    return HexHelper.BufferToString(hexValue, true, "0x");
                }
            }
            catch
            {
            }

            // Null for a parameter that is neither text, hex-display nor NaN, or after a failure.
            return null;
        }
    }
}
