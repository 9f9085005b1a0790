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
            var config = new JSON_CLIENT_CONFIG_REPLY { Reason = "server", Contact = "s@x", x_cordinate = 5, width = 70, ImageOnly = 1 };
            com.evvirio.prosigner.api.utils.Utils.InitFromSigInfo(new SigFormat { Reason = "mine", xCordinate = 9, imageWidth = -1 }, config);
            Assert.Equal(("mine", "s@x", 9, 70, 0), (config.Reason, config.Contact, config.x_cordinate, config.width, config.ImageOnly));
            var id = new ClientSessionID("alice", "t0k");
            ClientSession.Put(id, config);
            Assert.Same(config, ClientSession.Get(new ClientSessionID("alice", "t0k")));
            ClientSession.Remove(id);
            Assert.False(ClientSession.Exist(id));
        }
    }
}
