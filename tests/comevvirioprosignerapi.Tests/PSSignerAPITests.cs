using System.IO;
using com.evvirio.prosigner.api;
using com.evvirio.prosigner.api.utils;
using ValroTo.Utils;
using Xunit;

namespace comevvirioprosignerapi.Tests
{
    // 012's PSSignerAPI called as 007 calls it, against the stand-in server.
    public class PSSignerAPITests : IClassFixture<ProSignerFixture>
    {
        readonly ProSignerFixture _f;

        public PSSignerAPITests(ProSignerFixture f)
        {
            _f = f;
        }

        // Every call goes first to the node that is down and fails over to the other, in both cluster modes; app1's
        // login asks for gzip (the server refuses a signfile buffer that is not gzip), app2's does not.
        [Theory]
        [InlineData(SERVER_MODE.ACTIVE_STANDBY, "app1")]
        [InlineData(SERVER_MODE.LOAD_BALANCE, "app2")]
        public void StatusLoginAndServerSignFailOverToTheNodeThatIsUp(SERVER_MODE mode, string apiid)
        {
            var api = new PSSignerAPI(_f.DownUrl, _f.Url, 5000, mode);
            for (int i = 0; i < 3; i++)
            {
                var status = api.Status();
                Assert.True(status.IsSuccess());
                Assert.Equal("running", status.status);
            }
            var login = api.APILogin(apiid, "k3y");
            Assert.True(login.IsSuccess());
            Assert.Equal(apiid == "app1", login.useCompression);
            var result = api.Sign(login, "alice", 0, "1234", File.ReadAllBytes(_f.Pdf()), OPERATION_MODE.SERVER_SIGN, null, 0, null, "doc.pdf");
            Assert.True(result.IsSuccess());
            _f.Verify(result.GetFile(), "Signature1");
        }

        // Active/standby: the standby serves while the primary is down; when the standby fails in turn, the primary is
        // tried again.
        [Fact]
        public void ActiveStandbyGoesBackToThePrimaryWhenTheStandbyFails()
        {
            int port = ProSignerFixture.FreePort();
            var api = new PSSignerAPI("http://127.0.0.1:" + port, _f.Url2, 5000);
            Assert.True(api.Status().IsSuccess());
            _f.StopUrl2();
            _f.Start(port);
            Assert.True(api.Status().IsSuccess());
        }

        // Local mode on the shared signer: each user's signature carries that user's own certificate (carol's config is
        // not reused for alice), and a form's other empty fields are no signature slots.
        [Fact]
        public void LocalSignTakesEachUsersConfigAndTheNextEmptySignatureSlot()
        {
            var api = new PSSignerAPI(_f.Url);
            var login = api.APILogin("app2", "k3y");
            var format = new SigFormat { ImageBase64 = ProSignerFixture.Png };
            _f.Verify(api.Sign(login, "carol", 0, "1234", File.ReadAllBytes(_f.Pdf()), OPERATION_MODE.LOCAL_SIGN, null, 0, format).GetFile(), "sig-0");
            var pdf = File.ReadAllBytes(_f.Pdf(true));
            for (int i = 0; i < 2; i++)
                pdf = api.Sign(login, "alice", 0, "1234", pdf, OPERATION_MODE.LOCAL_SIGN, null, 0, format).GetFile();
            _f.Verify(pdf, "sig-0", "sig-1");
        }

        [Fact]
        public void HttpUtilsGetsAndPostsAndReportsAFailedRead()
        {
            var serializer = HttpUtils.GetJSSerializer();
            Assert.Equal("running", serializer.Deserialize<STATUS_REPLY>(HttpUtils.Get(_f.Url + "/prosignerapi/status")).ServiceStatus);
            Assert.Equal("running", serializer.Deserialize<STATUS_REPLY>(HttpUtils.Post(_f.Url + "/prosignerapi/status")).ServiceStatus);
            Assert.Equal(CLIENT_SIDE_ERROR_CODES.ERROR_READING_FROM_URL, Assert.Throws<APIException>(() => HttpUtils.Get(_f.Url + "/nowhere")).errorCode);
        }

        // The caller's format wins where it has a value (a string that is not null, a number that is not negative).
        [Fact]
        public void InitFromSigInfoMergesTheFormatIntoTheSessionsConfiguration()
        {
            var config = new JSON_CLIENT_CONFIG_REPLY { Reason = "server", Contact = "s@x", x_cordinate = 5, width = 70, height = 40, ImageOnly = 1 };
            com.evvirio.prosigner.api.utils.Utils.InitFromSigInfo(new SigFormat { Reason = "mine", xCordinate = 9, imageWidth = -1 }, config);
            Assert.Equal(("mine", "s@x", 9, 70, 40, 0), (config.Reason, config.Contact, config.x_cordinate, config.width, config.height, config.ImageOnly));
            var id = new ClientSessionID("alice", "t0k");
            ClientSession.Put(id, config);
            Assert.Same(config, ClientSession.Get(new ClientSessionID("alice", "t0k")));
            ClientSession.Remove(id);
            Assert.False(ClientSession.Exist(id));
        }
    }
}
