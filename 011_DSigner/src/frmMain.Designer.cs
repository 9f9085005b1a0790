namespace DSigner
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.metroTabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.metroPanel3 = new System.Windows.Forms.Panel();
            this.btnImageOnly2 = new System.Windows.Forms.Button();
            this.btnSignOnly = new System.Windows.Forms.Button();
            this.btnSeCert = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.metroLabel5 = new System.Windows.Forms.Label();
            this.btnImageFile = new System.Windows.Forms.Button();
            this.txtImageFile = new MetroFramework.Controls.MetroTextBox();
            this.lblImageFile = new System.Windows.Forms.Label();
            this.chkTimeStamp = new MetroFramework.Controls.MetroCheckBox();
            this.txtSeCert = new MetroFramework.Controls.MetroTextBox();
            this.metroPanel6 = new System.Windows.Forms.Panel();
            this.rbCert = new System.Windows.Forms.RadioButton();
            this.rbUSB = new System.Windows.Forms.RadioButton();
            this.chkUSB = new MetroFramework.Controls.MetroCheckBox();
            this.rbMult = new System.Windows.Forms.RadioButton();
            this.rbSingle = new System.Windows.Forms.RadioButton();
            this.lbsMsg = new System.Windows.Forms.Label();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbCert = new System.Windows.Forms.Label();
            this.txtSPassword = new MetroFramework.Controls.MetroTextBox();
            this.btnSDestination = new System.Windows.Forms.Button();
            this.btnSSource = new System.Windows.Forms.Button();
            this.txtSDestination = new MetroFramework.Controls.MetroTextBox();
            this.txtSSource = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel3 = new System.Windows.Forms.Label();
            this.metroLabel4 = new System.Windows.Forms.Label();
            this.btnSignWithImage = new MetroFramework.Controls.MetroTile();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.metroPanel5 = new System.Windows.Forms.Panel();
            this.metroLabel16 = new System.Windows.Forms.Label();
            this.metroLabel15 = new System.Windows.Forms.Label();
            this.metroLabel14 = new System.Windows.Forms.Label();
            this.metroLabel13 = new System.Windows.Forms.Label();
            this.metroLabel12 = new System.Windows.Forms.Label();
            this.metroLabel2 = new System.Windows.Forms.Label();
            this.lkTC = new System.Windows.Forms.LinkLabel();
            this.lkUM = new System.Windows.Forms.LinkLabel();
            this.lkAbout = new System.Windows.Forms.LinkLabel();
            this.lbExit = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pnlBackground = new System.Windows.Forms.Panel();
            this.metroTabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.metroPanel3.SuspendLayout();
            this.metroPanel6.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.metroPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // metroTabControl1
            // 
            this.metroTabControl1.Controls.Add(this.tabPage1);
            this.metroTabControl1.Controls.Add(this.tabPage5);
            this.metroTabControl1.Font = new System.Drawing.Font("Times New Roman", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroTabControl1.Location = new System.Drawing.Point(14, 67);
            this.metroTabControl1.Margin = new System.Windows.Forms.Padding(2);
            this.metroTabControl1.Name = "metroTabControl1";
            this.metroTabControl1.SelectedIndex = 0;
            this.metroTabControl1.Size = new System.Drawing.Size(992, 490);
            this.metroTabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.metroPanel3);
            this.tabPage1.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabPage1.Location = new System.Drawing.Point(4, 32);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(2);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(984, 454);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Sign";
            // 
            // metroPanel3
            // 
            this.metroPanel3.BackColor = System.Drawing.Color.Ivory;
            this.metroPanel3.Controls.Add(this.btnImageOnly2);
            this.metroPanel3.Controls.Add(this.btnSignOnly);
            this.metroPanel3.Controls.Add(this.btnSeCert);
            this.metroPanel3.Controls.Add(this.label1);
            this.metroPanel3.Controls.Add(this.metroLabel5);
            this.metroPanel3.Controls.Add(this.btnImageFile);
            this.metroPanel3.Controls.Add(this.txtImageFile);
            this.metroPanel3.Controls.Add(this.lblImageFile);
            this.metroPanel3.Controls.Add(this.chkTimeStamp);
            this.metroPanel3.Controls.Add(this.txtSeCert);
            this.metroPanel3.Controls.Add(this.metroPanel6);
            this.metroPanel3.Controls.Add(this.chkUSB);
            this.metroPanel3.Controls.Add(this.rbMult);
            this.metroPanel3.Controls.Add(this.rbSingle);
            this.metroPanel3.Controls.Add(this.lbsMsg);
            this.metroPanel3.Controls.Add(this.lbPassword);
            this.metroPanel3.Controls.Add(this.lbCert);
            this.metroPanel3.Controls.Add(this.txtSPassword);
            this.metroPanel3.Controls.Add(this.btnSDestination);
            this.metroPanel3.Controls.Add(this.btnSSource);
            this.metroPanel3.Controls.Add(this.txtSDestination);
            this.metroPanel3.Controls.Add(this.txtSSource);
            this.metroPanel3.Controls.Add(this.metroLabel3);
            this.metroPanel3.Controls.Add(this.metroLabel4);
            this.metroPanel3.Controls.Add(this.btnSignWithImage);
            this.metroPanel3.Location = new System.Drawing.Point(-1, 0);
            this.metroPanel3.Margin = new System.Windows.Forms.Padding(2);
            this.metroPanel3.Name = "metroPanel3";
            this.metroPanel3.Size = new System.Drawing.Size(986, 460);
            this.metroPanel3.TabIndex = 2;
            // 
            // btnImageOnly2
            // 
            this.btnImageOnly2.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnImageOnly2.Location = new System.Drawing.Point(851, 406);
            this.btnImageOnly2.Name = "btnImageOnly2";
            this.btnImageOnly2.Size = new System.Drawing.Size(118, 33);
            this.btnImageOnly2.TabIndex = 32;
            this.btnImageOnly2.Text = "Image Only";
            this.btnImageOnly2.UseVisualStyleBackColor = true;
            this.btnImageOnly2.Click += new System.EventHandler(this.BtnImageOnly_Click);
            // 
            // btnSignOnly
            // 
            this.btnSignOnly.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSignOnly.Location = new System.Drawing.Point(718, 406);
            this.btnSignOnly.Name = "btnSignOnly";
            this.btnSignOnly.Size = new System.Drawing.Size(118, 33);
            this.btnSignOnly.TabIndex = 31;
            this.btnSignOnly.Text = "Sign Only";
            this.btnSignOnly.UseVisualStyleBackColor = true;
            this.btnSignOnly.Click += new System.EventHandler(this.BtnSignFiles_Click);
            // 
            // btnSeCert
            // 
            this.btnSeCert.Location = new System.Drawing.Point(750, 181);
            this.btnSeCert.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSeCert.Name = "btnSeCert";
            this.btnSeCert.Size = new System.Drawing.Size(33, 30);
            this.btnSeCert.TabIndex = 10;
            this.btnSeCert.Text = "...";
            this.btnSeCert.UseVisualStyleBackColor = true;
            this.btnSeCert.Click += new System.EventHandler(this.BtnSeCert_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Ivory;
            this.label1.Font = new System.Drawing.Font("Times New Roman", 14.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 264);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(281, 22);
            this.label1.TabIndex = 30;
            this.label1.Text = "Input for \"Image Only\" Function";
            // 
            // metroLabel5
            // 
            this.metroLabel5.AutoSize = true;
            this.metroLabel5.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel5.Font = new System.Drawing.Font("Times New Roman", 14.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel5.Location = new System.Drawing.Point(16, 121);
            this.metroLabel5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel5.Name = "metroLabel5";
            this.metroLabel5.Size = new System.Drawing.Size(266, 22);
            this.metroLabel5.TabIndex = 29;
            this.metroLabel5.Text = "Input for \"Sign Only\" Function";
            // 
            // btnImageFile
            // 
            this.btnImageFile.Location = new System.Drawing.Point(750, 298);
            this.btnImageFile.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnImageFile.Name = "btnImageFile";
            this.btnImageFile.Size = new System.Drawing.Size(33, 30);
            this.btnImageFile.TabIndex = 26;
            this.btnImageFile.Text = "...";
            this.btnImageFile.UseVisualStyleBackColor = true;
            this.btnImageFile.Click += new System.EventHandler(this.BtnImageFile_Click);
            // 
            // txtImageFile
            // 
            this.txtImageFile.CustomButton.Image = null;
            this.txtImageFile.CustomButton.Location = new System.Drawing.Point(532, 2);
            this.txtImageFile.CustomButton.Margin = new System.Windows.Forms.Padding(2);
            this.txtImageFile.CustomButton.Name = "";
            this.txtImageFile.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.txtImageFile.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtImageFile.CustomButton.TabIndex = 1;
            this.txtImageFile.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtImageFile.CustomButton.UseSelectable = true;
            this.txtImageFile.CustomButton.Visible = false;
            this.txtImageFile.Enabled = false;
            this.txtImageFile.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtImageFile.Lines = new string[0];
            this.txtImageFile.Location = new System.Drawing.Point(190, 298);
            this.txtImageFile.Margin = new System.Windows.Forms.Padding(2);
            this.txtImageFile.MaxLength = 32767;
            this.txtImageFile.Name = "txtImageFile";
            this.txtImageFile.PasswordChar = '\0';
            this.txtImageFile.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtImageFile.SelectedText = "";
            this.txtImageFile.SelectionLength = 0;
            this.txtImageFile.SelectionStart = 0;
            this.txtImageFile.ShortcutsEnabled = true;
            this.txtImageFile.Size = new System.Drawing.Size(560, 30);
            this.txtImageFile.TabIndex = 25;
            this.txtImageFile.UseSelectable = true;
            this.txtImageFile.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtImageFile.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // lblImageFile
            // 
            this.lblImageFile.AutoSize = true;
            this.lblImageFile.BackColor = System.Drawing.Color.Ivory;
            this.lblImageFile.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblImageFile.Location = new System.Drawing.Point(16, 301);
            this.lblImageFile.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblImageFile.Name = "lblImageFile";
            this.lblImageFile.Size = new System.Drawing.Size(91, 21);
            this.lblImageFile.TabIndex = 24;
            this.lblImageFile.Text = "Image File:";
            // 
            // chkTimeStamp
            // 
            this.chkTimeStamp.AutoSize = true;
            this.chkTimeStamp.FontSize = MetroFramework.MetroCheckBoxSize.Tall;
            this.chkTimeStamp.Location = new System.Drawing.Point(834, 227);
            this.chkTimeStamp.Name = "chkTimeStamp";
            this.chkTimeStamp.Size = new System.Drawing.Size(122, 25);
            this.chkTimeStamp.TabIndex = 23;
            this.chkTimeStamp.Text = "Time Stamp";
            this.chkTimeStamp.UseSelectable = true;
            this.chkTimeStamp.Visible = false;
            // 
            // txtSeCert
            // 
            this.txtSeCert.CustomButton.Image = null;
            this.txtSeCert.CustomButton.Location = new System.Drawing.Point(532, 2);
            this.txtSeCert.CustomButton.Margin = new System.Windows.Forms.Padding(2);
            this.txtSeCert.CustomButton.Name = "";
            this.txtSeCert.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.txtSeCert.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSeCert.CustomButton.TabIndex = 1;
            this.txtSeCert.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSeCert.CustomButton.UseSelectable = true;
            this.txtSeCert.CustomButton.Visible = false;
            this.txtSeCert.Enabled = false;
            this.txtSeCert.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtSeCert.Lines = new string[0];
            this.txtSeCert.Location = new System.Drawing.Point(190, 181);
            this.txtSeCert.Margin = new System.Windows.Forms.Padding(2);
            this.txtSeCert.MaxLength = 32767;
            this.txtSeCert.Name = "txtSeCert";
            this.txtSeCert.PasswordChar = '\0';
            this.txtSeCert.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSeCert.SelectedText = "";
            this.txtSeCert.SelectionLength = 0;
            this.txtSeCert.SelectionStart = 0;
            this.txtSeCert.ShortcutsEnabled = true;
            this.txtSeCert.Size = new System.Drawing.Size(560, 30);
            this.txtSeCert.TabIndex = 8;
            this.txtSeCert.UseSelectable = true;
            this.txtSeCert.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtSeCert.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroPanel6
            // 
            this.metroPanel6.Controls.Add(this.rbCert);
            this.metroPanel6.Controls.Add(this.rbUSB);
            this.metroPanel6.Location = new System.Drawing.Point(190, 151);
            this.metroPanel6.Margin = new System.Windows.Forms.Padding(2);
            this.metroPanel6.Name = "metroPanel6";
            this.metroPanel6.Size = new System.Drawing.Size(563, 38);
            this.metroPanel6.TabIndex = 22;
            // 
            // rbCert
            // 
            this.rbCert.AutoSize = true;
            this.rbCert.BackColor = System.Drawing.Color.Ivory;
            this.rbCert.Checked = true;
            this.rbCert.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbCert.Location = new System.Drawing.Point(122, 3);
            this.rbCert.Name = "rbCert";
            this.rbCert.Size = new System.Drawing.Size(188, 25);
            this.rbCert.TabIndex = 21;
            this.rbCert.TabStop = true;
            this.rbCert.Text = "Digital Certificate File";
            this.rbCert.UseVisualStyleBackColor = false;
            this.rbCert.CheckedChanged += new System.EventHandler(this.RbCert_CheckedChanged);
            // 
            // rbUSB
            // 
            this.rbUSB.AutoSize = true;
            this.rbUSB.BackColor = System.Drawing.Color.Ivory;
            this.rbUSB.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbUSB.Location = new System.Drawing.Point(3, 3);
            this.rbUSB.Name = "rbUSB";
            this.rbUSB.Size = new System.Drawing.Size(116, 25);
            this.rbUSB.TabIndex = 20;
            this.rbUSB.Text = "USB Token";
            this.rbUSB.UseVisualStyleBackColor = false;
            this.rbUSB.CheckedChanged += new System.EventHandler(this.RbUSB_CheckedChanged);
            // 
            // chkUSB
            // 
            this.chkUSB.AutoSize = true;
            this.chkUSB.FontSize = MetroFramework.MetroCheckBoxSize.Tall;
            this.chkUSB.Location = new System.Drawing.Point(834, 190);
            this.chkUSB.Name = "chkUSB";
            this.chkUSB.Size = new System.Drawing.Size(111, 25);
            this.chkUSB.TabIndex = 21;
            this.chkUSB.Text = "USB Token";
            this.chkUSB.UseSelectable = true;
            this.chkUSB.Visible = false;
            // 
            // rbMult
            // 
            this.rbMult.AutoSize = true;
            this.rbMult.BackColor = System.Drawing.Color.White;
            this.rbMult.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbMult.Location = new System.Drawing.Point(834, 153);
            this.rbMult.Name = "rbMult";
            this.rbMult.Size = new System.Drawing.Size(128, 25);
            this.rbMult.TabIndex = 19;
            this.rbMult.Text = "Multiple Files";
            this.rbMult.UseVisualStyleBackColor = false;
            this.rbMult.Visible = false;
            this.rbMult.CheckedChanged += new System.EventHandler(this.RbMult_CheckedChanged);
            // 
            // rbSingle
            // 
            this.rbSingle.AutoSize = true;
            this.rbSingle.BackColor = System.Drawing.Color.White;
            this.rbSingle.Checked = true;
            this.rbSingle.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbSingle.Location = new System.Drawing.Point(834, 122);
            this.rbSingle.Name = "rbSingle";
            this.rbSingle.Size = new System.Drawing.Size(105, 25);
            this.rbSingle.TabIndex = 18;
            this.rbSingle.TabStop = true;
            this.rbSingle.Text = "Single File";
            this.rbSingle.UseVisualStyleBackColor = false;
            this.rbSingle.Visible = false;
            this.rbSingle.CheckedChanged += new System.EventHandler(this.RbSingle_CheckedChanged);
            // 
            // lbsMsg
            // 
            this.lbsMsg.AutoSize = true;
            this.lbsMsg.BackColor = System.Drawing.Color.Transparent;
            this.lbsMsg.Font = new System.Drawing.Font("Times New Roman", 28.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbsMsg.Location = new System.Drawing.Point(9, 336);
            this.lbsMsg.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbsMsg.Name = "lbsMsg";
            this.lbsMsg.Size = new System.Drawing.Size(619, 43);
            this.lbsMsg.TabIndex = 15;
            this.lbsMsg.Text = "PDF signing in progress, please wait ...";
            this.lbsMsg.Visible = false;
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.BackColor = System.Drawing.Color.Ivory;
            this.lbPassword.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbPassword.Location = new System.Drawing.Point(16, 221);
            this.lbPassword.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(169, 21);
            this.lbPassword.TabIndex = 12;
            this.lbPassword.Text = "Certificate Password:";
            // 
            // lbCert
            // 
            this.lbCert.AutoSize = true;
            this.lbCert.BackColor = System.Drawing.Color.Ivory;
            this.lbCert.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCert.Location = new System.Drawing.Point(16, 184);
            this.lbCert.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbCert.Name = "lbCert";
            this.lbCert.Size = new System.Drawing.Size(142, 21);
            this.lbCert.TabIndex = 11;
            this.lbCert.Text = "Digital Certificate:";
            // 
            // txtSPassword
            // 
            this.txtSPassword.CustomButton.Image = null;
            this.txtSPassword.CustomButton.Location = new System.Drawing.Point(176, 2);
            this.txtSPassword.CustomButton.Margin = new System.Windows.Forms.Padding(2);
            this.txtSPassword.CustomButton.Name = "";
            this.txtSPassword.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.txtSPassword.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSPassword.CustomButton.TabIndex = 1;
            this.txtSPassword.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSPassword.CustomButton.UseSelectable = true;
            this.txtSPassword.CustomButton.Visible = false;
            this.txtSPassword.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtSPassword.Lines = new string[0];
            this.txtSPassword.Location = new System.Drawing.Point(190, 218);
            this.txtSPassword.Margin = new System.Windows.Forms.Padding(2);
            this.txtSPassword.MaxLength = 32767;
            this.txtSPassword.Name = "txtSPassword";
            this.txtSPassword.PasswordChar = '*';
            this.txtSPassword.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSPassword.SelectedText = "";
            this.txtSPassword.SelectionLength = 0;
            this.txtSPassword.SelectionStart = 0;
            this.txtSPassword.ShortcutsEnabled = true;
            this.txtSPassword.Size = new System.Drawing.Size(204, 30);
            this.txtSPassword.TabIndex = 9;
            this.txtSPassword.UseSelectable = true;
            this.txtSPassword.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtSPassword.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // btnSDestination
            // 
            this.btnSDestination.Location = new System.Drawing.Point(750, 76);
            this.btnSDestination.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSDestination.Name = "btnSDestination";
            this.btnSDestination.Size = new System.Drawing.Size(33, 30);
            this.btnSDestination.TabIndex = 7;
            this.btnSDestination.Text = "...";
            this.btnSDestination.UseVisualStyleBackColor = true;
            this.btnSDestination.Click += new System.EventHandler(this.BtnSDestination_Click);
            // 
            // btnSSource
            // 
            this.btnSSource.Location = new System.Drawing.Point(750, 38);
            this.btnSSource.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSSource.Name = "btnSSource";
            this.btnSSource.Size = new System.Drawing.Size(33, 30);
            this.btnSSource.TabIndex = 6;
            this.btnSSource.Text = "...";
            this.btnSSource.UseVisualStyleBackColor = true;
            this.btnSSource.Click += new System.EventHandler(this.BtnSSource_Click);
            // 
            // txtSDestination
            // 
            this.txtSDestination.CustomButton.Image = null;
            this.txtSDestination.CustomButton.Location = new System.Drawing.Point(532, 2);
            this.txtSDestination.CustomButton.Margin = new System.Windows.Forms.Padding(2);
            this.txtSDestination.CustomButton.Name = "";
            this.txtSDestination.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.txtSDestination.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSDestination.CustomButton.TabIndex = 1;
            this.txtSDestination.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSDestination.CustomButton.UseSelectable = true;
            this.txtSDestination.CustomButton.Visible = false;
            this.txtSDestination.Enabled = false;
            this.txtSDestination.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtSDestination.Lines = new string[0];
            this.txtSDestination.Location = new System.Drawing.Point(190, 76);
            this.txtSDestination.Margin = new System.Windows.Forms.Padding(2);
            this.txtSDestination.MaxLength = 32767;
            this.txtSDestination.Name = "txtSDestination";
            this.txtSDestination.PasswordChar = '\0';
            this.txtSDestination.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSDestination.SelectedText = "";
            this.txtSDestination.SelectionLength = 0;
            this.txtSDestination.SelectionStart = 0;
            this.txtSDestination.ShortcutsEnabled = true;
            this.txtSDestination.Size = new System.Drawing.Size(560, 30);
            this.txtSDestination.TabIndex = 5;
            this.txtSDestination.UseSelectable = true;
            this.txtSDestination.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtSDestination.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // txtSSource
            // 
            this.txtSSource.CustomButton.Image = null;
            this.txtSSource.CustomButton.Location = new System.Drawing.Point(532, 2);
            this.txtSSource.CustomButton.Margin = new System.Windows.Forms.Padding(2);
            this.txtSSource.CustomButton.Name = "";
            this.txtSSource.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.txtSSource.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSSource.CustomButton.TabIndex = 1;
            this.txtSSource.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSSource.CustomButton.UseSelectable = true;
            this.txtSSource.CustomButton.Visible = false;
            this.txtSSource.Enabled = false;
            this.txtSSource.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtSSource.Lines = new string[0];
            this.txtSSource.Location = new System.Drawing.Point(190, 38);
            this.txtSSource.Margin = new System.Windows.Forms.Padding(2);
            this.txtSSource.MaxLength = 32767;
            this.txtSSource.Name = "txtSSource";
            this.txtSSource.PasswordChar = '\0';
            this.txtSSource.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSSource.SelectedText = "";
            this.txtSSource.SelectionLength = 0;
            this.txtSSource.SelectionStart = 0;
            this.txtSSource.ShortcutsEnabled = true;
            this.txtSSource.Size = new System.Drawing.Size(560, 30);
            this.txtSSource.TabIndex = 4;
            this.txtSSource.UseSelectable = true;
            this.txtSSource.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtSSource.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel3
            // 
            this.metroLabel3.AutoSize = true;
            this.metroLabel3.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel3.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel3.Location = new System.Drawing.Point(16, 79);
            this.metroLabel3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new System.Drawing.Size(151, 21);
            this.metroLabel3.TabIndex = 3;
            this.metroLabel3.Text = "Destination Folder:";
            // 
            // metroLabel4
            // 
            this.metroLabel4.AutoSize = true;
            this.metroLabel4.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel4.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel4.Location = new System.Drawing.Point(16, 41);
            this.metroLabel4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new System.Drawing.Size(99, 21);
            this.metroLabel4.TabIndex = 2;
            this.metroLabel4.Text = "Source File:";
            // 
            // btnSignWithImage
            // 
            this.btnSignWithImage.ActiveControl = null;
            this.btnSignWithImage.Location = new System.Drawing.Point(834, 24);
            this.btnSignWithImage.Name = "btnSignWithImage";
            this.btnSignWithImage.Size = new System.Drawing.Size(102, 92);
            this.btnSignWithImage.TabIndex = 27;
            this.btnSignWithImage.Text = "SIGN\nWITH\nIMAGE";
            this.btnSignWithImage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnSignWithImage.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnSignWithImage.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Regular;
            this.btnSignWithImage.UseSelectable = true;
            this.btnSignWithImage.Visible = false;
            this.btnSignWithImage.Click += new System.EventHandler(this.BtnSignWithImage_Click);
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.metroPanel5);
            this.tabPage5.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabPage5.Location = new System.Drawing.Point(4, 32);
            this.tabPage5.Margin = new System.Windows.Forms.Padding(2);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(984, 454);
            this.tabPage5.TabIndex = 5;
            this.tabPage5.Text = "Help";
            // 
            // metroPanel5
            // 
            this.metroPanel5.BackColor = System.Drawing.Color.Ivory;
            this.metroPanel5.Controls.Add(this.metroLabel16);
            this.metroPanel5.Controls.Add(this.metroLabel15);
            this.metroPanel5.Controls.Add(this.metroLabel14);
            this.metroPanel5.Controls.Add(this.metroLabel13);
            this.metroPanel5.Controls.Add(this.metroLabel12);
            this.metroPanel5.Controls.Add(this.metroLabel2);
            this.metroPanel5.Controls.Add(this.lkTC);
            this.metroPanel5.Controls.Add(this.lkUM);
            this.metroPanel5.Controls.Add(this.lkAbout);
            this.metroPanel5.Location = new System.Drawing.Point(-1, 0);
            this.metroPanel5.Margin = new System.Windows.Forms.Padding(2);
            this.metroPanel5.Name = "metroPanel5";
            this.metroPanel5.Size = new System.Drawing.Size(986, 460);
            this.metroPanel5.TabIndex = 3;
            // 
            // metroLabel16
            // 
            this.metroLabel16.AutoSize = true;
            this.metroLabel16.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel16.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel16.Location = new System.Drawing.Point(219, 56);
            this.metroLabel16.Name = "metroLabel16";
            this.metroLabel16.Size = new System.Drawing.Size(92, 21);
            this.metroLabel16.TabIndex = 23;
            this.metroLabel16.Text = "SylaRix";
            // 
            // metroLabel15
            // 
            this.metroLabel15.AutoSize = true;
            this.metroLabel15.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel15.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel15.Location = new System.Drawing.Point(219, 86);
            this.metroLabel15.Name = "metroLabel15";
            this.metroLabel15.Size = new System.Drawing.Size(33, 21);
            this.metroLabel15.TabIndex = 22;
            this.metroLabel15.Text = "1.0";
            // 
            // metroLabel14
            // 
            this.metroLabel14.AutoSize = true;
            this.metroLabel14.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel14.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel14.Location = new System.Drawing.Point(219, 116);
            this.metroLabel14.Name = "metroLabel14";
            this.metroLabel14.Size = new System.Drawing.Size(237, 21);
            this.metroLabel14.TabIndex = 21;
            this.metroLabel14.Text = "RenraLia And Company";
            // 
            // metroLabel13
            // 
            this.metroLabel13.AutoSize = true;
            this.metroLabel13.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel13.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel13.Location = new System.Drawing.Point(56, 116);
            this.metroLabel13.Name = "metroLabel13";
            this.metroLabel13.Size = new System.Drawing.Size(120, 21);
            this.metroLabel13.TabIndex = 20;
            this.metroLabel13.Text = "Developed By:";
            // 
            // metroLabel12
            // 
            this.metroLabel12.AutoSize = true;
            this.metroLabel12.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel12.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel12.Location = new System.Drawing.Point(56, 86);
            this.metroLabel12.Name = "metroLabel12";
            this.metroLabel12.Size = new System.Drawing.Size(135, 21);
            this.metroLabel12.TabIndex = 19;
            this.metroLabel12.Text = "Version Number:";
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.BackColor = System.Drawing.Color.Ivory;
            this.metroLabel2.Font = new System.Drawing.Font("Times New Roman", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.metroLabel2.Location = new System.Drawing.Point(56, 56);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(129, 21);
            this.metroLabel2.TabIndex = 18;
            this.metroLabel2.Text = "Software Name:";
            // 
            // lkTC
            // 
            this.lkTC.BackColor = System.Drawing.Color.Ivory;
            this.lkTC.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lkTC.Location = new System.Drawing.Point(34, 210);
            this.lkTC.Name = "lkTC";
            this.lkTC.Size = new System.Drawing.Size(584, 36);
            this.lkTC.TabIndex = 17;
            this.lkTC.TabStop = true;
            this.lkTC.Text = "End User Licence Agreement";
            this.lkTC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lkTC.Click += new System.EventHandler(this.LkTC_Click);
            // 
            // lkUM
            // 
            this.lkUM.BackColor = System.Drawing.Color.Ivory;
            this.lkUM.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lkUM.Location = new System.Drawing.Point(34, 158);
            this.lkUM.Name = "lkUM";
            this.lkUM.Size = new System.Drawing.Size(524, 30);
            this.lkUM.TabIndex = 16;
            this.lkUM.TabStop = true;
            this.lkUM.Text = "User Manual";
            this.lkUM.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lkUM.Click += new System.EventHandler(this.LkUM_Click);
            // 
            // lkAbout
            // 
            this.lkAbout.BackColor = System.Drawing.Color.Ivory;
            this.lkAbout.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lkAbout.Location = new System.Drawing.Point(34, 21);
            this.lkAbout.Name = "lkAbout";
            this.lkAbout.Size = new System.Drawing.Size(419, 21);
            this.lkAbout.TabIndex = 15;
            this.lkAbout.TabStop = true;
            this.lkAbout.Text = "About";
            this.lkAbout.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbExit
            // 
            this.lbExit.AutoSize = true;
            this.lbExit.BackColor = System.Drawing.Color.White;
            this.lbExit.Font = new System.Drawing.Font("Times New Roman", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbExit.Location = new System.Drawing.Point(941, 70);
            this.lbExit.Name = "lbExit";
            this.lbExit.Size = new System.Drawing.Size(45, 23);
            this.lbExit.TabIndex = 13;
            this.lbExit.Text = "Exit";
            this.lbExit.Click += new System.EventHandler(this.LbExit_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Ivory;
            this.label2.Font = new System.Drawing.Font("Times New Roman", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(21, 22);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(131, 31);
            this.label2.TabIndex = 31;
            this.label2.Text = "SylaRix";
            // 
            // pnlBackground
            // 
            this.pnlBackground.BackColor = System.Drawing.Color.Ivory;
            this.pnlBackground.Location = new System.Drawing.Point(0, 5);
            this.pnlBackground.Name = "pnlBackground";
            this.pnlBackground.Size = new System.Drawing.Size(1020, 573);
            this.pnlBackground.TabIndex = 32;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1018, 578);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbExit);
            this.Controls.Add(this.metroTabControl1);
            this.Controls.Add(this.pnlBackground);
            this.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Padding = new System.Windows.Forms.Padding(15, 60, 15, 16);
            this.Text = "PDFSigner ";
            this.metroTabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.metroPanel3.ResumeLayout(false);
            this.metroPanel3.PerformLayout();
            this.metroPanel6.ResumeLayout(false);
            this.metroPanel6.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.metroPanel5.ResumeLayout(false);
            this.metroPanel5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TabControl metroTabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel metroPanel3;
        private System.Windows.Forms.Label lbPassword;
        private System.Windows.Forms.Label lbCert;
        private System.Windows.Forms.Button btnSeCert;
        private MetroFramework.Controls.MetroTextBox txtSPassword;
        private MetroFramework.Controls.MetroTextBox txtSeCert;
        private System.Windows.Forms.Button btnSDestination;
        private System.Windows.Forms.Button btnSSource;
        private MetroFramework.Controls.MetroTextBox txtSDestination;
        private MetroFramework.Controls.MetroTextBox txtSSource;
        private System.Windows.Forms.Label metroLabel3;
        private System.Windows.Forms.Label metroLabel4;
        private System.Windows.Forms.Label lbsMsg;
        private System.Windows.Forms.RadioButton rbMult;
        private System.Windows.Forms.RadioButton rbSingle;
        private System.Windows.Forms.Label lbExit;
        private MetroFramework.Controls.MetroCheckBox chkUSB;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.Panel metroPanel5;
        private System.Windows.Forms.LinkLabel lkTC;
        private System.Windows.Forms.LinkLabel lkUM;
        private System.Windows.Forms.LinkLabel lkAbout;
        private System.Windows.Forms.Panel metroPanel6;
        private System.Windows.Forms.RadioButton rbCert;
        private System.Windows.Forms.RadioButton rbUSB;
        private System.Windows.Forms.Label metroLabel13;
        private System.Windows.Forms.Label metroLabel12;
        private System.Windows.Forms.Label metroLabel2;
        private System.Windows.Forms.Label metroLabel16;
        private System.Windows.Forms.Label metroLabel15;
        private System.Windows.Forms.Label metroLabel14;
        private MetroFramework.Controls.MetroCheckBox chkTimeStamp;
        private System.Windows.Forms.Button btnImageFile;
        private MetroFramework.Controls.MetroTextBox txtImageFile;
        private System.Windows.Forms.Label lblImageFile;
        private MetroFramework.Controls.MetroTile btnSignWithImage;
        private System.Windows.Forms.Label metroLabel5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnSignOnly;
        private System.Windows.Forms.Button btnImageOnly2;
        private System.Windows.Forms.Panel pnlBackground;
    }
}
