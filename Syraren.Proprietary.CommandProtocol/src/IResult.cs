using System;

namespace Syraren.Proprietary.CommandProtocol
{
    /// <summary>
    /// Represents a discriminated union with "Ok" and "Error".
    /// </summary>
    /// <typeparam name="OK">Ok result type.</typeparam>
    /// <typeparam name="ERROR">Error result type.</typeparam>
    public interface IResult<OK, ERROR>
    {
        /// <summary>
        /// Executes the handler for the object according to its result state.
        /// </summary>
        /// <typeparam name="RESULT">Returned value type.</typeparam>
        /// <param name="okHandler">Handler for Ok state.</param>
        /// <param name="errorHandler">Handler for Error state.</param>
        /// <returns>Returned value from Ok or Error implementation.</returns>
        RESULT Match<RESULT>(Func<OK, RESULT> okHandler, Func<ERROR, RESULT> errorHandler);

        /// <summary>
        /// Executes the handler to the object according to its result state.
        /// </summary>
        /// <param name="okHandler">Handler for the Ok state.</param>
        /// <param name="errorHandler">Handler for the Error state.</param>
        void Match(Action<OK> okHandler, Action<ERROR> errorHandler);

        /// <summary>
        /// Indicates if the result is an Ok result type.
        /// </summary>
        /// <returns>True if its an Ok type.</returns>
        bool IsOk();
    }
}
