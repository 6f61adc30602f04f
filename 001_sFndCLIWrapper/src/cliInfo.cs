/*
 * Presents a node's native IInfo block as managed value objects built once at construction. These
 * cover serial number, firmware and hardware versions, model, resolution, motor file, user fields
 * and user RAM. Two nested wrappers, cliInfoEx and cliInfoAdv, are built for the extended and
 * advanced parts. All of them point into the same native IInfo.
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
    /// Access to the IInfo interface.
    /// </summary>
    public partial class cliInfo:
        cliIInfo
    {
        private unsafe IInfo* myInfo;
        cliIValue<uint> m_SerialNumber;
        cliIValue<string> m_FirmwareVersion;
        cliIValue<uint> m_FirmwareVersionCode;
        cliIValue<string> m_HardwareVersion;
        cliIValue<string> m_Model;
        cliIValue<uint> m_PositioningResolution;
        cliIValue<string> m_MotorFilename;
        cliIValue<string> m_UserID;
        cliIValue<string> m_UserDesc;
        cliIValue<uint> m_UserRAM;
        cliIInfoEx m_Ex;
        cliIInfoAdv m_Adv;

        public unsafe cliInfo(IInfo* val)
        {
            // The pointer must be stored first, because every following line reads its members
            // through myInfo.
            this.myInfo = val;
            // Numeric wrappers receive the address of the native field, so they refer to that
            // field itself rather than to a copy taken now.
            m_SerialNumber = new cliValueUnsigned(&val->SerialNumber);
            // String wrappers are given the member itself, not its address as the numeric wrappers
            // are.
            m_FirmwareVersion = new cliValueString(myInfo->FirmwareVersion);
            m_FirmwareVersionCode = new cliValueUnsigned(&myInfo->FirmwareVersionCode);
            m_HardwareVersion = new cliValueString(myInfo->HardwareVersion);
            m_Model = new cliValueString(myInfo->Model);
            m_PositioningResolution = new cliValueUnsigned(&myInfo->PositioningResolution);
            m_MotorFilename = new cliValueString(myInfo->MotorFilename);
            m_UserID = new cliValueString(myInfo->UserID);
            m_UserDesc = new cliValueString(myInfo->UserDesc);
            m_UserRAM = new cliValueUnsigned(&myInfo->UserRAM);
            // cliInfoEx is built here, so the EEPROM load and save methods are reachable through
            // this object's Ex member.
            m_Ex = new cliInfoEx(myInfo->Ex);
            m_Adv = new cliInfoAdv(myInfo->Adv);
            // The lock is created only after every wrapper exists.
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// True gives managed cleanup only; false gives unmanaged cleanup only.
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
