/*
 * Wraps one drive parameter of numeric type T, keeping a locked local copy of its value and bounds
 * and reading and writing the device through m_cliIInfoEx. Construction applies any fixed base
 * limits from the parameter info, then asks ParamDefaultBounds for default limits, and finally
 * reads the live value. Writes go through ValueSetRequest, which clamps to MinValue and MaxValue,
 * writes the live parameter, mirrors it to the NVM copy when allowed, and reads back with Refresh
 * so Value reflects the device. Value, MinValue and MaxValue raise their change events only after
 * leaving m_valueLock. Parameters without NVM keep a local substitute value for RestoreNvmValue.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// T must support CompareTo for bound checks and must convert through TConverter, because the
    /// device side only exchanges doubles.
    /// </summary>
    internal class NodeParameter<T> : NodeParameterBase, INodeParameter<T>  where T : IConvertible, IComparable
    {
        private readonly cliIInfoEx m_cliIInfoEx;
        private T m_value;
        /// <summary>
        /// Last value seen while WriteNonVolatile was on; RestoreNvmValue sends it back for
        /// parameters that have no NVM copy on the device.
        /// </summary>
        private T m_fakeNvmValue;
        private T m_minValue;
        private T m_maxValue;
        /// <summary>
        /// Fixed limits from the parameter info; once m_useBaseMinMax is true, MinValue and
        /// MaxValue can never be set outside them.
        /// </summary>
        private readonly T m_baseMinValue;
        private readonly T m_baseMaxValue;
        private readonly bool m_useBaseMinMax;

        private readonly WeakEvent<ValueChangedEventArgs<T>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<T>>();
        private readonly WeakEvent<ValueChangedEventArgs<T>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<T>>();

        public NodeParameter(cliIInfoEx cliIInfoEx, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
            : base(paramInfo, writeAccessProvider)
        {
            m_cliIInfoEx = cliIInfoEx;

            //Parameters may come preconfigured with bounds that we must respect, these must have priority
            if (m_paramInfo.UseBaseMinMax == true)
            {
                // This flag must be set before MinValue and MaxValue are assigned, because their
                // setters clamp against the base limits only when it is true.
                m_useBaseMinMax = true;
                m_baseMinValue = TConverter.GetAsT<T>(m_paramInfo.BaseMinValue);
                m_baseMaxValue = TConverter.GetAsT<T>(m_paramInfo.BaseMaxValue);

                UseMinMax = true;
                // Default bounds applied next go through the same setters, so they can narrow
                // these but never widen them: with a base min of 0, a default min of 5 gives
                // MinValue 5, while a default min of -511 leaves it at 0.
                MinValue = m_baseMinValue;
                // The later |= keeps UseMinMax true here even when ParamDefaultBounds has no entry
                // for this key.
                MaxValue = m_baseMaxValue;
            }

            //Now attempt to set bounds via ParamDefaultBounds
            UseMinMax |= ParamDefaultBounds.SetupParamBounds<T>(this);

            //Record the current value as NVM value in case this is not an NVM param. This will be returned when asked for an NVM value that is not NVM
            m_fakeNvmValue = Value;

            //By default you want to write to NVM wherever possible
            m_writeNonVolatile = true;

            //Retrieve the Value for this parameter
            Refresh();
        }

        /// <summary>
        /// Releases the two bound-change events when the object is collected.
        /// </summary>
        ~NodeParameter()
        {
            m_minValueChanged.Dispose();
            m_maxValueChanged.Dispose();
        }

        /// <summary>
        /// Gets the parameter value converted to a little endian byte array
        /// </summary>
        public override byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    // Value takes the same lock again, which works because a C# lock is re-entrant
                    // on the owning thread.
                    return TConverter.GetAsBytes(Value);
                }
            }
        }

        /// <summary>
        /// Sets a parameter using the raw data from a little endian byte array
        /// </summary>
        /// <param name="value">New value to set</param>
        public override void ValueSetRequest(byte[] value)
        {
            try
            {
                T typedValue;
                lock (m_valueLock)
                {
                    // The bytes pass through the byte-form ValueValidate and are converted to T;
                    // the typed overload then clamps again, writes and refreshes.
                    value = ValueValidate(value);
                    typedValue = TConverter.GetAsT<T>(value);
                }
                ValueSetRequest(typedValue);
            }
            catch (Exception e)
            {
                // A conversion or write failure is logged and shown to the user, never
                // rethrown to the caller.
                TekLogger.LogWarn($"Failed to write to parameter {m_paramIndex}({Description}) with exception: {e.Message}");
                MessageWindowLogger.LogMessage(e);
            }

            // Runs even after a failure, so Value matches the device again.
            Refresh();
        }

        /// <summary>
        /// Synchronously refresh the value of the parameter from the device
        /// </summary>
        public override void Refresh()
        {
            // The device value arrives as a double and is converted to T; if it equals the current
            // value, the Value setter returns early and no event fires.
            Value = TConverter.GetAsT<T>(m_cliIInfoEx.Parameter(m_paramIndex));
        }

        /// <summary>
        /// Gets if this parameter should have its value written to non volatile memory
        /// </summary>
        public override bool WriteNonVolatile
        {
            get => m_writeNonVolatile;
            set
            {
                // Only a real change acts. Switching on copies the current device value into the
                // NVM copy. Switching off leaves the NVM copy as it is, because SyncNvmValue then
                // does nothing.
                if (m_writeNonVolatile != value)
                {
                    m_writeNonVolatile = value;
                    SyncNvmValue(m_cliIInfoEx.Parameter(m_paramIndex));
                }
            }
        }

        /// <summary>
        /// Writes the value to the device's NVM copy of the parameter if the parameter is non volatile and has WriteNonVolatile set
        /// </summary>
        /// <param name="value">Value to write</param>
        private void SyncNvmValue(double value)
        {
            if (NonVolatile && m_writeNonVolatile)
            {
                try
                {
                    // The NVM copy of a parameter sits at its index plus 128, so parameter 5 is
                    // mirrored at 133; failures are logged and swallowed.
                    m_cliIInfoEx.Parameter(m_paramIndex + 128, value);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to sync NVM value for parameter {m_paramIndex} with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }
            }
        }

        /// <summary>
        /// Resets the current value of the parameter to the factory default value if the parameter has a default value
        /// </summary>
        public override void ReloadDefault()
        {
            try
            {
                // The device resets the value itself; the Refresh below runs even on failure and
                // raises ValueChanged if the value differs.
                m_cliIInfoEx.ParameterReloadDefault(m_paramIndex);
            }
            catch (Exception e)
            {
                TekLogger.LogWarn($"Failed to restore default value for parameter {m_paramIndex} with exception: {e.Message}");
                MessageWindowLogger.LogMessage(e);
            }

            Refresh();
        }

        /// <summary>
        /// Restores the value of a non-volatile parameter to the last non-volatile value that was set
        /// </summary>
        public override void RestoreNvmValue()
        {
            if (NonVolatile)
            {
                try
                {
                    // Copies the stored NVM value straight into the live parameter, without the
                    // clamping or WriteAccess check that ValueSetRequest applies.
                    UInt16 nvmParamIndex = (UInt16) (m_paramIndex + 128);
                    double nvmValue = m_cliIInfoEx.Parameter(nvmParamIndex);
                    m_cliIInfoEx.Parameter(m_paramIndex, nvmValue);
                    Refresh();
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to restore NVM value for parameter {m_paramIndex} with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }

            }
            else if (m_fakeNvmValue != null)
            {
                // For parameters without NVM, the remembered value is resent through
                // ValueSetRequest, so it is clamped, and it is dropped when write access is off.
                ValueSetRequest(m_fakeNvmValue);
            }
        }

        /// <summary>
        /// The accessible parameter value
        /// </summary>
        public T Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_value;
                }
            }

            protected set
            {
                // Equal values return early, so repeated Refresh calls that read the same value
                // raise no ValueChanged.
                if ((m_value == null && value == null) || (m_value != null && m_value.Equals(value)))
                {
                    return;
                }

                lock (m_valueLock)
                {
                    m_value = value;

                    // The NVM substitute follows every new value only while WriteNonVolatile is
                    // on, so turning it off freezes the last value for RestoreNvmValue.
                    if (WriteNonVolatile)
                    {
                        m_fakeNvmValue = m_value;
                    }
                }
                
                // Raised after the lock is released, carrying the value in the same little-endian
                // byte form that ValueRaw returns.
                OnValueChanged(TConverter.GetAsBytes(value));
            }
        }

        /// <summary>
        /// Occurs when the minimum value of the parameter changes
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<T>> MinValueChanged => m_minValueChanged;

        protected virtual void OnMinValueChanged(T newMinValue)
        {
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<T>(newMinValue));
        }

        /// <summary>
        /// The stored minimum value for the parameter
        /// </summary>
        public T MinValue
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
                    // Equality is tested before clamping, so a request below the base minimum
                    // still gets through and is raised to m_baseMinValue: with a base min of 10, a
                    // request of 3 stores 10.
                    if ((m_minValue == null && value == null) || (m_minValue != null && m_minValue.Equals(value)))
                    {
                        return;
                    }


                    //Never under the base parameter limits
                    if (m_useBaseMinMax && value != null && value.CompareTo(m_baseMinValue) < 0)
                    {
                        value = m_baseMinValue;
                    }

                    m_minValue = value;
                }

                // Handlers receive the clamped value, not the requested one, and they run outside
                // the lock.
                OnMinValueChanged(value);
            }
        }

        /// <summary>
        /// Occurs when the maximum value of the parameter changes
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<T>> MaxValueChanged => m_maxValueChanged;

        protected virtual void OnMaxValueChanged(T newMaxValue)
        {
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<T>(newMaxValue));
        }

        /// <summary>
        /// The stored maximum value for the parameter
        /// </summary>
        public T MaxValue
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
                    if ((m_maxValue == null && value == null) || (m_maxValue != null && m_maxValue.Equals(value)))
                    {
                        return;
                    }


                    //Never over the base parameter limits
                    if (m_useBaseMinMax && value != null && value.CompareTo(m_baseMaxValue) > 0)
                    {
                        // This mirrors the MinValue rule: a request above the base maximum is
                        // stored as m_baseMaxValue and raised in MaxValueChanged.
                        value = m_baseMaxValue;
                    }

                    m_maxValue = value;
                }

                OnMaxValueChanged(value);
            }
        }

        /// <summary>
        /// If the defined min and max values apply to this parameter or if this parameter has no intrinsic min max bounds
        /// </summary>
        public bool UseMinMax { get; set; }

        /// <summary>
        /// The scale factor from the baseValue to the value of this parameter
        /// </summary>
        public double ScaleFromBase => m_paramInfo.ScaleFromBase;

        /// <summary>
        /// Sets the Value of this parameter as if ValueSetRequest was called
        /// </summary>
        /// <param name="value">New value to set</param>
        public virtual void ValueSetRequest(T value)
        {
            // Without write access the request is dropped entirely, with no device write and no
            // Refresh.
            if (WriteAccess)
            {
                lock (m_valueLock)
                {
                    if (UseMinMax)
                    {
                        // Only one side can apply: a value below MinValue is raised to it,
                        // otherwise a value above MaxValue is lowered to it. With bounds 2..512, a
                        // request of 600 becomes 512 and 1 becomes 2. A null bound is skipped.
                        if (MinValue != null && value.CompareTo(MinValue) < 0)
                        {
                            value = MinValue;
                        }
                        else if (MaxValue != null && value.CompareTo(MaxValue) > 0)
                        {
                            value = MaxValue;
                        }
                    }

                    try
                    {
                        var dValue = TConverter.GetAsDouble(value);
                        // The same double that goes to the live parameter is mirrored to NVM, so
                        // both copies hold the clamped value.
                        m_cliIInfoEx.Parameter(m_paramIndex, dValue);

                        SyncNvmValue(dValue);
                    }
                    catch (Exception e)
                    {
                        TekLogger.LogWarn($"Failed to write to parameter {m_paramIndex} with exception: {e.Message}");
                        MessageWindowLogger.LogMessage(e);
                    }
                    
                }

                // Read back outside the lock, so Value shows what the device actually holds, or
                // the old value if the write failed.
                Refresh();
            }
        }


        /// <summary>
        /// Clamps a value to the bounds of this parameter, or returns the device value if the parameter cannot be written
        /// </summary>
        /// <param name="value">Value to validate</param>
        public virtual T ValueValidate(T value)
        {
            // Applies the same clamp as ValueSetRequest without writing, so callers can see the
            // value a write would store.
            if (WriteAccess)
            {
                lock (m_valueLock)
                {
                    if (UseMinMax)
                    {
                        if (MinValue != null && value.CompareTo(MinValue) < 0)
                        {
                            value = MinValue;
                        }
                        else if (MaxValue != null && value.CompareTo(MaxValue) > 0)
                        {
                            value = MaxValue;
                        }
                    }

                    return value;
                }
            }
            else
            {
                // When the parameter is not writable, the current device value is returned,
                // because ValueSetRequest would leave it unchanged.
                return TConverter.GetAsT<T>(m_cliIInfoEx.Parameter(m_paramIndex));
            }
        }
        
    }
}
