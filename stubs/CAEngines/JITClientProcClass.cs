// Stand-in for the JLAX client of the sign server and the time-stamp server (COM
// JITClientCOMAPILib.JITClientProcClass). There is no network: it records the server it is given
// and does the servers' work in this process, the time stamps on the shared TimeStampService.
using System;

namespace JITClientCOMAPILib
{
    public class JITClientProcClass
    {
        public const int ERR_NOT_CONNECTED = 1, ERR_BAD_SIGN = 2, ERR_BAD_TIMESTAMP = 3;

        private string host;
        private int errorCode;

        /// <summary>Records the server; an error code when host is empty.</summary>
        public int InitServerConnectEx(string host, int port)
        {
            this.host = host;
            Connected();
            return errorCode;
        }

        public int SetServerUriEx(string uri)
        {
            return 0;
        }

        public int SetAlgorithmEx(string algorithm, string parameter)
        {
            return 0;
        }

        public int SetCertAliasEx(string alias)
        {
            return 0;
        }

        public void FinalizeServerConnectEx()
        {
            host = null;
        }

        /// <summary>A time-stamp token over the data; empty, with an error code, when not connected.</summary>
        public string TsaSign(string certAlias, int type, string data)
        {
            return Connected() ? TimeStampService.Stamp(data) : "";
        }

        /// <summary>The signing time as yyyy/MM/dd HH:mm:ss when the token verifies; else empty, with an error code.</summary>
        public string VerifyTsaSign(string token)
        {
            if (!Connected())
            {
                return "";
            }
            string[] ts = TimeStampService.Read(token);
            if (ts == null)
            {
                errorCode = ERR_BAD_TIMESTAMP;
                return "";
            }
            return DateTime.ParseExact(ts[0], "yyyyMMddHHmmss", null).ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>0 only when the attached signature verifies with the certificate it carries.</summary>
        public int VerifyAttachedSign(string sign)
        {
            if (Connected() && !JITComVCTKExLib.JITVCTKEx.VerifyAttached(sign))
            {
                errorCode = ERR_BAD_SIGN;
            }
            return errorCode;
        }

        /// <summary>The original text an attached signature carries; null when it can't be read.</summary>
        public string GetAttachedSignData(string sign)
        {
            return JITComVCTKExLib.JITVCTKEx.AttachedData(sign);
        }

        public int GetErrorCodeEx()
        {
            return errorCode;
        }

        public string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 0: return "成功";
                case ERR_NOT_CONNECTED: return "未连接服务器";
                case ERR_BAD_SIGN: return "签名验证失败";
                case ERR_BAD_TIMESTAMP: return "时间戳验证失败";
                default: return "未知错误";
            }
        }

        private bool Connected()
        {
            errorCode = string.IsNullOrEmpty(host) ? ERR_NOT_CONNECTED : 0;
            return errorCode == 0;
        }
    }
}
