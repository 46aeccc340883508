/*
 * Shows a modal login dialog for a certificate on a USB key, chosen by its subject DN. After the
 * PIN opens the certificate and the holder ID number matches, the dialog exposes the certificate,
 * its seal image, the DN and the PIN through read-only properties. AttachXTXApp must run first to
 * fill the DN list. The form creates and keeps its own JITVCTKEx, so the key session opened here
 * lives in that object, and the caller gets the DN and PIN instead. A failure shows a message and
 * keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using JITComVCTKExLib;

namespace CNISClient.CA.CAJLAXImpl
{
    /// <summary>
    /// USB-key login dialog: the holder picks a certificate on the key and enters its PIN. On success
    /// the certificate's details, its DN and the PIN are left in the properties; on Cancel they stay
    /// empty.
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// Holds the selected certificate and its opened key between SetCert and SetPinCode. It is
        /// reused across retries, and each SetCert call clears the previously opened key.
        /// </summary>
        private readonly JITVCTKEx vctk = new JITVCTKEx();
        private string empIdNo;

        private readonly Label lblEmp = new Label { Location = new Point(12, 12), Size = new Size(400, 20) };
        private readonly ComboBox cboCert = new ComboBox { Name = "cboCert", Location = new Point(80, 40), Size = new Size(332, 20), DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtPin = new TextBox { Name = "txtPin", Location = new Point(80, 70), Size = new Size(332, 20), PasswordChar = '*' };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "确定", Location = new Point(256, 104) };
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new Point(337, 104), DialogResult = DialogResult.Cancel };

        public string StrCertId { get; private set; }
        public string StrUserCert { get; private set; }
        public string StrCertvalidDateStart { get; private set; }
        public string StrCertvalidDateEnd { get; private set; }
        public string StrPicBase64 { get; private set; }
        public string StrEmpIdNo { get; private set; }
        public string KeyPassword { get; private set; }
        public string CertDN { get; private set; }

        public LoginForm()
        {
            Text = "证书登录";
            ClientSize = new Size(424, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Controls.AddRange(new Control[]
            {
                lblEmp, new Label { Text = "证书", Location = new Point(12, 43), Size = new Size(60, 20) }, cboCert,
                new Label { Text = "PIN码", Location = new Point(12, 73), Size = new Size(60, 20) }, txtPin, btnOk, btnCancel
            });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            btnOk.Click += BtnOk_Click;
        }

        public void AttachXTXApp(string empName, string empIdNo)
        {
            this.empIdNo = empIdNo;
            lblEmp.Text = "请 " + empName + " (" + empIdNo + ") 登录";
            // The items are subject DNs, which SetCert later matches exactly against each
            // certificate's subject.
            cboCert.Items.AddRange(vctk.GetCertList());
            if (cboCert.Items.Count > 0)
            {
                cboCert.SelectedIndex = 0;
            }
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            string dn = (string)cboCert.SelectedItem;
            // SetCert and SetPinCode report through GetErrorCode rather than return values. The
            // PIN is therefore tried only when selection succeeded, and the single check below
            // catches a failure from either step.
            vctk.SetCert("SC", dn, "", "", "", "");
            if (vctk.GetErrorCode() == 0)
            {
                vctk.SetPinCode(txtPin.Text);
            }
            if (vctk.GetErrorCode() != 0)
            {
                MessageBox.Show(vctk.GetErrorMessage(vctk.GetErrorCode()), "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string certBase64 = vctk.GetCertStr();
            // The certificate is parsed here to read its serial number, validity and subject.
            X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(certBase64));
            // Takes the text after SERIALNUMBER= up to the next comma. When the subject has no
            // such attribute, Groups[1].Value is an empty string and the check below refuses the
            // login unless empIdNo is empty too.
            string idNo = Regex.Match(cert.Subject, @"SERIALNUMBER=([^,]+)").Groups[1].Value;
            if (idNo != empIdNo)
            {
                MessageBox.Show("证书持有者身份证号(" + idNo + ")与登录用户(" + empIdNo + ")不符", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Here the ID is the certificate's hexadecimal serial number rather than the DN chosen
            // in the list.
            StrCertId = cert.SerialNumber;
            StrUserCert = certBase64;
            // Both validity bounds are local time formatted as 14 digits, from year down to
            // second.
            StrCertvalidDateStart = cert.NotBefore.ToString("yyyyMMddHHmmss");
            StrCertvalidDateEnd = cert.NotAfter.ToString("yyyyMMddHHmmss");
            StrEmpIdNo = idNo;
            StrPicBase64 = vctk.GetSealPic();
            // The typed PIN is handed back to the caller together with the DN.
            KeyPassword = txtPin.Text;
            CertDN = dn;
            DialogResult = DialogResult.OK;
        }
    }
}
