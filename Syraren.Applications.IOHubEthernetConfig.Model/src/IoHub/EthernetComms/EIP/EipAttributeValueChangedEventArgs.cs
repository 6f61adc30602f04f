/*
 * Carries the old and new raw bytes and decoded values of a changed attribute. The raw arrays are
 * copied into immutable arrays, so later changes to the passed arrays don't show through.
 */
using System;
using System.Collections.Immutable;

namespace Syraren.IoHub.EthernetComms.EIP;

public class EipAttributeValueChangedEventArgs<T> : EventArgs
{
    public EipAttributeValueChangedEventArgs(byte[] oldValueRaw, T oldValue, byte[] newValueRaw, T newValue)
    {
        OldValueRaw = ImmutableArray.ToImmutableArray(oldValueRaw);
        OldValue    = oldValue;
        NewValueRaw = ImmutableArray.ToImmutableArray(newValueRaw);
        NewValue    = newValue;
    }

    public ImmutableArray<byte> OldValueRaw { get; }
    public T OldValue { get; }
    
    public ImmutableArray<byte> NewValueRaw { get; }
    public T NewValue { get; }
}
