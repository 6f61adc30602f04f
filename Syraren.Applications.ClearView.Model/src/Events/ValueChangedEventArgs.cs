/*
 * Event data holding a new value and an optional previous value. OldValue is default(T) when the
 * caller leaves it out.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Events
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T newValue, T oldValue = default)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }
        public T NewValue { get; }
    }
}
