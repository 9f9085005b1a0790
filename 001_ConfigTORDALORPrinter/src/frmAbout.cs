/*
 * A fixed About dialog: a product label, and a version read at construction from the running
 * assembly; OK closes it with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ConfigTORDALORPrinter
{
    /// <summary>
    /// The About box: the product and this program's version.
    /// </summary>
    public class frmAbout : Form
    {
        private Label lblProduct;
        private Label lblVersion;
        private Button btnOK;

        public frmAbout()
        {
            InitializeComponent();
            lblVersion.Text = "Version " + GetType().Assembly.GetName().Version;
        }

        private void InitializeComponent()
        {
            this.lblProduct = new Label();
            this.lblVersion = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();
            this.lblProduct.Location = new Point(20, 20);
            this.lblProduct.AutoSize = true;
            this.lblProduct.Text = "ZENVIRENPrinter Configure";
            this.lblVersion.Location = new Point(20, 46);
            this.lblVersion.AutoSize = true;
            this.btnOK.Location = new Point(200, 80);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.DialogResult = DialogResult.OK;
            this.AcceptButton = this.btnOK;
            this.ClientSize = new Size(290, 115);
            this.Controls.AddRange(new Control[] { this.lblProduct, this.lblVersion, this.btnOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
