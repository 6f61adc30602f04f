using System;
using System.Linq;
using System.Text;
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
    ///     Parameter class for parameters that are ASCII STRINGs
    /// </summary>
    internal class EcParameterString : IEcParameter<string>, IEcParameterBase
    {
        private readonly cliIEtherCatParameter m_parameter;
        private readonly IWriteAccessProvider m_writeAccessProvider;
        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        private byte[] m_valueRaw;
        private readonly object m_valueLock = new object();

        private readonly ILogger<EcParameterString> m_logger = LoggerFactorySingleton.Instance.CreateLogger<EcParameterString>();
        private readonly IEventCollection m_events = EventCollection.Instance;

        public IWeakEvent<ValueChangedEventArgs<string>> MinValueChanged { get; } = new WeakEvent<ValueChangedEventArgs<string>>();

        public IWeakEvent<ValueChangedEventArgs<string>> MaxValueChanged { get; } = new WeakEvent<ValueChangedEventArgs<string>>();

        public EcParameterString(cliIEtherCatParameter param, IWriteAccessProvider writeAccessProvider, string desc, string parentDesc = null, IUnit unit = null)
        {
            m_parameter = param;

            m_writeAccessProvider = writeAccessProvider;
            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProviderWriteAccessChanged);

            Description = desc;
            ParentDesc = parentDesc;

            m_valueRaw = m_parameter.Value.ToArray();
            
            UnitType = unit ?? Prefix.None;
        }

        #region Value-specific/unit-specific setup

        #region ValueChanged
        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged { get { return m_valueChanged; } }
        protected virtual void OnValueChanged(byte[] newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue));
        }
        #endregion

        #region ValueRaw
        public byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_valueRaw.ToArray();
                }
            }
            protected set
            {
                lock (m_valueLock)
                {
                    // values passed into ValueRaw are generally converted results from
                    // formatted strings. They are converted to hex, which converts them
                    // to an appropriately sized byte array for the hex representation of
                    // the formatted value. In some cases, the hex representation will
                    // actually be smaller than the size of the parameter, such as when
                    // the the hex representation is a string like 0x5 (converts to a
                    // 1 byte array of size 1)
                    // Here we resize to at least the correct value (and it doesn't resize
                    // if it is currently larger)
                    Array.Resize(ref value, (int)m_parameter.Size);

                    if (m_valueRaw.SequenceEqual(value)) return;
                    m_valueRaw = value;
                }
                OnValueChanged(value);
            }
        }
        #endregion

        public void ValueSetRequest(byte[] value)
        {
            lock(m_valueLock)
            {
                try
                {
                    // values passed into this function will always be a byte[] whose
                    // length matches the size of the parameter. For utf-8 strings,
                    // this will already be the proper size. Otherwise, the GUI's use
                    // of ReportValue will generally return a hex string of size 1 for
                    // a value of 0x0, in which case this property will result in the
                    // correct byte[] size (1 byte).
                    Array.Resize(ref value, (int)m_parameter.Size);

                    m_parameter.Value = value;                    
                }
                catch (Exception e)
                {
                    m_logger.LogWarning($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
            Refresh();
        }

        /// <summary>
        /// Returns a value that will be displayed in the Value Report subwindow. Generally requests
        /// the value formatted in hex (when values passed in actually only need the 0x portion, since
        /// the user already knows it is hex and doesn't re-provide it when requesting changes. ex: ValueSetRequest(0x6062) vs ValueSetRequest("6062")
        /// </summary>
        public string ReportValue
        {
            get
            {
                // don't fail if double.ValueDouble result is NaN (that happens for parameters that do not convert well to a double, or are strings
                return double.IsNaN(m_parameter.ValueDouble)
                    ? $"{Value}"
                    : $"{ValueRaw.BufferToString()} " + $"({m_parameter.ValueDouble})"; // it sends back a double when converted, so safer to report it with decimal places like display above
            }
        }

        #endregion

        #region IParameter

        public uint Index { get { return m_parameter.Index; } }

        public uint SubIndex { get { return m_parameter.Subindex; } }
        
        public string Description { get; }
        public string ParentDesc { get; }

        public IWeakEvent<EventArgs> WriteAccessChanged { get { return m_writeAccessChanged; } }
        private void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }
        private void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }
        public bool WriteAccess => m_writeAccessProvider.WriteAccess;

        public void Refresh()
        {
            // updates m_parameter for the latest values present on the Node
            m_parameter.Refresh();

            // sets our internal byte[] values to the refreshed values
            ValueRaw = m_parameter.Value.ToArray();
        }

        public bool HasValueWatchers => m_valueChanged.HasHandlers;

        #endregion

        #region IParameter<string>

        public void ValueSetRequest(string value)
        {
            lock (m_valueLock)
            {
                try
                {
                    // Convert the value to hex (the class will record it into the parameter as raw bytes
                    // which is then refreshed, so the new value will appear)
                    // IParameterString setters do the validation and return the appropriate conversion to
                    // hex. All conversions to raw bytes then happen above in the value setters.
                    var hex = ConvertFormattedValueToHex(value);

                    if (string.IsNullOrWhiteSpace(hex)) return;

                    m_parameter.Value = HexHelper.HexToByteArray(hex);
                }
                catch (Exception e)
                {
                    m_logger.LogWarning($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    m_events.Add(new ExceptionEvent(e));
                }
            }
            Refresh();
        }

        public string Value
        {
            get
            {
                // Check if this parameter should be displayed in string format
                if(m_parameter.IsString)
                {
                    return Encoding.UTF8.GetString(ValueRaw);
                }
                // otherwise value is done with a hex display
                else
                {
                    return ValueRaw.BufferToString();
                }
            }
        }

        #region MinValue/MaxValue

        public string MinValue
        {
            get 
            {
                // Node.GetMin is not a thing, can't set a min right now
                return string.Empty;
            }
            set => throw new NotSupportedException();
        }
        public string MaxValue 
        { 
            get
            {
                return string.Empty;
            }
            set => throw new NotSupportedException();
        }

        public bool UseMinMax => false;
        #endregion

        public IUnit UnitType { get; }

        public string ValueValidate(string value)
        {
            return value;
        }

        /// <summary>
        /// Converts a user-entered GUI value into a hex value corresponding to what is stored on the device.
        /// Hex values need to return back with a wantLeadingZero: true
        /// </summary>
        public string ConvertFormattedValueToHex(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return null;
            try
            {
                byte[] arrConvert;
                if(m_parameter.IsString)
                {
                    arrConvert = Encoding.ASCII.GetBytes(value);
                }
                else if (m_parameter.IsHexDisplay == true || double.IsNaN(m_parameter.ValueDouble) || value.StartsWith("0x",StringComparison.InvariantCultureIgnoreCase))
                {
                    // converts string in strings like 58123 or 0x345 to hex any time they are provided to us
                    arrConvert = HexHelper.HexToByteArray(value);
                }
                else // otherwise it's probably a double translated to some decimal value, not supported
                    return null;

                // Also need to convert it to the GUI-provided value
                Array.Resize(ref arrConvert, (int)m_parameter.Size);
                return arrConvert.BufferToString(wantLeadingZero: true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a value (retrieved via Refresh()) into a formatted value that will be displayed in the GUI
        /// </summary>
        public string ConvertHexToFormattedValue(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return null;
            try
            {
                byte[] arrConvert = HexHelper.HexToByteArray(value);
                if(arrConvert.Length != this.m_parameter.Size)
                {
                    Array.Resize(ref arrConvert, (int)m_parameter.Size);
                }

                if(m_parameter.IsString)
                    // get rid of those \0 null strings at the end
                    return Encoding.UTF8.GetString(arrConvert).Replace("\0",string.Empty);
                else if (m_parameter.IsHexDisplay == true || double.IsNaN(m_parameter.ValueDouble))
                {
                    // return a hex formatted string
                    return arrConvert.BufferToString(wantLeadingZero: true);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
