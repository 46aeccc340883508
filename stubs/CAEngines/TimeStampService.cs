// Stand-in for the CA's time-stamp server, run in this process. A token is the Base64 of
// "yyyyMMddHHmmss|SHA-256 of the data|signature", signed with the service's own key (key/tsa.p12).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

internal static class TimeStampService
{
    private static readonly X509Certificate2 key = UsbKey.Open("tsa", "tsa");

    public static string SerialNumber => key.SerialNumber;

    public static string Stamp(string data)
    {
        string signed = DateTime.Now.ToString("yyyyMMddHHmmss") + "|" + Hash(data);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(signed + "|" + UsbKey.Sign(key, Encoding.UTF8.GetBytes(signed))));
    }

    /// <summary>
    /// The time and data hash a token binds, or null when it can't be read or its signature does
    /// not verify.
    /// </summary>
    public static string[] Read(string token)
    {
        try
        {
            string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split('|');
            if (parts.Length == 3 && UsbKey.Verify(key, Encoding.UTF8.GetBytes(parts[0] + "|" + parts[1]), parts[2]))
            {
                return parts;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentNullException)
        {
        }
        return null;
    }

    public static string Hash(string data)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }
    }
}
