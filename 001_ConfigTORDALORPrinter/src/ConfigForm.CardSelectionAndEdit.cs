/*
 * Handles choosing and editing saved signing certificates on the configuration form, along with a
 * few checkbox-driven enable toggles and a file picker. Each stored PIN starts with a
 * six-character prefix, either a ddMMyy expiry date or "000000" for no expiry, followed by the PIN
 * itself. The selection handler decodes that prefix, shows the certificate's PIN, serial and text,
 * and enables or disables the signature-appearance controls by the certificate's notary flag. The
 * edit handler rebuilds a certificate from the edit dialog, swaps it into CertList and the combo
 * box, and reselects it so the selection handler shows it again. CertList entries and combo items
 * are matched only by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using Common;

namespace ConfigTORDALORPrinter
{
    public partial class ConfigForm : Form
    {
        private void cmbCertName_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // This runs before the lookup, so the current certificate is cleared even when no
            // entry in CertList matches the combo text.
            SignUtility.DeleteCurCert();
            SignCertificate cert = CertList.Find(x => x.Name == cmbCertName.Text);
            if (cert == null)
                return;

            String sPIN = cert.PIN;
            String sSN;
            bool bNotary;

            if (sPIN.Length > 0)
            {
                String sPrefix = sPIN;
                // A stored value longer than six characters is split into a prefix and the PIN, so
                // "0000001234" gives prefix "000000" and PIN "1234".
                if (sPrefix.Length > 6)
                {
                    sPIN = sPrefix.Substring(6);
                    sPrefix = sPrefix.Substring(0, 6);
                    if (sPrefix != "000000")
                    {
                        try
                        {
                            // A prefix that is not a valid ddMMyy date throws here, and the catch
                            // block treats the PIN as permanent.
                            DateTime dtExpiry = DateTime.ParseExact(sPrefix, "ddMMyy", CultureInfo.InvariantCulture);
                            // Days are counted from today's date. Zero or fewer means the saved
                            // PIN has expired, so the configured PIN is cleared and neither shown nor
                            // used for the serial number.
                            int days = Convert.ToInt32((dtExpiry - System.DateTime.Now.Date).TotalDays);
                            if (days <= 0)
                            {
                                if (bHeb)
                                {
                                    lblSaveSign.Text = "סיסמה לא נשמרה";
                                }
                                else
                                {
                                    lblSaveSign.Text = "PIN not Saved";
                                }
                                config._PIN = "";
                                sPIN = "";
                            }
                            else if (bHeb)
                            {
                                lblSaveSign.Text = "סיסמה שמורה ל-" + days.ToString() + " ימים";
                            }
                            else
                            {
                                lblSaveSign.Text = "PIN saved for " + days.ToString() + " days";
                            }
                        }
                        catch (Exception)
                        {
                            if (bHeb)
                            {
                                lblSaveSign.Text = "סיסמה נשמרה קבוע ";
                            }
                            else
                            {
                                lblSaveSign.Text = "PIN permanently saved ";
                            }
                            // In this case the PIN field shows "000000" followed by the whole
                            // stored value, prefix included.
                            sPrefix = "000000";
                            sPIN = sPrefix + cert.PIN;   // add back perm day
                        }
                    }
                    else
                    {
                        if (bHeb)
                        {
                            lblSaveSign.Text = "סיסמה נשמרה קבוע ";
                        }
                        else
                        {
                            lblSaveSign.Text = "PIN permanently saved ";
                        }
                    }
                }
                else
                {
                    // A non-empty value of six characters or fewer is treated as a PIN with no
                    // prefix, so "1234" is shown as "0000001234".
                    if (bHeb)
                    {
                        lblSaveSign.Text = "סיסמה נשמרה קבוע ";
                    }
                    else
                    {
                        lblSaveSign.Text = "PIN permanently saved ";
                    }
                    sPrefix = "000000";
                    sPIN = sPrefix + cert.PIN;
                }
            }
            else
            {
                // An empty stored PIN leaves sPIN empty, so no serial number is derived below.
                if (bHeb)
                {
                    lblSaveSign.Text = "סיסמה לא נשמרה";
                }
                else
                {
                    lblSaveSign.Text = "PIN not Saved";
                }
            }

            sSN = cert.SN;
            txtCertificate.Text = cert.Cert;

            if (bHeb)
            {
                lblNotary.Text = cert.Notary == "1" ? " חתימת נוטריון מיקום חתימה מומלץ 50\\620" : "אינו חתימת נוטריון";
            }
            else
            {
                lblNotary.Text = cert.Notary == "1" ? "Notary Signature Recommended location 50/620 " : "No notary sign";
            }

            // A serial number is derived from the PIN only when the certificate has none stored
            // and a usable PIN remains after the expiry check.
            if (sSN.Length == 0 && sPIN.Length > 0)
            {
                sSN = SignUtility.GetSerialNumber(sPIN, "");
            }

            txtPin.Text = sPIN;
            txtSN.Text = sSN;
            bNotary = cert.Notary == "1";
            // Both branches set every appearance control to !bNotary, so a notary certificate
            // disables them all and hides the image, and any other certificate enables them. Only
            // the notary branch also forces whole-page placement.
            if (bNotary)
            {
                rdoPage.Checked = true;
                chkRTL.Enabled = rdoLastPage.Enabled = !bNotary;
                chkDate.Enabled = chkRTL.Enabled;
                chkLabels.Enabled = chkDate.Enabled;
                chkVisible.Enabled = chkDate.Enabled;
                rdoWithText.Enabled = chkDate.Enabled;
                rdoBG.Enabled = chkDate.Enabled;
                rdoNoText.Enabled = chkDate.Enabled;
                picImage.Visible = chkDate.Enabled;
                btnImage.Enabled = chkDate.Enabled;
                txtImage.Enabled = chkDate.Enabled;
                txtReason.Enabled = chkDate.Enabled;
                txtLoc.Enabled = chkDate.Enabled;
                txtInfo.Enabled = chkDate.Enabled;
                txtBy.Enabled = chkDate.Enabled;
                txtWidth.Enabled = chkDate.Enabled;
                txtHeight.Enabled = chkDate.Enabled;
            }
            else
            {
                chkRTL.Enabled = rdoLastPage.Enabled = !bNotary;
                chkDate.Enabled = chkRTL.Enabled;
                chkLabels.Enabled = chkDate.Enabled;
                chkVisible.Enabled = chkDate.Enabled;
                rdoWithText.Enabled = chkDate.Enabled;
                rdoBG.Enabled = chkDate.Enabled;
                rdoNoText.Enabled = chkDate.Enabled;
                picImage.Visible = chkDate.Enabled;
                btnImage.Enabled = chkDate.Enabled;
                txtImage.Enabled = chkDate.Enabled;
                txtReason.Enabled = chkDate.Enabled;
                txtLoc.Enabled = chkDate.Enabled;
                txtInfo.Enabled = chkDate.Enabled;
                txtBy.Enabled = chkDate.Enabled;
                txtWidth.Enabled = chkDate.Enabled;
                txtHeight.Enabled = chkDate.Enabled;
            }
        }
        private void btnEdit_Click(object sender, EventArgs e)
        {
            // bWordAdmin is true only when Notary is zero, and the dialog receives it as its first
            // argument.
            bool bWordAdmin = Notary == 0;

            // With no card selected there is nothing to look up, so the dialog is not opened.
            if (cmbCertName.Text.Length==0)
            {
                return;
            }
            SignCertificate cert = CertList.Find(x => x.Name == cmbCertName.Text);
            // The dialog gets the full stored PIN from cert.PIN, prefix included, not the decoded
            // text in txtPin.
            frmNewCard frmNew = new frmNewCard(bWordAdmin, config._Language, cmbCertName.Text, txtCertificate.Text, cert.PIN, txtSN.Text, cert.Notary == "1", config._NotaryImg == 1, false);
            frmNew.ShowDialog(this);
            if (frmNew.DialogResult == DialogResult.OK)
            {
                config._NotaryImg = frmNew.NotaryImg ? 1 : 0;
                // The old entry is removed first so that keeping the same name does not count as a
                // clash. If another card already uses the new name, the old entry is put back and
                // the combo box is left unchanged.
                CertList.Remove(cert);
                var sameName = CertList.Find(x => x.Name == frmNew.CardName);
                if (sameName != null)
                {
                    MessageBox.Show("Card with same name already exists");
                    CertList.Add(cert);
                    return;
                }
                cmbCertName.Items.Remove(cmbCertName.Text);
                // The PIN prefix is rebuilt from the day count the dialog returns. For example, 30
                // days gives the date 30 days from now as ddMMyy in front of the PIN, while zero
                // or fewer days gives "000000", meaning no expiry.
                int days = frmNew.Days;
                string sPin = frmNew.PIN;
                if (days > 0)
                {
                    DateTime newDate = DateTime.Now.AddDays(days);
                    sPin = String.Format("{0:ddMMyy}{1}", newDate, sPin);
                }
                else
                {
                    sPin = "000000" + sPin;
                }
                // A new SignCertificate replaces the old one rather than changing it, and it is
                // added at the end of both CertList and the combo items.
                cert = new SignCertificate(frmNew.CardName, frmNew.Cert, sPin, frmNew.SN, frmNew.Notary);
                CertList.Add(cert);
                cmbCertName.Items.Add(cert.Name);
                // Selecting the last combo item picks the card just added, so the selection
                // handler decodes its prefix and refreshes the fields.
                cmbCertName.SelectedIndex = cmbCertName.Items.Count - 1;
            }

        }

        private void chkExtAfter_CheckedChanged(object sender, EventArgs e)
        {
            // The external-program path, its label and its browse button are enabled only while
            // the checkbox is ticked.
            txtExtAfter.Enabled = chkExtAfter.Checked;
            lblExtAfter.Enabled = chkExtAfter.Checked;
            btnExtAfter.Enabled = chkExtAfter.Checked;
        }

        private void btnExtAfter_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Title = "Open External software";
                ofd.Filter = "";

                // String.Format with no arguments returns the filter text unchanged, so this only
                // replaces the empty filter with an EXE filter plus an all-files filter.
                ofd.Filter = string.Format("EXE Files (*.exe)|*.exe|All Files (*.*)|*.*");


                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The chosen file is only written into the text box and is not checked here.
                    txtExtAfter.Text = ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                // An exception while opening the dialog is shown in a message box and not passed
                // on.
                MessageBox.Show(ex.Message);
            }
        }

        private void chkDynamicSign_CheckedChanged(object sender, EventArgs e)
        {
            // The extra dynamic-sign option can be changed only while dynamic signing is ticked.
            chkMoreDynamicSign.Enabled = chkDynamicSign.Checked;
        }

        private void txtPin_TextChanged(object sender, EventArgs e)
        {

        }

        private void chkNotary_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void chkSNCert_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit dispose with components present, and
            // base.Dispose then runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
