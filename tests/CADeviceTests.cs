/*
 * Defines the checks shared by each CA device test class; every fact here runs once for each
 * concrete subclass. A subclass supplies a ready device and the certificate text that its login
 * dialog shows for a holder. Each test wraps its device calls in a Dialogs scope whose steps pick
 * a holder's certificate and enter the PIN. The checks cover the timestamp round trip, the signing
 * certificate, the seal image read from the key folder under the test base directory, and a login
 * dialog that stays open through wrong input.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CNISClient.CA.CAInterface.Device;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The jobs both CA devices do, on the stand-in key's two holders, each logged in through the
    /// device's login dialog.
    /// </summary>
    public abstract class CADeviceTests
    {
        /// <summary>
        /// These are the two holders' names, ID numbers and PINs. The name is also expected to
        /// appear as CN= in each certificate subject checked below.
        /// </summary>
        protected const string ZhangSan = "Zhang San", ZhangSanIdNo = "110101198001010011", ZhangSanPin = "111111";
        protected const string LiSi = "Li Si", LiSiIdNo = "110101198502020022", LiSiPin = "222222";

        /// <summary>A device made and Init'ed as the client does.</summary>
        protected abstract DefaultCADevice NewDevice();

        /// <summary>A text of the login dialog's entry for the holder's certificate.</summary>
        protected abstract string CertOf(string holder);

        /// <summary>
        /// This is built on each access because it calls the subclass's CertOf, which a field
        /// initializer could not do.
        /// </summary>
        protected Func<Form, bool> LoginZhangSan => Dialogs.Login(CertOf(ZhangSan), ZhangSanPin);

        [Fact]
        public void SignatureAndTimestampThenVerifyTimestampGivesTheSigningTime()
        {
            DefaultCADevice device = NewDevice();
            using (new Dialogs(LoginZhangSan))
            {
                SignResult result = device.SignatureAndTimestamp("脉搏 80", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1");

                string time = device.VerifyTimestamp("脉搏 80", result.timestamp, ZhangSan, ZhangSanIdNo, "u1");
                // The time comes back as text in the form yyyy/MM/dd HH:mm:ss. It is parsed with
                // the same pattern and must fall within one minute of the local clock.
                Assert.Matches(@"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}$", time);
                Assert.InRange(DateTime.ParseExact(time, "yyyy/MM/dd HH:mm:ss", null), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                // The array overload of Timestamp yields results whose first timestamp also
                // verifies.
                Assert.NotNull(device.VerifyTimestamp("脉搏 80", device.Timestamp(new[] { "脉搏 80" }, ZhangSan, ZhangSanIdNo, "u1")[0].timestamp, ZhangSan, ZhangSanIdNo, "u1"));
                // Passing a signature where a timestamp is expected must give null rather than a
                // time.
                Assert.Null(device.VerifyTimestamp("脉搏 80", result.signature, ZhangSan, ZhangSanIdNo, "u1"));
            }
        }

        [Fact]
        public void GetSignCertIsTheHoldersCertificate()
        {
            DefaultCADevice device = NewDevice();
            using (new Dialogs(LoginZhangSan))
            {
                Assert.Contains("CN=" + ZhangSan, device.GetSignCert(ZhangSan, ZhangSanIdNo, "u1").Subject);
            }
        }

        [Fact]
        public void GetUserPicIsTheHoldersSealImage()
        {
            DefaultCADevice device = NewDevice();
            using (new Dialogs(LoginZhangSan))
            {
                // The expected seal is the Base64 of key/zhangsan.png under the test base
                // directory, compared as a string.
                string image = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "key", "zhangsan.png")));
                Assert.Equal(image, device.GetUserPic(ZhangSan, ZhangSanIdNo, "u1"));
            }
        }

        [Fact]
        public void LoginRefusesAWrongPinAndAnotherHoldersCertificateAndStaysOpen()
        {
            DefaultCADevice device = NewDevice();
            // The steps run in order: a wrong PIN, closing its message, choosing LiSi's
            // certificate while ZhangSan signs, closing that message, then Cancel.
            using (Dialogs dialogs = new Dialogs(Dialogs.Login(CertOf(ZhangSan), "000000"), Dialogs.CloseMessage,
                Dialogs.Login(CertOf(LiSi), LiSiPin), Dialogs.CloseMessage, Dialogs.Cancel))
            {
                Assert.Null(device.Signature("血压 120/80", "1", "owner", "desc", ZhangSan, ZhangSanIdNo, "u1"));

                Assert.True(dialogs.Done);
                // Distinct over the seen LoginForm instances: a count of one means the same dialog
                // stayed open through both refusals instead of being reopened.
                Assert.Single(dialogs.Seen.Where(form => form.GetType().Name == "LoginForm").Distinct());
            }
        }
    }
}
