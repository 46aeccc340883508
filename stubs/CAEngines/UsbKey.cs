// Stand-in for the USB key the CA engines read: the folder key/ beside this assembly. Each
// certificate on the key is a seal image <id>.png with its public certificate <id>.cer, readable
// without the PIN, and its PKCS#12 file <id>.p12, whose password is the key's PIN.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

internal static class UsbKey
{
    private static readonly string Folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(UsbKey).Assembly.CodeBase).LocalPath), "key");

    /// <summary>The IDs of the certificates on the key, in order.</summary>
    public static string[] CertIds()
    {
        return Directory.GetFiles(Folder, "*.png").Select(Path.GetFileNameWithoutExtension).OrderBy(id => id, StringComparer.Ordinal).ToArray();
    }

    /// <summary>The public certificate, or null when the key has none with that ID.</summary>
    public static X509Certificate2 Cert(string certId)
    {
        string path = Path.Combine(Folder, certId + ".cer");
        return File.Exists(path) ? new X509Certificate2(path) : null;
    }

    /// <summary>Opens the certificate's private key with the PIN; throws when it does not open.</summary>
    public static X509Certificate2 Open(string certId, string pin)
    {
        return new X509Certificate2(Path.Combine(Folder, certId + ".p12"), pin, X509KeyStorageFlags.Exportable);
    }

    public static string PicBase64(string certId)
    {
        return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Folder, certId + ".png")));
    }

    /// <summary>The holder's ID number: the serialNumber attribute of the subject.</summary>
    public static string HolderIdNo(X509Certificate2 cert)
    {
        return Regex.Match(cert.Subject, @"SERIALNUMBER=([^,]+)").Groups[1].Value;
    }

    /// <summary>Base64 RSA PKCS#1 SHA-256 signature.</summary>
    public static string Sign(X509Certificate2 key, byte[] data)
    {
        return Convert.ToBase64String(key.GetRSAPrivateKey().SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    public static bool Verify(X509Certificate2 cert, byte[] data, string signature)
    {
        return cert.GetRSAPublicKey().VerifyData(data, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
}
