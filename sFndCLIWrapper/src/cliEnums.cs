/*
 * Defines the numeric codes for an access mode, firmware feature milestones, parameter groups and
 * parameter type flags.
 */
namespace sFndCLIWrapper
{
    public enum ECatEeAccessModes
    {
        ECAT_EE_ACCESS_MODE_RESERVED,
        ECAT_EE_ACCESS_MODE_DIAG,
        ECAT_EE_ACCESS_MODE_ECAT
    }

    /// <summary>
    /// Values grow down the list, so milestones can be compared by order; AllVersions, at zero,
    /// lies below every other one.
    /// </summary>
    public enum Milestones
    {
        AllVersions = 0,
        HasLPB = 0x1001,
        HasIbPeak = 0x100a,
        HasAcPowerRegister = 0x1504,
        AcGreen = 0x1600,
        DualRMS = 0x1601,
        VBusAdjust = 0x1606,
        MinimumOperatingVolts = 0x1607,
        UserTempLimit = 0x1608,
        IndexAndIB = 0x1701,
        Version2R0 = 0x2000,
        EcFirmwareFunctional = 0x2100,
        EcFw_2_5_2 = 0x2502,
        EcFw_2_5_3 = 0x2503,
        EcFwProfiledModes = 0x2601,
        EcFw_2_6_7 = 0x2607
    }

    /// <summary>
    /// Group numbers run without gaps from Null at 0, and the four numbered motor groups take 20 to
    /// 23.
    /// </summary>
    public enum ParamGroups
    {
        Null = 0,
        DriveInfo = 1,
        MotorInfo = 2,
        TuningInfo = 3,
        FoldbackInfo = 4,
        SafetyInfo = 5,
        MiscellaneousInfo = 6,
        NonDisplay = 7,
        MonitorInfo = 8,
        SpecialFunctions = 9,
        LogicPowerBack = 10,
        FactorySettings = 11,
        MotionConstraints = 12,
        ConfigurationInfo = 13,
        IOInfo = 14,
        StatusInfo = 15,
        ModeInfo = 16,
        Homing = 17,
        CommutationInfo = 18,
        NetworkSettings = 19,
        Motor0Info = 20,
        Motor1Info = 21,
        Motor2Info = 22,
        Motor3Info = 23
    }

    /// <summary>
    /// Members from ReadOnly to Tune are single bits; the later members combine them. For example,
    /// Cfg 0x84 is NonVolatile 0x4 plus InNodeCfg 0x80.
    /// </summary>
    public enum ParamTypes
    {
        None = 0,
        ReadOnly = 1,
        Volatile = 2,
        NonVolatile = 4,
        RealTime = 8,
        ClearOnRead = 0x10,
        Ram = 0x20,
        Advanced = 0x40,
        InNodeCfg = 0x80,
        InMotorCfg = 0x100,
        InAllCfg = 0x200,
        InFactoryCfg = 0x400,
        ResetShutdownRisk = 0x800,
        MicroLoopCfg = 0x1000,
        Tune = 0x2000,
        /// <summary>
        /// VolatileRealTime is 10, the bits Volatile (2) and RealTime (8).
        /// </summary>
        VolatileRealTime = 10,
        ReadOnlyRealTime = 9,
        ReadOnlyRealTimeClear = 0x19,
        /// <summary>
        /// ReadWriteRealTime has the same value as RealTime, and NonVolatileReadWrite the same as
        /// NonVolatile, so each pair compares equal.
        /// </summary>
        ReadWriteRealTime = 8,
        ReadWriteRealTimeTune = 0x2008,
        RamRealTime = 0x28,
        NonVolatileReadWrite = 4,
        NonVolatileReadWriteAdvanced = 0x44,
        NonVolatileReadWriteRealTime = 12,
        Cfg = 0x84,
        CfgTune = 0x2084,
        CfgAdvanced = 0xc4,
        FactoryCfg = 0x484,
        FactoryCfgRealTime = 0x48c,
        Factory = 0x404,
        MicroLoopFactory = 0x1404,
        Motor = 0x1104,
        MotorReset = 0x1904,
        /// <summary>
        /// 0x1504 is NonVolatile 0x4, InMotorCfg 0x100, InFactoryCfg 0x400 and MicroLoopCfg 0x1000.
        /// </summary>
        FactoryMotor = 0x1504,
        All = 0x204,
        /// <summary>
        /// As a flag set, -1 has every bit on, so a bitwise test against Unknown matches every
        /// flag.
        /// </summary>
        Unknown = -1
    }
}
