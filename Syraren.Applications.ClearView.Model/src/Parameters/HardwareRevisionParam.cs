/*
 * Presents a two-byte drive parameter as a hardware revision string such as "B3": the high byte
 * picks one or two letters and the low byte is the number. Reads go through Refresh. It pulls the
 * raw word from the drive, converts it with DriveValueToString and raises the change event only
 * when the number differs. Writes go through the string ValueSetRequest, which converts with
 * StringToDriveValue, writes the drive, optionally mirrors the non-volatile copy and then
 * refreshes. The byte-array write path and ReloadDefault both lead into that string path, so its
 * write-access gate applies to them too.
 */
using System;
using System.Buffers.Binary;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// HardwareRevisionParam encapsulates the behavior for the HW_VERSION. The following version come in the form of 
    /// {[major][minor]}. The MAJOR version are represented by 0-25 and are denoted by letters A-Z. The Minor version are integer values from 0-255
    /// So the hardware version 2d would be [1(b)][3(d)] = 256 + 3 = 259
    /// </summary>
    internal class HardwareRevisionParam : NodeParameterBase, INodeParameter<string>
    {
        /// <summary>
        /// Upper bound checked by DriveValueToString; codes outside [0, MAX_REV_VALUE] are rejected
        /// there.
        /// </summary>
        internal const int MAX_REV_VALUE = 0x2BBFF;
        internal const String DEFAULT_VALUE = "A0";
        private readonly cliIInfoEx m_cliIInfoEx;
        /// <summary>
        /// Last word read from the drive; Refresh compares against it to decide whether anything
        /// changed. It starts at 0, so a drive that reports 0 on the first Refresh raises no change
        /// event.
        /// </summary>
        private int m_valueRaw;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        public string MinValue { get; set; } = string.Empty;
        public string MaxValue { get; set; } = string.Empty;

        public HardwareRevisionParam(cliIInfoEx cliIInfoEx, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
            : base(paramInfo, writeAccessProvider)
        {
            m_cliIInfoEx = cliIInfoEx;

            // Initialize to zero
            Value = DriveValueToString(0);
            // VerifyParam runs before the first Refresh and throws ArgumentException when the
            // drive rejects the parameter or when the byte form from ValueRaw isn't two bytes, so
            // construction fails.
            VerifyParam();
            Refresh();
        }
        /// <summary>
        /// Releases the min/max weak events when the object is collected.
        /// </summary>
        ~HardwareRevisionParam()
        {
            m_minValueChanged.Dispose();
            m_maxValueChanged.Dispose();
        }

        private void VerifyParam()
        {
            try
            {
                // ValueRaw is built from the current string Value, so this checks the size of that
                // conversion result.
                var data = ValueRaw;

                if (data.Length != sizeof(Int16))
                {
                    // An unsupported size is not a cnException, so it passes the catch below and
                    // reaches the caller unchanged.
                    throw new ArgumentException(string.Format(
                        "Parameter {0}[{1}] has an unsupported data size. Expected: {2} Actual: {3} ",
                        m_paramInfo.Key, m_paramInfo.ParamNum, sizeof(Int16), data.Length), this.GetType().Name);
                }
            }
            catch (cnException e)
            {
                // Only CNET_OUT_OF_RANGE and CNET_INVALID_NODE_PARAM are wrapped in an
                // ArgumentException; every other drive error is rethrown as is.
                switch (e.ErrorCode)
                {
                    case cliCNErrCode.MN_ERR_PARAM_RANGE:
                    case cliCNErrCode.MN_ERR_PARAM_NOT_INIT:
                        throw new ArgumentException(string.Format(
                            "Unsupported parameter {0}[{1}]",
                            m_paramInfo.Key, m_paramInfo.ParamNum), this.GetType().Name, e);
                }
                throw;
            }
        }
      
        /// <summary>
        /// Sets or sets the raw value of the parameter. The raw value is the 
        /// original data that is passed along to the drive
        /// </summary>
        public override byte[] ValueRaw {
            get => TConverter.GetAsBytes<string>(this.Value);
        }

        public override void ValueSetRequest(byte[] value)
        {
            lock(m_valueLock)
            {
                try
                {
                    // Pads or trims the bytes to the parameter Size before they are read back as a
                    // string.
                    value = ValueValidate(value);
                    // The string overload takes the same lock again; C# locks are reentrant on one
                    // thread, so this does not deadlock. Any failure, including a badly formed
                    // revision string, is logged and shown rather than thrown.
                    this.ValueSetRequest(TConverter.GetAsT<String>(value));
                }
                catch(Exception e)
                {
                    TekLogger.LogWarn($"Failed to write to parameter {m_paramIndex}({this.Description}) with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }
            }

            // Refresh runs after the lock is released, so the cached value follows what the drive
            // actually holds even when the write failed.
            this.Refresh();
        }

        public override void Refresh()
        {
            // The device read happens outside the lock, and a failure here propagates to the
            // caller. ToUInt16 uses only the first two bytes.
            byte[] data = m_cliIInfoEx.ParameterRaw(m_paramIndex);
            var newValue = BitConverter.ToUInt16(data);
            lock(m_valueLock) 
            {
                // Example: the drive returns bytes giving 259 while m_valueRaw is 3; 259 is stored
                // and Value becomes "B3".
                if(newValue == m_valueRaw)
                {
                    return;
                }
                m_valueRaw = newValue;
                this.Value = DriveValueToString(newValue);
            }
            // The event is raised outside the lock, so handlers can read the parameter again
            // without blocking.
            OnValueChanged(data);
        }

        /// <summary>
        /// Determines if the parameter also writes to NVM when setting the Parameter value
        /// </summary>
        public override bool WriteNonVolatile {
            get => m_writeNonVolatile;
            set
            {
                // Only a real change writes, and the sync helper writes nothing when the flag has
                // just turned false or when the parameter has no non-volatile copy.
                if(m_writeNonVolatile != value)
                {
                    m_writeNonVolatile = value;
                    // If we're setting to true, write the NVM value to match
                    this.SyncNvmValue(BitConverter.GetBytes((UInt16)m_valueRaw));
                }
            }
        }

        private void SyncNvmValue(byte[] data)
        {
            // The non-volatile copy of a parameter lives at its index plus 128. Write failures are
            // logged, not thrown.
            if (this.NonVolatile && m_writeNonVolatile)
            {
                try
                {
                    m_cliIInfoEx.ParameterRaw(m_paramIndex+128u, data);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to sync NVM value for parameter {m_paramIndex}");
                    MessageWindowLogger.LogMessage(e);
                }
            }
        }

        /// <summary>
        /// Reloads this parameter's value back to factory settings.
        /// This will NOT change the value present in non-volatile memory. 
        /// </summary>
        public override void ReloadDefault()
        {
            // "A0" converts to code 0. This goes through the string write path, so nothing happens
            // without write access.
            ValueSetRequest(DEFAULT_VALUE);
        }

        public override void RestoreNvmValue()
        {
            if (NonVolatile)
            {
                // Reading the stored copy sits outside the try, so a read failure reaches the
                // caller; only the write back is logged. Value is not refreshed here, so it shows
                // the restored revision only after the next Refresh.
                var nvmIndex = (ushort)(m_paramIndex + 128);
                var nvmValue = m_cliIInfoEx.ParameterRaw(nvmIndex);
                try
                {
                    m_cliIInfoEx.ParameterRaw(m_paramIndex,nvmValue);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to restore NVM for parameter {m_paramIndex} with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }
            }
        }

        ///////////////////////////////////////////////////
        // INodeParameter<string> implementation
        ///////////////////////////////////////////////////
        public string Value { get; private set; }
        public IWeakEvent<ValueChangedEventArgs<string>> MinValueChanged => m_minValueChanged;

        public IWeakEvent<ValueChangedEventArgs<string>> MaxValueChanged =>  m_maxValueChanged;

        /// <summary>
        /// Min/max are not used for revisions; the setter ignores assignments.
        /// </summary>
        public bool UseMinMax { get => false; set { } }
        public double ScaleFromBase => 1.0;

        public void ValueSetRequest(string value)
        {
            // Without write access the request is dropped silently, with no refresh.
            if (!WriteAccess)
            {
                return;
            }

            lock(m_valueLock)
            {
                // Throws for a malformed string; nothing in this overload catches it, so a direct
                // caller sees the exception.
                var code = StringToDriveValue(value);
                if (code > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Hardware revision does not fit the drive parameter. Supplied: " + value);
                }
                var data = BitConverter.GetBytes((UInt16)code);
                m_cliIInfoEx.ParameterRaw(m_paramIndex, data);
                SyncNvmValue(data);
            }
            // Reads back so Value and m_valueRaw reflect what the drive accepted.
            Refresh();
        }

        public virtual string ValueValidate(string value)
        {
            return value;
        }


        /// <summary>
        /// Converts the drive value int value into the string representation of the hardware revision.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        internal static string DriveValueToString(int code)
        {
            var version = new StringBuilder();
            // The low byte is the number and the remaining bits are the letter index. Example: 259
            // = 0x103 gives minor 3 and major 1, so the result is "B3".
            int minor = code & 0xFF;
            int major = code >> 8;

            // Bounds are checked after the split but before either part is used.
            if (code < 0 || code > MAX_REV_VALUE)
            {
                throw new ArgumentOutOfRangeException($"Invalid hardware revision. '{code}' out of bounds [0, {MAX_REV_VALUE}]");
            }

            // Convert the major number into a major character
            if (major > 25)
            {
                // Majors from 26 up take two letters, base 26 with the first letter offset by one.
                // Example: major 27 gives firstChar 27/26 - 1 = 0 ('A') and remainder 1 ('B'), so
                // "AB".
                int firstChar = ((major / 26) - 1);
                int rem;
                Math.DivRem(major, 26, out rem);
                version.Append((char)(firstChar + 'A'));
                version.Append((char)(rem + 'A'));
            }
            else
            {
                version.Append((char)(major + 'A'));
            }

            // Append the minor value
            version.Append(minor);
            // The number is appended in decimal without padding, so 0x10A (266) gives "B10".
            return version.ToString();
        }

        /// <summary>
        /// HW_VERSION converter to go from string to driver value. The string consists of letters A-Z and numbers 0-255. "2d" would be represented as "[1][3]" 
        /// which thus get converted to 256 + 3 = 259
        /// </summary>
        /// <param name="codeStr"></param>
        /// <returns></returns>
        internal static int StringToDriveValue(string codeStr)
        {
            // These defaults are overwritten as soon as a digit is found; if none is found the
            // method throws, so they never reach the result.
            string major = "A";
            string minorStr = "0";
            bool foundNum = false;

            // Find the first character that is a digit. Anything preceeding that character is 
            // the major number
            for (int i = 0; i < codeStr.Length; i++)
            {
                // Everything before the first digit is the letter part, and everything from it on
                // is the number. Example: "AB12" splits into "AB" and "12".
                if (char.IsDigit(codeStr, i))
                {
                    major = codeStr.Substring(0, i);
                    minorStr = codeStr.Substring(i);
                    foundNum = true;
                    break;
                }
            }
            if (!foundNum)
            {
                throw new ArgumentException("Could not convert " + codeStr + " to a hardware revision, invalid format");
            }

            // Fails for input such as "B3x", where non-digits follow the first digit.
            if (!int.TryParse(minorStr, out int minor))
            {
                throw new ArgumentException("Could not convert " + codeStr + " to a hardware revision, invalid format");
            }

            // A minor above 255 would not fit its byte.
            if (minor > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(string.Format("Hardware minor version cannot be larger than {0}. Supplied: {1}", byte.MaxValue, codeStr));
            }


            foreach (char c in major)
            {
                if (c < 'A' || c > 'Z')
                {
                    throw new ArgumentException("Could not convert " + codeStr + " to a hardware revision, invalid format");
                }
            }

            int majorNum = 0;
            switch (major.Length)
            {
                case 1:
                    // One letter: 'A' is 0, 'B' is 1, 'Z' is 25.
                    majorNum = major[0] - 'A';
                    break;
                case 2:
                    // Two letters mirror DriveValueToString: (first - 'A' + 1) * 26 + (second -
                    // 'A'). Example: "AB" gives 1*26 + 1 = 27.
                    majorNum = (major[1] - 'A');
                    majorNum += ((major[0] - 'A' + 1) * 26);
                    break;
                // An empty letter part, as in "12", lands here too.
                default:
                    throw new ArgumentOutOfRangeException("Hardware revision strings must contain one or two major characters. Supplied: " + codeStr);
            }

            // Example: "AB12" gives 27 << 8 | 12 = 6924, which DriveValueToString turns back into
            // "AB12".
            return (majorNum << 8 | ((byte)minor));
        }
    }
}
