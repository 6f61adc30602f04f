/*
 * Turns a numeric error code into a thrown exception. Each constructor stores the code in
 * m_cnErrCode and then at once calls one of two private switch methods, so building a
 * cliExceptionForwarder is itself the act of throwing. ThrowNewException maps the code to a
 * matching typed exception built from the code alone. ThrowNewExceptionWithMessage does the same
 * but forwards the caller's code and message text. Codes with no dedicated case, and four grouping
 * codes that break out of the switch, end in a generic cnException. MN_OK is the only code for
 * which nothing is thrown and the constructor completes normally.
 */
using System.Runtime.CompilerServices;
using sFndCLIWrapper;

namespace sFndCLIWrapper
{
    // ----- BEGIN EXCEPTION DEFINITIONS -----
    public class cliExceptionForwarder
    {
        /// <summary>
        /// Holds the code being translated. Every constructor assigns it before calling a throw
        /// method, and both switch statements read it rather than a parameter, so it must be set
        /// first. Since every other code throws inside the constructor, an instance only exists
        /// afterwards with MN_OK stored here.
        /// </summary>
        private cliCNErrCode m_cnErrCode;

        /// <summary>
        /// Throws the exception type that matches m_cnErrCode and passes that stored code into the
        /// new exception's constructor. For example, with MN_ERR_TIMEOUT stored, the matching case
        /// throws cliCNErrTimeout(MN_ERR_TIMEOUT). Control returns to the caller only for MN_OK.
        /// </summary>
        private void ThrowNewException()
        {
            // Each case either throws, breaks to the generic fallback after the switch, or
            // returns. No case falls into the next one, so reordering the cases does not change
            // which exception is chosen.
            switch (m_cnErrCode)
            {
                // From here on, each case pairs one code with one exception class. A code added to
                // cliCNErrCode without a case here still throws, but only as the generic
                // cnException at the bottom.
                case cliCNErrCode.MN_ERR_FAIL: throw new cliCNErrFail(m_cnErrCode);
                case cliCNErrCode.MN_ERR_TIMEOUT: throw new cliCNErrTimeout(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CHECKSUM: throw new cliCNErrChecksum(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DEV_ADDR: throw new cliCNErrDevAddr(m_cnErrCode);
                case cliCNErrCode.MN_ERR_TOO_MANY: throw new cliCNErrTooMany(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RESP_FMT: throw new cliCNErrRespFmt(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RESP_ADDR: throw new cliCNErrRespAddr(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE: throw new cliCNErrOffline(m_cnErrCode);
                case cliCNErrCode.MN_ERR_PARAM_RANGE: throw new cliCNErrParamRange(m_cnErrCode);
                case cliCNErrCode.MN_ERR_MEM_LOW: throw new cliCNErrMemLow(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OS: throw new cliCNErrOS(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CLOSED: throw new cliCNErrClosed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_VALUE: throw new cliCNErrValue(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FRAME: throw new cliCNErrFrame(m_cnErrCode);
                case cliCNErrCode.MN_ERR_UNKN_DEVICE: throw new cliCNErrUnknDevice(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DEV_WAIT_TO: throw new cliCNErrDevWaitTo(m_cnErrCode);
                case cliCNErrCode.MN_ERR_PKT_ERR: throw new cliCNErrPktErr(m_cnErrCode);
                case cliCNErrCode.MN_ERR_BUF_OVERFLOW: throw new cliCNErrBufOverflow(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RX_ACCESS: throw new cliCNErrRxAccess(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NOT_IMPL: throw new cliCNErrNotImpl(m_cnErrCode);
                case cliCNErrCode.MN_ERR_PORT_PROBLEM: throw new cliCNErrPortProblem(m_cnErrCode);
                case cliCNErrCode.MN_ERR_TX_BUSY: throw new cliCNErrTxBusy(m_cnErrCode);
                case cliCNErrCode.MN_ERR_IN_SERIAL_PORT: throw new cliCNErrInSerialPort(m_cnErrCode);
                case cliCNErrCode.MN_ERR_PARAM_NOT_INIT: throw new cliCNErrParamNotInit(m_cnErrCode);
                case cliCNErrCode.MN_ERR_TEST_INCOMPLETE: throw new cliCNErrTestIncomplete(m_cnErrCode);
                case cliCNErrCode.MN_ERR_IRQ_FAILED: throw new cliCNErrIrqFailed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_OFFLINE: throw new cliCNErrCmdOffline(m_cnErrCode);
                case cliCNErrCode.MN_ERR_ADDR_LOCK: throw new cliCNErrAddrLock(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RESOURCE_BUSY: throw new cliCNErrResourceBusy(m_cnErrCode);
                case cliCNErrCode.MN_ERR_ATTN_OVERRUN: throw new cliCNErrAttnOverrun(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NO_TEST_INIT_ERR: throw new cliCNErrNoTestInitErr(m_cnErrCode);
                case cliCNErrCode.MN_ERR_P2P_MOVE_TIMEOUT: throw new cliCNErrP2PMoveTimeout(m_cnErrCode);
                case cliCNErrCode.MN_ERR_P2P_DELAY_TIMEOUT: throw new cliCNErrP2PDelayTimeout(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DEPRECATED: throw new cliCNErrDeprecated(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NET_ERRS_DETECT: throw new cliCNErrNetErrsDetect(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NO_NODES_DETECTED: throw new cliCNErrNoNodesDetected(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DATAACQ_INVALID: throw new cliCNErrDataAcqInvalid(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DATAACQ_EMPTY: throw new cliCNErrDataAcqEmpty(m_cnErrCode);
                // MN_ERR_BADARG is separate from MN_ERR_PARAM_RANGE above and MN_ERR_CMD_ARGS
                // below, and each has its own class. A handler meant for every argument failure
                // therefore has to catch each of these types.
                case cliCNErrCode.MN_ERR_BADARG: throw new cliCNErrBadArg(m_cnErrCode);
                case cliCNErrCode.MN_ERR_WRONG_NODE_TYPE: throw new cliCNErrWrongNodeType(m_cnErrCode);
                case cliCNErrCode.MN_ERR_BAUD_NOT_SUPPORTED: throw new cliCNErrBaudNotSupported(m_cnErrCode);
                case cliCNErrCode.MN_ERR_SEND_FAILED: throw new cliCNErrSendFailed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_SEND_LOCKED: throw new cliCNErrSendLocked(m_cnErrCode);
                case cliCNErrCode.MN_ERR_SEND_UNLOCK: throw new cliCNErrSendUnlock(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RESP_FAILED: throw new cliCNErrRespFailed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RESP_TIMEOUT: throw new cliCNErrRespTimeout(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_TIMEOUT: throw new cliCNErrCmdTimeout(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CANCELED: throw new cliCNErrCanceled(m_cnErrCode);
                case cliCNErrCode.MN_ERR_THREAD_CREATE: throw new cliCNErrThreadCreate(m_cnErrCode);
                case cliCNErrCode.MN_ERR_UNSOLICITED: throw new cliCNErrUnsolicited(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DEF_RESP_TO: throw new cliCNErrDefRespTO(m_cnErrCode);
                case cliCNErrCode.MN_ERR_ADDR_RANGE: throw new cliCNErrAddrRange(m_cnErrCode);
                case cliCNErrCode.MN_ERR_WRONG_SRC: throw new cliCNErrWrongSrc(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FLUSH_MANY: throw new cliCNErrFlushMany(m_cnErrCode);
                case cliCNErrCode.MN_ERR_PRIO_FAILED: throw new cliCNErrPrioFailed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NET_DIAG_FAILED: throw new cliCNErrNetDiagFailed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RD_COMM_IRQ: throw new cliCNErrRdCommIrq(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NULL_RETURN: throw new cliCNErrNullReturn(m_cnErrCode);
                case cliCNErrCode.MN_ERR_RESET_FAILED: throw new cliCNErrResetFailed(m_cnErrCode);
                case cliCNErrCode.MN_ERR_LOG_CHANGED: throw new cliCNErrLogChanged(m_cnErrCode);
                case cliCNErrCode.MN_ERR_DATAACQ_OVERRUN: throw new cliCNErrDataAcqOverrun(m_cnErrCode);
                case cliCNErrCode.MN_ERR_HOST_APP_OVERRUN: throw new cliCNErrHostAppOverrun(m_cnErrCode);
                case cliCNErrCode.MN_ERR_HOST_DIAG_OVERRUN: throw new cliCNErrHostDiagOverrun(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FILE_WRITE: throw new cliCNErrFileWrite(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FILE_OPEN: throw new cliCNErrFileOpen(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FILE_WRONG: throw new cliCNErrFileWrong(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FILE_BAD: throw new cliCNErrFileBad(m_cnErrCode);
                case cliCNErrCode.MN_ERR_FILE_ENABLED: throw new cliCNErrFileEnabled(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_IN_ATTN: throw new cliCNErrCmdInAttn(m_cnErrCode);
                case cliCNErrCode.MN_ERR_APP_NET_ONLY: throw new cliCNErrAppNetOnly(m_cnErrCode);
                case cliCNErrCode.MN_ERR_24V_OFF: throw new cliCNErr24vOff(m_cnErrCode);
                // From here through MN_ERR_USER_SETTINGS_NOT_FOUND, the class names do not mirror
                // the code names. For example, MN_ERR_DICT_ERROR throws cliCNErrDictCreation and
                // MN_ERR_USER_SETTINGS_NOT_FOUND throws cliCNErrNoSettings, so catch blocks must
                // use these exact class names.
                case cliCNErrCode.MN_ERR_DICT_ERROR: throw new cliCNErrDictCreation(m_cnErrCode);
                case cliCNErrCode.MN_ERR_XML_COMMON_SECT: throw new cliCNErrXmlCommon(m_cnErrCode);
                case cliCNErrCode.MN_ERR_XML_CORE_CFG_SECT: throw new cliCNErrXmlCoreCfg(m_cnErrCode);
                case cliCNErrCode.MN_ERR_XML_PWR_CFG_SECT: throw new cliCNErrXmlPwrCfg(m_cnErrCode);
                case cliCNErrCode.MN_ERR_XML_MODEL_CFG_SECT: throw new cliCNErrXmlModelCfg(m_cnErrCode);
                case cliCNErrCode.MN_ERR_XML_ENH_OPT_CFG_SECT: throw new cliCNErrXmlEnhCfg(m_cnErrCode);
                case cliCNErrCode.MN_ERR_XML_ADV_OPT_CFG_SECT: throw new cliCNErrXmlAdvCfg(m_cnErrCode);
                case cliCNErrCode.MN_ERR_PORT_ATTN_DISABLED: throw new cliCNErrPortAttn(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NODE_ATTN_DISABLED: throw new cliCNErrNodeAttn(m_cnErrCode);
                case cliCNErrCode.MN_ERR_USER_SETTINGS_NOT_FOUND: throw new cliCNErrNoSettings(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_INTERNAL: throw new cliCNErrCmdInternal(m_cnErrCode);



                // The command-rejection codes continue here after MN_ERR_CMD_INTERNAL above. Each
                // is matched individually to its own class, so code that treats them alike must
                // catch each class or a base type they share.
                case cliCNErrCode.MN_ERR_CMD_CMD_UNK: throw new cliCNErrCmdCmdUnk(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_ARGS: throw new cliCNErrCmdArgs(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_WR_FAIL: throw new cliCNErrCmdWrFail(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_EEHW: throw new cliCNErrCmdEeHw(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_ACCESS_LVL: throw new cliCNErrCmdAccessLvl(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_MV_FULL: throw new cliCNErrCmdMvFull(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_MV_SPEC: throw new cliCNErrCmdMvSpec(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_MV_ESTOPPED: throw new cliCNErrCmdMvEstopped(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_MV_RANGE: throw new cliCNErrCmdMvRange(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_MV_SHUTDOWN: throw new cliCNErrCmdMvShutdown(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_IEX_ERROR: throw new cliCNErrCmdIexError(m_cnErrCode);
                case cliCNErrCode.MN_ERR_CMD_MV_BLOCKED: throw new cliCNErrCmdMvBlocked(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NODE_IN_MOTION: throw new cliCNErrNodeInMotion(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NET_FRAG: throw new cliCNErrNetFrag(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NET_CHKSUM: throw new cliCNErrNetChksum(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NET_STRAY: throw new cliCNErrNetStray(m_cnErrCode);
                case cliCNErrCode.MN_ERR_NET_PORT_OVERRUN: throw new cliCNErrNetPortOverrun(m_cnErrCode);

                // The sixteen numbered offline codes, 00 through 15, each map to their own
                // numbered class. MN_ERR_OFFLINE without a suffix is handled separately above and
                // throws cliCNErrOffline.
                case cliCNErrCode.MN_ERR_OFFLINE_00: throw new cliCNErrOffline00(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_01: throw new cliCNErrOffline01(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_02: throw new cliCNErrOffline02(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_03: throw new cliCNErrOffline03(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_04: throw new cliCNErrOffline04(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_05: throw new cliCNErrOffline05(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_06: throw new cliCNErrOffline06(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_07: throw new cliCNErrOffline07(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_08: throw new cliCNErrOffline08(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_09: throw new cliCNErrOffline09(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_10: throw new cliCNErrOffline10(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_11: throw new cliCNErrOffline11(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_12: throw new cliCNErrOffline12(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_13: throw new cliCNErrOffline13(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_14: throw new cliCNErrOffline14(m_cnErrCode);
                case cliCNErrCode.MN_ERR_OFFLINE_15: throw new cliCNErrOffline15(m_cnErrCode);
                // MN_ERR_NET_ERR_END has no class of its own. The break leaves the switch, so the
                // code is thrown as a plain cnException by the statement after it.
                case cliCNErrCode.MN_ERR_NET_ERR_END: break;

                // The three _BASE codes also break rather than return, so passing any of them
                // still throws, as the generic cnException.
                case cliCNErrCode.MN_ERR_INIT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_PORT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_BAUD_FAILED_BASE: break;
                // Returning here skips the fallback throw below. A caller that wraps every status
                // in new cliExceptionForwarder(...) therefore gets an ordinary object for success
                // and an exception for everything else.
                case cliCNErrCode.MN_OK: return;
            }
            // Reached from the four break cases and from any value that matches no case, including
            // a cast value that is not a named member of cliCNErrCode. The generic exception is
            // still given the stored code.
            throw new cnException(m_cnErrCode);
        }

        /// <summary>
        /// Uses the same mapping as ThrowNewException, but each exception is built from the code
        /// and message arguments instead of the stored field. The switch still tests m_cnErrCode,
        /// so the chosen class depends on that field. The one constructor that calls this sets the
        /// field from the same errorCode just before the call, so the field and code agree.
        /// </summary>
        private void ThrowNewExceptionWithMessage(_cnErrCode code, string message)
        {
            // Switching on the stored cliCNErrCode lets this method share its case labels with
            // ThrowNewException. The code parameter is only forwarded into the exception that is
            // built.
            switch (m_cnErrCode)
            {
                // For example, with MN_ERR_FAIL stored and message "x", this throws
                // cliCNErrFail(code, "x"). Here code is the original _cnErrCode argument, not the
                // cliCNErrCode value held in the field.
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
                // As in ThrowNewException, the codes from MN_ERR_DICT_ERROR through
                // MN_ERR_USER_SETTINGS_NOT_FOUND map to classes whose names are shortened or
                // reworded from the code names.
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

                // Each numbered offline code keeps its own class here too. Catching
                // cliCNErrOffline covers MN_ERR_OFFLINE_05 only if cliCNErrOffline05 derives from
                // it.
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
                // This case and the three _BASE cases below break to the fallback, which throws
                // cnException with the same code and message. The text is kept even though these
                // codes have no dedicated class.
                case cliCNErrCode.MN_ERR_NET_ERR_END: break;

                case cliCNErrCode.MN_ERR_INIT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_PORT_FAILED_BASE: break;
                case cliCNErrCode.MN_ERR_BAUD_FAILED_BASE: break;
                // For success, nothing is thrown and the message argument is dropped, since no
                // object carries it onward.
                case cliCNErrCode.MN_OK: return;
            }
            // Fallback for the break cases and for any value with no case. Unlike the fallback in
            // ThrowNewException, it passes both the original code and the message to cnException.
            throw new cnException(code, message);
        }
        /// <summary>
        /// Used when a status arrives with text. The code is stored in its cliCNErrCode form and
        /// then thrown with the message attached, unless it is MN_OK.
        /// </summary>
        public cliExceptionForwarder(_cnErrCode errorCode, string errorMessage )
        {
            // This assignment must come before the next call, because ThrowNewExceptionWithMessage
            // picks its case from m_cnErrCode, not from its code parameter. With the two lines
            // swapped, the switch would run on the field's default value instead of errorCode.
            m_cnErrCode = (cliCNErrCode)errorCode;
            // errorCode is passed unchanged rather than m_cnErrCode. The exception therefore
            // receives the _cnErrCode form, while the case is chosen from the converted form.
            ThrowNewExceptionWithMessage(errorCode, errorMessage);
        }

        /// <summary>
        /// Takes a code that is already a cliCNErrCode, so no conversion is needed before the
        /// switch. With MN_OK the new object is returned; with any other value the constructor
        /// throws and no object is produced.
        /// </summary>
        public cliExceptionForwarder(cliCNErrCode errorCode)
        {
            m_cnErrCode = errorCode;
            // ThrowNewException reads the field set on the line above, so this call must stay
            // after that assignment.
            ThrowNewException();
        }

        /// <summary>
        /// Overload for a raw _cnErrCode without text. It converts the code once, stores it, and
        /// throws exactly as the cliCNErrCode overload does, with the typed exception built from
        /// the converted value.
        /// </summary>
        public cliExceptionForwarder(_cnErrCode errorCode)
        {
            m_cnErrCode = (cliCNErrCode)errorCode;
            // Because the throw happens inside the constructor, a caller's new
            // cliExceptionForwarder(code) expression is itself the throw site. Keeping the
            // resulting reference only makes sense after MN_OK.
            ThrowNewException();
        }
    }
    // ----- END EXCEPTION DEFINITIONS   -----
}
