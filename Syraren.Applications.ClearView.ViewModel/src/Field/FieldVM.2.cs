using System;
using System.Collections.Generic;
using System.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public class FieldVM : ObservableObject, IFieldVM
    {
        // This should be defined for every derived class.
        internal const string FormatStringDefault = "0x{0:X}";

        protected readonly IParamField m_field;

        private string m_value = string.Empty;
        private readonly object m_valueLock = new object();
        protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChangedEvent = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly string m_name;
        private uint m_valueUInt;

        /// <summary>
        /// Note: this is a PER NODE parameter; all FieldVM's referencing the same 
        /// Param through a NodeVM do NOT have their own class; rather, they share 
        /// the result of NodeVM's <see cref="Model.Nodes.IParamCollection.GetParam"/> 
        /// method. This is done to save time when we assign callbacks and continuously 
        /// check the param state; we don't want to evaluate every time a single parameter 
        /// is requested.
        /// </summary>
        internal FieldVM(IParamField field, string fieldName)
        {
            this.m_field = field;
            this.m_name = fieldName;

            // Attach callback methods.
            this.m_field.ValueChanged.AddHandler(this.ParamValueChanged);
            this.m_field.WriteAccessChanged.AddHandler(this.ParamWriteAccessChanged);

            this.DisplayValueUpdate();
        }

        #region IParameterVM

        /// <inheritdoc/>
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged
        {
            get { return this.m_valueChangedEvent; }
        }

        /// <inheritdoc/>
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged
        {
            get { return this.m_field.WriteAccessChanged; }
        }

        #endregion

        /// <summary>
        /// The field value as a formatted string (hex, by default, for fields). The value will be 
        /// displayed as 0x#; if FormatString is not "X", this will cause problems.
        /// </summary>
        public virtual string Value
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
                lock (this.m_valueLock)
                {
                    TypeConverter tc = TypeDescriptor.GetConverter(this.m_valueUInt);
                    if (tc.IsValid(value))
                    {
                        // Convert to raw integer value type for the parameter ("value" from the 
                        // UI will be a string).
                        uint ui32Value = (uint) tc.ConvertFromString(value);
                        this.m_field.ValueSetRequest(ui32Value);
                        return;
                    }
                }

                value = this.m_value;
                this.m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value, null));
            }
        }

        /// <summary>
        /// The raw field value as an unsigned integer.
        /// </summary>
        public virtual uint ValueUInt
        {
            get
            {
                lock (this.m_valueLock)
                {
                    return this.m_valueUInt;
                }
            }
            set
            {
                lock (this.m_valueLock)
                {
                    this.m_field.ValueSetRequest(value);
                }
            }
        }

        /// <summary>
        /// The raw field value as a boolean.
        /// </summary>
        public virtual bool ValueBool
        {
            get
            {
                lock (this.m_valueLock)
                {
                    return this.m_valueUInt != 0;
                }
            }
            set
            {
                this.ValueUInt = value ? (uint) 1 : 0;
            }
        }

        /// <inheritdoc/>
        public string Label
        {
            get { return this.m_name; }
        }

        /// <inheritdoc/>
        public sFndCLIWrapper.ParamGroups ParamGroup => sFndCLIWrapper.ParamGroups.None;

        /// <summary>
        /// The state of the field with its currently held value. 
        /// </summary>
        public string State
        {
            get
            {
                this.m_field.States.FieldStatesDictionary.TryGetValue(this.ValueUInt, out string state);
                return state ?? string.Format(this.m_field.States.DefaultFieldStateFormat, this.ValueUInt);
            }
        }

        public string LocationInfo
        {
            get
            {
                // Address indicator; each address is sized 4 bits (one bit per address).
                const int c_bitsPerAddress = 4;

                // "n#" is required; there will someday (come 275.3) likely be more than 4 register.
                int regNum = this.LeastSignificantBit / c_bitsPerAddress;
                int bitNum = this.LeastSignificantBit % c_bitsPerAddress;
                string widthInfo = this.Width > 1 ? $", w{Width}" : string.Empty; // No need to show 'w1'; it will show up as (nX, bY): ex. (n0, b2).
                return $"(n{regNum}, b{bitNum}{widthInfo})"; // Format string: (n0, b2, w4)
            }
        }

        /// <inheritdoc/>
        public ParamViewModeEnum ParamViewMode
        {
            get { return ParamViewModeEnum.Application; }
            set
            {
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// The default formatting provided is 0x{0:X}. This may be changed by the user.
        /// </summary>
        public string FormatString
        {
            get { return FormatStringDefault; }
            set { throw new System.NotImplementedException("FormatString will always be in hex for fields."); }
        }

        /// <inheritdoc/>
        public bool CanModify => this.m_field.WriteAccess;

        /// <inheritdoc/>
        public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => this.m_field.AccessLevel;

        /// <summary>
        /// Is this field saved in non-volatile memory?
        /// </summary>
        public bool NonVolatile => this.m_field.NonVolatile;

        /// <inheritdoc/>
        public string Units => string.Empty;

        /// <inheritdoc/>
        public ushort DriveParamIndex => ushort.MaxValue;

        /// <inheritdoc/>
        public sFndCLIWrapper.ParameterKeys ParameterKey => default(sFndCLIWrapper.ParameterKeys);

        /// <inheritdoc/>
        public string Key => string.Empty;

        /// <inheritdoc/>
        protected virtual void DisplayValueUpdate()
        {
            // Get the current parameter state.
            uint valueUInt = this.m_field.Value;
            string valueStr = string.Format(FormatString ?? FormatStringDefault, valueUInt);

            // Batch these events together inside one conditional statement to attempt to 
            // guarantee only one thread is responsible for calling OnPropertyChanged on 
            // the LSB's associated fields; ValueUInt and ValueBool should always be the 
            // same if one is different than the last and the other isn't. 
            // In certain cases, with separate conditionals or no conditional at all, the 
            // GUI and MON could get into a weird state where the value box will display a 
            // check mark but the checkbox isn't checked or vice versa.
            if (this.m_valueUInt != valueUInt)
            {
                this.m_valueUInt = valueUInt;
                // Update UIntr/bool fields and callback.
                this.OnPropertyChanged(nameof(ValueUInt));
                this.OnPropertyChanged(nameof(ValueBool));
                this.OnPropertyChanged(nameof(State));
            }

            this.SetProperty(ref this.m_value, valueStr, nameof(Value));

            // This is only for UI Value text.
            this.m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(valueStr, null));
        }

        private void ParamValueChanged(object sender, EventArgs e)
        {
            this.DisplayValueUpdate();
        }

        private void ParamWriteAccessChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(CanModify));
        }

        /// <summary>
        /// Fields do not have any subfields.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            return new List<IFieldVM>();
        }

        /// <inheritdoc/>
        public int Width => (int) System.Math.Log2(this.m_field.Mask + 1);

        /// <inheritdoc/>
        public int LeastSignificantBit => this.m_field.LeastSignificantBit;

        /// <inheritdoc/>
        public bool Visible => this.m_field.Visible;

        /// <inheritdoc/>
        public string ValueValidate(string value)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(typeof(uint));

            // Verify that the input value is the field's type.
            if (tc.IsValid(value))
            {
                uint valueUInt = (uint) tc.ConvertFromString(value);
                uint validatedUInt;

                lock (this.m_valueLock)
                {
                    validatedUInt = this.m_field.ValueValidate(valueUInt);
                    value = TypeDescriptor.GetConverter(validatedUInt).ConvertToString(validatedUInt);
                }
            }
            else
            {
                return this.Value;
            }

            return value;
        }

        /// <inheritdoc/>
        public string MaxValue
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (base.IsDisposed) return;
            base.Dispose(disposing);
            if (disposing)
            {
                // Clean up events.
                this.m_field.ValueChanged.RemoveHandler(this.ParamValueChanged);
                this.m_field.WriteAccessChanged.RemoveHandler(this.ParamWriteAccessChanged);
                this.m_valueChangedEvent?.Dispose();
            }
        }
    }
}
