/*
 * Defines CommandKey, the keys a command factory takes to hand out node commands.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This is a list of all supported node commands that have special behavior in the socket layer and therefore may have varying responses. Rather than autogenerate
    /// this list from the node commands, we should only use this when there is an expectation that a command will have varying responses.
    /// <br/>
    /// This is also a catch all for any other node commands we need created for some reason. The key must be globally unique.
    /// <br/>
    /// Unsupported commands are included to guarantee uniqueness of SysNodeCommand id AND to keep consitency between socket and network layers.
    /// </summary>
    public enum CommandKey
    {
        /// <summary>
        /// Every member has an explicit number, 0 to 23 with no gaps, so reordering members keeps
        /// their values. A new key needs a number not already used.
        /// </summary>
        JogStart = 0,
        JogStop = 1,
        AlertsClear = 2,
        StopStatusClear = 3,
        ExceptionsClear = 4,
        ExceptionHistoryClear = 5,
        EStop = 6,
        EnableRequestToggle = 7,
        EnableRequestSet = 8,
        EnableRequestClear = 9,
        CmdTool = 10,
        PositionZero = 11,
        ResetRmsPeak = 12,
        RestoreFactoryDefaults = 13,
        RestoreTuningDefaults = 14,
        NodeStop = 15,
        AddToPosition = 16,
        AbsolutePositionMove = 17,
        RelativePositionMove = 18,
        SyncPosition = 19,
        SetAsHome = 20,
        ReadEeprom = 21,
        WriteEeprom = 22,
        /// <summary>
        /// 23 is the highest value so far, so the next new key would take 24.
        /// </summary>
        SetRuntimeFlags = 23,
        CK_IPHUB_KEEPALIVE = 24,
        HANDLE_CLFS_FILE = 25,
        QUEUE_CLEARING_MOUVEMENT = 26,
    }
}
