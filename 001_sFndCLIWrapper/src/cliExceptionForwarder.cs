using System.Runtime.CompilerServices;
using sFndCLIWrapper;

namespace sFndCLIWrapper
{
    // ----- BEGIN EXCEPTION DEFINITIONS -----
    public class cliExceptionForwarder
    {
        private cliCNErrCode m_cnErrCode;

        private void ThrowNewException()
        {
            switch (m_cnErrCode)
            {
                case cliCNErrCode.MN_ERR_FAIL: throw new cliCNErrFail(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TIMEOUT: throw new cliCNErrTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CHECKSUM: throw new cliCNErrChecksum(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEVADDR: throw new cliCNErrDevAddr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TOOMANY: throw new cliCNErrTooMany(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESPFMT: throw new cliCNErrRespFmt(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESPADDR: throw new cliCNErrRespAddr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE: throw new cliCNErrOffline(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PARAMRANGE: throw new cliCNErrParamRange(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_MEMLOW: throw new cliCNErrMemLow(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OS: throw new cliCNErrOS(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CLOSED: throw new cliCNErrClosed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_VALUE: throw new cliCNErrValue(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FRAME: throw new cliCNErrFrame(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_UNKNDEVICE: throw new cliCNErrUnknDevice(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEVWAITTO: throw new cliCNErrDevWaitTo(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PKTERR: throw new cliCNErrPktErr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_BUFOVERFLOW: throw new cliCNErrBufOverflow(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RXACCESS: throw new cliCNErrRxAccess(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NOTIMPL: throw new cliCNErrNotImpl(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PORTPROBLEM: throw new cliCNErrPortProblem(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TXBUSY: throw new cliCNErrTxBusy(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_INSERIALPORT: throw new cliCNErrInSerialPort(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PARAMNOTINIT: throw new cliCNErrParamNotInit(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TESTINCOMPLETE: throw new cliCNErrTestIncomplete(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_IRQFAILED: throw new cliCNErrIrqFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMDOFFLINE: throw new cliCNErrCmdOffline(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_ADDRLOCK: throw new cliCNErrAddrLock(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESOURCEBUSY: throw new cliCNErrResourceBusy(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_ATTNOVERRUN: throw new cliCNErrAttnOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NOTESTINITERR: throw new cliCNErrNoTestInitErr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_P2P_MOVE_TIMEOUT: throw new cliCNErrP2PMoveTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_P2P_DELAY_TIMEOUT: throw new cliCNErrP2PDelayTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEPRECATED: throw new cliCNErrDeprecated(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_ERRS_DETECT: throw new cliCNErrNetErrsDetect(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NO_NODES_DETECTED: throw new cliCNErrNoNodesDetected(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DATA_ACQ_INVALID: throw new cliCNErrDataAcqInvalid(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DATA_ACQ_EMPTY: throw new cliCNErrDataAcqEmpty(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_BADARG: throw new cliCNErrBadArg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_WRONG_NODE_TYPE: throw new cliCNErrWrongNodeType(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_BAUD_NOT_SUPP: throw new cliCNErrBaudNotSupported(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_SEND_FAILED: throw new cliCNErrSendFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_SEND_LOCKED: throw new cliCNErrSendLocked(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_SEND_UNLOCK: throw new cliCNErrSendUnlock(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESP_FAILED: throw new cliCNErrRespFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESP_TIMEOUT: throw new cliCNErrRespTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_TIMEOUT: throw new cliCNErrCmdTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CANCELED: throw new cliCNErrCanceled(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_THREAD_CREATE: throw new cliCNErrThreadCreate(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_UNSOLICITED: throw new cliCNErrUnsolicited(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEFRESP_TO: throw new cliCNErrDefRespTO(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_ADDR_RANGE: throw new cliCNErrAddrRange(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_WRONG_SRC: throw new cliCNErrWrongSrc(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FLUSHMANY: throw new cliCNErrFlushMany(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PRIOFAILED: throw new cliCNErrPrioFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NETDIAGFAILED: throw new cliCNErrNetDiagFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RDCOMMIRQ: throw new cliCNErrRdCommIrq(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERROR_NULLRETURN: throw new cliCNErrNullReturn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERROR_RESETFAILED: throw new cliCNErrResetFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_LOG_CHANGED: throw new cliCNErrLogChanged(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DATA_ACQ_OVERRUN: throw new cliCNErrDataAcqOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_HOST_APP_OVERRUN: throw new cliCNErrHostAppOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_HOST_DIAG_OVERRUN: throw new cliCNErrHostDiagOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_WRITE: throw new cliCNErrFileWrite(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_OPEN: throw new cliCNErrFileOpen(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_WRONG: throw new cliCNErrFileWrong(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_BAD: throw new cliCNErrFileBad(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_ENABLED: throw new cliCNErrFileEnabled(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMDINATTN: throw new cliCNErrCmdInAttn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_APP_NET_ONLY: throw new cliCNErrAppNetOnly(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_24v_OFF: throw new cliCNErr24vOff(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DICT_CREATION: throw new cliCNErrDictCreation(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_COMMON: throw new cliCNErrXmlCommon(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_CORECFG: throw new cliCNErrXmlCoreCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_PWRCFG: throw new cliCNErrXmlPwrCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_MODELCFG: throw new cliCNErrXmlModelCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_ENHCFG: throw new cliCNErrXmlEnhCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_ADVCFG: throw new cliCNErrXmlAdvCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PORT_ATTEN: throw new cliCNErrPortAttn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NODE_ATTN: throw new cliCNErrNodeAttn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NO_SETTINGS: throw new cliCNErrNoSettings(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_INTERNAL: throw new cliCNErrCmdInternal(((cliCNErrCode)m_cnErrCode));



                case cliCNErrCode.MN_ERR_CMD_CMDUNK: throw new cliCNErrCmdCmdUnk(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_ARGS: throw new cliCNErrCmdArgs(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_WRFAIL: throw new cliCNErrCmdWrFail(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_EEHW: throw new cliCNErrCmdEeHw(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_ACCESSLVL: throw new cliCNErrCmdAccessLvl(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MVFULL: throw new cliCNErrCmdMvFull(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MVSPEC: throw new cliCNErrCmdMvSpec(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MVESTOPPED: throw new cliCNErrCmdMvEstopped(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MVRANGE: throw new cliCNErrCmdMvRange(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MVSHUTDWN: throw new cliCNErrCmdMvShutdown(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_IEXERROR: throw new cliCNErrCmdIexError(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_BLOCKED: throw new cliCNErrCmdMvBlocked(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESERVED_0: break;
                case cliCNErrCode.MN_ERR_RESERVED_1: break;
                case cliCNErrCode.MN_ERR_RESERVED_2: break;
                case cliCNErrCode.MN_ERR_NODE_IN_MOTION: throw new cliCNErrNodeInMotion(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESERVED_4: break;
                case cliCNErrCode.MN_ERR_RESERVED_5: break;
                case cliCNErrCode.MN_ERR_RESERVED_6: break;
                case cliCNErrCode.MN_ERR_RESERVED_7: break;
                case cliCNErrCode.MN_ERR_RESERVED_8: break;
                case cliCNErrCode.MN_ERR_RESERVED_9: break;
                case cliCNErrCode.MN_ERR_RESERVED_10: break;
                case cliCNErrCode.MN_ERR_RESERVED_11: break;
                case cliCNErrCode.MN_ERR_RESERVED_12: break;
                case cliCNErrCode.MN_ERR_RESERVED_13: break;
                case cliCNErrCode.MN_ERR_RESERVED_14: break;
                case cliCNErrCode.MN_ERR_RESERVED_15: break;
                case cliCNErrCode.MN_ERR_NET_FRAG: throw new cliCNErrNetFrag(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_CHKSUM: throw new cliCNErrNetChksum(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_STRAY: throw new cliCNErrNetStray(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_PORT_OVERRUN: throw new cliCNErrNetPortOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESERVED_16: break;

                case cliCNErrCode.MN_ERR_OFFLINE_00: throw new cliCNErrOffline00(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_01: throw new cliCNErrOffline01(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_02: throw new cliCNErrOffline02(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_03: throw new cliCNErrOffline03(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_04: throw new cliCNErrOffline04(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_05: throw new cliCNErrOffline05(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_06: throw new cliCNErrOffline06(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_07: throw new cliCNErrOffline07(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_08: throw new cliCNErrOffline08(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_09: throw new cliCNErrOffline09(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_10: throw new cliCNErrOffline10(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_11: throw new cliCNErrOffline11(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_12: throw new cliCNErrOffline12(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_13: throw new cliCNErrOffline13(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_14: throw new cliCNErrOffline14(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE_15: throw new cliCNErrOffline15(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_END_OF_NET_ERRS: break;

                case cliCNErrCode.MN_ERR_INIT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_NET_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_PORT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_BAUD_FAILED_BASE: break;
                case cliCNErrCode.MN_OK: return;
            }
            throw new cnException(((cliCNErrCode)m_cnErrCode));
        }

        private void ThrowNewExceptionWithMessage(_cnErrCode code, string message)
        {
            switch (m_cnErrCode)
            {
                case cliCNErrCode.MN_ERR_FAIL: throw new cliCNErrFail(code, message);
                case cliCNErrCode.MN_ERR_TIMEOUT: throw new cliCNErrTimeout(code, message);
                case cliCNErrCode.MN_ERR_CHECKSUM: throw new cliCNErrChecksum(code, message);
                case cliCNErrCode.MN_ERR_DEVADDR: throw new cliCNErrDevAddr(code, message);
                case cliCNErrCode.MN_ERR_TOOMANY: throw new cliCNErrTooMany(code, message);
                case cliCNErrCode.MN_ERR_RESPFMT: throw new cliCNErrRespFmt(code, message);
                case cliCNErrCode.MN_ERR_RESPADDR: throw new cliCNErrRespAddr(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE: throw new cliCNErrOffline(code, message);
                case cliCNErrCode.MN_ERR_PARAMRANGE: throw new cliCNErrParamRange(code, message);
                case cliCNErrCode.MN_ERR_MEMLOW: throw new cliCNErrMemLow(code, message);
                case cliCNErrCode.MN_ERR_OS: throw new cliCNErrOS(code, message);
                case cliCNErrCode.MN_ERR_CLOSED: throw new cliCNErrClosed(code, message);
                case cliCNErrCode.MN_ERR_VALUE: throw new cliCNErrValue(code, message);
                case cliCNErrCode.MN_ERR_FRAME: throw new cliCNErrFrame(code, message);
                case cliCNErrCode.MN_ERR_UNKNDEVICE: throw new cliCNErrUnknDevice(code, message);
                case cliCNErrCode.MN_ERR_DEVWAITTO: throw new cliCNErrDevWaitTo(code, message);
                case cliCNErrCode.MN_ERR_PKTERR: throw new cliCNErrPktErr(code, message);
                case cliCNErrCode.MN_ERR_BUFOVERFLOW: throw new cliCNErrBufOverflow(code, message);
                case cliCNErrCode.MN_ERR_RXACCESS: throw new cliCNErrRxAccess(code, message);
                case cliCNErrCode.MN_ERR_NOTIMPL: throw new cliCNErrNotImpl(code, message);
                case cliCNErrCode.MN_ERR_PORTPROBLEM: throw new cliCNErrPortProblem(code, message);
                case cliCNErrCode.MN_ERR_TXBUSY: throw new cliCNErrTxBusy(code, message);
                case cliCNErrCode.MN_ERR_INSERIALPORT: throw new cliCNErrInSerialPort(code, message);
                case cliCNErrCode.MN_ERR_PARAMNOTINIT: throw new cliCNErrParamNotInit(code, message);
                case cliCNErrCode.MN_ERR_TESTINCOMPLETE: throw new cliCNErrTestIncomplete(code, message);
                case cliCNErrCode.MN_ERR_IRQFAILED: throw new cliCNErrIrqFailed(code, message);
                case cliCNErrCode.MN_ERR_CMDOFFLINE: throw new cliCNErrCmdOffline(code, message);
                case cliCNErrCode.MN_ERR_ADDRLOCK: throw new cliCNErrAddrLock(code, message);
                case cliCNErrCode.MN_ERR_RESOURCEBUSY: throw new cliCNErrResourceBusy(code, message);
                case cliCNErrCode.MN_ERR_ATTNOVERRUN: throw new cliCNErrAttnOverrun(code, message);
                case cliCNErrCode.MN_ERR_NOTESTINITERR: throw new cliCNErrNoTestInitErr(code, message);
                case cliCNErrCode.MN_ERR_P2P_MOVE_TIMEOUT: throw new cliCNErrP2PMoveTimeout(code, message);
                case cliCNErrCode.MN_ERR_P2P_DELAY_TIMEOUT: throw new cliCNErrP2PDelayTimeout(code, message);
                case cliCNErrCode.MN_ERR_DEPRECATED: throw new cliCNErrDeprecated(code, message);
                case cliCNErrCode.MN_ERR_NET_ERRS_DETECT: throw new cliCNErrNetErrsDetect(code, message);
                case cliCNErrCode.MN_ERR_NO_NODES_DETECTED: throw new cliCNErrNoNodesDetected(code, message);
                case cliCNErrCode.MN_ERR_DATA_ACQ_INVALID: throw new cliCNErrDataAcqInvalid(code, message);
                case cliCNErrCode.MN_ERR_DATA_ACQ_EMPTY: throw new cliCNErrDataAcqEmpty(code, message);
                case cliCNErrCode.MN_ERR_BADARG: throw new cliCNErrBadArg(code, message);
                case cliCNErrCode.MN_ERR_WRONG_NODE_TYPE: throw new cliCNErrWrongNodeType(code, message);
                case cliCNErrCode.MN_ERR_BAUD_NOT_SUPP: throw new cliCNErrBaudNotSupported(code, message);
                case cliCNErrCode.MN_ERR_SEND_FAILED: throw new cliCNErrSendFailed(code, message);
                case cliCNErrCode.MN_ERR_SEND_LOCKED: throw new cliCNErrSendLocked(code, message);
                case cliCNErrCode.MN_ERR_SEND_UNLOCK: throw new cliCNErrSendUnlock(code, message);
                case cliCNErrCode.MN_ERR_RESP_FAILED: throw new cliCNErrRespFailed(code, message);
                case cliCNErrCode.MN_ERR_RESP_TIMEOUT: throw new cliCNErrRespTimeout(code, message);
                case cliCNErrCode.MN_ERR_CMD_TIMEOUT: throw new cliCNErrCmdTimeout(code, message);
                case cliCNErrCode.MN_ERR_CANCELED: throw new cliCNErrCanceled(code, message);
                case cliCNErrCode.MN_ERR_THREAD_CREATE: throw new cliCNErrThreadCreate(code, message);
                case cliCNErrCode.MN_ERR_UNSOLICITED: throw new cliCNErrUnsolicited(code, message);
                case cliCNErrCode.MN_ERR_DEFRESP_TO: throw new cliCNErrDefRespTO(code, message);
                case cliCNErrCode.MN_ERR_ADDR_RANGE: throw new cliCNErrAddrRange(code, message);
                case cliCNErrCode.MN_ERR_WRONG_SRC: throw new cliCNErrWrongSrc(code, message);
                case cliCNErrCode.MN_ERR_FLUSHMANY: throw new cliCNErrFlushMany(code, message);
                case cliCNErrCode.MN_ERR_PRIOFAILED: throw new cliCNErrPrioFailed(code, message);
                case cliCNErrCode.MN_ERR_NETDIAGFAILED: throw new cliCNErrNetDiagFailed(code, message);
                case cliCNErrCode.MN_ERR_RDCOMMIRQ: throw new cliCNErrRdCommIrq(code, message);
                case cliCNErrCode.MN_ERROR_NULLRETURN: throw new cliCNErrNullReturn(code, message);
                case cliCNErrCode.MN_ERROR_RESETFAILED: throw new cliCNErrResetFailed(code, message);
                case cliCNErrCode.MN_ERR_LOG_CHANGED: throw new cliCNErrLogChanged(code, message);
                case cliCNErrCode.MN_ERR_DATA_ACQ_OVERRUN: throw new cliCNErrDataAcqOverrun(code, message);
                case cliCNErrCode.MN_ERR_HOST_APP_OVERRUN: throw new cliCNErrHostAppOverrun(code, message);
                case cliCNErrCode.MN_ERR_HOST_DIAG_OVERRUN: throw new cliCNErrHostDiagOverrun(code, message);
                case cliCNErrCode.MN_ERR_FILE_WRITE: throw new cliCNErrFileWrite(code, message);
                case cliCNErrCode.MN_ERR_FILE_OPEN: throw new cliCNErrFileOpen(code, message);
                case cliCNErrCode.MN_ERR_FILE_WRONG: throw new cliCNErrFileWrong(code, message);
                case cliCNErrCode.MN_ERR_FILE_BAD: throw new cliCNErrFileBad(code, message);
                case cliCNErrCode.MN_ERR_FILE_ENABLED: throw new cliCNErrFileEnabled(code, message);
                case cliCNErrCode.MN_ERR_CMDINATTN: throw new cliCNErrCmdInAttn(code, message);
                case cliCNErrCode.MN_ERR_APP_NET_ONLY: throw new cliCNErrAppNetOnly(code, message);
                case cliCNErrCode.MN_ERR_24v_OFF: throw new cliCNErr24vOff(code, message);
                case cliCNErrCode.MN_ERR_DICT_CREATION: throw new cliCNErrDictCreation(code, message);
                case cliCNErrCode.MN_ERR_XML_COMMON: throw new cliCNErrXmlCommon(code, message);
                case cliCNErrCode.MN_ERR_XML_CORECFG: throw new cliCNErrXmlCoreCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_PWRCFG: throw new cliCNErrXmlPwrCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_MODELCFG: throw new cliCNErrXmlModelCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_ENHCFG: throw new cliCNErrXmlEnhCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_ADVCFG: throw new cliCNErrXmlAdvCfg(code, message);
                case cliCNErrCode.MN_ERR_PORT_ATTEN: throw new cliCNErrPortAttn(code, message);
                case cliCNErrCode.MN_ERR_NODE_ATTN: throw new cliCNErrNodeAttn(code, message);
                case cliCNErrCode.MN_ERR_NO_SETTINGS: throw new cliCNErrNoSettings(code, message);
                case cliCNErrCode.MN_ERR_CMD_INTERNAL: throw new cliCNErrCmdInternal(code, message);



                case cliCNErrCode.MN_ERR_CMD_CMDUNK: throw new cliCNErrCmdCmdUnk(code, message);
                case cliCNErrCode.MN_ERR_CMD_ARGS: throw new cliCNErrCmdArgs(code, message);
                case cliCNErrCode.MN_ERR_CMD_WRFAIL: throw new cliCNErrCmdWrFail(code, message);
                case cliCNErrCode.MN_ERR_CMD_EEHW: throw new cliCNErrCmdEeHw(code, message);
                case cliCNErrCode.MN_ERR_CMD_ACCESSLVL: throw new cliCNErrCmdAccessLvl(code, message);
                case cliCNErrCode.MN_ERR_CMD_MVFULL: throw new cliCNErrCmdMvFull(code, message);
                case cliCNErrCode.MN_ERR_CMD_MVSPEC: throw new cliCNErrCmdMvSpec(code, message);
                case cliCNErrCode.MN_ERR_CMD_MVESTOPPED: throw new cliCNErrCmdMvEstopped(code, message);
                case cliCNErrCode.MN_ERR_CMD_MVRANGE: throw new cliCNErrCmdMvRange(code, message);
                case cliCNErrCode.MN_ERR_CMD_MVSHUTDWN: throw new cliCNErrCmdMvShutdown(code, message);
                case cliCNErrCode.MN_ERR_CMD_IEXERROR: throw new cliCNErrCmdIexError(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_BLOCKED: throw new cliCNErrCmdMvBlocked(code, message);
                case cliCNErrCode.MN_ERR_RESERVED_0: break;
                case cliCNErrCode.MN_ERR_RESERVED_1: break;
                case cliCNErrCode.MN_ERR_RESERVED_2: break;
                case cliCNErrCode.MN_ERR_NODE_IN_MOTION: throw new cliCNErrNodeInMotion(code, message);
                case cliCNErrCode.MN_ERR_RESERVED_4: break;
                case cliCNErrCode.MN_ERR_RESERVED_5: break;
                case cliCNErrCode.MN_ERR_RESERVED_6: break;
                case cliCNErrCode.MN_ERR_RESERVED_7: break;
                case cliCNErrCode.MN_ERR_RESERVED_8: break;
                case cliCNErrCode.MN_ERR_RESERVED_9: break;
                case cliCNErrCode.MN_ERR_RESERVED_10: break;
                case cliCNErrCode.MN_ERR_RESERVED_11: break;
                case cliCNErrCode.MN_ERR_RESERVED_12: break;
                case cliCNErrCode.MN_ERR_RESERVED_13: break;
                case cliCNErrCode.MN_ERR_RESERVED_14: break;
                case cliCNErrCode.MN_ERR_RESERVED_15: break;
                case cliCNErrCode.MN_ERR_NET_FRAG: throw new cliCNErrNetFrag(code, message);
                case cliCNErrCode.MN_ERR_NET_CHKSUM: throw new cliCNErrNetChksum(code, message);
                case cliCNErrCode.MN_ERR_NET_STRAY: throw new cliCNErrNetStray(code, message);
                case cliCNErrCode.MN_ERR_NET_PORT_OVERRUN: throw new cliCNErrNetPortOverrun(code, message);
                case cliCNErrCode.MN_ERR_RESERVED_16: break;

                case cliCNErrCode.MN_ERR_OFFLINE_00: throw new cliCNErrOffline00(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_01: throw new cliCNErrOffline01(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_02: throw new cliCNErrOffline02(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_03: throw new cliCNErrOffline03(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_04: throw new cliCNErrOffline04(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_05: throw new cliCNErrOffline05(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_06: throw new cliCNErrOffline06(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_07: throw new cliCNErrOffline07(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_08: throw new cliCNErrOffline08(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_09: throw new cliCNErrOffline09(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_10: throw new cliCNErrOffline10(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_11: throw new cliCNErrOffline11(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_12: throw new cliCNErrOffline12(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_13: throw new cliCNErrOffline13(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_14: throw new cliCNErrOffline14(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE_15: throw new cliCNErrOffline15(code, message);
                case cliCNErrCode.MN_END_OF_NET_ERRS: break;

                case cliCNErrCode.MN_ERR_INIT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_NET_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_PORT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_BAUD_FAILED_BASE: break;
                case cliCNErrCode.MN_OK: return;
            }
            throw new cnException(code, message);
        }
        public cliExceptionForwarder(_cnErrCode errorCode, string errorMessage )
        {
            m_cnErrCode = (cliCNErrCode)errorCode;
            ThrowNewExceptionWithMessage(errorCode, errorMessage);
        }

        public cliExceptionForwarder(cliCNErrCode errorCode)
        {
            m_cnErrCode = (cliCNErrCode)errorCode;
            ThrowNewException();
        }

        public cliExceptionForwarder(_cnErrCode errorCode)
        {
            m_cnErrCode = (cliCNErrCode)errorCode;
            ThrowNewException();
        }
    }
    // ----- END EXCEPTION DEFINITIONS   -----
}
