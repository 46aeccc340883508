// Stand-in for the BJCA key engine (COM XTXAppCOMLib.XTXApp): lists the certificates on the
// stand-in USB key (UsbKey), logs in with the PIN, and signs with the logged-in private key.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace XTXAppCOMLib
{
    public class XTXApp
    {
        /// <summary>SOF_GetCertInfo types: validity start and end (yyyyMMddHHmmss), holder name, holder ID number.</summary>
        public const int CERT_VALID_START = 1, CERT_VALID_END = 2, CERT_HOLDER_NAME = 17, CERT_HOLDER_ID_NO = 18;

        private readonly Dictionary<string, X509Certificate2> logins = new Dictionary<string, X509Certificate2>();
        private string lastErrMsg = "";

        public string[] SOF_GetUserList()
        {
            return UsbKey.CertIds();
        }

        /// <summary>The certificate as Base64, empty when the key has none with that ID.</summary>
        public string SOF_ExportUserCert(string certId)
        {
            X509Certificate2 cert = UsbKey.Cert(certId);
            return cert == null ? "" : Convert.ToBase64String(cert.RawData);
        }

        public bool SOF_Login(string certId, string pin)
        {
            try
            {
                logins[certId] = UsbKey.Open(certId, pin);
                return true;
            }
            catch (Exception e)
            {
                lastErrMsg = "登录失败, PIN码错误或证书无法打开: " + e.Message;
                return false;
            }
        }

        public bool SOF_IsLogin(string certId)
        {
            return certId != null && logins.ContainsKey(certId);
        }

        /// <summary>Base64 RSA PKCS#1 SHA-256 signature of the data's UTF-8 bytes; empty when not logged in.</summary>
        public string SOF_SignData(string certId, string data)
        {
            if (!SOF_IsLogin(certId))
            {
                lastErrMsg = "证书未登录: " + certId;
                return "";
            }
            return UsbKey.Sign(logins[certId], Encoding.UTF8.GetBytes(data));
        }

        public string SOF_GetLastErrMsg()
        {
            return lastErrMsg;
        }

        /// <summary>One item of a Base64 certificate; empty for an unknown type or a certificate it can't read.</summary>
        public string SOF_GetCertInfo(string cert, int type)
        {
            X509Certificate2 x509;
            try
            {
                x509 = new X509Certificate2(Convert.FromBase64String(cert));
            }
            catch (Exception)
            {
                return "";
            }
            switch (type)
            {
                case CERT_VALID_START: return x509.NotBefore.ToString("yyyyMMddHHmmss");
                case CERT_VALID_END: return x509.NotAfter.ToString("yyyyMMddHHmmss");
                case CERT_HOLDER_NAME: return x509.GetNameInfo(X509NameType.SimpleName, false);
                case CERT_HOLDER_ID_NO: return UsbKey.HolderIdNo(x509);
                default: return "";
            }
        }
    }
}
