using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using dalbeLix.Forms;
using iTextSharp.text.pdf;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dalbeLix.Tests
{
    public class HubTests : IClassFixture<HubFixture>
    {
        const string Alice = "11", Bob = "22", Carol = "33";
        readonly HubFixture _hub;

        public HubTests(HubFixture hub)
        {
            _hub = hub;
        }

        [Fact]
        public void ProbesAnswerAndCorsHeadersAreAdded()
        {
            Assert.Equal("\"1\"", _hub.Client.PostAsync("Info/GetInfoCert", new StringContent("")).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("\"3333333333333333\"", _hub.Client.GetStringAsync("SignHash/Version").Result);
            var preflight = new HttpRequestMessage(HttpMethod.Options, "HubClient/SignHash");
            preflight.Headers.Add("Origin", "http://bank.example");
            preflight.Headers.Add("Access-Control-Request-Method", "POST");
            preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
            HttpResponseMessage response = _hub.Client.SendAsync(preflight).Result;
            Assert.Equal("http://bank.example", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("content-type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
            var post = new HttpRequestMessage(HttpMethod.Post, "HubClient/GetCert") { Content = new StringContent("") };
            post.Headers.Add("Origin", "http://bank.example");
            Assert.Equal("http://bank.example", _hub.Client.SendAsync(post).Result.Headers.GetValues("Access-Control-Allow-Origin").Single());
            var other = new HttpRequestMessage(HttpMethod.Post, "HubClient/GetCert") { Content = new StringContent("") };
            other.Headers.Add("Origin", "http://other.example");
            Assert.False(_hub.Client.SendAsync(other).Result.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void GetCertListsTheUsersCertificatesWithPem()
        {
            JObject reply = _hub.Post("HubClient/GetCert", null);
            Assert.Equal(200, (int)reply["status"]);
            JToken alice = reply["data"].Single(c => (string)c["serinumber"] == Alice);
            Assert.Equal("CN=alice", (string)alice["subjectDN"]);
            string pem = (string)alice["pemCert"];
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", pem);
            Assert.Equal(_hub.Alice, new X509Certificate2(Convert.FromBase64String(pem.Split(new[] { "-----" }, StringSplitOptions.None)[2])));
            Assert.Equal(3, reply["data"].Count());
        }

        [Fact]
        public void SignHashSignsEachDigestWithTheCertificatesKey()
        {
            byte[][] digests = { SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("a")), SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("b")) };
            JObject reply = _hub.Post("HubClient/SignHash", new { serinumber = Alice, hash = digests.Select((d, i) => new { Ma = "m" + i, DLieuHash = Convert.ToBase64String(d) }) });
            Assert.Equal(200, (int)reply["status"]);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("m" + i, (string)reply["data"][i]["Ma"]);
                Assert.True(_hub.Alice.GetRSAPublicKey().VerifyHash(digests[i], Convert.FromBase64String((string)reply["data"][i]["CKy"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        [Fact]
        public void AnExpiredCertificateIsNotFound()
        {
            Assert.Equal(404, (int)_hub.Post("HubClient/SignHash", new { serinumber = Carol, hash = new object[0] })["status"]);
            Assert.Equal(301, (int)_hub.Post("HubClient/signpdf", new { serinumber = Carol, dataFile = Pdf() })["status"]);
            Assert.Equal(301, (int)_hub.Post("HubClient/signooxml", new { serinumber = Carol, dataFile = "" })["status"]);
            Assert.Equal(301, (int)_hub.Post("HubClient/signxml", new { serinumber = Carol, cks = "DSCKS/NBan" })["status"]);
        }

        [Fact]
        public void SignPdfSignsOnceForEachBoxWithATimestamp()
        {
            _hub.SetTsa(true);
            string image = Convert.ToBase64String(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            JObject reply = _hub.Post("HubClient/signpdf", new
            {
                serinumber = Alice, dataFile = Pdf(),
                sig = new object[] { new { type = 1, image, page = 1, x = 300, y = 50, w = 150, h = 60 }, new { type = 5, page = 2 } }
            });
            _hub.SetTsa(false);
            Assert.Equal(200, (int)reply["status"]);
            AcroFields fields = new PdfReader(Convert.FromBase64String((string)reply["data"])).AcroFields;
            Assert.Equal(2, fields.GetSignatureNames().Count);
            foreach (string name in fields.GetSignatureNames())
            {
                PdfPkcs7 signature = fields.VerifySignature(name);
                Assert.True(signature.Verify());
                Assert.True(signature.VerifyTimestampImprint());
                Assert.Equal(_hub.Alice.SerialNumber, signature.SigningCertificate.SerialNumber.ToString(16).ToUpper());
            }
            Assert.Equal(2f, fields.GetFieldPositions("Signature2")[0]);
        }

        [Fact]
        public void AFailedPdfSigningIsAnsweredWithTheFailure()
        {
            JObject reply = _hub.Post("HubClient/signpdf", new { serinumber = Alice, dataFile = Convert.ToBase64String(Encoding.ASCII.GetBytes("not a pdf")), sig = new[] { new { type = 2, info = "x" } } });
            Assert.Equal(500, (int)reply["status"]);
            Assert.StartsWith("Lỗi không xác định:", (string)reply["message"]);
        }

        [Fact]
        public void SignOoxmlAddsASignaturePartOverThePackage()
        {
            var docx = new MemoryStream();
            using (var zip = new ZipArchive(docx, ZipArchiveMode.Create))
            {
                Entry(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                Entry(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"></Relationships>");
                Entry(zip, "word/document.xml", "<document>contract</document>");
            }
            JObject reply = _hub.Post("HubClient/signooxml", new { serinumber = Alice, dataFile = Convert.ToBase64String(docx.ToArray()) });
            Assert.Equal(200, (int)reply["status"]);
            using (var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)reply["data"]))))
            {
                XmlDocument signature = Load(zip.GetEntry("_xmlsignatures/sig1.xml").Open());
                Assert.True(Verify(signature, signature.DocumentElement));
            }
        }

        [Fact]
        public void SignXmlSignsTheTT78ElementAfterTheRevocationCheck()
        {
            string xml = "<HDon><DLHDon Id=\"data\"><TTChung><THDon>Hóa đơn</THDon></TTChung></DLHDon><DSCKS><NBan/></DSCKS></HDon>";
            var request = new { serinumber = Alice, cks = "DSCKS/NBan", dataBV = new[] { "DLHDon" }, dataFile = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)) };
            JObject reply = _hub.Post("HubClient/signxml", request);
            Assert.Equal(200, (int)reply["status"]);
            XmlDocument signed = Load(new MemoryStream(Convert.FromBase64String((string)reply["data"])));
            Assert.True(Verify(signed, (XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]));
            Assert.NotEmpty(signed.GetElementsByTagName("SigningTime")[0].InnerText);
            Assert.Single(signed.GetElementsByTagName("NBan"));

            reply = _hub.Post("HubClient/signxml", new { serinumber = Bob, request.cks, request.dataBV, request.dataFile });
            Assert.Equal(500, (int)reply["status"]);
            Assert.Equal("Chứng thư số đã bị thu hồi", (string)reply["message"]);
        }

        [Fact]
        public void GetFileLocalReturnsThePickedFile()
        {
            Task<JObject> pick = Task.Run(() => _hub.Post("HubClient/getFileLocal", null));
            string file = Path.Combine(_hub.Dir, "ca.cer");
            Process.Start("xdotool", "search --sync --onlyvisible --name ^Open$").WaitForExit(20000);
            Process.Start("xdotool", "type --delay 10 " + file).WaitForExit();
            Process.Start("xdotool", "key Return").WaitForExit();
            Assert.Equal(200, (int)pick.Result["status"]);
            Assert.Equal(file, (string)pick.Result["data"]);
        }

        [Fact]
        public void WaitingFormRunsItsWorkerAndCloses()
        {
            bool ran = false;
            using (var form = new frm_Waiting(() => { System.Threading.Thread.Sleep(300); ran = true; }))
                form.ShowDialog();
            Assert.True(ran);
            using (var form = new frm_Waiting(() => throw new InvalidOperationException("failed")))
                Assert.Equal(System.Windows.Forms.DialogResult.Abort, form.ShowDialog());
        }

        static string Pdf()
        {
            var document = new iTextSharp.text.Document();
            var pdf = new MemoryStream();
            PdfWriter.GetInstance(document, pdf);
            document.Open();
            document.Add(new iTextSharp.text.Paragraph("page 1"));
            document.NewPage();
            document.Add(new iTextSharp.text.Paragraph("page 2"));
            document.Close();
            return Convert.ToBase64String(pdf.ToArray());
        }

        static void Entry(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }

        static XmlDocument Load(Stream stream)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(stream);
            return document;
        }

        static bool Verify(XmlDocument document, XmlElement signature)
        {
            var signedXml = new SignedXml(document);
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature(signedXml.KeyInfo.OfType<KeyInfoX509Data>().Single().Certificates.OfType<X509Certificate2>().Single(), true);
        }
    }
}
