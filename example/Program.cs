using System;
using CNISClient.CDSS.CDSSInterface.Device;

namespace Example
{
    /// <summary>
    /// Does the nursing client's part: loads a device by assembly and class name and calls it.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                if (args.Length == 11 && args[0] == "cdss")
                {
                    CDSSDevice device = CDSSDeviceManager.GetDevice("CNISClient.CDSS.CDSSJHImpl", "CNISClient.CDSS.CDSSJHImpl.JHDevice", args[1]);
                    device.SwitchCDSSPage(args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9], args[10]);
                    return 0;
                }
                Console.Error.WriteLine("usage: cdss SETTINGS_JSON PAGESOURCE PATIENTID PATIENTNAME VISITID USERID USERNAME DEPTCODE DEPTNAME TITLE");
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }
    }
}
