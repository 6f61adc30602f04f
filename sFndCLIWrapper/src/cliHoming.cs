/*
 * Wraps a native IHoming pointer; cliMotion creates it from its Homing member. The constructor
 * only stores the pointer, and disposal has nothing to release.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;
using static sFndCLIWrapper.StringTranslations;


namespace sFndCLIWrapper
{
    /// <summary>
    /// Access to the IHoming interface.
    /// </summary>
    public class cliHoming:
        cliIHoming
    {
        private unsafe IHoming* myHoming;

        /// <summary>
        /// The pointer is not null-checked and must outlive this wrapper.
        /// </summary>
        public unsafe cliHoming(IHoming* val)
        {
            this.myHoming = val;
        }

        private void DisposeAllManagedReferences()
        {
        }

        #region Dispose Members
        /// <summary>
        /// A call with false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DisposeAllManagedReferences();
            }
        }

        /// <summary>Cleans up all resources associated with this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public virtual unsafe bool HomingValid()
        {
            bool valid = myHoming->Node->Data->HomingValid != 0;
            GC.KeepAlive(this);
            return valid;
        }

        public virtual unsafe void Initiate()
        {
            myHoming->Initiate();
            GC.KeepAlive(this);
        }

        public virtual unsafe bool IsHoming()
        {
            bool homing = myHoming->Node->Data->Homing != 0;
            GC.KeepAlive(this);
            return homing;
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myHoming->Node); }
        }

        public virtual unsafe void SignalComplete()
        {
            NodeData* d = myHoming->Node->Data;
            d->Homing = 0;
            d->Homed = 1;
            GC.KeepAlive(this);
        }

        public virtual unsafe void SignalInvalid()
        {
            myHoming->Node->Data->Homed = 0;
            GC.KeepAlive(this);
        }

        public virtual unsafe bool WasHomed()
        {
            bool homed = myHoming->Node->Data->Homed != 0;
            GC.KeepAlive(this);
            return homed;
        }
    };
}
