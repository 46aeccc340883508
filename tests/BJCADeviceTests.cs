/*
 * Runs the shared CA device checks against BJCADevice and adds checks of its own, with a Dialogs
 * queue answering each login dialog that a call opens. The device is set up with an empty settings
 * string. Each holder maps to the text that picks that holder's certificate in the login dialog.
 * The added tests check that a signature verifies only for the signed text, through both the
 * string and the byte overloads. They also check that empty text or a cancelled login gives null,
 * that a batch with fewer keys than texts reuses the first key, and that a second holder must log
 * in again.
 */
using System.Linq;
using System.Text;
using CNISClient.CA.CABJCAImpl;
using CNISClient.CA.CAInterface.Device;
using Xunit;

namespace Security.Tests
{
    public class BJCADeviceTests : CADeviceTests
    {
        protected override DefaultCADevice NewDevice()
        {
            DefaultCADevice device = new BJCADevice();
            // Init is given an empty settings string, and every test in this class and the shared
            // base signs with a device set up this way.
            device.Init("");
            return device;
        }

        /// <summary>
        /// Any holder other than ZhangSan maps to "lisi", so Login selects the combo entry whose
        /// text contains "lisi".
        /// </summary>
        protected override string CertOf(string holder) => holder == ZhangSan ? "zhangsan" : "lisi";

        [Fact]
        public void SignatureVerifiesForTheSignedDataOnly()
        {
            DefaultCADevice device = NewDevice();
            using (Dialogs dialogs = new Dialogs(LoginZhangSan))
            {
                SignResult result = device.Signature(Encoding.UTF8.GetBytes("体温 36.5"), "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1");

                Assert.True(device.VerifySignature("体温 36.5", result.signature, ZhangSan, ZhangSanIdNo, "u1"));
                // The byte overload receives the signature as the UTF-8 bytes of the signature
                // string itself.
                Assert.True(device.VerifySignature(Encoding.UTF8.GetBytes("体温 36.5"), Encoding.UTF8.GetBytes(result.signature), ZhangSan, ZhangSanIdNo, "u1"));
                Assert.False(device.VerifySignature("体温 38.5", result.signature, ZhangSan, ZhangSanIdNo, "u1"));
                // Exactly one form seen means the three verifications after signing opened no
                // further login dialog.
                Assert.Single(dialogs.Seen);
            }
        }

        [Fact]
        public void EmptyTextShowsTheMessageWithoutLogin()
        {
            DefaultCADevice device = NewDevice();
            using (Dialogs dialogs = new Dialogs(Dialogs.CloseMessage))
            {
                // The only step is CloseMessage, so a login form would be closed without being
                // dequeued. Done together with a single seen form therefore shows that a message
                // came and no login did.
                Assert.Null(device.Signature("", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1"));

                Assert.True(dialogs.Done);
                Assert.Single(dialogs.Seen);
            }
        }

        [Fact]
        public void CancelledLoginGivesNull()
        {
            DefaultCADevice device = NewDevice();
            using (Dialogs dialogs = new Dialogs(Dialogs.Cancel))
            {
                Assert.Null(device.Signature("体温 36.5", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1"));
                Assert.True(dialogs.Done);
            }
        }

        [Fact]
        public void BatchWithShorterKeysTakesTheFirstKey()
        {
            DefaultCADevice device = NewDevice();
            using (new Dialogs(LoginZhangSan))
            {
                // There are two texts but only one key, so the expected dataPk is "pk0" for both
                // results, while owners and descriptions follow their own index.
                SignResult[] results = device.SignatureAndTimestamp(new[] { "体温 36.5", "脉搏 80" }, new[] { "pk0" }, new[] { "o0", "o1" }, new[] { "d0", "d1" }, ZhangSan, ZhangSanIdNo, "u1");

                Assert.Equal(new[] { "pk0", "pk0" }, results.Select(r => r.dataPk));
                Assert.Equal(new[] { "o0", "o1" }, results.Select(r => r.dataOwner));
                Assert.True(device.VerifySignature("脉搏 80", results[1].signature, ZhangSan, ZhangSanIdNo, "u1"));
                Assert.NotNull(device.VerifyTimestamp("脉搏 80", results[1].timestamp, ZhangSan, ZhangSanIdNo, "u1"));
            }
        }

        [Fact]
        public void AnotherHolderLogsInThroughTheDialogAgain()
        {
            DefaultCADevice device = NewDevice();
            // There are two login steps, in order: ZhangSan's certificate first, then the entry
            // containing "lisi" with LiSi's PIN. Done after both calls shows that the second
            // holder needed a login of their own.
            using (Dialogs dialogs = new Dialogs(LoginZhangSan, Dialogs.Login("lisi", LiSiPin)))
            {
                SignResult first = device.Signature("体温 36.5", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1");
                SignResult second = device.Signature("体温 36.5", "1", "owner", "desc", LiSi, LiSiIdNo, "u2");

                Assert.True(dialogs.Done);
                // Different signCert values show that each result carries the certificate of the
                // holder who signed.
                Assert.NotEqual(first.signCert, second.signCert);
                Assert.Contains("CN=" + LiSi, device.GetSignCert(LiSi, LiSiIdNo, "u2").Subject);
            }
        }
    }
}
