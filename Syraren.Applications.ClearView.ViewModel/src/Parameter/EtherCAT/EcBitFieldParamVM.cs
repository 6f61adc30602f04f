/*
 * Wraps one EtherCAT bit-field parameter for binding: it shows the raw bytes as a hex string and
 * writes edited hex back to the device parameter. The constructor subscribes to the parameter's
 * value, write-access and streaming events, and also to expert-mode changes when writes are
 * limited to expert mode. Each event becomes property-changed notifications, and value changes are
 * also forwarded through the weak value-changed event. Unit conversion does not apply here, so
 * units stay empty and a view-mode change only re-raises the value notifications. Field view
 * models for the bit fields are built on request.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.Logging;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter.EtherCAT
{
    internal class EcBitFieldParamVM : ObservableObject, IParameterVM
    {
        protected readonly IEcBitFieldParam m_parameter;

        private ParamViewMode m_paramViewMode;
        private readonly bool m_writeInExpertOnly;

        protected readonly string m_formatString;

        private bool m_disposed;
        /// <summary>
        /// This weak event is exposed to IParameterVM consumers and fires on every value change
        /// with the current hex string.
        /// </summary>
        protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new();

        public EcBitFieldParamVM(IEcBitFieldParam param, bool writeInExpertOnly, string nameOverride = null)
        {
            m_parameter = param;
            Label = string.IsNullOrWhiteSpace(nameOverride) ? m_parameter.Description : nameOverride;
            // Two zero digits per byte of parameter size, so a two-byte parameter gets 0x0000. The
            // format is fixed for the object's lifetime, since its setter throws.
            m_formatString = "0x" + new string('0', (int)m_parameter.Size * 2);

            m_paramViewMode = ParamViewMode.Application;
            m_writeInExpertOnly = writeInExpertOnly;

            m_parameter.ValueChanged.AddHandler(EcParam_ValueChanged);
            m_parameter.WriteAccessChanged.AddHandler(Param_WriteAccessChanged);
            m_parameter.IsStreamingChanged.AddHandler(Param_IsStreamingChanged);

            // Expert-only parameters also listen for expert-mode changes, so CanModify is
            // re-evaluated when the mode switches.
            if (m_writeInExpertOnly == true)
                RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(Param_WriteAccessChanged);
        }

        #region IValueVM
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => m_valueChanged;

        #region Event Handling

        private void EcParam_ValueChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        #endregion Event Handling

        #region Value

        public virtual string ValueRaw
        {
            get
            {
                return HexHelper.BufferToString(m_parameter.ValueRaw, true, "0x");
            }

            set
            {
                // Hex parsing and the write request share one try block, so bad hex text and a
                // rejected request both end up only as a logged warning. The finally block raises
                // the value notifications in every case, so bindings show the parameter's current
                // raw value again.
                try
                {
                    // Request a setting of the new value.
                    m_parameter.ValueSetRequest(HexHelper.HexToByteArray(value));
                }
                catch (Exception ex)
                {
                    TekLogger.LogWarn("Failed to write to parameter " + Index + " " + SubIndex + " with exception: " + ex.Message);
                }
                finally
                {
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Value and ValueRaw are the same hex string; OnValueChanged notifies both names together.
        /// </summary>
        public virtual string Value
        {
            get => ValueRaw;
            set => ValueRaw = value;
        }
        #endregion Value

        #region DriveValue

        public virtual string DriveValue
        {
            get
            {
                // Returns the model's own report text, independent of the hex formatting.
                return m_parameter.ReportValue;
            }
        }
        #endregion DriveValue

        private void OnValueChanged()
        {
            OnPropertyChanged(nameof(ValueRaw));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(DriveValue));

            // The payload is read from ValueRaw at the moment of invocation, so it carries the
            // model's current bytes, not the text last entered.
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(ValueRaw));
        }

        #region Labels

        public string Label { get; }

        /// <inheritdoc cref="IEcParameterBase.ParentDesc" />
        public string ParentLabel => m_parameter.ParentDesc;

        #endregion Labels

        #region FormatString

        public string FormatString
        {
            get => m_formatString;

            set => throw new InvalidOperationException("Cannot set FormatString for a EcBitFieldParamVM.");
        }

        #endregion FormatString

        #region Index/Offset

        /// <inheritdoc cref="IEcParameterBase.Index" />
        public string Index
        {
            // Index prints as four uppercase hex digits and SubIndex as two, so index 0x6040 shows
            // as 6040 and subindex 1 as 01.
            get { return string.Format("{0:X4}", m_parameter.Index); }
        }


        /// <inheritdoc cref="IEcParameterBase.SubIndex" />
        public string SubIndex
        {
            get { return string.Format("{0:X2}", m_parameter.SubIndex); }
        }

        #endregion Index/Offset

        #region Param has write access

        /// <summary>
        /// The model's event is exposed directly, so subscribers see write-access changes but not
        /// expert-mode changes; those reach CanModify only through its property notification.
        /// </summary>
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged => m_parameter.WriteAccessChanged;
        private void Param_WriteAccessChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CanModify));
        }

        /// <summary>
        /// Get whether this parameter can be modified by higher level operations.
        /// <br/>
        /// This takes into account the type of the parameter (i.e. whether it is an immutable r/o or mutable r/w param),
        /// and the current App settings (i.e. whether only editable in Expert mode).
        /// </summary>
        public bool CanModify => m_parameter.WriteAccess
              && (!m_writeInExpertOnly || RuntimeAppSettings.Instance.ExpertMode);

        #endregion Param has write access

        #region Param IsStreaming

        private void Param_IsStreamingChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(IsStreaming));
        }

        /// <inheritdoc cref="IEcParameterBase.IsStreaming"/>
        public bool IsStreaming => m_parameter.IsStreaming;

        #endregion Param IsStreaming

        #region Units

        /// <summary>
        /// Should always return string.Empty for this Type.
        /// </summary>
        public virtual string Units => string.Empty;

        private void Converter_UnitConversionChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        #endregion Units

        #region ViewMode

        /// <summary>
        /// Get and set whether this parameter value is converted to Application
        /// units or drive units.
        ///
        /// Setting a new value will cause the conversion from drive to application
        /// or application to drive units to occur.If an ongoing conversion is in
        /// effect, no action will be taken as the conversion mode will not have
        /// changed.If the value is set to be the same, no new conversion will
        /// be made.
        ///
        /// Note:
        /// This function does not send anything to the drive.
        /// You will need to Commit the changes.
        /// </summary>
        public virtual ParamViewMode ParamViewMode
        {
            get => m_paramViewMode;

            set
            {
                // SetProperty returns false when the mode is unchanged, so value notifications
                // fire only on an actual switch; nothing is converted or sent here.
                if (SetProperty(ref m_paramViewMode, value))
                {
                    OnValueChanged();
                }
            }
        }
        #endregion ViewMode

        #region Mutation

        /// <summary>
        /// Refresh the value.
        /// See member documentation in the Parameter class.
        /// </summary>
        public void Refresh()
        {
            ((IEcParameterBase)m_parameter).Refresh();
        }

        /// <summary>
        /// not implemented for EtherCAT parameters.
        /// </summary>
        public string MaxValue { get => string.Empty; }

        #endregion Mutation

        #region Fields

        IReadOnlyCollection<IFieldVM> IParameterVM.GetAllFields()
        {
            // The model is cast to IBitFieldParam, and each call builds a new list with one
            // factory-made field view model per field, in the model's order.
            var result = ((IBitFieldParam)m_parameter).GetAllFields();
            var fieldFactory = FieldVMFactory.Instance;
            IList<IFieldVM> fieldVMs = new List<IFieldVM>();
            foreach (var f in result)
            {
                fieldVMs.Add(fieldFactory.Create(f));
            }
            return (System.Collections.Generic.IReadOnlyCollection<ViewModel.Field.IFieldVM>)fieldVMs;
        }

        #endregion Fields

        #endregion IValueVM

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Removes the value, write-access and streaming handlers, and the expert-mode handler
                    // when one was added, then disposes the weak event.
                    m_parameter.ValueChanged.RemoveHandler(EcParam_ValueChanged);
                    m_parameter.WriteAccessChanged.RemoveHandler(Param_WriteAccessChanged);
                    m_parameter.IsStreamingChanged.RemoveHandler(Param_IsStreamingChanged);
                    if(m_writeInExpertOnly == true)
                        RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(Param_WriteAccessChanged);

                    m_valueChanged.Dispose();
                }

                // Setting the flag makes any later Dispose call do nothing.
                m_disposed = true;
            }  
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
