/*
 * Wraps an integer drive parameter so that, while a gain-tracking field reads 1, every value
 * written through ValueSetRequest is also written to a second parameter. Nearly every member
 * forwards straight to the wrapped out parameter, so reads, limits, events and write access are
 * those of that parameter. When the tracking field changes to a non-zero value, the handler copies
 * the out parameter's current value to the second parameter, unless Initializing is true. The
 * constructor sets Initializing and nothing in this class clears it, so the owner must set it
 * false through the internal property before field changes copy anything.
 */
using System;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// A parameter which wraps another parameter that can be used to also write another (zero offset) parameter 
    /// when the value of the out parameter updates. This class differs from <see cref="ZeroParameterWrapper{T}"/>
    /// in that it does not allow a sampled buffer for the zero parameter. It is read-only, and the Zero value
    /// is updated in <see cref="ValueSetRequest(int)" />.
    /// </summary>
    internal class TrackGainsParameter : INodeParameter<int>
    {
        #region Fields
        /// <summary>
        /// Supplies every forwarded member and is always written before the second parameter.
        /// </summary>
        private readonly INodeParameter<int> m_outParam;
        /// <summary>
        /// May be null; then every tracking write is skipped.
        /// </summary>
        private readonly IParameter<int> m_zeroParam;
        /// <summary>
        /// Field whose value of 1 turns tracking on; when null, no handler is attached and tracking
        /// writes are skipped.
        /// </summary>
        private readonly IParamField m_trackGains;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="TrackGainsParameter"/> class.
        /// </summary>
        /// <param name="outParam">The value to track as the parameter changes.</param>
        /// <param name="zeroParam">The value to update when the out parameter changes.
        /// If null the Write operations are skipped.</param>
        public TrackGainsParameter(INodeParameter<int> outParam, IParameter<int> zeroParam, IParamField trackGains )
        {
            // Set before the handler is attached, so no field change is acted on until the owner
            // clears it.
            Initializing = true;
            m_outParam = outParam;
            m_zeroParam = zeroParam;
            m_trackGains = trackGains;
            
            m_trackGains?.ValueChanged.AddHandler(TrackGains_ValueChanged);
        }

        ~TrackGainsParameter()
        {
            // Detaches from the tracking field so it stops calling back into this object.
            m_trackGains?.ValueChanged.RemoveHandler(TrackGains_ValueChanged);
        }
        #region Events

        private void TrackGains_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            if (Initializing)
                return;
            // Any non-zero value passes here, but WriteTrackedValue also needs the field to read
            // exactly 1, so a value of 2 copies nothing; turning tracking off with 0 never writes.
            if(args.NewValue!=0)
                WriteTrackedValue(m_outParam.Value);
        }

        #endregion

        private void WriteTrackedValue(int value)
        {
            // Both conditions are read at write time: the second parameter must currently grant
            // write access and the field must read 1; otherwise the value is dropped without
            // notice.
            if (m_zeroParam?.WriteAccess == true && m_trackGains?.Value == 1)
            {
                m_zeroParam.ValueSetRequest(value);
            }
        }
        #region Implementation of IParameterBase

        /// <inheritdoc cref="IParameter{T}.ValueSetRequest" />
        public void ValueSetRequest(int value)
        {
            // The out parameter is written first; the second parameter then receives the requested
            // value exactly as passed, and Initializing does not block this path.
            m_outParam.ValueSetRequest(value);
            WriteTrackedValue(value);
        }

        /// <inheritdoc />
        public void ValueSetRequest(byte[] value)
        {
            // Reads the first four bytes in host byte order; BitConverter throws for fewer than
            // four bytes and ignores any beyond.
            ValueSetRequest(BitConverter.ToInt32(value));
        }

        /// <inheritdoc cref="IParameterBase.ValueChanged" />
        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_outParam.ValueChanged;

        /// <inheritdoc cref="IParameterBase.ValueRaw" />
        public byte[] ValueRaw => m_outParam.ValueRaw;

        /// <inheritdoc cref="IParameterBase.WriteAccessChanged"/>
        public IWeakEvent<EventArgs> WriteAccessChanged => m_outParam.WriteAccessChanged;

        /// <inheritdoc cref="IParameterBase.WriteAccess" />
        public bool WriteAccess => m_outParam.WriteAccess;

        public bool HasValueWatchers => m_outParam.HasValueWatchers;

        #endregion

        #region Implementation of INotifyValues

        /// <inheritdoc cref="INotifyValues.Refresh" />
        public void Refresh()
        {
            m_outParam.Refresh();
        }

        /// <inheritdoc />
        public byte[] ValueValidate(byte[] value)
        {
            return m_outParam.ValueValidate(value);
        }

        #endregion

        #region Implementation of INodeParameter<T>

        /// <inheritdoc cref="INodeParameter{T}.MinValueChanged"/>
        public IWeakEvent<ValueChangedEventArgs<int>> MinValueChanged => m_outParam.MinValueChanged;

        /// <inheritdoc cref="INodeParameter{T}.MinValue"/>
        public int MinValue
        {
            get => m_outParam.MinValue;
            // Limits are set on the out parameter only; the second parameter keeps its own.
            set => m_outParam.MinValue = value;
        }

        /// <inheritdoc cref="INodeParameter{T}.MaxValueChanged"/>
        public IWeakEvent<ValueChangedEventArgs<int>> MaxValueChanged => m_outParam.MaxValueChanged;

        /// <inheritdoc cref="INodeParameter{T}.MaxValue"/>
        public int MaxValue
        {
            get => m_outParam.MaxValue;
            set => m_outParam.MaxValue = value;
        }

        /// <inheritdoc cref="INodeParameter{T}.UseMinMax"/>
        public bool UseMinMax
        {
            get => m_outParam.UseMinMax;
            set => m_outParam.UseMinMax = value;
        }

        /// <inheritdoc cref="INodeParameter{T}.ScaleFromBase"/>
        public double ScaleFromBase => m_outParam.ScaleFromBase;

        #endregion

        #region Implementation of INodeParameterBase

        /// <inheritdoc cref="INodeParameterBase.Description" />
        public string Description => m_outParam.Description;

        /// <inheritdoc cref="INodeParameterBase.ParamKey" />
        public ParameterKeys ParamKey => m_outParam.ParamKey;

        /// <inheritdoc cref="INodeParameterBase" />
        public ParamGroups ParamGroup => m_outParam.ParamGroup;

        /// <inheritdoc cref="INodeParameterBase.ParamType" />
        public ParamTypes ParamType => m_outParam.ParamType;

        /// <inheritdoc cref="INodeParameterBase.Size" />
        public uint Size => m_outParam.Size;

        /// <inheritdoc cref="INodeParameterBase.AccessLevel" />
        public cliNodeAccessLevel AccessLevel => m_outParam.AccessLevel;

        /// <inheritdoc cref="INodeParameterBase.NonVolatile" />
        public bool NonVolatile => m_outParam.NonVolatile;

        /// <inheritdoc cref="INodeParameterBase.WriteNonVolatile" />
        public bool WriteNonVolatile
        {
            get => m_outParam.WriteNonVolatile;
            set => m_outParam.WriteNonVolatile = value;
        }

        /// <inheritdoc cref="INodeParameterBase.CliUnitTypes"/>
        public cliUnitTypes CliUnitTypes => m_outParam.CliUnitTypes;

        /// <summary>
        /// If true the watchers arent updated writing the tracked parameter
        /// </summary>
        internal bool Initializing { get; set; }
        #endregion


        #region Implementation of INodeParameterBase

        /// <inheritdoc cref="INodeParameterBase.DriveParamIndex" />
        public ushort DriveParamIndex()
        {
            return m_outParam.DriveParamIndex();
        }

        /// <inheritdoc cref="INodeParameterBase.ReloadDefault" />
        public void ReloadDefault()
        {
            m_outParam.ReloadDefault();
        }

        /// <inheritdoc cref="INodeParameterBase.RestoreNvmValue" />
        public void RestoreNvmValue()
        {
            m_outParam.RestoreNvmValue();
        }

        /// <inheritdoc cref="INodeParameter{T}.Value" />
        public int Value => m_outParam.Value;

        /// <summary>
        /// Validation is the out parameter's alone; the second parameter's limits are not
        /// consulted.
        /// </summary>
        public int ValueValidate(int value)
        {
            return m_outParam.ValueValidate(value);
        }
        #endregion
    }
}
