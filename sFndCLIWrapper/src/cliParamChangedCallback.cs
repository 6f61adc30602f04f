namespace sFndCLIWrapper
{
    ///---------------------------------------------------------------------------
    /// <summary>
    /// A delegate type for hooking up notification of parameter changes. 
    /// </summary>
    /// <param name="chgItem">
    /// cliMNParamChg containing address and key from remote parameter change.
    /// </param>
    public delegate void cliParamChangedCallback(cliMNParamChg chgItem);

    /// <summary>
    /// A function type for wrapping parameter change notifications into a format that 
    /// internal CPP/CLI code can hook up to ClearPathSC.
    /// </summary>
    /// <param name="chgItem">
    /// cliMNParamChg containing address and key from remote parameter change.
    /// </param>
    unsafe public delegate void cliParamChangedCallbackWrapped(_mnParamChg* chgItem);
}
