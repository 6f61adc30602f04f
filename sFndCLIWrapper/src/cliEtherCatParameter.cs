/*
 * Describes one entry of a CANopen-style EtherCAT object dictionary. Besides its address, index
 * and subindex, it holds the entry's size, sign, string and display flags, and whether it can be
 * written in each EtherCAT state. The entry's value is kept both as raw bytes and as a double. The
 * Is... properties are read-only views of these flags, marshalled as one-byte booleans for native
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;
using static sFndCLIWrapper.StringTranslations;

namespace sFndCLIWrapper
{
    /// <summary>
    /// An EtherCAT object dictionary parameter.
    /// </summary>
    public partial class cliEtherCatParameter:
        cliIEtherCatParameter
    {
        ushort m_addr;
        /// <summary>
        /// Object dictionary entries are addressed by a 16-bit index plus an 8-bit subindex,
        /// matching the ushort and byte types used here.
        /// </summary>
        ushort m_index;
        byte m_subindex;
        /// <summary>
        /// The size is a byte, so it is limited to 0-255.
        /// </summary>
        byte m_size;
        bool m_isSigned;
        bool m_isString;
        bool m_isWriteable;
        /// <summary>
        /// These three flags are per-state writeability for the EtherCAT Pre-Operational,
        /// Safe-Operational and Operational states; IsWriteable is kept separately from them.
        /// </summary>
        bool m_isWriteablePreOp;
        bool m_isWriteableSafeOp;
        bool m_isWriteableOp;
        bool m_isHexDisplay;
        ushort m_paramNum;
        /// <summary>
        /// The raw bytes and the double are both read back from the node by Refresh; setting either
        /// writes the entry on the node first.
        /// </summary>
        byte[] m_value;
        double m_valueDouble;

        #region Get and Set functions
        /// <summary>
        /// Get value for Can Open Object Dictionary Index "IsHexDisplay"
        /// </summary>
        public virtual bool IsHexDisplay
        {
            // U1 marshals the result as a single byte, matching a one-byte native bool rather than
            // the four-byte Win32 BOOL default.
            [return: MarshalAs(UnmanagedType.U1)]get
            {
                return m_isHexDisplay;
            }
        }
        /// <summary>
        /// Get value for Can Open Object Dictionary Index "IsWriteable"
        /// </summary>
        public virtual bool IsWriteable
        {
            [return: MarshalAs(UnmanagedType.U1)]get
            {
                return m_isWriteable;
            }
        }
        /// <summary>
        /// Get value for Can Open Object Dictionary Index "IsWriteablePreOp"
        /// </summary>
        public virtual bool IsWriteablePreOp
        {
            [return: MarshalAs(UnmanagedType.U1)]get
            {
                return m_isWriteablePreOp;
            }
        }
        /// <summary>
        /// Get value for Can Open Object Dictionary Index "IsWriteableSafeOp"
        /// </summary>
        public virtual bool IsWriteableSafeOp
        {
            [return: MarshalAs(UnmanagedType.U1)]get
            {
                return m_isWriteableSafeOp;
            }
        }
        /// <summary>
        /// Get value for Can Open Object Dictionary Index "IsWriteableOp"
        /// </summary>
        public virtual bool IsWriteableOp
        {
            [return: MarshalAs(UnmanagedType.U1)]get
            {
                return m_isWriteableOp;
            }
        }
        #endregion

        /// <summary>The entry at a position of a node's object dictionary, described and read at once.</summary>
        internal unsafe cliEtherCatParameter(ushort addr, ushort position)
        {
            EcEntry entry;
            _cnErrCode err = infcEtherCatParamEntry(addr, position, &entry);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            m_addr = addr;
            m_index = entry.Index;
            m_subindex = entry.Subindex;
            m_size = entry.Size;
            m_isSigned = (entry.Flags & Sim.EcSigned) != 0;
            m_isString = (entry.Flags & Sim.EcString) != 0;
            m_isHexDisplay = (entry.Flags & Sim.EcHex) != 0;
            m_isWriteablePreOp = (entry.Flags & Sim.EcWritePreOp) != 0;
            m_isWriteableSafeOp = (entry.Flags & Sim.EcWriteSafeOp) != 0;
            m_isWriteableOp = (entry.Flags & Sim.EcWriteOp) != 0;
            m_isWriteable = m_isWriteablePreOp || m_isWriteableSafeOp || m_isWriteableOp;
            m_disposeLock = new object();
            Refresh();
        }

        /// <summary>Writes the entry on the node, then reads it back.</summary>
        private unsafe void Write(uint value)
        {
            _cnErrCode err = infcEtherCatParamSet(m_addr, m_index, m_subindex, value);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            Refresh();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// True runs only the managed cleanup and false only the unmanaged one.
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
        public virtual uint Index
        {
            get { return m_index; }
        }

        public virtual bool IsSigned
        {
            get { return m_isSigned; }
        }

        public virtual bool IsString
        {
            get { return m_isString; }
        }

        public virtual unsafe void Refresh()
        {
            uint value;
            _cnErrCode err = infcEtherCatParamValue(m_addr, m_index, m_subindex, &value);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            m_value = BitConverter.GetBytes(value);
            Array.Resize(ref m_value, m_size);
            // A signed entry shorter than 4 bytes is sign-extended from its own size.
            int shift = 32 - 8 * Math.Min((int)m_size, 4);
            m_valueDouble = m_isSigned ? (double)(((int)value << shift) >> shift) : value;
        }

        public virtual System.Byte Size
        {
            get { return m_size; }
        }

        public virtual uint Subindex
        {
            get { return m_subindex; }
        }

        public virtual byte[] Value
        {
            get { return m_value; }
            set
            {
                byte[] raw = new byte[sizeof(uint)];
                Array.Copy(value, raw, Math.Min(value.Length, raw.Length));
                Write(BitConverter.ToUInt32(raw, 0));
            }
        }

        public virtual double ValueDouble
        {
            get { return m_valueDouble; }
            set { Write(m_isSigned ? (uint)(int)value : (uint)value); }
        }

        public virtual string ValueString
        {
            get { return m_isString ? System.Text.Encoding.ASCII.GetString(m_value).TrimEnd('\0') : m_valueDouble.ToString(System.Globalization.CultureInfo.InvariantCulture); }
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
