using System;
using System.IO;
using System.Linq;
using System.Reflection;
using com.evvirio.prosigner.api;
using comevvirioprosignerapi.Tests;
using ValroTo.Utils;
using Xunit;

namespace ValroTo.Tests
{
    // 009_ValroTo run as its user runs it, and 012's session calls, against the stand-in server.
    public class ValroToTests : IClassFixture<ProSignerFixture>
    {
        static readonly Assembly Exe = Assembly.LoadFrom(Path.Combine(ProSignerFixture.Bin, "ValroTo.exe"));
        readonly ProSignerFixture _f;

        public ValroToTests(ProSignerFixture f)
        {
            _f = f;
        }

        // pdf, cuid, pin, x, y, width, height, scale, page, reason, location, contact, image, image only, retry interval,
        // attempts, primary (down), secondary [, API id, API code, server mode, operation mode (0 local, 1 server)]
        string[] Args(string pdf, string cuid, params string[] optional)
        {
            return new[] { pdf, cuid, "1234", "100", "100", "150", "50", "0", "0", "Mine", "Haifa", "a@b.c",
                Path.Combine(_f.Dir, "stamp.png"), "0", "0", "1", _f.DownUrl, _f.Url }.Concat(optional).ToArray();
        }

        // A copy: the fixture's writer keeps its file open in this process.
        string Pdf()
        {
            var pdf = _f.Pdf() + ".pdf";
            File.Copy(pdf.Substring(0, pdf.Length - 4), pdf);
            return pdf;
        }

        (int code, string output) Main(string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                return ((int)Exe.EntryPoint.Invoke(null, new object[] { args }), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        // 009.1: Status, Login with the program's built-in API id and code (registered on the server), OpenSession, a
        // local Sign, CloseSession, Logout, through the secondary while the primary is down.
        [Fact]
        public void MainSignsThePdfInPlaceWithTheBuiltInApiId()
        {
            var data = Path.Combine(_f.Dir, "prosigner.json");
            File.WriteAllText(data, File.ReadAllText(data).Replace("\"apis\": [", "\"apis\": [ { \"apiid\": \"YOUR_API_ID\", \"apikey\": \"YOUR_API_CODE\" },"));
            var pdf = Pdf();
            var (code, output) = Main(Args(pdf, "alice"));
            Assert.Equal(0, code);
            Assert.DoesNotContain("Failure", output);
            _f.Verify(File.ReadAllBytes(pdf), "sig-0");
        }

        // 009.2: ValroTo.exe beside none of the files its loader's table names (the build deflated them into the exe)
        // signs with the optional arguments: app2, load balance, server mode.
        [Fact]
        public void TheExeRunsOnTheAssembliesItCarries()
        {
            var carried = Exe.GetManifestResourceNames().Select(n => n.Substring(8, n.Length - 19)).OrderBy(n => n);
            Assert.Equal(new[] { "log4net.dll", "valroto.client.api.dll", "valroto.client.api.pdb", "valroto.utils.dll" }, carried);
            var dir = Directory.CreateDirectory(Path.Combine(_f.Dir, "run")).FullName;
            foreach (var file in Directory.GetFiles(ProSignerFixture.Bin, "*.dll").Concat(new[] { Exe.Location }))
                if (!carried.Contains(Path.GetFileName(file).ToLowerInvariant()))
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var pdf = _f.Pdf();
            var (code, output) = _f.Exec("mono", "ValroTo.exe \"" + string.Join("\" \"", Args(pdf, "alice", "app2", "k3y", "1", "1")) + "\"", dir);
            Assert.Equal(0, code);
            Assert.Contains("File signed and saved to: " + pdf, output);
            _f.Verify(File.ReadAllBytes(pdf), "Signature1");
        }

        // Each refusal ends that attempt, then the fallback's, with its code and message; the PDF stays as it was.
        [Theory]
        [InlineData("bob", "k3y", 8, "OpenSession Failure with error : 8 - Unknown crypto user bob")]
        [InlineData("alice", "bad", 608, "API Login Failure with error : 608 - API_LOGIN_FAILURE_INVALID_KEY")]
        public void RefusalsEndWithTheirCodeAndLeaveThePdf(string cuid, string key, int exit, string message)
        {
            var pdf = Pdf();
            var before = File.ReadAllBytes(pdf);
            var (code, output) = Main(Args(pdf, cuid, "app1", key, "0", "0"));
            Assert.Equal(exit, code);
            Assert.Contains(message, output);
            Assert.Equal(before, File.ReadAllBytes(pdf));
        }

        // A refused attempt, then one that signs (alice's pin is put right during the pause): the exit code is 0.
        [Fact]
        public void ARetryThatSignsEndsWithZero()
        {
            var data = Path.Combine(_f.Dir, "prosigner.json");
            var json = File.ReadAllText(data);
            File.WriteAllText(data, json.Replace("\"alice\", \"pin\": \"1234\"", "\"alice\", \"pin\": \"4321\""));
            File.Delete(Path.Combine(_f.Dir, "sessions.txt"));
            var pdf = Pdf();
            var args = Args(pdf, "alice", "app1", "k3y", "0", "0");
            args[14] = "4000";
            args[15] = "2";
            var run = System.Threading.Tasks.Task.Run(() => Main(args));
            while (!File.Exists(Path.Combine(_f.Dir, "sessions.txt")) && !run.IsCompleted)
                System.Threading.Thread.Sleep(50);
            System.Threading.Thread.Sleep(2000);
            File.WriteAllText(data, json);
            Assert.Equal(0, run.Result.code);
            _f.Verify(File.ReadAllBytes(pdf), "sig-0");
        }

        // 012.5: a session opens and closes on a token; with no token, or no server, each call comes back as a failed result.
        [Fact]
        public void SessionCallsRefuseAMissingToken()
        {
            var api = new PSSignerAPI(_f.Url);
            var token = api.APILogin("app1", "k3y").jwt_token;
            Assert.True(api.OpenSession(token, "alice", "1234", "0").IsSuccess());
            Assert.True(api.CloseSession(token, "alice").IsSuccess());
            Assert.True(api.Logout(token).IsSuccess());
            Assert.Equal(API_RETURN_CODE.INVALID_TOKEN, api.OpenSession(null, "alice", "1234", "0").returncode);
            Assert.Equal(API_RETURN_CODE.INVALID_TOKEN, api.CloseSession(null, "alice").returncode);
            Assert.Equal(API_RETURN_CODE.INVALID_TOKEN, api.Logout(null).returncode);
            Assert.Equal(608, new PSSignerAPI(_f.DownUrl).Logout(token).innercode);
        }
    }
}
