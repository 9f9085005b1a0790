/*
 * Tests MimeTor's Gtk# windows and dialogs, its signer, link handler and installer against a
 * throwaway home folder with ready-made PDFs and certificates. The static constructor builds that
 * folder and starts one background Gtk thread; each test pushes its Gtk work onto it through OnGtk
 * and blocks until it finishes, getting back whatever failed there. While that work turns the main
 * loop, a 100 ms timer calls Answer, which responds to the open dialogs and records message-box
 * texts in Messages, so tests compare Messages after each action and clear it afterwards. External
 * tools such as openssl, certmgr, mono and timeout go through Exec, whose text ends with the exit
 * code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Gtk;
using GtkMimeTor;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using Action = System.Action;

namespace GtkMimeTor.Tests
{
    // MimeTor's modes run as processes, its windows in this process on one Gtk thread; a timer answers the modal
    // dialogs as a user would. HOME, the Mono certificate store and the working directory are a folder of the tests.
    public class MimeTorTests : IClassFixture<MimeTorTests.Cleanup>
    {
        /// <summary>
        /// The class fixture exists only so Home is removed once after all tests; a failed delete
        /// is ignored.
        /// </summary>
        public class Cleanup : IDisposable
        {
            public void Dispose()
            {
                try { Directory.Delete(Home, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// The folder the test assembly loaded from, which also holds MimeTor.exe and icono.png.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Unique per run; it becomes HOME and the working directory.
        /// </summary>
        static readonly string Home = Path.Combine(Path.GetTempPath(), "mimetor-" + Guid.NewGuid().ToString("N"));
        static readonly string Pdf = Path.Combine(Home, "doc.pdf");
        /// <summary>
        /// Holds two PDFs for the batch mode.
        /// </summary>
        static readonly string Batch = Path.Combine(Home, "lote");
        /// <summary>
        /// Work for the Gtk thread; only that thread takes items, in the order added.
        /// </summary>
        static readonly BlockingCollection<Action> GtkQueue = new BlockingCollection<Action>();
        /// <summary>
        /// Message-box texts in the order Answer saw them; filled on the Gtk thread, where the
        /// tests also read it.
        /// </summary>
        static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Certificate dialogs whose browse button Answer has already clicked; the timer meets the
        /// same open dialog every 100 ms and must click only once.
        /// </summary>
        static readonly HashSet<Widget> Clicked = new HashSet<Widget>();

        static MimeTorTests()
        {
            // Creating Batch creates Home too.
            Directory.CreateDirectory(Batch);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            // In-memory GSettings, so no settings reach disk.
            Environment.SetEnvironmentVariable("GSETTINGS_BACKEND", "memory");
            // The relative files written below and openssl's outputs land in Home.
            Environment.CurrentDirectory = Home;
            foreach (var pdf in new[] { Pdf, Path.Combine(Batch, "a.pdf"), Path.Combine(Batch, "b.pdf") })
            {
                var doc = new Document(PageSize.A4);
                PdfWriter.GetInstance(doc, new FileStream(pdf, FileMode.Create));
                doc.Open();
                doc.Add(new Paragraph("MimeTor"));
                doc.Close();
            }
            // Ana may sign; Luis's certificate has expired; Pablo's lacks the non-repudiation key usage.
            File.WriteAllText("ca.cnf", "[ca]\ndefault_ca=d\n[d]\ndatabase=index\nserial=serial\nnew_certs_dir=.\ndefault_md=sha256\npolicy=p\n"
                + "x509_extensions=e\n[p]\ncommonName=supplied\n[e]\nkeyUsage=critical,digitalSignature,nonRepudiation\n");
            // openssl ca needs its index database and serial file to exist; with the config just
            // written, policy p needs only a commonName and extension e gives digitalSignature and
            // nonRepudiation.
            File.WriteAllText("index", "");
            File.WriteAllText("serial", "01\n");
            foreach (var name in new[] { "ana", "pablo", "luis" })
                NewKey(name + ".key");
            // Self-signed with both key usages, the one certificate fit to sign.
            Setup("openssl", "req -x509 -key ana.key -out ana.crt -days 30 -subj /CN=Ana -addext keyUsage=critical,digitalSignature,nonRepudiation");
            // Same, but without nonRepudiation.
            Setup("openssl", "req -x509 -key pablo.key -out pablo.crt -days 30 -subj /CN=Pablo -addext keyUsage=critical,digitalSignature");
            // The third goes through a request and openssl ca so its validity window can be set,
            // here wholly in the past.
            Setup("openssl", "req -new -key luis.key -out luis.csr -subj /CN=Luis");
            Setup("openssl", "ca -batch -config ca.cnf -selfsign -keyfile luis.key -in luis.csr -out luis.crt -startdate 20200101000000Z -enddate 20210101000000Z");
            foreach (var name in new[] { "ana", "pablo", "luis" })
                Setup("openssl", $"pkcs12 -export -legacy -in {name}.crt -inkey {name}.key -out {name}.p12 -passout pass:secreto");
            // Gtk is initialised and driven on this one thread, which then runs queued work for
            // good. Answer fires only while a queued action turns the main loop, as a dialog's Run
            // or RunIteration does, and IsBackground keeps the thread from holding the process
            // open.
            new Thread(() =>
            {
                Application.Init();
                GLib.Timeout.Add(100, Answer);
                foreach (var action in GtkQueue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();
        }

        // Mono's key store loses a key whose CRT values are shorter than half the modulus: only keys without.
        static void NewKey(string file)
        {
            Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters key;
            do
            {
                Setup("openssl", "genrsa -out " + file + " 2048");
                using (var reader = File.OpenText(Path.Combine(Home, file)))
                    key = (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
            }
            while (!new[] { key.DP, key.DQ, key.QInv, key.P, key.Q }.All(v => v.BitLength > 1016) || key.Exponent.BitLength <= 2040);
        }

        static void Setup(string program, string arguments)
        {
            var output = Exec(program, arguments);
            // Exec ends its text with exit and the code, so this checks for a zero exit and
            // otherwise throws with the command and everything it printed.
            if (!output.EndsWith("exit 0"))
                throw new InvalidOperationException(program + " " + arguments + ": " + output);
        }

        static string Exec(string program, string arguments, string home = null, string dir = null)
        {
            // Both pipes are redirected; the child runs in Home unless dir is given.
            var psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir ?? Home };
            // With home, the child gets its own HOME and XDG folders; everything else it inherits,
            // including the variables set in the static constructor.
            if (home != null)
            {
                psi.EnvironmentVariables["HOME"] = home;
                psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
                psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            }
            using (var p = Process.Start(psi))
            {
                // Stderr is read in the background while stdout is read here, so a child that
                // fills either pipe cannot stall.
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // e.g. a command printing ok and a newline, exiting 0, gives ok, the newline, then
                // exit 0.
                return output + error.Result + "exit " + p.ExitCode;
            }
        }

        // Answers the open dialogs: message boxes are read and closed, the certificate list asks for a .p12, the
        // .p12 dialog gets Pablo's file and password, About is closed.
        static bool Answer()
        {
            // Only visible toplevels; hidden or destroyed dialogs are left alone.
            foreach (var window in Gtk.Window.ListToplevels().Where(w => w.Visible))
            {
                if (window is MessageDialog box)
                {
                    Messages.Add(box.Text);
                    // Each message box is answered Ok once its text is kept.
                    box.Respond(ResponseType.Ok);
                }
                else if (window is PfxDialog pfx)
                {
                    // Two ticks: the first selects the .p12, and a later one, once Filename
                    // reports it, types the password into the first entry of the extra widget and
                    // accepts.
                    if (pfx.Filename != Path.Combine(Home, "pablo.p12"))
                        pfx.SetFilename(Path.Combine(Home, "pablo.p12"));
                    else
                    {
                        All(pfx.ExtraWidget).OfType<Entry>().First().Text = "secreto";
                        pfx.Respond(ResponseType.Ok);
                    }
                }
                else if (window is CertisDialog certs && Clicked.Add(certs))
                    GLib.Idle.Add(() => { Find(certs, "...").Click(); return false; });
                else if (window is AboutDialog about)
                    about.Respond(ResponseType.Close);
            }
            // True keeps the timer running for the life of the Gtk thread.
            return true;
        }

        static void OnGtk(Action action)
        {
            // The exception is caught on the Gtk thread, which must keep running for later tests,
            // and handed back to the caller.
            Exception error = null;
            var done = new ManualResetEventSlim();
            GtkQueue.Add(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
                done.Set();
            });
            // Two minutes before the test gives up on the Gtk thread.
            Assert.True(done.Wait(120000), "the Gtk thread did not finish");
            if (error != null)
                throw new Exception("on the Gtk thread", error);
        }

        static IEnumerable<Widget> All(Widget widget)
        {
            // Pre-order, depth-first: the widget itself, then each child's subtree; only
            // containers are descended into.
            yield return widget;
            if (widget is Container container)
                foreach (var child in container.Children.SelectMany(All))
                    yield return child;
        }

        static Button Find(Widget window, string label)
        {
            // Matches the exact label; First throws when no button has it.
            return All(window).OfType<Button>().First(b => b.Label == label);
        }

        static string Link(string query)
        {
            // e.g. Link("a=b") gives mimetor:YT1i.
            return "mimetor:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(query));
        }

        [Fact]
        public void MainWindowPicksAP12AndSignsOneOrABatchUpToTheLicenceRefusal()
        {
            OnGtk(() =>
            {
                var form = new MainForm();
                Messages.Clear();
                // Answer clicks the list's browse button and feeds the .p12 dialog, so the window
                // ends up on the certificate that lacks nonRepudiation, shown with its expiry.
                Find(form, "Certificado...").Click();
                Assert.Contains(All(form).OfType<Label>(), l => l.Text.StartsWith("Pablo (vence "));

                // The first entry is the document path; it takes a single PDF, then a folder.
                var document = All(form).OfType<Entry>().First();
                document.Text = Pdf;
                Find(form, "Firmar").Click();
                document.Text = Batch;
                Find(form, "Firmar").Click();
                // Single file and batch both stop at the licence refusal, one message each.
                Assert.Equal(new[] { "Error firmando : The serial number is not valid.", "Error firmando : The serial number is not valid." }, Messages);
                // Batch mode creates the Firmados folder even though nothing was signed into it.
                Assert.True(Directory.Exists(Path.Combine(Batch, "Firmados")));
                Assert.Empty(Directory.GetFiles(Path.Combine(Batch, "Firmados")));
                // With nothing signed, saving and uploading stay disabled.
                Assert.False(Find(form, "Guardar").Sensitive);
                Assert.False(Find(form, "Subir").Sensitive);

                // Shared state is reset so later tests start clean.
                Messages.Clear();
                Clicked.Clear();
                document.Text = "";
                form.Destroy();
            });
        }

        [Fact]
        public void PreviewRunsThisProgramInDumpdfModeWhichStopsAtTheLicence()
        {
            // Deleted first, so the content checked at the end can only come from this run's
            // preview.
            File.Delete(Path.Combine(Home, "visor.key"));
            OnGtk(() =>
            {
                var form = new MainForm();
                Messages.Clear();
                All(form).OfType<Entry>().First().Text = Pdf;
                Find(form, "Vista previa").Click();
                // The preview fails as a whole, with one message naming the PDF.
                Assert.Equal(new[] { "No se pudo generar la vista previa de " + Pdf }, Messages);
                Messages.Clear();
                form.Destroy();
            });
            // The child has ended by the time the preview reads the pages.
            Assert.Equal("ABCDE", File.ReadAllText(Path.Combine(Home, "visor.key")));
        }

        [Fact]
        public void CertificateListOffersValidSigningCertificatesAndNeverTakesAnExpiredOne()
        {
            // All three .p12 files go into the My store under the test HOME.
            foreach (var name in new[] { "ana", "pablo", "luis" })
                Setup("certmgr", $"-add -c -p secreto My {name}.p12");
            OnGtk(() =>
            {
                var dialog = new CertisDialog(null);
                var tree = All(dialog).OfType<TreeView>().First();
                var rows = new Dictionary<string, TreeIter>();
                // Column 0 holds markup; the text between the first > and the next < is the name,
                // e.g. <b>X</b> and more gives X; a later row with the same name would replace an
                // earlier one.
                tree.Model.Foreach((model, path, iter) => { rows[((string)model.GetValue(iter, 0)).Split('>')[1].Split('<')[0]] = iter; return false; });
                // Only two rows: the certificate without nonRepudiation is not offered, while the
                // expired one is.
                Assert.Equal(new[] { "Ana", "Luis" }, rows.Keys.OrderBy(k => k));
                // Column 1 is true for the usable certificate and false for the expired one.
                Assert.True((bool)tree.Model.GetValue(rows["Ana"], 1));
                Assert.False((bool)tree.Model.GetValue(rows["Luis"], 1));
                // Accept stays enabled with the list shown.
                Assert.True(Find(dialog, "Aceptar").Sensitive);

                tree.Selection.SelectIter(rows["Ana"]);
                // Selecting the valid row exposes its certificate.
                Assert.Equal("Ana", dialog.X509Cert2.GetNameInfo(X509NameType.SimpleName, false));
                tree.Selection.SelectIter(rows["Luis"]);
                // Selecting the expired row yields no certificate, and the selection is dropped.
                Assert.Null(dialog.X509Cert2);
                Assert.Equal(0, tree.Selection.CountSelectedRows());
                // Respond closes the dialog; clearing Clicked drops any reference Answer kept to
                // it.
                dialog.Respond(ResponseType.Ok);
                Clicked.Clear();
            });
        }

        [Fact]
        public void LinkShowsItsFirstAndThirdParameters()
        {
            OnGtk(() =>
            {
                Messages.Clear();
                // Runs the program's entry point in this process as a link launch; since this runs
                // on the Gtk thread, Answer closes the message boxes it shows.
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { Link("arg1=" + Pdf + "&arg2=x&arg3=Doy V.B.") } });
                // arg1 and arg3 are shown, in that order; arg2 is not.
                Assert.Equal(new[] { Pdf, "Doy V.B." }, Messages);
                Messages.Clear();
            });
        }

        [Fact]
        public void InstallerRunAsInstalarRegistersTheLinkHandlerAndTheCopyHandlesLinks()
        {
            // A separate user home with a Desktop folder; home is its path.
            var home = Directory.CreateDirectory(Path.Combine(Home, "user", "Desktop")).Parent.FullName;
            var dir = Directory.CreateDirectory(Path.Combine(Home, "setup")).FullName;
            // The program, copied under the name Instalar next to its icon, runs as the installer.
            File.Copy(Path.Combine(Bin, "MimeTor.exe"), Path.Combine(dir, "Instalar"), true);
            File.Copy(Path.Combine(Bin, "icono.png"), Path.Combine(dir, "icono.png"), true);
            // Runs with HOME set to the new home and the setup folder as working directory.
            var output = Exec("mono", "Instalar", home, dir);
            Assert.Contains("MimeTor v.1.0 [Gtk#] fue Instalado\n", output);
            Assert.EndsWith("exit 0", output);
            foreach (var entry in new[] { "Desktop", ".local/share/applications" })
            {
                var text = File.ReadAllText(Path.Combine(home, entry, "mimetor.desktop"));
                // Both entries point at the installed copy inside home/MimeTor, with lines ending
                // \r\n, and claim the mimetor scheme.
                Assert.Contains($"Exec={home}/MimeTor/MimeTor %u\r\nMimeType=x-scheme-handler/mimetor;", text);
            }
            // The icon is copied byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "icono.png")), File.ReadAllBytes(Path.Combine(home, "MimeTor", "icono.png")));
            // The scheme is made the default handler in the user's mimeapps.list.
            Assert.Contains("x-scheme-handler/mimetor=mimetor.desktop", File.ReadAllText(Path.Combine(home, ".config", "mimeapps.list")));

            // The installed copy stands alone, without its libraries beside it: it shows a link's first message box
            // until a timeout ends it.
            output = Exec("timeout", $"10 mono \"{home}/MimeTor/MimeTor\" {Link("arg1=a&arg3=b")}", home, home);
            // With nothing in that process to answer its dialog, the copy must still be running
            // after 10 s: timeout then kills it and exits 124, and no exception text may appear.
            Assert.DoesNotContain("Exception", output);
            Assert.EndsWith("exit 124", output);
        }

        [Fact]
        public void WaitDialogClosesItselfAndAboutClosesOnCerrar()
        {
            OnGtk(() =>
            {
                var wait = new WaitDialog(null);
                Assert.True(wait.Visible);
                // Turns the main loop for 4 s; the wait dialog must hide itself within that time.
                var end = DateTime.Now.AddSeconds(4);
                while (DateTime.Now < end)
                    Application.RunIteration(false);
                Assert.False(wait.Visible);

                var about = new AboutDialog(null);
                var label = All(about).OfType<Label>().Single(l => l.Text.Contains("MimeTor"));
                Assert.Contains("Desarrollado en OTI", label.Text);
                // Run returns Close because Answer responds to the About dialog during Run's loop.
                Assert.Equal((int)ResponseType.Close, about.Run());
                Assert.False(about.Visible);
                // Closed, its label blinks no more.
                label.Visible = true;
                end = DateTime.Now.AddSeconds(3);
                // Turns the loop for up to 3 s, stopping early if anything hides the label again.
                while (DateTime.Now < end && label.Visible)
                    Application.RunIteration(false);
                Assert.True(label.Visible);
            });
        }

        static string FreeUrl()
        {
            // Port 0 lets the system choose a free loopback port; the listener is stopped at once
            // and only the URL is kept.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            return url;
        }

        [Fact]
        public void SignReadsThePdfAndStampFromHttpUrlsAndNamesAStampItDoesNotHold()
        {
            var url = FreeUrl();
            // The stamp served is the program's own icon, copied into Home.
            File.Copy(Path.Combine(Bin, "icono.png"), Path.Combine(Home, "sello.png"), true);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var asked = new List<string>();
                // Serves each request with the file at Home plus the request path, recording the
                // paths in order.
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        asked.Add(context.Request.Url.AbsolutePath);
                        var data = File.ReadAllBytes(Home + context.Request.Url.AbsolutePath);
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
                // The certificate without nonRepudiation, loaded from its file.
                var pablo = new X509Certificate2(Path.Combine(Home, "pablo.p12"), "secreto");
                OnGtk(() =>
                {
                    Messages.Clear();
                    // Signing returns null after the licence refusal, having fetched the PDF and
                    // then the stamp, each once, over HTTP.
                    Assert.Null(new LxSigner().SignPDF(url + "doc.pdf", pablo, true, 10, 10, 0, url + "sello.png", "Doy V.B.", "Jefe"));
                    Assert.Equal(new[] { "/doc.pdf", "/sello.png" }, asked);
                    Assert.Equal(new[] { "Error firmando : The serial number is not valid." }, Messages);
                    // A stamp file that does not exist throws FileNotFoundException with a message
                    // naming it.
                    var missing = Assert.Throws<FileNotFoundException>(() => new LxSigner().SignPDF(Pdf, pablo, true, 10, 10, 1, "nada.png", "", ""));
                    Assert.Equal("Recurso no encontrado: nada.png", missing.Message);
                    Messages.Clear();
                });
            }
        }

        [Fact]
        public void SavesTheSignedCopyBesideTheSourceAndUploadsItAsTheFileField()
        {
            var signer = new LxSigner();
            // With true, the copy goes beside the source with [FU] before the extension: doc.pdf
            // becomes doc[FU].pdf, holding exactly the bytes given.
            Assert.Equal(Path.Combine(Home, "doc[FU].pdf"), signer.SavePDF(Pdf, new byte[] { 1, 2, 3 }, true));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Home, "doc[FU].pdf")));
            // Empty bytes are refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => signer.SavePDF(Pdf, new byte[0], false));

            // Subir on a window that holds signed bytes: the click returns before the server answers, and the answer
            // is shown once it comes.
            var url = FreeUrl() + "subir/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var clicked = new ManualResetEventSlim();
                HttpListenerRequest request = null;
                string body = null;
                // Serves one request only: the reply waits on clicked, so the 201 arrives only
                // after Click has returned; the wait gives up after 10 s.
                new Thread(() =>
                {
                    var context = listener.GetContext();
                    request = context.Request;
                    body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    clicked.Wait(10000);
                    context.Response.StatusCode = 201;
                    context.Response.Close();
                }) { IsBackground = true }.Start();
                OnGtk(() =>
                {
                    var form = new MainForm();
                    Messages.Clear();
                    // Signed bytes are put straight into the private signedPdf field, since
                    // signing itself stops at the licence.
                    typeof(MainForm).GetField("signedPdf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, Encoding.ASCII.GetBytes("%PDF-signed"));
                    All(form).OfType<Entry>().First().Text = Path.Combine(Home, "subida.pdf");
                    // The upload URL entry is found by its tooltip.
                    All(form).OfType<Entry>().Single(e => e.TooltipText == "URL de subida").Text = url;
                    // Subir is enabled by hand; it starts disabled, as the first test shows.
                    Find(form, "Subir").Sensitive = true;
                    Find(form, "Subir").Click();
                    clicked.Set();
                    var end = DateTime.Now.AddSeconds(30);
                    // Turns the main loop for up to 30 s until the response message appears.
                    while (Messages.Count == 0 && DateTime.Now < end)
                        Application.RunIteration(false);
                    Assert.Equal(new[] { "Respuesta: 201 Created" }, Messages);
                    Messages.Clear();
                    form.Destroy();
                });
                Assert.Equal("POST", request.HttpMethod);
                // Multipart body: the part is named file with the entry's file name, and the bytes
                // sit between the blank line and the closing CRLF.
                Assert.Contains("name=file; filename=subida.pdf", body);
                Assert.Contains("\r\n\r\n%PDF-signed\r\n", body);
            }
            // No temporary copy named after the upload is left in the temp folder.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "subida.pdf")));
        }
    }
}
