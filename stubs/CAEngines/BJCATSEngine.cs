// Stand-in for the BJCA time-stamp client (COM BJCA_TS_CLIENTCOMLib.BJCATSEngine), on the
// in-process TimeStampService.
namespace BJCA_TS_CLIENTCOMLib
{
    public class BJCATSEngine
    {
        private string lastError = "";

        public string CreateTSByOriginalData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                lastError = "原文为空";
                return "";
            }
            return TimeStampService.Stamp(data);
        }

        /// <summary>0 when the token's signature verifies and it binds the data.</summary>
        public int VerifyTS(string token, string data)
        {
            string[] ts = TimeStampService.Read(token);
            if (ts == null)
            {
                lastError = "时间戳无效";
                return 1;
            }
            if (ts[1] != TimeStampService.Hash(data))
            {
                lastError = "原文与时间戳不符";
                return 2;
            }
            return 0;
        }

        /// <summary>1: the time (yyyyMMddHHmmss); 3: the time-stamp certificate's serial number; empty for a token it can't read.</summary>
        public string GetTSInfo(string token, int type)
        {
            string[] ts = TimeStampService.Read(token);
            if (ts == null)
            {
                return "";
            }
            return type == 1 ? ts[0] : type == 3 ? TimeStampService.SerialNumber : "";
        }

        public string GetLastError()
        {
            return lastError;
        }
    }
}
