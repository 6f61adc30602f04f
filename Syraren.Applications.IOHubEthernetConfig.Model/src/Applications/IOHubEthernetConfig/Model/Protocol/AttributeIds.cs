/*
 * Attribute numbers for each object class the tool addresses, with one nested enum per class. A
 * request combines a ClassIds value with an attribute from the matching enum here. The numbers
 * have to match the device, and gaps mean those numbers are skipped, so entries keep their values
 * rather than being renumbered to close a gap.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol;

public static class AttributeIds
{
    public enum BoardObject
    {
        Warnings = 0x01,
        ResetWarnings = 0x02,
        AuxVoltage = 0x03,
        SupplyVoltage = 0x04,
        MotorLinkTimeout = 0x05,
        SaveToHubNvm = 0x06,
        OverloadedOuts = 0x07,
        AnalogOutOvervolt = 0x08,
        HubFilename = 0x09,
        UserId = 0x0a
    }

    public enum ExternalEncoderObject
    {
        EncoderPosn = 0x01,
        DirCountToggle = 0x02,
        EncoderVel = 0x03,
        VelocityRes = 0x04,
        WarningFlag = 0x05,
        LastEncoderIdxPosn = 0x06,
        IndexActiveLevel = 0x07,

        /// <summary>
        /// Add the given value to the encoder's position to shift the encoder's position. This is a <see cref="Int32"/>
        /// </summary>
        AddToPosn = 0x08,

        /// <summary>
        /// Read (or poll) this to detect when the requested offset has been added. This is a <see cref="UInt32"/>
        /// Polling should wait until this value matches the requested serial number
        /// to distinguish between requests
        /// </summary>
        AddToPosnAck = 0x09
    }

    public enum Identity
    {
        VendorNum = 0x01,
        DeviceType = 0x02,
        ProductCodeNum = 0x03,
        ProductRevision = 0x04,
        IdentityStatus = 0x05,
        SerialNum = 0x06,
        ProductName = 0x07
    }

    public enum IoObject
    {
        IoMode = 0x01,
        DigitalInVal = 0x02,
        /// <summary>
        /// DigitalOutVal is 0x04; no IoObject attribute here uses 0x03.
        /// </summary>
        DigitalOutVal = 0x04,
        PwmDuty = 0x05,
        PwmCarrier = 0x06,
        AnalogInVal = 0x07,
        InputFilter = 0x08,
        AnalogOutVal = 0x09,
        DigilogThreshHigh = 0x0a,
        DigilogThreshLow = 0x0b
    }

    public enum LinkObject
    {
        InterfaceSpeed = 0x01,
        InterfaceFlags = 0x02
    }

    public enum MotorObject
    {
        Controlword = 0x01,
        Statusword = 0x02,
        ShutdownCode = 0x03,
        WarningCode = 0x04,
        ShutdownHist = 0x05,
        WarningHist = 0x06,
        ResetDrive = 0x07,
        /// <summary>
        /// Numbering jumps from 0x07 to 0x0a and later to 0x1e, 0x32, 0x3c and 0x46, so values
        /// cannot be derived from position.
        /// </summary>
        StartMoveNum = 0x0a,
        StartMoveNumAck = 0x0b,
        MoveType = 0x0c,
        MoveTypeAck = 0x0d,
        NewTargetPosn = 0x0e,
        NewTargetVel = 0x0f,
        NewTargetTrq = 0x10,
        NewProfileAccel = 0x11,
        NewProfileDecel = 0x12,
        NewTorqueSlope = 0x13,
        FollowMasterAxis = 0x14,
        FollowRatioMult = 0x15,
        FollowRatioDiv = 0x16,
        FollowClutchAccel = 0x17,
        CurrentTargetPosn = 0x1e,
        CurrentTargetVel = 0x1f,
        CurrentTargetTrq = 0x20,
        PosnActualVal = 0x21,
        VelActualVal = 0x22,
        TorqueActualVal = 0x23,
        ReadParamNum = 0x32,
        ReadParamVal = 0x33,
        WriteParamNum = 0x34,
        WriteParamVal = 0x35,
        SoftLimPosn1 = 0x3c,
        SoftLimPosn2 = 0x3d,
        LimSwitchPosInput = 0x3e,
        LimSwitchPosPolarity = 0x3f,
        LimSwitchNegInput = 0x40,
        LimSwitchNegPolarity = 0x41,
        HomeSensorInput = 0x46,
        HomeSensorPolarity = 0x47,
        StopSensorInput = 0x48,
        StopSensorPolarity = 0x49,
        PositionCaptureInput = 0x4A,
        PositionCapturePolarity = 0x4B,
        BrakeOutput = 0x4C,
        BrakeOutputPolarity = 0x4D
    }

    public enum TCPObject
    {
        TcpStatus = 0x01,
        ConfigCapability = 0x02,
        ConfigControl = 0x03,
        EncapInactiveTimeout = 0x04,
        InterfaceConfiguration = 0x05,
        /// <summary>
        /// One attribute holding address, mask and gateway together; the InterfaceConfiguration
        /// field enum gives their byte offsets within it.
        /// </summary>
        HostName = 0x06,
        EncapsulationInactivityTimeout = 0x0D
    }
}
