using System.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public class FieldShadowVM : FieldVM, IFieldShadowVM
    {
        private uint m_valueUInt;
        private string m_value = string.Empty;
        private readonly object m_valueLock = new object();

        /// <summary>
        /// Note: this is a PER NODE parameter; all FieldVM's referencing the same 
        /// Param through a NodeVM do NOT have their own class; rather, they share 
        /// the result of NodeVM's <see cref="Model.Nodes.IParamCollection.GetParam"/> 
        /// method. This is done to save time when we assign callbacks and continuously 
        /// check the param state; we don't want to evaluate every time a single parameter 
        /// is requested.
        /// </summary>
        internal FieldShadowVM(IParamField field, string fieldName) : base(field, fieldName)
        {
            // Nothing needed here.
        }

        /// <summary>
        /// The field value as a formatted string (hex, by default, for fields). The value will be 
        /// displayed as 0x#; if FormatString is not "X", this will cause problems.
        /// </summary>
        public override string Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return this.m_value;
                }
            }
            set
            {
                value = this.ValueValidate(value);
                bool changed;
                lock (m_valueLock)
                {
                    changed = this.SetProperty(ref this.m_value, value);
                    if (changed)
                    {
                        // Set the underlying display value.
                        TypeConverter tc = TypeDescriptor.GetConverter(this.m_valueUInt);
                        uint ui32Value = (uint) tc.ConvertFromString(value);
                        this.m_valueUInt =  ui32Value;
                    }
                }

                if (changed)
                {
                    this.OnPropertyChanged(nameof(ValueUInt));
                    this.OnPropertyChanged(nameof(ValueBool));
                    this.OnPropertyChanged(nameof(State));
                }

                this.m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(changed ? value : m_value, null));
            }
        }

        /// <summary>
        /// The raw field value as an unsigned integer.
        /// </summary>
        public override uint ValueUInt
        {
            get
            {
                return this.m_valueUInt;
            }
            set
            {
                this.Value = string.Format((FormatString ?? FormatStringDefault), value);
            }
        }

        /// <summary>
        /// The raw field value as a boolean.
        /// </summary>
        public override bool ValueBool
        {
            get
            {
                return this.m_valueUInt != 0;
            }
            set
            {
                this.ValueUInt = value ? (uint) 1 : 0;
            }
        }

        /// <inheritdoc/>
        protected override void DisplayValueUpdate()
        {
            this.ValueUInt = this.m_field.Value;
        }

        public void CommitValue()
        {
            base.ValueUInt = this.ValueUInt;
        }
    }
}
