/*
 * Signals a CA business failure with a message, optionally wrapping the exception that caused it.
 */
using System;

namespace CNISClient.CA.CAInterface.Ex
{
    /// <summary>
    /// CA业务异常类
    /// </summary>
    public class CABizException : Exception
    {
        public CABizException(String msg) : base(msg) { }
        public CABizException(String msg, Exception ex) : base(msg, ex) { }
    }
}
