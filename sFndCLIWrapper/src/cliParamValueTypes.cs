/*
 * Value kinds reported by cliIParamInfo.ParamValueType, numbered implicitly from 0 for Double to 7
 * for ShipoutVersion. The three version kinds are separate from String, so a switch has to handle
 * them on their own.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliParamValueTypes enumeration contains values that specify parameter value types.
    /// </summary>
    public enum cliParamValueTypes 
    {
        Double,                     // dub_* DataFormatIDX_t - native double type
        Integer,                    // int_*
        UnsignedInteger,            // uin_*
        String,                     // str_*
        BitField,                   // bit_*
        HardwareVersion,            // hwv_*
        FirmwareVersion,            // fwv_*
        ShipoutVersion              // sov_*
    };
}
