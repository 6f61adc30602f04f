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
        /// The raw bytes and the double are independent fields, so code that changes one must keep
        /// the other consistent.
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

        /// <summary>One entry of a node's object dictionary, read at once.</summary>
        internal cliEtherCatParameter(ushort addr, ushort index)
        {
            m_addr = addr;
            m_index = index;
            m_size = sizeof(uint);
            m_isWriteable = true;
            m_disposeLock = new object();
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
            m_valueDouble = m_isSigned ? (double)BitConverter.ToInt32(BitConverter.GetBytes(value), 0) : value;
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
            set { m_value = value; }
        }

        public virtual double ValueDouble
        {
            get { return m_valueDouble; }
            set { m_valueDouble = value; }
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
