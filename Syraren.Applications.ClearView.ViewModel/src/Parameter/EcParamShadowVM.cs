/*
 * Keeps an editable copy of the parameter's raw hex value, so user edits are held locally until
 * CommitValue sends them to the parameter. Value and ValueRaw both read that copy, with Value
 * formatted from it by the parameter and, in Application mode, converted as the base class shows
 * the value. Each parameter value change overwrites the copy and drops any uncommitted edit.
 * Edits are checked by converting the hex through the parameter before they are stored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class EcParamShadowVM<T> :
        EcParameterVM<T>, IParamShadowVM
        where T : IConvertible, IComparable
    {
        /// <summary>
        /// Separate from the base class's private lock; it guards only the shadow string.
        /// </summary>
        private readonly object m_valueLock = new object();

        private string m_shadowValueRaw;

        private bool m_disposed;

        /// <summary>
        ///     Initializes an instance of the <see cref="EcParamShadowVM{T}" /> class.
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
        public EcParamShadowVM(IEcParameter<T> param, IUnitConverter<T> unitConverter, bool writeInExpertOnly,
            string nameOverride = null, string formatString = null, string unitOverride = null)
            : base(param, unitConverter, writeInExpertOnly, nameOverride, formatString, unitOverride)
        {
            // Starts as the parameter's current buffer in hex, read through the base getter.
            m_shadowValueRaw = base.ValueRaw;
            // Added alongside the base class's own handler, so a parameter change both rebuilds
            // the base text and overwrites the shadow.
            m_parameter.ValueChanged.AddHandler(EcParam_ValueChanged);

            this.OnPropertyChanged("ValueRaw");
        }

        private void EcParam_ValueChanged(object sender, EventArgs e)
        {
            // Goes through the overriding setter, so the copied hex is checked and notifications
            // fire.
            ValueRaw = base.ValueRaw;
        }

        /// <inheritdoc />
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
                        // Validate
                        var formattedResult = m_parameter.ConvertHexToFormattedValue(value);

                        // Rejected hex leaves the shadow unchanged, but the notifications below
                        // still fire so the view re-reads the previous text. Exceptions are not
                        // caught here and propagate after those notifications.
                        if (formattedResult != null)
                        {
                            m_shadowValueRaw = value;
                        }
                    }
                }
                finally
                {
                    this.OnPropertyChanged("Value");
                    this.OnPropertyChanged("ValueRaw");
                    // The event argument is the text that was passed in, even when it was
                    // rejected.
                    m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(value));
                }
            }
        }

        /// <summary>
        /// Formats the raw hex value according to the IParameter's ipositionformatter, then in
        /// Application mode converts it to application units and applies FormatString
        /// </summary>
        public override string Value
        {
            get
            {
                // Derived from the shadow on every read, so it reflects uncommitted edits. In
                // Application mode it is converted and formatted as the base class shows the
                // parameter's value, the reverse of what the setter does.
                var formattedResult = m_parameter.ConvertHexToFormattedValue(ValueRaw);

                if (formattedResult != null && ParamViewMode.Equals(ParamViewMode.Application))
                {
                    formattedResult = m_appValueFormatter(m_unitConverter.ToAppUnits((T)Convert.ChangeType(formattedResult, typeof(T), CultureInfo.InvariantCulture)));
                }

                return formattedResult ?? string.Empty;
            }
            set
            {
                // Parsed and converted to parameter units as in the base class, then turned back
                // to text and into hex; if that conversion returns null, the current shadow is
                // written back.
                if (GetAsT(value, out var valueT))
                {
                    if (valueT?.ToString() is string valueStr)
                    {
                        ValueRaw = m_parameter.ConvertFormattedValueToHex(valueStr) ?? m_shadowValueRaw;
                        return;
                    }
                }

                // The value could not be converted; raise the notification so the old valid value is shown
                m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(Value));
            }
        }

        /// <inheritdoc />
        public void CommitValue()
        {
            // This will trigger a ValueChanged event that will reset this object's value
            base.ValueRaw = this.ValueRaw;
            // Copies whatever the parameter buffer now holds back into the shadow without waiting
            // for an event.
            EcParam_ValueChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // The base runs first and removes its own handlers, then this class removes its
                // extra handler.
                base.Dispose(disposing);

                if (disposing)
                {
                    // Unsubscribe to whatever events that we subscribed to
                    m_parameter.ValueChanged.RemoveHandler(EcParam_ValueChanged);
                }

                m_disposed = true;
            }
        }
    }
}
