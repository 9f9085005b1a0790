/*
 * Shows one page of a PDF as a blank panel of the page's shape, lets the user drag the signature
 * box on it, and signs at that spot. The constructor sets the page, the scale and the box once,
 * and the mouse and paint handlers convert through those values. Sign places the user, the
 * password and the position in the shared settings file for SignUtility.SignValroTo to read, then
 * puts the earlier values back. The box is held in page points, while the label and the settings
 * use signature units.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using iTextSharp.text.pdf;

namespace ConfigTORDALORPrinter
{
    /// <summary>
    /// Dynamic placement for the ValroTo server. The page of the PDF ("-1": the last) is drawn as a blank page of its
    /// size; the signature box of the ValroTo settings follows the mouse on it, and Sign signs the document there
    /// through SignUtility.SignValroTo, as the given user. Yes means signed. bMoreSign keeps the window open for
    /// another signature; bRelative gives the position in A4 units, which the signer scales by the page height / 841.
    /// </summary>
    public class DocForm : Form
    {
        private Panel pnlPage;
        private Label lblPosition;
        private Button btnSign;
        private Button btnCancel;
        /// <summary>
        /// This instance reads the INI once, when the form is created; the box starts from its _SL
        /// values and Sign writes through it.
        /// </summary>
        private Configure config = new Configure(ConfigForm.sIniPath);
        private string sPdf;
        private string sUserID;
        private string sPassword;
        private bool bMoreSign;
        private bool bRelative;
        private bool bSigned;
        /// <summary>
        /// The page number, counting from 1, after clamping; nPages is the page count of the PDF.
        /// </summary>
        private int nPage;
        private int nPages;
        // Pixels per point, and points per signature unit (the page height / 841 when relative, else 1)
        private float fScale;
        private float fUnit = 1;
        // The box in points from the page's top left
        private RectangleF box;

        public DocForm(string sPdf, string sUserID, string sPassword, string sPage, bool bMoreSign, bool bRelative)
        {
            InitializeComponent();
            this.sPdf = sPdf;
            this.sUserID = sUserID;
            this.sPassword = sPassword;
            this.bMoreSign = bMoreSign;
            this.bRelative = bRelative;
            PdfReader reader = new PdfReader(sPdf);
            nPages = reader.NumberOfPages;
            // When sPage is not a number, TryParse leaves nPage at 0, which the clamp below turns
            // into page 1.
            int.TryParse(sPage, out nPage);
            // "-1" picks the last page and anything else is clamped into 1..nPages: with 5 pages,
            // "7" gives 5 and "0" gives 1.
            nPage = nPage == -1 ? nPages : Math.Min(Math.Max(nPage, 1), nPages);
            // The size includes the page's rotation, so a rotated page gets its width and height
            // swapped.
            iTextSharp.text.Rectangle size = reader.GetPageSizeWithRotation(nPage);
            reader.Close();
            // The panel's height stays at 600 px and its width follows the page: an A4 page of 595
            // x 842 points gives fScale 600 / 842 ≈ 0.7126 and a width of about 424 px.
            fScale = pnlPage.Height / size.Height;
            pnlPage.Width = (int)(size.Width * fScale);
            // Only the width changes, keeping a 12 px margin to the right of the panel.
            ClientSize = new Size(pnlPage.Right + 12, ClientSize.Height);
            if (bRelative)
                fUnit = size.Height / 841;
            box = new RectangleF(config._SLLeft * fUnit, config._SLTop * fUnit, config._SLWidth * fUnit, config._SLHeight * fUnit);
            Text = "Page " + nPage + " / " + nPages;
            ShowPosition();
        }

        private void ShowPosition()
        {
            // Shows signature units, cut to whole numbers the way Sign stores them.
            lblPosition.Text = "Left: " + (int)(box.X / fUnit) + "  Top: " + (int)(box.Y / fUnit);
            pnlPage.Invalidate();
        }

        private void pnlPage_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseDown is routed here as well, so a single click places the box; moving the mouse
            // without the left button does nothing.
            if (e.Button != MouseButtons.Left)
                return;
            // The mouse point becomes the box's top left, limited so the box stays on the page:
            // with fScale 0.7126 and a box 150 points wide, X = 350 px gives 491 points, which is
            // clamped to 595 - 150 = 445. A box wider than the page is held at 0.
            box.X = Math.Max(0, Math.Min(e.X / fScale, pnlPage.Width / fScale - box.Width));
            box.Y = Math.Max(0, Math.Min(e.Y / fScale, pnlPage.Height / fScale - box.Height));
            ShowPosition();
        }

        private void pnlPage_Paint(object sender, PaintEventArgs e)
        {
            // Converts the box from points back to panel pixels.
            e.Graphics.DrawRectangle(Pens.Blue, box.X * fScale, box.Y * fScale, box.Width * fScale, box.Height * fScale);
        }

        private void btnSign_Click(object sender, EventArgs e)
        {
            string sErr = "";
            // The signer reads these from the INI; the saved settings get their values back after it.
            string sOldUserID = config._SLUserID, sOldPassword = config._SLPassword;
            int nOldLeft = config._SLLeft, nOldTop = config._SLTop, nOldLastPage = config._SLLastPage, nOldRelative = config._SLRelative;
            config._SLUserID = sUserID;
            // Stored encrypted, like the saved value that is restored below unchanged.
            config._SLPassword = CryptUtility.Encrypt(sPassword, "CRYPT_KEY_PLACEHOLDER");
            config._SLLeft = (int)(box.X / fUnit);
            config._SLTop = (int)(box.Y / fUnit);
            // The signer gets only a flag here: 1 when the chosen page is the last page, else 0.
            config._SLLastPage = nPage == nPages ? 1 : 0;
            config._SLRelative = bRelative ? 1 : 0;
            // Each setter above has already written its key to the INI file, so the signer sees
            // these values.
            bool bOk = SignUtility.SignValroTo(sPdf, ref sErr);
            // The old values are written back whether the signing succeeded or failed.
            config._SLUserID = sOldUserID;
            config._SLPassword = sOldPassword;
            config._SLLeft = nOldLeft;
            config._SLTop = nOldTop;
            config._SLLastPage = nOldLastPage;
            config._SLRelative = nOldRelative;
            if (!bOk)
            {
                MessageBox.Show(sErr, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Remembered so that Close still reports Yes after an earlier signature when bMoreSign
            // keeps the window open.
            bSigned = true;
            if (!bMoreSign)
                DialogResult = DialogResult.Yes;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Yes if at least one signature succeeded while the window was open.
            DialogResult = bSigned ? DialogResult.Yes : DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.pnlPage = new Panel();
            this.lblPosition = new Label();
            this.btnSign = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.pnlPage.Location = new Point(12, 12);
            this.pnlPage.Size = new Size(420, 600);
            this.pnlPage.BackColor = Color.White;
            this.pnlPage.BorderStyle = BorderStyle.FixedSingle;
            this.pnlPage.MouseDown += new MouseEventHandler(this.pnlPage_MouseMove);
            this.pnlPage.MouseMove += new MouseEventHandler(this.pnlPage_MouseMove);
            this.pnlPage.Paint += new PaintEventHandler(this.pnlPage_Paint);
            this.lblPosition.Location = new Point(12, 626);
            this.lblPosition.AutoSize = true;
            this.btnSign.Location = new Point(180, 621);
            this.btnSign.Size = new Size(75, 23);
            this.btnSign.Text = "Sign";
            this.btnSign.Click += new EventHandler(this.btnSign_Click);
            this.btnCancel.Location = new Point(261, 621);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Close";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.ClientSize = new Size(444, 656);
            this.Controls.AddRange(new Control[] { this.pnlPage, this.lblPosition, this.btnSign, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
