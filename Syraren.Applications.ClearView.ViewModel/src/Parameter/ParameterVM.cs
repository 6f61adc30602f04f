/*
 * Wraps one typed motor parameter for display and editing as text, converting between the
 * parameter's units and application units and building a label such as "Accel (rev/s/s)". The
 * constructor subscribes to events from the parameter, the unit display and the unit converter,
 * and each event leads back to DisplayValueUpdate, UnitsUpdate or LabelUpdate. Text written to
 * Value goes through GetAsT, which turns OFF and unit-converted text into a T before
 * ValueSetRequest passes it to the parameter. The view mode chooses between raw drive formatting
 * and the application formatter built by the FormatString setter. m_valueLock guards the cached
 * value text and m_labelLock guards the label.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// A view model that represents a parameter of a valid type.
    /// </summary>
    /// <typeparam name="T">Must be of <see cref="IConvertible"/> type.</typeparam>
    internal class ParameterVM<T> : ObservableObject, IParameterVM where T : IConvertible, IComparable
    {
        #region Members

        /// <summary>
        /// Source of the value, write access, maximum value and key; ParameterVM subscribes to
        /// three of its events and removes those handlers on dispose.
        /// </summary>
        protected readonly IParameter<T> m_parameter; // Actual motor kit parameter
        private readonly Units.Display.IUnitDisplay m_unitDisplay;
        /// <summary>
        /// Replaceable through UnitConverter, which moves the event subscription to the new
        /// converter.
        /// </summary>
        protected Units.Conversion.IUnitConverter<T> m_unitConverter;
        private readonly string m_name;

        private ParamViewModeEnum m_paramViewMode;

        /// <summary>
        /// Cached display text for the value; DisplayValueUpdate rewrites it under m_valueLock.
        /// </summary>
        protected string m_value;
        protected string m_label;
        protected string m_unitString;

        protected string? m_formatString;
        /// <summary>
        /// Formats values in application units; set by FormatString to either an OFF-aware
        /// formatter or plain string.Format.
        /// </summary>
        protected OffDisplayParams.OffValueFormatter<T> m_appValueFormatter;

        protected readonly object m_labelLock = new object();
        protected readonly object m_valueLock = new object();

        protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChangedEvent = new WeakEvent<ValueChangedEventArgs<string>>();
        #endregion Members

        /// <summary>
        /// FormatString is set before any event is subscribed because its setter builds
        /// m_appValueFormatter, which DisplayValueUpdate needs.
        /// </summary>
        internal ParameterVM(IParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string? formatString = null)
        {
            m_parameter = parameter;
            m_name = parameterName;
            m_unitDisplay = unitDisplay;
            m_unitConverter = unitConverter;
            m_paramViewMode = ParamViewModeEnum.Application;

            // Fields that will be updated off these updates
            m_value = string.Empty;
            m_label = string.Empty;
            m_unitString = string.Empty;

            // The setter also runs DisplayValueUpdate once, reading the parameter through the
            // converter assigned above.
            FormatString = formatString;

            // Parameter events
            m_parameter.ValueChanged.AddHandler(this.ParamValueChanged);
            m_parameter.WriteAccessChanged.AddHandler(this.ParamWriteAccessChanged);
            m_parameter.MaxValueChanged.AddHandler(this.ParamMaxValueChanged);

            // Display events
            m_unitDisplay.UnitsChanged.AddHandler(this.UnitDisplay_UnitsChanged);

            // Conversion events
            m_unitConverter.UnitConversionChanged.AddHandler(this.UnitConversionChanged);

            // Always do these here regardless of label/value/unit string initialization order
            DisplayValueUpdate();
            // UnitsUpdate can itself call LabelUpdate when the units change, and the explicit
            // LabelUpdate afterwards covers the case where they did not change.
            UnitsUpdate();
            LabelUpdate();
        }


        /// <summary>
        /// Raised with the new display text after each refresh and after each shadow edit.
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => this.m_valueChangedEvent;


        private void ParamValueChanged(object sender, System.EventArgs e)
        {
            DisplayValueUpdate();
        }


        public virtual string Value
        {
            get
            {
                lock (this.m_valueLock)
                {
                    return this.m_value;
                }
            }

            // Null input is ignored. The lock is held through ValueSetRequest, and the failure
            // path re-enters it through DisplayValueUpdate, which the reentrant Monitor allows.
            set
            {
                if (value != null)
                {
                    lock (this.m_valueLock)
                    {
                        ValueSetRequest(value);
                    }
                }
            }
        }


        /// <summary>
        /// Exposes the parameter's own event rather than a copy, so subscribers attach to the
        /// parameter directly.
        /// </summary>
        IWeakEvent<System.EventArgs> IParameterVM.WriteAccessChanged => this.m_parameter.WriteAccessChanged;


        private void ParamWriteAccessChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.CanModify));
        }


        public virtual bool CanModify => this.m_parameter.WriteAccess;

        #region Unit conversion

        internal IUnitConverter<T> UnitConverter
        {
            get => this.m_unitConverter;
            // The handler is moved from the old converter to the new one so that Dispose, which
            // removes it from the current converter, stays balanced; the display is then
            // recomputed with the new conversion.
            set
            {
                m_unitConverter.UnitConversionChanged.RemoveHandler(this.UnitConversionChanged);
                m_unitConverter = value;
                m_unitConverter.UnitConversionChanged.AddHandler(this.UnitConversionChanged);
                DisplayValueUpdate();
            }
        }


        private void UnitConversionChanged(object sender, System.EventArgs e)
        {
            DisplayValueUpdate();
        }

        #endregion Unit conversion

        #region Display Units/Conversion

        internal IUnitDisplay UnitDisplay => this.m_unitDisplay;

        private void UnitDisplay_UnitsChanged(object sender, string d)
        {
            UnitsUpdate();
        }

        public virtual ParamViewModeEnum ParamViewMode
        {
            get => this.m_paramViewMode;

            set
            {
                // All three refreshes run only when the mode actually changes, because Drive and
                // Application use different units, formats and labels.
                if (SetProperty(ref this.m_paramViewMode, value, nameof(this.ParamViewMode)))
                {
                    DisplayValueUpdate();
                    UnitsUpdate();
                    LabelUpdate();
                }
            }
        }

        public virtual string Units
        {
            get => this.m_unitString;
            protected set
            {
                // A change of units changes the label suffix, so the label is rebuilt only when
                // the text differs.
                if (SetProperty(ref this.m_unitString, value, nameof(Units)))
                {
                    LabelUpdate();
                }
            }
        }

        /// <summary>
        /// Drive mode shows the drive's native units; any other mode shows the display's
        /// application units.
        /// </summary>
        protected virtual void UnitsUpdate()
        {
            if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
            {
                this.Units = m_unitDisplay.DriveUnits;
            }
            else
            {
                this.Units = m_unitDisplay.Units;
            }
        }

        #endregion

        #region Label/Formats/Units

        public virtual string Label
        {
            get
            {
                lock (this.m_labelLock)
                {
                    return this.m_label;
                }
            }
        }


        public sFndCLIWrapper.ParamGroups ParamGroup => m_parameter.ParamGroup;

        public virtual string? FormatString
        {
            get => this.m_formatString;
            
            // The attribute records that every assignment leaves m_appValueFormatter set, which
            // the constructor depends on.
            [MemberNotNull(nameof(m_appValueFormatter))]
            set
            {
                m_formatString = value;
                var tryOffFormatter = OffDisplayParams.OffFormat<T>(m_parameter.ParameterKey, this.m_formatString);
                if (tryOffFormatter != null)
                {
                    m_appValueFormatter = tryOffFormatter;
                }
                else
                {
                    // The lambda reads m_formatString at call time, so a later assignment also
                    // updates this formatter; it is rebuilt here anyway.
                    m_appValueFormatter = (e) => string.Format(this.m_formatString ?? "{0}", e);
                }
                DisplayValueUpdate();
            }
        }



        public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => m_parameter.AccessLevel;

        public bool NonVolatile => m_parameter.NonVolatile;

        #endregion Label/Formats/Units

        #region Conversions

        protected virtual void LabelUpdate()
        {
            // SetProperty raises PropertyChanged only when the new label differs.
            SetProperty(ref this.m_label, FormatLabel(this.m_name, Units), nameof(this.Label));
        }

        /// <summary>
        /// Format the label for this parameter
        /// </summary>
        /// <param name="label"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        private string FormatLabel(string label, string units)
        {
            // Lock before interacting with the member variables
            lock (this.m_labelLock)
            {
                // A blank name yields the units alone, a blank unit string yields the name alone,
                // and otherwise the result reads, for example, "Accel (rev/s/s)".
                if (string.IsNullOrWhiteSpace(label))
                {
                    return string.IsNullOrWhiteSpace(units) ? string.Empty : units;
                }
                else
                {
                    return string.IsNullOrWhiteSpace(units) ? label : $"{label} ({units})";
                }
            }
        }

        /// <summary>
        /// OFF is handled before parsing: for a key that treats zero as off, off becomes 0, while a
        /// key without OFF support fails here. Parsing uses the TypeConverter for T, and in
        /// Application mode the result is converted to parameter units; in Drive mode it is kept as
        /// typed.
        /// </summary>
        protected virtual bool GetAsT(string value, [NotNullWhen(returnValue: true)] out T? valueT)
        {
            valueT = default;
            if (value.Equals("OFF", StringComparison.InvariantCultureIgnoreCase))
            {
                string? defaultValue = OffDisplayParams.GetDefaultOffValue(this.m_parameter.ParameterKey);
                if (defaultValue == null)
                {
                    return false;
                }
                value = defaultValue;
            }
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            // IsValid is checked first so that ConvertFromString is not reached with text it
            // cannot parse.
            if (converter?.IsValid(value) != true)
            {
                return false;
            }
            T tryValueT = (T)converter.ConvertFromString(value);
            if (ParamViewMode.Equals(ParamViewModeEnum.Application))
            {
                tryValueT = this.m_unitConverter.ToParamUnits(tryValueT);
            }
            valueT = tryValueT;
            return true;
        }

        /// <summary>
        /// On a parse failure the display is recomputed from the parameter, so rejected text is
        /// replaced by the current value.
        /// </summary>
        protected virtual void ValueSetRequest(string value)
        {
            if (GetAsT(value, out T? valueT))
            {
                this.m_parameter.ValueSetRequest(valueT);
            }
            else
            {
                DisplayValueUpdate();
            }
        }

        /// <summary>
        /// Round trip for checking without writing: parse, let the parameter validate, then format
        /// back in the current mode. Unparseable text returns the current display text instead.
        /// </summary>
        public virtual string ValueValidate(string value)
        {
            if (GetAsT(value, out T? valueT))
            {
                T tryValueT = m_parameter.ValueValidate(valueT);
                if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
                {
                    return string.Format(ParamFormatStringProvider.GetDriveFormatString(this.ParameterKey), tryValueT);
                }
                // The value goes back to application units only in Application mode; any other
                // mode skips the conversion and formats it as is.
                if (ParamViewMode.Equals(ParamViewModeEnum.Application))
                {
                    tryValueT = m_unitConverter.ToAppUnits(tryValueT);
                }
                return this.m_appValueFormatter(tryValueT);
            }
            else
            {
                return this.Value;
            }
        }

        /// <summary>
        /// Notifies ParameterDisplayValueChanged
        /// PropertyChanged Notifies Any Binded Objects
        /// </summary>
        protected virtual void DisplayValueUpdate()
        {
            // m_value is read before the lock only as the starting value; every branch inside the
            // lock replaces it.
            var updateValue = m_value;
            lock (this.m_valueLock)
            {
                var currentValue = m_parameter.Value;

                // A null parameter value displays as empty text.
                if (currentValue == null) { updateValue = string.Empty; }
                else if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
                {
                    //  Format to a string for drive units
                    updateValue = string.Format(ParamFormatStringProvider.GetDriveFormatString(this.ParameterKey), currentValue);
                }
                else
                {
                    //  Format to a string for app units
                    T displayValue = this.m_unitConverter.ToAppUnits(currentValue);
                    // Application display goes through the converter and then the formatter, so
                    // OFF replacement is applied to the converted value.
                    updateValue = this.m_appValueFormatter.Invoke(displayValue);
                }
                SetProperty(ref this.m_value, updateValue, nameof(Value));
            }

            // The event is raised after the lock is released, so handlers run without m_valueLock
            // held.
            m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(updateValue));
        }

        /// <summary>
        /// Not Supported
        /// </summary>
        public IReadOnlyCollection<IFieldVM> GetAllFields() => new List<IFieldVM>();

        public ushort DriveParamIndex => m_parameter.DriveParamIndex();

        public sFndCLIWrapper.ParameterKeys ParameterKey => m_parameter.ParameterKey;

        public string Key => m_parameter.Key;

        #endregion conversions

        #region extras

        /// <summary>
        /// Computed on each read with the same rules as DisplayValueUpdate, without caching or
        /// locking; ParamMaxValueChanged tells bindings to read it again.
        /// </summary>
        public string MaxValue
        {
            get
            {
                var currentValue = m_parameter.MaxValue;

                string updateValue;
                if (currentValue == null) { updateValue = string.Empty; }
                else if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
                {
                    //  Format to a string for drive units
                    updateValue = string.Format(ParamFormatStringProvider.GetDriveFormatString(this.ParameterKey), currentValue);
                }
                else
                {
                    //  Format to a string for app units
                    T displayValue = this.m_unitConverter.ToAppUnits(currentValue);
                    updateValue = this.m_appValueFormatter.Invoke(displayValue);
                }

                return updateValue;
            }
        }


        private void ParamMaxValueChanged(object sender, ValueChangedEventArgs<T> args)
        {
            OnPropertyChanged(nameof(this.MaxValue));
        }

        #endregion

        #region IDisposable Support
        // This code added to correctly implement the disposable pattern.
        protected override void Dispose(bool disposing)
        {
            // The handlers are removed only once and only on the managed path; base.Dispose still
            // runs on every call.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    //Parameter events
                    m_parameter.ValueChanged.RemoveHandler(this.ParamValueChanged);
                    m_parameter.WriteAccessChanged.RemoveHandler(this.ParamWriteAccessChanged);
                    m_parameter.MaxValueChanged.RemoveHandler(this.ParamMaxValueChanged);

                    // Display events
                    m_unitDisplay.UnitsChanged.RemoveHandler(this.UnitDisplay_UnitsChanged);

                    // Conversion events
                    m_unitConverter.UnitConversionChanged.RemoveHandler(this.UnitConversionChanged);

                    //WeakEvents
                    m_valueChangedEvent.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
