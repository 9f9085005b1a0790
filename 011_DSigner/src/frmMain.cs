/*
 * Signs files from a desktop form using a certificate from a .p12 file or a token, through button
 * handlers that share one validation chain and a progress label. In single-file mode a PDF gets a
 * visible signature and is written under its own name into the destination folder. In
 * multiple-file mode the DeepCopy overloads mirror the source tree under the destination and write
 * a CAdES .p7s for every file. The Image Only handler uses iTextSharp to stamp a picture onto the
 * last page without signing. DFileName, internetConn and stopDeepCopy carry state from the pickers
 * and the connectivity probe into the signing steps.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.IO;
using SignLib.Certificates;
using SignLib.Cades;
using SignLib.Pdf;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using DSigner.Properties;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using PdfSignature = SignLib.Pdf.PdfSignature;

namespace DSigner
{
    public partial class frmMain : MetroFramework.Forms.MetroForm
    {

        /// <summary>
        /// Serial key passed to every PdfSignature and CadesSignature built in this form. It is
        /// static, so all form instances share it.
        /// </summary>
        private static string skey = "YOUR-SIGNLIB-SERIAL";
        /// <summary>
        /// Bare name of the chosen single source file, set by the source picker and cleared when
        /// the single/multiple mode changes. Single-file output is the destination folder, a
        /// backslash and this name, e.g. C:\out and a.pdf give C:\out\a.pdf.
        /// </summary>
        private string DFileName;
        /// <summary>
        /// Bare name of the chosen image file, set together with txtImageFile by the image picker.
        /// </summary>
        private string ImageFileName; 
        /// <summary>
        /// Set by each handler's probe. It is true only when the web request succeeds and the
        /// TimeServerUrl setting equals the fixed host the handlers compare against. DeepCopy reads
        /// it to decide whether timestamping can go ahead.
        /// </summary>
        public bool internetConn = false;
        /// <summary>
        /// Stop flag for one run: cleared before work starts, set by DeepCopy when timestamping is
        /// requested but unavailable, and checked between directories and files so the walk halts
        /// and the success message is skipped.
        /// </summary>
        public bool stopDeepCopy = false;

        public frmMain()
        {
            // Builds every control and wires the click and CheckedChanged handlers below, so it
            // must run before any of them can fire.
            InitializeComponent();
        }

        /// <summary>
        /// Sign Only handler: validates the inputs in a fixed order, loads the certificate, probes
        /// connectivity, then either signs one PDF or walks a folder tree through DeepCopy. Every
        /// failure after validation ends in a single error dialog.
        /// </summary>
        private void BtnSignFiles_Click(object sender, EventArgs e)
        {
            if (txtSDestination.Text == "")
            {
                MessageBox.Show("Please Enter Output Path/File");
                return;
            }

            if (txtSSource.Text == "")
            {
                MessageBox.Show("Please Enter Input Path/File");
                return;
            }

            // The destination must be an existing folder in both modes, because output paths are
            // built by appending a backslash and a file name to it.
            if (!Directory.Exists(txtSDestination.Text))
            {
                MessageBox.Show("Please Enter Output Path/File");
                txtSDestination.Text = "";
                return;
            }
                      
            // Source must be a folder in multiple-file mode and a file otherwise; an invalid value
            // is cleared so it has to be picked again.
            if (rbMult.Checked == true)
            {
                if (!Directory.Exists(txtSSource.Text))
                {
                    MessageBox.Show("Please Enter Input Path");
                    txtSSource.Text = "";
                    return;
                }
            }
            else
            {
                if (!File.Exists(txtSSource.Text))
                {
                    MessageBox.Show("Please Enter Input File");
                    txtSSource.Text = "";
                    return;
                }
            }

            if (rbMult.Checked == true)
            {
                int sourceLength = txtSSource.Text.Length;
                // Identical paths are the plainest same-folder case.
                if (txtSSource.Text == txtSDestination.Text)
                {
                    MessageBox.Show("Source and Destination cannot be on the same folder");
                    return;
                }

                // Rejects a destination nested inside the source, which would put signed output
                // into the tree being walked. Example: source C:\in (length 5) with destination
                // C:\in\out has a backslash at index 5 and a matching prefix, so it is refused;
                // C:\input has 'p' there and passes. The length test keeps Substring inside the
                // string.
                if (txtSDestination.Text.Length > sourceLength && (txtSDestination.Text.Substring(sourceLength, 1) == "\\" && txtSSource.Text == txtSDestination.Text.Substring(0, sourceLength)))
                {
                    MessageBox.Show("Source and Destination cannot be on the same folder");
                    return;
                }
            }           

            // The .p12 path must exist only in certificate-file mode; token mode has no file to
            // check.
            if (!File.Exists(txtSeCert.Text) & rbUSB.Checked == false)
            {
                MessageBox.Show("The selected eCert cannot be found", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                lbsMsg.Visible = false;
                return;
            }

            // Shows the progress label and lets the message loop repaint it before the blocking
            // work below, which runs on the UI thread.
            lbsMsg.Visible = true;
            stopDeepCopy = false;
            this.Refresh();
            Application.DoEvents();

            try
            {
                // Token mode calls LoadCertificate without file data. File mode passes the .p12
                // bytes and the typed password, and a wrong password surfaces as an exception
                // caught by the outer handler.
                X509Certificate2 card = new X509Certificate2();
                if (rbUSB.Checked == true)
                    card = DigitalCertificate.LoadCertificate(false, "", "Digital certificates", "Select the signing certificate");
                else
                    card = DigitalCertificate.LoadCertificate(File.ReadAllBytes(txtSeCert.Text), txtSPassword.Text);
            
                //Check connection
                try
                {
                    // Any failure to open the page lands in the catch and clears internetConn.
                    // Success alone is not enough: the saved TimeServerUrl must also hold the
                    // fixed host name.
                    using (var client = new WebClient())
                    using (var stream = client.OpenRead("http://www.google.com"))
                    {
                        if (Settings.Default["TimeServerUrl"].ToString() == "stdtime.gov.hk")
                            internetConn = true;
                        else                        
                            internetConn = false;
                    }
                }
                catch
                {
                    internetConn = false;
                }

                if (rbMult.Checked == true)
                {
                    if (stopDeepCopy == true)
                        return;
                    // Signs every file under the source tree. If DeepCopy sets stopDeepCopy, it
                    // has already shown its own message, so the success dialog is skipped.
                    DeepCopy(txtSSource.Text, txtSDestination.Text, card);
                    lbsMsg.Visible = false;
                    if (stopDeepCopy == false)
                        MessageBox.Show("Files have been signed successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    try
                    {//Single pdf file
                        if (stopDeepCopy ==true)
                            return;
                        PdfSignature pdfSignature = new PdfSignature(skey);
                        pdfSignature.LoadPdfDocument(txtSSource.Text);
                        pdfSignature.DigitalSignatureCertificate = card;
                        // Places the signature on the last page, in the rectangle x 325, y 395,
                        // width 190, height 85.
                        pdfSignature.SignaturePage = pdfSignature.DocumentProperties.NumberOfPages;
                        pdfSignature.SignatureAdvancedPosition = new Rectangle(325, 395, 190, 85);                            
                        // WriteAllBytes replaces any existing file of the same name in the
                        // destination.
                        File.WriteAllBytes(txtSDestination.Text + "\\" + DFileName, pdfSignature.ApplyDigitalSignature());
                    }
                    catch (Exception ex)
                    {
                        // Wraps any failure with the source path so the outer catch shows which
                        // file failed.
                        throw new Exception("Error on file: " + txtSSource.Text + "\r\n" + ex.Message);
                    }
                    MessageBox.Show("File has been signed successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    lbsMsg.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // A failure whose message equals this fixed localized text is shown as a
                // wrong-password dialog; any other message is shown as is. The label is hidden on
                // every error path.
                if (ex.Message == "指定的網路密碼錯誤。\r\n")
                    MessageBox.Show("Worng eCert Password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lbsMsg.Visible = false;
            }
        }
        /// <summary>
        /// Sign-with-image handler with the same validation, certificate loading and probe as
        /// BtnSignFiles_Click. In single-file mode the visible signature carries the chosen image,
        /// and the output is encrypted.
        /// </summary>
        private void BtnSignWithImage_Click(object sender, EventArgs e)
        {
            if (txtSDestination.Text == "")
            {
                MessageBox.Show("Please Enter Output Path/File");
                return;
            }

            if (txtSSource.Text == "")
            {
                MessageBox.Show("Please Enter Input File");
                return;
            }
            // An image path is required in both modes, although the multiple-file branch below
            // passes only source, destination and certificate to DeepCopy.
            if (txtImageFile.Text == "")
            {
                MessageBox.Show("Please Enter Input Image File");
                return;
            }
            if (!Directory.Exists(txtSDestination.Text))
            {
                MessageBox.Show("Please Enter Output Path/File");
                txtSDestination.Text = "";
                return;
            }

            if (rbMult.Checked == true)
            {
                if (!Directory.Exists(txtSSource.Text))
                {
                    MessageBox.Show("Please Enter Input Path");
                    txtSSource.Text = "";
                    return;
                }
            }
            else
            {
                if (!File.Exists(txtSSource.Text))
                {
                    MessageBox.Show("Please Enter Input File");
                    txtSSource.Text = "";
                    return;
                }
            }

            if (rbMult.Checked == true)
            {
                int sourceLength = txtSSource.Text.Length;
                if (txtSSource.Text == txtSDestination.Text)
                {
                    MessageBox.Show("Source and Destination cannot be on the same folder");
                    return;
                }

                if (txtSDestination.Text.Length > sourceLength && (txtSDestination.Text.Substring(sourceLength, 1) == "\\" && txtSSource.Text == txtSDestination.Text.Substring(0, sourceLength)))
                {
                    MessageBox.Show("Source and Destination cannot be on the same folder");
                    return;
                }
            }

            if (!File.Exists(txtSeCert.Text) & rbUSB.Checked == false)
            {
                MessageBox.Show("The selected eCert cannot be found", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                lbsMsg.Visible = false;
                return;
            }

            lbsMsg.Visible = true;
            stopDeepCopy = false;
            this.Refresh();
            Application.DoEvents();

            try
            {
                X509Certificate2 card = new X509Certificate2();
                if (rbUSB.Checked == true)
                    card = DigitalCertificate.LoadCertificate(false, "", "Digital certificates", "Select the signing certificate");
                else
                    card = DigitalCertificate.LoadCertificate(File.ReadAllBytes(txtSeCert.Text), txtSPassword.Text);

                //Check connection
                try
                {
                    using (var client = new WebClient())
                    using (var stream = client.OpenRead("http://www.google.com"))
                    {
                        if (Settings.Default["TimeServerUrl"].ToString() == "stdtime.gov.hk")
                            internetConn = true;
                        else                        
                            internetConn = false;
                    }
                }
                catch
                {
                    internetConn = false;
                }

                if (rbMult.Checked == true)
                {
                    if (stopDeepCopy == true)
                        return;
                    DeepCopy(txtSSource.Text, txtSDestination.Text, card);
                    lbsMsg.Visible = false;
                    
                    if (stopDeepCopy == false)
                        MessageBox.Show("Files have been signed successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    try
                    {//Single pdf file
                        if (stopDeepCopy == true)
                            return;
                        PdfSignature pdfSignature = new PdfSignature(skey);
                        pdfSignature.LoadPdfDocument(txtSSource.Text);
                        pdfSignature.DigitalSignatureCertificate = card;
                        pdfSignature.SignaturePage = pdfSignature.DocumentProperties.NumberOfPages;
                        // Empty signature text leaves the image bytes, read whole from the chosen
                        // file, as the appearance shown in the rectangle x 75, y 210, width 210,
                        // height 119 on the last page.
                        pdfSignature.SignatureText = "";
                        pdfSignature.SignatureImage = File.ReadAllBytes(txtImageFile.Text);
                        pdfSignature.SignatureAdvancedPosition = new Rectangle(75, 210, 210, 119);
                        pdfSignature.SignatureImageType = SignatureImageType.Cover;
                        pdfSignature.AppendSignature = false;
                        // With these settings the output is an AES-128 encrypted PDF whose
                        // restrictions allow printing; lifting them takes the owner password set
                        // below.
                        pdfSignature.Encryption.DocumentRestrictions = PdfDocumentRestrictions.AllowPrinting;
                        pdfSignature.Encryption.EncryptionAlgorithm = PdfEncryptionAlgorithm.Aes128;
                        pdfSignature.Encryption.EncryptionMethod = PdfEncryptionMethod.Standard;
                        pdfSignature.Encryption.OwnerPassword = "OWNER-PASSWORD";
                        File.WriteAllBytes(txtSDestination.Text + "\\" + DFileName, pdfSignature.ApplyDigitalSignature());
                    }
                    catch (Exception ex) 
                    {
                        // The library's unrecognised-image message becomes the short text Invalid
                        // image file.; other failures are wrapped with the source path.
                        if (ex.Message == "The byte array is not a recognized imageformat.")
                            throw new Exception("Invalid image file.");
                        else
                        throw new Exception("Error on file: " + txtSSource.Text + "\r\n" + ex.Message); 
                    }
                    MessageBox.Show("File has been signed successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    lbsMsg.Visible = false;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message == "指定的網路密碼錯誤。\r\n")
                    MessageBox.Show("Worng eCert Password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lbsMsg.Visible = false;
            }            
        }
        /// <summary>
        /// Opens a fixed PDF in a fixed folder, passing the owner password as ASCII bytes so
        /// iTextSharp can open a restricted file. It then writes the document back out through
        /// PdfStamper into a second fixed file. Errors go only to the console.
        /// </summary>
        private void BtnImageOnly2_Click(object sender, EventArgs e)
        {
            String path = @"D:\RenraLia\PDFSigner\PDF";
            string src = System.IO.Path.Combine(path, @"apply_for_registered_supplier_f - Copy.pdf");
            string dest = System.IO.Path.Combine(path, @"apply_for_registered_supplier_f - Copy2.pdf");
            String ownerPassword = "OWNER-PASSWORD-A";

            try
            {
                PdfReader pdfreader = new PdfReader(src, new ASCIIEncoding().GetBytes(ownerPassword));
                //Provide password (in byte array format) if access restrictions exist in the source document, else leave it as NULL.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Closing the stamper flushes the finished PDF into memoryStream, so ToArray
                    // must come after Close.
                    PdfStamper pdfStamper = new PdfStamper(pdfreader, memoryStream);
                    pdfStamper.Close();
                    pdfreader.Close();
                    File.WriteAllBytes(dest, memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Image Only handler: validates the same fields but needs no certificate, probes
        /// connectivity, then stamps the chosen image onto the last page of the source PDF. The
        /// result is written as DFileName in the destination folder.
        /// </summary>
        private void BtnImageOnly_Click(object sender, EventArgs e)
        {
            if (txtSDestination.Text == "")
            {
                MessageBox.Show("Please Enter Output Path/File");
                return;
            }

            if (txtSSource.Text == "")
            {
                MessageBox.Show("Please Enter Input File");
                return;
            }
            if (txtImageFile.Text == "")
            {
                MessageBox.Show("Please Enter Input Image File");
                return;
            }

            if (!Directory.Exists(txtSDestination.Text))
            {
                MessageBox.Show("Please Enter Output Path/File");
                txtSDestination.Text = "";
                return;
            }

            if (rbMult.Checked == true)
            {
                if (!Directory.Exists(txtSSource.Text))
                {
                    MessageBox.Show("Please Enter Input Path");
                    txtSSource.Text = "";
                    return;
                }
            }
            else
            {
                if (!File.Exists(txtSSource.Text))
                {
                    MessageBox.Show("Please Enter Input File");
                    txtSSource.Text = "";
                    return;
                }
            }

            if (rbMult.Checked == true)
            {
                int sourceLength = txtSSource.Text.Length;
                if (txtSSource.Text == txtSDestination.Text)
                {
                    MessageBox.Show("Source and Destination cannot be on the same folder");
                    return;
                }

                if (txtSDestination.Text.Length > sourceLength && (txtSDestination.Text.Substring(sourceLength, 1) == "\\" && txtSSource.Text == txtSDestination.Text.Substring(0, sourceLength)))
                {
                    MessageBox.Show("Source and Destination cannot be on the same folder");
                    return;
                }
            }

            lbsMsg.Visible = true;
            stopDeepCopy = false;

            this.Refresh();
            Application.DoEvents();
            try
            {
                //Check connection
                try
                {
                    using (var client = new WebClient())
                    using (var stream = client.OpenRead("http://www.google.com"))
                    {
                        if (Settings.Default["TimeServerUrl"].ToString() == "stdtime.gov.hk")
                            internetConn = true;
                        else                        
                        internetConn = false;
                    }
                }
                catch
                {
                    internetConn = false;
                }

                try
                {
                    if (stopDeepCopy == true)
                        return;
                    // The nested usings keep the source and image open for reading and the output
                    // open exclusively until the stamper has written into it. FileMode.Create
                    // replaces any existing output.
                    using (Stream existingFileStream = new FileStream(txtSSource.Text, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (Stream imageFileStream = new FileStream(txtImageFile.Text, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {

                            using (Stream newFileStream = new FileStream(txtSDestination.Text + "\\" + DFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                //Open existing PDF
                                PdfReader pdfReader = new PdfReader(existingFileStream);

                                //PdfStamper, which will create a new PDF file and add content to it.
                                PdfStamper stamper = new PdfStamper(pdfReader, newFileStream);

                                //Get the top level canvas (over content.)
                                PdfContentByte canvas = stamper.GetOverContent(pdfReader.NumberOfPages);

                                //Start with the image...
                                iTextSharp.text.Image image;
                                // Any image parse failure becomes the fixed Invalid image file.
                                // message, which the catch below passes on without the file
                                // prefix.
                                try
                                {
                                    image = iTextSharp.text.Image.GetInstance(imageFileStream);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("Invalid image file.");
                                }                                
                                // Puts the image's lower-left corner at the same x and y as the
                                // Sign Only rectangle, and scales it to about 190 by 92 points
                                // whatever its pixel size.
                                image.SetAbsolutePosition(325, 395);
                                image.ScaleAbsolute(189.81818f, 91.63636f);

                                canvas.AddImage(image);
                                // Closing the stamper writes the stamped PDF into newFileStream,
                                // so it must happen before the using block disposes that stream.
                                stamper.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Message equality separates the image error from the rest; every other
                    // message is prefixed with the source path.
                    if (ex.Message == "Invalid image file.")
                        throw new Exception(ex.Message);
                    else
                    throw new Exception("Error on file: " + txtSSource.Text + "\r\n" + ex.Message);
                }
                MessageBox.Show("File has been signed successfully", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                lbsMsg.Visible = false;
            }
            catch (Exception ex)
            {
                if (ex.Message == "指定的網路密碼錯誤。\r\n")
                    MessageBox.Show("Worng eCert Password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                lbsMsg.Visible = false;
            }
        }

        /// <summary>
        /// Recursive step for one directory pair. It mirrors and walks each subdirectory before
        /// signing this directory's own files. The first file that fails throws, and that ends the
        /// whole walk.
        /// </summary>
        private void DeepCopy(DirectoryInfo source, DirectoryInfo target, X509Certificate2 card)
        {
            if (stopDeepCopy == true)
                return;
            // CreateSubdirectory returns the new or already existing child folder, so a rerun into
            // the same target reuses folders.
            foreach (DirectoryInfo directory in source.GetDirectories())
                DeepCopy(directory, target.CreateSubdirectory(directory.Name), card);

            foreach (FileInfo file in source.GetFiles())
            {
                try
                {
                    if (stopDeepCopy == true)
                        break;
                    // A new CadesSignature is built for every file from the shared serial key and
                    // certificate.
                    CadesSignature cadesSignature = new CadesSignature(skey);
                    cadesSignature.DigitalSignatureCertificate = card;
                    // When timestamping is ticked but internetConn is false, the user is told,
                    // stopDeepCopy is set and the loop breaks. The flag then stops every remaining
                    // call at its first check.
                    if (chkTimeStamp.Checked)
                    {
                        if (internetConn)
                            cadesSignature.TimeStamping.ServerUrl = new Uri("http://ca.signfiles.com/TSAServer.aspx");
                        else
                        {
                            MessageBox.Show("Cannot connect to timestamp server, please go to Setting to check timestamp server URL and Internet connection. File signing failed.");
                            stopDeepCopy = true;
                            lbsMsg.Visible = false;
                            break;
                        }
                    }
                    // Example of the naming rule below: x.p7s keeps its name, while a.pdf becomes
                    // a.pdf.p7s. The EndsWith test is case-sensitive and needs no dot.
                    string fd;
                    // A file already ending in "p7s" keeps its name, so a further signature is
                    // applied to the existing signature file. Other files get ".p7s" appended,
                    // e.g. a.pdf becomes a.pdf.p7s.
                    if (file.Name.EndsWith("p7s"))//Addition sign
                        fd = target.FullName + "\\" + file.Name;
                    else
                        fd = target.FullName + "\\" + file.Name + ".p7s";
                    // ApplyDigitalSignature reads the source file by path and returns the
                    // signature bytes, which replace any file already at fd.
                    File.WriteAllBytes(fd, cadesSignature.ApplyDigitalSignature(source.FullName + "\\" + file.Name));
                }
                catch (Exception ex)
                {
                    // Adds the failing file's full path; the exception rises through every
                    // recursion level to the button handler.
                    throw new Exception("Error on file: " + source.FullName + "\\" + file.Name + "\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Entry point of the walk. It creates a folder named after the source inside the target,
        /// e.g. source C:\in and target D:\out give D:\out\in. It then treats the top level the
        /// same way as the DirectoryInfo overload.
        /// </summary>
        private void DeepCopy(string strsource, string strtarget, X509Certificate2 card)
        {
            if (stopDeepCopy == true)
                return;
            DirectoryInfo source = new DirectoryInfo(strsource);
            DirectoryInfo target = new DirectoryInfo(strtarget);
            target.CreateSubdirectory(source.Name);
            // Rebuilt from the strings so that target points at the new mirror folder instead of
            // the chosen destination.
            target = new DirectoryInfo(strtarget + "\\" + source.Name);

            foreach (DirectoryInfo directory in source.GetDirectories())
                DeepCopy(directory, target.CreateSubdirectory(directory.Name), card);

            foreach (FileInfo file in source.GetFiles())
            {
                try
                {
                    if (stopDeepCopy == true)
                        break;
                    CadesSignature cadesSignature = new CadesSignature(skey);
                    cadesSignature.DigitalSignatureCertificate = card;
                    if (chkTimeStamp.Checked)
                    {
                        if (internetConn)
                             cadesSignature.TimeStamping.ServerUrl = new Uri("http://ca.signfiles.com/TSAServer.aspx");
                        else
                        {
                            MessageBox.Show("Cannot connect to timestamp server, please go to Setting to check timestamp server URL and Internet connection. File signing failed.");
                            stopDeepCopy = true;                            
                            lbsMsg.Visible = false;
                            break;
                        }
                    }
                    string fd;
                    // Same naming rule as the other overload: names ending in p7s are reused, all
                    // others get .p7s appended.
                    if (file.Name.EndsWith("p7s"))//Addition sign
                        fd = target.FullName + "\\" + file.Name;
                    else
                        fd = target.FullName + "\\" + file.Name + ".p7s";
                    File.WriteAllBytes(fd, cadesSignature.ApplyDigitalSignature(source.FullName + "\\" + file.Name));
                }
                catch (Exception ex)
                {
                    throw new Exception("Error on file: " + source.FullName + "\\" + file.Name + "\n" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Picks the source: a folder in multiple-file mode, otherwise one file whose bare name
        /// goes to DFileName for the single-file output path.
        /// </summary>
        private void BtnSSource_Click(object sender, EventArgs e)
        {
            try
            {
                if (rbMult.Checked == true)
                {
                    using (var folderDialog = new FolderBrowserDialog())
                    {
                        var result = folderDialog.ShowDialog();
                        if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                        {
                            // The discarded GetFiles call throws when the folder cannot be listed,
                            // sending control to the catch before the textbox is set.
                            Directory.GetFiles(folderDialog.SelectedPath);
                            txtSSource.Text = folderDialog.SelectedPath;
                        }
                    }
                }
                else
                {
                    OpenFileDialog fd = new OpenFileDialog();
                    fd.Multiselect = false;
                    fd.Title = "Select the File";
                    // Cancelling leaves both the textbox and DFileName as they were.
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        txtSSource.Text = fd.FileName;
                        DFileName = fd.SafeFileName;
                    }
                }
            }
            catch
            {
                MessageBox.Show("Invalid input. Please try again.");                
            }
        }

        /// <summary>
        /// Both modes pick the destination folder the same way. The folder is listed once, so a
        /// choice that cannot be read is rejected through the catch.
        /// </summary>
        private void BtnSDestination_Click(object sender, EventArgs e)
        {
            try
            {
                if (rbMult.Checked == true)
                {
                    using (var folderDialog = new FolderBrowserDialog())
                    {
                        var result = folderDialog.ShowDialog();
                        if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                        {
                            Directory.GetFiles(folderDialog.SelectedPath);
                            txtSDestination.Text = folderDialog.SelectedPath;
                        }
                    }
                }
                else
                {
                    using (var folderDialog = new FolderBrowserDialog())
                    {
                        var result = folderDialog.ShowDialog();
                        if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                        {
                            Directory.GetFiles(folderDialog.SelectedPath);
                            txtSDestination.Text = folderDialog.SelectedPath;
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Invalid input. Please try again.");
            }
        }

        /// <summary>
        /// Certificate picker limited to .p12 files; cancelling keeps the previous path.
        /// </summary>
        private void BtnSeCert_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Multiselect = false;
            fd.Filter = "digital certificates *.p12|*.p12";
            fd.Title = "Select the E-Certificate";
            if (fd.ShowDialog() == DialogResult.OK)
                txtSeCert.Text = fd.FileName;
        }

        private void BtnImageFile_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog fd = new OpenFileDialog();
                fd.Multiselect = false;
                fd.Title = "Select the Image File";
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    txtImageFile.Text = fd.FileName;
                    ImageFileName = fd.SafeFileName;
                }
            }
            catch
            {
                MessageBox.Show("Invalid input. Please try again.");
            }
        }

        /// <summary>
        /// Switching between single and multiple mode clears source, destination and DFileName,
        /// since a file path is no valid folder source and the reverse.
        /// </summary>
        private void RbMult_CheckedChanged(object sender, EventArgs e)
        {
            txtSSource.Text = "";
            txtSDestination.Text = "";
            DFileName = "";
        }

        private void RbSingle_CheckedChanged(object sender, EventArgs e)
        {
            txtSSource.Text = "";
            txtSDestination.Text = "";
            DFileName = "";
        }

        /// <summary>
        /// Token mode: hides the certificate-file and password controls and clears their text so an
        /// earlier file and password are not reused. Validation skips the file check while rbUSB is
        /// checked.
        /// </summary>
        private void RbUSB_CheckedChanged(object sender, EventArgs e)
        {
                lbCert.Visible = false;
                lbPassword.Visible = false;
                txtSeCert.Visible = false;
                txtSPassword.Visible = false;
                btnSeCert.Visible = false;
            txtSeCert.Text = "";
            txtSPassword.Text = "";           
        }

        /// <summary>
        /// Certificate-file mode: shows those controls again, empty, so a path and password must be
        /// entered anew.
        /// </summary>
        private void RbCert_CheckedChanged(object sender, EventArgs e)
        {
            lbCert.Visible = true;
            lbPassword.Visible = true;
            txtSeCert.Visible = true;
            txtSPassword.Visible = true;
            btnSeCert.Visible = true;
            txtSeCert.Text = "";
            txtSPassword.Text = "";
        }

        /// <summary>
        /// Persists the current Settings values.
        /// </summary>
        private void BtnAdminSave_Click(object sender, EventArgs e)
        {
            Settings.Default.Save();
            MessageBox.Show("Save Completed");
        }

        private void BtnURLDefault_Click(object sender, EventArgs e)
        {
            // Restores the host name that the connectivity probes compare against; with any other
            // TimeServerUrl, internetConn stays false.
            Settings.Default["TimeServerUrl"] = "stdtime.gov.hk";
            Settings.Default.Save();
            MessageBox.Show("Restore Default Completed");
        }

        /// <summary>
        /// The manual is expected next to the executable. xdg-open opens it with the desktop's default
        /// PDF viewer (Mono cannot shell-open a document itself).
        /// </summary>
        private void LkUM_Click(object sender, EventArgs e)
        {
            Process.Start("xdg-open", "\"" + System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "UserManual.pdf") + "\"");
        }

        private void LkTC_Click(object sender, EventArgs e)
        {
            // Opens EULA.pdf from the executable's folder the same way as the user manual link.
            Process.Start("xdg-open", "\"" + System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "EULA.pdf") + "\"");
        }

        private void LbExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void LbChkSign_Click(object sender, EventArgs e)
        {
        }

        //Just to check a specific file is locked or not
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Opening with FileShare.None fails with IOException while another handle is open,
                // so true means in use. It also means missing, since FileNotFoundException derives
                // from IOException. Other exception types, such as access denied, are not caught
                // here.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                // Closed in finally so that the check itself leaves no handle on the file.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
