/*
 * Decodes a native network status word into the node's application access level, diagnostic access
 * level and network source. The constructor reads the status only as a raw integer, so only its
 * bit layout matters here. It also creates the lock object used by the disposal members. Disposal
 * runs one of two cleanup paths, chosen by the flag passed to Dispose(bool).
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;

namespace sFndCLIWrapper
{
#region enums

    /// <summary>
    /// Definition of different access levels
    /// </summary>
    public enum cliNodeAccessLevel
    {
        /// no communication on the port
        ND_ACCESS_NONE = 0,
        /// diagnostic communications established
        ND_ACCESS_LEVEL_1 = 1,
        ND_ACCESS_LEVEL_2 = 2,
        /// full communications established
        ND_ACCESS_LEVEL_3 = 3,
    }

    /// <summary>
    /// Definition of different network Source Addresses
    /// </summary>
    public enum cliNodeNetSource
    {
        /// <summary>
        /// These values match the two-bit source field decoded in the constructor; ND_PORT_TEST has
        /// no explicit value and takes the next one, 3.
        /// </summary>
        ND_PORT_ETHERNET_1 = 0,
        ND_PORT_USB = 1,
        ND_PORT_ETHERNET_FRONT = 2,
        ND_PORT_TEST,
    }
#endregion

    /// <summary>
    /// Node access levels and network source read from a network status word.
    /// </summary>
    public partial class cliNodeAccessInfo:
        IDisposable
    {
        /// <summary>
        /// These are declared as Enum, so each field holds a boxed cliNodeAccessLevel or
        /// cliNodeNetSource and must be cast back to that type before use.
        /// </summary>
        Enum m_appAccess;
        Enum m_diagAccess;
        Enum m_networkSource;

        #region Constructors
        /// <summary>
        /// Constructor.  Create a CLIWrapper node access level class.
        /// </summary>
        /// <param name="netStatus">Input value from SDK</param>
        public unsafe cliNodeAccessInfo(_mnNetStatus* netStatus)
        {
            // Bits 2-3 hold the application level and bits 4-5 the diagnostic level. For example,
            // a status of 0x2C (binary 101100) gives 3, ND_ACCESS_LEVEL_3, here and 2,
            // ND_ACCESS_LEVEL_2, on the next line.
            m_appAccess = (cliNodeAccessLevel)((*(uint*)netStatus >> 2) & 3);
            m_diagAccess = (cliNodeAccessLevel)((*(uint*)netStatus >> 4) & 3);
            // The status is read as an unsigned int, so shifting its low two bits to the top and back
            // keeps them unsigned. Bits 01 give 1 (ND_PORT_USB) and 00 give 0, while 11 gives 3, so
            // results range from 0 to 3.
            m_networkSource = (cliNodeNetSource)((*(uint*)netStatus << 30) >> 30);
            m_disposeLock = new object();
        }
        #endregion

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// The two paths never both run: true runs only the managed cleanup and false only the
        /// unmanaged one.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool
            disposing)
        {
            if (disposing)
            {
                DisposeAllManagedReferences();
            }
            else
            {
                DisposeAllUnManagedReferences();
            }
        }

        /// <summary>Cleans up all resources associated with this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    };
}
