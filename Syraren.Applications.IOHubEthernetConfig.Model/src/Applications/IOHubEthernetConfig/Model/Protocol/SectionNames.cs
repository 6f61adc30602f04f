/*
 * Names the sections of the motor and I/O data. Most are fixed labels, and three are format
 * templates with a {0} slot for a channel number. Motor0 to Motor3 name four motor sections. The
 * rest cover command fields, status registers, actual and target values, parameter access,
 * acknowledgements and I/O values.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol;

public static class SectionNames
{
    public static readonly string Motor0 = "Motor0";
    public static readonly string Motor1 = "Motor1";
    public static readonly string Motor2 = "Motor2";
    public static readonly string Motor3 = "Motor3";
    
    public static readonly string Controlword = "Controlword";
    public static readonly string MotionParam1 = "Motion Parameter 1";
    public static readonly string MotionParam2 = "Motion Parameter 2";
    public static readonly string MotionParam3 = "Motion Parameter 3";
    public static readonly string MotionParam4 = "Motion Parameter 4";
    public static readonly string MoveType = "Move Type";
    public static readonly string StartMoveNumber = "Start Move Number";
    public static readonly string ReadParamNum = "Read Parameter Number";
    /// <summary>
    /// The HIDE prefix is part of the text, so these never equal ReadParamNum or WriteParamNum.
    /// </summary>
    public static readonly 
        string HiddenReadParamNum = "HIDE Read Parameter Number";
    public static readonly string WriteParamNum = "Write Parameter Number";
    public static readonly 
        string HiddenWriteParamNum = "HIDE Write Parameter Number";
    public static readonly string WriteParamVal = "Write Parameter Value";
    
    public static readonly string Statusword = "Statusword";
    public static readonly string ShutdownReg = "Shutdown Register";
    public static readonly string WarningReg = "Warning Register";
    public static readonly string AlertReg = "Alert Register";
    
    /// <summary>
    /// These texts equal AttributeNames.PosnActualVal and its siblings, and the target group equals
    /// CurrentTargetPosn and its siblings.
    /// </summary>
    public static readonly string PositionActual = "Position Actual Value";
    public static readonly string VelocityActual = "Velocity Actual Value";
    public static readonly string TorqueActual = "Torque Actual Value";
    
    public static readonly string PositionTarget = "Current Target Position";
    public static readonly string VelocityTarget = "Current Target Velocity";
    public static readonly string TorqueTarget = "Current Target Torque";
    
    public static readonly string ParamNum = "Parameter Number";
    public static readonly string ParamVal = "Parameter Value";
    
    public static readonly string MoveTypeAck = "Move Type Ack";
    public static readonly string StartMoveNumAck = "Start Move Number Ack";
    
    public static readonly 
        string EffectiveEncoderDensity = "Effective Encoder Density";
    
    public static readonly string IoControl = "I/O Control";
    public static readonly string DigitalOut = "Digital Output Value";
    public static readonly string AnalogOut = "Analog Output Value";
    /// <summary>
    /// Fill with string.Format: string.Format(PwmPulseTemplate, 2) gives PWM 2 Pulse Width.
    /// </summary>
    public static readonly string 
        PwmPulseTemplate = "PWM {0} Pulse Width";

    public static readonly string DigitalIn = "Digital Input Value";
    public static readonly string IoConfigs = "I/O Configurations";
    /// <summary>
    /// string.Format(IoConfigTemplate, 3) gives IO 3 Config.
    /// </summary>
    public static readonly string IoConfigTemplate = "IO {0} Config";
    
    public static readonly string AnalogIn = "Analog Input Values";
    /// <summary>
    /// The unit is written as lowercase mv here, unlike the mV in AttributeNames, so match this
    /// text exactly.
    /// </summary>
    public static readonly string AnalogInTemplate = "Analog In {0} (mv)";
}
