/*
 * Tests single bits of the status, warning, shutdown and alert registers, where each enum member
 * gives a bit index.
 */
namespace Syraren.IoHub.EthernetComms;

public static class BitFieldHelper
{
    public static bool HasStatus(uint reg, MotorStatuswordBits status)
        => HasField(reg, (int)status);
    public static bool HasWarning(uint reg, MotorWarningBits warning)
        => HasField(reg, (int)warning);
    public static bool HasShutdown(uint reg, MotorShutdownBits shutdown)
        => HasField(reg, (int)shutdown);
    public static bool HasAlert(ushort reg, HubAlertBits alert)
        => HasField(reg, (int)alert);
    /// <summary>
    /// For example, reg 0x24 with index 2 masks with 4 and gets 4, so the result is true; index 0
    /// gets 0, so it is false.
    /// </summary>
    public static bool HasField(uint reg, int index)
        => ((long)reg & (1<<index)) > 0;
}
