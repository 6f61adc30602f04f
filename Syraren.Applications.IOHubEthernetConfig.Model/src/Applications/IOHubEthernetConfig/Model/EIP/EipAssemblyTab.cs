/*
 * Groups assembly sections by name so one received buffer refreshes all of them at once.
 * Subclasses register sections through SetSection. PopulateSections holds the tab's write lock
 * around every section's own lock, so a subclass's read-locked getters wait for a full refresh.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Syraren.IoHub.EthernetComms.EIP;

namespace Syraren.Applications.IOHubEthernetConfig.Model.EIP;

public abstract class EipAssemblyTab
{
    protected readonly ReaderWriterLockSlim m_lock = new();

    public IDictionary<string, IEipAssemblySection> SectionsByName { get; } =
        new Dictionary<string, IEipAssemblySection>();

    protected void SetSection<T>(EipAssemblySection<T> value, out EipAssemblySection<T> output)
    {
        // Registration is keyed by section name, so a second section with the same name replaces
        // the first.
        SectionsByName[value.Name] = value;
        output = value;
    }

    public void PopulateSections(byte[] data)
    {
        m_lock.EnterWriteLock();
        try
        {
            foreach (var section in SectionsByName.Values)
            {
                section.CacheRaw(data);
            }
        }
        finally
        {
            m_lock.ExitWriteLock();
        }
    }
}
