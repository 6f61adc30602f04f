using System;

namespace Syraren.Proprietary.CommandProtocol
{
    /*
     * Description: Base class with static methods shared between all Command classes
     */
    public abstract class CommandBase
    {
        /*
         * Constants
         */
        protected const byte PACKET_TYPE_FIELD_LENGTH = 3;
        protected const byte PACKET_TYPE_FIELD_OFFSET = 4;
        protected const byte NET_ACCESS_COMMAND = 0x5;

        /*
         * Net fields part of the access protocol (From NetCommandInterpreter.h)
         */
        protected const byte NET_APPLICATION_FIELD_LENGTH = 2;
        protected const byte NET_APPLICATION_FIELD_OFFSET = 2;

        protected const byte NET_DIAGNOSTIC_FIELD_LENGTH = 2;
        protected const byte NET_DIAGNOSTIC_FIELD_OFFSET = (NET_APPLICATION_FIELD_OFFSET + NET_APPLICATION_FIELD_LENGTH);

        /*
         * Static Methods
         */
        // Copied from CommandInterpreterBase.h
        protected static Int32 GetField(Int32 packet, Int32 offset, Int32 length)
        {
            Int32 mask = (1 << length) - 1;
            Int32 bitFieldValue = (packet & (mask << offset)) >> offset;

            return bitFieldValue;
        }

        // Copied from CommandInterpreterBase.h
        protected static Int32 SetField(Int32 packet, Int32 bitFieldValue, Int32 offset, Int32 length)
        {
            Int32 mask = (1 << length) - 1;
            packet &= ~(mask << offset);
            bitFieldValue &= mask;
            packet |= bitFieldValue << offset;

            return packet;
        }
    }
}
