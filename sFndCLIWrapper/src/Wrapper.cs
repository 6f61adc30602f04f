/*
 * Declares the public surface of a wrapper around a motion-control library. It has interfaces for
 * a system manager, its ports, the nodes on each port and each node's sub-objects, plus callback
 * delegates and the enums their members take. Objects are reached by navigation:
 * cliISystemManager.Ports(index) yields a cliIPort, cliIPort.Nodes(index) yields a cliINode, and
 * node properties expose sub-interfaces whose Node property leads back to the owning node.
 * Readable and writable settings are typed as cliIValue<T>, so registers, doubles and integers
 * share one get, set and refresh pattern. Most of these interfaces extend IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Byte-level channel: SendChar and SendChars push one byte or an array, and GetChar reads one
    /// byte. GetCharAvailable returns an int and SendCharAvailable a bool. The mode calls come in
    /// enter/exit pairs, and each returns a cliCNErrCode.
    /// </summary>
    public interface cliINetAccess
    {
        cliCNErrCode StartBootLoader();
        cliCNErrCode EnterBypassMode();
        cliCNErrCode ExitBypassMode();
        cliCNErrCode SendChar(byte theChar);
        cliCNErrCode SendChars(byte[] data);
        byte GetChar();
        int GetCharAvailable();
        /// <summary>
        /// MarshalAs U1 makes the bool cross the interop boundary as a single byte; the same
        /// attribute recurs on most bool returns and parameters below.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        bool SendCharAvailable();
        cliCNErrCode EnterSerialMode(int bitSpeed, int format);
        cliCNErrCode ExitSerialMode();
    };

    public interface cliINode : IDisposable
    {
        cliIPort Port { get; }
        cliIInfo Info { get; }
        cliIMotion Motion { get; }
        cliIStatus Status { get; }
        cliILimits Limits { get; }
        cliIOuts Outs { get; }
        cliISetup Setup { get; }
        cliINodeEx Ex { get; }
        cliINodeAdv Adv { get; }
        /// <summary>
        /// Each unit setting is a pair of overloads rather than a property: the no-argument form
        /// returns the current unit and the one-argument form sets it. EnableReq below follows the
        /// same pattern.
        /// </summary>
        cliNodeAccelerationUnits AccUnit();
        void AccUnit(cliNodeAccelerationUnits newUnits);
        cliNodeVelocityUnits VelUnit();
        void VelUnit(cliNodeVelocityUnits newUnits);
        cliNodeTorqueUnits TrqUnit();
        void TrqUnit(cliNodeTorqueUnits newUnits);
        cliNodeAccessInfo GetNodeAccessInfo();
        [return: MarshalAs(UnmanagedType.U1)]
        bool EnableReq();
        void EnableReq([MarshalAs(UnmanagedType.U1)] bool newState);
        /// <summary>
        /// The entry flag, timestamp and reason come back through ref parameters, so C# requires
        /// the caller to assign them before the call. The returned cliCNErrCode is separate from
        /// the pEntryExists flag.
        /// </summary>
        cliCNErrCode AlertLogGet([MarshalAs(UnmanagedType.U1)]bool restart, ref bool pEntryExists, ref UInt32 timestamp, ref Int32 reason);
        cliCNErrCode AlertLogClear();
        cliCNErrCode ResetNode();
        cliCNErrCode RestoreFactoryDefaults();
        cliCNErrCode RestoreTuningDefaults();
    };

    /// <summary>
    /// Besides the back reference to its node, this advanced view exposes the attention and
    /// motion-audit objects. The Node property lets code holding only a sub-object reach the owning
    /// node.
    /// </summary>
    public interface cliINodeAdv : IDisposable
    {
        cliIAttnNode Attn { get; }
        cliIMotionAudit MotionAudit { get; }
        cliINode Node { get; }
    };
    public interface cliINodeEx : IDisposable
    {
        cliINode Node { get; }
    };


    public interface cliIOuts : IDisposable
    {
        cliIValue<cliMNOutReg> User { get; }
        cliIValue<cliMNOutReg> Out { get; }
        cliINode Node { get; }
        [return: MarshalAs(UnmanagedType.U1)]
        bool EnableReq();
        void EnableReq([MarshalAs(UnmanagedType.U1)] bool newState);
    };

    /// <summary>
    /// Parameter metadata. UnitType gives a cliUnitTypes code, ScaleFromBase is a double factor,
    /// and BaseMinValue and BaseMaxValue sit alongside the UseBaseMinMax flag.
    /// </summary>
    public interface cliIParamInfo : IDisposable
    {
        String ParamKey { get; }
        UInt16 ParamNum { get; }
        cliUnitTypes UnitType { get; }
        double ScaleFromBase { get; }
        cliNodeAccessLevel WriteAccessLevel { get; }
        ParameterKeys Key { get; }
        ParamGroups ParamGroup { get; }
        ParamTypes ParamType { get; }
        uint Size { get; }
        bool NonVolatile { [return: MarshalAs(UnmanagedType.U1)] get; }
        cliParamValueTypes ParamValueType { get; }
        cliSignTypes SignExtend { get; }
        double BaseMinValue { get; }
        double BaseMaxValue { get; }
        bool UseBaseMinMax { [return: MarshalAs(UnmanagedType.U1)] get; }
        Milestones Milestone { get; }
    };

    /// <summary>
    /// NetNumber is an overloaded pair like the node unit calls: NetNumber(index) sets the value
    /// and NetNumber() reads it back.
    /// </summary>
    public interface cliIPort : IDisposable
    {
        cliINode Nodes(Int32 index);
        UInt16 NodeCount();
        cliIGrpShutdown GrpShutdown { get; }
        cliIBrakeControl BrakeControl { get; }
        cliIPortAdv Adv { get; }
        void RestartCold();
        void RestartWarm();
        cliPortOpenStates OpenState();
        [return: MarshalAs(UnmanagedType.U1)]
        bool WaitForOnline(Int32 timeoutMsec);
        void CommandTraceSave(String filePath);
        /// <summary>
        /// NodeStop takes a raw Int32, so a cliNodeStopCodes value must be cast explicitly; for
        /// example, (Int32)cliNodeStopCodes.STOP_TYPE_RAMP passes 1.
        /// </summary>
        void NodeStop(Int32 stopType);
        void NetNumber(UInt16 index);
        UInt16 NetNumber();
        cliNodeNetSource GetNetworkSource();
        /// <summary>
        /// RunCommand exchanges raw bytes as List&lt;Byte&gt; in both directions: the caller builds
        /// the command list and receives a byte list as the result.
        /// </summary>
        List<Byte> RunCommand(List<Byte> command);
    };

    public interface cliIPortAdv : IDisposable
    {
        cliIAttnPort Attn { get; }
        void TriggerMovesInGroup(UInt32 groupNumber);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetNextNetChange(ref UInt16 pNetChange);
        void SetBackgroundPolling([MarshalAs(UnmanagedType.U1)] bool enable);
    };

    public interface cliISetup : IDisposable
    {
        cliIValue<double> DelayToDisableMsecs { get; }
        cliISetupEx Ex { get; }
        cliINode Node { get; }
        void ConfigLoad(String filePath, [MarshalAs(UnmanagedType.U1)] bool doReset);
        void ConfigSave(String filePath);
        [return: MarshalAs(UnmanagedType.U1)]
        bool AccessLevelIsFull();
    };

    public interface cliISetupEx : IDisposable
    {
        cliIValue<double> NetWatchdogMsec { get; }
        cliIValue<cliMNAppConfigReg> App { get; }
        cliIValue<cliMNHwConfigReg> HW { get; }
        cliINode Node { get; }
    };

    /// <summary>
    /// Status is exposed as four cliMNStatusReg views (RT, Rise, Fall and Accum), while Warnings
    /// and Alerts share the cliAlertReg type. Each is wrapped in cliIValue, so it can be refreshed
    /// on its own.
    /// </summary>
    public interface cliIStatus : IDisposable
    {
        cliIValue<cliMNStatusReg> RT { get; }
        cliIValue<cliMNStatusReg> Rise { get; }
        cliIValue<cliMNStatusReg> Fall { get; }
        cliIValue<cliMNStatusReg> Accum { get; }
        cliIValue<cliAlertReg> Warnings { get; }
        cliIValue<cliAlertReg> Alerts { get; }
        cliIValue<double> RMSLevel { get; }
        cliIValue<double> Temperature { get; }
        cliIValue<cliMNPowerReg> Power { get; }
        cliIStatusAdv Adv { get; }
        cliINode Node { get; }
        void AlertsClear();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsReady();
        [return: MarshalAs(UnmanagedType.U1)]
        bool HadTorqueSaturation();
    };

    public interface cliIStatusAdv : IDisposable
    {
        cliIValue<Int32> CapturedHiResPosn { get; }
        cliIValue<Int32> CapturedPos { get; }
        cliINode Node { get; }
    };

    public interface cliISystemManager : IDisposable
    {
        /// <summary>
        /// FindComHubPorts returns void and takes a caller-supplied list, so any result has to come
        /// back through that list.
        /// </summary>
        void FindComHubPorts(List<String> comHubPorts);
        /// <summary>
        /// The two ComPortHub overloads name the port either by path string or by Int32 number, and
        /// each also takes a net number and a cliNetworkRates rate.
        /// </summary>
        void ComPortHub(UInt32 netNumber, String portPath, cliNetworkRates portRate);
        void ComPortHub(UInt32 netNumber, Int32 portNumber, cliNetworkRates portRate);
        /// <summary>
        /// PortSetup returns a raw _portSpec pointer, so callers need an unsafe context to use it.
        /// </summary>
        unsafe _portSpec* PortSetup(UInt32 netNumber);
        /// <summary>
        /// PortsOpen has Int32 and UInt32 overloads, so an int literal such as PortsOpen(1) binds
        /// to the Int32 form.
        /// </summary>
        void PortsOpen(Int32 portCount);
        void PortsOpen(UInt32 portCount);
        void PortsClose();
        void RestartCold();
        void RestartWarm();
        double TimeStampMsec();
        String TimeStampMsecStr();
        void Delay(UInt32 msec);
        cliIPort Ports(Int32 index);
        cliINode NodeGet(UInt16 theMultiAddr);
        [return: MarshalAs(UnmanagedType.U1)]
        bool UserSettingsXmlLoaded();
        /// <summary>
        /// All three handler setters take the plain delegate types, not the Wrapped variants.
        /// </summary>
        void ParamChangedHandler(cliParamChangedCallback theNewHandler);
        void NetworkChangedHandler(cliNetworkChangedCallback handler);
        void InvalidateCacheHandler(cliInvalidateCacheCallback handler);
    };

    /// <summary>
    /// Like the node calls, Value() reads and Value(T) writes, while AutoRefresh() reads the flag
    /// and AutoRefresh(bool) sets it. This interface does not extend IDisposable, and neither does
    /// cliINetAccess.
    /// </summary>
    public interface cliIValue<T>
    {
        T Value();
        void Value(T newValue);
        void Refresh();
        [return: MarshalAs(UnmanagedType.U1)]
        bool Exists();
        void AutoRefresh([MarshalAs(UnmanagedType.U1)] bool newState);
        [return: MarshalAs(UnmanagedType.U1)]
        bool AutoRefresh();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsVolatile();
    };

    /// <summary>
    /// Each callback comes as a plain delegate and a Wrapped one. For cache invalidation and
    /// network change the two have identical parameters. For attention and parameter change, the
    /// Wrapped form takes an unsafe pointer to a native struct instead of the managed type.
    /// </summary>
    public delegate void cliInvalidateCacheCallback(UInt16 cNum, UInt16 node);

    public delegate void cliInvalidateCacheCallbackWrapped(
        UInt16 cNum,
        UInt16 node
        );

    /// <summary>
    /// Stop styles 0 to 4 equal the low values of cliNodeStopCodes; for example,
    /// MG_STOP_STYLE_RAMP_AT_DECEL and STOP_TYPE_RAMP_AT_DECEL are both 4.
    /// </summary>
    public enum cliMGStopStyles
    {
        MG_STOP_STYLE_ABRUPT = 0,
        MG_STOP_STYLE_RAMP = 1,
        MG_STOP_STYLE_AFTER_CYCLE = 2,
        MG_STOP_STYLE_IGNORE = 3,
        MG_STOP_STYLE_RAMP_AT_DECEL = 4
    }

    public delegate void cliMNAttnCallback(cliMNAttnReqReg detected);

    /// <summary>
    /// Because the parameter is a pointer, this delegate can only be created or invoked in an
    /// unsafe context.
    /// </summary>
    public unsafe delegate void cliMNAttnCallbackWrapped(_mnAttnReqReg* detected);

    public delegate void cliNetworkChangedCallback(UInt16 address, UInt16 online);

    public delegate void cliNetworkChangedCallbackWrapped(UInt16 address, UInt16 online);

    /// <summary>
    /// Each value is 9600 times the multiplier in its name; for example, MN_BAUD_48X is 48 × 9600 =
    /// 460800 and MN_BAUD_108X is 108 × 9600 = 1036800.
    /// </summary>
    public enum cliNetworkRates
    {
        MN_BAUD_1X = 9600,
        MN_BAUD_12X = 115200,
        MN_BAUD_24X = 230400,
        MN_BAUD_48X = 460800,
        MN_BAUD_96X = 921600,
        MN_BAUD_108X = 1036800
    }

    public enum cliNodeAccelerationUnits
    {
        RPM_PER_SEC,
        COUNTS_PER_SEC2
    }

    /// <summary>
    /// Members take implicit values 0 to 3 in the listed order, from READ_ONLY up to FACTORY.
    /// </summary>
    public enum cliNodeAccessLevel
    {
        READ_ONLY,
        TUNE,
        FULL,
        FACTORY
    }

    public enum cliNodeNetSource
    {
        APP_NET,
        DIAG_NET,
        UNKNOWN_NET
    }

    /// <summary>
    /// Stop codes are built bitwise: the low bits repeat the five stop styles and higher bits are
    /// ORed on. For example, STOP_TYPE_ESTOP_DISABLE_RAMP is 0x80 | 0x10 | 0x01 = 0x91.
    /// </summary>
    public enum cliNodeStopCodes
    {
        STOP_TYPE_ABRUPT = 0,
        STOP_TYPE_RAMP = 0x1,
        STOP_TYPE_AFTER_CYCLE = 0x2,
        STOP_TYPE_IGNORE = 0x3,
        STOP_TYPE_RAMP_AT_DECEL = 0x4,
        STOP_TYPE_ESTOP_ABRUPT = 0x10,
        STOP_TYPE_ESTOP_RAMP = 0x11,
        STOP_TYPE_ESTOP_RAMP_AT_DECEL = 0x14,
        STOP_TYPE_QUIET = 0x40,
        STOP_TYPE_DISABLE_ABRUPT = 0x80,
        STOP_TYPE_DISABLE_RAMP = 0x81,
        STOP_TYPE_DISABLE_RAMP_AT_DECEL = 0x84,
        STOP_TYPE_ESTOP_DISABLE_RAMP = 0x91,
        /// <summary>
        /// Every clear code contains 0x08. STOP_TYPE_CLR_ALL is 0x08 | 0x10 | 0x20 | 0x40 | 0x80 =
        /// 0xF8, which is the union of the three single clear codes plus 0x40.
        /// </summary>
        STOP_TYPE_CLR_ESTOP = 0x18,
        STOP_TYPE_CLR_CTRLD = 0x28,
        STOP_TYPE_CLR_DISABLE = 0x88,
        STOP_TYPE_CLR_ALL = 0xF8
    }

    public enum cliNodeTorqueUnits
    {
        PCT_MAX,
        AMPS
    }

    public enum cliNodeVelocityUnits
    {
        RPM,
        COUNTS_PER_SEC
    }

    public delegate void cliParamChangedCallback(cliMNParamChg chgItem);

    public unsafe delegate void cliParamChangedCallbackWrapped(_mnParamChg* chgItem);

    /// <summary>
    /// Implicit values run from 0 to 7 in the listed order, and cliIParamInfo.ParamValueType
    /// reports one of them.
    /// </summary>
    public enum cliParamValueTypes
    {
        Double,
        Integer,
        UnsignedInteger,
        String,
        BitField,
        HardwareVersion,
        FirmwareVersion,
        ShipoutVersion
    }

    public enum cliPortOpenStates
    {
        UNKNOWN,
        CLOSED,
        FLASHING,
        PORT_UNAVAILABLE,
        OPENED_SEARCHING,
        OPENED_ONLINE
    }

    public enum cliSignTypes
    {
        Unsigned,
        Signed,
        PosOnly
    }

    /// <summary>
    /// Explicit values run from 0 to 8 with no gaps.
    /// </summary>
    public enum cliStimModes
    {
        STIM_OFF = 0,
        STIM_VEL = 1,
        STIM_TRQ = 2,
        STIM_POSN = 3,
        STIM_CAL = 4,
        STIM_MOVE_ONCE = 5,
        STIM_MOVE_RECP = 6,
        STIM_MOVE_REPEAT = 7,
        STIM_REF_MAX = 8
    }

    /// <summary>
    /// Unit codes are numbered explicitly from 0 to 46 without gaps, so each code from 0 to 46
    /// names exactly one member; cliIParamInfo.UnitType returns this type.
    /// </summary>
    public enum cliUnitTypes
    {
        NO_UNIT = 0, BIT_FIELD = 1, DX_TICK = 2, DX_INCH = 3, DX_MM = 4, DX_REV = 5, VOLT = 6, CURRENT = 7, TIME_S = 8, TIME_MSEC = 9, TIME_USEC = 10, TIME_SAMPLE = 11, VEL_TICK_MSEC = 12, VEL_TICK_MSEC2 = 13, VEL_TICK_SAMPLE = 14, VEL_TICK_SAMPLE2 = 15, VEL_STEPS_S = 16, VEL_STEPS_MS = 17, VEL_RPM = 18, VEL_RPS = 19, VEL_IPS = 20, VEL_MMPS = 21, STRING8 = 22, OSTRING = 23, FW_VERS = 24, HW_VERS = 25, DEV_ID = 26, IOC_HZ = 27, UNIT_HZ = 28, DEG_C = 29, VOLTS_PER_KRPM = 30, HOURS = 31, STRING = 32, DEGREES = 33, VEL_TICKS_S = 34, VEL_TICKS_S2 = 35, PERCENT_MAX = 36, TIME_MIN = 37, TORQUE_LIMIT = 38, OHM = 39, SHIPOUT_VERS = 40, CURRENT_2 = 41, JERK = 42, PCNT_TRQ_LIM = 43, VPEAK_PER_KRPM = 44, CNTS_PER_REV = 45, PCNT_SHUTDOWN = 46
    }
}
