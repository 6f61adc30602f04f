/*
 * Presents one I/O point whose meaning depends on a mode selector field. The selector's raw value
 * maps to an IoPointConfig, and that config picks which value parameter or field, which filter or
 * PWM frequency setting, and which overload field the point reads and writes. Only the parameters
 * of the current config are subscribed. When the selector changes, handlers move from the old
 * config's parameters to the new one's, the new values are published, and listeners learn that the
 * configuration and supporting parameter changed. The overvoltage field stays subscribed for the
 * point's whole lifetime, and m_lastConfig must always name the config whose handlers are
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Class to manage configurable IO point functionality.
    /// </summary>
    public class ConfigurableIoPoint : IoPointBase
    {
        /// <summary>
        /// Read-only dictionary to map config to parameter values.
        /// </summary>
        private readonly TwoWayReadOnlyDict<IoPointConfig, uint> m_configValueMap;

        /// <summary>
        /// Backing variable for config. Should be called anywhere where you know the configuration has changed. Only populated on config change.
        /// </summary>
        private IoPointConfig m_lastConfig;

        /// <summary>
        /// Parameter registry lookup to allow events based on the IO point configuration.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, IParameterBase> m_valueParams;

        /// <summary>
        /// Parameter field lookup to allow events based on the IO point configuration.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, IParamField> m_valueFields;

        /// <summary>
        /// Filter strength parameter lookup to allow events based on the IO point configuration.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, IParameter<double>> m_filterParams;

        /// <summary>
        /// PWM frequency parameter lookup to allow events based on the IO point configuration.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, IParamField> m_pwmFreqFields;

        /// <summary>
        /// Overload parameter lookup to allow events based on the IO point configuration.
        /// </summary>
        private readonly IReadOnlyDictionary<IoPointConfig, IParamField> m_overloadFields;

        /// <summary>
        /// Output overvoltage is not tied to IO Point mode, so we need a separate parameter field reference
        /// </summary>
        protected IParamField m_overvoltageField;


        /// <summary>
        /// Constructor for the configurable IO point class with the IO selection type parameter, the value parameter lists, the supporting parameter lists, and the overload parameter lists.
        /// </summary>
        public ConfigurableIoPoint(IoPointName name,
            IParamField configParam, TwoWayReadOnlyDict<IoPointConfig, uint> configValueMap,
            Dictionary<IoPointConfig, IParameterBase> valueParams, Dictionary<IoPointConfig, IParamField> valueFields,
            Dictionary<IoPointConfig, IParameter<double>> filterParams, Dictionary<IoPointConfig, IParamField> pwmFreqFields,
            Dictionary<IoPointConfig, IParamField> overloadFields, IParamField outputOverloaded, IParamField overvoltageField,
            IParameter<double> digiLogLowThresh, IParameter<double> digiLogHighThresh)
            : base(name)
        {
            // Set the set of backing variables from constructor parameters
            m_configParam = configParam;
            // A two-way map: the Config getter and the selector handler look up by raw value, and
            // the Config setter looks up by config.
            m_configValueMap = configValueMap;

            // Keep the list of configurations supported as the union of valueFields and valueParams
            m_configs = new List<IoPointConfig>();

            // Set the IO Selection parameter, add a listener, and populate the configuration to the current value.
            m_configParam.ValueChanged.AddHandler(Config_ValueChanged);

            // Add the value params and their keys to the set of configurations
            m_valueParams = valueParams;

            // Configs with a value parameter are listed first. A config that also has a value
            // field is not added a second time below.
            if (m_valueParams != null)
            {
                m_configs.AddRange(m_valueParams.Keys);
            }

            // Add the value fields and their keys to the set of configurations if the set does not already have that configuration
            m_valueFields = valueFields;
            if (m_valueFields != null)
            {
                m_configs.AddRange(m_valueFields.Keys.Where(k => !m_configs.Contains(k)));
            }

            // The filter and PWM maps need not cover every config. A config missing from both has
            // no supporting parameter, and its supporting value reads as 0.
            m_filterParams = filterParams;

            // Set the support parameter backing variables
            m_pwmFreqFields = pwmFreqFields;

            // Set the overload parameter backing variables
            m_overloadFields = overloadFields;

            // Set the overloaded parameter backing variable
            m_outputOverloaded = outputOverloaded;

            // Add a handler to the overvoltage field on the node command structure instance only if the field is enabled on this revision
            m_overvoltageField = overvoltageField;
            // Subscribed once here and released only in Dispose, whatever the config, since the
            // overvoltage state applies in every mode.
            m_overvoltageField?.ValueChanged.AddHandler(OverloadField_ValueChanged);

            // Register the the low and high thresholds
            m_digiLogLowThresh = digiLogLowThresh;
            m_digiLogHighThresh = digiLogHighThresh;

            // Do initial population of the mode
            m_lastConfig = Config;
            // Records the selector's current config before subscribing, so the first selector
            // change unsubscribes exactly the handlers attached here.
            SubscribeToConfig(m_lastConfig);
        }

        /// <summary>
        /// Read/write configurable IO point config - returns the last value when there is no IO selection parameter
        /// </summary>
        public override IoPointConfig Config
        {
            get
            {
                // With no selector field, the point keeps the config recorded last, and the setter
                // does nothing.
                if (m_configParam != null)
                {
                    // Returned when mapping the selector's raw value throws. The exception is
                    // logged through both loggers instead of being passed on.
                    var config = IoPointConfig.Brake;

                    try
                    {
                        config = m_configValueMap[m_configParam.Value];
                    }
                    catch (Exception exception)
                    {
                        TekLogger.LogError("IO Mode upper parameter values are set improperly. Ensure that the IO mode select parameters have been set to factory defaults.", exception);
                        MessageWindowLogger.LogMessage("IO Point Mode Invalid", "Node IO point mode not set to default.", true);
                    }

                    return config;
                }
                else
                {
                    return m_lastConfig;
                }
            }
            set
            {
                // Sends the config's raw value to the selector field as a set request.
                m_configParam?.ValueSetRequest(m_configValueMap[value]);
            }
        }

        /// <summary>
        /// Event handler for when the IO select parameter has changed.
        /// </summary>
        private void Config_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            // Maps the raw selector value carried by the event instead of reading the field again.
            IoPointConfig config;
            try
            {
                config = m_configValueMap[args.NewValue];
            }
            catch (Exception)
            {
                // An unmapped raw value falls back to Brake, as in the Config getter.
                config = IoPointConfig.Brake;
            }

            // Repeated notices of the same mode do nothing, so handlers are never attached twice.
            if (!config.Equals(m_lastConfig))
            {
                // Must unsubscribe the old config before m_lastConfig is overwritten below.
                // Reversing the order would leave the old config's handlers attached.
                UnsubscribeFromConfig(m_lastConfig);
                SubscribeToConfig(config);

                // Invoke has supporting param change
                m_hasSupportingParamChanged.Invoke(this, new EventArgs());

                // Invoke support parameter value change
                m_supportingParamChanged.Invoke(sender, new ValueChangedEventArgs<uint>(SupportingParam));

                // Invoke supporting parameter write access
                m_supportingParamWriteAccessChanged.Invoke(this, new EventArgs());

                // Set the last configuration
                var previousConfig = m_lastConfig;
                m_lastConfig = config;

                // Update the configuration
                m_configChanged.Invoke(sender, new ValueChangedEventArgs<IoPointConfig>(config, previousConfig));
            }
        }

        /// <summary>
        /// Read-only configurable IO point value write access
        /// </summary>
        public override bool ValueWriteAccess
        {
            get
            {
                // A value parameter takes precedence over a value field for the same config. With
                // neither, the value is not writable.
                if (m_valueParams?.ContainsKey(Config) ?? false)
                {
                    return m_valueParams[Config].WriteAccess;
                }
                else
                {
                    return (m_valueFields?.ContainsKey(Config) ?? false) && m_valueFields[Config].WriteAccess;
                }
            }
        }

        /// <summary>
        /// Read/write configurable IO point value
        /// </summary>
        public override uint Value
        {
            get
            {
                if (m_valueParams?.ContainsKey(Config) ?? false)
                {
                    if (m_valueParams[Config] is IParameter<double> doubleParam)
                    {
                        // The cast drops the fractional part, so 3.7 reads as 3.
                        return (uint)doubleParam.Value;
                    }
                    else if (m_valueParams[Config] is IParameter<uint> uintParam)
                    {
                        return uintParam.Value;
                    }

                    // Only double and uint value parameters are handled; any other type throws
                    // here and in the setter.
                    throw new NotSupportedException();
                }
                else if (m_valueFields?.ContainsKey(Config) ?? false)
                {
                    return m_valueFields[Config].Value;
                }

                // Default to zero
                return 0;
            }
            set
            {
                if (m_valueParams?.ContainsKey(Config) ?? false)
                {
                    if (m_valueParams[Config] is IParameter<double> doubleParam)
                    {
                        // The uint is widened to double for the request.
                        doubleParam.ValueSetRequest((double)value);
                    }
                    else if (m_valueParams[Config] is IParameter<uint> uintParam)
                    {
                        uintParam.ValueSetRequest(value);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                else if (m_valueFields?.ContainsKey(Config) ?? false)
                {
                    // Configs with neither a value parameter nor a value field ignore writes.
                    m_valueFields[Config].ValueSetRequest(value);
                }
            }
        }

        /// <summary>
        /// Read-only configurable IO point overload
        /// </summary>
        public override bool Overloaded
        {
            get
            {
                // Some IO mode configurations have very different behaviors for the "overload" field
                bool overloaded = false;
                // Only configs with an overload field use it. Other configs can still report
                // overloaded through overvoltage.
                if (m_overloadFields?.ContainsKey(Config) ?? false)
                {
                    // PWM Push Pull and Open Drain modes have a strange state after the switch shuts off with Output Overvoltage
                    if (m_outputOverloaded != null && (Config == IoPointConfig.PushPullPwmDigitalOut || Config == IoPointConfig.OpenPwmDigitalOut))
                    {
                        // In the two PWM output modes, the mode's field reading 1 counts only
                        // while the output-overloaded flag reads 0. So field 1 with flag 1 reports
                        // not overloaded.
                        overloaded =
                                (m_outputOverloaded.Value == 0u) &&
                                (m_overloadFields[Config].Value == 1u);
                    }
                    else
                    {
                        overloaded = (m_overloadFields[Config].Value == 1u);
                    }
                }

                // Return overvoltage or overloaded
                overloaded = overloaded || m_overvoltageField?.Value == 1u;

                // Overvoltage has already been ORed in for every config. A null overvoltage field
                // compares unequal to 1 and adds nothing.
                return overloaded;
            }
        }

        /// <summary>
        /// Read-only configurable IO point has supporting parameter
        /// </summary>
        public override bool HasSupportingParam => (m_filterParams?.ContainsKey(Config) ?? false) || (m_pwmFreqFields?.ContainsKey(Config) ?? false);

        /// <summary>
        /// Read-only configurable IO point supporting parameter write access
        /// </summary>
        public override bool SupportingParamWriteAccess
        {
            get
            {
                // The filter setting wins over PWM frequency when a config has both. A null entry
                // falls through to the next lookup.
                if (m_filterParams?.ContainsKey(Config) ?? false)
                {
                    var param = m_filterParams[Config];

                    if (param != null)
                    {
                        return param.WriteAccess;
                    }
                }

                if (m_pwmFreqFields?.ContainsKey(Config) ?? false)
                {
                    var pwmFreqField = m_pwmFreqFields[Config];

                    if (pwmFreqField != null)
                    {
                        return pwmFreqField.WriteAccess;
                    }
                }

                // Configs with neither setting report no write access.
                return false;
            }
        }

        /// <summary>
        /// Read/write configurable IO point supporting parameter
        /// </summary>
        public override uint SupportingParam
        {
            get
            {
                if (m_filterParams?.ContainsKey(Config) ?? false)
                {
                    var param = m_filterParams[Config];

                    if (param != null)
                    {
                        // Rounds half away from zero, so a strength of 2.5 reads as 3 and 2.4
                        // reads as 2.
                        return (uint)Math.Round(param.Value, 0, MidpointRounding.AwayFromZero);
                    }
                }

                if (m_pwmFreqFields?.ContainsKey(Config) ?? false)
                {
                    var pwmFreqField = m_pwmFreqFields[Config];

                    if (pwmFreqField != null)
                    {
                        return pwmFreqField.Value;
                    }
                }

                // Default to zero
                return 0;
            }
            set
            {
                if (m_filterParams?.ContainsKey(Config) ?? false)
                {
                    var param = m_filterParams[Config];

                    if (param != null)
                    {
                        // The uint is widened to double for the filter request.
                        param.ValueSetRequest(value);

                        // Returning here keeps the PWM field of the same config from also being
                        // written.
                        return;
                    }
                }

                if (m_pwmFreqFields?.ContainsKey(Config) ?? false)
                {
                    var pwmFreqField = m_pwmFreqFields[Config];

                    if (pwmFreqField != null)
                    {
                        pwmFreqField.ValueSetRequest(value);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for {EcInDigiFilterStrength_U32}
        /// </summary>
        private void Filter_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            // Drops events from filter parameters while the current config has no filter.
            if (m_filterParams?.ContainsKey(Config) ?? false)
            {
                // Decodes the new bytes as a double and rounds them the same way as the getter.
                // With no bytes in the event, it reads SupportingParam instead.
                var suppParam = args.NewValue != null ? (uint)Math.Round(TConverter.GetAsT<double>(args.NewValue), 0, MidpointRounding.AwayFromZero) : SupportingParam;

                // Invoke supporting parameter value change
                m_supportingParamChanged.Invoke(sender, new ValueChangedEventArgs<uint>(suppParam));
            }
        }

        /// <summary>
        /// Event handler for {AuxDOStepDurPlsWidth_U32} and all other PWM frequency registers
        /// </summary>
        private void PwmFreq_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            // Forwards the new frequency only while the current config has a PWM frequency field.
            if (m_pwmFreqFields?.ContainsKey(Config) ?? false)
            {
                // Invoke supporting parameter value change
                m_supportingParamChanged.Invoke(sender, new ValueChangedEventArgs<uint>(args.NewValue));
            }
        }

        /// <summary>
        /// Removes the event handlers from the parameters used by the given configuration
        /// </summary>
        private void UnsubscribeFromConfig(IoPointConfig config)
        {
            // Remove event handlers from the value registers
            if (m_valueParams?.ContainsKey(config) ?? false)
            {
                // Mirrors SubscribeToConfig, where the value parameter and value field are
                // exclusive per config, so this else-if removes exactly the handlers that were
                // added.
                m_valueParams[config].ValueChanged.RemoveHandler(ValueParam_ValueChanged);
                m_valueParams[config].WriteAccessChanged.RemoveHandler(ValueWriteAccess_ValueChanged);
            }
            else if (m_valueFields?.ContainsKey(config) ?? false)
            {
                m_valueFields[config].ValueChanged.RemoveHandler(ValueField_ValueChanged);
                m_valueFields[config].WriteAccessChanged.RemoveHandler(ValueWriteAccess_ValueChanged);
            }

            // Remove event handlers from the filter registers
            if (m_filterParams?.ContainsKey(config) ?? false)
            {
                m_filterParams[config].ValueChanged.RemoveHandler(Filter_ValueChanged);
                m_filterParams[config].WriteAccessChanged.RemoveHandler(SupportingParamWriteAccess_ValueChanged);
            }

            // Remove event handlers from the PWM frequency registers
            if (m_pwmFreqFields?.ContainsKey(config) ?? false)
            {
                m_pwmFreqFields[config].ValueChanged.RemoveHandler(PwmFreq_ValueChanged);
                m_pwmFreqFields[config].WriteAccessChanged.RemoveHandler(SupportingParamWriteAccess_ValueChanged);
            }

            // Remove event handlers from the overload registers
            if (m_overloadFields?.ContainsKey(config) ?? false)
            {
                m_overloadFields[config].ValueChanged.RemoveHandler(OverloadField_ValueChanged);
                // The shared output-overloaded flag is detached along with the mode's overload
                // field, because SubscribeToConfig attaches both together.
                m_outputOverloaded?.ValueChanged.RemoveHandler(OverloadField_ValueChanged);
            }
        }

        /// <summary>
        /// Adds event handlers to the parameters used by the given configuration and publishes their current values and the overload state
        /// </summary>
        private void SubscribeToConfig(IoPointConfig config)
        {
            // Add event handlers to the value registers
            if (m_valueParams?.ContainsKey(config) ?? false)
            {
                // Handlers added in this method are removed by UnsubscribeFromConfig for the same
                // config. Each branch also raises an initial value event, so listeners see the new
                // config's state at once.
                m_valueParams[config].ValueChanged.AddHandler(ValueParam_ValueChanged);
                m_valueParams[config].WriteAccessChanged.AddHandler(ValueWriteAccess_ValueChanged);

                // Initialize the value
                m_valueChanged.Invoke(this, new ValueChangedEventArgs<uint>(m_valueParams[config] is IParameter<double> doubleParam ? (uint)doubleParam.Value : BitConverter.ToUInt32(m_valueParams[config].ValueRaw)));
            }
            else if (m_valueFields?.ContainsKey(config) ?? false)
            {
                m_valueFields[config].ValueChanged.AddHandler(ValueField_ValueChanged);
                m_valueFields[config].WriteAccessChanged.AddHandler(ValueWriteAccess_ValueChanged);

                // Initialize the value
                m_valueChanged.Invoke(this, new ValueChangedEventArgs<uint>(m_valueFields[config].Value));
            }

            // Add event handlers to the filter registers
            if (m_filterParams?.ContainsKey(config) ?? false)
            {
                m_filterParams[config].ValueChanged.AddHandler(Filter_ValueChanged);
                m_filterParams[config].WriteAccessChanged.AddHandler(SupportingParamWriteAccess_ValueChanged);

                // Initialize the value
                m_supportingParamChanged.Invoke(this, new ValueChangedEventArgs<uint>((uint)Math.Round(m_filterParams[config].Value, 0, MidpointRounding.AwayFromZero)));
            }

            // Add event handlers to the PWM frequency registers
            if (m_pwmFreqFields?.ContainsKey(config) ?? false)
            {
                m_pwmFreqFields[config].ValueChanged.AddHandler(PwmFreq_ValueChanged);
                m_pwmFreqFields[config].WriteAccessChanged.AddHandler(SupportingParamWriteAccess_ValueChanged);

                // Initialize the value
                m_supportingParamChanged.Invoke(this, new ValueChangedEventArgs<uint>(m_pwmFreqFields[config].Value));
            }

            // Add event handlers to the overload registers
            if (m_overloadFields?.ContainsKey(config) ?? false)
            {
                // The output-overloaded flag is attached only for configs with an overload field.
                // The overload event below is raised in every case; for configs without an
                // overload field it reflects only overvoltage.
                m_overloadFields[config].ValueChanged.AddHandler(OverloadField_ValueChanged);
                m_outputOverloaded?.ValueChanged.AddHandler(OverloadField_ValueChanged);
            }

            // Update the overload
            m_overloadChanged.Invoke(this, new ValueChangedEventArgs<uint>((uint)(Overloaded ? 1 : 0)));
        }

        /// <summary>
        /// Dispose of the ConfigurableIoPoint, releasing the event handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Base disposal runs first. Then, when disposing is true, the handlers attached in
                // the constructor and by SubscribeToConfig are removed, with m_lastConfig
                // selecting the current set.
                base.Dispose(disposing);

                if (disposing)
                {
                    // Remove output overvoltage handler
                    m_overvoltageField?.ValueChanged.RemoveHandler(OverloadField_ValueChanged);

                    // Remove the IO selection handler
                    m_configParam?.ValueChanged.RemoveHandler(Config_ValueChanged);

                    // Remove the current value & filter handlers
                    UnsubscribeFromConfig(m_lastConfig);

                    // These events are disposed only after every parameter handler has been
                    // detached.
                    m_valueWriteChanged.Dispose();
                    m_valueChanged.Dispose();
                }

                m_disposed = true;
            }
        }
    }
}
