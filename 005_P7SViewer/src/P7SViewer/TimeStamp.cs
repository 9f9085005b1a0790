/*
 * Shows a modal dialog with the timestamp details carried by a TSAInfo. The constructor builds the
 * controls, stores the TSAInfo, and then fills a two-column list view with seven labeled rows. Any
 * exception from that sequence is reported in a message box instead of escaping the constructor.
 * The certificate button opens the standard certificate viewer for the TSA certificate. The OK
 * button closes the form, and because it is also the cancel button, Escape closes the form too.
 */
namespace P7SViewer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;

    /// <summary>
    /// Modal dialog listing the timestamp fields of a TSAInfo, one row per field.
    /// </summary>
    internal class TimeStamp : Form
    {
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonTimeStampCertificate;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private ImageList imageList;
        private ListView listViewSignedFileProperties;
        /// <summary>
        /// Set once by the constructor and read by both ShowTSAInfo and the certificate button
        /// handler; if it is null, the handler's property access throws and the exception message
        /// goes to its message box.
        /// </summary>
        private TSAInfo tsi;

        /// <summary>
        /// Does not throw: a null timeStampInfo or any other failure goes to a message box, and the
        /// caller still gets the form, possibly with an empty list.
        /// </summary>
        public TimeStamp(TSAInfo timeStampInfo)
        {
            try
            {
                // Must run before ShowTSAInfo, because the list view that method fills is only
                // created here.
                this.InitializeComponent();
                this.tsi = timeStampInfo;
                this.ShowTSAInfo();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Eroare: " + exception.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// buttonOK also carries DialogResult.Cancel, so when the form is shown with ShowDialog, a
        /// click returns Cancel as well as closing it.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonTimeStampCertificate_Click(object sender, EventArgs e)
        {
            try
            {
                // A null certificate is reported through the same message-box path as display
                // errors.
                if (this.tsi.Certificate != null)
                {
                    X509Certificate2UI.DisplayCertificate(this.tsi.Certificate);
                }
                else
                {
                    throw new Exception("Certificatul TSA nu este disponibil.");
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, StringEN.MessageBoxError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The image list was constructed with this.components as its container, so disposing the
        /// container also releases the images.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The image list is loaded from the form's resource stream, and the keys set here fix the
        /// positions that ShowTSAInfo uses as ImageIndex values. SuspendLayout and ResumeLayout
        /// bracket the control setup so layout runs once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(TimeStamp));
            this.listViewSignedFileProperties = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonTimeStampCertificate = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.listViewSignedFileProperties.AutoArrange = false;
            this.listViewSignedFileProperties.BackColor = System.Drawing.Color.White;
            this.listViewSignedFileProperties.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listViewSignedFileProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
            this.listViewSignedFileProperties.FullRowSelect = true;
            this.listViewSignedFileProperties.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewSignedFileProperties.Location = new System.Drawing.Point(6, 19);
            this.listViewSignedFileProperties.MultiSelect = false;
            this.listViewSignedFileProperties.Name = "listViewSignedFileProperties";
            this.listViewSignedFileProperties.ShowItemToolTips = true;
            this.listViewSignedFileProperties.Size = new System.Drawing.Size(352, 125);
            this.listViewSignedFileProperties.SmallImageList = this.imageList;
            this.listViewSignedFileProperties.TabIndex = 0;
            this.listViewSignedFileProperties.UseCompatibleStateImageBehavior = false;
            this.listViewSignedFileProperties.View = System.Windows.Forms.View.Details;

            this.columnHeader2.Text = "Atribute";
            this.columnHeader2.Width = 126;

            this.columnHeader3.Text = "Valoare";
            this.columnHeader3.Width = 226;

            this.imageList.ImageStream =
                ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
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
            this.imageList.Images.SetKeyName(30, "textfield_key.png");
            this.imageList.Images.SetKeyName(31, "server_key.png");
            this.imageList.Images.SetKeyName(32, "database_edit.png");
            this.imageList.Images.SetKeyName(33, "time_go.png");

            this.buttonTimeStampCertificate.Location = new System.Drawing.Point(11, 150);
            this.buttonTimeStampCertificate.Name = "buttonTimeStampCertificate";
            this.buttonTimeStampCertificate.Size = new System.Drawing.Size(159, 23);
            this.buttonTimeStampCertificate.TabIndex = 1;
            this.buttonTimeStampCertificate.Text = "Certificat de marcare temporală";
            this.buttonTimeStampCertificate.UseVisualStyleBackColor = true;
            this.buttonTimeStampCertificate.Click += new System.EventHandler(this.buttonTimeStampCertificate_Click);

            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOK.Location = new System.Drawing.Point(322, 193);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(50, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

            this.groupBox1.Controls.Add(this.listViewSignedFileProperties);
            this.groupBox1.Controls.Add(this.buttonTimeStampCertificate);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(364, 179);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Marca temporală inclusă în semnătură";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(379, 222);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimeStamp";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Informații marcă temporală";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each row has its own try with an empty catch, so one missing field does not hide the
        /// rest. The label is added first, so a failing field leaves a label with no value.
        /// </summary>
        private void ShowTSAInfo()
        {
            if (this.tsi == null)
            {
                throw new Exception("Marca temporala nu este valida.");
            }
            // Clearing first keeps a repeated call from appending a second set of rows.
            this.listViewSignedFileProperties.Items.Clear();
            // This first value is only a placeholder; each block below replaces it with the row it
            // adds.
            ListViewItem item = new ListViewItem();
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Server TSA");
                // If Certificate is null, the exception is raised here, after the label row
                // exists, so that row shows no value and no icon because ImageIndex is assigned
                // afterwards.
                item.SubItems.Add(this.tsi.Certificate.GetNameInfo(X509NameType.SimpleName, false));
                // Image indexes are positions in imageList as keyed in InitializeComponent, e.g.
                // 24, chart_organisation.png.
                item.ImageIndex = 24;
            }
            catch
            {
            }
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Data emiterii mărcii");
                // SignatureTime is treated as UTC and shown in the local time of that date, e.g.
                // 10:00 on a date of +03:00 offset shows 13:00.
                item.SubItems.Add(this.tsi.SignatureTime.ToLocalTime().ToString());
                item.ImageIndex = 25;
            }
            catch
            {
            }
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Acuratețe");
                // The icon is set before any Accuracy field is read, so this row keeps its icon
                // even if reading the value fails.
                item.ImageIndex = 33;
                // Non-empty parts are joined in sec, millis, micros order, e.g. "1" and "500" give
                // "1 sec. 500 millis. ".
                string accuracy = string.Empty;
                if (!string.IsNullOrEmpty(this.tsi.Accuracy.Seconds))
                {
                    accuracy = accuracy + this.tsi.Accuracy.Seconds + " sec. ";
                }
                if (!string.IsNullOrEmpty(this.tsi.Accuracy.Milliseconds))
                {
                    accuracy = accuracy + this.tsi.Accuracy.Milliseconds + " millis. ";
                }
                if (!string.IsNullOrEmpty(this.tsi.Accuracy.Microseconds))
                {
                    accuracy = accuracy + this.tsi.Accuracy.Microseconds + " micros. ";
                }
                // If all three parts are null or empty, the row shows the unavailable text instead
                // of a blank cell.
                if (!string.IsNullOrEmpty(accuracy))
                {
                    item.SubItems.Add(accuracy);
                }
                else
                {
                    item.SubItems.Add("Informație indisponibilă");
                }
            }
            catch
            {
            }
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Algoritm de semnare");
                // An empty FriendlyName falls back to the raw Value of the same object.
                if (!string.IsNullOrEmpty(this.tsi.HashAlgorithm.FriendlyName))
                {
                    item.SubItems.Add(this.tsi.HashAlgorithm.FriendlyName);
                }
                else
                {
                    item.SubItems.Add(this.tsi.HashAlgorithm.Value);
                }
                item.ImageIndex = 23;
            }
            catch
            {
            }
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Politica TSA");
                // As in the accuracy row, the icon is assigned before the policy fields are read.
                item.ImageIndex = 31;
                // FriendlyName is only used when Value is present; an empty Value shows the
                // fallback text.
                if (!string.IsNullOrEmpty(this.tsi.Policy.Value))
                {
                    if (!string.IsNullOrEmpty(this.tsi.Policy.FriendlyName))
                    {
                        item.SubItems.Add(this.tsi.Policy.FriendlyName);
                    }
                    else
                    {
                        item.SubItems.Add(this.tsi.Policy.Value);
                    }
                }
                else
                {
                    item.SubItems.Add("Politica TSA nu este disponibilă");
                }
            }
            catch
            {
            }
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Seria marcii");
                item.ImageIndex = 32;
                // The serial number is shown exactly as the stored string, with no reformatting.
                if (!string.IsNullOrEmpty(this.tsi.SerialNumber))
                {
                    item.SubItems.Add(this.tsi.SerialNumber);
                }
                else
                {
                    item.SubItems.Add("Seria mărcii nu este disponibilă");
                }
            }
            catch
            {
            }
            try
            {
                item = this.listViewSignedFileProperties.Items.Add("Nonce");
                item.ImageIndex = 30;
                // A null or empty Nonce shows the explanatory text, so this row always has a value
                // cell unless reading Nonce throws.
                if (!string.IsNullOrEmpty(this.tsi.Nonce))
                {
                    item.SubItems.Add(this.tsi.Nonce);
                }
                else
                {
                    item.SubItems.Add("Câmpul Nonce nu este disponibil");
                }
            }
            catch
            {
            }
        }
    }
}
