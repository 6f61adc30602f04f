namespace sFndCLIWrapper
{
    ///---------------------------------------------------------------------------
    /// <summary>
    /// A delegate type for hooking up notification of attention changes. 
    /// </summary>
    /// <param name="detected">
    /// cliMNAttnReqReg containing state of attention.
    /// </param>
    public delegate void cliMNAttnCallback(cliMNAttnReqReg detected);

    /// <summary>
    /// A function type for wrapping attention change notifications into a format that 
    /// internal CPP/CLI code can hook up to ClearPathSC.
    /// </summary>
    /// <param name="detected">
    /// cliMNAttnReqReg containing state of attention.
    /// </param>
    unsafe public delegate void cliMNAttnCallbackWrapped(_mnAttnReqReg* detected);
}
