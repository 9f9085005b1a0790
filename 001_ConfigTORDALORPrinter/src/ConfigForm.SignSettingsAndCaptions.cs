/*
 * Copies the printer's signing settings between the shared config object and the form's controls,
 * handles the dialog's OK, Cancel and Apply buttons and the enable/disable handlers for mail,
 * archive and external-file options, and sets every caption in Hebrew or English. LoadSignSettings
 * fills the controls and rebuilds CertList, the in-memory list of signing certificates whose PINs
 * are held decrypted. SaveSignSettings serializes that same list back into config with each PIN
 * encrypted. Both the notary label and refreshControls choose their text from bHeb, and the Notary
 * field carries a flag between a load and a later save.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Common;
using System.Drawing;
using System.Timers;

namespace ConfigTORDALORPrinter
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Reads every signing field from config into the controls, then enables only the tab that
        /// matches the sign type.
        /// </summary>
        private void LoadSignSettings()
        {
            // Any exception stops loading where it happens and shows a message; controls filled
            // before that point keep their new values, and those after it keep what they had.
            try
            {
                // Sign type 1 also reads the card, server and port fields; every type, including 0,
                // then loads all the certificate, image-only and ValroTo fields below.
                if (config._SignType == 1)
                {
                    // SafeNet Auto
                    txtCardName.Text = config._SSCard;
                    txtServerName.Text = config._SSServer;
                    txtSignPort.Text = config._SSPort.ToString();
                }
                {
                    // Kept in a form field so SaveSignSettings can latch it on without reading
                    // config again.
                    Notary = config._Notary;
                    // Only the stored value 1 checks the box; 0 or any other number leaves it
                    // clear.
                    chkByDemand.Checked = config._ByDemand == 1 ? true : false;
                    chkSNCert.Checked = config._SNCert == 1 ? true : false;
                    // A fresh list on each load, so loading twice does not double the entries.
                    CertList = new List<SignCertificate>();

                    // Load cert list
                    cmbCertName.Items.Clear();

                    // A stored single certificate with no list yet is turned into a one-entry
                    // list, so the code below always reads certificates from _CertList.
                    if (config._CertList.Length == 0 && config._Certificate.Length > 0)
                    {
                        //No list yet ==> put certificate into the list
                        string pin = "";
                        // If the stored PIN cannot be decrypted the exception is swallowed and the
                        // entry gets an empty PIN.
                        try { pin = CryptUtility.Decrypt(config._PIN, "CRYPT_KEY_PLACEHOLDER"); } catch (Exception) { }
                        SignCertificate cert = new SignCertificate(config._Certificate, config._Certificate, pin, config._SerialNumber, false);
                        CertList.Add(cert);
                        string lst = "";
                        // Encrypts a copy, so the entry added here keeps its decrypted PIN in
                        // memory, as the entries parsed below do.
                        foreach (SignCertificate crt in CertList)
                        {
                            SignCertificate Cert = new SignCertificate(crt);
                            Cert.PIN = CryptUtility.Encrypt(Cert.PIN, "CRYPT_KEY_PLACEHOLDER");
                            lst += Cert.GetCertString() + "|";
                        }
                        // Entries are joined with '|' and the trailing one is trimmed, e.g.
                        // entries A and B become "A|" then "A|B|", stored as "A|B".
                        config._CertList = lst.TrimEnd('|');

                        // Add Display Name to the List control
                        cmbCertName.Items.Add(cert.Name);
                        // The parsing loop below finds this name already in the combo box and
                        // skips it, so the migrated certificate is listed once.
                        cmbCertName.SelectedIndex = 0;
                    }

                    // Split Certificate list using delimiter
                    if (config._CertList.Length > 0)
                    {
                        // Empty pieces, such as the gap in "A||B" or a wholly empty string, are
                        // skipped by the length check below.
                        string[] strCertList = config._CertList.Split('|');
                        foreach (string certstr in strCertList)
                        {
                            // Re-create Cert object
                            if (certstr.Length > 0)
                            {
                                SignCertificate cert = new SignCertificate(certstr);
                                // A PIN that fails to decrypt is left as it was stored rather than
                                // stopping the load.
                                try { cert.PIN = CryptUtility.Decrypt(cert.PIN, "CRYPT_KEY_PLACEHOLDER"); }
                                catch { }
                                // Names are unique: a later entry with a name already shown is
                                // dropped from both the list and the combo box. Both are appended
                                // in the same order, so a CertList index matches the same combo
                                // item.
                                if (!cmbCertName.Items.Contains(cert.Name))
                                {
                                    CertList.Add(cert);
                                    cmbCertName.Items.Add(cert.Name);
                                }
                            }
                        }
                        // Select Cert
                        if (config._SignName.Length > 0)
                        {
                            // When no certificate has the saved name, the combo selection, the
                            // notary label and the control states below are left unchanged.
                            SignCertificate SignCert = CertList.Find(x => x.Name == config._SignName);
                            if (SignCert != null)
                            {
                                int index = cmbCertName.FindStringExact(SignCert.Name);
                                cmbCertName.SelectedIndex = index;
                            }
                            if (SignCert != null)
                            {
                                // Label Notary
                                if (bHeb)
                                    lblNotary.Text = SignCert.Notary == "1" ? " חתימת נוטריון מיקום חתימה מומלץ 50\\620" : "אינו חתימת נוטריון";
                                else
                                    lblNotary.Text = SignCert.Notary == "1" ? "Notary Signature Recommended location 50/620 " : "No notary sign";
                                // The chained assignment gives every control the same value: a
                                // notary certificate (Notary "1") disables the text, image and
                                // size options and hides the preview, while any other value
                                // enables them.
                                chkDate.Enabled = chkRTL.Enabled = chkLabels.Enabled = chkVisible.Enabled = rdoWithText.Enabled = rdoBG.Enabled = rdoNoText.Enabled = picImage.Visible =
                                    btnImage.Enabled = txtImage.Enabled = txtReason.Enabled = txtLoc.Enabled = txtInfo.Enabled = txtBy.Enabled = txtWidth.Enabled = txtHeight.Enabled = SignCert.Notary != "1";
                            }
                        }
                    }

                    // Default
                    chkPin.Checked = (config._EmptyPIN == 0);
                    chkVisible.Checked = config._Visible == 1;
                    // The signature and image group boxes follow the visible check box, so an
                    // invisible signature greys out its layout options.
                    grSign.Enabled = grImage.Enabled = chkVisible.Checked ? true : false;
                    // Page
                    txtLeft.Text = config._Left.ToString();
                    txtTop.Text = config._Top.ToString();
                    txtWidth.Text = config._Width.ToString();
                    txtHeight.Text = config._Height.ToString();
                    chkRTL.Checked = (config._RTL == 1);
                    // Page is stored as text: "0" means all pages, "-1" the last page, and any
                    // other text, e.g. "5", is a page number shown in the page box.
                    if (config._Page != "0" && config._Page != "-1")
                    {
                        rdoPage.Checked = true;
                        txtPage.Enabled = true;
                        txtPage.Text = config._Page;
                    }
                    else if (config._Page == "-1")
                    {
                        rdoLastPage.Checked = true;
                        txtPage.Enabled = false;
                    }
                    else
                    {
                        rdoAllPages.Checked = true;
                        txtPage.Enabled = false;
                    }
                    // Info
                    txtReason.Text = config._Reason;
                    txtLoc.Text = config._Location;
                    txtInfo.Text = config._Information;
                    txtBy.Text = config._By;
                    chkDate.Checked = config._Date == 1;
                    chkLabels.Checked = config._Labels == 1;
                    txtImage.Text = config._ImagePath;
                    // ImageView 1 means image with text, -1 image only, 0 image as background;
                    // another value unchecks all three radios.
                    rdoWithText.Checked = config._ImageView == 1;
                    rdoNoText.Checked = config._ImageView == -1;
                    rdoBG.Checked = config._ImageView == 0;
                    // The file is checked first so a missing path leaves the preview empty; a file
                    // that exists but is not an image throws and ends the load through the catch.
                    // A Bitmap loaded from a path keeps that file open while the picture box holds
                    // it.
                    if (File.Exists(config._ImagePath))
                    {
                        Bitmap bmp = new Bitmap(config._ImagePath);
                        picImage.SizeMode = PictureBoxSizeMode.StretchImage;
                        picImage.Image = bmp;
                    }
                    // Image only
                    txtIOLeft.Text = config._IOLeft.ToString();
                    txtIOTop.Text = config._IOTop.ToString();
                    txtIOWidth.Text = config._IOWidth.ToString();
                    txtIOHeight.Text = config._IOHeight.ToString();
                    // Same page encoding as above, tested in a different order: "-1" last, "0"
                    // all, anything else a page number.
                    if (config._IOPage == "-1")
                    {
                        rdoIOLast.Checked = true;
                        txtIOPage.Enabled = false;
                    }
                    else if (config._IOPage == "0")
                    {
                        rdoIOAll.Checked = true;
                        txtIOPage.Enabled = false;
                    }
                    else
                    {
                        rdoIOPage.Checked = true;
                        txtIOPage.Enabled = true;
                        txtIOPage.Text = config._IOPage;
                    }
                    txtIOImgPath.Text = config._IOImagePath;
                    if (File.Exists(config._IOImagePath))
                    {
                        Bitmap bmp = new Bitmap(config._IOImagePath);
                        picIOImg.SizeMode = PictureBoxSizeMode.StretchImage;
                        picIOImg.Image = bmp;
                    }
                    // ValroTo
                    txtSLPrim.Text = config._SLPrimaryURL;
                    txtSLSec.Text = config._SLSecondaryURL;
                    txtSLPort.Text = config._SLPort;
                    txtSLID.Text = config._SLUserID;
                    // Unlike the certificate PINs, this decrypt has no local catch, so a stored
                    // password that fails to decrypt skips the rest of the load, including the
                    // sign type and tab states.
                    txtSLPass.Text = CryptUtility.Decrypt(config._SLPassword, "CRYPT_KEY_PLACEHOLDER");
                    txtSLLeft.Text = config._SLLeft.ToString();
                    txtSLTop.Text = config._SLTop.ToString();
                    txtSLWidth.Text = config._SLWidth.ToString();
                    txtSLHeight.Text = config._SLHeight.ToString();
                    chkSLRelative.Checked = config._SLRelative == 1;
                    chkSLLastPage.Checked = config._SLLastPage == 1;
                    txtSLReason.Text = config._SLReason;
                    txtSLLocation.Text = config._SLLocation;
                    txtSLContact.Text = config._SLContact;
                    txtSLImagePath.Text = config._SLImagePath;
                    chkSLImageOnly.Checked = config._SLImageOnly == 1;
                    if (File.Exists(config._SLImagePath))
                    {
                        // Zoom keeps the image's aspect ratio, whereas the two previews above
                        // stretch to fill their boxes.
                        picSLImage.SizeMode = PictureBoxSizeMode.Zoom;
                        picSLImage.Image = new Bitmap(config._SLImagePath);
                    }
                    txtSLTimeout.Text = config._SLTimeout.ToString();

                    // An index beyond the combo box's items throws and ends the load through the
                    // catch.
                    cmbSignType.SelectedIndex = config._SignType;
                    // Type 0 disables all four tabs; types 1 to 4 enable only the smart sign,
                    // direct sign, image-only or ValroTo tab; any other value leaves the tabs as
                    // they were.
                    if (config._SignType == 0)
                    {
                        tabDirectSign.Enabled = tabSmartSign.Enabled = tabImageOnly.Enabled = tabValroTo.Enabled = false;
                    }
                    else if (config._SignType == 1)
                    {
                        tabDirectSign.Enabled = false;
                        tabSmartSign.Enabled = true;
                        tabImageOnly.Enabled = false;
                        tabValroTo.Enabled = false;
                    }
                    else if (config._SignType == 2)
                    {
                        tabDirectSign.Enabled = true;
                        tabSmartSign.Enabled = false;
                        tabImageOnly.Enabled = false;
                        tabValroTo.Enabled = false;
                    }
                    else if (config._SignType == 3)
                    {
                        tabImageOnly.Enabled = true;
                        tabDirectSign.Enabled = false;
                        tabSmartSign.Enabled = false;
                        tabValroTo.Enabled = false;
                    }
                    else if (config._SignType == 4)
                    {
                        tabValroTo.Enabled = true;
                        tabImageOnly.Enabled = false;
                        tabDirectSign.Enabled = false;
                        tabSmartSign.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ConfigForm::LoadSignSettings Error : " + ex.Message);
            }
        }
        /// <summary>
        /// Writes the selected sign type and only that type's fields back into config; fields of
        /// the other types keep their stored values. Returns false after showing a message if any
        /// conversion throws.
        /// </summary>
        private bool SaveSignSettings()
        {
            try
            {
                // URL settings
                string host = config._URL;		//	 Last signed URL - save it 
                config._URL = host;

                // Sign type
                config._SignType = cmbSignType.SelectedIndex;
                if (cmbSignType.SelectedIndex == 1)
                {
                    // SafeNet
                    config._SSCard = txtCardName.Text;
                    config._SSServer = txtServerName.Text;
                    // A port that is empty or not a whole number throws, and the save fails with
                    // the card and server already written.
                    config._SSPort = Convert.ToInt32(txtSignPort.Text);
                }
                else if (cmbSignType.SelectedIndex == 2)
                {
                    // These values from the boxes stand only when no listed certificate has the
                    // chosen name; a match below overwrites certificate, serial number and name.
                    config._SignName = cmbCertName.Text;
                    config._Certificate = txtCertificate.Text;
                    config._EmptyPIN = chkPin.Checked ? 0 : 1;
                    config._SerialNumber = txtSN.Text;
                    config._SNCert = (chkSNCert.Checked) ? 1 : 0;
                    config._ByDemand = chkByDemand.Checked ? 1 : 0;

                    // Save CertificatesList
                    string lst = "";
                    // Each entry is copied before its PIN is encrypted, so CertList keeps
                    // decrypted PINs for further edits while config gets encrypted ones.
                    foreach (SignCertificate crt in CertList)
                    {
                        SignCertificate Cert = new SignCertificate(crt);
                        Cert.PIN = CryptUtility.Encrypt(Cert.PIN, "CRYPT_KEY_PLACEHOLDER");
                        lst += Cert.GetCertString() + "|";
                    }
                    config._CertList = lst.TrimEnd('|');
                    // Find the selected cert by its Display Name
                    SignCertificate selCert = CertList.Find(x => x.Name == cmbCertName.Text);
                    if (selCert != null)
                    {
                        // Found: Update cert details
                        config._PIN = CryptUtility.Encrypt(selCert.PIN, "CRYPT_KEY_PLACEHOLDER");
                        config._Certificate = selCert.Cert;
                        config._SerialNumber = selCert.SN;
                        config._SignName = selCert.Name;
                        // Notary is text here; an entry whose Notary is not a number throws and
                        // the save fails.
                        config._NotaryCur = Convert.ToInt32(selCert.Notary);
                        // Notary flag is up : set on permanently
                        if (selCert.Notary == "1" && Notary == 0)
                        {
                            Notary = 1;
                        }
                        // Written only when the chosen name matches a listed certificate;
                        // otherwise the stored notary flag is kept.
                        config._Notary = Notary;
                    }

                    config._EmptyPIN = chkPin.Checked ? 0 : 1;
                    config._Visible = chkVisible.Checked ? 1 : 0;
                    // Fields are written one by one, so a bad entry leaves config half updated:
                    // with Height "abc", Left, Top and Width are saved, Height throws, and nothing
                    // after it is written.
                    config._Left = Convert.ToInt32(txtLeft.Text);
                    config._Top = Convert.ToInt32(txtTop.Text);
                    config._Width = Convert.ToInt32(txtWidth.Text);
                    config._Height = Convert.ToInt32(txtHeight.Text);
                    config._RTL = chkRTL.Checked ? 1 : 0;
                    // The page number text is stored without checking it; with no page radio
                    // checked, _Page keeps its old value.
                    if (rdoPage.Checked) config._Page = txtPage.Text;
                    else if (rdoLastPage.Checked) config._Page = "-1";
                    else if (rdoAllPages.Checked) config._Page = "0";
                    config._Reason = txtReason.Text;
                    config._Location = txtLoc.Text;
                    config._Information = txtInfo.Text;
                    config._By = txtBy.Text;
                    config._Date = chkDate.Checked ? 1 : 0;
                    config._Labels = chkLabels.Checked ? 1 : 0;
                    config._ImagePath = txtImage.Text;
                    // With none of the three radios checked, _ImageView keeps its old value.
                    if (rdoWithText.Checked) config._ImageView = 1;
                    else if (rdoNoText.Checked) config._ImageView = -1;
                    else if (rdoBG.Checked) config._ImageView = 0;
                }
                else if (cmbSignType.SelectedIndex == 3)
                {
                    config._IOLeft = Convert.ToInt32(txtIOLeft.Text);
                    config._IOTop = Convert.ToInt32(txtIOTop.Text);
                    config._IOWidth = Convert.ToInt32(txtIOWidth.Text);
                    config._IOHeight = Convert.ToInt32(txtIOHeight.Text);
                    // The same page encoding as _Page, restored by LoadSignSettings into the
                    // image-only radios.
                    if (rdoIOPage.Checked) config._IOPage = txtIOPage.Text;
                    else if (rdoIOLast.Checked) config._IOPage = "-1";
                    else if (rdoIOAll.Checked) config._IOPage = "0";
                    config._IOImagePath = txtIOImgPath.Text;

                }
                else if(cmbSignType.SelectedIndex == 4)
                {
                    config._SLPrimaryURL = txtSLPrim.Text;
                    config._SLSecondaryURL = txtSLSec.Text;
                    // Port is kept as text here, unlike the numeric SafeNet port above.
                    config._SLPort = txtSLPort.Text;
                    config._SLUserID = txtSLID.Text;
                    // Encrypted with the same call that LoadSignSettings reverses when it fills
                    // the password box.
                    config._SLPassword = CryptUtility.Encrypt(txtSLPass.Text, "CRYPT_KEY_PLACEHOLDER");
                    config._SLLeft = Convert.ToInt32(txtSLLeft.Text);
                    config._SLTop = Convert.ToInt32(txtSLTop.Text);
                    config._SLWidth = Convert.ToInt32(txtSLWidth.Text);
                    config._SLHeight = Convert.ToInt32(txtSLHeight.Text);
                    config._SLRelative = chkSLRelative.Checked ? 1 : 0;
                    config._SLLastPage = chkSLLastPage.Checked ? 1 : 0;
                    config._SLReason = txtSLReason.Text;
                    config._SLLocation = txtSLLocation.Text;
                    config._SLContact = txtSLContact.Text;
                    config._SLImagePath = txtSLImagePath.Text;
                    config._SLImageOnly = chkSLImageOnly.Checked ? 1 : 0;
                    // The timeout is read last, so a bad value here fails the save after every
                    // other ValroTo field is already written.
                    config._SLTimeout = Convert.ToInt32(txtSLTimeout.Text);
                }
                // Returns true for every sign type once nothing has thrown.
                return true;
            }
            catch (Exception ex)
            {
                // The message carries the exception text, such as a format error from one of the
                // number boxes.
                MessageBox.Show("Failed to Save sign settings : " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The dialog closes only when the save reports success, so a failed save keeps the form
        /// open for corrections.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (SaveSettings())
            {
                this.Close();
            }
        }
		
		/// <summary>
		/// Closes without calling any save.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		
		/// <summary>
		/// Saves and keeps the dialog open; the result is not checked, so a failed save shows only
		/// its message.
		/// </summary>
		private void btnApply_Click(object sender, EventArgs e)
		{
			SaveSettings();
		}
		
		private void btnImage_Click(object sender, EventArgs e)
        {
            
		}
		
		
		private void chkMail_CheckedChanged(object sender, EventArgs e)
		{
			// Passes the mail check box together with the group box of message options it governs.
			ManageCheckGroupBox(chkMail, grMessageOptions);
		}
		
		private void rdoBodyText_CheckedChanged_1(object sender, EventArgs e)
		{
			// Both body radios run the same two lines from both radios' states, so the result is
			// the same whichever handler fires and in whatever order: the text box for plain text,
			// the path box and browse button for HTML.
			txtBody.Enabled = rdoBodyText.Checked;
			txtHTML.Enabled = btnHTML.Enabled = rdoBodyHtml.Checked;
		}
		
		private void rdoBodyHtml_CheckedChanged(object sender, EventArgs e)
		{
			txtBody.Enabled = rdoBodyText.Checked;
			txtHTML.Enabled = btnHTML.Enabled = rdoBodyHtml.Checked;
		}
		
		private void btnHTML_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlgOpen = new OpenFileDialog();
			// Each filter is a description and a pattern separated by '|'; two are offered, HTML
			// files (.htm, .html) and MHT files.
			dlgOpen.Filter = "HTML Files  (*.HTM;*.HTML)|*.htm;*.html|MHT files (*.mht)|*.mht";
			dlgOpen.Title = "Select a HTML File";
            if (dlgOpen.ShowDialog() == DialogResult.OK)
			{
				// Only an OK result replaces the path; cancelling keeps the old text.
				txtHTML.Text = dlgOpen.FileName;
			}
		}
		
		private void btnAttach_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlgOpen = new OpenFileDialog();
			// One file is picked and it replaces any earlier path rather than adding to it.
			dlgOpen.Filter = "All Files |*.*";
			dlgOpen.Title = "Insert File";
            if (dlgOpen.ShowDialog() == DialogResult.OK)
			{
				txtAttach.Text = dlgOpen.FileName;
			}
		}
		
		private void chkSaveSigned_CheckedChanged(object sender, EventArgs e)
		{
			// The path box and its browse button follow the check box together, and the same
			// pattern is used for failed files below.
			txtPathSigned.Enabled = chkSaveSigned.Checked;
			btnSigned.Enabled = chkSaveSigned.Checked;
		}
		
		private void chkSaveFailed_CheckedChanged(object sender, EventArgs e)
		{
			txtPathFailed.Enabled = chkSaveFailed.Checked;
			btnFailed.Enabled = chkSaveFailed.Checked;
		}

		/// <summary>
		/// Sets every caption from bHeb, so it must run again after the language changes to update
		/// the form.
		/// </summary>
		private void refreshControls()
        {
			if (bHeb)
            {
				btnApply.Text =  "החל";
				btnCancel.Text =  "בטל";
				btnOK.Text =  "אישור";
				chkDate.Text =  "תאריך חתימה";
				chkLabels.Text =  "הדפס כותרות";
				chkMail.Text =  "שלח מסמך באימייל";
				chkRTL.Text =  "כיוון טקסט מימין לשמאל";
				chkSaveFailed.Text =  "שמירת קבצים שגויים";
				chkSubfolder.Text =  "צור תת תיקיה לפי שם המשתמש";
				chkSaveSigned.Text =  "שמירת קבצים חתומים";
				lblChangeName.Text =  "שנה שם לקובץ בעת השמירה לארכיון";
				chkRightClick.Text = "שנה שם ושמור בארכיון בקליק ימני";
				rdoDefaultName.Text =  "שם קובץ קבוע לפי כותרת ההדפסה, שם משתמש ותאריך";
				rdoUserName.Text =  "הקלד שם קובץ בעת קבלת מסמך חדש לחתימה";
				rdoBasicName.Text =  "שם קובץ קבוע + מספר רץ";
				rdoOriginalName.Text =  "שם קובץ מקורי + מספר רץ";
				rdoOriginalNameOnly.Text =  "שם קובץ מקורי בלבד";
				lblBaseName.Text =  "שם קובץ הבסיס";
				lblStart.Text =  "מספר רץ התחלתי";
				chkExt.Text =  "הפעל תוכנת חיצונית לפני החתימה";
				chkExtAfter.Text =  "הפעל תוכנת חיצונית אחרי החתימה";
				lblExt.Text =  "נתיב לקובץ הפעלה";
				lblExtAfter.Text =  "נתיב לקובץ הפעלה";
				chkVisible.Text =  "חתימה גלויה";
				this.Text =  "הגדרות";
				grArchiveOptions.Text =  "הגדרות ארכיון";
				lblAttach.Text =  "קבצים נוספים לצירוף:";
				lblBy.Text =  "נחתם על ידי:";
				lblCardName.Text =  "שם כרטיס:";
				lblCertificate.Text =  "תעודה:";
				chkByDemand.Text =  "לפי בחירה";
				lblSignName.Text =  "כינוי:";
				lblSN.Text =  "מספר סידורי:";
				chkRelative.Text =  "מיקום וגודל החתימה באופן יחסי לגודל דף A4";
				lblHeight.Text =  "גובה:";
				lblImage.Text =  "נתיב קובץ תמונה:";
				lblInfo.Text =  "מידע התקשרות:";
				lblLeft.Text =  "משמאל:";
				lblLoc.Text =  "מקום החתימה:";
				chkPin.Text =  "סיסמה:";
				lblReason.Text =  "סיבת החתימה:";
				lblServerName.Text =  "שם שרת:";
				lblSignPort.Text =  "ערוץ:";
				lblSubject.Text =  "נושא:";
				lblTop.Text =  "מלמעלה:";
				lblWidth.Text =  "רוחב:";
				lblIOHeight.Text =  "גובה:";
				lblIOWidth.Text =  "רוחב:";
				lblIOTop.Text =  "מלמעלה:";
				lblIOLeft.Text =  "משמאל:";
				rdoIOAll.Text =  "חתימה בכל הדפים";
				rdoIOLast.Text =  "חתימה בעמוד אחרון";
				rdoIOPage.Text =  "חתימה בעמוד:";
				lblIOImgPath.Text =  "נתיב קובץ תמונה:";
				mnuAbout.Text =  "אודות";
				mnuAdvanced.Text =  "הגדרות מתקדמות";
				mnuArchive.Text =  "פתח תיקיית ארכיון קבצים";
				mnuEnglish.Text =  "אנגלית";
				mnuError.Text =  "פתח תיקיית קבצים שגויים";
				mnuHebrew.Text =  "עברית";
				mnuHelp.Text =  "עזרה";
				mnuLanguage.Text =  "שפה";
				mnuLicense.Text =  "רישיון";
				mnuTools.Text =  "כלים";
				rdoAllPages.Text =  "חתימה בכל הדפים";
				rdoBG.Text =  "תמונה כרקע";
				rdoBodyText.Text =  "גוף ההודעה";
				rdoLastPage.Text =  "חתימה בעמוד אחרון";
				chkReplace.Text =  "החלף בנתיב הקובץ בחתימה בשורת פקודה";
				lblWith.Text =  "ב:";
				lblReplace.Text =  "החלף את:";
				lblOffset.Text =  "קבע את ההסטה של מיקום החתימה לפי מספר החתימה בשורת פקודה";
				lblVert.Text =  "אנכי:";
				lblHor.Text =  "אופקי:";
				rdoNoText.Text =  "תמונה בלבד";
				rdoPage.Text =  "חתימה בעמוד:";
				rdoWithText.Text =  "תמונה וטקסט";
				tabGeneral.Text =  "כללי";
				tabArchive.Text =  " ארכיון קבצים";

				grCommon.Text = "הגדרות כלליות";
				chkMsg.Text = "הצג הודעה לאחר חתימה מוצלחת";
				chkLog.Text = "כתב ללוג";
				chkSignature.Text = "הוסף חתימה ברירת מחדל של OUTLOOK";
				chkModal.Text = "הצג את OUTLOOK במצב מודאלי";
				chkDynamicSign.Text = "חתום במקום משתנה";
				chkMoreDynamicSign.Text = "לאפשר יותר מחתימה אחת";
				chkPrint.Text = "הדפס מסמך";
				rdoSelectedPrinter.Text = "בחר מדפסת";
				rdoPrintDialog.Text = "הצג חלון בחירת מדפסת";
				btnReg.Text = "הכנס לREG הגדרות מקש ימני (כאשר לא מוצג)";


				// Fixed positions for the longer Hebrew captions: the print box at x=598 with
				// width 85 and the mail box at x=557 with width 127; the English branch moves both
				// to x=20 with widths 99 and 145.
				chkPrint.Width = 85;
				chkMail.Width = 127;
				chkPrint.Left = 598;
				chkMail.Left = 557;

                // ValroTo tab captions are set in both branches, so switching language updates
                // them too.
                lblSLPrim.Text = "כתובת ראשית:";
                lblSLSec.Text = "כתובת משנית:";
                lblSLPort.Text = "יציאה:";
                lblSLID.Text = "שם משתמש:";
                lblSLPass.Text= "סיסמה:";
                lblSLLeft.Text = "X מיקום:";
                lblSLTop.Text = "Y מיקום:";
                lblSLWidth.Text = "רוחב:";
                lblSLHeight.Text = "גובה:";
                chkSLRelative.Text = "מיקום וגודל החתימה באופן יחסי לגודל דף A4";
                chkSLLastPage.Text = "השתמש בדף האחרון";
                lblSLReason.Text = "סיבה:";
                lblSLLocation.Text = "מיקום:";
                lblSLContact.Text = "איש קשר:";
                lblSLImagePath.Text = "חתימה גראפית";
                chkSLImageOnly.Text = "תמונה בלבד";
                lblSLTimeout.Text = "זמן המתנה(מש):";
                gbSLTestSign.Text = "נסיון לחתום";
                btnSLSign.Text = "תתום";


            }
			else
            {
				// English
				btnApply.Text =  "Apply";
				btnCancel.Text =  "Cancel";
				btnOK.Text =  "OK";
				chkDate.Text =  "Sign Date";
				chkLabels.Text =  "With Labels";
				chkMail.Text =  "Send document to E-Mail";
				chkRTL.Text =  "RightToLeft Text Direction:";
				chkSaveFailed.Text =  "Save failed documents";
				chkSubfolder.Text =  "Subfolder under the User Name";
				chkSaveSigned.Text =  "Save signed documents";
				lblChangeName.Text =  "Change file name when saving file to archive";
				rdoDefaultName.Text =  "Fixed file name according to the print title, the user name and the date";
				rdoUserName.Text =  "Type a file name when you receive a new document for signature";
				rdoBasicName.Text =  "Fixed file name + increment number";
				rdoOriginalName.Text =  "Original file name + increment number";
				rdoOriginalNameOnly.Text =  "Original file name only";
				lblBaseName.Text =  "Base file name";
				lblStart.Text =  "Start increment number";
				chkExt.Text =  "Run an external software before signing is done";
				chkExtAfter.Text =  "Run an external software after signing is done";
				lblExt.Text =  "External software path:";
				lblExtAfter.Text =  "External software path:";
				chkVisible.Text =  "Signature is visible";
				this.Text =  "Configure";
				grArchiveOptions.Text =  "Archive Options";
				lblAttach.Text =  "Additional Attachment:";
				lblBy.Text =  "Signed By:";
				lblCardName.Text =  "Card Name:";
				lblCertificate.Text =  "Certificate:";
				chkByDemand.Text =  "By Demand";
				lblSignName.Text =  "Card Name:";
				lblSN.Text =  "SN:";
				chkRelative.Text =  "The position and size of the signature relative to the A4 page";
				lblHeight.Text =  "Height:";
				lblImage.Text =  "Image File Path:";
				lblInfo.Text =  "Contact Information:";
				lblLeft.Text =  "Left:";
				lblLoc.Text =  "Signing Location:";
				chkPin.Text =  "Card PIN:";
				lblReason.Text =  "Signing Reason:";
				lblServerName.Text =  "Server Name:";
				lblSignPort.Text =  "Port:";
				lblSubject.Text =  "Subject:";
				lblTop.Text =  "Top:";
				lblWidth.Text =  "Width:";
				mnuAbout.Text =  "About";
				mnuAdvanced.Text =  "Advanced Settings";
				mnuArchive.Text =  "Open Archive Folder";
                mnuEnglish.Text = "English";
                mnuError.Text =  "Open Error Folder";
				mnuHebrew.Text =  "Hebrew";
				mnuHelp.Text =  "Help";
				mnuLanguage.Text =  "Language";
				mnuLicense.Text =  "License";
				mnuTools.Text =  "Tools";
				rdoAllPages.Text =  "Signature on All Pages";
				rdoBG.Text =  "Image As Background";
				rdoBodyText.Text =  "BodyText";
				rdoLastPage.Text =  "Signature on Last Page";
				chkReplace.Text =  "Replace path of file to be signed in command line";
				lblWith.Text =  "With:";
				lblReplace.Text =  "Replace:";
				lblOffset.Text =  "Offset of signature place according to signature number in command line";
				lblVert.Text =  "Vertical:";
				lblHor.Text =  "Horizontal:";
				rdoNoText.Text =  "Image With No Text";
				rdoPage.Text =  "Signature on Page:";
				rdoWithText.Text =  "Image And Text";
				tabGeneral.Text =  "General";
				tabArchive.Text =  "Archive";

				lblIOHeight.Text = "Height:";
				lblIOWidth.Text = "Width:";
				lblIOTop.Text = "Top:";
				lblIOLeft.Text = "Left:";
				rdoIOAll.Text = "Signature on All Pages";
				rdoIOLast.Text = "Signature on Last Page";
				rdoIOPage.Text = "Signature on Page:";
				lblIOImgPath.Text = "Image File Path:";

				grCommon.Text = "Common properties";
				chkMsg.Text = "Show message after successfully sign";
				chkLog.Text = "Write to Log";
				chkSignature.Text = "Add default Outlook signature";
				chkModal.Text = "Show Outlook in Modal mode";
				chkDynamicSign.Text = "Dynamic position sign";
				chkMoreDynamicSign.Text = "More than one dynamic sign";
				chkPrint.Text = "Print Document";
				rdoSelectedPrinter.Text = "Select a Printer";
				rdoPrintDialog.Text = "Show Print Dialog";
				btnReg.Text = "Reset right click menu options";

				// Reverses the Hebrew layout above, moving both check boxes back to the left edge.
				chkPrint.Width = 99;
				chkMail.Width = 145;
				chkPrint.Left = 20;
				chkMail.Left = 20;

				lblSLPrim.Text = "Primary URL :";
				lblSLSec.Text = "Secondary URL :";
				lblSLPort.Text = "Port :";
				lblSLID.Text = "User ID :";
				lblSLPass.Text = "Password :";
				lblSLLeft.Text = "Left :";
				lblSLTop.Text = "Top :";
				lblSLWidth.Text = "Width :";
				lblSLHeight.Text = "Height :";
				chkSLRelative.Text = "The position and size of the signature relative to the size of an A4 page";
				chkSLLastPage.Text = "Signature on Last Page";
				lblSLReason.Text = "Signing Reason :";
				lblSLLocation.Text = "Signing Location :";
				lblSLContact.Text = "Contact Information :";
				lblSLImagePath.Text = "Image File Path :";
				chkSLImageOnly.Text = "Image Only";
				lblSLTimeout.Text = "Timeout(msec) :";
				gbSLTestSign.Text = "Test Sign";
				btnSLSign.Text = "Sign";
			}
        }
   }
}
