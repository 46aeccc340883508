/*
 * Exception type that carries a message and, optionally, the exception that caused it.
 */
using System;

namespace CNISClient.CDSS.HSInterface.Ex
{
    public class CDSSBizException : Exception
    {
        public CDSSBizException(string msg) : base(msg) { }

        /// <summary>
        /// Passing ex to the base keeps it as InnerException.
        /// </summary>
        public CDSSBizException(string msg, Exception ex) : base(msg, ex) { }
    }
}
