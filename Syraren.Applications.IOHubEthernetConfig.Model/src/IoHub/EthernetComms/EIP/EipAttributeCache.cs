/*
 * Reads one attribute of a given class through an EEIP client and keeps the last reply both as a
 * private array and as an immutable copy for readers. Calls to GetValue are serialized by its own
 * lock.
 */
using System.Collections.Immutable;
using System.Threading;
using Sres.Net.EEIP;

namespace Syraren.IoHub.EthernetComms.EIP;

public class EipAttributeCache
{
    private readonly Lock m_lock = new();

    public EipAttributeCache(int attributeID, int classID)
    {
        AttributeID = attributeID;
        ClassID     = classID;
    }

    public ImmutableArray<byte> GetValue(EEIPClient client, int instanceID)
    {
        using var _ = m_lock.EnterScope();

        CachedBytesInternal = client.GetAttributeSingle(ClassID, instanceID, AttributeID);
        return CachedBytes;
    }

    public ImmutableArray<byte> CachedBytes { get; private set; } = [ ];

    private byte[] m_cachedBytesInternal = [ ];
    private byte[] CachedBytesInternal
    {
        get => m_cachedBytesInternal;
        set
        {
            // Equals compares array references here, so a reply with the same contents still
            // rebuilds CachedBytes.
            if (Equals(m_cachedBytesInternal, value)) 
                return;

            m_cachedBytesInternal = value;
            CachedBytes           = ImmutableArray.ToImmutableArray(m_cachedBytesInternal);
        }
    }

    public int AttributeID { get; }
    public int ClassID { get; }
}
