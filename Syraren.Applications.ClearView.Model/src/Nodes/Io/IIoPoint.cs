/*
 * Names the I/O points a node can have, lists the uses a point can be configured for, and defines
 * the contract for one point. Apart from its name, a point exposes five settable values:
 * configuration, value, supporting parameter, and low and high digilog thresholds. Each has a
 * write-access flag, and weak events report changes both to the value and to its write access.
 * Separate flags, also with change events, show whether the point is overloaded and whether it has
 * a supporting parameter.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Brakes take 0 and 1, and general pins take 100 to 112, so a name's group can be read from
    /// its number. 0 or 1 is a brake, 100 and above is a pin, and Io&lt;n&gt; is 100 + n; for
    /// example, Io7 is 107.
    /// </summary>
    public enum IoPointName
    {
        /// <summary>
        /// -1 lies outside both ranges, so it cannot collide with a real point.
        /// </summary>
        Unknown = -1,
        Brake0  = 0,
        Brake1  = 1,
        Io0     = 100,
        Io1     = 101,
        Io2     = 102,
        Io3     = 103,
        Io4     = 104,
        Io5     = 105,
        Io6     = 106,
        Io7     = 107,
        Io8     = 108,
        Io9     = 109,
        Io10    = 110,
        Io11    = 111,
        /// <summary>
        /// Io12 is 112, the highest name; another pin would take 113 to keep the 100 + n numbering.
        /// </summary>
        Io12    = 112,
    }

    /// <summary>
    /// Point uses follow the same split as the names. Brake and GPO are 0 and 1, the pin modes run
    /// from 100 (NpnDigitalIn) to 109 (HBridge) with no gaps, and Unknown is again -1.
    /// </summary>
    public enum IoPointConfig
    {
        Unknown                     = -1,
        Brake                       = 0,
        GPO                         = 1,                    
        NpnDigitalIn                = 100,               
        PnpDigitalIn                = 101,               
        PushPullDigitalOut          = 102,              
        OpenDigitalOut              = 103,                 
        PushPullPwmDigitalOut       = 104,          
        OpenPwmDigitalOut           = 105,             
        AnalogIn                    = 106,                
        AnalogOut                   = 107,                
        IoLink                      = 108,                  
        HBridge                     = 109,
        DigitalIn                   = 110,
        DigitalInInvert             = 111,
        DigitalOut                  = 112,
        DigitalOutInvert            = 113
    }

    /// <summary>
    /// Contract for one I/O point. The four numeric settings are uint, but the two digilog
    /// threshold change events are typed ValueChangedEventArgs&lt;byte[]&gt;, so their handlers
    /// receive byte arrays instead of the uint the property holds. SupportsConfig tells whether a
    /// given IoPointConfig applies to this point, and ConfigWriteAccess tells whether Config may be
    /// set at all.
    /// </summary>
    public interface IIoPoint : IDisposable
    {
        /// <summary>
        /// Name has no setter, so through this contract callers can change a point's use via Config
        /// but not which point it is.
        /// </summary>
        IoPointName Name { get; }

        /// <summary>
        /// Determines if this point supports a certain config.
        /// </summary>
        public bool SupportsConfig(IoPointConfig config);

        /// <summary>
        /// Determines if the Config value can be written to in the Io Point.
        /// </summary>
        bool ConfigWriteAccess { get; }

        /// <summary>
        /// Indicates the Write Access in config has changed.
        /// </summary>
        IWeakEvent<EventArgs> ConfigWriteAccessChanged { get; }

        /// <summary>
        /// Configures the use case of the io point for the Drive (i.e. Brake, GPO, digital input, etc)
        /// </summary>
        IoPointConfig Config { get; set; }

        /// <summary>
        /// Indicates the Config of the points has changed (i.e. The pin is now being used for a brake instead of the GPO)
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<IoPointConfig>> ConfigChanged { get; }

        /// <summary>
        /// Determines if the Value can be written to in the Io Point.
        /// </summary>
        bool ValueWriteAccess { get; }

        /// <summary>
        /// Indicates the Write Access in value has changed.
        /// </summary>
        IWeakEvent<EventArgs> ValueWriteAccessChanged { get; }

        /// <summary>
        /// Sets the value.
        /// </summary>
        uint Value { get; set; }

        /// <summary>
        /// Indicates the value has changed.
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged { get; }

        /// <summary>
        /// Determines if the IO point has been overloaded
        /// </summary>
        bool Overloaded { get; }

        /// <summary>
        /// Indicates the overloaded state changed.
        /// </summary>
        IWeakEvent<EventArgs> OverloadedChanged { get; }

        /// <summary>
        /// Determines if the point has a supporting IO param for it's functionality.
        /// </summary>
        bool HasSupportingParam { get; }

        /// <summary>
        /// Indicates the supporting param availablity has changed.
        /// </summary>
        IWeakEvent<EventArgs> HasSupportingParamChanged { get; }

        /// <summary>
        /// Determines if the Supporting Param value can be written to for the IO Point.
        /// </summary>
        bool SupportingParamWriteAccess { get; }

        /// <summary>
        /// Indicates the Write Access in supporting param has changed.
        /// </summary>
        IWeakEvent<EventArgs> SupportingParamWriteAccessChanged { get; }

        /// <summary>
        /// Configures the associated Param for the Io Point.
        /// These are for functionalities like putting on a brake delay,
        /// pwm duty cycle rate, etc, depending on the configured Io point type.
        /// </summary>
        uint SupportingParam { get; set; }

        /// <summary>
        /// Indicates the supporting param has changed (i.e the PWM duty cycle or brake delay, etc).
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<uint>> SupportingParamChanged { get; }

        /// <summary>
        /// Determines if the Digilog Low Threshold value can be written to for the IO Point.
        /// </summary>
        bool DigiLogLowWriteAccess { get; }

        /// <summary>
        /// Indicates the Write Access in supporting Low param has changed.
        /// </summary>
        IWeakEvent<EventArgs> DigiLogLowWriteAccessChanged { get; }

        /// <summary>
        /// The IO point's low digilog threshold value to be reached.
        /// </summary>
        uint DigiLogLowThresh { get; set; }

        /// <summary>
        /// Indicates the low digilog threshold has changed.
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<byte[]>> DigiLogLowThreshChanged { get; }

        /// <summary>
        /// Determines if the Digilog High Threshold value can be written to for the IO Point.
        /// </summary>
        bool DigiLogHighWriteAccess { get; }

        /// <summary>
        /// Indicates the Write Access in supporting High param has changed.
        /// </summary>
        IWeakEvent<EventArgs> DigiLogHighWriteAccessChanged { get; }

        /// <summary>
        /// The IO point's high digilog threshold value to be reached.
        /// </summary>
        uint DigiLogHighThresh { get; set; }

        /// <summary>
        /// Indicates the high digilog threshold has changed.
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<byte[]>> DigiLogHighThreshChanged { get; }
    }
}
