/*
 * Three-bit packet type codes, read from bits 4-6 of a packet's first byte.
 */
using System;

namespace Syraren.Proprietary.CommandProtocol
{
    //copied from NetCommandInterpreter.h
    public enum PacketType : Int32
    {
        Command = 0b000,
        Response = 0b001,
        Error = 0b010
    };
}
