/*
 * Bit indexes, not masks, into the hub alert word; bit 3 has no member, so ConfigLoadRequired is
 * bit 5.
 */
namespace Syraren.IoHub.EthernetComms;

public enum HubAlertBits
{
    UnitRequiresRepair = 0,
    FwProblemNeedsReset,
    FwProblemNeedsClear,
    InvalidMotorConnectorUsed = 4,
    ConfigLoadRequired,
    EncoderNoise,
    ADCOvervolatge,
    EncoderConnectorOverloaded,
    OutputOverloaded,
    VSupplyVoltsTooLow,
    VSupplyVoltsTooHigh
}
