// Stand-in for the external clinical decision-support system that JHDevice loads by path
// (setting dllPath). The real system is a host program and is not rebuilt here: this class only
// writes what it receives, the window handle and the JSON, to standard output.
using System;

namespace CDSS_CSharp
{
    public class CSharpDLL
    {
        public void SendData(int handle, string json)
        {
            Console.WriteLine("CDSS_CSharp.SendData handle=" + handle);
            Console.WriteLine(json);
        }
    }
}
