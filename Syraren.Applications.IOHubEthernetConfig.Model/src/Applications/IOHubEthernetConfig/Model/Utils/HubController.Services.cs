/*
 * The hub's own CIP service codes, sent with EEIPClient.RunService to the Identity object, and the
 * shortest LED blink period the hub accepts. The codes sit in the vendor-specific service range.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils;

/// <summary>Carries one configuration message; the reply's first byte reports the result.</summary>
public enum MotorParameterService : byte
{
    SetParameter = 0x4B,
}

/// <summary>Blinks the hub's LEDs with the period (ms) given as the single data byte.</summary>
public enum MotorAssemblyService : byte
{
    BlinkLeds = 0x4C,
}

public enum MotorOutputService
{
    MinLedCycleTimeMs = 50,
}
