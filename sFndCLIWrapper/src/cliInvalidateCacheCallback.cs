using System;

namespace sFndCLIWrapper
{
    ///---------------------------------------------------------------------------
    /// <summary>
    /// A delegate type for hooking up notifications upon cache invalidation. 
    /// </summary>
    /// <param name="cNum">
    /// ClearPath cliPort's managed port number.
    /// </param>
    /// <param name="node">
    /// ClearPath cliINode's multi-drop address.
    /// </param>
    public delegate void cliInvalidateCacheCallback(UInt16 cNum, UInt16 node);

    /// <summary>
    /// A function type for wrapping cache invalidation notifications.
    /// </summary>
    /// <param name="cNum">
    /// ClearPath cliPort's managed port number.
    /// </param>
    /// <param name="node">
    /// ClearPath cliINode's multi-drop address.
    /// </param>
    public delegate void cliInvalidateCacheCallbackWrapped(UInt16 cNum, UInt16 node);
}
