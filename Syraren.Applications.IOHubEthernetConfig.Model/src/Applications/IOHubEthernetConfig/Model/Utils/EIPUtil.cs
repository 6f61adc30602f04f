/*
 * Builds configuration messages for the hub's nodes and sends them through EEIPClient.RunService.
 * Parameter values arrive either as config-file text or as typed values and are turned into
 * little-endian bytes. The bytes are then prefixed with a per-node save command and, for ordinary
 * parameters, the parameter's bank and number, while file names get a per-node file-name command
 * instead. Every message goes through SendConfig, which repeats the same request while the hub
 * answers that configuration is still in progress. MAC address and hex string conversion helpers
 * are also here.
 */
using Sres.Net.EEIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Protocol;
using System.Globalization;
using System.Text;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public static partial class EIPUtil
    {
        /// <summary>
        /// Sends one byte, the requested period raised to at least MinLedCycleTimeMs, and returns
        /// the raw reply unchanged.
        /// </summary>
        public static byte[] BlinkLedsService(EEIPClient client, byte requestedPeriod)
        {
            // only ran very rarely, create new array each time
            byte[] msgData = [Math.Max((byte)MotorOutputService.MinLedCycleTimeMs, requestedPeriod)]; // clamp to minimum allowed period
            return client.RunService((byte)MotorAssemblyService.BlinkLeds, (int)ClassIds.IdentityObject, 1, 0, msgData);
        }
        /// <summary>
        /// The parameter's declared Type picks the encoding: ASCII text as given, hex text for
        /// BitField or byte[] types, and otherwise a number parsed, scaled and cast to that type's
        /// width. The message is [command, bank, num, value...], or [command, value...] when
        /// isPartNum is set.
        /// </summary>
        public static async Task<byte[]> SendConfigParam(EEIPClient client, int nodeNum, IDriveParameter param, string paramValue, bool isPartNum = false, int queryInterval = 10)
        {
            byte[] paramData;
            if (param.Type == typeof(string))
            {
                // Text string type. No not change paramValue, will send text includeing space.
                paramData = Encoding.ASCII.GetBytes(paramValue);
            }
            else if (typeof(BitField).IsAssignableFrom(param.Type) || param.Type == typeof(byte[]))
            {
                // process as hex bit field, byte array value
                paramData = ConvertHexStringToBytes(paramValue);
            }
            else
            {
                // Parsing uses the current culture, so the decimal separator follows the user's
                // locale; if parsing fails pVal stays 0 and zero is what gets encoded.
                double.TryParse(paramValue, NumberStyles.Number, CultureInfo.CurrentCulture, out var pVal);
                // Force rounding to nearest value when paramValue is being converted from network float
                pVal *= param.Scale;
                // The casts below truncate, so adding 0.5 rounds positive values to the nearest
                // unit: Scale 10 with "2.37" gives 23.7 + 0.5 = 24.2, sent as 24. With Scale 1,
                // "2.7" is sent as 2.
                if (param.Scale > 1)
                {
                    pVal += 0.5F;
                }

                if (param.Type == typeof(bool))
                {
                    paramData = [(byte)(pVal == 0.0 ? 0 : 1)];
                }
                else if (param.Type == typeof(byte))
                {
                    paramData = [(byte)pVal];
                }
                else if (param.Type == typeof(char))
                {
                    paramData = BitConverter.GetBytes((char)pVal);
                }
                else if (param.Type == typeof(short))
                {
                    paramData = BitConverter.GetBytes((short)pVal);
                }
                else if (param.Type == typeof(ushort))
                {
                    paramData = BitConverter.GetBytes((ushort)pVal);
                }
                else if (param.Type == typeof(int))
                {
                    paramData = BitConverter.GetBytes((int)pVal);
                }
                else if (param.Type == typeof(uint))
                {
                    paramData = BitConverter.GetBytes((uint)pVal);
                }
                else if (param.Type == typeof(long))
                {
                    paramData = BitConverter.GetBytes((long)pVal);
                }
                else if (param.Type == typeof(ulong))
                {
                    paramData = BitConverter.GetBytes((ulong)pVal);
                }
                else if (param.Type == typeof(float))
                {
                    paramData = BitConverter.GetBytes((float)pVal);
                }
                else if (param.Type == typeof(double))
                {
                    paramData = BitConverter.GetBytes(pVal);
                }
                else
                {
                    throw new ArgumentException($"Unknown parameter type {param.Type}");
                }

                // BitConverter follows host byte order, so reversing on big-endian hosts keeps the
                // wire format little-endian; only numeric values pass through here, not text or
                // hex.
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(paramData);
                }
            }
            // Prepend command based on node number
            // Prepend the memory bank and num to the array
            var data = new byte[paramData.Length + (isPartNum ? 1 : 3)];
            // For example, a short for node 2 becomes 5 bytes: [SaveParamNode2, bank, num, low,
            // high].
            data[0] = (byte)GetSaveNodeCommand(nodeNum, isPartNum);
            if (!isPartNum)
            {
                data[1] = param.Bank;
                data[2] = param.Num;
            }
            Array
                .ConstrainedCopy(paramData, 0, data, (isPartNum ? 1 : 3),
                    paramData.Length);

            return await SendConfig(client, data, queryInterval);
        }

        /// <summary>
        /// T must be exactly the parameter's declared Type, so a derived type throws. The header
        /// bytes are written into the first 1 or 3 slots of the array that
        /// ConvertParamValueToConfigValue returns, given the same offset.
        /// </summary>
        public static async Task<byte[]> SendConfigParam<T>(EEIPClient client, int nodeNum, IDriveParameter param, T paramValue, bool isPartNum = false,
            int queryInterval = 10)
        {
            if (typeof(T) != param.Type)
            {
                throw new ArgumentException($"{typeof(T)} is not the same as the parameter type {param.Type}");
            }
            var data = ConvertParamValueToConfigValue(paramValue, isPartNum ? 1 : 3);
            data[0] = (byte)GetSaveNodeCommand(nodeNum, isPartNum);
            if (!isPartNum)
            {
                data[1] = param.Bank;
                data[2] = param.Num;
            }

            return await SendConfig(client, data, queryInterval);
        }

        /// <summary>
        /// The name is ASCII-encoded with no terminator or length limit added, and characters
        /// outside ASCII become '?'.
        /// </summary>
        public static async Task<byte[]> SendFileName(EEIPClient client, int nodeNum, string fileName, int queryInterval = 10)
        {
            var nameData = Encoding.ASCII.GetBytes(fileName);
            // Prepend command based on node number
            var data = new byte[1 + nameData.Length];
            data[0] = (byte)GetSaveFileNameCommand(nodeNum);
            Array
                .ConstrainedCopy(nameData, 0, data, 1, nameData.Length);

            return await SendConfig(client, data, queryInterval);
        }

        /// <summary>
        /// Only nodes 0 to 4 are accepted; any other number throws before a message is built or
        /// sent.
        /// </summary>
        private static MotorConfigCommand GetSaveNodeCommand(int nodeNum, bool isPartNum)
        {
            if (isPartNum)
            {
                return GetSavePartNumCommand(nodeNum);
            }
            return nodeNum switch
            {
                0 => MotorConfigCommand.SaveParamNode0,
                1 => MotorConfigCommand.SaveParamNode1,
                2 => MotorConfigCommand.SaveParamNode2,
                3 => MotorConfigCommand.SaveParamNode3,
                4 => MotorConfigCommand.SaveParamNode4,
                _ => throw new ArgumentException($"Invalid node num {nodeNum}"),
            };
        }

        private static MotorConfigCommand GetSavePartNumCommand(int nodeNum) => nodeNum switch
        {
            0 => MotorConfigCommand.SavePartNode0,
            1 => MotorConfigCommand.SavePartNode1,
            2 => MotorConfigCommand.SavePartNode2,
            3 => MotorConfigCommand.SavePartNode3,
            4 => MotorConfigCommand.SavePartNode4,
            _ => throw new ArgumentException($"Invalid node num {nodeNum}"),
        };

        private static MotorConfigCommand GetSaveFileNameCommand(int nodeNum) => nodeNum switch
        {
            0 => MotorConfigCommand.SaveFileNameNode0,
            1 => MotorConfigCommand.SaveFileNameNode1,
            2 => MotorConfigCommand.SaveFileNameNode2,
            3 => MotorConfigCommand.SaveFileNameNode3,
            4 => MotorConfigCommand.SaveFileNameNode4,
            _ => throw new ArgumentException($"Invalid node num {nodeNum}"),
        };

        /// <summary>
        /// Only the three commands that need no payload may be sent as a bare one-byte message; any
        /// other command throws.
        /// </summary>
        public static async Task<byte[]> SendConfig(EEIPClient client, MotorConfigCommand command, int queryInterval = 10)
        {
            switch (command)
            {
                case MotorConfigCommand.ReadConfig:
                case MotorConfigCommand.ReadParamStatus:
                case MotorConfigCommand.End:
                    return await SendConfig(client, [(byte)command], queryInterval);
                default:
                    throw new ArgumentException($"Invalid config command type {command}");
            }
        }

        /// <summary>
        /// The first request goes out at once, and each repeat waits queryInterval ms. The loop
        /// ends on an empty reply or on any first byte other than RESPV_CFG_RETRY, and otherwise
        /// continues as long as the hub reports progress. RunService itself is synchronous, so only
        /// the delays yield the thread.
        /// </summary>
        public static async Task<byte[]> SendConfig(EEIPClient client, byte[] paramData, int queryInterval = 10)
        {
            bool firstQuery = true;
            byte[] reply;
            do
            {
                if (!firstQuery)
                {
                    await Task.Delay(queryInterval);
                }
                else
                {
                    firstQuery = false;
                }
                reply = client.RunService((byte)MotorParameterService.SetParameter, (int)ClassIds.IdentityObject, 1, 0, paramData);
            } while (reply.Length > 0 && reply[0] == (byte)HubResponseCodes.RESPV_CFG_RETRY);

            return reply;
        }

        // converts mac address to human-readable string
        public static string ConvertBytesToMacAddress(byte[] macAddress)
        {
            // Array.Resize pads a shorter input with zero bytes or cuts a longer one to 6, and it
            // rebinds only the local parameter, so the caller's array is not changed.
            Array.Resize(ref macAddress, 6);
            string hexText = Syraren.Utilities.Numerics.HexHelper.BufferToString(macAddress, true, "0x");
            StringBuilder stringBuilder = new StringBuilder();
            // Skips the first two characters, then inserts each two-character pair at the front
            // with ':' between pairs, which reverses pair order: "0xA1B2C3" becomes "C3:B2:A1".
            for (int i = 2; i <= hexText.Length - 1; i++)
            {
                if (i % 2 == 1)
                {
                    stringBuilder.Insert(1, hexText[i]);
                    if (i != 3)
                    {
                        stringBuilder.Insert(2, ':');
                    }
                }
                else
                {
                    stringBuilder.Insert(0, hexText[i]);
                }
            }
            return stringBuilder.ToString();
        }

        // converts a hex string (e.g., &H12345678) to bytes
        public static byte[] ConvertHexStringToBytes(string hex, bool reversed = true)
        {
            // An empty string yields an empty array, and a non-hex digit makes byte.Parse throw.
            string cleanHex = hex;
            if (hex.StartsWith("&H", StringComparison.InvariantCulture))
            {
                cleanHex = cleanHex[2..];
            }
            if (cleanHex.Length % 2 != 0)
            {
                throw new ArgumentException(hex + " is not a valid hex string");
            }
            var bytes = new byte[cleanHex.Length / 2];
            for (int i = 0; i < cleanHex.Length; i += 2)
            {
                var currentByte = byte.Parse(cleanHex.AsSpan(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // With reversed (the default), the first pair lands in the last slot: "&H12345678"
                // gives [0x78, 0x56, 0x34, 0x12]. With reversed false, the bytes keep text order.
                var currentIndex = reversed ? bytes.Length - 1 - i / 2 : i / 2;
                bytes[currentIndex] = currentByte;
            }
            return bytes;
        }
    }
}
