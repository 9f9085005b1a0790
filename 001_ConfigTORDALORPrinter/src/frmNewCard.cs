/*
 * Both constructors load the current user's personal certificate store into certs once and fill
 * the combo box in the same order, so a combo index is also an index into certs. Choosing an entry
 * sets Cert and the read-only SN box from that certificate. The caller reads the result through
 * the properties after OK, which is refused while the name or the certificate is missing. The
 * editing constructor first runs the basic one, then fills the fields and splits the stored PIN
 * into its days and its text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Common;

namespace ConfigTORDALORPrinter
{
    /// <summary>
    /// A card of the direct-sign card list: its name, a certificate of the user's store (Cert is the certificate's
    /// name, SN its serial number), the PIN and for how many days it is kept (0: for good), and the notary flags.
    /// Only a word admin may set the notary flag. Listed by serial number when the card is found by SN.
    /// </summary>
    public class frmNewCard : Form
    {
        private Label lblName;
        private TextBox txtName;
        private Label lblCert;
        private ComboBox cmbCert;
        private Label lblSN;
        private TextBox txtSN;
        private Label lblPIN;
        private TextBox txtPIN;
        private Label lblDays;
        private NumericUpDown numDays;
        private CheckBox chkNotary;
        private CheckBox chkNotaryImg;
        private Button btnOK;
        private Button btnCancel;
        private X509Certificate2[] certs;

        /// <summary>
        /// Ranges from 0 to 3650, the bounds set on numDays.
        /// </summary>
        public int Days { get { return (int)numDays.Value; } }
        public string PIN { get { return txtPIN.Text; } }
        public string CardName { get { return txtName.Text; } }
        /// <summary>
        /// Null until a certificate is chosen or the editing constructor sets it.
        /// </summary>
        public string Cert { get; private set; }
        public string SN { get { return txtSN.Text; } }
        public bool Notary { get { return chkNotary.Checked; } }
        public bool NotaryImg { get { return chkNotaryImg.Checked; } }

        public frmNewCard(bool bWordAdmin, int nLanguage, bool bNew, bool bSNCert)
        {
            InitializeComponent();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Copied to an array so the store can be closed while the certificates stay usable.
            certs = store.Certificates.Cast<X509Certificate2>().ToArray();
            store.Close();
            foreach (X509Certificate2 cert in certs)
                cmbCert.Items.Add(bSNCert ? cert.SerialNumber : cert.GetNameInfo(X509NameType.SimpleName, false));
            // Only the notary flag depends on bWordAdmin; the notary image flag is always
            // editable.
            chkNotary.Enabled = bWordAdmin;
            Text = bNew ? "New Card" : "Edit Card";
            // RightToLeft also decides the language of the message in btnOK_Click.
            if (nLanguage == (int)Language.Hebrew)
            {
                RightToLeft = RightToLeft.Yes;
                Text = bNew ? "כרטיס חדש" : "עריכת כרטיס";
                lblName.Text = "כינוי:";
                lblCert.Text = "תעודה:";
                lblSN.Text = "מספר סידורי:";
                lblPIN.Text = "סיסמה:";
                lblDays.Text = "שמור סיסמה לימים (0 קבוע):";
                chkNotary.Text = "חתימת נוטריון";
                chkNotaryImg.Text = "תמונת נוטריון";
                btnOK.Text = "אישור";
                btnCancel.Text = "בטל";
            }
        }

        /// <summary>
        /// Edits a card. Its stored PIN begins with its expiry, ddMMyy, or "000000" when it is kept for good: the
        /// days left are shown apart, and an expired PIN is empty.
        /// </summary>
        public frmNewCard(bool bWordAdmin, int nLanguage, string sCardName, string sCert, string sPIN, string sSN, bool bNotary, bool bNotaryImg, bool bNew)
            : this(bWordAdmin, nLanguage, bNew, false)
        {
            DateTime dtExpiry;
            txtName.Text = sCardName;
            // A match changes the selection, and the handler then fills Cert and SN from that
            // certificate; the next two lines put the stored values back. With no match the index
            // stays -1 and the handler does not run.
            cmbCert.SelectedIndex = Array.FindIndex(certs, x => x.GetNameInfo(X509NameType.SimpleName, false) == sCert);
            Cert = sCert;
            txtSN.Text = sSN;
            chkNotary.Checked = bNotary;
            chkNotaryImg.Checked = bNotaryImg;
            // Six zeros never parse as ddMMyy, because day 00 is not valid, so a PIN kept for good
            // goes to the else branch.
            if (sPIN.Length >= 6 && DateTime.TryParseExact(sPIN.Substring(0, 6), "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtExpiry))
            {
                // The days from today until expiry; an expiry 10 days ahead shows 10, and a past
                // expiry shows 0.
                numDays.Value = Math.Max(0, (dtExpiry - DateTime.Now.Date).Days);
                // An expiry of today or earlier gives 0 days, so the PIN is cleared.
                sPIN = numDays.Value > 0 ? sPIN.Substring(6) : "";
            }
            else if (sPIN.StartsWith("000000"))
                sPIN = sPIN.Substring(6);
            // A PIN with neither prefix is shown whole.
            txtPIN.Text = sPIN;
        }

        private void cmbCert_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Depends on the items having been added in the same order as certs.
            X509Certificate2 cert = certs[cmbCert.SelectedIndex];
            Cert = cert.GetNameInfo(X509NameType.SimpleName, false);
            txtSN.Text = cert.SerialNumber;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (txtName.Text.Length == 0 || string.IsNullOrEmpty(Cert))
            {
                MessageBox.Show(RightToLeft == RightToLeft.Yes ? "חסר כינוי או תעודה" : "Missing card name or certificate", Text);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lblName = new Label();
            this.txtName = new TextBox();
            this.lblCert = new Label();
            this.cmbCert = new ComboBox();
            this.lblSN = new Label();
            this.txtSN = new TextBox();
            this.lblPIN = new Label();
            this.txtPIN = new TextBox();
            this.lblDays = new Label();
            this.numDays = new NumericUpDown();
            this.chkNotary = new CheckBox();
            this.chkNotaryImg = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numDays)).BeginInit();
            this.SuspendLayout();
            this.lblName.Location = new Point(20, 22);
            this.lblName.AutoSize = true;
            this.lblName.Text = "Card Name:";
            this.txtName.Location = new Point(170, 19);
            this.txtName.Size = new Size(240, 20);
            this.lblCert.Location = new Point(20, 50);
            this.lblCert.AutoSize = true;
            this.lblCert.Text = "Certificate:";
            this.cmbCert.Location = new Point(170, 47);
            this.cmbCert.Size = new Size(240, 21);
            this.cmbCert.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCert.SelectedIndexChanged += new EventHandler(this.cmbCert_SelectedIndexChanged);
            this.lblSN.Location = new Point(20, 78);
            this.lblSN.AutoSize = true;
            this.lblSN.Text = "SN:";
            this.txtSN.Location = new Point(170, 75);
            this.txtSN.Size = new Size(240, 20);
            this.txtSN.ReadOnly = true;
            this.lblPIN.Location = new Point(20, 106);
            this.lblPIN.AutoSize = true;
            this.lblPIN.Text = "Card PIN:";
            this.txtPIN.Location = new Point(170, 103);
            this.txtPIN.Size = new Size(120, 20);
            this.txtPIN.PasswordChar = '*';
            this.lblDays.Location = new Point(20, 134);
            this.lblDays.AutoSize = true;
            this.lblDays.Text = "Keep the PIN for days (0: always):";
            this.numDays.Location = new Point(300, 131);
            this.numDays.Size = new Size(60, 20);
            this.numDays.Maximum = 3650;
            this.chkNotary.Location = new Point(20, 160);
            this.chkNotary.AutoSize = true;
            this.chkNotary.Text = "Notary Signature";
            this.chkNotaryImg.Location = new Point(200, 160);
            this.chkNotaryImg.AutoSize = true;
            this.chkNotaryImg.Text = "Notary Image";
            this.btnOK.Location = new Point(254, 194);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new Point(335, 194);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(430, 232);
            this.Controls.AddRange(new Control[] { this.lblName, this.txtName, this.lblCert, this.cmbCert, this.lblSN, this.txtSN, this.lblPIN,
                this.txtPIN, this.lblDays, this.numDays, this.chkNotary, this.chkNotaryImg, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            ((System.ComponentModel.ISupportInitialize)(this.numDays)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
