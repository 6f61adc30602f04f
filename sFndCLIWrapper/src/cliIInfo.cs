/*
 * Declares disposable node information: identity, firmware, hardware and user fields wrapped in
 * cliIValue, extended and advanced sub-views, a link back to the node, a node type query, banked
 * user data and model setting.
 */
using System;
using System.Collections.Generic;

namespace sFndCLIWrapper
{
    //Interface for nodes parameters, etc.
    public interface cliIInfo : System.IDisposable
    {
        /// <summary>
        /// Only UNKNOWN has an explicit value, so the later members run from 1 to 4 and ntIP is 4.
        /// </summary>
        enum _nodeTypes
        {
            UNKNOWN = 0,
            MERIDIAN_ISC,
            CLEARPATH_SC,
            CLEARPATH_SC_ADV,
            /// <summary>EtherNet/IP nodes: hubs and drives.</summary>
            ntIP,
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
        /// <summary>
        /// Read and write share the name UserData and differ only in whether a byte array is
        /// passed; both pick a bank by number.
        /// </summary>
        byte[] UserData(UInt32 bank);
        void UserData(UInt32 bank, byte[] lastUserData);
        cliCNErrCode SetModel(List<byte> model);
    }
}
