/*
 * Builds a temporary data folder with openssl-made CA, CRL, user keys and PFX files, a JSON config
 * and a PNG stamp, then launches two server processes over it with mono and hands their URLs to
 * the tests. Tests call Pdf to make input documents, Exec to run command-line tools in the folder,
 * and Verify to check signatures with pdfsig and read the last CMS with iTextSharp and
 * BouncyCastle. Dispose kills every process still in the server list and deletes the folder, so
 * StopUrl2 removes the node it kills to keep Dispose from killing it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;
using Xunit;

namespace comevvirioprosignerapi.Tests
{
    // The stand-in signing server on a free loopback port, over a data folder made here: a test CA, alice (PFX, policy 3:
    // chain) and carol (her certificate names a CRL, policy 13: CRL), API keys app1 (gzip) and app2 (none). A second node
    // (Url2) shares the data folder, as a cluster's nodes share their tokens.
    public class ProSignerFixture : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR4nGP4z8AARwzIHABvqgf5gNwAKAAAAABJRU5ErkJggg==";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "prosigner-" + Guid.NewGuid().ToString("N"));
        public readonly string Url, Url2;
        /// <summary>
        /// A port found free and then released with no server started on it, so requests to it are
        /// expected to fail to connect.
        /// </summary>
        public readonly string DownUrl = "http://127.0.0.1:" + FreePort();
        readonly List<Process> _servers = new List<Process>();

        public ProSignerFixture()
        {
            Directory.CreateDirectory(Dir);
            // openssl ca needs the database and crlnumber files written next to produce a CRL, and
            // the ext section puts the file URI of ca.crl into a certificate's CRL distribution
            // points.
            File.WriteAllText(Path.Combine(Dir, "ca.cnf"), "[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\ncrlnumber=crlnumber\ndefault_md=sha256\ndefault_crl_days=2\n[ext]\ncrlDistributionPoints=URI:" + new Uri(Path.Combine(Dir, "ca.crl")) + "\n");
            File.WriteAllText(Path.Combine(Dir, "index.txt"), "");
            File.WriteAllText(Path.Combine(Dir, "crlnumber"), "01\n");
            Exec("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 2 -subj /CN=TestCA");
            // The CRL comes out as PEM first and is converted to DER at ca.crl, the path the ext
            // section names.
            Exec("openssl", "ca -config ca.cnf -gencrl -keyfile ca.key -cert ca.crt -out ca.pem");
            Exec("openssl", "crl -in ca.pem -outform DER -out ca.crl");
            foreach (var user in new[] { "alice", "carol" })
            {
                Exec("openssl", $"req -newkey rsa:2048 -nodes -keyout {user}.key -out {user}.csr -subj /CN={user}");
                // -CAcreateserial makes the serial file on the first user's run, and the second
                // user reuses it; only carol gets the ext extensions.
                Exec("openssl", $"x509 -req -in {user}.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out {user}.crt -days 2" + (user == "carol" ? " -extfile ca.cnf -extensions ext" : ""));
                // -certfile adds the CA certificate to the PFX, so the bundle holds two
                // certificates; the export password matches each user's pin in the JSON.
                Exec("openssl", $"pkcs12 -export -inkey {user}.key -in {user}.crt -certfile ca.crt -passout pass:1234 -out {user}.pfx");
            }
            File.WriteAllText(Path.Combine(Dir, "prosigner.json"), @"{ ""apis"": [ { ""apiid"": ""app1"", ""apikey"": ""k3y"", ""usecompression"": true },
                { ""apiid"": ""app2"", ""apikey"": ""k3y"", ""usecompression"": false } ],
              ""users"": [ { ""cuid"": ""alice"", ""pin"": ""1234"", ""pfx"": ""alice.pfx"", ""layout"": { ""XCordinate"": 50, ""YCordinate"": 60,
                ""Width"": 200, ""Height"": 60, ""Sigpage"": ""last"", ""Reason"": ""Approval"", ""MaxSigCount"": 2, ""PolicyId"": 3 } },
                { ""cuid"": ""carol"", ""pin"": ""1234"", ""pfx"": ""carol.pfx"", ""layout"": { ""Width"": 90, ""Height"": 30, ""PolicyId"": 13 } } ] }");
            File.WriteAllBytes(Path.Combine(Dir, "stamp.png"), Convert.FromBase64String(Png));
            // Both nodes share Dir, and this start order puts Url2's process at index 1, which
            // StopUrl2 relies on.
            Url = Start();
            Url2 = Start();
        }

        /// <summary>
        /// Starts a node on the data folder, on the given port or a free one.
        /// </summary>
        public string Start(int port = 0)
        {
            // Port 0 or less means pick one with FreePort.
            port = port > 0 ? port : FreePort();
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "ProSignerServer.exe")}\" {port} \"{Dir}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, taken as the sign that it is
            // listening; the line itself is ignored.
            server.StandardOutput.ReadLine();
            _servers.Add(server);
            return "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            _servers.ForEach(s => s.Kill());
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Stops the node of Url2.
        /// </summary>
        public void StopUrl2()
        {
            // Valid only while Url2's node is still in the list; later Start calls append after
            // it.
            _servers[1].Kill();
            _servers[1].WaitForExit();
            _servers.RemoveAt(1);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose; stopping releases the port, so another process
            // could take it before the server binds.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public (int code, string output) Exec(string program, string arguments, string directory = null)
        {
            var psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = directory ?? Dir };
            // Set for every child process, openssl and pdfsig included.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // Only stdout is returned; stderr is drained and discarded.
                var output = p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>
        /// A new two-page A4 PDF in the data folder, with an empty text field "name" when asked.
        /// </summary>
        public string Pdf(bool textField = false)
        {
            // Named uniquely inside Dir, so Dispose deletes it with the folder.
            var path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".pdf");
            var doc = new Document(PageSize.A4);
            using (var file = new FileStream(path, FileMode.Create))
            {
                var writer = PdfWriter.GetInstance(doc, file);
                doc.Open();
                if (textField)
                    writer.AddAnnotation(new TextField(writer, new Rectangle(50, 50, 200, 70), "name").GetTextField());
                doc.Add(new Paragraph("page 1"));
                // Two pages let tests see which page a signature lands on; A4 is 842 points tall,
                // the height the tests subtract from.
                doc.NewPage();
                doc.Add(new Paragraph("page 2"));
                doc.Close();
            }
            return path;
        }

        /// <summary>
        /// Checks every signature of the PDF (pdfsig: the byte range's digest and the signer's RSA signature, strictly)
        /// and returns the CMS of the last one.
        /// </summary>
        public CmsSignedData Verify(byte[] pdf, params string[] fields)
        {
            var path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, pdf);
            var output = Exec("pdfsig", "\"" + path + "\"").output;
            // Counts valid-signature lines in pdfsig output, so every expected signature must
            // verify and no extra one may.
            Assert.Equal(fields.Length, output.Split('\n').Count(l => l.Contains("Signature Validation: Signature is Valid.")));
            var acroFields = new PdfReader(pdf).AcroFields;
            // The names must match the expected ones in count and order.
            Assert.Equal(fields, acroFields.GetSignatureNames());
            // The Contents entry of the last signature's dictionary holds the CMS bytes.
            return new CmsSignedData(acroFields.GetSignatureDictionary(fields.Last()).GetAsString(PdfName.Contents).GetOriginalBytes());
        }
    }
}
