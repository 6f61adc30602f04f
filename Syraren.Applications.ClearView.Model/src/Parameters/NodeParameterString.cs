/*
 * Wraps a string-valued drive parameter held by a cliIValue<string> and caches its text in
 * m_value. Refresh asks the value object to reload and assigns the result through the Value
 * setter. The setter raises the change event with the UTF-8 bytes only when the text differs
 * ordinally. The string ValueSetRequest writes through the value object under the lock and then
 * refreshes, so the event fires once the new text is read back. Min and max are not used and
 * always read as null.
 */
using System;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class NodeParameterString : NodeParameterBase, INodeParameter<string>
    {
        private readonly cliIValue<string> m_valueString;
        private string m_value;

        private readonly WeakEvent<ValueChangedEventArgs<string>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<string>>();

        public NodeParameterString(cliIValue<String> valueString, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
            : base(paramInfo, writeAccessProvider)
        {
            m_valueString = valueString;
            // Filled directly, so construction raises no change event.
            m_value = m_valueString.Value();
        }

        ~NodeParameterString()
        {
            m_minValueChanged.Dispose();
            m_maxValueChanged.Dispose();
        }

        /// <summary>
        /// Sets or sets the raw value of the parameter. The raw value is the 
        /// original data that is passed along to the drive
        /// </summary>
        public override byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    // Encodes the cached text, not a fresh drive read.
                    return Encoding.UTF8.GetBytes(Value);
                }
            }
        }

        public override void ValueSetRequest(byte[] value)
        {
            try
            {
                string valString;
                lock (m_valueLock)
                {
                    // Resize encoded value
                    value = ValueValidate(value);
                    valString = Encoding.UTF8.GetString(value);
                    valString = this.ValueValidate(valString);
                }
                this.ValueSetRequest(valString);
            }
            catch (Exception e)
            {
                TekLogger.LogWarn($"Failed to write to parameter {m_paramIndex}({this.Description}) with exception: {e.Message}");
                MessageWindowLogger.LogMessage(e);
            }
            this.Refresh();
        }

        /// <summary>
        /// Refreshes the internal state of the string parameter
        /// </summary>
        public override void Refresh()
        {
            // The value object reloads before it is read, so the setter below compares against
            // current text.
            m_valueString.Refresh();
            this.Value = m_valueString.Value();
        }

        /// <summary>
        /// Determines if the parameter also writes to NVM when setting the Parameter value
        /// </summary>
        public override bool WriteNonVolatile { get; set; }

        /// <summary>
        /// Reloads this parameter's value back to factory settings.
        /// This will NOT change the value present in non-volatile memory. 
        /// </summary>
        public override void ReloadDefault()
        {
            // Empty text goes through the string path, so it needs write access.
            this.ValueSetRequest(string.Empty);
        }

        public override void RestoreNvmValue()
        {
        }

        ///////////////////////////////////////////////////
        // INodeParameter<string> implementation
        ///////////////////////////////////////////////////

        public string Value
        {
            get => m_value;
            protected set
            {
                // The comparison is ordinal, so "abc" and "ABC" count as a change.
                if ((m_value == null && value == null) ||
                   ((m_value != null) && m_value.Equals(value, StringComparison.Ordinal)))
                {
                    return;
                }

                lock (m_valueLock)
                {
                    // Stored under the lock; the event below is raised outside it.
                    m_value = value;
                }

                OnValueChanged(Encoding.UTF8.GetBytes(value));
            }
        }
        public IWeakEvent<ValueChangedEventArgs<string>> MinValueChanged => m_minValueChanged;

        /// <summary>
        /// MinValue and MaxValue always read null, and their setters ignore assignments.
        /// </summary>
        public string MinValue { get => null; set { } }

        public IWeakEvent<ValueChangedEventArgs<string>> MaxValueChanged => m_maxValueChanged;

        public string MaxValue { get => null; set { } }

        public bool UseMinMax { get => false; set { } }
        /// <summary>
        /// Taken from the parameter info rather than fixed at 1.0.
        /// </summary>
        public double ScaleFromBase => m_paramInfo.ScaleFromBase;

        public virtual void ValueSetRequest(string value)
        {
            // Without write access the request is dropped, with no refresh.
            if (!this.WriteAccess)
            {
                return;
            }

            lock (m_valueLock)
            {
                try
                {
                    // Write failures are logged and shown, not thrown. The Refresh below then
                    // keeps Value matching what the drive holds.
                    m_valueString.Value(value);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to write to parameter {m_paramIndex} with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }
            }

            this.Refresh();
        }

        public virtual string ValueValidate(string value)
        {
            return value;
        }
    }
}
