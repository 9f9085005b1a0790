using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Xunit;

namespace comevvirioprosignerapi.Tests
{
    // 007_ValroTo run as its user runs it: ValroTo.exe with its 24 arguments, against the stand-in server.
    public class ValroToTests : IClassFixture<ProSignerFixture>
    {
        readonly ProSignerFixture _f;

        public ValroToTests(ProSignerFixture f)
        {
            _f = f;
        }

        // pdf, cuid, pin, x, y, width, height, scale, page, reason, location, contact, image, image only, retry interval,
        // retries, primary, secondary, API id, API key, server mode, operation mode (0 local, 1 server), sig type, key index
        (int code, string output) Run(string pdf, string mode, string cuid = "alice", string pin = "1234", string key = "k3y",
            string primary = null, string secondary = null, string box = "100 100 150 50", string image = "stamp.png", string cluster = "0")
        {
            var args = new[] { pdf, cuid, pin }.Concat(box.Split(' ')).Concat(new[] { "0", "0", "Mine", "Tel Aviv", "a@b.c",
                Path.Combine(_f.Dir, image), "0", "0", "1", primary ?? _f.Url, secondary ?? _f.Url, "app1", key, cluster, mode, "0", "0" });
            return _f.Exec("mono", "ValroTo.exe \"" + string.Join("\" \"", args) + "\"", ProSignerFixture.Bin);
        }

        [Theory]
        [InlineData("1", "Signature1")]
        [InlineData("0", "sig-0")]
        public void SignsThePdfInPlaceThroughTheSecondaryWhenThePrimaryIsDownOrOverTwoLoadBalancedNodes(string mode, string field)
        {
            var pdf = _f.Pdf();
            var (code, output) = Run(pdf, mode, primary: _f.DownUrl);
            Assert.Equal(0, code);
            Assert.Contains("File signed and saved to: " + pdf, output);
            _f.Verify(File.ReadAllBytes(pdf), field);

            // Load-balanced, the login and the signing go to different nodes of one data folder.
            pdf = _f.Pdf();
            Assert.Equal(0, Run(pdf, mode, primary: _f.Url2, cluster: "1").code);
            _f.Verify(File.ReadAllBytes(pdf), field);
        }

        [Theory]
        [InlineData("1", "alice", "9999", "k3y", "stamp.png", false, 15, "WRONG_USER_PIN")]
        [InlineData("1", "alice", "1234", "bad", "stamp.png", false, 608 & 255, "API Login Failure with Error : 608 - API_LOGIN_FAILURE_INVALID_KEY")]
        [InlineData("1", "alice", "1234", "k3y", "stamp.png", true, 608 & 255, "with error : 608 - Unable to connect to any of cluster members")]
        [InlineData("0", "alice", "9999", "k3y", "stamp.png", false, 4, "Unable to sign file")]
        [InlineData("1", "alice", "1234", "k3y", "none.png", false, 2, "Could not find file")]
        public void FailuresEndWithTheirMessageAndCodeAndLeaveThePdf(string mode, string cuid, string pin, string key, string image, bool down, int exit, string message)
        {
            var pdf = _f.Pdf();
            var before = File.ReadAllBytes(pdf);
            var url = down ? _f.DownUrl : null;
            var (code, output) = Run(pdf, mode, cuid, pin, key, url, url, image: image);
            Assert.Equal(exit, code);
            Assert.Contains(message, output);
            Assert.Equal(before, File.ReadAllBytes(pdf));
        }

        // Local mode: the caller's box wins over the server's, a missing one (-1) takes the server's; the server's reason
        // wins over the caller's; the page and the number of signature slots are the server's.
        [Theory]
        [InlineData("100 100 150 50", 100, 842 - 150, 250, 842 - 100)]
        [InlineData("-1 -1 -1 -1", 50, 842 - 120, 250, 842 - 60)]
        public void LocalModeTakesTheCallersBoxAndTheServersSettings(string box, float llx, float lly, float urx, float ury)
        {
            var pdf = _f.Pdf();
            Assert.Equal(0, Run(pdf, "0", box: box).code);
            var reader = new PdfReader(pdf);
            Assert.Equal(new[] { 2, llx, lly, urx, ury }, reader.AcroFields.GetFieldPositions("sig-0"));
            Assert.Equal(2, reader.AcroFields.GetFieldPositions("sig-1")[0]);
            Assert.Equal("Approval", reader.AcroFields.VerifySignature("sig-0").Reason);
            Assert.Equal(0, Run(pdf, "0", box: box).code);
            var (code, output) = Run(pdf, "0", box: box);
            Assert.Equal(4, code);
            Assert.Contains("Document is allready fully signed", output);
            _f.Verify(File.ReadAllBytes(pdf), "sig-0", "sig-1");
        }

        // The server's policy decides what the CMS carries: alice's (3) her chain, carol's (13) the CRL her certificate names.
        [Theory]
        [InlineData("alice", 2, 0)]
        [InlineData("carol", 1, 1)]
        public void LocalModeEmbedsTheChainOrTheCrlByPolicy(string cuid, int certificates, int crls)
        {
            var pdf = _f.Pdf();
            Assert.Equal(0, Run(pdf, "0", cuid).code);
            var cms = _f.Verify(File.ReadAllBytes(pdf), "sig-0");
            Assert.Equal(certificates, cms.GetCertificates().EnumerateMatches(null).Count());
            Assert.Equal(crls, cms.GetCrls().EnumerateMatches(null).Count());
        }
    }
}
