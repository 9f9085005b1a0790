/*
 * Shows the signers and properties of a PKCS#7 signed file and lets the user view the signing
 * certificate, open or save the signed content, and check revocation. A file is loaded through
 * ShowSignedFile, which builds a PKCS7Verify into the shared field pv, fills the signer combo box
 * and selects its first entry. That selection fires the combo handler, which calls ShowSigner to
 * rebuild the property list for the chosen signature. The open and save handlers read the document
 * name back from a fixed row of that list and write pv.GetUnsignedDocument to disk. The revocation
 * check uses BouncyCastle to find the first HTTP CRL distribution point, then downloads the CRL,
 * verifies it against the issuer found by chain building and reports whether the certificate is
 * listed.
 */
using SignLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace P7SViewer
{
    public class FormP7SViewer : Form
    {
        #region Global Members

        /// <summary>
        /// Verifier for the currently loaded file; it stays null until a load succeeds, and every
        /// handler that reads Signatures depends on it, so those handlers run only after
        /// ShowSignedFile has set it.
        /// </summary>
        private PKCS7Verify pv;

        #endregion

        /// <summary>
        /// Owns the imageList created in InitializeComponent and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Button buttonQuit;
        private Button buttonSelectSource;
        private System.Windows.Forms.Label inputBox;
        private Label labelSource;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel;
        private ComboBox comboBoxSigners;
        private GroupBox groupBoxSigners;
        private Label labelSigners;
        private ImageList imageList;
        private Button buttonOpenUnsignedFile;
        private Button buttonSaveUnsignedFile;
        private ListView listViewSignedFileProperties;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button buttonShowCertificate;
        private Button buttonTimeStampInformation;
        private string _CONFIGURATION_FILE_ = Application.UserAppDataPath + "\\config.xml";
        private Button buttonCheckCert;
        
        public FormP7SViewer()
        {
            #region Initializing

            try
            {
                InitializeComponent();

                // Appends the product version to the title set in InitializeComponent; any failure
                // is shown in a message box rather than thrown, so the form is still constructed.
                this.Text += " " + Application.ProductVersion;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Eroare: " + exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion
        }

        /// <summary>
        /// Used when a file path is supplied up front: it builds the form and loads that file at
        /// once.
        /// </summary>
        public FormP7SViewer(string sourceFile)
        {
            #region Initializing

            try
            {
                InitializeComponent();

                this.Text += " " + Application.ProductVersion;
                // The window is shown before loading so that the wait cursor and the status text
                // set in ShowSignedFile are visible while the file is parsed.
                this.Show();

                inputBox.Text = sourceFile;
                ShowSignedFile(sourceFile);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Eroare: " + exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            #endregion
        }

        /// <summary>
        /// The timestamp button is left out on purpose: ShowSigner enables it per signer, depending
        /// on whether that signer's signature is timestamped.
        /// </summary>
        private void ButtonsEnableButtons(bool enabled)
        {
            buttonOpenUnsignedFile.Enabled = enabled;
            buttonSaveUnsignedFile.Enabled = enabled;
            buttonShowCertificate.Enabled = enabled;
            buttonCheckCert.Enabled = enabled;
            comboBoxSigners.Enabled = enabled;
        }
        private void buttonQuit_Click(object sender, System.EventArgs e)
        {
            try
            {
                Application.Exit();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Loads a file and fills the signer list; it does not show any properties itself, because
        /// setting SelectedIndex at the end triggers ShowSigner through the combo handler.
        /// </summary>
        private void ShowSignedFile(string fileName)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // DoEvents lets the wait cursor, and after the next lines the status text, repaint
                // before parsing blocks the UI thread.
                Application.DoEvents();

                inputBox.Text = fileName;
                toolStripStatusLabel.Text = StringEN.toolStripSelectedFile + Path.GetFileName(fileName);
                Application.DoEvents();

                // Clearing the items also resets SelectedIndex to -1, so the later assignment of 0
                // is always a change and always raises SelectedIndexChanged.
                comboBoxSigners.Items.Clear();
                listViewSignedFileProperties.Items.Clear();

                // If parsing throws, pv is not reassigned and keeps the previous verifier, but the
                // catch below disables the buttons that would read it.
                ProcessSignedFile(inputBox.Text);
                ButtonsEnableButtons(true);

                if (pv.Signatures.Count > 0)
                {
                    foreach (SignatureInfo signer in pv.Signatures)
                    {
                        comboBoxSigners.Items.Add(signer.SignatureCertificate.GetNameInfo(X509NameType.SimpleName, false));
                    }
                }
                else
                {
                    // A placeholder item keeps SelectedIndex = 0 valid when there are no
                    // signatures; the certificate, timestamp and revocation buttons are disabled
                    // because there is no certificate to use.
                    comboBoxSigners.Items.Add("Semnatar necunoscut");
                    buttonShowCertificate.Enabled = false;
                    buttonTimeStampInformation.Enabled = false;
                    buttonCheckCert.Enabled = false;
                }

                // Raises comboBoxSigners_SelectedIndexChanged; with real signers this shows signer
                // 0, and with only the placeholder the handler skips ShowSigner and the list stays
                // empty.
                comboBoxSigners.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                // Also disables the timestamp button, which ButtonsEnableButtons does not cover,
                // so nothing stays clickable after a failed load.
                ButtonsEnableButtons(false);
                buttonTimeStampInformation.Enabled = false;
                MessageBox.Show("Eroare la verificarea semnăturii: " + exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Asks for a single file and passes it to ShowSignedFile; cancelling the dialog leaves the
        /// current file and display unchanged.
        /// </summary>
        private void buttonSelectSource_Click(object sender, System.EventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.RestoreDirectory = true;
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = StringEN.openP7SSignedFileFilter;
                openFileDialog.Title = StringEN.openP7SUnsignedFileTitle;

                if (openFileDialog.ShowDialog() != DialogResult.OK)
                    return;

                ShowSignedFile(openFileDialog.FileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                try
                {
                    GC.Collect();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns the value of one attribute in a comma-separated distinguished name, or null if
        /// it is absent or anything throws. For example, "CN=Ion, O=Firma, C=RO" with "O=" splits
        /// into three parts, the trimmed "O=Firma" matches, and "Firma" is returned.
        /// </summary>
        private static string cInfo(string InformationString, string ExpressionString)
        {
            try
            {
                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                string[] aux = rx.Split(InformationString);

                foreach (string t in aux)
                {
                    // The prefix must begin the trimmed part, so a part "OU=Sales" does not match
                    // "O=", and the first matching part wins when an attribute repeats.
                    if (t.Trim().StartsWith(ExpressionString))
                    {
                        return t.Trim().Substring(ExpressionString.Length);
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Rebuilds the property list for one signer, one row per property, with the value in the
        /// second column. The rows are added in a fixed order: issuer, subject,
        /// company/email/subject, signing time, TSA, algorithm, document name, certificate status,
        /// integrity. The open and save handlers rely on the document name being row 6.
        /// </summary>
        private void ShowSigner(SignatureInfo signer)
        {
            // clear the gui first
            listViewSignedFileProperties.Items.Clear();

            ListViewItem newItem = new ListViewItem();
            try
            {

                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesIssuer);
                newItem.SubItems.Add(signer.SignatureCertificate.GetNameInfo(X509NameType.SimpleName, true));
                // ImageIndex values refer to positions in imageList as keyed in
                // InitializeComponent; for example, 20 is accept.png and 22 is exclamation.png.
                newItem.ImageIndex = 24;

                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesSubjectName);
                newItem.SubItems.Add(signer.SignatureCertificate.GetNameInfo(X509NameType.SimpleName, false));
                newItem.ImageIndex = 17;
                // findout first if it is a natural or a legal person
                string organization = cInfo(signer.SignatureCertificate.Subject, "O=");
                string email = cInfo(signer.SignatureCertificate.Subject, "E=");
                if (!string.IsNullOrEmpty(organization))
                {
                    newItem = listViewSignedFileProperties.Items.Add("Nume companie");
                    newItem.SubItems.Add(organization);
                    newItem.ImageIndex = 15;
                }
                else
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(email))
                        {
                            newItem = listViewSignedFileProperties.Items.Add("Email");
                            newItem.SubItems.Add(email);
                            newItem.ImageIndex = 3;
                        }
                        else
                        {
                            newItem = listViewSignedFileProperties.Items.Add("Subiect");
                            newItem.SubItems.Add(signer.SignatureCertificate.Subject);
                            newItem.ImageIndex = 3;
                        }
                    }
                    catch
                    {

                    }
                }
                try
                {
                    // DateTime.MinValue marks an unknown signing time, which gets a row with the
                    // unknown-information text. If a time is known, a timestamped signature shows
                    // the TSA time instead of the signer's own claimed time.
                    if (signer.SignatureTime != DateTime.MinValue)
                    {
                        if (!signer.Timestamping.IsTimeStamped)
                        {
                            newItem = listViewSignedFileProperties.Items.Add("Momentul semnarii");
                            newItem.ImageIndex = 25;
                            newItem.SubItems.Add(signer.SignatureTime.ToLocalTime().ToString());
                        }
                        else
                        {
                            newItem = listViewSignedFileProperties.Items.Add("Momentul semnarii (TSA)");
                            newItem.ImageIndex = 25;
                            newItem.SubItems.Add(signer.Timestamping.SignatureTime.ToLocalTime().ToString());
                        }
                    }
                    else
                    {
                        newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesSigningDate);
                        newItem.ImageIndex = 25;
                        newItem.SubItems.Add(StringEN.SignerStatusInformationUnknown);
                    }
                }
                catch
                {
                }
                // check for timestamping
                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesTSAServer);
                newItem.ImageIndex = 2;
                // The timestamp button follows the signer currently shown, so switching signers in
                // the combo box enables or disables it again.
                buttonTimeStampInformation.Enabled = signer.Timestamping.IsTimeStamped;
                if (signer.Timestamping.IsTimeStamped)
                    newItem.SubItems.Add(signer.Timestamping.Certificate.GetNameInfo(X509NameType.SimpleName, false));
                else
                    newItem.SubItems.Add(StringEN.SignerStatusSignatureIsNotTimestamped);

                // signing alg
                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesSigningAlgorithm);
                // Shows the algorithm's friendly name when one is known, and falls back to its
                // dotted OID value otherwise.
                if (!string.IsNullOrEmpty(signer.HashAlgorithm.FriendlyName))
                    newItem.SubItems.Add(signer.HashAlgorithm.FriendlyName);
                else
                    newItem.SubItems.Add(signer.HashAlgorithm.Value);
                newItem.ImageIndex = 23;
                // signed file name
                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesSignedDocumentName);
                newItem.ImageIndex = 29;
                // This value is the one read back as Items[6] by the open and save handlers, so it
                // becomes the default file name there.
                if (!string.IsNullOrEmpty(pv.DocumentName))
                    newItem.SubItems.Add(pv.DocumentName);
                else
                    newItem.SubItems.Add(StringEN.SignerStatusInformationUnknown);

                // check for certificate validity
                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewSignedFilePropertiesCertificateStatus);
                CertificateValidation certVerify = new CertificateValidation();
                // Only the TimeValid status is reported as valid; every other status returned for
                // the local time falls into the expired branch.
                if (certVerify.VerifyDigitalCertificate(signer.SignatureCertificate, VerificationType.LocalTime) == DigitalCertificateStatus.TimeValid)
                {
                    newItem.SubItems.Add(StringEN.SignerStatusCertificateStatusValid);
                    newItem.ImageIndex = 20;
                }
                else
                {
                    newItem.SubItems.Add("Certificatul este expirat");
                    newItem.ImageIndex = 22;
                }

                // check for document integrity
                newItem = listViewSignedFileProperties.Items.Add(StringEN.listViewIntegrityPropertiesCertificateStatus);
                // SignatureIsValid from the verifier decides the integrity row, which is
                // independent of the certificate status row above.
                if (signer.SignatureIsValid)
                {
                    newItem.SubItems.Add(StringEN.messageIntegrityOK);
                    newItem.ImageIndex = 20;
                }
                else
                {
                    newItem.SubItems.Add("Semnătura electronică este invalidă");
                    newItem.ImageIndex = 22;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Builds the verifier for the file and stores it in pv only if the constructor succeeds.
        /// </summary>
        private void ProcessSignedFile(string inputFile)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                Application.DoEvents();

                pv = new PKCS7Verify(inputFile);
            }
            catch
            {
                // Rethrows so that ShowSignedFile's catch reports the error and disables the
                // buttons; the finally block still restores the cursor.
                throw;
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        #region UI Handlers

        private void buttonShowCertificate_Click(object sender, System.EventArgs e)
        {
            // The placeholder entry keeps Count at 1 when there are no signers, so this guard only
            // stops clicks before any file has been loaded.
            if (comboBoxSigners.Items.Count == 0)
                return;

            try
            {
                // The combo items were added in the same order as pv.Signatures, so SelectedIndex
                // addresses the matching signature.
                X509Certificate2UI.DisplayCertificate(pv.Signatures[comboBoxSigners.SelectedIndex].SignatureCertificate);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void comboBoxSigners_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Guards the placeholder case, where index 0 has no matching signature.
                if (pv.Signatures.Count > 0)
                    ShowSigner(pv.Signatures[comboBoxSigners.SelectedIndex]);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Eroare la afișarea semnatarului: " + exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Writes the signed content to the temporary folder and opens it with xdg-open. The file
        /// name is chosen the same way as in the save handler.
        /// </summary>
        private void buttonOpenFile_Click(object sender, EventArgs e)
        {
            try
            {
                // Default name: the loaded file name without its last extension, for example
                // "contract.pdf.p7s" becomes "contract.pdf".
                string tempDocumentName = Path.GetFileNameWithoutExtension(inputBox.Text);
                try
                {
                    // Row 6 is the document name row from ShowSigner; if the list has fewer rows,
                    // the exception is swallowed and the default name is kept.
                    tempDocumentName = listViewSignedFileProperties.Items[6].SubItems[1].Text;
                }
                catch { }

                // A name with characters that are not allowed in a file name, such as a directory
                // separator, is replaced by the unknown-information text so the write stays inside
                // the temporary folder.
                if (!isValidPath(tempDocumentName))
                    tempDocumentName = StringEN.SignerStatusInformationUnknown;

                // Path.GetTempPath ends with a directory separator, so plain concatenation forms a
                // valid path; an existing file with the same name is overwritten by WriteAllBytes.
                string tempOpenFilePath = Path.GetTempPath() + tempDocumentName;
                File.WriteAllBytes(tempOpenFilePath, pv.GetUnsignedDocument(inputBox.Text));

                // The path is wrapped in quotes so that names containing spaces reach xdg-open as
                // a single argument.
                System.Diagnostics.Process.Start("xdg-open", "\"" + tempOpenFilePath + "\"");
            }
            catch (Exception exc)
            {
                MessageBox.Show("Eroare la deschiderea documentului original: " + exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                try
                {
                    GC.Collect();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns false if any character of the name is in the platform's invalid file-name set.
        /// The check is for a single file name, not a full path, so separators fail it; a null
        /// argument throws inside the loop and also returns false.
        /// </summary>
        private bool isValidPath(string path)
        {
            try
            {
                char[] invalidChars = Path.GetInvalidFileNameChars();
                foreach (char charInText in path)
                {
                    foreach (char charInInvalid in invalidChars)
                    {
                        if (charInText.CompareTo(charInInvalid) == 0)
                            return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog saveDialog = new SaveFileDialog();
                try
                {
                    // GetDirectoryName can throw for a malformed path; in that case the dialog
                    // simply opens in its default folder.
                    saveDialog.InitialDirectory = Path.GetDirectoryName(inputBox.Text);
                }
                catch
                {
                }
                saveDialog.AddExtension = true;

                string tempDocumentName = Path.GetFileNameWithoutExtension(inputBox.Text);
                try
                {
                    tempDocumentName = listViewSignedFileProperties.Items[6].SubItems[1].Text;
                }
                catch { }

                if (!isValidPath(tempDocumentName))
                    tempDocumentName = StringEN.SignerStatusInformationUnknown;

                // The filter offers only the document's own extension when there is one. For
                // example, "contract.pdf" gives the filter text followed by "(*.pdf)|*.pdf"; a
                // name without an extension gets the all-files filter.
                if (Path.GetExtension(tempDocumentName).Length == 0)
                    saveDialog.Filter = StringEN.saveP7SUnsignedFileFilterAll;
                else
                    saveDialog.Filter = StringEN.saveP7SUnsignedFileFilterFileType + "(*" + Path.GetExtension(tempDocumentName) + ")|*" + Path.GetExtension(tempDocumentName);


                saveDialog.Title = StringEN.saveP7SUnsignedFileTitle;

                saveDialog.FileName = tempDocumentName;
                if (saveDialog.ShowDialog() != DialogResult.OK)
                    return;

                // The signed content is extracted again from the loaded file at save time, not
                // taken from a cached copy.
                File.WriteAllBytes(saveDialog.FileName, pv.GetUnsignedDocument(inputBox.Text));
                MessageBox.Show(StringEN.MessageBoxSaveP7SUnsignedFile, StringEN.MessageBoxInformation, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Eroare la salvarea documentului original: " + exc.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                try
                {
                    GC.Collect();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// There is no try block here; this relies on the button being enabled only while the
        /// selected signer is timestamped, as set in ShowSigner.
        /// </summary>
        private void buttonTimeStampInformation_Click(object sender, EventArgs e)
        {
            TimeStamp tsadata = new TimeStamp(pv.Signatures[comboBoxSigners.SelectedIndex].Timestamping);
            tsadata.ShowDialog();
        }
        private void buttonCheckCert_Click(object sender, EventArgs e)
        {
            try
            {
                // A return value of true means the certificate was found revoked. Any failure
                // while finding, downloading or checking the CRL is reported as a warning that the
                // certificate cannot be checked.
                if (!FormP7SViewer.VerifyDigitalCertificate(pv.Signatures[comboBoxSigners.SelectedIndex].SignatureCertificate))
                {
                    MessageBox.Show("Certificatul nu este revocat.", StringEN.MessageBoxInformation, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Certificatul este revocat. Nu este recomandată utilizarea acestuia pentru semnarea documentelor.", StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Certificatul nu poate fi verificat: " + exc.Message, StringEN.MessageBoxWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the designer container, which owns imageList, before the base form disposes its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Creates and lays out all controls and loads imageList from resources; the key order set
        /// here fixes the numeric ImageIndex values that ShowSigner uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormP7SViewer));
            this.buttonQuit = new System.Windows.Forms.Button();
            this.buttonSelectSource = new System.Windows.Forms.Button();
            this.inputBox = new System.Windows.Forms.Label();
            this.labelSource = new System.Windows.Forms.Label();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.comboBoxSigners = new System.Windows.Forms.ComboBox();
            this.groupBoxSigners = new System.Windows.Forms.GroupBox();
            this.buttonCheckCert = new System.Windows.Forms.Button();
            this.listViewSignedFileProperties = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.labelSigners = new System.Windows.Forms.Label();
            this.buttonTimeStampInformation = new System.Windows.Forms.Button();
            this.buttonShowCertificate = new System.Windows.Forms.Button();
            this.buttonOpenUnsignedFile = new System.Windows.Forms.Button();
            this.buttonSaveUnsignedFile = new System.Windows.Forms.Button();
            this.statusStrip.SuspendLayout();
            this.groupBoxSigners.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonQuit
            // 
            this.buttonQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonQuit.Location = new System.Drawing.Point(320, 330);
            this.buttonQuit.Name = "buttonQuit";
            this.buttonQuit.Size = new System.Drawing.Size(100, 24);
            this.buttonQuit.TabIndex = 6;
            this.buttonQuit.Text = "Ieșire";
            this.buttonQuit.UseVisualStyleBackColor = true;
            this.buttonQuit.Click += new System.EventHandler(this.buttonQuit_Click);
            // 
            // buttonSelectSource
            // 
            this.buttonSelectSource.Location = new System.Drawing.Point(19, 28);
            this.buttonSelectSource.Name = "buttonSelectSource";
            this.buttonSelectSource.Size = new System.Drawing.Size(30, 20);
            this.buttonSelectSource.TabIndex = 1;
            this.buttonSelectSource.Tag = "95dc919ae173487142f2";
            this.buttonSelectSource.Text = "...";
            this.buttonSelectSource.UseVisualStyleBackColor = true;
            this.buttonSelectSource.Click += new System.EventHandler(this.buttonSelectSource_Click);
            // 
            // inputBox
            // 
            this.inputBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.inputBox.Location = new System.Drawing.Point(55, 28);
            this.inputBox.Name = "inputBox";
            this.inputBox.Size = new System.Drawing.Size(349, 20);
            this.inputBox.TabIndex = 2;
            this.inputBox.Text = "<niciun document selectat>";
            this.inputBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelSource
            // 
            this.labelSource.AutoSize = true;
            this.labelSource.Location = new System.Drawing.Point(16, 11);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(87, 13);
            this.labelSource.TabIndex = 0;
            this.labelSource.Text = "Document sursă:";
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 362);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(438, 22);
            this.statusStrip.TabIndex = 6;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(107, 17);
            this.toolStripStatusLabel.Text = "Trust Signer Viewer";
            // 
            // comboBoxSigners
            // 
            this.comboBoxSigners.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSigners.Enabled = false;
            this.comboBoxSigners.FormattingEnabled = true;
            this.comboBoxSigners.Location = new System.Drawing.Point(116, 21);
            this.comboBoxSigners.Name = "comboBoxSigners";
            this.comboBoxSigners.Size = new System.Drawing.Size(292, 21);
            this.comboBoxSigners.TabIndex = 1;
            this.comboBoxSigners.SelectedIndexChanged += new System.EventHandler(this.comboBoxSigners_SelectedIndexChanged);
            // 
            // groupBoxSigners
            // 
            this.groupBoxSigners.Controls.Add(this.buttonCheckCert);
            this.groupBoxSigners.Controls.Add(this.listViewSignedFileProperties);
            this.groupBoxSigners.Controls.Add(this.labelSigners);
            this.groupBoxSigners.Controls.Add(this.comboBoxSigners);
            this.groupBoxSigners.Controls.Add(this.buttonTimeStampInformation);
            this.groupBoxSigners.Controls.Add(this.buttonShowCertificate);
            this.groupBoxSigners.Location = new System.Drawing.Point(12, 54);
            this.groupBoxSigners.Name = "groupBoxSigners";
            this.groupBoxSigners.Size = new System.Drawing.Size(414, 257);
            this.groupBoxSigners.TabIndex = 3;
            this.groupBoxSigners.TabStop = false;
            this.groupBoxSigners.Text = "Detalii despre documentul semnat";
            // 
            // buttonCheckCert
            // 
            this.buttonCheckCert.Enabled = false;
            this.buttonCheckCert.Location = new System.Drawing.Point(116, 216);
            this.buttonCheckCert.Name = "buttonCheckCert";
            this.buttonCheckCert.Size = new System.Drawing.Size(108, 23);
            this.buttonCheckCert.TabIndex = 5;
            this.buttonCheckCert.Text = "Verifică certificat";
            this.buttonCheckCert.UseVisualStyleBackColor = true;
            this.buttonCheckCert.Click += new System.EventHandler(this.buttonCheckCert_Click);
            // 
            // listViewSignedFileProperties
            // 
            this.listViewSignedFileProperties.AutoArrange = false;
            this.listViewSignedFileProperties.BackColor = System.Drawing.Color.White;
            this.listViewSignedFileProperties.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listViewSignedFileProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
            this.listViewSignedFileProperties.FullRowSelect = true;
            this.listViewSignedFileProperties.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewSignedFileProperties.Location = new System.Drawing.Point(6, 46);
            this.listViewSignedFileProperties.MultiSelect = false;
            this.listViewSignedFileProperties.Name = "listViewSignedFileProperties";
            this.listViewSignedFileProperties.ShowItemToolTips = true;
            this.listViewSignedFileProperties.Size = new System.Drawing.Size(402, 160);
            this.listViewSignedFileProperties.SmallImageList = this.imageList;
            this.listViewSignedFileProperties.TabIndex = 2;
            this.listViewSignedFileProperties.UseCompatibleStateImageBehavior = false;
            this.listViewSignedFileProperties.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "";
            this.columnHeader2.Width = 196;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "";
            this.columnHeader3.Width = 206;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Icon_32.ico");
            this.imageList.Images.SetKeyName(1, "Icon_33.ico");
            this.imageList.Images.SetKeyName(2, "CLOCK.BMP");
            this.imageList.Images.SetKeyName(3, "smtp.bmp");
            this.imageList.Images.SetKeyName(4, "soc.gif");
            this.imageList.Images.SetKeyName(5, "functia.ico");
            this.imageList.Images.SetKeyName(6, "ro.jpg");
            this.imageList.Images.SetKeyName(7, "certificate.gif");
            this.imageList.Images.SetKeyName(8, "algoritm.ico");
            this.imageList.Images.SetKeyName(9, "fisier.bmp");
            this.imageList.Images.SetKeyName(10, "ALERTS.BMP");
            this.imageList.Images.SetKeyName(11, "_information.bmp");
            this.imageList.Images.SetKeyName(12, "USER.BMP");
            this.imageList.Images.SetKeyName(13, "USERS.BMP");
            this.imageList.Images.SetKeyName(14, "Icon_40.ico");
            this.imageList.Images.SetKeyName(15, "transports.bmp");
            this.imageList.Images.SetKeyName(16, "Icon_96.ico");
            this.imageList.Images.SetKeyName(17, "valid.bmp");
            this.imageList.Images.SetKeyName(18, "warning.bmp");
            this.imageList.Images.SetKeyName(19, "error.bmp");
            this.imageList.Images.SetKeyName(20, "accept.png");
            this.imageList.Images.SetKeyName(21, "error.png");
            this.imageList.Images.SetKeyName(22, "exclamation.png");
            this.imageList.Images.SetKeyName(23, "key.png");
            this.imageList.Images.SetKeyName(24, "chart_organisation.png");
            this.imageList.Images.SetKeyName(25, "clock.png");
            this.imageList.Images.SetKeyName(26, "pencil_add.png");
            this.imageList.Images.SetKeyName(27, "layout.png");
            this.imageList.Images.SetKeyName(28, "comment.png");
            this.imageList.Images.SetKeyName(29, "script_key.png");
            // 
            // labelSigners
            // 
            this.labelSigners.Location = new System.Drawing.Point(6, 24);
            this.labelSigners.Name = "labelSigners";
            this.labelSigners.Size = new System.Drawing.Size(104, 13);
            this.labelSigners.TabIndex = 0;
            this.labelSigners.Text = "Semnaturi:";
            // 
            // buttonTimeStampInformation
            // 
            this.buttonTimeStampInformation.Enabled = false;
            this.buttonTimeStampInformation.Location = new System.Drawing.Point(230, 216);
            this.buttonTimeStampInformation.Name = "buttonTimeStampInformation";
            this.buttonTimeStampInformation.Size = new System.Drawing.Size(178, 23);
            this.buttonTimeStampInformation.TabIndex = 4;
            this.buttonTimeStampInformation.Text = "Informații marcă temporală";
            this.buttonTimeStampInformation.UseVisualStyleBackColor = true;
            this.buttonTimeStampInformation.Click += new System.EventHandler(this.buttonTimeStampInformation_Click);
            // 
            // buttonShowCertificate
            // 
            this.buttonShowCertificate.Enabled = false;
            this.buttonShowCertificate.Location = new System.Drawing.Point(6, 216);
            this.buttonShowCertificate.Name = "buttonShowCertificate";
            this.buttonShowCertificate.Size = new System.Drawing.Size(104, 23);
            this.buttonShowCertificate.TabIndex = 3;
            this.buttonShowCertificate.Text = "Certificat digital";
            this.buttonShowCertificate.UseVisualStyleBackColor = true;
            this.buttonShowCertificate.Click += new System.EventHandler(this.buttonShowCertificate_Click);
            // 
            // buttonOpenUnsignedFile
            // 
            this.buttonOpenUnsignedFile.Enabled = false;
            this.buttonOpenUnsignedFile.Location = new System.Drawing.Point(12, 330);
            this.buttonOpenUnsignedFile.Name = "buttonOpenUnsignedFile";
            this.buttonOpenUnsignedFile.Size = new System.Drawing.Size(110, 24);
            this.buttonOpenUnsignedFile.TabIndex = 4;
            this.buttonOpenUnsignedFile.Text = "Deschide";
            this.buttonOpenUnsignedFile.UseVisualStyleBackColor = true;
            this.buttonOpenUnsignedFile.Click += new System.EventHandler(this.buttonOpenFile_Click);
            // 
            // buttonSaveUnsignedFile
            // 
            this.buttonSaveUnsignedFile.Enabled = false;
            this.buttonSaveUnsignedFile.Location = new System.Drawing.Point(128, 330);
            this.buttonSaveUnsignedFile.Name = "buttonSaveUnsignedFile";
            this.buttonSaveUnsignedFile.Size = new System.Drawing.Size(118, 24);
            this.buttonSaveUnsignedFile.TabIndex = 5;
            this.buttonSaveUnsignedFile.Text = "Salvează";
            this.buttonSaveUnsignedFile.UseVisualStyleBackColor = true;
            this.buttonSaveUnsignedFile.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // FormP7SViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonQuit;
            this.ClientSize = new System.Drawing.Size(438, 384);
            this.Controls.Add(this.buttonSaveUnsignedFile);
            this.Controls.Add(this.buttonOpenUnsignedFile);
            this.Controls.Add(this.groupBoxSigners);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.labelSource);
            this.Controls.Add(this.buttonSelectSource);
            this.Controls.Add(this.inputBox);
            this.Controls.Add(this.buttonQuit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormP7SViewer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Trust Signer Viewer";
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.groupBoxSigners.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Returns the first CRL distribution point URL of the requested kind: HTTP when isLdapUrl
        /// is false, LDAP when it is true. It returns null when there is no such URL or when the
        /// certificate cannot be parsed.
        /// </summary>
        private static string GetCertCRL(X509Certificate2 cert, bool isLdapUrl)
        {
            try
            {
                // The raw DER of the certificate is re-parsed with BouncyCastle to reach its
                // extension list; a certificate without extensions yields null.
                Org.BouncyCastle.Asn1.X509.X509Extensions exts =
                    Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(cert.RawData)).TbsCertificate.Extensions;
                if (exts == null)
                    return null;
                foreach (Org.BouncyCastle.Asn1.DerObjectIdentifier oid in exts.ExtensionOids)
                {
                    Org.BouncyCastle.Asn1.X509.X509Extension ext = exts.GetExtension(oid);
                    // Every extension value is decoded, not only the CRL one, so a malformed
                    // unrelated extension also ends in the catch and returns null.
                    Org.BouncyCastle.Asn1.Asn1Object fromExtensionValue =
                        Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(ext.Value.GetOctets());

                    if (oid.Equals(Org.BouncyCastle.Asn1.X509.X509Extensions.CrlDistributionPoints))
                    {
                        Org.BouncyCastle.Asn1.X509.CrlDistPoint distPoints = Org.BouncyCastle.Asn1.X509.CrlDistPoint.GetInstance(fromExtensionValue);
                        foreach (Org.BouncyCastle.Asn1.X509.DistributionPoint dp in distPoints.GetDistributionPoints())
                        {
                            Org.BouncyCastle.Asn1.X509.DistributionPointName dpn = dp.DistributionPointName;
                            // Only distribution points given as a full name are read; relative
                            // names and points that carry only an issuer are skipped.
                            if (dpn == null || dpn.PointType != Org.BouncyCastle.Asn1.X509.DistributionPointName.FullName)
                                continue;

                            Org.BouncyCastle.Asn1.X509.GeneralName[] genNames = Org.BouncyCastle.Asn1.X509.GeneralNames.GetInstance(dpn.Name).GetNames();
                            for (int j = 0; j < genNames.Length; ++j)
                            {
                                // Only URI-type general names are considered; directory names and
                                // other name types in the same point are ignored.
                                if (genNames[j].TagNo == Org.BouncyCastle.Asn1.X509.GeneralName.UniformResourceIdentifier)
                                {
                                    string url = Org.BouncyCastle.Asn1.DerIA5String.GetInstance
                                                 (genNames[j].Name).GetString();
                                    // The URL scheme is tested case-insensitively, and the first
                                    // URL that matches the requested kind is returned, so the
                                    // order inside the certificate decides which URL wins.
                                    if (url.ToLower().StartsWith("http") && !isLdapUrl)
                                        return url;
                                    else
                                    if (url.ToLower().StartsWith("ldap"))
                                    {
                                        if (isLdapUrl)
                                            return url;
                                    }
                                }
                            }
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Downloads the whole response body, returning null on any network or read failure.
        /// </summary>
        private static byte[] DownloadBytesFromURL(Uri url)
        {
            try
            {
                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                // The timeout is in milliseconds, so a request that takes longer than 15 seconds
                // fails and returns null.
                request.Timeout = 15000;
                System.Net.WebResponse resp = request.GetResponse();
                System.IO.Stream stream = resp.GetResponseStream();
                byte[] data = ToByteArray(stream);
                stream.Close();
                return data;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Copies a stream to a byte array until Read returns 0, and returns null if reading fails.
        /// </summary>
        private static byte[] ToByteArray(Stream stream)
        {
            try
            {
                int bytesRead;
                // The buffer is 4096 bytes; each pass copies only bytesRead bytes, so a short
                // final read is handled correctly.
                byte[] buffer = new byte[0x1000];
                MemoryStream ms = new MemoryStream();
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Downloads and parses the CRL, checks that it belongs to the certificate's issuer and is
        /// signed by that issuer, and only then looks the certificate up in it. Every failure is
        /// rethrown as one exception whose message carries the original text.
        /// </summary>
        private static bool IsRevoked(string crlUrl, Org.BouncyCastle.X509.X509Certificate revokedCert)
        {
            try
            {
                var crlBytes = DownloadBytesFromURL(new Uri(crlUrl));

                Org.BouncyCastle.X509.X509Crl crlFile = new Org.BouncyCastle.X509.X509Crl(
                  Org.BouncyCastle.Asn1.X509.CertificateList.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(crlBytes)));

                // The checks run in order: the issuer must be found, the CRL issuer name must
                // match the certificate's issuer name, and the CRL signature must verify with the
                // issuer's key before its entries are used.
                Org.BouncyCastle.X509.X509Certificate issuerCert = GetIssuerCertificate(revokedCert);
                if (issuerCert == null)
                    throw new Exception("Emitentul certificatului nu poate fi gasit.");
                if (!crlFile.IssuerDN.Equivalent(revokedCert.IssuerDN))
                    throw new Exception("CRL-ul nu apartine emitentului certificatului.");
                crlFile.Verify(issuerCert.GetPublicKey());

                var revokedObjects = crlFile.GetRevokedCertificates();
                if (crlFile.IsRevoked(revokedCert))
                {
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                // Only the message of the original exception is kept; its type and stack trace are
                // not passed on.
                throw new Exception("Eroare la procesarea fisierului CRL: " + ex.Message);
            }
        }
        /// <summary>
        /// Finds the issuer certificate through the platform's chain builder and confirms that the
        /// issuer's key verifies the certificate's signature.
        /// </summary>
        private static Org.BouncyCastle.X509.X509Certificate GetIssuerCertificate(Org.BouncyCastle.X509.X509Certificate cert)
        {
            // A certificate whose issuer equals its subject is treated as its own issuer, so its
            // CRL is then verified with the certificate's own key.
            if (cert.IssuerDN.Equivalent(cert.SubjectDN))
                return cert;

            using (X509Chain chain = new X509Chain())
            {
                // Revocation checking is turned off to avoid a second online check, and AllFlags
                // makes the chain builder ignore validation errors, so the issuer is still read
                // when the chain is untrusted or expired.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                chain.Build(new X509Certificate2(cert.GetEncoded()));
                // Element 0 is the certificate itself and element 1 its issuer; with fewer than
                // two elements the issuer is unknown and IsRevoked reports that.
                if (chain.ChainElements.Count < 2)
                    return null;

                Org.BouncyCastle.X509.X509Certificate issuer =
                    new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(chain.ChainElements[1].Certificate.RawData);
                // Verify throws if the issuer's key did not sign the certificate, so a certificate
                // that merely matches by name is not returned.
                cert.Verify(issuer.GetPublicKey());
                return issuer;
            }
        }
        /// <summary>
        /// Returns true when the certificate appears in the CRL from its first HTTP distribution
        /// point. A missing URL, a download failure or a failed verification throws instead of
        /// returning a value.
        /// </summary>
        public static bool VerifyDigitalCertificate(X509Certificate2 certificate)
        {
            try
            {
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                try
                {
                    // Passing false asks GetCertCRL for an HTTP URL; certificates that publish
                    // only LDAP points therefore end in the not-found exception.
                    string crlUrl = GetCertCRL(certificate, false);
                    if (crlUrl == null)
                        throw new Exception("CRL-ul nu poate fi gasit.");
                    return IsRevoked(crlUrl, cp.ReadCertificate(certificate.RawData));
                }
                catch
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
