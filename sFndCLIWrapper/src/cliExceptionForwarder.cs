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
                case cliCNErrCode.MN_ERR_DEV_ADDR: throw new cliCNErrDevAddr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TOO_MANY: throw new cliCNErrTooMany(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESP_FMT: throw new cliCNErrRespFmt(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESP_ADDR: throw new cliCNErrRespAddr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OFFLINE: throw new cliCNErrOffline(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PARAM_RANGE: throw new cliCNErrParamRange(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_MEM_LOW: throw new cliCNErrMemLow(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_OS: throw new cliCNErrOS(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CLOSED: throw new cliCNErrClosed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_VALUE: throw new cliCNErrValue(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FRAME: throw new cliCNErrFrame(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_UNKN_DEVICE: throw new cliCNErrUnknDevice(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEV_WAIT_TO: throw new cliCNErrDevWaitTo(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PKT_ERR: throw new cliCNErrPktErr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_BUF_OVERFLOW: throw new cliCNErrBufOverflow(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RX_ACCESS: throw new cliCNErrRxAccess(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NOT_IMPL: throw new cliCNErrNotImpl(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PORT_PROBLEM: throw new cliCNErrPortProblem(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TX_BUSY: throw new cliCNErrTxBusy(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_IN_SERIAL_PORT: throw new cliCNErrInSerialPort(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PARAM_NOT_INIT: throw new cliCNErrParamNotInit(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_TEST_INCOMPLETE: throw new cliCNErrTestIncomplete(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_IRQ_FAILED: throw new cliCNErrIrqFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_OFFLINE: throw new cliCNErrCmdOffline(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_ADDR_LOCK: throw new cliCNErrAddrLock(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESOURCE_BUSY: throw new cliCNErrResourceBusy(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_ATTN_OVERRUN: throw new cliCNErrAttnOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NO_TEST_INIT_ERR: throw new cliCNErrNoTestInitErr(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_P2P_MOVE_TIMEOUT: throw new cliCNErrP2PMoveTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_P2P_DELAY_TIMEOUT: throw new cliCNErrP2PDelayTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEPRECATED: throw new cliCNErrDeprecated(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_ERRS_DETECT: throw new cliCNErrNetErrsDetect(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NO_NODES_DETECTED: throw new cliCNErrNoNodesDetected(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DATAACQ_INVALID: throw new cliCNErrDataAcqInvalid(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DATAACQ_EMPTY: throw new cliCNErrDataAcqEmpty(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_BADARG: throw new cliCNErrBadArg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_WRONG_NODE_TYPE: throw new cliCNErrWrongNodeType(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_BAUD_NOT_SUPPORTED: throw new cliCNErrBaudNotSupported(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_SEND_FAILED: throw new cliCNErrSendFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_SEND_LOCKED: throw new cliCNErrSendLocked(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_SEND_UNLOCK: throw new cliCNErrSendUnlock(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESP_FAILED: throw new cliCNErrRespFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESP_TIMEOUT: throw new cliCNErrRespTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_TIMEOUT: throw new cliCNErrCmdTimeout(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CANCELED: throw new cliCNErrCanceled(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_THREAD_CREATE: throw new cliCNErrThreadCreate(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_UNSOLICITED: throw new cliCNErrUnsolicited(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DEF_RESP_TO: throw new cliCNErrDefRespTO(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_ADDR_RANGE: throw new cliCNErrAddrRange(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_WRONG_SRC: throw new cliCNErrWrongSrc(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FLUSH_MANY: throw new cliCNErrFlushMany(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PRIO_FAILED: throw new cliCNErrPrioFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_DIAG_FAILED: throw new cliCNErrNetDiagFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RD_COMM_IRQ: throw new cliCNErrRdCommIrq(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NULL_RETURN: throw new cliCNErrNullReturn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_RESET_FAILED: throw new cliCNErrResetFailed(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_LOG_CHANGED: throw new cliCNErrLogChanged(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DATAACQ_OVERRUN: throw new cliCNErrDataAcqOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_HOST_APP_OVERRUN: throw new cliCNErrHostAppOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_HOST_DIAG_OVERRUN: throw new cliCNErrHostDiagOverrun(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_WRITE: throw new cliCNErrFileWrite(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_OPEN: throw new cliCNErrFileOpen(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_WRONG: throw new cliCNErrFileWrong(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_BAD: throw new cliCNErrFileBad(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_FILE_ENABLED: throw new cliCNErrFileEnabled(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_IN_ATTN: throw new cliCNErrCmdInAttn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_APP_NET_ONLY: throw new cliCNErrAppNetOnly(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_24V_OFF: throw new cliCNErr24vOff(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_DICT_ERROR: throw new cliCNErrDictCreation(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_COMMON_SECT: throw new cliCNErrXmlCommon(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_CORE_CFG_SECT: throw new cliCNErrXmlCoreCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_PWR_CFG_SECT: throw new cliCNErrXmlPwrCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_MODEL_CFG_SECT: throw new cliCNErrXmlModelCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_ENH_OPT_CFG_SECT: throw new cliCNErrXmlEnhCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_XML_ADV_OPT_CFG_SECT: throw new cliCNErrXmlAdvCfg(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_PORT_ATTN_DISABLED: throw new cliCNErrPortAttn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NODE_ATTN_DISABLED: throw new cliCNErrNodeAttn(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_USER_SETTINGS_NOT_FOUND: throw new cliCNErrNoSettings(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_INTERNAL: throw new cliCNErrCmdInternal(((cliCNErrCode)m_cnErrCode));



                case cliCNErrCode.MN_ERR_CMD_CMD_UNK: throw new cliCNErrCmdCmdUnk(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_ARGS: throw new cliCNErrCmdArgs(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_WR_FAIL: throw new cliCNErrCmdWrFail(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_EEHW: throw new cliCNErrCmdEeHw(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_ACCESS_LVL: throw new cliCNErrCmdAccessLvl(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_FULL: throw new cliCNErrCmdMvFull(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_SPEC: throw new cliCNErrCmdMvSpec(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_ESTOPPED: throw new cliCNErrCmdMvEstopped(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_RANGE: throw new cliCNErrCmdMvRange(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_SHUTDOWN: throw new cliCNErrCmdMvShutdown(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_IEX_ERROR: throw new cliCNErrCmdIexError(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_CMD_MV_BLOCKED: throw new cliCNErrCmdMvBlocked(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NODE_IN_MOTION: throw new cliCNErrNodeInMotion(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_FRAG: throw new cliCNErrNetFrag(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_CHKSUM: throw new cliCNErrNetChksum(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_STRAY: throw new cliCNErrNetStray(((cliCNErrCode)m_cnErrCode));
                case cliCNErrCode.MN_ERR_NET_PORT_OVERRUN: throw new cliCNErrNetPortOverrun(((cliCNErrCode)m_cnErrCode));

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
                case cliCNErrCode.MN_ERR_NET_ERR_END: break;

                case cliCNErrCode.MN_ERR_INIT_FAILED_BASE: break;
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
                case cliCNErrCode.MN_ERR_DEV_ADDR: throw new cliCNErrDevAddr(code, message);
                case cliCNErrCode.MN_ERR_TOO_MANY: throw new cliCNErrTooMany(code, message);
                case cliCNErrCode.MN_ERR_RESP_FMT: throw new cliCNErrRespFmt(code, message);
                case cliCNErrCode.MN_ERR_RESP_ADDR: throw new cliCNErrRespAddr(code, message);
                case cliCNErrCode.MN_ERR_OFFLINE: throw new cliCNErrOffline(code, message);
                case cliCNErrCode.MN_ERR_PARAM_RANGE: throw new cliCNErrParamRange(code, message);
                case cliCNErrCode.MN_ERR_MEM_LOW: throw new cliCNErrMemLow(code, message);
                case cliCNErrCode.MN_ERR_OS: throw new cliCNErrOS(code, message);
                case cliCNErrCode.MN_ERR_CLOSED: throw new cliCNErrClosed(code, message);
                case cliCNErrCode.MN_ERR_VALUE: throw new cliCNErrValue(code, message);
                case cliCNErrCode.MN_ERR_FRAME: throw new cliCNErrFrame(code, message);
                case cliCNErrCode.MN_ERR_UNKN_DEVICE: throw new cliCNErrUnknDevice(code, message);
                case cliCNErrCode.MN_ERR_DEV_WAIT_TO: throw new cliCNErrDevWaitTo(code, message);
                case cliCNErrCode.MN_ERR_PKT_ERR: throw new cliCNErrPktErr(code, message);
                case cliCNErrCode.MN_ERR_BUF_OVERFLOW: throw new cliCNErrBufOverflow(code, message);
                case cliCNErrCode.MN_ERR_RX_ACCESS: throw new cliCNErrRxAccess(code, message);
                case cliCNErrCode.MN_ERR_NOT_IMPL: throw new cliCNErrNotImpl(code, message);
                case cliCNErrCode.MN_ERR_PORT_PROBLEM: throw new cliCNErrPortProblem(code, message);
                case cliCNErrCode.MN_ERR_TX_BUSY: throw new cliCNErrTxBusy(code, message);
                case cliCNErrCode.MN_ERR_IN_SERIAL_PORT: throw new cliCNErrInSerialPort(code, message);
                case cliCNErrCode.MN_ERR_PARAM_NOT_INIT: throw new cliCNErrParamNotInit(code, message);
                case cliCNErrCode.MN_ERR_TEST_INCOMPLETE: throw new cliCNErrTestIncomplete(code, message);
                case cliCNErrCode.MN_ERR_IRQ_FAILED: throw new cliCNErrIrqFailed(code, message);
                case cliCNErrCode.MN_ERR_CMD_OFFLINE: throw new cliCNErrCmdOffline(code, message);
                case cliCNErrCode.MN_ERR_ADDR_LOCK: throw new cliCNErrAddrLock(code, message);
                case cliCNErrCode.MN_ERR_RESOURCE_BUSY: throw new cliCNErrResourceBusy(code, message);
                case cliCNErrCode.MN_ERR_ATTN_OVERRUN: throw new cliCNErrAttnOverrun(code, message);
                case cliCNErrCode.MN_ERR_NO_TEST_INIT_ERR: throw new cliCNErrNoTestInitErr(code, message);
                case cliCNErrCode.MN_ERR_P2P_MOVE_TIMEOUT: throw new cliCNErrP2PMoveTimeout(code, message);
                case cliCNErrCode.MN_ERR_P2P_DELAY_TIMEOUT: throw new cliCNErrP2PDelayTimeout(code, message);
                case cliCNErrCode.MN_ERR_DEPRECATED: throw new cliCNErrDeprecated(code, message);
                case cliCNErrCode.MN_ERR_NET_ERRS_DETECT: throw new cliCNErrNetErrsDetect(code, message);
                case cliCNErrCode.MN_ERR_NO_NODES_DETECTED: throw new cliCNErrNoNodesDetected(code, message);
                case cliCNErrCode.MN_ERR_DATAACQ_INVALID: throw new cliCNErrDataAcqInvalid(code, message);
                case cliCNErrCode.MN_ERR_DATAACQ_EMPTY: throw new cliCNErrDataAcqEmpty(code, message);
                case cliCNErrCode.MN_ERR_BADARG: throw new cliCNErrBadArg(code, message);
                case cliCNErrCode.MN_ERR_WRONG_NODE_TYPE: throw new cliCNErrWrongNodeType(code, message);
                case cliCNErrCode.MN_ERR_BAUD_NOT_SUPPORTED: throw new cliCNErrBaudNotSupported(code, message);
                case cliCNErrCode.MN_ERR_SEND_FAILED: throw new cliCNErrSendFailed(code, message);
                case cliCNErrCode.MN_ERR_SEND_LOCKED: throw new cliCNErrSendLocked(code, message);
                case cliCNErrCode.MN_ERR_SEND_UNLOCK: throw new cliCNErrSendUnlock(code, message);
                case cliCNErrCode.MN_ERR_RESP_FAILED: throw new cliCNErrRespFailed(code, message);
                case cliCNErrCode.MN_ERR_RESP_TIMEOUT: throw new cliCNErrRespTimeout(code, message);
                case cliCNErrCode.MN_ERR_CMD_TIMEOUT: throw new cliCNErrCmdTimeout(code, message);
                case cliCNErrCode.MN_ERR_CANCELED: throw new cliCNErrCanceled(code, message);
                case cliCNErrCode.MN_ERR_THREAD_CREATE: throw new cliCNErrThreadCreate(code, message);
                case cliCNErrCode.MN_ERR_UNSOLICITED: throw new cliCNErrUnsolicited(code, message);
                case cliCNErrCode.MN_ERR_DEF_RESP_TO: throw new cliCNErrDefRespTO(code, message);
                case cliCNErrCode.MN_ERR_ADDR_RANGE: throw new cliCNErrAddrRange(code, message);
                case cliCNErrCode.MN_ERR_WRONG_SRC: throw new cliCNErrWrongSrc(code, message);
                case cliCNErrCode.MN_ERR_FLUSH_MANY: throw new cliCNErrFlushMany(code, message);
                case cliCNErrCode.MN_ERR_PRIO_FAILED: throw new cliCNErrPrioFailed(code, message);
                case cliCNErrCode.MN_ERR_NET_DIAG_FAILED: throw new cliCNErrNetDiagFailed(code, message);
                case cliCNErrCode.MN_ERR_RD_COMM_IRQ: throw new cliCNErrRdCommIrq(code, message);
                case cliCNErrCode.MN_ERR_NULL_RETURN: throw new cliCNErrNullReturn(code, message);
                case cliCNErrCode.MN_ERR_RESET_FAILED: throw new cliCNErrResetFailed(code, message);
                case cliCNErrCode.MN_ERR_LOG_CHANGED: throw new cliCNErrLogChanged(code, message);
                case cliCNErrCode.MN_ERR_DATAACQ_OVERRUN: throw new cliCNErrDataAcqOverrun(code, message);
                case cliCNErrCode.MN_ERR_HOST_APP_OVERRUN: throw new cliCNErrHostAppOverrun(code, message);
                case cliCNErrCode.MN_ERR_HOST_DIAG_OVERRUN: throw new cliCNErrHostDiagOverrun(code, message);
                case cliCNErrCode.MN_ERR_FILE_WRITE: throw new cliCNErrFileWrite(code, message);
                case cliCNErrCode.MN_ERR_FILE_OPEN: throw new cliCNErrFileOpen(code, message);
                case cliCNErrCode.MN_ERR_FILE_WRONG: throw new cliCNErrFileWrong(code, message);
                case cliCNErrCode.MN_ERR_FILE_BAD: throw new cliCNErrFileBad(code, message);
                case cliCNErrCode.MN_ERR_FILE_ENABLED: throw new cliCNErrFileEnabled(code, message);
                case cliCNErrCode.MN_ERR_CMD_IN_ATTN: throw new cliCNErrCmdInAttn(code, message);
                case cliCNErrCode.MN_ERR_APP_NET_ONLY: throw new cliCNErrAppNetOnly(code, message);
                case cliCNErrCode.MN_ERR_24V_OFF: throw new cliCNErr24vOff(code, message);
                case cliCNErrCode.MN_ERR_DICT_ERROR: throw new cliCNErrDictCreation(code, message);
                case cliCNErrCode.MN_ERR_XML_COMMON_SECT: throw new cliCNErrXmlCommon(code, message);
                case cliCNErrCode.MN_ERR_XML_CORE_CFG_SECT: throw new cliCNErrXmlCoreCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_PWR_CFG_SECT: throw new cliCNErrXmlPwrCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_MODEL_CFG_SECT: throw new cliCNErrXmlModelCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_ENH_OPT_CFG_SECT: throw new cliCNErrXmlEnhCfg(code, message);
                case cliCNErrCode.MN_ERR_XML_ADV_OPT_CFG_SECT: throw new cliCNErrXmlAdvCfg(code, message);
                case cliCNErrCode.MN_ERR_PORT_ATTN_DISABLED: throw new cliCNErrPortAttn(code, message);
                case cliCNErrCode.MN_ERR_NODE_ATTN_DISABLED: throw new cliCNErrNodeAttn(code, message);
                case cliCNErrCode.MN_ERR_USER_SETTINGS_NOT_FOUND: throw new cliCNErrNoSettings(code, message);
                case cliCNErrCode.MN_ERR_CMD_INTERNAL: throw new cliCNErrCmdInternal(code, message);



                case cliCNErrCode.MN_ERR_CMD_CMD_UNK: throw new cliCNErrCmdCmdUnk(code, message);
                case cliCNErrCode.MN_ERR_CMD_ARGS: throw new cliCNErrCmdArgs(code, message);
                case cliCNErrCode.MN_ERR_CMD_WR_FAIL: throw new cliCNErrCmdWrFail(code, message);
                case cliCNErrCode.MN_ERR_CMD_EEHW: throw new cliCNErrCmdEeHw(code, message);
                case cliCNErrCode.MN_ERR_CMD_ACCESS_LVL: throw new cliCNErrCmdAccessLvl(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_FULL: throw new cliCNErrCmdMvFull(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_SPEC: throw new cliCNErrCmdMvSpec(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_ESTOPPED: throw new cliCNErrCmdMvEstopped(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_RANGE: throw new cliCNErrCmdMvRange(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_SHUTDOWN: throw new cliCNErrCmdMvShutdown(code, message);
                case cliCNErrCode.MN_ERR_CMD_IEX_ERROR: throw new cliCNErrCmdIexError(code, message);
                case cliCNErrCode.MN_ERR_CMD_MV_BLOCKED: throw new cliCNErrCmdMvBlocked(code, message);
                case cliCNErrCode.MN_ERR_NODE_IN_MOTION: throw new cliCNErrNodeInMotion(code, message);
                case cliCNErrCode.MN_ERR_NET_FRAG: throw new cliCNErrNetFrag(code, message);
                case cliCNErrCode.MN_ERR_NET_CHKSUM: throw new cliCNErrNetChksum(code, message);
                case cliCNErrCode.MN_ERR_NET_STRAY: throw new cliCNErrNetStray(code, message);
                case cliCNErrCode.MN_ERR_NET_PORT_OVERRUN: throw new cliCNErrNetPortOverrun(code, message);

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
                case cliCNErrCode.MN_ERR_NET_ERR_END: break;

                case cliCNErrCode.MN_ERR_INIT_FAILED_BASE: break;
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
