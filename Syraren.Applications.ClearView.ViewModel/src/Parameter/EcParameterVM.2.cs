/*
 * Presents an EtherCAT parameter's value, raw hex bytes, label, units and maximum as bindable
 * strings, converting between the parameter's own units and the units the application shows.
 * EcParameterVM<T> subscribes to the parameter, its unit converter and its unit display. It
 * recomputes the cached display value, units and label when any of them or the view mode changes.
 * Typed input is parsed into T and sent to the parameter as a set request. EcParamShadowVM<T>
 * keeps a local raw hex copy that edits change without touching the parameter until CommitValue
 * sends it, and any parameter change overwrites that copy. EcParamEmptyVM stands in when no typed
 * parameter is available.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Placeholder for parameters with no typed view model: values read as N/A, setters and
    /// commands do nothing, and CanModify is false.
    /// </summary>
    internal class EcParamEmptyVM : ObservableObject, IEcParamShadowVM
    {
        /// <summary>
        /// Exposed to satisfy the interfaces; nothing in this class raises either event.
        /// </summary>
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public EcParamEmptyVM(string paramName = null)
        {
            Label = paramName ?? "N/A";
        }

        public IWeakEvent<ValueChangedEventArgs<string>> ValueChanged => m_valueChanged;
        public string Label { get; }
        public string ParentLabel => "N/A";
        public string FormatString { get => string.Empty; set { } }
        public string Value { get => "N/A"; set { } }
        public string ValueRaw { get => "N/A"; set { } }
        public string DriveValue => "N/A";
        IWeakEvent<EventArgs> IEcParameterVM.WriteAccessChanged => m_writeAccessChanged;
        public bool CanModify => false;
        public string Units => string.Empty;
        public ParamViewModeEnum ParamViewMode { get => ParamViewModeEnum.Application; set { } }

        public void Refresh()
        { }

        public void CommitValue()
        { }

        public string MaxValue { get => "N/A"; }
    }
    /// <summary>
    /// Value and MaxValue are shown in application units through the converter and format delegate,
    /// unless the view mode is Drive, where the parameter's own value is shown via ToString.
    /// </summary>
    internal class EcParameterVM<T> : ObservableObject, IEcParameterVM where T : IConvertible, IComparable
    {
        protected readonly IEcParameter<T> m_parameter;
        //_keeps both value strings in sync for reading, writing, and changed notifications
        private readonly object m_valueLock = new object();
        //_keeps label properties in sync while organizing them by parameter and unit
        protected readonly object m_labelLock = new object();

        private readonly string m_name;
        private readonly IUnitDisplay m_unitDisplay;

        protected readonly IUnitConverter<T> m_unitConverter;

        private ParamViewModeEnum m_paramViewMode;

        protected string m_value;
        protected string m_label;
        protected string m_unitString;
        protected string m_formatString;
        /// <summary>
        /// Built by the FormatString setter; the delegate reads m_formatString on each call rather
        /// than capturing its value.
        /// </summary>
        protected OffDisplayParams.OffValueFormatter<T> m_appValueFormatter;

        protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();

        #region Constructors

        public EcParameterVM(IEcParameter<T> param, IUnitConverter<T> unitConverter, string nameOverride = null, string formatString = null, string unitOverride = null)
        {
            m_parameter = param;

            // A blank or whitespace override falls back to the parameter's description.
            m_name = string.IsNullOrWhiteSpace(nameOverride) ? m_parameter.Description : nameOverride;

            m_unitConverter = unitConverter;
            IUnitDisplay unitDisplay;
            // Reference check against the shared no-op instance. Unitless parameters get a fixed
            // unit text. Converted ones get a display using the default style, with the override
            // passed for both application and drive units.
            if (unitConverter != UnitConverterNoOp<T>.Instance)
            {
                unitDisplay = new UnitDisplayDefault(param.UnitType, UnitDisplayStyleDefault.Instance, unitOverride, unitOverride);
            }
            else
            {
                unitDisplay = new UnitDisplayFixed(param.UnitType, unitOverride);
            }
            m_unitDisplay = unitDisplay;

            m_value = string.Empty;
            m_label = string.Empty;
            m_unitString = string.Empty;
            // Goes through the setter so the formatter exists before any OnValueChanged. The
            // setter already formats the value once, before any handler is attached.
            FormatString = formatString;
            m_paramViewMode = ParamViewModeEnum.Application;

            m_parameter.ValueChanged.AddHandler(EcParam_ValueChanged);
            m_parameter.WriteAccessChanged.AddHandler(ParamWriteAccessChanged);
            m_parameter.MaxValueChanged.AddHandler(ParamMaxValueChanged);
            m_unitConverter.UnitConversionChanged.AddHandler(UnitConversionChanged);
            m_unitDisplay.UnitsChanged.AddHandler(UnitDisplay_UnitsChanged);

            // Units are updated before the label because the label embeds them. LabelUpdate is
            // still called directly because the Units setter only relabels when the text changes,
            // and empty units would otherwise leave the label empty even with a name.
            OnValueChanged();
            UnitsUpdate();
            LabelUpdate();
        }

        #endregion

        #region Notifications

        public IWeakEvent<ValueChangedEventArgs<string>> ValueChanged => m_valueChanged;

        private void EcParam_ValueChanged(object sender, ValueChangedEventArgs<byte[]> e)
        {
            OnValueChanged();
        }

        #endregion

        #region Value and Display String

        public virtual string ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    // Read fresh from the parameter's bytes on every get and shown as 0x-prefixed
                    // hex; the cached m_value is not involved.
                    return HexHelper.BufferToString(m_parameter.ValueRaw, true, "0x");
                }
            }
            set
            {
                try
                {
                    lock (m_valueLock)
                    {
                        // Text the parameter cannot format is ignored, so only accepted hex is
                        // turned into bytes and requested.
                        if (m_parameter.ConvertHexToFormattedValue(value) != null)
                        {
                            byte[] newValue = HexHelper.HexToByteArray(value);
                            m_parameter.ValueSetRequest(newValue);
                        }
                    }
                }
                finally
                { //backup if value doesn't change or set fails
                    // Runs even when the request throws, re-reading the parameter so m_value
                    // matches it. Notifications fire only if that string changed, and any
                    // exception still propagates.
                    OnValueChanged();
                }
            }
        }

        public virtual string Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_value;
                }
            }
            set
            {
                // The cached display string changes only when the parameter later reports a new
                // value through EcParam_ValueChanged.
                if (GetAsT(value, out T valueT))
                {
                    m_parameter.ValueSetRequest(valueT);
                }
                else
                { //backup if value doesn't change or set fails
                    OnValueChanged();
                }
            }
        }
        public virtual string DriveValue => m_parameter.ReportValue;

        /// <summary>
        /// Parses with the TypeDescriptor converter for T and, in Application mode, maps the result
        /// from displayed units back to parameter units. Returns false when no converter exists or
        /// the text is invalid for T, leaving valueT at its default.
        /// </summary>
        protected bool GetAsT(string value, [NotNullWhen(true)] out T valueT)
        {
            valueT = default;

            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter?.IsValid(value) != true)
            {
                return false;
            }

            // this is confusing because these are reversed from what you might expect
            //     but we want to reverse the generic int to double that the unit converter provides so that it stores the true type
            // value holds the generic user entered value to be converted
            // valueT will contain "the true type"
            valueT = (T)converter.ConvertFromString(value);

            if (ParamViewMode.Equals(ParamViewModeEnum.Application))
            {
                valueT = m_unitConverter.ToParamUnits(valueT);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the display string: empty for a null value, plain ToString in Drive mode,
        /// otherwise converted to application units and formatted. The follow-up notifications and
        /// ValueChanged are raised outside the lock, and only when SetProperty reports that the
        /// cached string changed.
        /// </summary>
        private void OnValueChanged()
        {
            string formattedValue = m_value;
            bool valueChanged = false;
            lock (m_valueLock)
            {
                if (m_parameter.Value is null)
                {
                    formattedValue = string.Empty;
                }
                else
                {
                    if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
                    {
                        formattedValue = m_parameter.Value?.ToString() ?? "N/A";
                    }
                    else
                    {
                        T appUnitValue = m_unitConverter.ToAppUnits(m_parameter.Value);
                        formattedValue = m_appValueFormatter(appUnitValue);
                    }
                }

                valueChanged = SetProperty(ref m_value, formattedValue, nameof(Value));
            }
            if (valueChanged)
            {
                OnPropertyChanged(nameof(ValueRaw));
                OnPropertyChanged(nameof(DriveValue));
                m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(formattedValue, null));
            }
        }

        #endregion


        #region Label and Units

        public string Label
        {
            get
            {
                lock (m_labelLock)
                {
                    return m_label;
                }
            }
        }

        protected virtual void LabelUpdate()
        {
            SetProperty(ref m_label, FormatLabel(m_name, Units), nameof(Label));
        }

        /// <summary>
        /// Joins name and units, for example "Speed" with "RPM" gives "Speed (RPM)". A blank name
        /// yields just the units, and blank units yield just the name.
        /// </summary>
        private string FormatLabel(string label, string units)
        {
            lock (m_labelLock)
            {
                if (string.IsNullOrWhiteSpace(label))
                {
                    if (string.IsNullOrWhiteSpace(units))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return units;
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(units))
                    {
                        return label;
                    }
                    else
                    {
                        return label + " (" + units + ")";
                    }
                }
            }
        }

        public string ParentLabel => m_parameter.ParentDesc;

        /// <summary>
        /// Any assignment, null included, rebuilds the formatter and redisplays the value at once.
        /// A null format falls back to {0}; with "{0:F2}" a value of 1.5 shows as "1.50".
        /// </summary>
        public virtual string FormatString
        {
            get
            {
                return m_formatString;
            }
            [MemberNotNull(nameof(m_appValueFormatter))]
            set
            {
                m_formatString = value;
                m_appValueFormatter = (d) => string.Format(m_formatString ?? "{0}", d);
                OnValueChanged();
            }
        }
        /// <summary>
        /// Zero-padded uppercase hex, for example index 255 gives "00FF" and subindex 1 gives "01".
        /// </summary>
        public string Index => string.Format("{0:X4}", m_parameter.Index);
        public string SubIndex => string.Format("{0:X2}", m_parameter.SubIndex);

        IWeakEvent<EventArgs> IEcParameterVM.WriteAccessChanged => m_parameter.WriteAccessChanged;

        private void ParamWriteAccessChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CanModify));
        }

        public bool CanModify => m_parameter.WriteAccess;

        public virtual string Units
        {
            get
            {
                return m_unitString;
            }
            protected set
            {
                if (SetProperty(ref m_unitString, value, nameof(Units)))
                    LabelUpdate();
            }
        }

        protected virtual void UnitsUpdate()
        {
            if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
            {
                Units = m_unitDisplay.DriveUnits;
            }
            else
            {
                Units = m_unitDisplay.Units;
            }
        }

        private void UnitDisplay_UnitsChanged(object sender, string arg)
        {
            UnitsUpdate();
        }

        #endregion


        private void UnitConversionChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        /// <summary>
        /// A real mode change redisplays the value, then units, then label, since the label uses
        /// the fresh units. Setting the same mode does nothing.
        /// </summary>
        public virtual ParamViewModeEnum ParamViewMode
        {
            get
            {
                return m_paramViewMode;
            }
            set
            {
                if (SetProperty(ref m_paramViewMode, value, nameof(ParamViewMode)))
                {
                    OnValueChanged();
                    UnitsUpdate();
                    LabelUpdate();
                }
            }
        }
        public void Refresh()
        {
            m_parameter.Refresh();
        }

        /// <summary>
        /// Computed on every read with the same null, Drive and Application rules as the cached
        /// value. Nothing is cached, and changes surface only through ParamMaxValueChanged.
        /// </summary>
        public string MaxValue
        {
            get
            {
                T maxValue = m_parameter.MaxValue;
                string s;
                if (maxValue is null)
                {
                    s = string.Empty;
                }
                else
                {
                    if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
                    {
                        s = maxValue?.ToString() ?? "N/A";
                    }
                    else
                    {
                        T appUnitValue = m_unitConverter.ToAppUnits(maxValue);
                        s = m_appValueFormatter(appUnitValue);
                    }
                }
                return s;
            }
        }

        private void ParamMaxValueChanged(object sender, ValueChangedEventArgs<T> args)
        {
            OnPropertyChanged(nameof(MaxValue));
        }

        /// <summary>
        /// Guarded by IsDisposed; removes each handler the constructor attached and disposes the
        /// ValueChanged event.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_parameter.ValueChanged.RemoveHandler(EcParam_ValueChanged);
                    m_parameter.WriteAccessChanged.RemoveHandler(ParamWriteAccessChanged);
                    m_parameter.MaxValueChanged.RemoveHandler(ParamMaxValueChanged);
                    m_unitConverter.UnitConversionChanged.RemoveHandler(UnitConversionChanged);
                    m_unitDisplay.UnitsChanged.RemoveHandler(UnitDisplay_UnitsChanged);
                    m_valueChanged.Dispose();
                }
            }
        }
    }
    /// <summary>
    /// Holds edits as a raw hex string so they can be shown before being sent or dropped. Value and
    /// ValueRaw read that copy, not the parameter.
    /// </summary>
    internal class EcParamShadowVM<T> : EcParameterVM<T>, IEcParamShadowVM where T : IConvertible, IComparable
    {
        // Shadow of underlying parameter value.
        // Good for UI elements that need to present unconfirmed values and allow cancel/revert.
        private string m_shadowValueRaw;

        //_keeps both value strings in sync for reading, writing, and changed notifications
        private readonly object m_valueLock = new object();

        #region Constructors

        public EcParamShadowVM(IEcParameter<T> param, IUnitConverter<T> unitConverter, string nameOverride = null, string formatString = null, string unitOverride = null)
        : base(param, unitConverter, nameOverride, formatString, unitOverride)
        {
            // The base constructor ran while the copy was still null; it is seeded here from the
            // parameter's hex before ValueRaw is announced.
            m_shadowValueRaw = base.ValueRaw;
            // Added alongside the base handler, so each parameter change also reloads the copy and
            // discards any uncommitted edit.
            m_parameter.ValueChanged.AddHandler(EcParam_ValueChanged);
            OnPropertyChanged(nameof(ValueRaw));
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Takes plain EventArgs so CommitValue can call it directly.
        /// </summary>
        private void EcParam_ValueChanged(object sender, EventArgs e)
        {
            ValueRaw = base.ValueRaw;
        }

        #endregion

        #region Value and Display String

        public override string ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_shadowValueRaw;
                }
            }
            set
            {
                try
                {
                    lock (m_valueLock)
                    {
                        // Only hex the parameter accepts replaces the copy. The notifications in
                        // finally fire either way, so a rejected edit redraws the last accepted
                        // value.
                        if (m_parameter.ConvertHexToFormattedValue(value) != null)
                        {
                            m_shadowValueRaw = value;
                        }
                    }
                }
                finally
                {
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(ValueRaw));
                    m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(Value, null));
                }
            }
        }

        public override string Value
        {
            get
            {
                // Derived from the copy on each read: the parameter formats the hex, and in
                // Application mode that text is parsed into T with the invariant culture,
                // converted and formatted. Drive mode returns the parameter's text unchanged, and
                // null becomes empty.
                string formattedValue = m_parameter.ConvertHexToFormattedValue(ValueRaw);
                if (formattedValue != null && ParamViewMode.Equals(ParamViewModeEnum.Application))
                {
                    formattedValue = m_appValueFormatter(m_unitConverter.ToAppUnits((T)Convert.ChangeType(formattedValue, typeof(T), CultureInfo.InvariantCulture)));
                }
                return formattedValue ?? string.Empty;
            }
            set
            {
                // Parsed input is turned back into hex by the parameter. If that gives null, the
                // current copy is reassigned so notifications still fire. Unparseable input only
                // raises ValueChanged with the current value.
                if (GetAsT(value, out T paramValue))
                {
                    string newRawValue = paramValue?.ToString();
                    if (newRawValue != null)
                    {
                        ValueRaw = m_parameter.ConvertFormattedValueToHex(newRawValue) ?? m_shadowValueRaw;
                        return;
                    }
                }

                m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(Value, null));
            }
        }

        #endregion

        /// <summary>
        /// Sends the copy through the base setter as a set request, then reloads the copy from the
        /// parameter's current raw value.
        /// </summary>
        public void CommitValue()
        {
            base.ValueRaw = ValueRaw;
            EcParam_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the extra handler this class added, after the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_parameter.ValueChanged.RemoveHandler(EcParam_ValueChanged);
                }
            }
        }

    }
}
