/*
 * Checks that CDSSDeviceManager loads JHDevice by assembly and class name, returns one shared
 * instance per class whatever settings are passed, and wraps a load failure in CDSSBizException
 * with its cause kept. The page-switch tests point JHDevice's dllPath setting at CDSS_CSharp.dll
 * in the test directory. They capture standard output to read back the JSON that SendData
 * received. With a missing path, they expect a message box and an exception that names the path.
 */
using System;
using System.IO;
using CNISClient.CDSS.CDSSInterface.Device;
using CNISClient.CDSS.CDSSInterface.Ex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class CDSSTests
    {
        private const string Assembly = "CNISClient.CDSS.CDSSJHImpl";
        private const string JHDevice = "CNISClient.CDSS.CDSSJHImpl.JHDevice";

        /// <summary>
        /// Returns settings JSON holding only dllPath.
        /// </summary>
        private static string Settings(string dllPath) => new JObject { ["dllPath"] = dllPath }.ToString();

        [Fact]
        public void GetDeviceLoadsOneInstancePerClass()
        {
            CDSSDevice device = CDSSDeviceManager.GetDevice(Assembly, JHDevice, Settings("x"));

            Assert.Equal(JHDevice, device.GetType().FullName);
            // A second call with different settings returns the same object, so settings passed to
            // GetDevice do not produce a fresh instance.
            Assert.Same(device, CDSSDeviceManager.GetDevice(Assembly, JHDevice, Settings("y")));
        }

        [Fact]
        public void GetDeviceWrapsTheCauseOfAFailure()
        {
            // This names an unknown class inside a known assembly.
            CDSSBizException e = Assert.Throws<CDSSBizException>(() => CDSSDeviceManager.GetDevice(Assembly, Assembly + ".NoSuchDevice", "{}"));

            Assert.NotNull(e.InnerException);
        }

        [Fact]
        public void SwitchCDSSPageSendsThePatientAndUserToTheCDSSLibrary()
        {
            // The instance is shared per class, so each test here calls Init with its own dllPath
            // before use.
            CDSSDevice device = CDSSDeviceManager.GetDevice(Assembly, JHDevice, "{}");
            device.Init(Settings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CDSS_CSharp.dll")));
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Output is redirected so the JSON written by SendData can be read. The finally block
            // restores the console even if the call throws.
            Console.SetOut(output);
            try
            {
                device.SwitchCDSSPage("ward", "P1", "Wang Wu", "V1", "U1", "Nurse Li", "D1", "Medicine", "RN");
            }
            finally
            {
                Console.SetOut(console);
            }

            string text = output.ToString();
            // A handle line is written before the JSON, so parsing starts at the first '{'.
            JObject sent = JObject.Parse(text.Substring(text.IndexOf('{')));
            // The page name gets an "80-" prefix, so "ward" becomes "80-ward".
            Assert.Equal("80-ward", (string)sent["pageSource"]);
            Assert.Equal("P1", (string)sent["patient_id"]);
            Assert.Equal("Wang Wu", (string)sent["patient_name"]);
            Assert.Equal("V1", (string)sent["visit_id"]);
            // User fields sit in a nested yonghuxinxi object, not at the top level.
            Assert.Equal("U1", (string)sent["yonghuxinxi"]["user_id"]);
            Assert.Equal("Nurse Li", (string)sent["yonghuxinxi"]["user_name"]);
            Assert.Equal("D1", (string)sent["yonghuxinxi"]["user_dept_code"]);
            Assert.Equal("Medicine", (string)sent["yonghuxinxi"]["user_dept"]);
            Assert.Equal("RN", (string)sent["yonghuxinxi"]["education_title"]);
        }

        [Fact]
        public void SwitchCDSSPageWithAMissingLibraryShowsTheMessageAndThrows()
        {
            CDSSDevice device = CDSSDeviceManager.GetDevice(Assembly, JHDevice, "{}");
            device.Init(Settings("/no/such/CDSS_CSharp.dll"));

            // The message box must appear and be closed before the exception reaches
            // Assert.Throws.
            using (Dialogs dialogs = new Dialogs(Dialogs.CloseMessage))
            {
                CDSSBizException e = Assert.Throws<CDSSBizException>(() => device.SwitchCDSSPage("ward", "P1", "Wang Wu", "V1", "U1", "Nurse Li", "D1", "Medicine", "RN"));

                Assert.True(dialogs.Done);
                Assert.Contains("/no/such/CDSS_CSharp.dll", e.Message);
            }
        }
    }
}
