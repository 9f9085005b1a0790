/*
 * Tests the TorvaRia.exe signer under Mono on a two-page PDF made with iTextSharp. A self-signed
 * certificate with serial 1A2B3C4D5E is made by openssl and added by certmgr to the My store of a
 * per-test folder. Exec runs every tool in that folder with XDG_CONFIG_HOME pointing at it, so
 * certmgr and TorvaRia.exe share that store. Each test checks that signing ends in a given
 * failure, with exit code 255 and a given message.
 */
using System;
using System.Diagnostics;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace TorvaRia.Tests
{
    // Runs TorvaRia.exe on a PDF made here, with a certificate put in a user store of its own (certmgr, XDG_CONFIG_HOME).
    public class TorvaRiaTests : IDisposable
    {
        /// <summary>
        /// TorvaRia.exe and its log file sit in the test output folder.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "torvaria-" + Guid.NewGuid().ToString("N"));
        readonly string _pdf;

        public TorvaRiaTests()
        {
            Directory.CreateDirectory(_dir);
            _pdf = Path.Combine(_dir, "doc.pdf");
            var doc = new Document(PageSize.A4);
            PdfWriter.GetInstance(doc, new FileStream(_pdf, FileMode.Create));
            doc.Open();
            doc.Add(new Paragraph("page 1"));
            doc.NewPage();
            doc.Add(new Paragraph("page 2"));
            doc.Close();
            // The relative names key.pem and cert.cer land in _dir because Exec runs there; the
            // DER file is what certmgr is given.
            Exec("openssl", "req -x509 -newkey rsa:2048 -nodes -subj /CN=Torva -days 2 -set_serial 0x1A2B3C4D5E -outform DER -keyout key.pem -out cert.cer");
            Exec("certmgr", "-add -c My cert.cer");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        (int code, string output) Exec(string program, string arguments)
        {
            var psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = _dir };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = _dir;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                // Standard error is drained and thrown away, so only standard output is compared.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        (int code, string output) Run(params string[] args)
        {
            // Every argument is quoted and then joined, so the path and the empty argument stay
            // separate arguments.
            return Exec("mono", "\"" + Path.Combine(Bin, "TorvaRia.exe") + "\" \"" + string.Join("\" \"", args) + "\"");
        }

        // pdf, serial, PIN, visible, left, top, width, height, relative, rtl, page, reason, location, contact, by, date, image, view, timeout
        (int code, string output) Sign(string serial = "1A2B3C4D5E", string relative = "0", string top = "100")
        {
            // A visible signature at left 100 and the given top, 150 by 50, on page -1, with no
            // image and a 30000 timeout; only serial, relative and top vary.
            return Run(_pdf, serial, "pin-4321", "1", "100", top, "150", "50", relative, "0", "-1", "Approval", "Tel Aviv", "a@b.c", "Signer", "1", "", "1", "30000");
        }

        [Fact]
        public void SignWithStoreCertificateEndsAtLicenceRefusal()
        {
            var before = File.ReadAllBytes(_pdf);
            var (code, output) = Sign();
            Assert.Equal(255, code);
            Assert.Equal("Sign Failed with error : The serial number is not valid.", output.Trim());
            // A failed signing leaves the PDF byte for byte as it was.
            Assert.Equal(before, File.ReadAllBytes(_pdf));
            var log = File.ReadAllText(Path.Combine(Bin, "TorvaRia.log"));
            // The log line starts with path, serial, visible flag, left and top, and the PIN must
            // not appear in it.
            Assert.Contains(_pdf + ",1A2B3C4D5E,1,100,100,", log);
            Assert.DoesNotContain("pin-4321", log);
        }

        [Fact]
        public void RelativeModeEndsAtDebenuRefusal()
        {
            var (code, output) = Sign(relative: "1");
            Assert.Equal(255, code);
            // Relative placement fails at an earlier step, with two lines of output.
            Assert.Equal("Wrong debenu unlock key\nFailed to sign", output.Trim());
        }

        [Fact]
        public void SerialNotInStoreLeavesNoCertificate()
        {
            // No certificate in the store has serial 99.
            var (code, output) = Sign(serial: "99");
            Assert.Equal(255, code);
            Assert.Equal("Sign Failed with error : The digital signature certificate is not set.", output.Trim());
        }

        [Fact]
        public void ABadArgumentEndsInItsOwnError()
        {
            // A top that is not a number fails in number parsing.
            var (code, output) = Sign(top: "x");
            Assert.Equal(255, code);
            Assert.Equal("Sign Failed with error : Input string was not in a correct format.", output.Trim());
        }
    }
}
