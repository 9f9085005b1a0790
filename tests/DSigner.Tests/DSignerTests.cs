using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSigner.Tests
{
    // A folder of the tests' own: the user's settings, certificate store and desktop (a PDF viewer stand-in that notes what
    // it opens) under XDG_DATA_HOME/XDG_CONFIG_HOME there, the folder itself as the desktop that file dialogs open on; a
    // two-page PDF, a PNG and a .p12 made for the run. The windows go to an Xvfb display of their own, out of reach of
    // other tests' keystrokes.
    public class Files : IDisposable
    {
        /// <summary>
        /// A fresh GUID keeps runs apart; every path below and the XDG data and config homes live
        /// under it, and Dispose removes it whole.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dsigner-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can kill the display server; it lives for the whole test class.
        /// </summary>
        readonly Process _xvfb;
        public string Pdf => Path.Combine(Dir, "contract.pdf");
        public string Png => Path.Combine(Dir, "stamp.png");
        public string P12 => Path.Combine(Dir, "ecert.p12");
        /// <summary>
        /// Written by viewer.sh, one path per line, appended so several openings accumulate.
        /// </summary>
        public string Opened => Path.Combine(Dir, "opened.txt");

        public Files()
        {
            // Creating applications also creates Dir itself; the .desktop entry goes there so the
            // viewer is found under XDG_DATA_HOME.
            Directory.CreateDirectory(Path.Combine(Dir, "applications"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            // The starting display number comes from the process id and falls in 300 to 899, e.g.
            // pid 12345 gives 300 + 345 = 645; the loop then steps past any number whose lock file
            // shows a server already there.
            int display = 300 + Process.GetCurrentProcess().Id % 600;
            while (File.Exists("/tmp/.X" + display + "-lock"))
                display++;
            // No TCP listening, so the server is reached only through its Unix socket.
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1600x1024x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
            // Waits up to 100 × 100 ms = 10 s for the server's socket before pointing DISPLAY at
            // it; if it never appears the loop just ends.
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            File.WriteAllText(Path.Combine(Dir, "viewer.sh"), "#!/bin/sh\necho \"$1\" >> " + Opened + "\n");
            Sh("chmod", "+x viewer.sh");
            File.WriteAllText(Path.Combine(Dir, "applications", "viewer.desktop"),
                "[Desktop Entry]\nType=Application\nName=Viewer\nExec=" + Path.Combine(Dir, "viewer.sh") + " %f\nMimeType=application/pdf;\n");
            // Makes Dir the desktop folder, where the program's file dialogs open.
            File.WriteAllText(Path.Combine(Dir, "user-dirs.dirs"), "XDG_DESKTOP_DIR=\"" + Dir + "\"\n");
            File.WriteAllText(Path.Combine(Dir, "mimeapps.list"), "[Default Applications]\napplication/pdf=viewer.desktop\n");

            using (var stream = File.Create(Pdf))
            {
                // Two pages, so the stamp test can tell the last page from the first.
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Page 1"));
                document.NewPage();
                document.Add(new Paragraph("Page 2"));
                document.Close();
            }
            // A blank 40 × 20 image is enough to be embedded as an image XObject.
            using (var bitmap = new Bitmap(40, 20, PixelFormat.Format24bppRgb))
                bitmap.Save(Png, ImageFormat.Png);
            // Mono's key store loses a key whose CRT values are shorter than half the modulus: only a key without.
            Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters key;
            // Regenerates until every CRT value and both primes have more than 1016 bits, 8 below
            // the 1024 a 2048-bit modulus splits into, and the private exponent more than 2040
            // bits; a key with, say, a 1015-bit DQ is discarded and key.pem overwritten.
            do
            {
                Sh("openssl", "genrsa -out key.pem 2048");
                using (var reader = File.OpenText(Path.Combine(Dir, "key.pem")))
                    key = (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
            }
            while (!new[] { key.DP, key.DQ, key.QInv, key.P, key.Q }.All(v => v.BitLength > 1016) || key.Exponent.BitLength <= 2040);
            // Self-signed certificate for that key, valid two days, then bundled with the key into
            // the .p12 the tests load; -legacy selects the older PKCS#12 encryption.
            Sh("openssl", "req -x509 -key key.pem -out cert.pem -days 2 -subj /CN=Chan");
            Sh("openssl", "pkcs12 -export -legacy -inkey key.pem -in cert.pem -passout pass:secret -out ecert.p12");
        }

        public void Sh(string file, string arguments)
        {
            // Runs in Dir, so relative file names in the arguments resolve there.
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true }))
            {
                // Drains stderr before waiting so a chatty tool cannot fill the pipe and stall;
                // the text is dropped and only a non-zero exit fails the test.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public string Folder(string name)
        {
            // Creates the folder under Dir if needed and returns its full path; the same name
            // again reuses it.
            return Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;
        }

        public void Dispose()
        {
            // Kills the display first, then removes every file the class wrote.
            _xvfb.Kill();
            Directory.Delete(Dir, true);
        }
    }

    public class DSignerTests : IClassFixture<Files>
    {
        /// <summary>
        /// The program's files are taken from where Driver's assembly was loaded; this is also the
        /// ApplicationBase of each run's domain.
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(Driver).Assembly.CodeBase).LocalPath);
        static readonly string Exe = Path.Combine(Bin, "DSigner.exe");
        /// <summary>
        /// What the program reports when its licence check fails; the signing tests expect to end
        /// here.
        /// </summary>
        const string Refusal = "The serial number is not valid.";
        readonly Files _files;

        public DSignerTests(Files files)
        {
            _files = files;
        }

        // Plays the script on the main window of DSigner.exe started in a domain of its own (on the CRL form when exe is null).
        static string[] Run(string exe, string[] script, params string[] answers)
        {
            string[] seen = null;
            var thread = new Thread(() =>
            {
                // A new domain per run gives the program fresh static state, which Unload then
                // discards.
                var domain = AppDomain.CreateDomain("DSigner", null, new AppDomainSetup { ApplicationBase = Bin });
                // Driver is created inside the new domain and called through a proxy; any
                // exception becomes a single failure line rather than escaping the thread.
                try { seen = ((Driver)domain.CreateInstanceAndUnwrap(typeof(Driver).Assembly.FullName, typeof(Driver).FullName)).Run(exe, script, answers); }
                catch (Exception x) { seen = new[] { "failure: " + x }; }
                AppDomain.Unload(domain);
            });
            // Set before Start, since a thread's apartment cannot change once it runs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Two minutes at most; a script stuck on an open window fails here instead of hanging
            // the run.
            Assert.True(thread.Join(120000), "the program did not end");
            // A failure line, from Driver or from creating the domain, fails the test with its
            // text shown.
            Assert.DoesNotContain(seen, line => line.StartsWith("failure: "));
            return seen;
        }

        [Fact]
        public void StartsOpensTheHelpDocumentsAndExits()
        {
            // The read of btnSignOnly is the only line expected; the two links add none, their
            // effect is checked through Opened, and lbExit ends the run.
            Assert.Equal(new[] { "btnSignOnly? Sign Only" }, Run(Exe, new[] { "btnSignOnly?", "lkUM", "lkTC", "lbExit" }));
            // The viewer runs apart from the program, so up to 10 s is allowed for both paths to
            // be written.
            for (int i = 0; i < 100 && (!File.Exists(_files.Opened) || File.ReadAllLines(_files.Opened).Length < 2); i++)
                Thread.Sleep(100);
            // Sorted descending so the result does not depend on which document opened first:
            // UserManual sorts after EULA and so comes first.
            string[] opened = File.ReadAllLines(_files.Opened).OrderByDescending(path => path).ToArray();
            Assert.Equal(new[] { Path.Combine(Bin, "UserManual.pdf"), Path.Combine(Bin, "EULA.pdf") }, opened);
            // Each help document must itself be a readable one-page PDF.
            Assert.All(opened, path => Assert.Equal(1, new PdfReader(path).NumberOfPages));
        }

        [Fact]
        public void ImageOnlyStampsTheImageOnTheLastPage()
        {
            string output = _files.Folder("stamped");
            // The three dialog buttons receive the PDF, the output folder and the PNG, in that
            // order, and signing ends with one success message.
            Assert.Equal(new[] { "Information: File has been signed successfully" },
                Run(Exe, new[] { "btnSSource", "btnSDestination", "btnImageFile", "btnImageOnly2" }, _files.Pdf, output, _files.Png));

            // The output keeps the source's file name inside the chosen folder.
            var reader = new PdfReader(Path.Combine(output, "contract.pdf"));
            Assert.Equal(2, reader.NumberOfPages);
            // Page 1 must have no XObject resources at all, so the stamp went nowhere else.
            Assert.Null(reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject));
            var images = reader.GetPageN(2).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            // Page 2 holds exactly one XObject (Single throws otherwise), and it must resolve to
            // an image.
            Assert.Equal(PdfName.Image, ((PdfDictionary)PdfReader.GetPdfObject(images.Get(images.Keys.Cast<PdfName>().Single()))).GetAsName(PdfName.Subtype));
        }

        [Fact]
        public void SignOnlyEndsAtTheLicenceCheckWithAFileOrAStoreCertificate()
        {
            // Puts the same .p12 into the user's My store so the store mode has a certificate to
            // list.
            _files.Sh("certmgr", "-add -c -p secret My ecert.p12");
            string output = _files.Folder("signed");
            // Wrong password, then the right one; then store mode shows a hidden certificate name
            // and signs again; switching back to file mode leaves the certificate field empty.
            string[] seen = Run(Exe, new[] { "btnSSource", "btnSDestination", "btnSeCert", "txtSPassword=wrong", "btnSignOnly",
                "txtSPassword=secret", "btnSignOnly", "rbUSB", "lbCert?", "txtSeCert?", "btnSignOnly", "rbCert", "txtSeCert?" },
                _files.Pdf, output, _files.P12);

            // The program's message breaks the line with \r\n.
            string refused = "Error: Error on file: " + _files.Pdf + "\r\n" + Refusal;
            // The wrong password fails earlier, with an error that is not the licence refusal.
            Assert.StartsWith("Error: ", seen[0]);
            Assert.DoesNotContain(Refusal, seen[0]);
            Assert.Equal(new[] { refused, "lbCert? Digital Certificate: (hidden)", "txtSeCert?  (hidden)", refused, "txtSeCert? " }, seen.Skip(1));
            // No attempt leaves a file in the output folder.
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void CrlScreenSavesReopensAndRestoresTheDefaults()
        {
            const string first = "http://crl1.hongkongpost.gov.hk/crl/eCertCA1-10CRL1.crl", last = "http://dg-sign.com/CRL3/SignCa3.crl";
            // First run: the first field's default, then an edit and a cleared field saved with
            // Save's confirmation; Cancel closes the form.
            Assert.Equal(new[] { "txtCRL1? " + first, ": Save Completed" },
                Run(null, new[] { "txtCRL1?", "txtCRL1=http://127.0.0.1/ca.crl", "txtCRL9=", "btnSave", "btnCancel" }));
            // Second run starts from the saved values, showing they persisted; the %-entry reads a
            // stored setting; Restore puts back both defaults even over an unsaved edit.
            Assert.Equal(new[] { "txtCRL1? http://127.0.0.1/ca.crl", "txtCRL9? ", "%TimeServerUrl: stdtime.gov.hk", "txtCRL1? " + first, "txtCRL9? " + last },
                Run(null, new[] { "txtCRL1?", "txtCRL9?", "%TimeServerUrl", "txtCRL1=edited", "btnRestore", "txtCRL1?", "txtCRL9?", "btnCancel" }));
        }

        // Sign Only and Image Only stop at the first missing or wrong input; a bad image or PDF is reported, not stamped.
        [Fact]
        public void InputsAreCheckedBeforeAnyWork()
        {
            // missing is never created, so the checks can be shown to reject a path that does not
            // exist.
            string output = _files.Folder("checked"), missing = Path.Combine(_files.Dir, "missing");
            string[] seen = Run(Exe, new[] { "btnSignOnly", "txtSDestination=" + missing, "btnSignOnly", "txtSSource=" + missing, "btnSignOnly",
                "txtSDestination?", "txtSDestination=" + output, "btnSignOnly", "txtSSource?", "btnSSource", "btnSignOnly",
                "btnImageOnly2", "txtImageFile=" + _files.Pdf, "btnImageOnly2", "txtSSource=" + _files.Png, "txtImageFile=" + _files.Png, "btnImageOnly2" },
                _files.Pdf);

            // Traced: nothing set asks for output; a missing destination alone asks for input; a
            // missing source and destination ask for output again, and reading the destination
            // gives empty, so it was cleared; a real output folder with the missing source asks
            // for an input file and clears the source; the dialog's PDF with no certificate warns;
            // Image Only with no image asks for one, and a PDF as the image is refused.
            Assert.Equal(new[] { ": Please Enter Output Path/File", ": Please Enter Input Path/File", ": Please Enter Output Path/File",
                "txtSDestination? ", ": Please Enter Input File", "txtSSource? ", "Warning: The selected eCert cannot be found",
                ": Please Enter Input Image File", "Error: Invalid image file." }, seen.Take(9));
            // The tenth and last line: a PNG given as the source fails when the file is processed,
            // naming that file.
            Assert.StartsWith("Error: Error on file: " + _files.Png + "\r\n", seen[9]);
            Assert.Equal(10, seen.Length);
        }
    }
}
