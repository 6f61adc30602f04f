/*
 * Keeps an edited copy of a register bit field, which reaches the device only when CommitValue is
 * called. It overrides FieldVM's value properties with its own locked text and number. State and
 * ValueBool read the virtual ValueUInt, so they report the pending edit rather than the device
 * value. When the device field reports a change, the overridden DisplayValueUpdate copies the
 * device value in and replaces any uncommitted edit.
 */
using System.ComponentModel;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public class FieldShadowVM : FieldVM, IFieldShadowVM
    {
        private string m_value = string.Empty;
        private uint m_valueUInt;
        private readonly object m_valueLock = new object();

        internal FieldShadowVM(IParamField field, string fieldName) : base(field, fieldName)
        {
        }

        public override string Value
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
                // Input is normalised first. Valid text is parsed, passed through the field's
                // validation and returned as a decimal string. Unparsable text returns the current
                // shadow Value, which makes the call a no-change. For example, setting ValueUInt
                // to 10 formats "0xA", and that validates back to "10" if the field keeps 10.
                value = ValueValidate(value);

                bool valueChanged;
                lock (m_valueLock)
                {
                    valueChanged = SetProperty(ref m_value, value);
                    if (valueChanged)
                    {
                        // The number is parsed from the validated text inside the same lock, so
                        // the text and the number always change together.
                        uint newValue = (uint)TypeDescriptor.GetConverter(m_valueUInt).ConvertFromString(value);

                        m_valueUInt = newValue;
                    }
                }

                if (valueChanged)
                {
                    OnPropertyChanged(nameof(ValueUInt));
                    OnPropertyChanged(nameof(ValueBool));
                    OnPropertyChanged(nameof(State));
                }

                // This fires even when nothing changed, carrying the unchanged text, so a view
                // that held rejected input can restore its display.
                m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(valueChanged ? value : m_value, null));
            }
        }

        public override uint ValueUInt
        {
            get
            {
                return m_valueUInt;
            }
            set
            {
                Value = string.Format(System.Globalization.CultureInfo.CurrentCulture, FormatString ?? FORMAT_STRING_DEFAULT, value);
            }
        }

        public override bool ValueBool
        {
            get
            {
                return m_valueUInt != 0;
            }
            set
            {
                ValueUInt = (uint)(value ? 1 : 0);
            }
        }

        /// <inheritdoc />
        protected override void DisplayValueUpdate()
        {
            // This also runs from the FieldVM constructor, so a new shadow starts with the device
            // value. The shadow's own fields are initialised before the base constructor runs, so
            // the lock is already in place.
            ValueUInt = m_field.Value;
        }

        public void CommitValue()
        {
            // base.ValueUInt sends the shadow number to the field as a set request. The shadow
            // changes again only when the field reports its value back.
            base.ValueUInt = this.ValueUInt;
        }
    }
}
