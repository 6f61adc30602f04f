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
        public virtual cliIInfoAdv Adv
        {
            get { return m_Adv; }
        }

        public virtual cliIInfoEx Ex
        {
            get { return m_Ex; }
        }

        public virtual cliIValue<string> FirmwareVersion
        {
            get { return m_FirmwareVersion; }
        }

        public virtual cliIValue<UInt32> FirmwareVersionCode
        {
            get { return m_FirmwareVersionCode; }
        }

        public virtual cliIValue<string> HardwareVersion
        {
            get { return m_HardwareVersion; }
        }

        public virtual cliIValue<string> Model
        {
            get { return m_Model; }
        }

        public virtual cliIValue<string> MotorFilename
        {
            get { return m_MotorFilename; }
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myInfo->Node); }
        }

        public virtual unsafe cliIInfo._nodeTypes NodeType()
        {
            cliIInfo._nodeTypes type = (cliIInfo._nodeTypes)myInfo->Node->NodeType;
            GC.KeepAlive(this);
            return type;
        }

        public virtual cliIValue<UInt32> PositioningResolution
        {
            get { return m_PositioningResolution; }
        }

        public virtual cliIValue<UInt32> SerialNumber
        {
            get { return m_SerialNumber; }
        }

        public virtual unsafe cliCNErrCode SetModel(List<byte> model)
        {
            // The model text ends at the first zero byte.
            int len = model.IndexOf(0);
            string text = System.Text.Encoding.ASCII.GetString(model.ToArray(), 0, len < 0 ? model.Count : len);
            _cnErrCode err = myInfo->Model->Value(text);
            GC.KeepAlive(this);
            return (cliCNErrCode)err;
        }

        public virtual unsafe byte[] UserData(UInt32 bank)
        {
            if (bank >= 4)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            byte[] data = new byte[Sim.UserBankSize];
            byte* src = myInfo->Node->Data->UserData + bank * Sim.UserBankSize;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = src[i];
            }
            GC.KeepAlive(this);
            return data;
        }

        public virtual unsafe void UserData(UInt32 bank, byte[] lastUserData)
        {
            if (bank >= 4 || lastUserData.Length > Sim.UserBankSize)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            byte* dst = myInfo->Node->Data->UserData + bank * Sim.UserBankSize;
            for (int i = 0; i < Sim.UserBankSize; i++)
            {
                dst[i] = i < lastUserData.Length ? lastUserData[i] : (byte)0;
            }
            GC.KeepAlive(this);
        }

        public virtual cliIValue<string> UserDesc
        {
            get { return m_UserDesc; }
        }

        public virtual cliIValue<string> UserID
        {
            get { return m_UserID; }
        }

        public virtual cliIValue<UInt32> UserRAM
        {
            get { return m_UserRAM; }
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_SerialNumber as IDisposable)?.Dispose();
            (m_FirmwareVersion as IDisposable)?.Dispose();
            (m_FirmwareVersionCode as IDisposable)?.Dispose();
            (m_HardwareVersion as IDisposable)?.Dispose();
            (m_Model as IDisposable)?.Dispose();
            (m_PositioningResolution as IDisposable)?.Dispose();
            (m_MotorFilename as IDisposable)?.Dispose();
            (m_UserID as IDisposable)?.Dispose();
            (m_UserDesc as IDisposable)?.Dispose();
            (m_UserRAM as IDisposable)?.Dispose();
            m_Ex?.Dispose();
            m_Adv?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
