/*
 * Extends node information with EtherCAT EEPROM transfer between the drive and a file. Both EEPROM
 * methods follow the same pattern: copy the path into unmanaged memory, call the native load or
 * save routine on the node behind myInfoEx, forward any nonzero error code, and always free the
 * copied path. The class also caches address, index, platform and parameter information in managed
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;
using static sFndCLIWrapper.StringTranslations;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Access to the InfoEx interface.
    /// </summary>
    public partial class cliInfoEx:
        cliIInfoEx
    {
        private unsafe IInfoEx* myInfoEx;
        /// <summary>
        /// Both fields are typed ValueType, so they hold boxed values that must be cast before
        /// numeric use.
        /// </summary>
        ValueType m_Addr;
        ValueType m_NodeIndex;
        cliMNOptionReg._hwPlatforms m_HardwarePlatform;
        List<cliIParamInfo> m_ParamInfo;

        /// <summary>
        /// EtherCat Only. Load EtherCAT's internal memory with data from a byte file.
        /// </summary>
        /// <param name="filePath">File location to load</param>
        public virtual unsafe void EtherCatEepromLoad(string filePath)
        {
            _cnErrCode errLoadEcatEeprom;
            // The path is copied into unmanaged memory as a null-terminated ANSI string;
            // characters outside the ANSI code page do not survive this conversion unchanged.
            IntPtr temp = Marshal.StringToHGlobalAnsi(filePath);

            try
            {
                // The sbyte pointer matches a native char pointer. The buffer stays valid until
                // the finally block frees it.
                errLoadEcatEeprom = infcLoadECatEepromFromFile(NodeOf(myInfoEx), (sbyte*)temp);

                // Zero means success; any other code is handed to cliExceptionForwarder.
                if (errLoadEcatEeprom != 0)
                {
                    new cliExceptionForwarder(errLoadEcatEeprom);
                }
            }
            finally
            {
                // This runs whether or not the native call or the forwarder throws, so the path
                // buffer is always freed exactly once.
                Marshal.FreeHGlobal(temp);
            }
            // GC.KeepAlive keeps this object reachable until after the native call, so it cannot
            // be finalized while myInfoEx is still in use.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// EtherCat Only. Save EtherCAT's internal memory to a file.
        /// </summary>
        /// <param name="filePath">File location to save</param>
        public virtual unsafe void EtherCatEepromSave(string filePath)
        {
            _cnErrCode errLoadEcatEeprom;
            IntPtr temp = Marshal.StringToHGlobalAnsi(filePath);

            try
            {
                // This mirrors the load routine, but the native call writes the EEPROM contents to
                // the file; the result variable keeps the name used in the load method.
                errLoadEcatEeprom = infcSaveECatEepromToFile(NodeOf(myInfoEx), (sbyte*)temp);

                if (errLoadEcatEeprom != 0)
                {
                    new cliExceptionForwarder(errLoadEcatEeprom);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(temp);
            }
            GC.KeepAlive(this);
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// The flag picks exactly one cleanup path.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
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
