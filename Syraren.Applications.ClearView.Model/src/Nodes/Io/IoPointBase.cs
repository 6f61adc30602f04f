/*
 * Implements the shared behaviour of one I/O pin on top of optional parameters: config,
 * supporting, overload and threshold parameters, plus a set of weak events. Each getter falls back
 * to false, 0 or null when its parameter is absent. Several event getters hand out the parameter's
 * own event instead of a local one. Derived points fill the protected fields and subscribe the
 * protected handlers, which forward parameter notifications into the local events. The m_isBrake
 * flag puts the point in brake mode: only the Brake config is supported, value writes are refused
 * by default and some event getters throw.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// A base class for implementing IIoPoint, including all properties and
    /// weak event management. Child classes should only worry about implementing
    /// methods and data types.
    /// </summary>
    public class IoPointBase : IIoPoint
    {
        #region Fields
        /// <summary>
        /// When null, the config is reported read-only and the local config-writability event is
        /// handed out instead.
        /// </summary>
        protected IParamField? m_configParam;
        /// <summary>
        /// Configs a non-brake point accepts; null means it accepts none.
        /// </summary>
        protected List<IoPointConfig>? m_configs;

        protected IParameter<uint>? m_supportingParam;

        protected IParamField? m_outputOverloaded;

        protected IParameter<double>? m_digiLogLowThresh;
        protected IParameter<double>? m_digiLogHighThresh;

        /// <summary>
        /// Set by brake subclasses; it is read by SupportsConfig, ValueWriteAccess and the event
        /// getters that throw.
        /// </summary>
        protected bool m_isBrake;
        protected bool m_disposed;

        // weak events
        protected readonly WeakEvent<EventArgs> m_valueWriteChanged = new WeakEvent<EventArgs>();
        /// <summary>
        /// Local events owned and disposed by this point; getters that return a parameter's own
        /// event do not use them.
        /// </summary>
        protected readonly WeakEvent<ValueChangedEventArgs<uint>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<uint>>();
        protected readonly WeakEvent<EventArgs> m_configWriteChanged = new WeakEvent<EventArgs>();
        protected readonly WeakEvent<ValueChangedEventArgs<IoPointConfig>> m_configChanged = new WeakEvent<ValueChangedEventArgs<IoPointConfig>>();
        protected readonly WeakEvent<EventArgs> m_overloadChanged = new WeakEvent<EventArgs>();
        protected readonly WeakEvent<EventArgs> m_hasSupportingParamChanged = new WeakEvent<EventArgs>();
        protected readonly WeakEvent<EventArgs> m_supportingParamWriteAccessChanged = new WeakEvent<EventArgs>();
        protected readonly WeakEvent<ValueChangedEventArgs<uint>> m_supportingParamChanged = new WeakEvent<ValueChangedEventArgs<uint>>();
        #endregion

        #region Public Members
        public IoPointBase(IoPointName name)
        {
            Name = name;
        }

        #region IIoPoint
        public IoPointName Name { get; }

        /// <summary>
        /// A brake point accepts only Brake, whatever m_configs holds; any other point accepts a
        /// config only if m_configs contains it.
        /// </summary>
        public bool SupportsConfig(IoPointConfig config)
        {
            if (m_isBrake)
            {
                return config.Equals(IoPointConfig.Brake);
            }
            else
            {
                return m_configs == null ? false : m_configs.Contains(config);
            }
        }

        public bool ConfigWriteAccess => m_configParam == null ? false : m_configParam.WriteAccess;
        /// <summary>
        /// The choice between the parameter's event and the local one is made on each read, so a
        /// subscription taken before m_configParam is set stays on the local event.
        /// </summary>
        public IWeakEvent<EventArgs> ConfigWriteAccessChanged => m_configParam == null ? m_configWriteChanged : m_configParam.WriteAccessChanged;

        public virtual IoPointConfig Config { get; set; }
        public IWeakEvent<ValueChangedEventArgs<IoPointConfig>> ConfigChanged => m_configChanged;

        /// <summary>
        /// Default writability is false for brake points and true for all others; subclasses backed
        /// by real parameters override it.
        /// </summary>
        public virtual bool ValueWriteAccess => !m_isBrake;
        public IWeakEvent<EventArgs> ValueWriteAccessChanged => m_valueWriteChanged;
        protected void ValueWriteAccess_ValueChanged(object sender, EventArgs args)
        {
            m_valueWriteChanged.Invoke(sender, args);
        }

        public virtual uint Value { get; set; }
        public IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged => m_valueChanged;

        /// <summary>
        /// Converts the raw bytes to uint, truncating a double parameter's value. When the bytes
        /// are null it reports the current point value instead, and the old value is always
        /// passed as 0.
        /// </summary>
        protected void ValueParam_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            var newVal = args.NewValue == null ? Value
                : sender is IParameter<double> ? (uint)TConverter.GetAsT<double>(args.NewValue) : TConverter.GetAsT<uint>(args.NewValue);
            var oldVal = 0U;
            m_valueChanged.Invoke(sender, new ValueChangedEventArgs<uint>(newVal, oldVal));
        }

        protected void ValueField_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            m_valueChanged.Invoke(sender, args);
        }

        /// <summary>
        /// By default this is true whenever a config list exists and false otherwise; subclasses
        /// may override it with a real status.
        /// </summary>
        public virtual bool Overloaded => m_configs == null ? false : true;

        /// <summary>
        /// For brake points, just reading this getter throws NotImplementedException, so callers
        /// must know the point kind before subscribing; the same holds for the supporting-parameter
        /// event getters below.
        /// </summary>
        public IWeakEvent<EventArgs> OverloadedChanged => m_isBrake == false ? m_overloadChanged : throw new NotImplementedException();

        /// <summary>
        /// Passes the field's args through unchanged to the overload event.
        /// </summary>
        protected void OverloadField_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            m_overloadChanged.Invoke(sender, args);
        }

        public virtual bool HasSupportingParam => m_supportingParam == null ? false : true;
        public IWeakEvent<EventArgs> HasSupportingParamChanged => m_isBrake == false ? m_hasSupportingParamChanged : throw new NotImplementedException();

        /// <summary>
        /// Reads as 0 and ignores writes when no supporting parameter exists.
        /// </summary>
        public virtual uint SupportingParam
        {
            get => m_supportingParam == null ? 0 : m_supportingParam.Value;
            set => m_supportingParam?.ValueSetRequest(value);
        }

        public IWeakEvent<ValueChangedEventArgs<uint>> SupportingParamChanged => m_isBrake == false ? m_supportingParamChanged : throw new NotImplementedException();

        /// <summary>
        /// Same conversion as ValueParam_ValueChanged but raises the supporting-parameter event; a
        /// null byte array falls back to the current parameter value.
        /// </summary>
        protected void SupportingParam_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            var newVal = args.NewValue == null ? SupportingParam : TConverter.GetAsT<uint>(args.NewValue);
            var oldVal = 0U;
            m_supportingParamChanged.Invoke(sender, new ValueChangedEventArgs<uint>(newVal, oldVal));
        }

        public virtual bool SupportingParamWriteAccess => m_supportingParam == null ? false : m_supportingParam.WriteAccess;
        public IWeakEvent<EventArgs> SupportingParamWriteAccessChanged => m_isBrake == false ? m_supportingParamWriteAccessChanged : throw new NotImplementedException();

        protected void SupportingParamWriteAccess_ValueChanged(object sender, EventArgs args)
        {
            m_supportingParamWriteAccessChanged.Invoke(sender, args);
        }

        public bool DigiLogLowWriteAccess => m_digiLogLowThresh == null ? false : m_digiLogLowThresh.WriteAccess;
        /// <summary>
        /// Null when the threshold parameter is absent, so subscribers must check for null.
        /// </summary>
        public IWeakEvent<EventArgs>? DigiLogLowWriteAccessChanged => m_digiLogLowThresh?.WriteAccessChanged;

        public uint DigiLogLowThresh
        {
            // The double threshold is truncated toward zero when read, so 2.7 reads as 2. Writes
            // send the uint, which converts exactly to double.
            get => (uint)((m_digiLogLowThresh == null) ? 0 : m_digiLogLowThresh.Value);
            set => m_digiLogLowThresh?.ValueSetRequest(value);
        }
        public IWeakEvent<ValueChangedEventArgs<byte[]>>? DigiLogLowThreshChanged => m_digiLogLowThresh?.ValueChanged;

        public bool DigiLogHighWriteAccess => m_digiLogHighThresh == null ? false : m_digiLogHighThresh.WriteAccess;
        public IWeakEvent<EventArgs>? DigiLogHighWriteAccessChanged => m_digiLogHighThresh?.WriteAccessChanged;

        public uint DigiLogHighThresh
        {
            // Same truncation as the low threshold; a missing parameter reads as 0 and a write
            // does nothing.
            get => (uint)((m_digiLogHighThresh == null) ? 0 : m_digiLogHighThresh.Value);
            set => m_digiLogHighThresh?.ValueSetRequest(value);
        }

        public IWeakEvent<ValueChangedEventArgs<byte[]>>? DigiLogHighThreshChanged => m_digiLogHighThresh?.ValueChanged;
        #endregion
        #endregion

        #region Private members

        // some added disposal work will be done in inheriting classes.
        protected virtual void Dispose(bool disposing)
        {
            // Handlers are removed before the events are disposed, and the guard stops a second
            // call from disposing the events twice.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // unsubscribe from data changes.
                    m_supportingParam?.WriteAccessChanged.RemoveHandler(SupportingParamWriteAccess_ValueChanged);
                    m_supportingParam?.ValueChanged.RemoveHandler(SupportingParam_ValueChanged);

                    // dispose of weak events
                    m_valueWriteChanged.Dispose();
                    m_valueChanged.Dispose();
                    m_configWriteChanged.Dispose();
                    m_configChanged.Dispose();
                    m_overloadChanged.Dispose();
                    m_hasSupportingParamChanged.Dispose();
                    m_supportingParamWriteAccessChanged.Dispose();
                    m_supportingParamChanged.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Public entry point; subclasses extend cleanup by overriding Dispose(bool) and calling
        /// the base version.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
