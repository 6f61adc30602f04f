/*
 * Presents one typed parameter to the view as text, converting between the parameter's own units
 * and application units according to the current view mode. Events from the parameter, the unit
 * converter, the unit display and expert mode all lead into a few update methods. OnValueChanged
 * rebuilds the cached value text, UnitsUpdate picks the unit string, and LabelUpdate joins the
 * name and units. User edits go the other way: they are parsed from text or hex, converted to
 * parameter units and sent with ValueSetRequest, and the shown text changes only when the
 * parameter reports a new value. The constructor subscribes to every event it needs, and Dispose
 * removes the same set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Logging;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    ///     Wrapper around an <see cref="IEcParameter{T}" /> to provide a MVVM interface for use in GUIs.
    /// </summary>
    /// <typeparam name="T">The underlying type of the parameter wrapped by this class.</typeparam>
    internal class EcParameterVM<T> : ObservableObject, IParameterVM where T : IConvertible, IComparable
    {
        #region Reference Fields

        /// <summary>
        /// Shared with subclasses, which read it directly and attach their own handlers to its
        /// events.
        /// </summary>
        protected readonly IEcParameter<T> m_parameter;

        #endregion Reference Fields

        #region Value Fields

        /// <summary>
        /// Guards m_value and the reads and writes of the parameter buffer; it is private, so
        /// subclasses cannot take it.
        /// </summary>
        private readonly object m_valueLock;
        /// <summary>
        /// Guards m_label while FormatLabel builds the text and while Label is read.
        /// </summary>
        protected readonly object m_labelLock;

        /// <summary>
        ///     Event raised when <see cref="Value" /> changes after it has been modified by this class.
        /// </summary>
        protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();

        #endregion Value Fields

        #region Initialization Fields

        private readonly string m_name;
        private readonly IUnitDisplay m_unitDisplay;
        protected readonly IUnitConverter<T> m_unitConverter;
        private ParamViewMode m_paramViewMode;
        private readonly bool m_writeInExpertOnly;

        #endregion Initialization Fields

        #region Common Fields

        /// <summary>
        /// Cached display text of the value, rebuilt only by OnValueChanged; it starts empty.
        /// </summary>
        protected string m_value;
        protected string m_label;
        protected string m_unitString;
        protected string m_formatString;
        /// <summary>
        /// Turns an application-unit value into text; it is rebuilt whenever FormatString is set
        /// and is never null after construction.
        /// </summary>
        protected OffDisplayParams.OffValueFormatter<T> m_appValueFormatter;

        #endregion Common Fields

        private bool m_disposed;

        /// <summary>
        ///     Initializes an instance of the <see cref="EcParameterVM{T}" /> class.
        /// </summary>
        /// <param name="param">The <see cref="IParameter{T}" /> to wrap.</param>
        /// <param name="unitConverter">
        ///     The <see cref="IUnitConverter{T}" /> that handles unit conversions specific to this
        ///     parameter.
        /// </param>
        /// <param name="nameOverride">
        ///     An optional display name to override the passed <see cref="IEcParameter{T}" />'s
        ///     <see cref="IParameterBase.Description" />.
        /// </param>
        /// <param name="formatString">A format to be used with <see cref="String.Format(String, Object[])" />.</param>
        public EcParameterVM(IEcParameter<T> param, IUnitConverter<T> unitConverter, bool writeInExpertOnly,
            string nameOverride = null, string formatString = null, string unitOverride = null)
        {
            m_valueLock = new object();
            m_labelLock = new object();
            m_parameter = param;
            // A whitespace-only override counts as absent, so the parameter's description is used.
            m_name = string.IsNullOrWhiteSpace(nameOverride) ? m_parameter.Description : nameOverride;
            m_unitConverter = unitConverter;
            // The no-op converter singleton means values are shown unconverted, so a fixed unit
            // display is chosen; any other converter gets the default display with the default
            // style, and unitOverride fills both of its override arguments.
            m_unitDisplay = unitConverter == UnitConverterNoOp<T>.Instance ?
                new UnitDisplayFixed(param.UnitType, unitOverride) : new UnitDisplayDefault(param.UnitType, UnitDisplayStyleDefault.Instance, unitOverride, unitOverride);
            m_value = string.Empty;
            m_label = string.Empty;
            m_unitString = string.Empty;
            // Assigned through the property rather than the field so that m_appValueFormatter
            // exists before OnValueChanged needs it; the setter also runs OnValueChanged once at
            // this point.
            FormatString = formatString;
            m_paramViewMode = ParamViewMode.Application;
            m_writeInExpertOnly = writeInExpertOnly;

            // Each handler added here has a matching RemoveHandler in Dispose, so any new
            // subscription needs both.
            m_parameter.ValueChanged.AddHandler(EcParam_ValueChanged);
            m_parameter.WriteAccessChanged.AddHandler(Param_WriteAccessChanged);
            m_parameter.IsStreamingChanged.AddHandler(Param_IsStreamingChanged);
            m_parameter.MaxValueChanged.AddHandler(Param_MaxValueChanged);
            m_unitConverter.UnitConversionChanged.AddHandler(Converter_UnitConversionChanged);
            m_unitDisplay.UnitsChanged.AddHandler(UnitDisplay_UnitsChanged);
            // Expert mode affects CanModify only when writes are limited to expert mode, so only
            // then is its change event followed.
            if (m_writeInExpertOnly)
            {
                RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(Param_WriteAccessChanged);
            }

            // Initial sync runs value text first, then units, then label. The final LabelUpdate is
            // needed because the Units setter refreshes the label only when the unit string
            // actually changes; with no units it stays empty, and the label would never receive
            // the name.
            OnValueChanged();
            UnitsUpdate();
            LabelUpdate();
        }

        #region IParameterVM Explicit Implementations

        /// <summary>
        /// Fires with the new display text whenever OnValueChanged changes it.
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => m_valueChanged;

        #endregion IParameterVM Explicit Implementations

        #region Parameter Methods

        /// <summary>
        /// Every parameter value change rebuilds the display text; the event arguments are not
        /// used.
        /// </summary>
        private void EcParam_ValueChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        /// <inheritdoc />
        public virtual string ValueRaw
        {
            get
            {
                // Reading under the same lock as the setter keeps a hex read on this object from
                // overlapping a hex write.
                lock (m_valueLock)
                {
                    // Use the parameter's data buffer directly
                    return HexHelper.BufferToString(m_parameter.ValueRaw, true, "0x");
                }
            }
            set
            {
                try
                {
                    lock (m_valueLock)
                    {
                        // Used only as a check: a null result means the hex text does not fit the
                        // parameter, and nothing is sent.
                        var formattedResult = m_parameter.ConvertHexToFormattedValue(value);

                        if (formattedResult != null)
                        {
                            // The bytes go to the parameter exactly as parsed from the text, with
                            // no unit conversion.
                            byte[] data = HexHelper.HexToByteArray(value);
                            m_parameter.ValueSetRequest(data);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Conversion or write failures are logged with the hex index and subindex and
                    // do not reach the view.
                    TekLogger.LogWarn($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                }
                finally
                {
                    // Runs on success, rejection and failure alike, so the cached text is rebuilt
                    // from what the parameter holds now.
                    OnValueChanged();
                }
            }
        }

        #endregion Parameter Methods

        #region Value

        /// <inheritdoc />
        public virtual string Value
        {
            get
            {
                lock (m_valueLock) { return m_value; }
            }
            set
            {
                // Parse the value into type T so we can do unit conversions with it and set the parameter
                if (GetAsT(value, out var valueT))
                {
                    // Only a request: m_value is not touched here and is updated when the
                    // parameter raises ValueChanged.
                    m_parameter.ValueSetRequest(valueT);
                }
                else
                {
                    // Parse error. Inform the view that the text is now wrong
                    OnValueChanged();
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// The text the parameter itself reports, independent of view mode and FormatString.
        /// </summary>
        public virtual string DriveValue => m_parameter.ReportValue;

        /// <summary>
        /// Converts the string to type T and does any conversions to put it in the parameters units.
        /// </summary>
        protected bool GetAsT(string value, [NotNullWhen(true)] out T valueT)
        {
            // Left as default when false is returned.
            valueT = default;

            // Parsing uses the standard component-model converter for T, so accepted text is
            // whatever that converter accepts; a missing converter or invalid text returns false.
            var converter = TypeDescriptor.GetConverter(typeof(T));

            if (converter == null)
            {
                return false;
            }

            T valueT_Value;
            try
            {
                valueT_Value = (T)converter.ConvertFromString(null, CultureInfo.CurrentCulture, value);
            }
            catch (Exception)
            {
                return false;
            }

            // Text typed in Application mode is in application units and is converted back; in
            // Drive mode it is already in parameter units. Example: if ToParamUnits multiplies by
            // 1000, typing 2 sends 2000, while in Drive mode 2 is sent as is.
            if (ParamViewMode.Equals(ParamViewMode.Application))
            {
                valueT_Value = m_unitConverter.ToParamUnits(valueT_Value);
            }

            valueT = valueT_Value;

            
            return true;
        }

        /// <summary>
        /// Recomputes the display text from the parameter's current value and notifies only if the
        /// text changed, so calling it again with nothing changed raises no events.
        /// </summary>
        private void OnValueChanged()
        {
            string newValue = m_value;         // cached text value

            var propNotification = false;

            lock (m_valueLock)
            {
                T paramValue = m_parameter.Value;
                
                // A null parameter value shows as empty text.
                if (paramValue == null)
                {
                    newValue = string.Empty;
                }

                else if (ParamViewMode.Equals(ParamViewMode.Drive))
                {
                    // Drive mode shows the value's own ToString, with no unit conversion and no
                    // FormatString.
                    newValue = paramValue?.ToString() ?? "N/A";
                }
                else
                {
                    // Application mode converts to application units and then applies the
                    // formatter. For example, with format {0:F2} and a converted value of 1.5, the
                    // text is 1.50, using the current culture's decimal separator.
                    var appValue = m_unitConverter.ToAppUnits(paramValue);

                    newValue = m_appValueFormatter(appValue);
                }

                // SetProperty stores the text and raises PropertyChanged for Value only when it
                // differs from the cached text; its result gates everything below.
                propNotification = SetProperty(ref m_value, newValue, nameof(Value));
            }

            // Notifications are raised after the lock is released, so handlers that read Value or
            // ValueRaw do not run while it is held.
            if (propNotification)
            {
                // Raise the other notification
                OnPropertyChanged($"ValueRaw");
                OnPropertyChanged($"Value");
                // ValueRaw and DriveValue are refreshed too, because all of them read the same
                // parameter value.
                OnPropertyChanged("DriveValue");

                // The weak event carries the new display text, not the text the user typed.
                m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(newValue));
            }
        }

        #endregion Value

        #region Name

        public string Label
        {
            get
            {
                lock (m_labelLock) { return m_label; }
            }
        }

        protected virtual void LabelUpdate()
        {
            // Label is always recomputed from the name and the current Units, so it must run after
            // any change of units.
            SetProperty(ref m_label, FormatLabel(m_name, Units), nameof(Label));
        }

        private string FormatLabel(string label, string units)
        {
            lock (m_labelLock)
            {
                // Examples: name Velocity with units rpm gives Velocity (rpm); an empty name gives
                // just rpm; empty units give just the name; both empty give an empty string.
                if (string.IsNullOrWhiteSpace(label))
                {
                    if (string.IsNullOrWhiteSpace(units))
                    {
                        return string.Empty;
                    }
                    
                    return units;
                }
                
                if (string.IsNullOrWhiteSpace(units))
                {
                    return label;
                }
                
                return label + $" ({units})";
            }
        }

        /// <summary>
        /// Description of the parameter's parent, passed through unchanged.
        /// </summary>
        public string ParentLabel => m_parameter.ParentDesc;

        #endregion Name

        #region FormatString (IParameterVM)

        /// <inheritdoc />
        public virtual string FormatString
        {
            get => m_formatString;
            // The attribute tells nullable analysis that the setter always assigns
            // m_appValueFormatter, which lets the constructor rely on it.
            [MemberNotNull(nameof(m_appValueFormatter))]
            set
            {
                m_formatString = value;
                // The lambda reads the field at call time; a null format falls back to {0}, which
                // is plain formatting in the current culture.
                m_appValueFormatter = (T d) => string.Format(CultureInfo.CurrentCulture, m_formatString ?? "{0}", d);
                // The existing value text is reformatted at once with the new format.
                OnValueChanged();
            }
        }

        #endregion FormatString (IParameterVM)

        #region Index & SubIndex

        /// <summary>
        /// Index is shown as four hex digits, so 4660 decimal shows as 1234; SubIndex is shown as
        /// two, so 10 shows as 0A.
        /// </summary>
        public string Index => $"{m_parameter.Index:X4}";

        public string SubIndex => $"{m_parameter.SubIndex:X2}";

        #endregion Index & SubIndex

        #region CanWrite (IParameterVM)

        /// <summary>
        /// Forwards the parameter's own event, so expert-mode changes, which also affect CanModify,
        /// are not raised through it.
        /// </summary>
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged => m_parameter.WriteAccessChanged;

        /// <summary>
        /// CanModify needs parameter write access and, when writes are limited to expert mode,
        /// expert mode switched on. The constructor attaches this handler to both events, so either
        /// source refreshes it.
        /// </summary>
        private void Param_WriteAccessChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CanModify));
        }

        /// <inheritdoc />
        public bool CanModify => m_parameter.WriteAccess && (!m_writeInExpertOnly || RuntimeAppSettings.Instance.ExpertMode);

        #endregion CanWrite (IParameterVM)

        #region IsStreaming (IParameterVM)

        private void Param_IsStreamingChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // Only forwards the notification; IsStreaming reads the parameter on every access.
            OnPropertyChanged(nameof(IsStreaming));
        }

        /// <inheritdoc />
        public bool IsStreaming => m_parameter.IsStreaming;

        #endregion IsStreaming (IParameterVM)

        #region Units (IParameterVM)

        /// <inheritdoc />
        public virtual string Units
        {
            get { return m_unitString; }
            protected set 
            { 
                // The label includes the units, so it is rebuilt only when the unit string
                // actually changes.
                if (SetProperty(ref m_unitString, value))
                {
                    LabelUpdate();
                }
            }
        }

        protected virtual void UnitsUpdate()
        {
            // Drive mode shows the parameter's own units; Application mode shows the display units
            // that match the converted values.
            if (ParamViewMode.Equals(ParamViewMode.Drive))
            {
                Units = m_unitDisplay.DriveUnits;
            }
            else
            {
                Units = m_unitDisplay.Units;
            }
        }

        private void UnitDisplay_UnitsChanged(object sender, string d)
        {
            // The unit string passed in is ignored; UnitsUpdate reads the display again for the
            // current view mode.
            UnitsUpdate();
        }


        private void Converter_UnitConversionChanged(object sender, EventArgs e)
        {
            // A new conversion changes the converted number, so the value text is rebuilt; unit
            // text changes arrive separately through the unit display's event.
            OnValueChanged();
        }

        #endregion Units (IParameterVM)

        #region ParamViewMode (IParameterVM)

        /// <inheritdoc />
        public virtual ParamViewMode ParamViewMode
        {
            get => m_paramViewMode;
            set
            {
                // A mode switch rebuilds the value, units and label in that order; nothing runs
                // when the mode is unchanged.
                if (SetProperty(ref m_paramViewMode, value))
                {
                    OnValueChanged();
                    UnitsUpdate();
                    LabelUpdate();
                }
            }
        }

        #endregion ParamViewMode (IParameterVM)

        #region Refresh (IParameterVM)

        /// <summary>
        /// Forces a read of the parameter now.
        /// </summary>
        public void Refresh()
        {
            m_parameter.Refresh();
        }

        #endregion Refresh (IParameterVM)

        #region MaxValue

        public string MaxValue
        {
            get 
            {
                // Computed on every read with the same branches as OnValueChanged, but without the
                // value lock and without caching; views learn of changes through the
                // MaxValueChanged notification.
                var maxValue = m_parameter.MaxValue;

                string result;

                if (maxValue == null)
                {
                    result = string.Empty;
                }

                else if (ParamViewMode.Equals(ParamViewMode.Drive))
                {
                    result = maxValue?.ToString() ?? "N/A";
                }
                else
                {
                    var appValue = m_unitConverter.ToAppUnits(maxValue);

                    result = m_appValueFormatter(appValue);
                }

                return result;
            }
        }

        #endregion MaxValue

        #region Max Value Changed
        private void Param_MaxValueChanged(object sender, ValueChangedEventArgs<T> args)
        {
            OnPropertyChanged(nameof(MaxValue));
        }
        #endregion Max Value Changed

        #region IParameterVM.GetAllFields Implementation

        /// <inheritdoc />
        IReadOnlyCollection<IFieldVM> IParameterVM.GetAllFields()
        {
            // Currently not used by this type
            return new List<IFieldVM>();
        }

        #endregion IParameterVM.GetAllFields Implementation

        #region IDisposable Implementation

        /// <summary>
        /// The flag makes repeated calls do nothing. Only the disposing path removes handlers,
        /// mirroring the constructor's subscriptions, including the conditional expert-mode one.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe to whatever events that we subscribed to
                    m_parameter.ValueChanged.RemoveHandler(EcParam_ValueChanged);
                    m_parameter.WriteAccessChanged.RemoveHandler(Param_WriteAccessChanged);
                    m_parameter.IsStreamingChanged.RemoveHandler(Param_IsStreamingChanged);
                    m_parameter.MaxValueChanged.RemoveHandler(Param_MaxValueChanged);
                    m_unitConverter.UnitConversionChanged.RemoveHandler(Converter_UnitConversionChanged);
                    m_unitDisplay.UnitsChanged.RemoveHandler(UnitDisplay_UnitsChanged);
                    if (m_writeInExpertOnly)
                    {
                        RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(Param_WriteAccessChanged);
                    }


                    // This object's own weak event is released after all incoming subscriptions
                    // are gone.
                    m_valueChanged.Dispose();
                }

                // Note: don't dispose of m_parameter since this class neither created it nor owns it.
                //       It will be cleaned up by the client.

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Implementation
    }
}
