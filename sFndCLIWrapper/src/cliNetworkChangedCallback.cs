using System;

namespace sFndCLIWrapper
{
    ///---------------------------------------------------------------------------
    /// <summary>
    /// A delegate type for hooking up notifications upon network change. 
    /// </summary>
    /// <param name="address">
    /// ClearPath network address.
    /// </param>
    /// <param name="online">
    /// Bit mapped flags indicating the online state of network address.
    /// </param>
    public delegate void cliNetworkChangedCallback(UInt16 address, UInt16 online);

    /// <summary>
    /// A function type for wrapping network change notifications.
    /// </summary>
    /// <param name="address">
    /// ClearPath network address.
    /// </param>
    /// <param name="online">
    /// Bit mapped flags indicating the online state of network address.
    /// </param>
    public delegate void cliNetworkChangedCallbackWrapped(UInt16 address, UInt16 online);
}
