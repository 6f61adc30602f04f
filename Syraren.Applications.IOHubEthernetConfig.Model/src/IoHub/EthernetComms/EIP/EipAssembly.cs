/*
 * Holds one device data block read over EtherNet/IP as attribute 3 of class 4 on the configured
 * instance, and passes each changed copy on to the motor tabs. Read fetches the block through the
 * cache and compares it with the previous bytes. Only when they differ does it give a copy to
 * every tab and raise T2OChanged. One reader-writer lock guards the cache, so T2O readers never
 * see the block in the middle of an update.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Sres.Net.EEIP;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Utilities.WeakEvents;

namespace Syraren.IoHub.EthernetComms.EIP;

public class EipAssembly
{
    private readonly int                       m_instanceT2O;
    private readonly EipAttributeCache         m_t2O               = new(3, 4);
    private readonly WeakEvent<EventArgs>      m_t2OChanged        = new();
    private readonly ReaderWriterLockSlim      m_lock              = new();

    public EipAssembly(string name, int assemblyT2O, 
        List<EipMotorAssemblyTab> motorAssemblyTabs)
    {
        Name             = name;
        m_instanceT2O    = assemblyT2O;
        MotorAssemblyTabs = motorAssemblyTabs;
    }

    public ImmutableArray<byte> T2O
    {
        get
        {
            m_lock.EnterReadLock();
            try
            {
                return m_t2O.CachedBytes;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }

    public void Read(EEIPClient from)
    {
        bool changed = false;
        m_lock.EnterWriteLock();
        try
        {
            // GetValue overwrites the cache, so the old bytes must be captured before it is
            // called.
            ImmutableArray<byte> t2OOld     = m_t2O.CachedBytes;
            ImmutableArray<byte> t2ONew     = m_t2O.GetValue(@from, m_instanceT2O);

            // if they are equal, nothing changed -- we for sure don't need to update.
            if (t2OOld.SequenceEqual(t2ONew))
                return;

            // if there are different, interpret, and fire a t2o changed event.
            byte[] t2O = t2ONew.ToArray();
            foreach (EipMotorAssemblyTab tab in MotorAssemblyTabs)
                tab.PopulateSections(t2O);
            
            changed = true;
        }
        finally
        {
            m_lock.ExitWriteLock();
        }

        // Listeners run after the write lock is released, so a handler may read T2O.
        if (changed)
            m_t2OChanged.Invoke(this, EventArgs.Empty);
    }

    public IWeakEvent<EventArgs> T2OChanged => m_t2OChanged;

    public List<EipMotorAssemblyTab> MotorAssemblyTabs { get; }
    public string         Name { get; }



}
