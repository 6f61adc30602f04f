/*
 * Values of node register fields that the model compares against: operating and motor modes,
 * alert bit, shutdown reason and state. Each enumeration holds only the values
 * the model names; the wrapper itself reads none of them. cliReturnCodes and the
 * configuration setup parameter list are named by the model but hold no values it uses.
 */
namespace sFndCLIWrapper
{
    /// <summary>Motor mode field values.</summary>
    public enum cliMotorModes
    {
        Disabled = 0,
    }

    /// <summary>Operating mode requests.</summary>
    public enum cliMotorOpModes
    {
        opmAUTOTUNE = 0,
    }

    /// <summary>Alert register bits.</summary>
    public enum cliAlert
    {
        UmlSummary = 0,
    }

    /// <summary>Status register field values.</summary>
    public static class cliStat
    {
        /// <summary>Reasons for a shutdown disable: the shutdown state field's last stage, reached whatever the reason.</summary>
        public enum _ivShutdownDisableReason
        {
            IV_SHUTDOWN_DISABLE_REASON_ANY = 3,
        }
    }

    /// <summary>
    /// Shutdown state field values of the motor status (the two-bit field counts the shutdown
    /// stages idle 0, delay 1, ramp 2 and stopped 3; a fault shutdown ends in the last).
    /// </summary>
    public enum cliMotorStatusOperationShutdownState
    {
        Fault = 3,
    }

    /// <summary>Return codes of the I/O calls.</summary>
    public enum cliReturnCodes
    {
    }

    /// <summary>Configuration setup information of a node.</summary>
    public interface cliINodeConfigSetupInfo
    {
        /// <summary>The node's setup parameters.</summary>
        enum _nodeParam
        {
        }
    }
}
