/*
 * Business exception for CDSS failures, optionally wrapping the underlying cause as its inner
 * exception.
 */
using System;

namespace CNISClient.CDSS.CDSSInterface.Ex
{
    /// <summary>
    /// CDSS业务异常类
    /// </summary>
    public class CDSSBizException : Exception
    {
        public CDSSBizException(String msg) : base(msg) {}
        public CDSSBizException(String msg, Exception ex) : base(msg, ex) { }
    }
}
