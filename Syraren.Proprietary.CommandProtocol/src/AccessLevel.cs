/*
 * Two-bit access levels, one per network field of the access byte.
 */
using System;

namespace Syraren.Proprietary.CommandProtocol
{
    // Copied from AccessLevel.h
    public enum AccessLevel : Int32
    {
        READ_ONLY = 0b00,
        TUNE      = 0b01,
        FULL      = 0b10,
        FACTORY   = 0b11
    };
}
