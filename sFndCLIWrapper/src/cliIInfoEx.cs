/*
 * Declares disposable extended node information: platform, address and ID data, parameter access
 * by index as doubles or raw bytes, parameter metadata, and access to EtherCAT objects and EEPROM,
 * including loading and saving files.
 */
using System;
using System.Collections.Generic;

namespace sFndCLIWrapper
{
    public interface cliIInfoEx : System.IDisposable
    {
        cliMNOptionReg._hwPlatforms  HardwarePlatform { get; }
        /// <summary>
        /// Addr and NodeIndex are typed as ValueType, so their values arrive boxed and callers must
        /// cast them to a concrete type.
        /// </summary>
        ValueType Addr                          { get; }
        ValueType NodeIndex                     { get; }
        cliINode Node                           { get; }
        cliNodeIds NodeID                       { get; }
        int PartNumSize                         { get; }
        /// <summary>
        /// The getter and setter share the name Parameter and differ in whether a new value is
        /// passed; ParameterRaw pairs up the same way using byte arrays.
        /// </summary>
        void Parameter(UInt32 index, double newValue);
        double Parameter(UInt32 index);
        void ParameterReloadDefault(UInt32 index);

        void ParameterRaw(UInt32 index, byte[] value);
        byte[] ParameterRaw(UInt32 index);

        List<cliIParamInfo> ParamInfo           { get; }
        bool ParameterIsValid(UInt32 index);

        uint GetEtherCatParamCount();
        cliEtherCatParameter GetEtherCatParameter(UInt16 index);
        uint GetEtherCatParamValue(UInt16 index, byte subindex);
        ECatEeAccessModes EtherCatEepromAccess { get; set; }
        byte[] GetEtherCatEepromData(UInt16 address, UInt16 length);
        void SetEtherCatEepromData(UInt16 address, byte[] value);
        void EtherCatEepromLoad(string filePath);
        void EtherCatEepromSave(string filePath);
        byte[] EtherCatEepromRead();
    }
}
