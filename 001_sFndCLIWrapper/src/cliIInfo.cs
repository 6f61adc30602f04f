using System;
using System.Collections.Generic;

namespace sFndCLIWrapper
{
    //Interface for nodes parameters, etc.
    public interface cliIInfo : System.IDisposable
    {
        enum _nodeTypes
        {
            UNKNOWN = 0,
            MERIDIAN_ISC,
            CLEARPATH_SC,
            CLEARPATH_SC_ADV,
            /// <summary>EtherNet/IP nodes: hubs and drives.</summary>
            ntIP,
            CPX_EtherCAT_Hub = 5,
            CPX_EtherNetIp_Hub = 6,
            ClearLink = 7,
            ClearView = 8,
            IPM_NODE = 9,
            ML_NODE = 10,
            Multisync = 11,
            NODE_CLEARPATH_EC = 12,
            NODE_TYPE_STEPPER_DS = 13,
            NODE_TYPE_STEPPER_P_E = 14,
            NT_CPM3PH_RSLVR = 15,
            NT_CPMTIC3 = 16,
            ntSTEP = 17,
        };

        cliIValue<UInt32> SerialNumber { get; }
        cliIValue<string> FirmwareVersion { get; }
        cliIValue<UInt32> FirmwareVersionCode { get; }
        cliIValue<string> HardwareVersion { get; }
        cliIValue<string> Model { get; }
        cliIValue<UInt32> PositioningResolution { get; }
        cliIValue<string> MotorFilename { get; }
        cliIValue<string> UserID { get; }
        cliIValue<string> UserDesc { get; }
        cliIValue<UInt32> UserRAM { get; }
        cliIInfoEx Ex { get; }
        cliIInfoAdv Adv { get; }
        cliINode Node { get; }

        cliIInfo._nodeTypes NodeType();
        byte[] UserData(UInt32 bank);
        void UserData(UInt32 bank, byte[] lastUserData);
        cliCNErrCode SetModel(List<byte> model);
    }
}
