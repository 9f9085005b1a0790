/*
 * Lets the user view and edit nine CRL location strings kept in application settings under the
 * keys CRL1 to CRL9. The constructor fills the nine text boxes from settings, Save copies the
 * boxes back and persists them, and Restore overwrites all nine settings with built-in URLs,
 * persists them and then reloads the boxes. Each text box is tied to the setting with the same
 * number, so adding a slot needs a key, a box and a matching line in all three places.
 */
using System;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using System.Security.Cryptography.X509Certificates;
using SignLib;
using iTextSharp.text;
using MetroFramework.Forms;

namespace DSigner
{
    public partial class frmConfigCRL : MetroForm
    {
        public frmConfigCRL()
        {
            InitializeComponent();
            // InitializeComponent must run first so the text boxes exist; a null setting value
            // would make ToString throw here.
            txtCRL1.Text = Properties.Settings.Default["CRL1"].ToString();
            txtCRL2.Text = Properties.Settings.Default["CRL2"].ToString();
            txtCRL3.Text = Properties.Settings.Default["CRL3"].ToString();
            txtCRL4.Text = Properties.Settings.Default["CRL4"].ToString();
            txtCRL5.Text = Properties.Settings.Default["CRL5"].ToString();
            txtCRL6.Text = Properties.Settings.Default["CRL6"].ToString();
            txtCRL7.Text = Properties.Settings.Default["CRL7"].ToString();
            txtCRL8.Text = Properties.Settings.Default["CRL8"].ToString();
            txtCRL9.Text = Properties.Settings.Default["CRL9"].ToString();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Closes without touching settings, so unsaved edits in the boxes are dropped.
            Close();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Text is stored as typed, with no URL or emptiness check; an empty box saves an empty
            // string.
            Properties.Settings.Default["CRL1"] = txtCRL1.Text;
            Properties.Settings.Default["CRL2"] = txtCRL2.Text;
            Properties.Settings.Default["CRL3"] = txtCRL3.Text;
            Properties.Settings.Default["CRL4"] = txtCRL4.Text;
            Properties.Settings.Default["CRL5"] = txtCRL5.Text;
            Properties.Settings.Default["CRL6"] = txtCRL6.Text;
            Properties.Settings.Default["CRL7"] = txtCRL7.Text;
            Properties.Settings.Default["CRL8"] = txtCRL8.Text;
            Properties.Settings.Default["CRL9"] = txtCRL9.Text;
            // Until Save runs, the new values live only in memory for this run.
            Properties.Settings.Default.Save();

            MessageBox.Show("Save Completed");
        }

        private void BtnRestore_Click(object sender, EventArgs e)
        {
            // Overwrites and persists at once, with no prompt, discarding any edits in the boxes.
            Properties.Settings.Default["CRL1"] = "http://crl1.hongkongpost.gov.hk/crl/eCertCA1-10CRL1.crl";
            Properties.Settings.Default["CRL2"] = "http://crl1.hongkongpost.gov.hk/crl/eCertCA1-14CRL1.crl";
            Properties.Settings.Default["CRL3"] = "http://crl1.hongkongpost.gov.hk/crl/eCertCA1-15CRL1.crl";
            Properties.Settings.Default["CRL4"] = "http://crl1.eCert.gov.hk/crl/eCertCA2-15CRL1.crl";
            Properties.Settings.Default["CRL5"] = "http://crl1.eCert.gov.hk/crl/eCertCA2-17CRL1.crl";
            Properties.Settings.Default["CRL6"] = "http://crl1.eCert.gov.hk/crl/eCertSCA3-17CRL1.crl";
            Properties.Settings.Default["CRL7"] = "http://dg-sign.com/CRL1/SignCa1.crl";
            Properties.Settings.Default["CRL8"] = "http://dg-sign.com/CRL2/SignCa2.crl";
            Properties.Settings.Default["CRL9"] = "http://dg-sign.com/CRL3/SignCa3.crl";
            Properties.Settings.Default.Save();

            // Reloading the boxes shows the defaults just written; without it, the old text would
            // stay on screen and a later Save would write it back over them.
            txtCRL1.Text = Properties.Settings.Default["CRL1"].ToString();
            txtCRL2.Text = Properties.Settings.Default["CRL2"].ToString();
            txtCRL3.Text = Properties.Settings.Default["CRL3"].ToString();
            txtCRL4.Text = Properties.Settings.Default["CRL4"].ToString();
            txtCRL5.Text = Properties.Settings.Default["CRL5"].ToString();
            txtCRL6.Text = Properties.Settings.Default["CRL6"].ToString();
            txtCRL7.Text = Properties.Settings.Default["CRL7"].ToString();
            txtCRL8.Text = Properties.Settings.Default["CRL8"].ToString();
            txtCRL9.Text = Properties.Settings.Default["CRL9"].ToString();
        }
    }
}
