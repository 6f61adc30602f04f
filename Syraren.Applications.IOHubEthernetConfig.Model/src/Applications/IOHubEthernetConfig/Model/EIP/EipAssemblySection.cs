/*
 * Caches one typed field of a raw assembly buffer. A section knows its byte range, taken from its
 * start and the size of its EipAttributeValue. Cache or CacheRaw copies that slice of a buffer
 * into the value object, whose ValueChanged event is exposed here. Each section owns a
 * ReaderWriterLockSlim, so readers of Value or ValueRaw wait while an update writes and see either
 * the old or the new bytes, never a mix.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Syraren.IoHub.EthernetComms.EIP;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.IOHubEthernetConfig.Model.EIP;

public class EipAssemblySection<T> : IEipAssemblySection
{
    private readonly EipAttributeValue<T> m_value;
    private readonly ReaderWriterLockSlim m_lock = new();

    public EipAssemblySection(Source source, int startByte, string name, T defaultValue)
    {
        Name = name;
        StartByte = startByte;
        DataSource = source;
        m_value = new EipAttributeValue<T>(defaultValue);
        // EndByte is exclusive: a section starting at byte 4 whose value is 4 bytes wide spans
        // data[4] through data[7].
        EndByte = StartByte.Value + m_value.Size;
    }

    public string Name { get; }
    public Index StartByte { get; }
    public Index EndByte { get; }
    public Source DataSource { get; }

    public ImmutableArray<byte> ValueRaw
    {
        get
        {
            m_lock.EnterReadLock();
            try
            {
                return m_value.Bytes;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }

    public T Value
    {
        get
        {
            m_lock.EnterReadLock();
            try
            {
                return m_value.Value;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }

    public IWeakEvent<EipAttributeValueChangedEventArgs<T>> ValueChanged => m_value.ValueChanged;

    /// <summary>
    /// Same update as Cache but returns the raw bytes, which lets EipAssemblyTab refresh sections
    /// of any element type through IEipAssemblySection.
    /// </summary>
    public ImmutableArray<byte> CacheRaw(byte[] data)
    {
        m_lock.EnterWriteLock();
        try
        {
            // The range copies the slice into a new array. A buffer shorter than EndByte makes the
            // range throw before the stored value is touched.
            m_value.SetData(data[StartByte..EndByte]);
            return m_value.Bytes;
        }
        finally
        {
            m_lock.ExitWriteLock();
        }
    }

    public T Cache(byte[] data)
    {
        m_lock.EnterWriteLock();
        try
        {
            m_value.SetData(data[StartByte..EndByte]);
            return m_value.Value;
        }
        finally
        {
            m_lock.ExitWriteLock();
        }
    }
}
