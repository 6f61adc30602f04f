/*
 * Presents a drive's second output pin as one three-state value built from three parameter fields:
 * an auto-brake field, an output field and a state field. Reading gives 0 when auto-brake is on,
 * and otherwise 2 or 1 depending on the output field. Writing a state sends set requests to the
 * fields that state needs, then passes the intended output level to an optional validation
 * callback. Writability and value changes of all three fields are forwarded through the base class
 * events until disposal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

using cliReturnCodes = sFndCLIWrapper.cliReturnCodes;
using ParameterKeys = sFndCLIWrapper.ParameterKeys;
using IoPointName = Syraren.Applications.ClearView.Model.Nodes.Io.IoPointName;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    public class EcIoPointB : IoPointBase
    {
        private readonly IParamField m_outputBField;
        private readonly IParamField m_ioBStateField;
        private readonly IParamField m_autoBrakeField;
        /// <summary>
        /// Optional callback that receives the output level a write is meant to leave on the output
        /// field; when null, no check runs.
        /// </summary>
        private readonly Action<uint> m_valueValidation;

        public EcIoPointB(IoPointName name, IParamField outputBField, IParamField ioBStateField, IParamField autoBrakeField, Action<uint> valueValidation = null) : base(name)
        {
            // With m_isBrake, this fixed Brake config makes SupportsConfig accept only Brake, and
            // it makes the base's overload and supporting-parameter event getters throw.
            Config = IoPointConfig.Brake;
            m_outputBField = outputBField;
            m_ioBStateField = ioBStateField;
            m_autoBrakeField = autoBrakeField;
            m_valueValidation = valueValidation;
            m_isBrake = true;

            // populate permissions and subscribe to writability changes.
            m_outputBField.WriteAccessChanged.AddHandler(ValueWriteAccess_ValueChanged);
            m_ioBStateField.WriteAccessChanged.AddHandler(ValueWriteAccess_ValueChanged);
            m_autoBrakeField.WriteAccessChanged.AddHandler(ValueWriteAccess_ValueChanged);

            // subscribe to field data changes.
            m_outputBField.ValueChanged.AddHandler(ValueField_ValueChanged);
            m_ioBStateField.ValueChanged.AddHandler(ValueField_ValueChanged);
            m_autoBrakeField.ValueChanged.AddHandler(ValueField_ValueChanged);
        }

        #region Public Properties and Methods

        #region IIoPoint
        public override bool ValueWriteAccess
        {
            get
            {
                // Writable only when all three fields are, since a write may touch any of them;
                // the setter checks this first.
                return m_outputBField.WriteAccess && m_ioBStateField.WriteAccess && m_autoBrakeField.WriteAccess;
            }
        }

        public override uint Value
        {
            // Auto-brake takes priority: with auto-brake at 1 the result is 0 whatever the output
            // field holds. Otherwise an output of 1 gives 2 and any other output value gives 1.
            get
            {
                // prioritize brake
                if (m_autoBrakeField?.Value == 1)
                {
                    return 0;
                }

                return m_outputBField.Value == 1 ? 2U : 1U;
            }
            set
            {
                // A write is dropped when any field is read-only or the state already matches, so
                // a repeat sends no request and runs no validation. For example, setting 2 while
                // output reads 1 and auto-brake reads 0 does nothing.
                if (!ValueWriteAccess || value == Value)
                    return;

                // Starts as the current output level. A brake write, or any value other than 0, 1
                // or 2 (which matches no case and sends no request), therefore passes the
                // unchanged level to the validation.
                var validationValue = m_outputBField.Value;
                switch (value)
                {
                    // brake
                    case 0:
                        // Brake sets auto-brake and the state field but leaves the output field
                        // alone.
                        m_autoBrakeField.ValueSetRequest(1);
                        m_ioBStateField.ValueSetRequest(1);
                        break;
                    // positive
                    case 2:
                        // In both output cases, auto-brake is cleared before the output level is
                        // requested.
                        m_autoBrakeField.ValueSetRequest(0);
                        m_outputBField.ValueSetRequest(1);
                        validationValue = 1;
                        break;
                    // negative
                    case 1:
                        m_autoBrakeField.ValueSetRequest(0);
                        m_outputBField.ValueSetRequest(0);
                        validationValue = 0;
                        break;
                }

                // Runs after the set requests have been issued; in EcOutputControl the callback
                // compares this level with the field's current value.
                m_valueValidation?.Invoke(validationValue);
            }
        }

        /// <summary>
        /// Base disposal runs first and disposes the shared weak events; the field handlers are
        /// then removed so the fields stop calling into this point.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // unsubscribe from writability changes.
                    m_outputBField.WriteAccessChanged.RemoveHandler(ValueWriteAccess_ValueChanged);
                    m_ioBStateField.WriteAccessChanged.RemoveHandler(ValueWriteAccess_ValueChanged);
                    m_autoBrakeField.WriteAccessChanged.RemoveHandler(ValueWriteAccess_ValueChanged);

                    // unsubscribe from field data changes.
                    m_outputBField.ValueChanged.RemoveHandler(ValueField_ValueChanged);
                    m_ioBStateField.ValueChanged.RemoveHandler(ValueField_ValueChanged);
                    m_autoBrakeField.ValueChanged.RemoveHandler(ValueField_ValueChanged);
                }

                m_disposed = true;
            }
        }

        #endregion

        #endregion
    }
}
