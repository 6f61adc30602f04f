/*
 * Presents a 16-bit drive value as a hardware revision string of one or two capital letters
 * followed by a number, such as A0, B3 or AA12. The high bits hold the letter part and the low
 * byte holds the number, and DriveValueToString and StringToDriveValue convert between the two
 * forms. Construction checks that the provider returns exactly two bytes and then loads the
 * current value. ValueSetRequest packs a string, sends it to the provider and calls Refresh.
 * Refresh re-reads the raw value and raises ValueChanged only when it differs from the last raw
 * value seen.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    using System;
    using System.Text;
    using sFndCLIWrapper;
    using Events;
    using WriteAccess;

    using Utilities.WeakEvents;

    internal class HardwareRevisionParam : IParameter<string>
    {
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged =
            new WeakEvent<ValueChangedEventArgs<string>>();

        private readonly WeakEvent<ValueChangedEventArgs<string>> m_minValueChanged =
            new WeakEvent<ValueChangedEventArgs<string>>();

        private readonly WeakEvent<ValueChangedEventArgs<string>> m_maxValueChanged =
            new WeakEvent<ValueChangedEventArgs<string>>();

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        private readonly ICliBitFieldProvider m_dataProvider;
        private readonly IWriteAccessProvider m_writeAccessProvider;

        private readonly cliIParamInfo m_paramInfo;

        // The previous value we used. We use this as a check to see if the bit fields have changed.
        private int m_valueRaw;
        private readonly object m_valueLock = new object();

        /// <summary>
        /// Equals 701 &lt;&lt; 8 | 255, the code DriveValueToString renders as ZZ255, the largest
        /// two-letter revision.
        /// </summary>
        internal const int MaxRevValue = 179711;
        /// <summary>
        /// Converts to raw value 0; ReloadDefault writes it.
        /// </summary>
        internal const string DefaultValue = "A0";

        public IWeakEvent<ValueChangedEventArgs<string>> ValueChanged => m_valueChanged;
        // Write Access for parameters
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        public IWeakEvent<ValueChangedEventArgs<string>> MinValueChanged => m_minValueChanged;
        public IWeakEvent<ValueChangedEventArgs<string>> MaxValueChanged => m_maxValueChanged;

        public HardwareRevisionParam(ICliBitFieldProvider paramProvider, cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider)
        {
            m_dataProvider = paramProvider;
            m_paramInfo = paramInfo;
            m_writeAccessProvider = writeAccessProvider;

            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProviderWriteAccessChanged);

            // used to make Value not null. In reality the value is fetched on application start up.
            Value = DriveValueToString(0);

            // VerifyParam runs before the first Refresh, so an unsupported or wrongly sized
            // parameter fails construction with an ArgumentException.
            VerifyParam();

            // m_valueRaw starts at 0, so if the drive reports 0 this Refresh returns early and the
            // A0 set above stays as Value without a ValueChanged event.
            Refresh();
        }

        public string Key => m_paramInfo.ParamKey;

        public ParameterKeys ParameterKey => m_paramInfo.Key;

        public ParamGroups ParamGroup => m_paramInfo.ParamGroup;

        public ParamTypes ParamType => m_paramInfo.ParamType;

        public double ScaleFromBase => (double)1;

        public uint Size => m_paramInfo.Size;

        public bool WriteAccess => m_writeAccessProvider.WriteAccess;

        public cliNodeAccessLevel AccessLevel => m_paramInfo.WriteAccessLevel;

        public bool NonVolatile => m_paramInfo.NonVolatile;

        public bool WriteNonVolatile
        {
            get => m_dataProvider.WriteNonVolatile;
            // After switching to non-volatile, the current Value is sent again. This goes through
            // ValueSetRequest, so it does nothing without write access.
            set
            {
                m_dataProvider.WriteNonVolatile = value;
                //Write volatile/non-volatile choice to device
                if (m_dataProvider.WriteNonVolatile)
                    ValueSetRequest(Value);
            }
        }

        public cliUnitTypes CliUnitTypes => m_paramInfo.UnitType;

        public string Value { get; private set; }

        /// <summary>
        /// Bounds do not apply to revisions: both getters return empty strings, both setters
        /// discard input, and UseMinMax is always false.
        /// </summary>
        public string MinValue { get { return string.Empty; } set { } }

        public string MaxValue { get { return string.Empty; } set { } }

        public bool UseMinMax { get { return false; } set { } }

        public bool HasValueWatchers => (ValueChanged as IWeakEvent<ValueChangedEventArgs<string>>).HasHandlers;

        /// <summary>
        /// Sends a value change request to the Parameter
        /// </summary>
        /// <param name="value"></param>
        public virtual void ValueSetRequest(string value)
        {
            // Without write access the request is dropped silently, with no exception and no
            // refresh.
            if (!WriteAccess)
                return;

            lock (m_valueLock)
            {
                byte[] packedValue = BitConverter.GetBytes(checked((ushort)StringToDriveValue(value)));
                m_dataProvider.ParameterRaw(packedValue);
            }
            // Value is updated from what the provider reports after the write, not from the
            // requested string.
            Refresh();
        }

        /// <summary>
        /// Accepts any string unchanged; format errors surface only when ValueSetRequest converts
        /// it.
        /// </summary>
        public virtual string ValueValidate(string value)
        {
            return value;
        }

        /// <summary>
        /// Reads the raw value once and requires exactly sizeof(ushort) = 2 bytes. Provider errors
        /// for an unsupported data size or parameter become an ArgumentException with the
        /// cnException as inner exception; other error codes are rethrown unchanged.
        /// </summary>
        private void VerifyParam()
        {
            try
            {
                var intBuf = m_dataProvider.ParameterRaw();
                if (intBuf.Length != sizeof(ushort))
                    throw new ArgumentException(
                        $"Parameter {m_paramInfo.Key}[{m_paramInfo.ParamNum}] has an unsupported data size. Expected: {sizeof(ushort)} Actual: {intBuf.Length} ", GetType().Name);
            }
            catch(cnException e)
            {
                switch (e.ErrorCode)
                {
                    case cliCNErrCode.cliCNErrCode_UnsupportedDataSize:
                    case cliCNErrCode.cliCNErrCode_UnsupportedParam:
                        throw new ArgumentException(
                            $"Unsupported parameter {m_paramInfo.Key}[{m_paramInfo.ParamNum}]", GetType().Name, e);
                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Explicitly request the Parameter reload its values from its data provider.
        /// Typically the provider reaches out to network or driver to fetch and update the value.
        /// </summary>
        public void Refresh()
        {
            // The provider is read outside the lock. Only the compare-and-store is locked, and the
            // event is raised after the lock is released so handlers do not run while it is held.
            var newRawBytes = m_dataProvider.ParameterRaw();
            var newRaw = BitConverter.ToUInt16(newRawBytes);
            string convertedValue;
            lock (m_valueLock)
            {
                // An unchanged raw value leaves Value as it is and raises no event.
                if (newRaw == m_valueRaw)
                    return;

                m_valueRaw = newRaw;
                convertedValue = DriveValueToString(newRaw);
                Value = convertedValue;
            }
            OnValueChanged(convertedValue);
        }

        protected virtual void OnValueChanged(string newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(newValue));
        }

        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        protected void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        /// <summary>
        /// ParamNum used by the Drive
        /// </summary>
        /// <returns></returns>
        public ushort DriveParamIndex()
        {
            return m_paramInfo.ParamNum;
        }

        /// <summary>
        /// Writes A0 (raw 0), subject to the same write-access check as any other request.
        /// </summary>
        public void ReloadDefault()
        {
            ValueSetRequest(DefaultValue);
        }

        /// <summary>
        /// Converts a CPM Code integer to an ASCII string
        /// </summary>
        /// <param name="code">The CPM Code value to convert in an ASCII string contained in a byte</param>
        /// <returns>The string representation of the value input</returns>
        internal static string DriveValueToString(int code)
        {
            // Letters come from the bits above the low byte and the number from the low byte. For
            // code 259 (0x0103), major 1 gives B and minor is 3, so the result is B3.
            StringBuilder ascii = new StringBuilder();
            int minor = code & 0xFF;
            int major = code >> 8;

            // Codes outside 0 to MaxRevValue throw before any letters are built.
            if (code < 0 || code > MaxRevValue)
                throw new ArgumentOutOfRangeException(
                    $"Invalid hardware revision. '{code}' out of bounds [0, {MaxRevValue}]");

            // Majors 0 to 25 map to one letter, A to Z. From 26 up, two letters are used: the
            // first is major / 26 - 1 and the second is major % 26, so 26 gives AA and 701 gives
            // ZZ.
            if (major > 25)
            {
                int doubleMajor = (major / 26) - 1;
                ascii.Append((char)((doubleMajor) + 65));
                int singleMajor;
                Math.DivRem(major, 26, out singleMajor);
                ascii.Append((char)((singleMajor) + 65));
            }
            else
                ascii.Append((char)((major) + 65));

            // The number is appended in decimal with no padding, so minor 5 gives A5, not A05.
            ascii.Append(minor);
            return ascii.ToString();
        }

        /// <summary>
        /// Converts an ASCII formatted Hardware Revision into a number appropriate for the Drive
        /// </summary>
        /// <param name="codeStr">ASCII formatted Hardware Revision: A0</param>
        /// <returns>The equivalent combined value</returns>
        internal static int StringToDriveValue(string codeStr)
        {
            // The string splits at its first digit: letters before it form the major part, and
            // everything from the digit on is parsed as the minor number. Input with no digit,
            // such as AB, throws.
            int minor;
            int major;
            string majorPart = "A", minorPart = "0";
            bool valid = false;
            for (int i = 0; i < codeStr.Length; i++)
            {
                if (Char.IsDigit(codeStr, i))
                {
                    majorPart = codeStr.Substring(0, i);
                    minorPart = codeStr.Substring(i);
                    valid = true;
                    break;
                }
            }
            if (!valid)
                throw new ArgumentException("Could not convert " + codeStr + " to a hardware revision, invalid format");

            // The remainder must parse as a whole integer, so A1B fails here.
            if (!int.TryParse(minorPart, out minor))
                throw new ArgumentException("Could not convert " + codeStr + " to a hardware revision, invalid format");

            // Minor must fit the low byte (at most 255); it cannot be negative because the
            // remainder starts with a digit.
            if (minor > Byte.MaxValue)
                throw new ArgumentOutOfRangeException(
                    $"Hardware minor version cannot be larger than {Byte.MaxValue}. Supplied: {codeStr}");

            // Only uppercase A to Z are accepted, so a0 is rejected.
            foreach (char c in majorPart)
                if (c < 'A' || c > 'Z')
                    throw new ArgumentException("Could not convert " + codeStr + " to a hardware revision, invalid format");

            // Convert majorPart (A-ZZ) to a number set
            switch (majorPart.Length)
            {
                // Inverse of the one-letter case in DriveValueToString: A is 0, B is 1.
                case 1:
                    major = (int)majorPart[0] - 65;
                    break;
                // Two letters: AA gives 0 + (0+1)*26 = 26, and ZZ gives 25 + 26*26 = 701.
                case 2:
                    major = (int)majorPart[1] - 65;
                    major += (((int)majorPart[0] + 1 - 65) * 26);
                    break;

                // No letters, as in 5, or three or more letters land here.
                default:
                    throw new ArgumentOutOfRangeException("Hardware revision strings must contain one or two major characters. Supplied: " + codeStr);
            }
            // Major goes in bits 8 and up and minor in the low byte, so B3 gives 1 << 8 | 3 = 259.
            return (major << 8 | minor);
        }

        /// <summary>
        /// Delegates to the provider without calling Refresh, so Value and ValueChanged reflect the
        /// restored value only after a later Refresh.
        /// </summary>
        public void RestoreNvmValue()
        {
            m_dataProvider.RestoreNvmValue();
        }
    }
}
