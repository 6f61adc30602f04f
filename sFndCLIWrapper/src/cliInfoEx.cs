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

        public unsafe cliInfoEx(IInfoEx* val)
        {
            this.myInfoEx = val;
            INode* node = NodeOf(val);
            // The address and index are fixed for the life of the node, so they are read once.
            m_Addr = node->Address;
            m_NodeIndex = (ushort)node->Index;
            m_HardwarePlatform = (cliMNOptionReg._hwPlatforms)node->HwPlatform;
            m_disposeLock = new object();
        }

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
            _cnErrCode errSaveEcatEeprom;
            IntPtr temp = Marshal.StringToHGlobalAnsi(filePath);

            try
            {
                // This mirrors the load routine, but the native call writes the EEPROM contents to
                // the file.
                errSaveEcatEeprom = infcSaveECatEepromToFile(NodeOf(myInfoEx), (sbyte*)temp);

                if (errSaveEcatEeprom != 0)
                {
                    new cliExceptionForwarder(errSaveEcatEeprom);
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
        public virtual ValueType Addr
        {
            get { return m_Addr; }
        }

        public virtual unsafe ECatEeAccessModes EtherCatEepromAccess
        {
            get { return (ECatEeAccessModes)myInfoEx->EcEepromAccess; }
            set { myInfoEx->EcEepromAccess = (int)value; }
        }

        public virtual byte[] EtherCatEepromRead()
        {
            return GetEtherCatEepromData(0, 256);
        }

        public virtual unsafe byte[] GetEtherCatEepromData(UInt16 address, UInt16 length)
        {
            if (address + length > 256)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            byte[] data = new byte[length];
            byte* src = NodeOf(myInfoEx)->Data->EcEeprom + address;
            for (int i = 0; i < length; i++)
            {
                data[i] = src[i];
            }
            GC.KeepAlive(this);
            return data;
        }

        public virtual unsafe uint GetEtherCatParamCount()
        {
            uint count = myInfoEx->EtherCatParamCount();
            GC.KeepAlive(this);
            return count;
        }

        public virtual cliEtherCatParameter GetEtherCatParameter(UInt16 index)
        {
            // Entries are numbered below GetEtherCatParamCount.
            if (index >= GetEtherCatParamCount())
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            return new cliEtherCatParameter((ushort)m_Addr, index);
        }

        public virtual cliMNOptionReg._hwPlatforms HardwarePlatform
        {
            get { return m_HardwarePlatform; }
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(NodeOf(myInfoEx)); }
        }

        public virtual ValueType NodeIndex
        {
            get { return m_NodeIndex; }
        }

        public virtual unsafe List<cliIParamInfo> ParamInfo
        {
            get
            {
                // Built once: one entry for each parameter number the node reports holding, up to
                // the end of its table.
                if (m_ParamInfo == null)
                {
                    INode* node = NodeOf(myInfoEx);
                    List<cliIParamInfo> list = new List<cliIParamInfo>();
                    ParamDesc* desc;
                    for (uint key = (uint)ParameterKeys.Null + 1; (desc = myInfoEx->ParameterDesc(key)) != null; key++)
                    {
                        if (desc->Held != 0)
                        {
                            byte flags = node->Data->Flags[(int)key];
                            list.Add(new cliParamInfo((ushort)key, desc, (flags & Sim.ReadOnly) != 0, (flags & Sim.Volatile) != 0, (flags & Sim.RealTime) != 0));
                        }
                    }
                    m_ParamInfo = list;
                }
                return m_ParamInfo;
            }
        }

        public virtual unsafe double Parameter(UInt32 index)
        {
            if (!myInfoEx->ParameterIsValid(index))
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            double value = myInfoEx->Parameter(index);
            GC.KeepAlive(this);
            return value;
        }

        public virtual unsafe void Parameter(UInt32 index, double newValue)
        {
            _cnErrCode err = myInfoEx->Parameter(index, newValue);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
        }

        public virtual unsafe bool ParameterIsValid(UInt32 index)
        {
            bool valid = myInfoEx->ParameterIsValid(index);
            GC.KeepAlive(this);
            return valid;
        }

        public virtual unsafe byte[] ParameterRaw(UInt32 index)
        {
            // The raw form is the parameter's register: a little-endian integer of the size the
            // node reports for it, at most 8 bytes (4 for a parameter it does not describe).
            double value = Parameter(index);
            ParamDesc* desc = myInfoEx->ParameterDesc(index);
            return BitConverter.GetBytes((long)value).AsSpan(0, desc == null ? 4 : Math.Min((int)desc->Size, 8)).ToArray();
        }

        public virtual void ParameterRaw(UInt32 index, byte[] value)
        {
            if (value.Length > 8)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            byte[] raw = new byte[8];
            Array.Copy(value, raw, value.Length);
            Parameter(index, BitConverter.ToInt64(raw, 0));
        }

        public virtual unsafe void ParameterReloadDefault(UInt32 index)
        {
            _cnErrCode err = myInfoEx->ParameterReloadDefault(index);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
        }

        public virtual unsafe void SetEtherCatEepromData(UInt16 address, byte[] value)
        {
            if (address + value.Length > 256)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            byte* dst = NodeOf(myInfoEx)->Data->EcEeprom + address;
            for (int i = 0; i < value.Length; i++)
            {
                dst[i] = value[i];
            }
            GC.KeepAlive(this);
        }
        /// <summary>Kind of node, from the library's node id.</summary>
        public virtual unsafe cliNodeIds NodeID
        {
            get { return (cliNodeIds)NodeOf(myInfoEx)->NodeId; }
        }

        /// <summary>Bytes SetModel expects: the model text and its terminating zero.</summary>
        public virtual int PartNumSize
        {
            get { return Sim.PartNumSize; }
        }

        /// <summary>EtherCAT only: the value of one object dictionary entry.</summary>
        public virtual unsafe uint GetEtherCatParamValue(UInt16 index, byte subindex)
        {
            uint value;
            _cnErrCode err = myInfoEx->EtherCatParamValue(index, subindex, &value);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return value;
        }

        /// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
