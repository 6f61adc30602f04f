/*
 * Wraps one parameter field as an IO point whose value is read from and written to that field. The
 * constructor stores the field, an optional supporting parameter and an optional validation
 * callback, and subscribes handlers to their value and write-access changes. Dispose removes those
 * same four subscriptions. Writes go out as a set request followed by the callback.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    using Syraren.Applications.ClearView.Model.Events;
    using Syraren.Applications.ClearView.Model.Parameters;

    public class SingleConfigIoPoint : IoPointBase
    {
        private readonly bool m_isField;
        private readonly IParamField? m_valueField;
        private readonly Action<uint>? m_valueValidation;

        /// <summary>
        /// The value field's write access is checked here, and the supporting parameter's write access
        /// also enters this result when one is present.
        /// </summary>
        public override bool ValueWriteAccess => m_isField && m_valueField != null && m_valueField.WriteAccess
            && (m_supportingParam == null || m_supportingParam.WriteAccess);

        /// <summary>
        /// IO Point constructor that accepts an field value and an optional supporting parameter whose
        /// write access will govern the <see cref="ValueWriteAccess"/> property of this IO point as well as any optional
        /// <paramref name="valueValidation"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        /// <param name="valueField"></param>
        /// <param name="supportingParam"></param>
        /// <param name="valueValidation"></param>
        public SingleConfigIoPoint(IoPointName name, IoPointConfig config, IParamField valueField, IParameter<uint>? supportingParam, Action<uint>? valueValidation = null)
            :base(name)
        {
            Config = config;
            // Field IO point
            m_valueField = valueField;
            m_supportingParam = supportingParam;
            m_valueValidation = valueValidation;
            // This constructor always sets the flag, so the field branches in Value and
            // ValueWriteAccess are the ones taken.
            m_isField = true;
            // Set up event handlers for the value field
            m_valueField.ValueChanged.AddHandler(ValueField_ValueChanged);
            m_valueField.WriteAccessChanged.AddHandler(ValueWriteAccess_ValueChanged);
            // Set up event handlers for the supporting parameter
            m_supportingParam?.ValueChanged.AddHandler(SupportingParam_ValueChanged);
            m_supportingParam?.WriteAccessChanged.AddHandler(SupportingParamWriteAccess_ValueChanged);
        }

        public override uint Value
        {
            get
            {
                if (m_isField && m_valueField != null)
                {
                    return m_valueField.Value;
                }
                // Zero is returned when no field backs the point.
                return default;
            }
            set
            {
                // The callback runs after the set request and receives the requested value, not
                // one read back from the field; for example writing 1 passes 1 to valueValidation
                // whatever the field then holds.
                if (m_isField && m_valueField != null)
                {
                    // Write the new value
                    m_valueField.ValueSetRequest(value);
                    // Validation delegate
                    m_valueValidation?.Invoke(value);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Base disposal runs first, then this class's subscriptions are removed; the
                // m_disposed guard keeps a second call from doing either again.
                base.Dispose(disposing);
                if (disposing)
                {
                    // Remove event subscriptions
                    m_valueField?.ValueChanged.RemoveHandler(ValueField_ValueChanged);
                    m_valueField?.WriteAccessChanged.RemoveHandler(ValueWriteAccess_ValueChanged);
                    m_supportingParam?.ValueChanged.RemoveHandler(SupportingParam_ValueChanged);
                    m_supportingParam?.WriteAccessChanged.RemoveHandler(SupportingParamWriteAccess_ValueChanged);
                }
                m_disposed = true;
            }
        }
    }
}
