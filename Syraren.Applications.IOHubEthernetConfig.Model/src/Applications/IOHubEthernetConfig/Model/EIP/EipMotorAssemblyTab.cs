/*
 * Exposes one motor's status, shutdown and warning registers as three uint sections. They sit back
 * to back in the T2O buffer, starting at a per-motor offset. A refresh through PopulateSections
 * updates all three. Each getter takes the tab's read lock, so it waits until such a refresh
 * finishes.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Protocol;
using Syraren.IoHub.EthernetComms.EIP;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.IOHubEthernetConfig.Model.EIP;

public class EipMotorAssemblyTab : EipAssemblyTab
{
    private readonly EipAssemblySection<uint> m_statusWord;
    private readonly EipAssemblySection<uint> m_shutdownReg;
    private readonly EipAssemblySection<uint> m_warningReg;

    public EipMotorAssemblyTab(string name, int offsetT2O)
    {
        Name = name;
        // Offsets step by four bytes. With offsetT2O 12, the status word reads bytes 12-15, the
        // shutdown register 16-19 and the warning register 20-23.
        SetSection(new EipAssemblySection<uint>(Source.T2O, offsetT2O, SectionNames.Statusword, 0U), out m_statusWord);
        SetSection(new EipAssemblySection<uint>(Source.T2O, sizeof(UInt32) + offsetT2O, SectionNames.ShutdownReg, 0U),
            out m_shutdownReg);
        SetSection(
            new EipAssemblySection<uint>(Source.T2O, sizeof(UInt32) * 2 + offsetT2O, SectionNames.WarningReg, 0U),
            out m_warningReg);
    }

    public EipAssemblySection<uint> StatusWord
    {
        get
        {
            m_lock.EnterReadLock();
            try
            {
                return m_statusWord;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }

    public EipAssemblySection<uint> ShutdownReg
    {
        get
        {
            m_lock.EnterReadLock();
            try
            {
                return m_shutdownReg;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }

    public EipAssemblySection<uint> WarningReg
    {
        get
        {
            m_lock.EnterReadLock();
            try
            {
                return m_warningReg;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }

    public string Name { get; }
}
