// Stand-in for the BJCA seal-image reader (COM GETKEYPICLib.GetPic) on the stand-in USB key.
namespace GETKEYPICLib
{
    public class GetPic
    {
        /// <summary>The Base64 of the seal image of a certificate on the key.</summary>
        public string GetPicBase64(string certId)
        {
            return UsbKey.PicBase64(certId);
        }
    }
}
