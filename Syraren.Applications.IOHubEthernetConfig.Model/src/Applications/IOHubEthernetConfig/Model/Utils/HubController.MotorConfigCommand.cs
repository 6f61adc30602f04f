/*
 * Single-byte motor configuration commands: 0xF0 to 0xF3 and 0xFF stand alone, and every other group
 * keeps the action in its high nibble and node 0–4 in its low nibble, so SavePartNode3 is 0xA0 + 3
 * = 0xA3.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils;

public enum MotorConfigCommand : byte
{
    Prepare = 0xF0,
    LoadFromNvm = 0xF1,
    ReadConfig = 0xF2,
    ReadParamStatus = 0xF3,
    End = 0xFF,
    SaveParamNode0 = 0x00,
    SaveParamNode1 = 0x01,
    SaveParamNode2 = 0x02,
    SaveParamNode3 = 0x03,
    SaveParamNode4 = 0x04,
    SavePartNode0 = 0xA0,
    SavePartNode1 = 0xA1,
    SavePartNode2 = 0xA2,
    SavePartNode3 = 0xA3,
    SavePartNode4 = 0xA4,
    SaveFileNameNode0 = 0xB0,
    SaveFileNameNode1 = 0xB1,
    SaveFileNameNode2 = 0xB2,
    SaveFileNameNode3 = 0xB3,
    SaveFileNameNode4 = 0xB4,
    ClearFailureNode0 = 0x90,
    ClearFailureNode1 = 0x91,
    ClearFailureNode2 = 0x92,
    ClearFailureNode3 = 0x93,
    ClearFailureNode4 = 0x94,
}
