/*
 * The base of every cliCNErr* exception: it carries the library's error code, and its message is
 * the caller's text or, without one, the code's name. Catch cnException to handle every error the
 * wrapper forwards in one clause.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Managed form of a library error code.
    /// </summary>
    public class cnException : Exception
    {
        private readonly cliCNErrCode m_errorCode;

        /// <summary>Copies the code and message of an existing exception.</summary>
        public cnException(cnException p)
            : base(p.Message)
        {
            m_errorCode = p.ErrorCode;
        }

        public cnException(cliCNErrCode errCode)
            : base(errCode.ToString())
        {
            m_errorCode = errCode;
        }

        public cnException(_cnErrCode errCode)
            : this((cliCNErrCode)errCode)
        {
        }

        public cnException(_cnErrCode errCode, string message)
            : base(message)
        {
            m_errorCode = (cliCNErrCode)errCode;
        }

        /// <summary>The library's error code.</summary>
        public cliCNErrCode ErrorCode
        {
            get
            {
                return m_errorCode;
            }
        }
    }
}
