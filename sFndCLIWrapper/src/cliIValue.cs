/*
 * Declares a cached register value. Value() returns the cache, Value(T) writes to the node,
 * Refresh pulls the node's current value into the cache, and AutoRefresh(true) makes every read
 * refresh at some cost. With AutoRefresh off, a read after the node changes on its own still
 * returns the old cached value until the next Refresh or set. IsVolatile marks values that change
 * fast enough to need this care.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Templates for CLI value objects that have registers for setting and reading parameters.
    /// </summary>
    /// <typeparam name="T">
    /// Enum or struct that defines the type of register that the object represents.
    /// </typeparam>
    public interface cliIValue<T>
    {
        /// <summary>
        /// Set or get cached value for the ClearPath object.
        /// </summary>
        /// <returns>
        /// If the get property is called, the value returned is the cached value.
        /// </returns>
        T Value();
        /// <summary>
        /// Setting also updates the cache, so an immediate Value() returns newValue without another
        /// read from the node.
        /// </summary>
        void Value(T newValue);

        /// <summary>
        /// Refreshes the cache to the current ClearPath operating value.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Exists() will be true of node responds to reads and writes.
        /// </summary>
        /// <returns>
        /// If exists, true.
        /// </returns>
        bool Exists();

        /// <summary>
        /// If true, refresh on each get; somewhat material performance impact. 
        /// If false, value is only updated on set or refresh.
        /// </summary>
        void AutoRefresh(bool newState);

        /// <summary>
        /// Returns true if the value cached changes at a high rate.
        /// </summary>
        /// <returns>
        /// If volatile, true.
        /// </returns>
        bool IsVolatile();

        /// <summary>
        /// State of auto refresh.
        /// </summary>
        bool AutoRefresh();
    }
    //------------------------------------------------------------
}
