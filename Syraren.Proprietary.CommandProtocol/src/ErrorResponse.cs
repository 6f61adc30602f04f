/*
 * Recognises error replies by the packet type bits of their first byte and keeps the error code
 * carried in the third byte.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Proprietary.CommandProtocol
{
    /*
     * Description: Class for a response to an error
     */
    public class ErrorResponse : CommandBase
    {
        /*
         * Properties
         */
        public Byte ErrorCode { get; }

        /*
         * Methods
         */
        internal ErrorResponse(List<Byte> result)
        {
            // Replies shorter than three bytes carry no code, so it defaults to 0.
            if (result.Count < 3)
            {
                this.ErrorCode = 0;
            }
            else
            {
                ErrorCode = result[2];
            }
        }

        internal static Boolean IsErrorResponse(List<Byte> result)
        {
            if (result.Count == 0)
            {
                return true;
            }

            // Bits 4-6 of the first byte hold the packet type, e.g. 0xA3 gives 0b010, which is
            // Error.
            var packetType = (PacketType)GetField(result[0], PACKET_TYPE_FIELD_OFFSET, PACKET_TYPE_FIELD_LENGTH);
            if (packetType == PacketType.Error)
            {
                return true;
            }

            return false;
        }
    }
}
