/*
 * Port states returned by cliIPort.OpenState, numbered implicitly 0 to 5. OPENED_ONLINE, the last
 * at 5, is the state WaitForOnline waits for before the nodes can be used.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliPortOpenStates enumeration contains values that specify the state of the port.
    /// </summary>
    public enum cliPortOpenStates
    {
        UNKNOWN,            // can happen if port is closed
        CLOSED,             // cannot search
        FLASHING,           // ClearPath is in flashing mode. we cannot talk with this port
        PORT_UNAVAILABLE,   // someone has captured this port or its is not available! Retry after sleep(1000)
        OPENED_SEARCHING,   // we are checking net numbers
        OPENED_ONLINE       // we can talk and have builtup net#'s sorted list
    };
}
