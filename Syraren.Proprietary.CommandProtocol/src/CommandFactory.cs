using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Syraren.Proprietary.CommandProtocol
{
    /*
     * Description: Factory class used to create commands from string arguments
     */
    public static class CommandFactory
    {
        /*
         * Constants
         */
        public const string HEADER_FIELD = "#";
        public const string LENGTH_FIELD = "L";

        private const Byte NODE_ADDRESS_MASK = 0x0F;  // Must be a max of 16 accessible node addresses for accepting commands

        /*
         * Static Methods
         */
        /*
         * Description: Try to create a command from a string delimited by spaces
         *
         * Params:      [in]    address - address of application receiving the command
         *              [in]    input - string to convert to command
         *              [out]   command - output command byte list
         *
         * Returns:     True if every word of the input could be converted
         */
        public static Boolean TryFromString(Byte address, String input, out List<Byte> command)
        {
            address = (Byte)(address & NODE_ADDRESS_MASK);
            String[] splitInput = input.Split();

            command = new List<Byte>();

            foreach (String word in splitInput)
            {
                // Check for command header
                if (word.Equals(HEADER_FIELD))
                {
                    Byte packetHeader = (Byte)(0x80 | address);
                    command.Add(packetHeader);
                }
                // Check for length field
                else if (word.Equals(LENGTH_FIELD))
                {
                    Byte length = (Byte)(splitInput.Length - 2);
                    command.Add(length);
                }
                // Add value to command
                else
                {
                    Byte value;
                    if (Byte.TryParse(word, NumberStyles.HexNumber, null, out value))
                    {
                        command.Add(value);
                    }
                    else
                    {
                        // Failed to parse value
                        command = null;
                        return false;
                    }
                }
            }

            return true;
        }

        /*
         * Description: Convert Byte array to string in hex format
         *
         * Params:      response - response byte list
         *
         * Returns:     All values in response list in hex format separated by spaces
         */
        public static String ToString(List<Byte> response)
        {
            return BitConverter.ToString(response.ToArray()).Replace('-', ' ');
        }
    }
}
