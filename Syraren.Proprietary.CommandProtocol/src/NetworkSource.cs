/*
 * Numeric codes for the two network sources, App and Diag.
 */
using System;

namespace Syraren.Proprietary.CommandProtocol
{
    // Copied from NetworkSource.h
    public enum NetworkSource : Int32
    {
        App = 0,
        Diag = 1,
    }
}
