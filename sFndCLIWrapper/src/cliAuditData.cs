/*
 * Snapshots a native audit record into managed fields. The constructor keeps the pointer, reads
 * five doubles and two ints from fixed byte offsets of the structure, and boxes each value into a
 * ValueType field. Disposal only sets a flag, so the native memory stays with the library.
 */
using System;
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
    public partial class cliAuditData : IDisposable
    {
        private unsafe _mnAuditData* myAuditData;
        private ValueType m_LowPassRMS;
        private ValueType m_LowPassMaxPos;
        private ValueType m_LowPassMaxNeg;
        private ValueType m_HighPassRMS;
        private ValueType m_DurationMS;
        private ValueType m_MaxTrackingPos;
        private ValueType m_MaxTrackingNeg;
        private object m_disposeLock;
        private bool m_isDisposed;
        public unsafe cliAuditData(_mnAuditData* val)
        {
            myAuditData = val;
            // The layout read here is five 8-byte doubles at offsets 0, 8, 16, 24 and 32, then two
            // 4-byte ints at 40 and 44. The values are copied once, at construction, so later
            // changes to the native structure do not show in these fields.
            m_LowPassRMS = *(double*)val;
            m_LowPassMaxPos = *(double*)((byte*)val + 8);
            m_LowPassMaxNeg = *(double*)((byte*)val + 16);
            m_HighPassRMS = *(double*)((byte*)val + 24);
            m_DurationMS = *(double*)((byte*)val + 32);
            m_MaxTrackingPos = *(int*)((byte*)val + 40);
            m_MaxTrackingNeg = *(int*)((byte*)val + 44);
            m_disposeLock = new object();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyManaged();
            }
            else
            {
                DestroyUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        /// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
        private void DestroyManaged()
        {
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DestroyUnmanaged()
        {
        }
    }
}
