using System;

namespace Syraren.Proprietary.CommandProtocol
{
    /// <summary>
    /// Class with an Item that represents an operation failure.
    /// </summary>
    /// <typeparam name="OK">Ok value type.</typeparam>
    /// <typeparam name="ERROR">Error value type.</typeparam>
    public sealed class Error<OK, ERROR> : IResult<OK, ERROR>
    {
        private readonly ERROR m_item;

        public Error(ERROR item)
        {
            m_item = item;
        }

        public RESULT Match<RESULT>(Func<OK, RESULT> okHandler, Func<ERROR, RESULT> errorHandler)
        {
            return errorHandler(m_item);
        }

        public void Match(Action<OK> okHandler, Action<ERROR> errorHandler)
        {
            errorHandler(m_item);
        }

        public bool IsOk()
        {
            return false;
        }
    }
}
