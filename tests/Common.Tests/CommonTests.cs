using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    // Common and SendEmail.exe as the printer runs them: ZENVIRENPrinter.ini and newemail.xml beside Common.dll (this
    // folder); the Outlook stand-in's mails under $TMPDIR/Outlook and the user's certificates under $XDG_CONFIG_HOME,
    // both set here for this process and its children.
    public class CommonTests : IClassFixture<CommonTests.Cleanup>
    {
        public class Cleanup : IDisposable
        {
            public void Dispose()
            {
                Directory.Delete(Dir, true);
            }
        }

        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Ini = Path.Combine(Bin, "ZENVIRENPrinter.ini");
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "common-" + Guid.NewGuid().ToString("N"));
        static readonly string Outbox = Path.Combine(Dir, "Outlook");
        readonly string _pdf = Path.Combine(Dir, "doc.pdf");

        static CommonTests()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("TMPDIR", Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            foreach (var (name, serial) in new[] { ("Dana", "0x1A2B3C4D5E"), ("Eli", "0x77") })
            {
                Exec("openssl", $"req -x509 -newkey rsa:2048 -nodes -subj /CN={name} -days 2 -set_serial {serial} -outform DER -keyout {name}.key -out {name}.cer");
                Exec("certmgr", $"-add -c My {name}.cer");
            }
        }

        public CommonTests()
        {
            File.Delete(Ini);
            if (Directory.Exists(Outbox))
                Directory.Delete(Outbox, true);
            SignUtility.DeleteCurCert();
            using (var file = new FileStream(_pdf, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                PdfWriter.GetInstance(doc, file);
                doc.Open();
                doc.Add(new Paragraph("page 1"));
                doc.NewPage();
                doc.Add(new Paragraph("page 2"));
                doc.Close();
            }
        }

        static (int code, string output) Exec(string program, string arguments)
        {
            var psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        static MimeMessage OnlyMail(string folder)
        {
            return MimeMessage.Load(Directory.GetFiles(folder, "*.eml").Single());
        }

        [Fact]
        public void SendEmailMailsTheDocumentWithTheIniSubjectAndBody()
        {
            var extra = Path.Combine(Dir, "terms.txt");
            File.WriteAllText(extra, "terms");
            var config = new Configure(Ini);
            config._Subject = "Signed: contract";
            config._BodyType = 0;
            config._Body = "Hello,\\r\\nsigned.";
            config._Attachment = extra;

            Assert.True(EmailUtility.SendEmail(_pdf));

            var mail = OnlyMail(Outbox);
            Assert.Equal("Signed: contract", mail.Subject);
            Assert.Equal(MessageImportance.High, mail.Importance);
            Assert.Equal(new[] { "Hello,", "signed." }, mail.TextBody.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(new[] { "doc.pdf", "terms.txt" }, mail.Attachments.Select(a => a.ContentDisposition.FileName));
        }

        [Fact]
        public void OutlookSignatureIsReadAndAddedToTheHtmlBody()
        {
            var signatures = Path.Combine(Dir, "Microsoft", "Signatures");
            Directory.CreateDirectory(signatures);
            File.WriteAllText(Path.Combine(signatures, "Work.htm"), "<p>Dana</p><img src=\"Work_files/logo.png\">");
            var html = Path.Combine(Dir, "body.html");
            File.WriteAllText(html, "<p>Signed document attached</p>");
            var config = new Configure(Ini);
            config._BodyType = 1;
            config._HtmlPath = html;
            config._Signature = 1;

            var signature = EmailUtility.ReadSignature();
            Assert.True(EmailUtility.SendEmail(_pdf));
            Directory.Delete(signatures, true);

            Assert.Equal("<p>Dana</p><img src=\"" + Dir + "\\Microsoft\\Signatures/Work_files/logo.png\">", signature);
            Assert.Equal("<p>Signed document attached</p>" + signature, OnlyMail(Outbox).HtmlBody.TrimEnd());
        }

        // SendEmail.exe in a network and mount namespace of its own, where smtp.gmail.com is this machine and the SMTP
        // stand-in listens on port 587 with a certificate that Mono trusts through $XDG_CONFIG_HOME.
        [Theory]
        [InlineData("PIDPrinter", "callcenter@vendor-a.example SMTP_PASSWORD_PLACEHOLDER", "license-inbox@mail.example")]
        [InlineData("TORDALOR", "callcenter@vendor-b.example SMTP_PASSWORD_PLACEHOLDER", "me@customer.example")]
        [InlineData("PIDPrinter", "callcenter@vendor-a.example other", null)]
        public void LicenceMailBySmtp(string product, string account, string recipient)
        {
            var data = Path.Combine(Dir, "smtp");
            if (!Directory.Exists(data))
            {
                Directory.CreateDirectory(data);
                File.WriteAllText(Path.Combine(data, "hosts"), "127.0.0.1 localhost smtp.gmail.com\n");
                Exec("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout smtp/smtp.key -out smtp/smtp.crt -days 2 -subj /CN=smtp.gmail.com -addext subjectAltName=DNS:smtp.gmail.com");
                Exec("openssl", "pkcs12 -export -legacy -inkey smtp/smtp.key -in smtp/smtp.crt -passout pass: -out smtp/smtp.pfx");
                Exec("cert-sync", "--user smtp/smtp.crt");
            }
            File.WriteAllText(Path.Combine(data, "users.txt"), account + "\n");
            var msg = new EmailMsg { EmailType = "0", LicenseEmail = "me@customer.example", Name = "Dana", Company = "Acme", IsSMTP = true, Body = "KEY-88", ProdName = product };
            using (var writer = new StreamWriter(Path.Combine(Bin, "newemail.xml")))
                new XmlSerializer(typeof(EmailMsg)).Serialize(writer, msg);
            var script = $"ip link set lo up; mount --bind '{data}/hosts' /etc/hosts; mono '{Path.Combine(Bin, "SmtpServer.exe")}' 587 '{data}' & s=$!; "
                + "for i in $(seq 100); do (: </dev/tcp/127.0.0.1/587) 2>/dev/null && break; sleep 0.1; done; "
                + $"mono '{Path.Combine(Bin, "SendEmail.exe")}'; r=$?; kill $s; exit $r";

            var (code, output) = Exec("unshare", "-n -m bash -c \"" + script + "\"");

            if (recipient == null)
            {
                Assert.Equal(255, code);
                Assert.Contains("Failed to send email : ", output);
                Assert.False(Directory.Exists(Path.Combine(data, "mail")));
                return;
            }
            Assert.Equal(0, code);
            var mail = OnlyMail(Path.Combine(data, "mail"));
            Directory.Delete(Path.Combine(data, "mail"), true);
            Assert.Equal("me@customer.example", mail.From.Mailboxes.Single().Address);
            Assert.Equal(recipient, mail.To.Mailboxes.Single().Address);
            Assert.Equal("רישיון חדש ל" + product + " - Dana Acme", mail.Subject);
            Assert.Equal("KEY-88", mail.HtmlBody.TrimEnd());
        }

        [Fact]
        public void SendEmailWithoutItsXmlFails()
        {
            File.Delete(Path.Combine(Bin, "newemail.xml"));
            var (code, output) = Exec("mono", "\"" + Path.Combine(Bin, "SendEmail.exe") + "\"");
            Assert.Equal(255, code);
            Assert.Contains("newemail.xml", output);
        }

        [Fact]
        public void ConfigureWritesEachKeyAtOnceAndKeepsTheOthers()
        {
            var config = new Configure(Ini);
            config._SignType = 4;
            config._Body = "a=b; #c\\r\\nשלום";
            config._PIN = "x";
            // As the wrong-PIN handler does, on an instance of its own.
            new Configure(Ini)._PIN = "";
            config._SLPort = "8443";

            var again = new Configure(Ini);
            Assert.Equal(4, again._SignType);
            Assert.Equal("a=b; #c\\r\\nשלום", again._Body);
            Assert.Equal("", again._PIN);
            Assert.Equal("8443", again._SLPort);
        }

        [Fact]
        public void CryptUtilityTextFitsTheCardListAndNeedsItsKey()
        {
            var text = "פין,|x";
            var crypted = CryptUtility.Encrypt(text, "CRYPT_KEY_PLACEHOLDER");
            Assert.DoesNotContain(",", crypted);
            Assert.DoesNotContain("|", crypted);
            Assert.Equal(text, CryptUtility.Decrypt(crypted, "CRYPT_KEY_PLACEHOLDER"));
            string other;
            try { other = CryptUtility.Decrypt(crypted, "tordalor"); }
            catch (CryptographicException) { other = null; }
            Assert.NotEqual(text, other);
            Assert.Equal("", CryptUtility.Decrypt("", "tordalor"));
        }

        [Theory]
        [InlineData("-1", new[] { 2 })]
        [InlineData("0", new[] { 1, 2 })]
        [InlineData("1", new[] { 1 })]
        public void ImageOnlyStampsFromTheTopLeftOfItsPages(string page, int[] stamped)
        {
            var image = Path.Combine(Dir, "stamp.png");
            using (var bitmap = new System.Drawing.Bitmap(60, 20))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            var config = new Configure(Ini);
            config._SignType = 3;
            config._IOLeft = 100;
            config._IOTop = 100;
            config._IOWidth = 150;
            config._IOHeight = 50;
            config._IOPage = page;
            config._IOImagePath = image;
            config._OffsetHorizontal = 20;
            config._OffsetVertical = 10;
            string err = "";

            Assert.True(SignUtility.Sign(_pdf, ref err, 2));

            var reader = new PdfReader(File.ReadAllBytes(_pdf));
            for (int i = 1; i <= 2; i++)
                Assert.Equal(stamped.Contains(i), Encoding.ASCII.GetString(reader.GetPageContent(i)).Contains("150 0 0 50 120 682 cm"));
        }

        [Fact]
        public void CurrentCertificateStaysUntilDeleted()
        {
            Assert.Equal("77", SignUtility.GetSerialNumber("0000001234", "Eli"));
            Assert.Equal("77", SignUtility.GetSerialNumber("0000001234", "Dana"));
            SignUtility.DeleteCurCert();
            Assert.Equal("1A2B3C4D5E", SignUtility.GetSerialNumber("0000001234", "Dana"));
            SignUtility.DeleteCurCert();
            Assert.Equal("", SignUtility.GetSerialNumber("0000001234", "Nobody"));
        }
    }
}
