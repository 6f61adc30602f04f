/*
 * Presents one bit field of a device register to the views: its value as hex text, as a number and
 * as a flag, its named state, and its bit position. Writes never change the displayed value
 * directly. They go to the field as set requests, and the display moves only when the field raises
 * ValueChanged; that runs DisplayValueUpdate, which refreshes the cached number and text and
 * raises the notifications. Write-access changes from the field are passed on as CanModify
 * changes. After Dispose the handlers are unhooked, writes are ignored and CanModify is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public class FieldVM : ObservableObject, IFieldVM
    {
        protected readonly IParamField m_field;
        private string m_value = string.Empty;
        private uint m_valueUInt;
        private bool m_disposed;

        private readonly object m_valueLock = new object();

        /// <summary>
        /// Fields are always shown in hex with this format, so 10 becomes "0xA". The uint
        /// TypeConverter accepts the 0x prefix when the text is parsed back.
        /// </summary>
        internal const string FORMAT_STRING_DEFAULT = "0x{0:X}";
        protected readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChangedEvent = new WeakEvent<ValueChangedEventArgs<string>>();

        internal FieldVM(IParamField field, string fieldName)
        {
            m_field = field;
            Label = fieldName;

            m_field.ValueChanged.AddHandler(Param_ValueChanged);
            m_field.WriteAccessChanged.AddHandler(Param_WriteAccessChanged);

            // This is called after the handlers are hooked, so the first value appears at once. A
            // subclass override also runs here, before its own constructor body.
            DisplayValueUpdate();
        }

        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged
        {
            get
            {
                return m_valueChangedEvent;
            }
        }

        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged
        {
            get
            {
                // This getter throws once the object is disposed, while the value setters just
                // ignore writes.
                if (m_disposed)
                {
                    throw new ObjectDisposedException(nameof(FieldVM));
                }
                return m_field.WriteAccessChanged;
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
                if (!m_disposed)
                {
                    lock (m_valueLock)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(m_valueUInt);
                        // Valid text is sent to the field and the setter returns without raising
                        // anything. The new value comes back through the field's ValueChanged.
                        if (converter.IsValid(value))
                        {
                            uint newValue = (uint)converter.ConvertFromString(value);

                            m_field.ValueSetRequest(newValue);
                            return;
                        }
                    }
                }

                // Reached for invalid text or after disposal. The unchanged value is announced
                // again so an edit box can go back to it.
                m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(m_value, null));
            }
        }

        public virtual uint ValueUInt
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_valueUInt;
                }
            }
            set
            {
                // Only allow setting if we're not disposed
                if (!m_disposed)
                {
                    lock(m_valueLock)
                    {
                        // This is only a request; m_valueUInt stays as it is until the field
                        // reports its value.
                        m_field.ValueSetRequest(value);
                    }
                }
            }
        }

        public virtual bool ValueBool
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_valueUInt != 0;
                }
            }
            set
            {
                ValueUInt = (uint)(value ? 1 : 0);
            }
        }

        public string Label { get; }

        public string State
        {
            get
            {
                // The number selects a named state from the field's table. A value with no entry
                // is formatted through the table's default format string instead.
                m_field.States.FieldStatesDictionary.TryGetValue(ValueUInt, out string? stateValue);

                return stateValue ?? string.Format(System.Globalization.CultureInfo.CurrentCulture, m_field.States.DefaultFieldStateFormat, ValueUInt);
            }
        }
        
        public string LocationInfo
        {
            get
            {
                // The least significant bit index is split into a group of four and a bit within
                // that group, so bit 9 gives n2, b1. A width is added only for fields wider than
                // one bit.
                int nNumber = LeastSignificantBit / 4;
                int bBit = LeastSignificantBit % 4;
                string widthInfo = Width > 1 ? $", w{Width}" : string.Empty;

                return $"(n{nNumber}, b{bBit}{widthInfo})";
            }
        }

        private int Width
        {
            get
            {
                // For a mask made of low-order ones, mask plus one is a power of two, and the log
                // gives the bit count: 0x7 gives log2(8) = 3, and a one-bit mask of 1 gives 1.
                return (int)Math.Log2(m_field.Mask + 1);
            }
        }

        public ParamViewMode ParamViewMode
        {
            get
            {
                return ParamViewMode.Application;
            }
            set
            {
                throw new InvalidOperationException("Cannot set ParamViewMode for a FieldVM.");
            }
        }

        public string FormatString
        {
            get { return FORMAT_STRING_DEFAULT; }
            set { throw new NotImplementedException("FormatString will always be in hex for fields."); }
        }

        public bool CanModify => !m_disposed && m_field.WriteAccess;

        public string Units => string.Empty;

        protected virtual void DisplayValueUpdate()
        {
            string displayStr;

            uint newUIntValue = m_field.Value;
            displayStr = string.Format(System.Globalization.CultureInfo.CurrentCulture, FormatString ?? FORMAT_STRING_DEFAULT, newUIntValue);

            // Dependent properties are announced only when the number changes. Value raises its
            // own change through SetProperty, and the ValueChanged event below fires on every
            // call.
            if (m_valueUInt != newUIntValue)
            {
                m_valueUInt = newUIntValue;
                OnPropertyChanged(nameof(ValueUInt));
                OnPropertyChanged(nameof(ValueBool));
                OnPropertyChanged(nameof(State));
            }

            SetProperty(ref m_value, displayStr, nameof(Value));

            m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(displayStr, null));
        }

        private void Param_ValueChanged(object? sender, EventArgs? e)
        {
            DisplayValueUpdate();
        }

        private void Param_WriteAccessChanged(object? sender, EventArgs? e)
        {
            OnPropertyChanged(nameof(CanModify));
        }
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            // Each call returns a new empty list, because a single field has no sub-fields.
            return new List<IFieldVM>();
        }
        public int LeastSignificantBit => m_field.LeastSignificantBit;
        public bool Visible => m_field.Visible;
        public string ValueValidate(string value)
        {
            // Valid text is checked by the field and comes back as the validated number in
            // decimal. Invalid text returns the current Value unchanged.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(uint));
            if (converter.IsValid(value))
            {
                // Parse the input string.
                uint primitiveValue = (uint)converter.ConvertFromString(value);

                // Validate the value.
                lock (m_valueLock)
                {
                    uint validatedParsedValue = m_field.ValueValidate(primitiveValue);

                    return TypeDescriptor.GetConverter(validatedParsedValue).ConvertToString(validatedParsedValue);
                }
            }
            return Value;
        }

        public string MaxValue => throw new NotImplementedException();

        public void Refresh()
        {
            m_field.Refresh();
        }

        public bool IsStreaming => false;

        public string ParentLabel => "N/A";

        public string ValueRaw
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public string DriveValue => throw new NotImplementedException();

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Handlers are removed only on an explicit Dispose with a field present. The flag
                // is set in every case, so later calls do nothing.
                if (disposing && m_field != null)
                {
                    m_field.ValueChanged.RemoveHandler(Param_ValueChanged);
                    m_field.WriteAccessChanged.RemoveHandler(Param_WriteAccessChanged);

                    m_valueChangedEvent.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
