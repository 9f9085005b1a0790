namespace DSigner
{
    partial class frmConfigCRL
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtCRL1 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel6 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL2 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL3 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL4 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel3 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL5 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel4 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL6 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel5 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL7 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel7 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL8 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel8 = new MetroFramework.Controls.MetroLabel();
            this.txtCRL9 = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel9 = new MetroFramework.Controls.MetroLabel();
            this.btnCancel = new MetroFramework.Controls.MetroTile();
            this.btnSave = new MetroFramework.Controls.MetroTile();
            this.btnRestore = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            // 
            // txtCRL1
            // 
            // 
            // 
            // 
            this.txtCRL1.CustomButton.Image = null;
            this.txtCRL1.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL1.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL1.CustomButton.Name = "";
            this.txtCRL1.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL1.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL1.CustomButton.TabIndex = 1;
            this.txtCRL1.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL1.CustomButton.UseSelectable = true;
            this.txtCRL1.CustomButton.Visible = false;
            this.txtCRL1.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL1.Lines = new string[0];
            this.txtCRL1.Location = new System.Drawing.Point(168, 89);
            this.txtCRL1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL1.MaxLength = 32767;
            this.txtCRL1.Name = "txtCRL1";
            this.txtCRL1.PasswordChar = '\0';
            this.txtCRL1.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL1.SelectedText = "";
            this.txtCRL1.SelectionLength = 0;
            this.txtCRL1.SelectionStart = 0;
            this.txtCRL1.ShortcutsEnabled = true;
            this.txtCRL1.Size = new System.Drawing.Size(930, 38);
            this.txtCRL1.TabIndex = 10;
            this.txtCRL1.UseSelectable = true;
            this.txtCRL1.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL1.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel6
            // 
            this.metroLabel6.AutoSize = true;
            this.metroLabel6.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel6.Location = new System.Drawing.Point(23, 89);
            this.metroLabel6.Name = "metroLabel6";
            this.metroLabel6.Size = new System.Drawing.Size(55, 25);
            this.metroLabel6.TabIndex = 9;
            this.metroLabel6.Text = "CRL1:";
            // 
            // txtCRL2
            // 
            // 
            // 
            // 
            this.txtCRL2.CustomButton.Image = null;
            this.txtCRL2.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL2.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL2.CustomButton.Name = "";
            this.txtCRL2.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL2.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL2.CustomButton.TabIndex = 1;
            this.txtCRL2.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL2.CustomButton.UseSelectable = true;
            this.txtCRL2.CustomButton.Visible = false;
            this.txtCRL2.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL2.Lines = new string[0];
            this.txtCRL2.Location = new System.Drawing.Point(168, 131);
            this.txtCRL2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL2.MaxLength = 32767;
            this.txtCRL2.Name = "txtCRL2";
            this.txtCRL2.PasswordChar = '\0';
            this.txtCRL2.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL2.SelectedText = "";
            this.txtCRL2.SelectionLength = 0;
            this.txtCRL2.SelectionStart = 0;
            this.txtCRL2.ShortcutsEnabled = true;
            this.txtCRL2.Size = new System.Drawing.Size(930, 38);
            this.txtCRL2.TabIndex = 12;
            this.txtCRL2.UseSelectable = true;
            this.txtCRL2.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL2.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.Location = new System.Drawing.Point(23, 131);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(58, 25);
            this.metroLabel1.TabIndex = 11;
            this.metroLabel1.Text = "CRL2:";
            // 
            // txtCRL3
            // 
            // 
            // 
            // 
            this.txtCRL3.CustomButton.Image = null;
            this.txtCRL3.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL3.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL3.CustomButton.Name = "";
            this.txtCRL3.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL3.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL3.CustomButton.TabIndex = 1;
            this.txtCRL3.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL3.CustomButton.UseSelectable = true;
            this.txtCRL3.CustomButton.Visible = false;
            this.txtCRL3.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL3.Lines = new string[0];
            this.txtCRL3.Location = new System.Drawing.Point(168, 173);
            this.txtCRL3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL3.MaxLength = 32767;
            this.txtCRL3.Name = "txtCRL3";
            this.txtCRL3.PasswordChar = '\0';
            this.txtCRL3.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL3.SelectedText = "";
            this.txtCRL3.SelectionLength = 0;
            this.txtCRL3.SelectionStart = 0;
            this.txtCRL3.ShortcutsEnabled = true;
            this.txtCRL3.Size = new System.Drawing.Size(930, 38);
            this.txtCRL3.TabIndex = 14;
            this.txtCRL3.UseSelectable = true;
            this.txtCRL3.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL3.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.Location = new System.Drawing.Point(23, 173);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(58, 25);
            this.metroLabel2.TabIndex = 13;
            this.metroLabel2.Text = "CRL3:";
            // 
            // txtCRL4
            // 
            // 
            // 
            // 
            this.txtCRL4.CustomButton.Image = null;
            this.txtCRL4.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL4.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL4.CustomButton.Name = "";
            this.txtCRL4.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL4.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL4.CustomButton.TabIndex = 1;
            this.txtCRL4.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL4.CustomButton.UseSelectable = true;
            this.txtCRL4.CustomButton.Visible = false;
            this.txtCRL4.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL4.Lines = new string[0];
            this.txtCRL4.Location = new System.Drawing.Point(168, 215);
            this.txtCRL4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL4.MaxLength = 32767;
            this.txtCRL4.Name = "txtCRL4";
            this.txtCRL4.PasswordChar = '\0';
            this.txtCRL4.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL4.SelectedText = "";
            this.txtCRL4.SelectionLength = 0;
            this.txtCRL4.SelectionStart = 0;
            this.txtCRL4.ShortcutsEnabled = true;
            this.txtCRL4.Size = new System.Drawing.Size(930, 38);
            this.txtCRL4.TabIndex = 16;
            this.txtCRL4.UseSelectable = true;
            this.txtCRL4.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL4.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel3
            // 
            this.metroLabel3.AutoSize = true;
            this.metroLabel3.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel3.Location = new System.Drawing.Point(23, 215);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new System.Drawing.Size(58, 25);
            this.metroLabel3.TabIndex = 15;
            this.metroLabel3.Text = "CRL4:";
            // 
            // txtCRL5
            // 
            // 
            // 
            // 
            this.txtCRL5.CustomButton.Image = null;
            this.txtCRL5.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL5.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL5.CustomButton.Name = "";
            this.txtCRL5.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL5.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL5.CustomButton.TabIndex = 1;
            this.txtCRL5.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL5.CustomButton.UseSelectable = true;
            this.txtCRL5.CustomButton.Visible = false;
            this.txtCRL5.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL5.Lines = new string[0];
            this.txtCRL5.Location = new System.Drawing.Point(168, 257);
            this.txtCRL5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL5.MaxLength = 32767;
            this.txtCRL5.Name = "txtCRL5";
            this.txtCRL5.PasswordChar = '\0';
            this.txtCRL5.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL5.SelectedText = "";
            this.txtCRL5.SelectionLength = 0;
            this.txtCRL5.SelectionStart = 0;
            this.txtCRL5.ShortcutsEnabled = true;
            this.txtCRL5.Size = new System.Drawing.Size(930, 38);
            this.txtCRL5.TabIndex = 18;
            this.txtCRL5.UseSelectable = true;
            this.txtCRL5.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL5.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel4
            // 
            this.metroLabel4.AutoSize = true;
            this.metroLabel4.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel4.Location = new System.Drawing.Point(23, 257);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new System.Drawing.Size(58, 25);
            this.metroLabel4.TabIndex = 17;
            this.metroLabel4.Text = "CRL5:";
            // 
            // txtCRL6
            // 
            // 
            // 
            // 
            this.txtCRL6.CustomButton.Image = null;
            this.txtCRL6.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL6.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL6.CustomButton.Name = "";
            this.txtCRL6.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL6.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL6.CustomButton.TabIndex = 1;
            this.txtCRL6.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL6.CustomButton.UseSelectable = true;
            this.txtCRL6.CustomButton.Visible = false;
            this.txtCRL6.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL6.Lines = new string[0];
            this.txtCRL6.Location = new System.Drawing.Point(168, 299);
            this.txtCRL6.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL6.MaxLength = 32767;
            this.txtCRL6.Name = "txtCRL6";
            this.txtCRL6.PasswordChar = '\0';
            this.txtCRL6.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL6.SelectedText = "";
            this.txtCRL6.SelectionLength = 0;
            this.txtCRL6.SelectionStart = 0;
            this.txtCRL6.ShortcutsEnabled = true;
            this.txtCRL6.Size = new System.Drawing.Size(930, 38);
            this.txtCRL6.TabIndex = 20;
            this.txtCRL6.UseSelectable = true;
            this.txtCRL6.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL6.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel5
            // 
            this.metroLabel5.AutoSize = true;
            this.metroLabel5.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel5.Location = new System.Drawing.Point(23, 299);
            this.metroLabel5.Name = "metroLabel5";
            this.metroLabel5.Size = new System.Drawing.Size(58, 25);
            this.metroLabel5.TabIndex = 19;
            this.metroLabel5.Text = "CRL6:";
            // 
            // txtCRL7
            // 
            // 
            // 
            // 
            this.txtCRL7.CustomButton.Image = null;
            this.txtCRL7.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL7.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL7.CustomButton.Name = "";
            this.txtCRL7.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL7.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL7.CustomButton.TabIndex = 1;
            this.txtCRL7.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL7.CustomButton.UseSelectable = true;
            this.txtCRL7.CustomButton.Visible = false;
            this.txtCRL7.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL7.Lines = new string[0];
            this.txtCRL7.Location = new System.Drawing.Point(168, 341);
            this.txtCRL7.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL7.MaxLength = 32767;
            this.txtCRL7.Name = "txtCRL7";
            this.txtCRL7.PasswordChar = '\0';
            this.txtCRL7.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL7.SelectedText = "";
            this.txtCRL7.SelectionLength = 0;
            this.txtCRL7.SelectionStart = 0;
            this.txtCRL7.ShortcutsEnabled = true;
            this.txtCRL7.Size = new System.Drawing.Size(930, 38);
            this.txtCRL7.TabIndex = 22;
            this.txtCRL7.UseSelectable = true;
            this.txtCRL7.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL7.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel7
            // 
            this.metroLabel7.AutoSize = true;
            this.metroLabel7.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel7.Location = new System.Drawing.Point(23, 341);
            this.metroLabel7.Name = "metroLabel7";
            this.metroLabel7.Size = new System.Drawing.Size(57, 25);
            this.metroLabel7.TabIndex = 21;
            this.metroLabel7.Text = "CRL7:";
            // 
            // txtCRL8
            // 
            // 
            // 
            // 
            this.txtCRL8.CustomButton.Image = null;
            this.txtCRL8.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL8.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL8.CustomButton.Name = "";
            this.txtCRL8.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL8.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL8.CustomButton.TabIndex = 1;
            this.txtCRL8.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL8.CustomButton.UseSelectable = true;
            this.txtCRL8.CustomButton.Visible = false;
            this.txtCRL8.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL8.Lines = new string[0];
            this.txtCRL8.Location = new System.Drawing.Point(168, 383);
            this.txtCRL8.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL8.MaxLength = 32767;
            this.txtCRL8.Name = "txtCRL8";
            this.txtCRL8.PasswordChar = '\0';
            this.txtCRL8.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL8.SelectedText = "";
            this.txtCRL8.SelectionLength = 0;
            this.txtCRL8.SelectionStart = 0;
            this.txtCRL8.ShortcutsEnabled = true;
            this.txtCRL8.Size = new System.Drawing.Size(930, 38);
            this.txtCRL8.TabIndex = 24;
            this.txtCRL8.UseSelectable = true;
            this.txtCRL8.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL8.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel8
            // 
            this.metroLabel8.AutoSize = true;
            this.metroLabel8.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel8.Location = new System.Drawing.Point(23, 383);
            this.metroLabel8.Name = "metroLabel8";
            this.metroLabel8.Size = new System.Drawing.Size(58, 25);
            this.metroLabel8.TabIndex = 23;
            this.metroLabel8.Text = "CRL8:";
            // 
            // txtCRL9
            // 
            // 
            // 
            // 
            this.txtCRL9.CustomButton.Image = null;
            this.txtCRL9.CustomButton.Location = new System.Drawing.Point(894, 2);
            this.txtCRL9.CustomButton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.txtCRL9.CustomButton.Name = "";
            this.txtCRL9.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtCRL9.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtCRL9.CustomButton.TabIndex = 1;
            this.txtCRL9.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtCRL9.CustomButton.UseSelectable = true;
            this.txtCRL9.CustomButton.Visible = false;
            this.txtCRL9.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtCRL9.Lines = new string[0];
            this.txtCRL9.Location = new System.Drawing.Point(168, 425);
            this.txtCRL9.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtCRL9.MaxLength = 32767;
            this.txtCRL9.Name = "txtCRL9";
            this.txtCRL9.PasswordChar = '\0';
            this.txtCRL9.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtCRL9.SelectedText = "";
            this.txtCRL9.SelectionLength = 0;
            this.txtCRL9.SelectionStart = 0;
            this.txtCRL9.ShortcutsEnabled = true;
            this.txtCRL9.Size = new System.Drawing.Size(930, 38);
            this.txtCRL9.TabIndex = 26;
            this.txtCRL9.UseSelectable = true;
            this.txtCRL9.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtCRL9.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel9
            // 
            this.metroLabel9.AutoSize = true;
            this.metroLabel9.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel9.Location = new System.Drawing.Point(23, 425);
            this.metroLabel9.Name = "metroLabel9";
            this.metroLabel9.Size = new System.Drawing.Size(58, 25);
            this.metroLabel9.TabIndex = 25;
            this.metroLabel9.Text = "CRL9:";
            // 
            // btnCancel
            // 
            this.btnCancel.ActiveControl = null;
            this.btnCancel.Location = new System.Drawing.Point(561, 469);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(136, 110);
            this.btnCancel.TabIndex = 27;
            this.btnCancel.Text = "EXIT";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Regular;
            this.btnCancel.UseSelectable = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.ActiveControl = null;
            this.btnSave.Location = new System.Drawing.Point(962, 469);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(136, 110);
            this.btnSave.TabIndex = 28;
            this.btnSave.Text = "SAVE";
            this.btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnSave.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnSave.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Regular;
            this.btnSave.UseSelectable = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.ActiveControl = null;
            this.btnRestore.Location = new System.Drawing.Point(705, 469);
            this.btnRestore.Margin = new System.Windows.Forms.Padding(4);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(249, 110);
            this.btnRestore.TabIndex = 29;
            this.btnRestore.Text = "RESTORE DEFAULT";
            this.btnRestore.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnRestore.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnRestore.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Regular;
            this.btnRestore.UseSelectable = true;
            this.btnRestore.Click += new System.EventHandler(this.BtnRestore_Click);
            // 
            // frmConfigCRL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1118, 597);
            this.Controls.Add(this.btnRestore);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtCRL9);
            this.Controls.Add(this.metroLabel9);
            this.Controls.Add(this.txtCRL8);
            this.Controls.Add(this.metroLabel8);
            this.Controls.Add(this.txtCRL7);
            this.Controls.Add(this.metroLabel7);
            this.Controls.Add(this.txtCRL6);
            this.Controls.Add(this.metroLabel5);
            this.Controls.Add(this.txtCRL5);
            this.Controls.Add(this.metroLabel4);
            this.Controls.Add(this.txtCRL4);
            this.Controls.Add(this.metroLabel3);
            this.Controls.Add(this.txtCRL3);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.txtCRL2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.txtCRL1);
            this.Controls.Add(this.metroLabel6);
            this.Name = "frmConfigCRL";
            this.Text = "Config CRL";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private MetroFramework.Controls.MetroTextBox txtCRL1;
        private MetroFramework.Controls.MetroLabel metroLabel6;
        private MetroFramework.Controls.MetroTextBox txtCRL2;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTextBox txtCRL3;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroTextBox txtCRL4;
        private MetroFramework.Controls.MetroLabel metroLabel3;
        private MetroFramework.Controls.MetroTextBox txtCRL5;
        private MetroFramework.Controls.MetroLabel metroLabel4;
        private MetroFramework.Controls.MetroTextBox txtCRL6;
        private MetroFramework.Controls.MetroLabel metroLabel5;
        private MetroFramework.Controls.MetroTextBox txtCRL7;
        private MetroFramework.Controls.MetroLabel metroLabel7;
        private MetroFramework.Controls.MetroTextBox txtCRL8;
        private MetroFramework.Controls.MetroLabel metroLabel8;
        private MetroFramework.Controls.MetroTextBox txtCRL9;
        private MetroFramework.Controls.MetroLabel metroLabel9;
        private MetroFramework.Controls.MetroTile btnCancel;
        private MetroFramework.Controls.MetroTile btnSave;
        private MetroFramework.Controls.MetroTile btnRestore;
    }
}
