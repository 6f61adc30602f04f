/*
 * Declares a disposable view of one EtherCAT object entry: its index, subindex, size and type
 * flags, its value as bytes, a number or text, a refresh call, and write permissions for each
 * state.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIEtherCatParameter : System.IDisposable
    {
        void Refresh();
        uint Index            { get; }
        uint Subindex         { get; }
        System.Byte Size      { get; }
        bool IsSigned         { get; }
        bool IsString         { get; }
        bool IsHexDisplay     { get; }
        byte[] Value          { get; set; }
        double ValueDouble    { get; set; }
        string ValueString    { get; }
        bool IsWriteable      { get; }
        bool IsWriteablePreOp { get; }
        bool IsWriteableSafeOp{ get; }
        bool IsWriteableOp    { get; }
    }
}
