// Stand-in for the BJCA offline verification engine (COM BJCA_SVS_CLIENTCOMLib.BJCASVSEngine).
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BJCA_SVS_CLIENTCOMLib
{
    public class BJCASVSEngine
    {
        /// <summary>0 when the signature of the data's UTF-8 bytes verifies with the Base64 certificate's public key.</summary>
        public int VerifySignedData(string cert, string data, string signature)
        {
            try
            {
                return UsbKey.Verify(new X509Certificate2(Convert.FromBase64String(cert)), Encoding.UTF8.GetBytes(data), signature) ? 0 : 1;
            }
            catch (Exception)
            {
                return 2;
            }
        }
    }
}
