/*
 * Holds the protocol's attribute names as text fields, grouped by topic: identity, TCP,
 * encapsulation, Ethernet interface, I/O, board warnings and voltages, motor command, status and
 * parameter access, limit and sensor inputs, and the external encoder. Callers use these fields
 * instead of repeating the strings, so each text must match the name it is compared against
 * exactly, including case, spacing and the unit in brackets.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol;

public static class AttributeNames
{
    /// <summary>
    /// The fields are static readonly, not const, so they can't serve as switch case labels or
    /// attribute arguments; compare them with equality instead.
    /// </summary>
    public static readonly string VendorNum = "Vendor Number";
    public static readonly string DeviceType = "Device Type";
    public static readonly string ProductCodeNum = "Product Code Number";
    public static readonly string ProductRevision = "Product Revision";
    public static readonly string IdentityStatus = "Status";
    public static readonly string SerialNum = "Serial Number";
    public static readonly string ProductName = "Product Name";
    
    /// <summary>
    /// IdentityStatus and TcpStatus hold the same text, Status, so the string alone can't tell them
    /// apart. The owning object has to come from context.
    /// </summary>
    public static readonly string TcpStatus = "Status";
    public static readonly string ConfigCapability = "Configuration Capability";
    public static readonly string ConfigControl = "Configuration Control";
    
    public static readonly string EncapInactiveTimeout = "Encapsulation Inactivity Timeout";
    
    public static readonly string InterfaceSpeed = "Interface Speed";
    public static readonly string InterfaceFlags = "Interface Flags";
    
    public static readonly string IoMode = "I/O Mode";
    public static readonly string 
        DigitalInVal = "Digital Input Value";
    public static readonly string 
        DigitalOutVal = "Digital Output Value";
    public static readonly string PwmDuty = "PWM Duty";
    public static readonly string PwmCarrier = "PWM Carrier Selection";
    public static readonly string AnalogInVal = "Analog Input Value";
    
    /// <summary>
    /// The unit is part of the name text: a value under this name is in milliseconds, the analog
    /// output in uA and the digilog thresholds in mV.
    /// </summary>
    public static readonly string InputFilter = "Input Filter (ms)";
    public static readonly string AnalogOutVal = "Analog Output Value (uA)";
    public static readonly string DigilogThreshHigh = "Digilog High Threshold (mV)";
    public static readonly string DigilogThreshLow = "Digilog Low Threshold (mV)";
    
    public static readonly string Warnings = "Warnings";
    public static readonly string ResetWarnings = "Reset Warnings";
    
    public static readonly string AuxVoltage = "Auxiliary Voltage Level (mV)";
    public static readonly string SupplyVoltage = "Supply Voltage (mV)";
    public static readonly string MotorLinkTimeout = "Motor Link Timeout (ms)";
    public static readonly string SaveToHubNvm = "Save To Hub NVM";
    
    public static readonly string OverloadedOuts = "Overloaded Outputs";
    public static readonly string AnalogOutOvervolt = "Analog Outputs Overvoltage";
    
    /// <summary>
    /// Controlword and Statusword equal the texts in SectionNames, so the same string can name
    /// either an attribute or a section.
    /// </summary>
    public static readonly string Controlword = "Controlword";
    public static readonly string Statusword = "Statusword";
    public static readonly string ShutdownCode = "Shutdown Code";
    public static readonly string WarningCode = "Warning Code";
    public static readonly string ShutdownHist = "Shutdown History";
    public static readonly string WarningHist = "Warning History";
    public static readonly string ResetDrive = "Reset Drive";
    
    public static readonly string StartMoveNum = "Start Move Number";
    /// <summary>
    /// Each Ack name pairs with the command name before it. The same holds for MoveType and, at the
    /// end, AddToPosn.
    /// </summary>
    public static readonly string StartMoveNumAck = "Start Move Number Ack";
    public static readonly string MoveType = "Move Type";
    public static readonly string MoveTypeAck = "Move Type Ack";
    public static readonly string NewTargetPosn = "New Target Position";
    public static readonly string NewTargetVel = "New Target Velocity";
    public static readonly string NewTargetTrq = "New Target Torque";
    
    public static readonly string NewProfileAccel = "New Profile Acceleration";
    public static readonly string NewProfileDecel = "New Profile Deceleration";
    public static readonly string NewTorqueSlope = "New Torque Slope";
    
    public static readonly string FollowMasterAxis = "Following Master Axis";
    /// <summary>
    /// FollowRatioMult and FollowRatioDiv carry the texts Numerator and Denominator; the field
    /// names differ from their values.
    /// </summary>
    public static readonly string FollowRatioMult = "Following Ratio Numerator";
    public static readonly string FollowRatioDiv = "Following Ratio Denominator";
    public static readonly string FollowClutchAccel = "Following Clutch Acceleration";
    public static readonly string NewPresetMoveNum = "New Preset Move Number";
    
    public static readonly string OverspeedLimit = "Overspeed Limit";
    public static readonly string OverspeedTimeout = "Overspeed Timeout";
    
    /// <summary>
    /// The current target and actual values each come as a position, velocity and torque triple,
    /// with the same texts as the target and actual sections in SectionNames.
    /// </summary>
    public static readonly string CurrentTargetPosn = "Current Target Position";
    public static readonly string CurrentTargetVel = "Current Target Velocity";
    public static readonly string CurrentTargetTrq = "Current Target Torque";
    
    public static readonly string PosnActualVal = "Position Actual Value";
    public static readonly string VelActualVal = "Velocity Actual Value";
    public static readonly string TorqueActualVal = "Torque Actual Value";
    
    public static readonly string ReadParamNum = "Read Parameter Number";
    public static readonly string ReadParamVal = "Read Parameter Value";
    public static readonly string WriteParamNum = "Write Parameter Number";
    public static readonly string WriteParamVal = "Write Parameter Value";
    
    public static readonly string SoftLimPosn1 = "Soft Limit Position 1";
    public static readonly string SoftLimPosn2 = "Soft Limit Position 2";
    
    /// <summary>
    /// Each switch, sensor and capture input, and the brake output, has a Polarity partner with the
    /// same prefix.
    /// </summary>
    public static readonly string LimSwitchPosInput = "Positive Limit Switch Input";
    public static readonly string LimSwitchPosPolarity = "Positive Limit Switch Polarity";
    public static readonly string LimSwitchNegInput = "Negative Limit Switch Input";
    public static readonly string LimSwitchNegPolarity = "Negative Limit Switch Polarity";
    public static readonly string HomeSensorInput = "Home Sensor Input";
    public static readonly string HomeSensorPolarity = "Home Sensor Polarity";
    public static readonly string StopSensorInput = "Stop Sensor Input";
    public static readonly string StopSensorPolarity = "Stop Sensor Polarity";
    public static readonly 
        string PositionCaptureInput = "Position Capture Input";
    public static readonly 
        string PositionCapturePolarity = "Position Capture Polarity";
    public static readonly string BrakeOutput = "Brake Output";
    public static readonly string BrakeOutputPolarity = "Brake Output Polarity";
    
    public static readonly string EncoderPosn = "Encoder Position";
    public static readonly 
        string DirCountToggle = "Direction Counting Toggle";
    public static readonly string EncoderVel = "Encoder Velocity";
    public static readonly string VelocityRes = "Velocity Resolution";
    
    public static readonly string WarningFlag = "Warning Flag";
    public static readonly 
        string LastEncoderIdxPosn = "Last Encoder Index Position";
    public static readonly string IndexActiveLevel = "Index Active Level";
    public static readonly string AddToPosn = "Add To Position";
    public static readonly string AddToPosnAck = "Add To Position Ack";
}
