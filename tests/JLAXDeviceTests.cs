/*
 * Runs the shared CA checks against JLAXDevice, set up with sign and time-stamp server addresses
 * given as JSON, and adds two tests of its own. One checks that changing a single character of
 * either the signature or the text makes verification fail. The other checks that, with no
 * time-stamp server configured, Timestamp gives null while SignatureAndTimestamp still returns a
 * verifiable signature with a null timestamp.
 */
using CNISClient.CA.CAJLAXImpl;
using CNISClient.CA.CAInterface.Device;
using Xunit;

namespace Security.Tests
{
    public class JLAXDeviceTests : CADeviceTests
    {
        private const string Servers = "{\"signSrvIP\":\"127.0.0.1\",\"signSrvPort\":8000,\"tsSrvIP\":\"127.0.0.1\",\"tsSrvPort\":8000}";

        private static DefaultCADevice NewDevice(string settings)
        {
            DefaultCADevice device = new JLAXDevice();
            device.Init(settings);
            return device;
        }

        protected override DefaultCADevice NewDevice() => NewDevice(Servers);

        /// <summary>
        /// Login entries are matched by the CN= part of the certificate subject.
        /// </summary>
        protected override string CertOf(string holder) => "CN=" + holder;

        [Fact]
        public void SignatureVerifiesForItsOwnTextAndAChangedOneDoesNot()
        {
            DefaultCADevice device = NewDevice();
            using (Dialogs dialogs = new Dialogs(LoginZhangSan))
            {
                string signature = device.Signature("体温 36.5", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1").signature;
                int middle = signature.Length / 2;
                // The middle character becomes 'A', or 'B' if it already is 'A', so the string
                // always differs. For example, a length of 10 changes index 5.
                string changed = signature.Substring(0, middle) + (signature[middle] == 'A' ? 'B' : 'A') + signature.Substring(middle + 1);

                Assert.True(device.VerifySignature("体温 36.5", signature, ZhangSan, ZhangSanIdNo, "u1"));
                Assert.False(device.VerifySignature("体温 36.5", changed, ZhangSan, ZhangSanIdNo, "u1"));
                Assert.False(device.VerifySignature("体温 38.5", signature, ZhangSan, ZhangSanIdNo, "u1"));
                Assert.Single(dialogs.Seen);
            }
        }

        [Fact]
        public void WithoutATimeStampServerTheSignatureStillComesBack()
        {
            DefaultCADevice device = NewDevice("{\"signSrvIP\":\"127.0.0.1\",\"signSrvPort\":8000}");
            // The steps run in order: a message from Timestamp, which opens no login, then the
            // login for SignatureAndTimestamp, then a message about the missing timestamp.
            using (Dialogs dialogs = new Dialogs(Dialogs.CloseMessage, LoginZhangSan, Dialogs.CloseMessage))
            {
                Assert.Null(device.Timestamp("体温 36.5", ZhangSan, ZhangSanIdNo, "u1"));
                SignResult result = device.SignatureAndTimestamp("体温 36.5", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1");

                Assert.True(dialogs.Done);
                Assert.Null(result.timestamp);
                Assert.True(device.VerifySignature("体温 36.5", result.signature, ZhangSan, ZhangSanIdNo, "u1"));
            }
        }
    }
}
