using System;

namespace Syraren.Proprietary.CommandProtocol
{
    /// <summary>
    /// Class with an Item that represents an operation success.
    /// </summary>
    /// <typeparam name="OK">Ok value type.</typeparam>
    /// <typeparam name="ERROR">Error value type.</typeparam>
    public sealed class Ok<OK, ERROR> : IResult<OK, ERROR>
    {
        private readonly OK m_item;

        public Ok(OK item)
        {
            m_item = item;
        }

        public RESULT Match<RESULT>(Func<OK, RESULT> okHandler, Func<ERROR, RESULT> errorHandler)
        {
            return okHandler(m_item);
        }

        public void Match(Action<OK> okHandler, Action<ERROR> errorHandler)
        {
            okHandler(m_item);
        }

        public bool IsOk()
        {
            return true;
        }
    }
}
