// Stand-in for the JLAX signing component on the USB key (COM JITComVCTKExLib.JITVCTKEx): selects
// a certificate on the stand-in key (UsbKey) by DN, opens it with the PIN and makes attached
// signatures: the Base64 of "data|certificate|signature", each part Base64, the signature RSA
// PKCS#1 SHA-256 over the data's UTF-8 bytes.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace JITComVCTKExLib
{
    public class JITVCTKEx
    {
        public const int ERR_NO_CERT = 1, ERR_PIN = 2, ERR_NOT_LOGGED_IN = 3;

        private int errorCode;
        private string certId;
        private X509Certificate2 key;

        public void Initialize(string param)
        {
            errorCode = 0;
        }

        public void SetCertChooseType(int type)
        {
        }

        /// <summary>Selects the key's certificate whose subject is dn.</summary>
        public void SetCert(string type, string dn, string issuer, string serialNumber, string email, string extra)
        {
            certId = UsbKey.CertIds().FirstOrDefault(id => UsbKey.Cert(id).Subject == dn);
            key = null;
            errorCode = certId == null ? ERR_NO_CERT : 0;
        }

        /// <summary>Opens the selected certificate's private key with the PIN.</summary>
        public void SetPinCode(string pin)
        {
            try
            {
                key = UsbKey.Open(certId, pin);
                errorCode = 0;
            }
            catch (Exception)
            {
                errorCode = ERR_PIN;
            }
        }

        public int GetErrorCode()
        {
            return errorCode;
        }

        public string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 0: return "成功";
                case ERR_NO_CERT: return "KEY中没有该证书";
                case ERR_PIN: return "PIN码错误";
                case ERR_NOT_LOGGED_IN: return "证书未登录";
                default: return "未知错误";
            }
        }

        public string AttachSignStr(string certDN, string data)
        {
            if (key == null)
            {
                errorCode = ERR_NOT_LOGGED_IN;
                return "";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            string signed = Convert.ToBase64String(bytes) + "|" + Convert.ToBase64String(key.RawData) + "|" + UsbKey.Sign(key, bytes);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(signed));
        }

#pragma warning disable CS0465 // the component's own name for releasing it, not a destructor
        public void Finalize()
#pragma warning restore CS0465
        {
            certId = null;
            key = null;
        }

        /// <summary>The DNs of the certificates on the key.</summary>
        public string[] GetCertList()
        {
            return UsbKey.CertIds().Select(id => UsbKey.Cert(id).Subject).ToArray();
        }

        /// <summary>The selected certificate as Base64.</summary>
        public string GetCertStr()
        {
            return Convert.ToBase64String(UsbKey.Cert(certId).RawData);
        }

        /// <summary>The Base64 of the selected certificate's seal image.</summary>
        public string GetSealPic()
        {
            return UsbKey.PicBase64(certId);
        }

        /// <summary>Whether an attached signature verifies with the certificate it carries.</summary>
        internal static bool VerifyAttached(string sign)
        {
            try
            {
                string[] parts = Parts(sign);
                return parts.Length == 3 && UsbKey.Verify(new X509Certificate2(Convert.FromBase64String(parts[1])), Convert.FromBase64String(parts[0]), parts[2]);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The text an attached signature carries, or null when it can't be read.</summary>
        internal static string AttachedData(string sign)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(Parts(sign)[0]));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>An attached signature's parts: data, certificate and signature, each Base64.</summary>
        private static string[] Parts(string sign)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(sign)).Split('|');
        }
    }
}
