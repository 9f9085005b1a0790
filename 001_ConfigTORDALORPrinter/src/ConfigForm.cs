/*
 * Settings dialog that copies values from one Common.Configure object into its controls when it is
 * built, and copies them back when the settings are saved. The constructor chooses the language,
 * mirrors the layout for Hebrew, and then loads the email, sign and common groups in that order.
 * Saving runs in the same order, and the common group runs last so its values win where the groups
 * overlap. Integer flags in config map to check boxes and radio buttons: on load only the exact
 * value 1 checks a box, and on save a checked box writes 1 and a cleared one writes 0. The config
 * instance and the bHeb flag are shared by every load and save method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace ConfigTORDALORPrinter
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// True when the configured language is Hebrew. The constructor sets it, and
        /// SaveCommonSettings writes it back as the language value.
        /// </summary>
        bool bHeb;
        int Notary;
        private List<SignCertificate> CertList;
        private IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private Button btnApply;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem mnuLanguage;
        private ToolStripMenuItem mnuEnglish;
        private ToolStripMenuItem mnuHebrew;
        private TabPage tabGeneral;
        private GroupBox grMessageOptions;
        private Button btnHTML;
        private TextBox txtHTML;
        private RadioButton rdoBodyHtml;
        private RadioButton rdoBodyText;
        private Button btnAttach;
        private TextBox txtAttach;
        private Label lblAttach;
        private TextBox txtBody;
        private TextBox txtSubject;
        private Label lblSubject;
        private CheckBox chkMail;
        private TabControl tabConfig;
        private ToolStripMenuItem mnuHelp;
        private ToolStripMenuItem mnuAbout;
        private ToolStripMenuItem mnuTools;
        private ToolStripMenuItem mnuLicense;
        private TabPage tabDirectSign;
        private GroupBox grTestDirectSign;
        private Button btnTestDirectBrowse;
        private Button btnTestDirectSign;
        private TextBox txtTestDirectSign;
        private GroupBox grDirect;
        private PictureBox picImage;
        private RadioButton rdoNoText;
        private RadioButton rdoWithText;
        private RadioButton rdoBG;
        private Button btnImage;
        private TextBox txtImage;
        private Label lblImage;
        private GroupBox grSign;
        private CheckBox chkDate;
        private TextBox txtBy;
        private Label lblBy;
        private TextBox txtInfo;
        private Label lblInfo;
        private TextBox txtLoc;
        private Label lblLoc;
        private TextBox txtReason;
        private Label lblReason;
        private TextBox txtPage;
        private RadioButton rdoAllPages;
        private RadioButton rdoLastPage;
        private RadioButton rdoPage;
        private CheckBox chkRTL;
        private TextBox txtHeight;
        private Label lblHeight;
        private TextBox txtTop;
        private Label lblTop;
        private TextBox txtWidth;
        private Label lblWidth;
        private TextBox txtLeft;
        private Label lblLeft;
        private TextBox txtPin;
        private Label lblCertificate;
        private TabPage tabSmartSign;
        private GroupBox grTestSmartSign;
        private Button btnTestSmartBrowse;
        private Button btnTestSmartSign;
        private TextBox txtTestSmartSign;
        private GroupBox grSmartSign;
        private TextBox txtSignPort;
        private TextBox txtServerName;
        private TextBox txtCardName;
        private Label lblSignPort;
        private Label lblServerName;
        private Label lblCardName;
        private ToolStripMenuItem mnuArchive;
        private ToolStripMenuItem mnuError;
        private GroupBox grImage;
        private CheckBox chkVisible;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuAdvanced;
        private ToolStripSeparator toolStripSeparator2;
        private GroupBox grCommon;
        private CheckBox chkMsg;
        private CheckBox chkDynamicSign;
        private GroupBox grPrint;
        private ComboBox cmbPrinters;
        private RadioButton rdoPrintDialog;
        private RadioButton rdoSelectedPrinter;
        private CheckBox chkPrint;
        private CheckBox chkSignature;
        private TabPage tabArchive;
        private GroupBox grArchiveOptions;
        private CheckBox chkSubfolder;
        private Label lblBaseName;
        private TextBox txtBaseName;
        private Label lblChangeName;
        private RadioButton rdoBasicName;
        private RadioButton rdoUserName;
        private RadioButton rdoDefaultName;
        private Button btnFailed;
        private TextBox txtPathFailed;
        private CheckBox chkSaveFailed;
        private Button btnSigned;
        private TextBox txtPathSigned;
        private CheckBox chkSaveSigned;
        private CheckBox chkPin;
        private CheckBox chkLog;
        private CheckBox chkLabels;
        private TabPage tabImageOnly;
        private GroupBox grIOTest;
        private Button btnIOPath;
        private Button btnIOSign;
        private TextBox txtIOPath;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private PictureBox picIOImg;
        private Button btnIOImgPath;
        private TextBox txtIOImgPath;
        private Label lblIOImgPath;
        private GroupBox groupBox3;
        private TextBox txtIOPage;
        private RadioButton rdoIOAll;
        private RadioButton rdoIOLast;
        private RadioButton rdoIOPage;
        private TextBox txtIOHeight;
        private Label lblIOHeight;
        private TextBox txtIOTop;
        private Label lblIOTop;
        private TextBox txtIOWidth;
        private Label lblIOWidth;
        private TextBox txtIOLeft;
        private Label lblIOLeft;
        private Label lblOffset;
        private TextBox txtVert;
        private Label lblVert;
        private TextBox txtHor;
        private Label lblHor;
        private TextBox txtWith;
        private Label lblWith;
        private TextBox txtReplace;
        private Label lblReplace;
        private CheckBox chkReplace;
        private Button btnReg;
        private CheckBox chkRelative;
        private TabPage tabValroTo;
        private GroupBox gbSLTestSign;
        private Button btnSLBrowse;
        private Button btnSLSign;
        private TextBox txtSLTest;
        private GroupBox groupBox5;
        private TextBox txtSLTimeout;
        private Label lblSLTimeout;
        private TextBox txtSLPass;
        private Label lblSLPass;
        private TextBox txtSLSec;
        private TextBox txtSLID;
        private Label lblSLID;
        private TextBox txtSLPort;
        private Label lblSLPort;
        private TextBox txtSLPrim;
        private Label lblSLSec;
        private GroupBox groupBox6;
        private CheckBox chkSLImageOnly;
        private PictureBox picSLImage;
        private Button btnSLImagePath;
        private TextBox txtSLImagePath;
        private Label lblSLImagePath;
        private GroupBox groupBox7;
        private CheckBox chkSLRelative;
        private CheckBox chkSLLastPage;
        private TextBox txtSLContact;
        private Label lblSLContact;
        private TextBox txtSLLocation;
        private Label lblSLLocation;
        private TextBox txtSLReason;
        private Label lblSLReason;
        private TextBox txtSLHeight;
        private Label lblSLHeight;
        private TextBox txtSLTop;
        private Label lblSLTop;
        private TextBox txtSLWidth;
        private Label lblSLWidth;
        private TextBox txtSLLeft;
        private Label lblSLLeft;
        private Label lblSLPrim;
        private Label lblSignType;
        private ComboBox cmbSignType;
        private Label lblExt;
        private Button btnExt;
        private TextBox txtExt;
        private CheckBox chkExt;
        private RadioButton rdoOriginalName;
        private Label lblStart;
        private TextBox txtStart;
        private CheckBox chkRightClick;
        private TextBox txtSN;
        private Label lblSN;
        private Button btnNewCard;
        private CheckBox chkByDemand;
        private Button btnDelCard;
        private TextBox txtCertificate;
        private Button btnEdit;
        private ComboBox cmbCertName;
        private Label lblSignName;
        private Label lblExtAfter;
        private Button btnExtAfter;
        private TextBox txtExtAfter;
        private CheckBox chkExtAfter;
        private CheckBox chkModal;
        private Label lblSaveSign;
        private CheckBox chkMoreDynamicSign;
        private Label lblNotary;
        private RadioButton rdoOriginalNameOnly;
        private CheckBox chkSNCert;
        /// <summary>
        /// Instance field initializers run before the constructor body, so config already holds its
        /// values when InitializeComponent and the load methods run. Because it is an instance
        /// initializer, sIniPath can only be a static member or a constant.
        /// </summary>
        Common.Configure config = new Common.Configure(sIniPath);

        public ConfigForm()
        {
            // The controls must exist before anything below moves them or fills them with values.
            InitializeComponent();

            // Only the Hebrew value triggers the right-to-left switch. Any other language value
            // leaves the designer layout as it is.
            bHeb = (config._Language == (int)Common.Language.Hebrew);
            if (bHeb)
            {
                // switch_language only sets the RightToLeft property. SetRTL is what moves the
                // controls to their mirrored positions, and it runs once here, so the layout is
                // mirrored exactly one time.
                switch_language();
                SetRTL(bHeb);
                refreshControls();
            }

            // Values are loaded after the layout has been mirrored. LoadCommonSettings runs last
            // because it reads cmbSignType.SelectedIndex, which it finds in whatever state
            // LoadSignSettings left it.
            LoadSettings();
        }

        private void ConfigForm_Load(object sender, EventArgs e)
        {
            // Sizes the form to end 50 pixels below the Apply button. For example, a button with
            // Top 400 and Height 30 gives a form height of 480.
            this.Height = btnApply.Top + btnApply.Height + 50;
        }

        private void SetRTL(bool setRTL)
        {
            // Starts the recursive mirroring at the form itself.
            this.ApplyRTL(setRTL, this);
        }

        /// <summary>
        /// Walks the whole control tree but only repositions the direct children of a Panel or
        /// GroupBox. A TabPage derives from Panel, so controls placed directly on a tab are
        /// mirrored too. Children of the form and of the TabControl keep their positions. Each
        /// control is mirrored within its own parent, so nested group boxes flip inside the box
        /// that contains them.
        /// </summary>
        private void ApplyRTL(bool yes, Control startControl)
        {
            if ((startControl is Panel) || (startControl is GroupBox))
            {
                foreach (Control control in startControl.Controls)
                {
                    control.Location = this.CalculateRTL(control.Location, startControl.Size, control.Size);
                }
            }

            // The recursion runs for every control whatever its type, so containers nested inside
            // non-Panel controls are still reached.
            foreach (Control ctl in startControl.Controls)
            {
                this.ApplyRTL(yes, ctl);
            }
        }

        private Point CalculateRTL(Point currentPoint, Size parentSize, Size currentSize)
        {
            // Reflects the X position across the parent's width and keeps Y unchanged. For
            // example, with a parent width of 300, a child of width 100 at X 20 moves to 300 - 100
            // - 20 = 180. Applying the formula again returns it to 20, which is why it must run
            // only once.
            return new Point(parentSize.Width - currentSize.Width - currentPoint.X, currentPoint.Y);
        }

        private void switch_language()
        {
            // RightToLeft is an ambient property, so child controls that do not set it themselves
            // follow the form's value. It changes reading order only, not control positions.
            if (bHeb)
                this.RightToLeft = RightToLeft.Yes;
            else
                this.RightToLeft = RightToLeft.No;
        }

        /// <summary>
        /// Saves email, then sign, then common settings. SaveCommonSettings runs after
        /// SaveSignSettings so its sign-type override wins. The sign and common parts decide the
        /// result; the email part only reports its own errors.
        /// </summary>
        private bool SaveSettings()
        {
            try
            {
                bool ok = true;

                SaveEmailSettings();

                ok = SaveSignSettings();
                // SaveCommonSettings is written first in the expression so it runs even when the
                // sign settings failed. Written as ok && SaveCommonSettings(), the && would
                // short-circuit and skip it.
                ok = SaveCommonSettings() && ok;

                return ok;
            }
            catch (Exception ex)
            {
                // Catches exceptions that escape SaveSignSettings. The email and common parts
                // catch their own errors.
                MessageBox.Show("Failed to save settings with error : " + ex.Message);
                return false;
            }
        }

        private void LoadSettings()
        {
            // The order matters because LoadCommonSettings reads control state that
            // LoadSignSettings may have set.
            LoadEmailSettings();
            LoadSignSettings();
            LoadCommonSettings();
        }

        private void RefreshReplace()
        {
            // The replace-from and replace-with fields and their labels are usable only while the
            // replace box is checked.
            bool ok = chkReplace.Checked;

            this.txtReplace.Enabled = ok;
            this.txtWith.Enabled = ok;
            this.lblReplace.Enabled = ok;
            this.lblWith.Enabled = ok;
        }

        private void LoadCommonSettings()
        {
            // Outside advanced mode the smart-card, image-only and ValroTo tabs are taken out
            // of the tab control, and nothing in this method puts them back.
            if (config._Advanced == 1)
            {
                this.mnuAdvanced.Checked = true;
            }
            else
            {
                this.mnuAdvanced.Checked = false;
                // Makes sure the direct-sign tab stays usable when it is the only signing tab
                // left.
                this.tabDirectSign.Enabled = true;
                tabConfig.TabPages.Remove(this.tabSmartSign);
                tabConfig.TabPages.Remove(this.tabImageOnly);
                tabConfig.TabPages.Remove(this.tabValroTo);
            }



            // Only a stored value of exactly 1 checks the box. A value of 0, 2 or -1 clears it.
            if (config._Msg == 1)
                this.chkMsg.Checked = true;
            else
                this.chkMsg.Checked = false;

            if (config._DynamicSign == 1)
                this.chkDynamicSign.Checked = true;
            else
                this.chkDynamicSign.Checked = false;

            if (config._DynamicMoreSign == 1)
                this.chkMoreDynamicSign.Checked = true;
            else
                this.chkMoreDynamicSign.Checked = false;
            // The second dynamic-sign option is only available when the first one is checked.
            this.chkMoreDynamicSign.Enabled = this.chkDynamicSign.Checked;

            if (config._Relative == 1)
                this.chkRelative.Checked = true;
            else
                this.chkRelative.Checked = false;

            if (config._Replace == 1)
                this.chkReplace.Checked = true;
            else
                this.chkReplace.Checked = false;
            this.txtReplace.Text = config._ReplaceFrom;
            this.txtWith.Text = config._ReplaceTo;
            // Runs after both texts are loaded, so the fields show their values even when they are
            // disabled.
            this.RefreshReplace();

            this.txtHor.Text = config._OffsetHorizontal.ToString();
            this.txtVert.Text = config._OffsetVertical.ToString();

            if (config._WriteToLog == 1)
                this.chkLog.Checked = true;
            else
                this.chkLog.Checked = false;

            if (config._Signature == 1)
                this.chkSignature.Checked = true;
            else
                this.chkSignature.Checked = false;
            if (config._IsModal == 1)
                chkModal.Checked = true;
            else
                chkModal.Checked = false;

            if (config._SaveSigned == 1)
                this.chkSaveSigned.Checked = true;
            else
                this.chkSaveSigned.Checked = false;
            this.txtPathSigned.Text = config._SignedPath;
            // The archive path box and its browse button follow the save-signed check box.
            this.txtPathSigned.Enabled = chkSaveSigned.Checked;
            this.btnSigned.Enabled = chkSaveSigned.Checked;

            if (config._SaveFailed == 1)
                this.chkSaveFailed.Checked = true;
            else
                this.chkSaveFailed.Checked = false;
            this.txtPathFailed.Text = config._FailedPath;
            this.txtPathFailed.Enabled = chkSaveFailed.Checked;
            this.btnFailed.Enabled = chkSaveFailed.Checked;

            if (config._Subfolder == 1)
                this.chkSubfolder.Checked = true;
            else
                this.chkSubfolder.Checked = false;

            // _ChangeName selects one naming mode from 0 to 4, and each comparison sets one radio
            // button. For example, 3 checks only rdoOriginalName. A value outside 0 to 4 leaves
            // all five unchecked, and SaveCommonSettings then keeps the stored value.
            if (config._ChangeName == 0)
                this.rdoDefaultName.Checked = true;
            else
                this.rdoDefaultName.Checked = false;

            if (config._RightClickSave == 1)
                this.chkRightClick.Checked = true;
            else
                this.chkRightClick.Checked = false;

            if (config._ChangeName == 1)
                this.rdoUserName.Checked = true;
            else
                this.rdoUserName.Checked = false;

            if (config._ChangeName == 2)
                this.rdoBasicName.Checked = true;
            else
                this.rdoBasicName.Checked = false;

            if (config._ChangeName == 3)
                this.rdoOriginalName.Checked = true;
            else
                this.rdoOriginalName.Checked = false;

            if (config._ChangeName == 4)
                this.rdoOriginalNameOnly.Checked = true;
            else
                this.rdoOriginalNameOnly.Checked = false;
            this.txtBaseName.Text = config._BaseFileName;
            this.txtStart.Text = config._StartIncrementNumber.ToString();

            if (config._ExternalSoft == 1)
                this.chkExt.Checked = true;
            else
                this.chkExt.Checked = false;
            this.txtExt.Text = config._ExternalSoftPath;

            if (config._ExternalSoftAfter == 1)
                this.chkExtAfter.Checked = true;
            else
                this.chkExtAfter.Checked = false;
            this.txtExtAfter.Text = config._ExternalSoftPathAfter;

            if (config._Print == 1)
                this.chkPrint.Checked = true;
            else
                this.chkPrint.Checked = false;
            // A value of 1 selects the print dialog and 0 selects a fixed printer. Any other value
            // leaves both radio buttons unchecked, which also disables the printer list below.
            if (config._ShowPrintDialog == 1)
                this.rdoPrintDialog.Checked = true;
            else
                this.rdoPrintDialog.Checked = false;

            if (config._ShowPrintDialog == 0)
                this.rdoSelectedPrinter.Checked = true;
            else
                this.rdoSelectedPrinter.Checked = false;
            // The list is filled from the printers installed on this machine, and items are
            // appended on each call. The constructor calls this method only once.
            foreach (String printer in PrinterSettings.InstalledPrinters)
                cmbPrinters.Items.Add(printer);
            // The saved printer name is restored by text, not by index into the list.
            cmbPrinters.Text = config._PrinterName;
            this.cmbPrinters.Enabled = this.rdoSelectedPrinter.Checked;

            // Dynamic signing is offered only for sign types at index 2 or 3. For any other index
            // the box is cleared here, which overrides the value loaded above, so the next save
            // stores 0 for both dynamic-sign flags.
            if ((cmbSignType.SelectedIndex == 2) || (cmbSignType.SelectedIndex == 3))
            {
                this.chkDynamicSign.Enabled = true;
            }
            else
            {
                chkDynamicSign.Checked = false;
                chkMoreDynamicSign.Enabled = false;
                chkDynamicSign.Enabled = false;
            }

            // The base name is used only by the basic-name mode. The start number is used by the
            // basic-name and original-name modes, matching the fields SaveCommonSettings reads for
            // modes 2 and 3.
            this.txtBaseName.Enabled = this.rdoBasicName.Checked;
            this.lblBaseName.Enabled = this.rdoBasicName.Checked;
            this.txtStart.Enabled = this.rdoBasicName.Checked || this.rdoOriginalName.Checked;
            this.lblStart.Enabled = this.rdoBasicName.Checked || this.rdoOriginalName.Checked;

            // The path boxes, labels and browse buttons for the external programs follow their
            // check boxes.
            this.txtExt.Enabled = this.chkExt.Checked;
            this.lblExt.Enabled = this.chkExt.Checked;
            this.btnExt.Enabled = this.chkExt.Checked;

            this.txtExtAfter.Enabled = this.chkExtAfter.Checked;
            this.lblExtAfter.Enabled = this.chkExtAfter.Checked;
            this.btnExtAfter.Enabled = this.chkExtAfter.Checked;

            // Runs last, after every print control has its value and enabled state.
            ManageCheckGroupBox(chkPrint, grPrint);

        }
        private bool SaveCommonSettings()
        {
            try
            {
                // The language is saved from bHeb, which the constructor set from config, so this
                // method writes back the language the form was opened with.
                if (bHeb)
                    config._Language = (int)Common.Language.Hebrew;
                else
                    config._Language = (int)Common.Language.English;

                if (chkSaveSigned.Checked)
                    config._SaveSigned = 1;
                else
                    config._SaveSigned = 0;
                // The path is stored before it is checked. If the check below returns early,
                // config still holds the new text, possibly empty.
                config._SignedPath = this.txtPathSigned.Text;
                // An empty archive path stops the save here. The fields assigned below keep their
                // previous values in config, and SaveSettings reports the failure.
                if (chkSaveSigned.Checked)
                {
                    if (config._SignedPath.Length == 0)
                    {
                        MessageBox.Show("Missing Archive Folder Name");
                        return false;
                    }
                    // Directory.CreateDirectory also creates any missing parent folders. If the
                    // path is invalid, the exception goes to the catch below and the method
                    // returns false.
                    if (!Directory.Exists(config._SignedPath))
                        Directory.CreateDirectory(config._SignedPath);
                }

                if (chkMsg.Checked)
                    config._Msg = 1;
                else
                    config._Msg = 0;

                if (chkLog.Checked)
                    config._WriteToLog = 1;
                else
                    config._WriteToLog = 0;

                if (chkDynamicSign.Checked)
                {
                    config._DynamicSign = 1;
                }
                else
                {
                    config._DynamicSign = 0;
                }

                if (chkMoreDynamicSign.Checked)
                {
                    config._DynamicMoreSign = 1;
                }
                else
                {
                    config._DynamicMoreSign = 0;
                }

                if (chkRelative.Checked)
                    config._Relative = 1;
                else
                    config._Relative = 0;

                if (chkReplace.Checked)
                    config._Replace = 1;
                else
                    config._Replace = 0;
                config._ReplaceFrom = this.txtReplace.Text;
                config._ReplaceTo = this.txtWith.Text;

                // Convert.ToInt32 throws on empty, non-numeric or out-of-range text. The catch
                // below then reports it, and fields after this point keep their old values while
                // fields before it are already updated.
                config._OffsetHorizontal = Convert.ToInt32(this.txtHor.Text);
                config._OffsetVertical = Convert.ToInt32(this.txtVert.Text);

                if (chkSaveFailed.Checked)
                    config._SaveFailed = 1;
                else
                    config._SaveFailed = 0;
                // As with the signed path, this is stored before the empty check further down.
                config._FailedPath = this.txtPathFailed.Text;

                if (chkSignature.Checked)
                    config._Signature = 1;
                else
                    config._Signature = 0;

                if (chkModal.Checked)
                    config._IsModal = 1;
                else
                    config._IsModal = 0;

                if (chkSubfolder.Checked)
                    config._Subfolder = 1;
                else
                    config._Subfolder = 0;
                // Same rule as the archive folder: if the box is checked, the error folder must be
                // non-empty and is created when missing.
                if (chkSaveFailed.Checked)
                {
                    if (config._FailedPath.Length == 0)
                    {
                        MessageBox.Show("Missing Error Folder");
                        return false;
                    }
                    if (!Directory.Exists(config._FailedPath))
                        Directory.CreateDirectory(config._FailedPath);
                }

                if (chkRightClick.Checked)
                    config._RightClickSave = 1;
                else
                    config._RightClickSave = 0;

                // If none of the five radio buttons is checked, _ChangeName is left unchanged.
                if (rdoDefaultName.Checked)
                    config._ChangeName = 0;
                else if (rdoUserName.Checked)
                    config._ChangeName = 1;
                else if (rdoBasicName.Checked)
                {
                    // The base name and start number are written only in the modes that use them.
                    // Other modes keep the stored values so they return if the user switches back.
                    config._ChangeName = 2;
                    config._BaseFileName = this.txtBaseName.Text;
                    // Empty or non-numeric text throws here, and the catch turns it into a false
                    // result.
                    config._StartIncrementNumber = Convert.ToInt32(this.txtStart.Text);
                }
                else if (rdoOriginalName.Checked)
                {
                    config._ChangeName = 3;
                    config._StartIncrementNumber = Convert.ToInt32(this.txtStart.Text);
                }
                else if (rdoOriginalNameOnly.Checked)
                {
                    config._ChangeName = 4;
                }

                if (this.chkExt.Checked)
                    config._ExternalSoft = 1;
                else
                    config._ExternalSoft = 0;
                config._ExternalSoftPath = this.txtExt.Text;

                if (this.chkExtAfter.Checked)
                    config._ExternalSoftAfter = 1;
                else
                    config._ExternalSoftAfter = 0;
                config._ExternalSoftPathAfter = this.txtExtAfter.Text;

                // Outside advanced mode the sign type is forced to 2. This runs after
                // SaveSignSettings, so it replaces whatever that method stored.
                if (mnuAdvanced.Checked)
                {
                    config._Advanced = 1;
                }
                else
                {
                    config._SignType = 2;
                    config._Advanced = 0;
                }

                if (chkPrint.Checked)
                    config._Print = 1;
                else
                    config._Print = 0;
                // When neither print radio button is checked, this saves 0, the fixed-printer
                // mode.
                if (rdoPrintDialog.Checked)
                    config._ShowPrintDialog = 1;
                else
                    config._ShowPrintDialog = 0;
                // The combo text is saved as shown, whether or not it names an installed printer.
                config._PrinterName = this.cmbPrinters.Text;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save common settings with error : " + ex.Message);
                return false;
            }
        }

        private void LoadEmailSettings()
        {
            if (config._Email == 1)
                this.chkMail.Checked = true;
            else
                this.chkMail.Checked = false;

            this.txtSubject.Text = config._Subject;

            // _BodyType 0 means plain text and 1 means HTML. Any other value leaves both radio
            // buttons unchecked and disables both the body box and the HTML path.
            this.rdoBodyText.Checked = config._BodyType == 0;
            this.rdoBodyHtml.Checked = config._BodyType == 1;

            string s = config._Body;
            // The body is stored with each line break written as the literal characters
            // backslash-r-backslash-n, and these are turned back into CRLF for the multi-line box.
            // For example, a stored Hi\r\nBye shows as two lines.
            s = s.Replace("\\r\\n", "\r\n");
            this.txtBody.Text = s;
            this.txtBody.Enabled = this.rdoBodyText.Checked;

            // The HTML path box and its browse button are usable only in HTML mode, and the plain
            // body box only in text mode.
            this.txtHTML.Enabled = this.btnHTML.Enabled = rdoBodyHtml.Checked;
            this.txtHTML.Text = config._HtmlPath;

            this.txtAttach.Text = config._Attachment;

            // The message options are usable only while sending mail is checked.
            grMessageOptions.Enabled = chkMail.Checked;
            ManageCheckGroupBox(chkMail, grMessageOptions);

        }
        private void SaveEmailSettings()
        {
            try
            {
                if (chkMail.Checked)
                    config._Email = 1;
                else
                    config._Email = 0;

                config._Subject = txtSubject.Text;

                // Any state other than plain text is saved as 1, the HTML body type.
                if (this.rdoBodyText.Checked)
                    config._BodyType = 0;
                else
                    config._BodyType = 1;

                string s = this.txtBody.Text;
                // Reverses the encoding in LoadEmailSettings, so each CRLF becomes the literal
                // backslash-r-backslash-n and the body fits on one stored line.
                s = s.Replace("\r\n", "\\r\\n");
                config._Body = s;

                config._HtmlPath = txtHTML.Text;

                config._Attachment = txtAttach.Text;

            }
            catch (Exception ex)
            {
                // The error is shown but not returned, so SaveSettings can still report success
                // when this part has failed.
                MessageBox.Show("Failed to save email settings with error : " + ex.Message);
            }
        }
    }
}
