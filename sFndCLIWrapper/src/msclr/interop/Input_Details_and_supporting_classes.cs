/*
 * Helpers that tie the lifetime of native string copies to a context. A marshal_context keeps a
 * linked list of cleanup objects and, when disposed, calls Dispose on each entry that implements
 * IDisposable, skipping the others. WideStringContextNode copies a managed string into unmanaged
 * UTF-16 memory and writes that pointer to the caller's slot. AnsiStringContextNode releases its
 * buffer through NativeModule.FreeBuffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    internal class AnsiStringContextNode : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void DestroyManaged()
        {
            NativeModule.FreeBuffer(_ptr);
            // Keeps this node reachable until after FreeBuffer has returned.
            GC.KeepAlive(this);
        }

        private unsafe void DestroyUnmanaged()
        {
            NativeModule.FreeBuffer(_ptr);
            GC.KeepAlive(this);
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches free the same buffer: the disposing path does it inline and returns
            // instead of going through DestroyManaged.
            if (disposing)
            {
                NativeModule.FreeBuffer(_ptr);
                GC.KeepAlive(this);
                return;
            }
            DestroyUnmanaged();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    internal partial class WideStringContextNode : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe WideStringContextNode(char** _to_object, string _from_object)
        {
            // StringToHGlobalUni allocates a null-terminated UTF-16 copy in unmanaged memory. For
            // a null string it returns IntPtr.Zero, so the caller's slot receives a null pointer.
            IntPtr p = Marshal.StringToHGlobalUni(_from_object);
            _ip = p;
            *_to_object = (char*)_ip.ToPointer();
        }

        private void DestroyManaged()
        {
            DestroyUnmanaged();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyUnmanaged();
                return;
            }
            DestroyUnmanaged();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void DestroyManaged()
        {
            // Entries are visited in insertion order, and the list is not cleared, so disposing
            // the context twice disposes each entry again.
            LinkedList<object>.Enumerator enumerator = _clean_up_list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IDisposable disposable = enumerator.Current as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the explicit path disposes the entries; a false argument does nothing.
            if (disposing)
            {
                DestroyManaged();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public class Marker
        {
            public Marker()
            {
            }
        }
    }
}
