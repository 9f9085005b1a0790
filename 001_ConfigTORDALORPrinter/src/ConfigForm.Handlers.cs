/*
 * Event handlers for a settings form that configures document signing and a PDF shell-menu entry,
 * sharing the form's fields bHeb (Hebrew, right-to-left UI), config, CertList, Notary and sVenName
 * with the rest of the partial class. Browse buttons only fill text boxes and preview images,
 * while the test buttons pass those paths to SignUtility and report the result in English or
 * Hebrew. The sign-type combo enables one tab, tabConfig_DrawItem paints disabled tabs grey, and
 * tabConfig_Selecting stops them being opened. Language switches and card changes go through
 * SaveSettings and CertList, and RefreshMenu renames the context-menu verb registered for .pdf
 * files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using Common;
using PrinterPlusPlusSetupCustomAction;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ConfigTORDALORPrinter
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Renames a shell verb of the program registered for .pdf files, from oldKey to newKey,
        /// and keeps its command line. It follows the registry chain: the default value of
        /// HKCR\.pdf names the file type, and a CurVer subkey, when present, redirects to the
        /// current version of that type. Any failure, such as no .pdf association or no Shell key,
        /// ends in the catch block with a message box instead of an exception.
        /// </summary>
        private void RefreshMenu(String oldKey, String newKey, String action)
        {
            try
            {
                RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(".pdf");
                String sKeyName = regKey.GetValue("").ToString();
                regKey.Close();

                // CurVer is optional, so a null key just keeps the type name read from .pdf.
                regKey = Registry.LocalMachine.OpenSubKey("Software\\Classes\\" + sKeyName + "\\CurVer", true);
                if (regKey != null)
                {
                    sKeyName = regKey.GetValue("").ToString();
                    regKey.Close();
                }
                regKey = Registry.LocalMachine.OpenSubKey("Software\\Classes\\" + sKeyName + "\\Shell", true);
                RegistryKey regKeyOld = regKey.OpenSubKey(oldKey + "\\command", true);
                regKey.Close();
                String sPath = "";
                // With no old verb to copy from, a command is built that runs the vendor's
                // PrinterAction.exe from the startup folder, passing action and the clicked file
                // quoted as %1, so paths with spaces stay one argument.
                if (regKeyOld == null)
                {
                    sPath = System.Windows.Forms.Application.StartupPath + "\\" + sVenName + "PrinterAction.exe " + action + " \"%1\"";
                }
                else
                {
                    sPath = regKeyOld.GetValue("").ToString();
                    regKeyOld.Close();
                }
                // The Shell key is reopened for writing here because the earlier handle was closed
                // right after the old command was read.
                using (regKey = Registry.LocalMachine.OpenSubKey("Software\\Classes\\" + sKeyName + "\\Shell", true))
                {
                    // The old verb is deleted only if it exists, since DeleteSubKeyTree throws on
                    // a missing key. If oldKey equals newKey, the verb is deleted and then
                    // recreated below with the same command.
                    if (regKey.OpenSubKey(oldKey) != null)
                    {
                        regKey.DeleteSubKeyTree(oldKey);
                    }
                }
                using (regKey = Registry.LocalMachine.OpenSubKey("Software\\Classes\\" + sKeyName + "\\Shell", true))
                {
                    // CreateSubKey opens the key when it already exists, so running this again
                    // overwrites the command value instead of failing.
                    RegistryKey regKeyTORDALOR = regKey.CreateSubKey(newKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    regKeyTORDALOR = regKeyTORDALOR.CreateSubKey("command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // The command is stored as the unnamed default value of the command key, which
                    // is where the shell reads the verb's command line.
                    regKeyTORDALOR.SetValue("", sPath, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Refresh Menu failed with errror : " + ex.Message);
            }
        }
        /// <summary>
        /// Switches the UI to English. It does nothing when already English, otherwise it saves the
        /// new language through SaveSettings and restarts so the form is built again in the new
        /// layout.
        /// </summary>
        private void mnuEnglish_Click(object sender, EventArgs e)
        {
            if (!bHeb)
            {
                return;
            }
            bHeb = false;
            // If SaveSettings returns false there is no restart, and bHeb keeps its new value for
            // this session.
            if (SaveSettings())
            {
                Application.Restart();
                // Environment.Exit follows Restart so that no code after the handler runs in the
                // old process while the new instance starts.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Hebrew counterpart of mnuEnglish_Click: it returns early when Hebrew is already active,
        /// then saves and restarts.
        /// </summary>
        private void mnuHebrew_Click(object sender, EventArgs e)
        {
            if (bHeb)
            {
                return;
            }
            bHeb = true;
            if (SaveSettings())
            {
                Application.Restart();
                Environment.Exit(0);
            }
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {


        }
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            frmAbout frm = new frmAbout();
            frm.ShowDialog();
        }

        /// <summary>
        /// Opens the license dialog modally, owned by this form, and mirrors it right to left when
        /// the Hebrew UI is active.
        /// </summary>
        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            frmLicense frm = new frmLicense();
            if (bHeb)
            {
                frm.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            }
            else
            {
                frm.RightToLeft = System.Windows.Forms.RightToLeft.No;
            }

            frm.ShowDialog(this);
        }


        /// <summary>
        /// A visible signature uses the image and signature settings, so both group boxes follow
        /// this checkbox.
        /// </summary>
        private void chkVisible_CheckedChanged(object sender, EventArgs e)
        {
            grImage.Enabled = grSign.Enabled = chkVisible.Checked;
        }

        private void btnTestDirectBrowse_Click(object sender, EventArgs e)
        {
            // Create an instance of the open file dialog box.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // Set filter options.
            openFileDialog1.Filter = "PDF Files|*.pdf";
            openFileDialog1.Title = "Select a PDF File";

            // Call the ShowDialog method to show the dialog box.
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtTestDirectSign.Text = openFileDialog1.FileName;
            }
        }

        private void btnTestSmartBrowse_Click(object sender, EventArgs e)
        {
            // Create an instance of the open file dialog box.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // Set filter options.
            openFileDialog1.Filter = "PDF Files|*.pdf";
            openFileDialog1.Title = "Select a PDF File";

            // Call the ShowDialog method to show the dialog box.
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtTestSmartSign.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Test-signs the chosen PDF with the direct card and reports the outcome. A PIN is
        /// required only when chkPin is checked, and an empty PIN stops the test before SignUtility
        /// is called.
        /// </summary>
        private void btnTestDirectSign_Click(object sender, EventArgs e)
        {
            try
            {
                if (chkPin.Checked && txtPin.Text.Length == 0)
                {
                    MessageBox.Show("Missing Pin Number");
                    return;
                }

                bool bRes = false;
                string sErr = "";
                // Sign returns success and fills sErr by reference; the last argument 1 is passed
                // as is.
                bRes = SignUtility.Sign(txtTestDirectSign.Text, ref sErr, 1);
                // Settings are reloaded after the signing call and before its result is examined.
                LoadSignSettings();
                // Any error text wins over the boolean result: it is shown and the method returns
                // without the success or failure box.
                if (sErr.Length > 0)
                {
                    MessageBox.Show("Result of sending document to NotaryNet : " + sErr);
                    return;
                }

                if (bRes)
                {
                    if (bHeb)
                        MessageBox.Show("!המסמך נחתם בהצלחה", sVenName + " Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("The document signed successfully!", sVenName +" Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    if (bHeb)
                        MessageBox.Show("שגיאה בתהליך החתימה", sVenName + " Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("An error occurred during the signing process.", sVenName + " Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are told apart by their HRESULT: one code gets the wrong-PIN message,
                // another the password-protected-file message, and all others show the raw
                // exception text.
                int error = Marshal.GetHRForException(ex);
                if (error == -2146434965)
                {
                    // The ini file sits next to the running assembly and is named after the
                    // vendor, for example a sVenName of "Acme" gives AcmePrinter.ini.
                    string sFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + sVenName + "Printer.ini";
                    Configure config = new Configure(sFilePath);
                    // On the wrong-PIN code the PIN is cleared on a new Configure object built
                    // from that ini path; the form's own config field is a different object and is
                    // not touched.
                    config._PIN = "";
                    if (bHeb)
                        MessageBox.Show("לא ניתן לבצע חתימה מכיוון שסיסמת הכרטיס שגויה", sVenName +" Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("The card cannot be accessed because the wrong PIN was presented", sVenName + " Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (error == -2146232800)
                {
                    if (bHeb)
                        MessageBox.Show("לא ניתן לבצע חתימה מכיוון שהקובץ שנבחר הוא מוגן בסיסמא", sVenName + " Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("The selected file is password protected and cannot be signed", sVenName + " Direct Sign", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves the form, then test-signs the smart-sign file. The result of SaveSettings is
        /// ignored, so signing runs even if saving returned false, and only a boolean outcome is
        /// shown, in English only.
        /// </summary>
        private void btnTestSmartSign_Click(object sender, EventArgs e)
        {
            SaveSettings();
            string errMsg = "";
            bool bRes = SignUtility.Sign(txtTestSmartSign.Text, ref errMsg, 1);
            if (bRes)
            {
                MessageBox.Show("The document signed successfully!");
            }
            else
            {
                MessageBox.Show("An error occurred during the signing process.");
            }
        }

        /// <summary>
        /// Owner-draw handler for tab headers: disabled pages are written in the system grey text
        /// colour, enabled pages in their own fore colour, with a 5-pixel inset from the header's
        /// corner.
        /// </summary>
        private void tabConfig_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabPage page = tabConfig.TabPages[e.Index];
            if (page.Enabled == false)
            {
                using (SolidBrush br = new SolidBrush(SystemColors.GrayText))
                {
                    if (bHeb)
                        e.Graphics.DrawString(page.Text, page.Font, br, new Point(tabConfig.Width - e.Bounds.Left - e.Bounds.Width + 5, e.Bounds.Top + 5));
                    else
                        e.Graphics.DrawString(page.Text, page.Font, br, new Point(e.Bounds.Left + 5, e.Bounds.Top + 5));
                }
            }
            else
            {
                using (SolidBrush br = new SolidBrush(page.ForeColor))
                {
                    if (bHeb)
                        e.Graphics.DrawString(page.Text, page.Font, br, new Point(tabConfig.Width - e.Bounds.Left - e.Bounds.Width + 5, e.Bounds.Top + 5));
                    else
                        e.Graphics.DrawString(page.Text, page.Font, br, new Point(e.Bounds.Left + 5, e.Bounds.Top + 5));
                }
            }
        }

        /// <summary>
        /// Disabled tab pages can still be clicked, so selection is cancelled here to keep the user
        /// on an enabled tab. A null page, as happens when no page is being entered, is let
        /// through.
        /// </summary>
        private void tabConfig_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPage == null)
                return;

            if (e.TabPage.Enabled == false)
                e.Cancel = true;

        }

        /// <summary>
        /// Picks the signature image, shows it zoomed in the preview and stores its path in
        /// txtImage.
        /// </summary>
        private void btnImage_Click_1(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog OpenFile1 = new OpenFileDialog();
                OpenFile1.Title = "Open Image";
                // The filter is a list of description|pattern pairs, one entry per image type plus
                // an all-files entry. string.Format gets no placeholders in it, so it returns the
                // text unchanged.
                OpenFile1.Filter = "";
                OpenFile1.Filter = string.Format("JPEG Files (*.JPG;*.JPEG;*.JPE;*.JFIF)|*.JPG;*.JPEG;*.JPE;*.JFIF|BMP Files (*.BMP;*.DIB;*.RLE)|*.BMP;*.DIB;*.RLE|GIF Files (*.GIF)|*.GIF|TIFF Files (*.TIF;*.TIFF)|*.TIF;*.TIFF|PNG Files (*.PNG)|*.PNG|All Files (*.*)|*.*", "");

                if (OpenFile1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    picImage.SizeMode = PictureBoxSizeMode.Zoom;
                    // The Bitmap keeps the image file open while it is displayed, so the one it
                    // replaces is disposed. An unreadable image ends in the catch block below.
                    System.Drawing.Image old = picImage.Image;
                    picImage.Image = new System.Drawing.Bitmap(OpenFile1.FileName);
                    if (old != null) old.Dispose();
                    txtImage.Text = OpenFile1.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores the chosen folder for signed output; a cancelled dialog leaves the text box as it
        /// was.
        /// </summary>
        private void btnSigned_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog FolderBrowserDialog1 = new FolderBrowserDialog();
            if (FolderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                txtPathSigned.Text = FolderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// Stores the chosen folder for failed documents; a cancelled dialog leaves the text box as
        /// it was.
        /// </summary>
        private void btnFailed_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog FolderBrowserDialog1 = new FolderBrowserDialog();
            if (FolderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                txtPathFailed.Text = FolderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// Opens the archive folder in Explorer, creating it when missing. It reads the saved
        /// config, not the text boxes, so unsaved edits are not used.
        /// </summary>
        private void mnuArchive_Click(object sender, EventArgs e)
        {
            if (config._SignedPath.Length == 0)
            {
                MessageBox.Show("Missing Archive Folder");
                return;
            }

            if (!Directory.Exists(config._SignedPath))
                Directory.CreateDirectory(config._SignedPath);

            // A _Subfolder value of 1 means one folder per Windows user, so C:\Archive becomes
            // C:\Archive\<UserName>. Directory.CreateDirectory does nothing when the folder
            // exists, so no check is needed there.
            if (config._Subfolder == 1)
            {
                Directory.CreateDirectory(Path.Combine(config._SignedPath, Environment.UserName));
                Process.Start("explorer.exe", Path.Combine(config._SignedPath, Environment.UserName));
            }
            else
            {
                Process.Start("explorer.exe", config._SignedPath);
            }
        }

        /// <summary>
        /// Opens the error folder in Explorer using the saved config path; an empty path only shows
        /// a message.
        /// </summary>
        private void mnuError_Click(object sender, EventArgs e)
        {
            if (config._FailedPath.Length == 0)
            {
                MessageBox.Show("Missing Error Folder");
                return;
            }

            if (!Directory.Exists(config._FailedPath))
                Directory.CreateDirectory(config._FailedPath);

            // The error folder is always opened at the per-user subfolder, whatever the _Subfolder
            // setting is, and that folder is created too.
            Directory.CreateDirectory(Path.Combine(config._FailedPath, Environment.UserName));
            Process.Start("explorer.exe", Path.Combine(config._FailedPath, Environment.UserName));
        }

      

        private void chkSave_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void rdoTemp_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void rdoPerm_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void CheckSave(bool bCheck)
        {
        }

        /// <summary>
        /// Shows the sign-type selector with the advanced menu, and shows or hides the three
        /// advanced tab pages.
        /// </summary>
        private void mnuAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            lblSignType.Visible = mnuAdvanced.Checked;
            cmbSignType.Visible = mnuAdvanced.Checked;
            if (mnuAdvanced.Checked)
            {
                tabSmartSign.Show();
                tabImageOnly.Show();
                tabValroTo.Show();
            }
            else
            {
                tabSmartSign.Hide();
                tabImageOnly.Hide();
                tabValroTo.Hide();
            }
        }

        /// <summary>
        /// Toggles advanced mode by removing or adding the three advanced pages in the tab
        /// control's collection.
        /// </summary>
        private void mnuAdvanced_Click(object sender, EventArgs e)
        {
            mnuAdvanced.Checked = !mnuAdvanced.Checked;

            if (!mnuAdvanced.Checked)
            {
                tabConfig.TabPages.Remove(tabSmartSign);
                tabConfig.TabPages.Remove(tabImageOnly);
                tabConfig.TabPages.Remove(tabValroTo);
            }
            else
            {
                // TabPages.Add appends at the end, so after turning advanced mode off and on the
                // advanced tabs come after all other pages, in the order smart sign, image only,
                // ValroTo.
                tabConfig.TabPages.Add(tabSmartSign);
                tabConfig.TabPages.Add(tabImageOnly);
                tabConfig.TabPages.Add(tabValroTo);
            }
            // Refresh repaints the owner-drawn tab headers after the page set changes.
            tabConfig.Refresh();

        }

        /// <summary>
        /// Both radio handlers read rdoSelectedPrinter, so the printer list is enabled only when a
        /// fixed printer is chosen, whichever of the two buttons raised the event.
        /// </summary>
        private void rdoSelectedPrinter_CheckedChanged(object sender, EventArgs e)
        {
            cmbPrinters.Enabled = rdoSelectedPrinter.Checked;
        }

        private void rdoPrintDialog_CheckedChanged(object sender, EventArgs e)
        {
            cmbPrinters.Enabled = rdoSelectedPrinter.Checked;
        }

        private void chkPrint_CheckedChanged(object sender, EventArgs e)
        {
            ManageCheckGroupBox(chkPrint, grPrint);
        }

        /// <summary>
        /// Makes a checkbox drawn on a group box's caption control the whole group. A disabled
        /// GroupBox disables its children, so the checkbox is moved to the group's parent first to
        /// keep it clickable.
        /// </summary>
        private void ManageCheckGroupBox(CheckBox chk, GroupBox grp)
        {
            // The move happens once, because after it the checkbox's parent is no longer the
            // group.
            if (chk.Parent == grp)
            {
                grp.Parent.Controls.Add(chk);
                // Its position is converted from group to parent coordinates, for example a
                // checkbox at (8, 0) in a group at (20, 100) ends up at (28, 100), the same spot
                // on screen.
                chk.Location = new Point(chk.Left + grp.Left, chk.Top + grp.Top);
                // BringToFront keeps the moved checkbox above the group box that now lies under
                // it.
                chk.BringToFront();
            }
            grp.Enabled = chk.Checked;
        }

        private void chkPin_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The base-name fields apply only to the basic-name option, while the start field is used
        /// by both the basic-name and original-name options.
        /// </summary>
        private void rdoBasicName_CheckedChanged(object sender, EventArgs e)
        {
            txtBaseName.Enabled = rdoBasicName.Checked;
            lblBaseName.Enabled = rdoBasicName.Checked;
            txtStart.Enabled = rdoBasicName.Checked || rdoOriginalName.Checked;
            lblStart.Enabled = rdoBasicName.Checked || rdoOriginalName.Checked;
        }

        private void btnSigned_Click_1(object sender, EventArgs e)
        {

        }

        private void btnFailed_Click_1(object sender, EventArgs e)
        {

        }

        private void chkSaveSigned_CheckedChanged_1(object sender, EventArgs e)
        {

        }

        private void chkSaveFailed_CheckedChanged_1(object sender, EventArgs e)
        {

        }


        private void chkReplace_CheckedChanged(object sender, EventArgs e)
        {
            RefreshReplace();
        }

        private void txtImage_TextChanged(object sender, EventArgs e)
        {

        }




        /// <summary>
        /// Adds the program to the user's startup list through AutorunHelper.
        /// </summary>
        private void btnReg_Click(object sender, EventArgs e)
        {
            AutorunHelper.AddToStartup();

        }

        /// <summary>
        /// Picks the image-only signature image, with the same filter and preview handling as
        /// btnImage_Click_1.
        /// </summary>
        private void btnIOImgPath_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog OpenFile1 = new OpenFileDialog();
                OpenFile1.Title = "Open Image";
                OpenFile1.Filter = "";
                OpenFile1.Filter = string.Format("JPEG Files (*.JPG;*.JPEG;*.JPE;*.JFIF)|*.JPG;*.JPEG;*.JPE;*.JFIF|BMP Files (*.BMP;*.DIB;*.RLE)|*.BMP;*.DIB;*.RLE|GIF Files (*.GIF)|*.GIF|TIFF Files (*.TIF;*.TIFF)|*.TIF;*.TIFF|PNG Files (*.PNG)|*.PNG|All Files (*.*)|*.*", "");

                if (OpenFile1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    picIOImg.SizeMode = PictureBoxSizeMode.Zoom;
                    // The previous preview image is disposed only after the new one has loaded, so
                    // a load failure leaves the old preview in place.
                    System.Drawing.Image old = picIOImg.Image;
                    picIOImg.Image = new System.Drawing.Bitmap(OpenFile1.FileName);
                    if (old != null) old.Dispose();
                    txtIOImgPath.Text = OpenFile1.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnIOPath_Click(object sender, EventArgs e)
        {
            // Create an instance of the open file dialog box.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // Set filter options.
            openFileDialog1.Filter = "PDF Files|*.pdf";
            openFileDialog1.Title = "Select a PDF File";

            // Call the ShowDialog method to show the dialog box.
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtIOPath.Text = openFileDialog1.FileName;
            }
        }


        /// <summary>
        /// Saves the form, then test-signs the chosen PDF with the image-only method. The result of
        /// SaveSettings is ignored, and the other arguments are fixed values passed as is.
        /// </summary>
        private void btnIOSign_Click(object sender, EventArgs e)
        {
            SaveSettings();

            bool bRes = Common.SignUtility.SignImageOnly(txtIOPath.Text, 1, false, "-1", false);
            if (bRes)
            {
                MessageBox.Show("The document signed successfully!");
            }
            else
            {
                MessageBox.Show("An error occurred during the signing process.");
            }
        }


        /// <summary>
        /// A page number is typed only when the specific-page option is selected.
        /// </summary>
        private void rdoPage_CheckedChanged(object sender, EventArgs e)
        {
            txtPage.Enabled = rdoPage.Checked;
        }

        private void rdoIOPage_CheckedChanged(object sender, EventArgs e)
        {
            txtIOPage.Enabled = rdoIOPage.Checked;
        }

        /// <summary>
        /// Test-signs a PDF through the ValroTo tab after requiring a user ID and password. With
        /// dynamic signing on in the saved config, DocForm is shown and a Yes result counts as
        /// success; otherwise SignValroTo signs directly and fills errMsg.
        /// </summary>
        private void btnSLSign_Click(object sender, EventArgs e)
        {
            string errMsg = "";
            try
            {

                if (txtSLID.Text.Length == 0)
                {
                    MessageBox.Show("Missing UserID");
                    return;
                }
                if (txtSLPass.Text.Length == 0)
                {
                    MessageBox.Show("Missing Password");
                    return;
                }

                bool bRes = false;
                if (config._DynamicSign == 1)
                {
                    string sPage = txtPage.Text;
                    // Page "0" is passed to DocForm as page 1; any other text, including an empty
                    // field, goes through unchanged.
                    if (sPage == "0")
                        sPage = "1";
                    DocForm frm = new DocForm(txtSLTest.Text, txtSLID.Text, txtSLPass.Text, sPage, false, false);
                    bRes = frm.ShowDialog() == DialogResult.Yes;
                }
                else
                {
                    
                    bRes = SignUtility.SignValroTo(txtSLTest.Text, ref errMsg);
                }
                if (bRes)
                {
                    if (bHeb)
                        MessageBox.Show("!המסמך נחתם בהצלחה", "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("The document signed successfully!", "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // errMsg is filled only by the SignValroTo path, so after a failed DocForm
                    // dialog the message ends with an empty detail.
                    if (bHeb)
                        MessageBox.Show("שגיאה בתהליך החתימה : " + errMsg, "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("An error occurred during the signing process: " + errMsg, "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Same HRESULT handling as btnTestDirectSign_Click, with ValroTo Sign as the
                // caption.
                int error = Marshal.GetHRForException(ex);
                if (error == -2146434965)
                {
                    string sFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + sVenName + "Printer.ini";
                    Configure config = new Configure(sFilePath);
                    config._PIN = "";
                    if (bHeb)
                        MessageBox.Show("לא ניתן לבצע חתימה מכיוון שסיסמת הכרטיס שגויה", "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("The card cannot be accessed because the wrong PIN was presented", "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (error == -2146232800)
                {
                    if (bHeb)
                        MessageBox.Show("לא ניתן לבצע חתימה מכיוון שהקובץ שנבחר הוא מוגן בסיסמא", "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show("The selected file is password protected and cannot be signed", "ValroTo Sign", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnSLBrowse_Click(object sender, EventArgs e)
        {
            // Create an instance of the open file dialog box.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // Set filter options.
            openFileDialog1.Filter = "PDF Files|*.pdf";
            openFileDialog1.Title = "Select a PDF File";

            // Call the ShowDialog method to show the dialog box.
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtSLTest.Text = openFileDialog1.FileName;
            }
        }

        private void cmbSignType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index chooses which tab is active: 1 is smart sign, 2 is direct, 3 is
            // image only, and 4 is ValroTo. Any other index disables all four tabs.
            tabDirectSign.Enabled = cmbSignType.SelectedIndex == 2;
            tabSmartSign.Enabled = cmbSignType.SelectedIndex == 1;
            tabImageOnly.Enabled = cmbSignType.SelectedIndex == 3;
            tabValroTo.Enabled = cmbSignType.SelectedIndex == 4;

            // Dynamic signing can be chosen only for index 2 or 3. Any other index also unchecks
            // it and disables the extra dynamic option; that option is not re-enabled here when
            // index 2 or 3 is picked.
            if (cmbSignType.SelectedIndex == 2 || cmbSignType.SelectedIndex == 3)
            {
                chkDynamicSign.Enabled = true;
            }
            else
            {
                chkDynamicSign.Checked = false;
                chkMoreDynamicSign.Enabled = false;
                chkDynamicSign.Enabled = false;
            }

            // Repaint so the owner-drawn headers switch between grey and normal text for the new
            // enabled states.
            tabConfig.Refresh();
        }

        private void btnSLImagePath_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog OpenFile1 = new OpenFileDialog();
                OpenFile1.Title = "Open Image";
                OpenFile1.Filter = "";
                OpenFile1.Filter = string.Format("JPEG Files (*.JPG;*.JPEG;*.JPE;*.JFIF)|*.JPG;*.JPEG;*.JPE;*.JFIF|BMP Files (*.BMP;*.DIB;*.RLE)|*.BMP;*.DIB;*.RLE|GIF Files (*.GIF)|*.GIF|TIFF Files (*.TIF;*.TIFF)|*.TIF;*.TIFF|PNG Files (*.PNG)|*.PNG|All Files (*.*)|*.*", "");

                if (OpenFile1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    picSLImage.SizeMode = PictureBoxSizeMode.Zoom;
                    System.Drawing.Image old = picSLImage.Image;
                    picSLImage.Image = new System.Drawing.Bitmap(OpenFile1.FileName);
                    if (old != null) old.Dispose();
                    txtSLImagePath.Text = OpenFile1.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Picks an external program to run, filtered to .exe files with an all-files option.
        /// </summary>
        private void btnExt_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog OpenFile1 = new OpenFileDialog();
                OpenFile1.Title = "Open External software";
                OpenFile1.Filter = "";
                OpenFile1.Filter = string.Format("EXE Files (*.exe)|*.exe|All Files (*.*)|*.*", "");

                if (OpenFile1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtExt.Text = OpenFile1.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The external-program path, label and browse button are usable only while the option is
        /// checked.
        /// </summary>
        private void chkExt_CheckedChanged(object sender, EventArgs e)
        {
            txtExt.Enabled = chkExt.Checked;
            lblExt.Enabled = chkExt.Checked;
            btnExt.Enabled = chkExt.Checked;
        }

        private void rdoOriginalName_CheckedChanged(object sender, EventArgs e)
        {
            txtStart.Enabled = rdoBasicName.Checked || rdoOriginalName.Checked;
            lblStart.Enabled = rdoBasicName.Checked || rdoOriginalName.Checked;
        }

        private void grArchiveOptions_Enter(object sender, EventArgs e)
        {

        }

        private void rdoIOLast_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns true when the stored notary properties decrypt to an empty string, meaning no
        /// notary data has been saved yet, and false otherwise.
        /// </summary>
        private bool CheckNotaryNew()
        {
            String sNotaryProps = CryptUtility.Decrypt(config._NotaryProps, "tordalor");
            if (sNotaryProps.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a signing card from the new-card dialog. It first loads a fixed logo file from the
        /// startup folder into the preview when that file exists, stretched instead of zoomed.
        /// </summary>
        private void btnNewCard_Click(object sender, EventArgs e)
        {
            txtImage.Text = Application.StartupPath + "\\ZENVIRENNewLogo.png";
            if (System.IO.File.Exists(txtImage.Text))
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(txtImage.Text);
                picImage.SizeMode = PictureBoxSizeMode.StretchImage;
                // The previous preview image is disposed before it is replaced, releasing the file
                // it holds.
                if (picImage.Image != null) picImage.Image.Dispose();
                picImage.Image = bitmap;
            }

            // The first argument is true when no notary card is known yet (Notary == 0).
            frmNewCard frm = new frmNewCard(Notary == 0, config._Language, true, chkSNCert.Checked);
            frm.ShowDialog(this);
            string sPIN = "";
            if (frm.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                int iPinExp = frm.Days;
                sPIN = frm.PIN;
                // Six characters are put in front of the PIN. Days > 0 adds the two-digit day,
                // month and year of the expiry date, so Days = 30 with PIN 1234 gives that date's
                // ddMMyy followed by 1234. Days = 0 gives 0000001234.
                if (iPinExp > 0)
                {
                    DateTime dtDate = DateTime.Now.AddDays(iPinExp);
                    sPIN = string.Format("{0:ddMMyy}{1}", dtDate, sPIN);
                }
                else
                {
                    sPIN = "000000" + sPIN;
                }
                SignCertificate cert = new SignCertificate(frm.CardName, frm.Cert, sPIN, frm.SN, frm.Notary);
                // Card names are unique in CertList, so a duplicate is not added and only a
                // message is shown. The notary handling below still runs for it.
                if (CertList.Find(x => x.Name == cert.Name) == null)
                {
                    CertList.Add(cert);
                    cmbCertName.Items.Add(cert.Name);
                    // The new card becomes the selected entry, which is the last item because
                    // Items.Add appends.
                    cmbCertName.SelectedIndex = cmbCertName.Items.Count - 1;
                }
                else
                {
                    MessageBox.Show("The card with the same name already exists");
                }
                // Once any notary card has been added, Notary stays 1 for this form; nothing here
                // sets it back to 0.
                if (frm.Notary)
                {
                    Notary = 1;
                }
                // Notary is stored as a string, so only "1" counts. A notary card forces placement
                // on a chosen page and disables every visible-signature field in the chained
                // assignment below; a non-notary card enables them again.
                bool bNotary = cert.Notary == "1";
                if (bNotary)
                {
                    rdoPage.Checked = true;
                }
                chkRTL.Enabled = rdoLastPage.Enabled = chkDate.Enabled = chkLabels.Enabled = chkVisible.Enabled = rdoWithText.Enabled = rdoBG.Enabled = rdoNoText.Enabled = picImage.Visible = btnImage.Enabled = txtImage.Enabled = txtLoc.Enabled = txtBy.Enabled = txtInfo.Enabled = txtReason.Enabled = txtHeight.Enabled = txtWidth.Enabled = !bNotary;
            }
        }

       /// <summary>
       /// Blanks the fields that show the selected card's details, used once no card remains.
       /// </summary>
       private void CleanSignFields()
        {
            txtPin.Text = "";
            txtSN.Text = "";
            txtCertificate.Text = "";
            lblNotary.Text = "";
        }


        /// <summary>
        /// Deletes the card named in the combo box. If no card has that name, Find returns null and
        /// List.Remove(null) just returns false, while the combo text is still removed from the
        /// list.
        /// </summary>
        private void btnDelCard_Click(object sender, EventArgs e)
        {
            SignCertificate cert = CertList.Find(x => x.Name == cmbCertName.Text);
            CertList.Remove(cert);
            cmbCertName.Items.Remove(cmbCertName.Text);
            // Selects the last remaining card. With none left this sets SelectedIndex to -1, which
            // clears the selection, and the card fields are blanked.
            cmbCertName.SelectedIndex = cmbCertName.Items.Count - 1;
            if (cmbCertName.Items.Count == 0)
                CleanSignFields();
        }
    }
}
