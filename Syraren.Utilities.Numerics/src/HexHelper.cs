/*
 * Converts between byte arrays and hex text, where the array holds the least significant byte
 * first, as BigInteger byte arrays do. BufferToString walks the bytes from last to first so the
 * most significant byte appears on the left, and HexToByteArray reverses that ordering.
 */
using System;

namespace Syraren.Utilities.Numerics
{
    public class HexHelper
    {
        #region Defaults
        private static readonly string[] StartSequences = new[] { "0x", "&h" };
        #endregion

        /// <summary>
        /// Letter case comes from capitalize, and digits use nibble + 48, the code of '0'. For
        /// example, {0x34, 0x12} gives "0x1234", and an empty buffer gives just startSequence.
        /// </summary>
        public static string BufferToString(byte[] buffer, bool capitalize = true, string startSequence = "0x")
        {
            var hex = new char[buffer.Length * 2];

            var ten = capitalize ? 'A' : 'a';
            byte nibble;
            for (int x = buffer.Length - 1, i = 0; x >= 0; x--, i++)
            {
                // this is significantly faster than using BitConverter.ToString
                nibble = (byte) (buffer[x] >> 4);
                hex[i] = (char) (nibble > 9 ? (nibble - 10 + ten) : (nibble + 48));
                nibble = (byte) (buffer[x] & 0xF);
                hex[++i] = (char) (nibble > 9 ? (nibble - 10 + ten) : (nibble + 48));
            }
            return $"{startSequence}{new string(hex)}";
        }

        /// <summary>
        /// The result is unsigned and has no sign byte added: "0xFF" gives {0xFF}, which the BigInt
        /// byte[] constructor reads as -1.
        /// </summary>
        public static byte[] HexToByteArray(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
            {
                // if we got nothing to convert, just return an empty array
                return new byte[0];
            }

            // remove any whitespace
            hex = hex.Trim();

            // remove the start sequences if they exist
            foreach(var start in StartSequences)
            {
                if (hex.StartsWith(start, StringComparison.InvariantCultureIgnoreCase))
                {
                    hex = hex.Substring(start.Length);
                    if (string.IsNullOrWhiteSpace(hex))
                    {
                        return new byte[0];
                    }
                }
            }

            // if the size isn't even, make it even by padding 0 to front
            if (hex.Length % 2 != 0)
            {
                hex = '0' + hex;
            }

            var length = hex.Length / 2;
            var retVal = new byte[length];
            for (var i = 0; i < length; i++)
            {
                // Pair i lands at index length - (i + 1), so "1234" gives {0x34, 0x12}.
                retVal[length - (i + 1)] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return retVal;
        }

        private static int GetHexVal(char hex)
        {
            // Subtracting '7' maps 'A' to 10 and subtracting 'W' maps 'a' to 10. The test below
            // rejects ':' through '@', which would otherwise give 3 through 9.
            var digit = hex - ((hex < ':') ? '0' : (hex < 'a') ? '7' : 'W');
            if (digit < 0 || digit > 15 || (hex > '9' && digit < 10))
            {
                throw new FormatException($"Invalid hex character {hex}");
            }

            return digit;
        }
    }
}
