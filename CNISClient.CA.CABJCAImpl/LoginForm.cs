/*
 * Shows a modal login dialog for a certificate on a USB key. Once the PIN opens the certificate
 * and its holder ID number matches the expected employee, the dialog exposes the certificate
 * details and seal image through read-only properties. The caller must call AttachXTXApp before
 * showing the form, because that call fills the certificate list and supplies the engine that
 * BtnOk_Click logs in with. The login is kept inside that engine, so the caller's own engine
 * instance is the one left logged in. A failure shows a message and keeps the dialog open for
 * another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CNISClient.CA.CABJCAImpl
{
    /// <summary>
    /// USB-key login dialog: the holder picks a certificate on the key and enters its PIN. On success
    /// the certificate's details are left in the Str* properties; on Cancel they stay empty.
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// Set only by AttachXTXApp, and BtnOk_Click uses it, so AttachXTXApp has to run before the
        /// dialog is shown.
        /// </summary>
        private XTXAppCOMLib.XTXApp xtxapp;
        private BJCA_SVS_CLIENTCOMLib.BJCASVSEngine svs;
        private GETKEYPICLib.GetPic pic;
        /// <summary>
        /// The expected holder ID number, compared with the certificate's CERT_HOLDER_ID_NO value
        /// as an exact, case-sensitive string match.
        /// </summary>
        private string empIdNo;

        private readonly Label lblEmp = new Label { Location = new Point(12, 12), Size = new Size(300, 20) };
        private readonly ComboBox cboCert = new ComboBox { Name = "cboCert", Location = new Point(80, 40), Size = new Size(232, 20), DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtPin = new TextBox { Name = "txtPin", Location = new Point(80, 70), Size = new Size(232, 20), PasswordChar = '*' };
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "确定", Location = new Point(156, 104) };
        /// <summary>
        /// Its DialogResult closes the dialog as Cancel without running BtnOk_Click, so every Str*
        /// property stays null.
        /// </summary>
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new Point(237, 104), DialogResult = DialogResult.Cancel };

        public string StrCertId { get; private set; }
        public string StrUserCert { get; private set; }
        public string StrCertvalidDateStart { get; private set; }
        public string StrCertvalidDateEnd { get; private set; }
        public string StrPicBase64 { get; private set; }
        public string StrEmpIdNo { get; private set; }

        public LoginForm()
        {
            Text = "证书登录";
            ClientSize = new Size(324, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Controls.AddRange(new Control[]
            {
                lblEmp, new Label { Text = "证书", Location = new Point(12, 43), Size = new Size(60, 20) }, cboCert,
                new Label { Text = "PIN码", Location = new Point(12, 73), Size = new Size(60, 20) }, txtPin, btnOk, btnCancel
            });
            // Enter in the PIN box triggers btnOk, and Escape triggers btnCancel.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            btnOk.Click += BtnOk_Click;
        }

        /// <summary>
        /// Keeps the device's own engines, so the key session opened here is the one it signs with.
        /// </summary>
        public void AttachXTXApp(XTXAppCOMLib.XTXApp xtxapp, BJCA_SVS_CLIENTCOMLib.BJCASVSEngine svs, GETKEYPICLib.GetPic pic, string empName, string empIdNo)
        {
            this.xtxapp = xtxapp;
            this.svs = svs;
            this.pic = pic;
            this.empIdNo = empIdNo;
            lblEmp.Text = "请 " + empName + " (" + empIdNo + ") 登录";
            // The items are certificate IDs; the first one is preselected when the key has any.
            cboCert.Items.AddRange(xtxapp.SOF_GetUserList());
            if (cboCert.Items.Count > 0)
            {
                cboCert.SelectedIndex = 0;
            }
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            string certId = (string)cboCert.SelectedItem;
            // Login opens the certificate's private key with the PIN and keeps it inside xtxapp
            // under certId. A false result shows the engine's last error message and leaves the
            // dialog open.
            if (!xtxapp.SOF_Login(certId, txtPin.Text))
            {
                MessageBox.Show(xtxapp.SOF_GetLastErrMsg(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string cert = xtxapp.SOF_ExportUserCert(certId);
            // The holder ID is read from the exported Base64 certificate. For example, a
            // certificate holding A123 when empIdNo is A124 is refused even though the PIN was
            // right, and that login stays recorded in xtxapp.
            string idNo = xtxapp.SOF_GetCertInfo(cert, XTXAppCOMLib.XTXApp.CERT_HOLDER_ID_NO);
            if (idNo != empIdNo)
            {
                MessageBox.Show("证书持有者身份证号(" + idNo + ")与登录用户(" + empIdNo + ")不符", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // These are set only after both checks pass, so a caller sees either all of them
            // filled or none of them.
            StrCertId = certId;
            StrUserCert = cert;
            StrCertvalidDateStart = xtxapp.SOF_GetCertInfo(cert, XTXAppCOMLib.XTXApp.CERT_VALID_START);
            StrCertvalidDateEnd = xtxapp.SOF_GetCertInfo(cert, XTXAppCOMLib.XTXApp.CERT_VALID_END);
            StrEmpIdNo = idNo;
            // The seal image is looked up by the same certificate ID that was chosen in the list.
            StrPicBase64 = pic.GetPicBase64(certId);
            // Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
        }
    }
}
