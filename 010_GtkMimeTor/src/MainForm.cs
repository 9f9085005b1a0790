/*
 * Collects a document path (PDF file, http URL or folder), a certificate from CertisDialog and the
 * signature's page, position, visibility, stamp, motive and cargo, then hands them to one shared
 * LxSigner. Signing a single document keeps the signed bytes in signedPdf, and only that enables
 * Save and Upload, which then reuse those bytes with the current text of txtPdf as source path or
 * file name. A certificate must be chosen before signing. Preview works apart from signing, from
 * the document path alone.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Gdk;
using Gtk;

namespace GtkMimeTor
{
    /// <summary>
    /// Main window: a PDF (file or http URL) or a folder of PDFs, a certificate, the page, position,
    /// stamp, motive and cargo of the signature; sign, save or upload the signed copy, page preview
    /// and About.
    /// </summary>
    public class MainForm : Gtk.Window
    {
        /// <summary>
        /// Read afresh by every action, so changing it after signing changes where Save writes and
        /// what name Upload sends, but not the signed bytes.
        /// </summary>
        Entry txtPdf = new Entry();
        Label lblCert = new Label("(ninguno)");
        /// <summary>
        /// The value goes unchanged to the signer; 0 stands for all pages.
        /// </summary>
        SpinButton spnPage = new SpinButton(0, 9999, 1);
        SpinButton spnX = new SpinButton(0, 9999, 1);
        SpinButton spnY = new SpinButton(0, 9999, 1);
        CheckButton chkVisible = new CheckButton("Firma visible");
        /// <summary>
        /// With an entry the user may type a value not in the list, and ActiveText then gives the
        /// typed text.
        /// </summary>
        ComboBoxText cmbStamp = ComboBoxText.NewWithEntry();
        ComboBoxText cmbMotiv = ComboBoxText.NewWithEntry();
        Entry txtCargo = new Entry();
        Entry txtUrl = new Entry();
        Button btnSave = new Button("Guardar");
        Button btnUpload = new Button("Subir");
        Gtk.Image imgPage = new Gtk.Image();

        X509Certificate2 certificate;
        LxSigner signer = new LxSigner();
        /// <summary>
        /// Bytes of the last single-document signature; null after a folder signing or a failure.
        /// The lines at the end of OnSign enable Save and Upload exactly when it is not null.
        /// </summary>
        byte[] signedPdf;

        public MainForm() : base("MimeTor v.1.0 [Gtk#]")
        {
            SetDefaultSize(900, 640);
            SetPosition(WindowPosition.Center);
            DeleteEvent += (o, args) => Application.Quit();

            txtPdf.TooltipText = "Archivo PDF, URL http(s) o carpeta";
            spnPage.TooltipText = "0 = todas las páginas";
            spnPage.Value = 1;
            spnX.Value = 50;
            spnY.Value = 50;
            chkVisible.Active = true;
            // Stamps are embedded resources GtkMimeTor.res.<name>; an http(s) URL may be typed instead.
            cmbStamp.AppendText("firma.png");
            cmbStamp.AppendText("vb.png");
            cmbStamp.Active = 0;
            cmbMotiv.AppendText("Soy el autor del documento");
            cmbMotiv.AppendText("Doy V.B.");
            cmbMotiv.Active = 0;
            txtUrl.TooltipText = "URL de subida";
            // Stay disabled until a single-document signing fills signedPdf.
            btnSave.Sensitive = false;
            btnUpload.Sensitive = false;

            var btnFile = new Button("Archivo...");
            // A null from the dialog leaves the current text as it was.
            btnFile.Clicked += (s, e) => txtPdf.Text = AppUtils.FileDialog() ?? txtPdf.Text;
            var btnFolder = new Button("Carpeta...");
            btnFolder.Clicked += (s, e) => txtPdf.Text = AppUtils.DirectoryDialog() ?? txtPdf.Text;
            var btnCert = new Button("Certificado...");
            btnCert.Clicked += OnCertificate;
            var btnPreview = new Button("Vista previa");
            btnPreview.Clicked += OnPreview;
            var btnSign = new Button("Firmar");
            btnSign.Clicked += OnSign;
            btnSave.Clicked += OnSave;
            btnUpload.Clicked += OnUpload;
            var btnAbout = new Button("Acerca de");
            btnAbout.Clicked += (s, e) => { var about = new AboutDialog(this); about.Run(); about.Destroy(); };

            Widget[][] rows =
            {
                new Widget[] { new Label("Documento:"), txtPdf, btnFile, btnFolder },
                new Widget[] { new Label("Certificado:"), lblCert, btnCert },
                new Widget[] { new Label("Página:"), spnPage, new Label("X:"), spnX, new Label("Y:"), spnY, chkVisible },
                new Widget[] { new Label("Sello:"), cmbStamp, new Label("Motivo:"), cmbMotiv, new Label("Cargo:"), txtCargo },
                new Widget[] { btnPreview, btnSign, btnSave, txtUrl, btnUpload, btnAbout },
            };
            var layout = new Box(Orientation.Vertical, 6);
            layout.BorderWidth = 8;
            foreach (Widget[] row in rows)
            {
                var line = new Box(Orientation.Horizontal, 6);
                foreach (Widget widget in row)
                    line.PackStart(widget, widget is Entry || widget is ComboBox, true, 0);
                // Rows never grow in height; all spare height goes to the preview's scroll area.
                layout.PackStart(line, false, false, 0);
            }
            var scroll = new ScrolledWindow();
            scroll.Add(imgPage);
            layout.PackStart(scroll, true, true, 0);

            Add(layout);
            ShowAll();
        }

        void OnCertificate(object sender, EventArgs e)
        {
            var dlg = new CertisDialog(this);
            // Only OK with a certificate replaces the earlier choice; cancelling keeps it.
            if (dlg.Run() == (int)ResponseType.Ok && dlg.X509Cert2 != null)
            {
                certificate = dlg.X509Cert2;
                lblCert.Text = certificate.GetNameInfo(X509NameType.SimpleName, false) + " (vence " + certificate.GetExpirationDateString() + ")";
            }
        }

        /// <summary>
        /// Renders the document's pages in a child process and shows the chosen page (the first for 0).
        /// </summary>
        void OnPreview(object sender, EventArgs e)
        {
            Pixbuf[] pages = AppUtils.LoadTmpJpg(AppUtils.DumpPdfToJpg(txtPdf.Text));
            if (pages.Length == 0)
            {
                AppUtils.MsgBox(this, "No se pudo generar la vista previa de " + txtPdf.Text, "MimeTor", ButtonsType.Ok, MessageType.Warning);
                return;
            }
            // The page is clamped to 1..Length: spin 0 gives max(0,1)=1, index 0; spin 7 with 3
            // pages gives min(7,3)=3, index 2.
            imgPage.Pixbuf = pages[Math.Min(Math.Max(spnPage.ValueAsInt, 1), pages.Length) - 1];
        }

        /// <summary>
        /// Signs the document, or every PDF of the folder into its "Firmados" subfolder.
        /// </summary>
        void OnSign(object sender, EventArgs e)
        {
            if (certificate == null)
            {
                AppUtils.MsgBox(this, "Seleccione un certificado", "MimeTor", ButtonsType.Ok, MessageType.Warning);
                return;
            }
            new WaitDialog(this);
            // Signing runs on the Gtk thread and blocks its loop, so pending redraws are handled
            // first.
            while (Application.EventsPending())
                Application.RunIteration();

            // Cleared first, so a failed or folder signing disables Save and Upload instead of
            // leaving bytes from an earlier document.
            signedPdf = null;
            try
            {
                // Only an existing directory takes the batch path; a file or a URL goes to
                // SignPDF.
                if (Directory.Exists(txtPdf.Text))
                {
                    signer.SignPDFBatch(txtPdf.Text, certificate, chkVisible.Active, spnX.ValueAsInt, spnY.ValueAsInt, spnPage.ValueAsInt, cmbStamp.ActiveText, cmbMotiv.ActiveText, txtCargo.Text);
                    AppUtils.MsgBox(this, "Documentos firmados en " + System.IO.Path.Combine(txtPdf.Text, "Firmados"), "MimeTor", ButtonsType.Ok);
                }
                else
                {
                    signedPdf = signer.SignPDF(txtPdf.Text, certificate, chkVisible.Active, spnX.ValueAsInt, spnY.ValueAsInt, spnPage.ValueAsInt, cmbStamp.ActiveText, cmbMotiv.ActiveText, txtCargo.Text);
                }
            }
            catch (Exception ex)
            {
                // Any exception from either path lands here, and signedPdf stays null.
                AppUtils.MsgBox(this, "Error firmando : " + ex.Message, "LxSigner", ButtonsType.Ok, MessageType.Error);
            }
            btnSave.Sensitive = signedPdf != null;
            btnUpload.Sensitive = signedPdf != null;
        }

        void OnSave(object sender, EventArgs e)
        {
            string path = signer.SavePDF(txtPdf.Text, signedPdf, false);
            AppUtils.MsgBox(this, "Guardado en " + path, "MimeTor", ButtonsType.Ok);
        }

        // Awaited, so the window goes on answering while the post runs; the answer is shown back on the Gtk thread.
        async void OnUpload(object sender, EventArgs e)
        {
            try
            {
                var response = await LxSigner.PdfPostAsync(signedPdf, System.IO.Path.GetFileName(txtPdf.Text), txtUrl.Text);
                AppUtils.MsgBox(this, "Respuesta: " + (int)response.StatusCode + " " + response.ReasonPhrase, "MimeTor", ButtonsType.Ok);
            }
            catch (Exception ex)
            {
                AppUtils.MsgBox(this, "Error subiendo : " + ex.Message, "MimeTor", ButtonsType.Ok, MessageType.Error);
            }
        }
    }
}
