/*
 * Collects the details of a licence request and passes them to EmailUtility.SendLicense. The
 * e-mail field starts from the saved _LicenseEmail, and the request text starts with the machine
 * and user names, which the user may edit. The form closes only when the send reports success.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;

namespace ConfigTORDALORPrinter
{
    /// <summary>
    /// Asks the vendor for a licence: the user's name, company and e-mail address (kept as _LicenseEmail, the sender
    /// of the SMTP mail) and the request text, which names this computer and user; Send mails it through
    /// EmailUtility.SendLicense, by SMTP or through Outlook.
    /// </summary>
    public class frmLicense : Form
    {
        private Label lblName;
        private TextBox txtName;
        private Label lblCompany;
        private TextBox txtCompany;
        private Label lblEmail;
        private TextBox txtEmail;
        private Label lblRequest;
        private TextBox txtRequest;
        private RadioButton rdoOutlook;
        private RadioButton rdoSMTP;
        private Button btnSend;
        private Button btnCancel;
        private Configure config = new Configure(ConfigForm.sIniPath);

        public frmLicense()
        {
            InitializeComponent();
            txtEmail.Text = config._LicenseEmail;
            txtRequest.Text = "Computer: " + Environment.MachineName + ", User: " + Environment.UserName;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Saved at once, before the send, so the address is kept even when sending fails.
            config._LicenseEmail = txtEmail.Text;
            // False keeps the dialog open with no message here; rdoSMTP unchecked means the other
            // radio button, which is checked by default.
            if (EmailUtility.SendLicense(txtRequest.Text, txtName.Text, txtCompany.Text, rdoSMTP.Checked))
            {
                MessageBox.Show("The license request was sent.", Text);
                DialogResult = DialogResult.OK;
            }
        }

        private void InitializeComponent()
        {
            this.lblName = new Label();
            this.txtName = new TextBox();
            this.lblCompany = new Label();
            this.txtCompany = new TextBox();
            this.lblEmail = new Label();
            this.txtEmail = new TextBox();
            this.lblRequest = new Label();
            this.txtRequest = new TextBox();
            this.rdoOutlook = new RadioButton();
            this.rdoSMTP = new RadioButton();
            this.btnSend = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblName.Location = new Point(20, 22);
            this.lblName.AutoSize = true;
            this.lblName.Text = "Name:";
            this.txtName.Location = new Point(130, 19);
            this.txtName.Size = new Size(260, 20);
            this.lblCompany.Location = new Point(20, 50);
            this.lblCompany.AutoSize = true;
            this.lblCompany.Text = "Company:";
            this.txtCompany.Location = new Point(130, 47);
            this.txtCompany.Size = new Size(260, 20);
            this.lblEmail.Location = new Point(20, 78);
            this.lblEmail.AutoSize = true;
            this.lblEmail.Text = "E-Mail:";
            this.txtEmail.Location = new Point(130, 75);
            this.txtEmail.Size = new Size(260, 20);
            this.lblRequest.Location = new Point(20, 106);
            this.lblRequest.AutoSize = true;
            this.lblRequest.Text = "License request:";
            this.txtRequest.Location = new Point(130, 103);
            this.txtRequest.Size = new Size(260, 60);
            this.txtRequest.Multiline = true;
            this.rdoOutlook.Location = new Point(130, 172);
            this.rdoOutlook.AutoSize = true;
            this.rdoOutlook.Checked = true;
            this.rdoOutlook.Text = "Send by Outlook";
            this.rdoSMTP.Location = new Point(260, 172);
            this.rdoSMTP.AutoSize = true;
            this.rdoSMTP.Text = "Send by SMTP";
            this.btnSend.Location = new Point(234, 206);
            this.btnSend.Size = new Size(75, 23);
            this.btnSend.Text = "Send";
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            this.btnCancel.Location = new Point(315, 206);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(410, 245);
            this.Controls.AddRange(new Control[] { this.lblName, this.txtName, this.lblCompany, this.txtCompany, this.lblEmail, this.txtEmail,
                this.lblRequest, this.txtRequest, this.rdoOutlook, this.rdoSMTP, this.btnSend, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = "License";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
