/*
 * Command-line program that loads a CA or CDSS device implementation by name and exercises it. It
 * returns 0 on success, 2 for unrecognised arguments, and 1 when any exception escapes. The cdss
 * form needs exactly 11 arguments. The ca form needs at least 8, with everything from the eighth
 * argument onward treated as texts to sign.
 */
using System;
using System.Linq;
using System.Reflection;
using CNISClient.CA.CAInterface.Device;
using CNISClient.CDSS.CDSSInterface.Device;

namespace Example
{
    /// <summary>
    /// Does the nursing client's part: loads a device by assembly and class name and calls it.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// A single-threaded apartment lets the devices show Windows Forms dialogs and use COM
        /// objects on this thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                // Exactly 11 arguments: the verb, the settings, and the nine page fields.
                if (args.Length == 11 && args[0] == "cdss")
                {
                    CDSSDevice device = CDSSDeviceManager.GetDevice("CNISClient.CDSS.CDSSJHImpl", "CNISClient.CDSS.CDSSJHImpl.JHDevice", args[1]);
                    device.SwitchCDSSPage(args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9], args[10]);
                    return 0;
                }
                if (args.Length >= 8 && args[0] == "ca")
                {
                    // Skip(7) collects the texts; with exactly 8 arguments there is one text,
                    // which takes the single-item overload.
                    SignAndVerify(args[1], args[2], args[3], args[4], args[5], args[6], args.Skip(7).ToArray());
                    return 0;
                }
                Console.Error.WriteLine("usage: ca ASSEMBLY CLASS SETTINGS_JSON EMPNAME EMPIDNO USERID TEXT...");
                Console.Error.WriteLine("usage: cdss SETTINGS_JSON PAGESOURCE PATIENTID PATIENTNAME VISITID USERID USERNAME DEPTCODE DEPTNAME TITLE");
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }

        /// <summary>
        /// Signs and time-stamps the texts on a CA device, verifies each result and reads the
        /// holder's certificate and seal image, printing each result.
        /// </summary>
        private static void SignAndVerify(string assemblyName, string fullClassName, string settings, string empName, string empIdNo, string userId, string[] texts)
        {
            // The class is created through its parameterless constructor. An unknown class name
            // gives null, so Init throws, and Main reports that with exit code 1.
            DefaultCADevice device = (DefaultCADevice)Assembly.Load(assemblyName).CreateInstance(fullClassName);
            device.Init(settings);
            // A single text uses the single overload wrapped in an array, so the loop below
            // indexes results the same way in both cases.
            SignResult[] results = texts.Length == 1
                ? new[] { device.SignatureAndTimestamp(texts[0], "1", "example", "example", empName, empIdNo, userId) }
                : device.SignatureAndTimestamp(texts, new[] { "1" }, new[] { "example" }, new[] { "example" }, empName, empIdNo, userId);
            for (int i = 0; i < texts.Length; i++)
            {
                Console.WriteLine("text: " + texts[i]);
                // A null array or entry marks that text as unsigned, and verification for it is
                // skipped.
                if (results == null || results[i] == null)
                {
                    Console.WriteLine("  not signed");
                    continue;
                }
                Console.WriteLine("  signature: " + results[i].signature);
                Console.WriteLine("  signature verifies: " + device.VerifySignature(texts[i], results[i].signature, empName, empIdNo, userId));
                Console.WriteLine("  timestamp: " + results[i].timestamp);
                Console.WriteLine("  timestamp time: " + device.VerifyTimestamp(texts[i], results[i].timestamp, empName, empIdNo, userId));
            }
            // Null-conditional access prints an empty value when the device returns no certificate
            // or no image.
            Console.WriteLine("certificate subject: " + device.GetSignCert(empName, empIdNo, userId)?.Subject);
            Console.WriteLine("seal image length (Base64): " + device.GetUserPic(empName, empIdNo, userId)?.Length);
        }
    }
}
