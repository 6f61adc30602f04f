/*
 * Holds one typed attribute value decoded from raw bytes, with its byte size taken from EipType
 * for T. Each byte array from SetData or the constructor is compared with the last one. Only a
 * real change replaces the bytes, decodes the value and raises ValueChanged with both raw and
 * decoded states.
 */
using System;
using System.Collections.Immutable;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Utilities.WeakEvents;

namespace Syraren.IoHub.EthernetComms.EIP;

public class EipAttributeValue<T>
{
    private readonly T           m_defaultValue;
    private          byte[]      m_internalBytes              = [ ];
    private readonly WeakEvent<EipAttributeValueChangedEventArgs<T>> m_valueChanged = new();
    
    public ImmutableArray<byte> Bytes { get; private set; } = [ ];

    public EipAttributeValue(T defaultValue)
    {
        m_defaultValue = defaultValue;
        Size           = EipType.GetTypeSize<T>();
        Value          = m_defaultValue;
    }

    public EipAttributeValue(byte[] data, T defaultValue) : this(defaultValue)
    {
        // Runs after the default-value constructor, so Value stays at the default unless these
        // bytes differ from the empty start and decode.
        InternalBytes = data;
    }

    public void SetData(byte[] data)
    {
        InternalBytes = data;
    }

    public int Size { get; }
    public Type DataType => typeof(T);

    public IWeakEvent<EipAttributeValueChangedEventArgs<T>> ValueChanged => m_valueChanged;

    private byte[] InternalBytes
    {
        set
        {
            // 0 check - if the bytes are already equal, return early
            if (new ReadOnlySpan<byte>(m_internalBytes).SequenceEqual(value) )
                return;

            byte[] oldBytes = m_internalBytes     ?? [ ]                                     ;
            T      oldValue = Value;

            m_internalBytes     = value;
            Bytes               = ImmutableArray.ToImmutableArray<byte>(value);

            // If decoding throws, Bytes keeps the new raw bytes, Value falls back to the default
            // and no event fires.
            try
            {
                Value           = EipType.ConvertBytesToData<T>(value);
            }
            catch
            {
                Value = m_defaultValue;
                return;
            }

            m_valueChanged.Invoke(this, new EipAttributeValueChangedEventArgs<T>(oldBytes, oldValue, value, Value)); 
        }
    }

    public T Value { get; private set; }
}
