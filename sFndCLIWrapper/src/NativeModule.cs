/*
 * The module-level helpers the wrapper calls outside any class: creating the native system manager,
 * changing a port's link speed, and the native allocation and copy construction that
 * cliValueOutReg uses to keep its own copy of an output register object.
 */
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
    internal static unsafe class NativeModule
    {
        /// <summary>Creates the native system manager that a cliSystemManager owns.</summary>
        public static SysManager* CreateSysManager()
        {
            return SysManager.Create();
        }

        /// <summary>Sets the link rate of the port with the given net number.</summary>
        public static void ChangeLinkSpeed(SysManager* mgr, uint netNumber, _netRates rate)
        {
            IPort* port = mgr->Ports((int)netNumber);
            if (port == null)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            port->Spec.PortRate = rate;
        }
    }

    internal static unsafe class NativeAllocation
    {
        /// <summary>Native operator new: a block that does not move.</summary>
        public static void* @new(uint size)
        {
            return NativeMemory.Alloc(size);
        }

        /// <summary>Copy-constructs an output register object into dst.</summary>
        public static ValueOutReg* CopyConstruct(ValueOutReg* dst, ValueOutReg* src)
        {
            *dst = *src;
            return dst;
        }
    }
}
