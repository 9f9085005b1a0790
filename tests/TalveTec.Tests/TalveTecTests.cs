/*
 * Runs the TalveTec.exe client under Mono against SyletorServer.exe, which each test starts on a
 * free port and feeds with a data folder made here: one user and two signed PDFs, one with
 * metadata and one with an error file. Every test gets a new instance, so it also gets a new
 * folder and a new server. Dispose kills the server and deletes the folder. Run quotes every
 * argument and returns the exit code and the standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TalveTec.Tests
{
    public class TalveTecTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "talvetec-" + Guid.NewGuid().ToString("N"));
        readonly string _url;
        readonly Process _server;

        public TalveTecTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "data", "signed"));
            Directory.CreateDirectory(Path.Combine(_dir, "out"));
            // The user line is name, password and a number; the tests pass the same three values
            // as client arguments.
            File.WriteAllText(Path.Combine(_dir, "data", "users.txt"), "alice secret 15000\n");
            File.WriteAllText(Path.Combine(_dir, "data", "signed", "a.pdf"), "%PDF-1.4 a");
            File.WriteAllText(Path.Combine(_dir, "data", "signed", "a.pdf.meta"), "customer=ACME\n");
            File.WriteAllText(Path.Combine(_dir, "data", "signed", "b.pdf"), "%PDF-1.4 b");
            File.WriteAllText(Path.Combine(_dir, "data", "signed", "b.pdf.err"), "certificate expired");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Frees the port so the server process can bind it.
            listener.Stop();
            _url = "http://127.0.0.1:" + port;
            _server = Process.Start(new ProcessStartInfo("mono", $"SyletorServer.exe {port} \"{Path.Combine(_dir, "data")}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Waits for the server's first line of output, so no test connects before the server
            // is ready.
            _server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _server.Kill();
            Directory.Delete(_dir, true);
        }

        static (int code, string output) Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so a path with spaces stays one argument.
            var psi = new ProcessStartInfo("mono", "TalveTec.exe " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                // Reads all output before WaitForExit, so a full pipe cannot stall the child.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        string Out => Path.Combine(_dir, "out");

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            // Only two of the six arguments are given.
            var (code, output) = Run("test", _url);
            Assert.Equal(1, code);
            Assert.Contains("Usage: TalveTec.exe <test/run>", output);
        }

        [Fact]
        public void TestLogsInAndLists()
        {
            // Arguments are mode, server URL, user, password, number and save folder; the test
            // mode prints only a status code.
            var (code, output) = Run("test", _url, "alice", "secret", "15000", Out);
            Assert.Equal(0, code);
            Assert.Equal("200", output.Trim());
        }

        [Fact]
        public void RunPullsEveryDocumentOnce()
        {
            var (_, output) = Run("run", _url, "alice", "secret", "15000", Out);
            Assert.Contains("2 Documents found", output);
            Assert.Equal("%PDF-1.4 a", File.ReadAllText(Path.Combine(Out, "a.pdf")));
            Assert.Equal("%PDF-1.4 b", File.ReadAllText(Path.Combine(Out, "b.pdf")));
            // The server's .err file arrives as <name>.ERR next to the document.
            Assert.Equal("certificate expired", File.ReadAllText(Path.Combine(Out, "b.ERR")));
            // The .meta key and value arrive as JSON, with the value under metadata_value.
            Assert.Contains("\"metadata_value\":\"ACME\"", File.ReadAllText(Path.Combine(Out, "a.metadata.json")));
            Assert.False(File.Exists(Path.Combine(Out, "a.ERR")));

            (_, output) = Run("run", _url, "alice", "secret", "15000", Out);
            // The second run finds nothing, so a pulled document is not offered again.
            Assert.Contains("There are no documents to pull at the moment", output);
        }

        [Fact]
        public void NameClashGetsTheDocumentId()
        {
            // A file already holding the name is left as it is, and the download gets _1 before
            // its extension.
            File.WriteAllText(Path.Combine(Out, "a.pdf"), "mine");
            Run("run", _url, "alice", "secret", "15000", Out);
            Assert.Equal("mine", File.ReadAllText(Path.Combine(Out, "a.pdf")));
            Assert.Equal("%PDF-1.4 a", File.ReadAllText(Path.Combine(Out, "a_1.pdf")));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            var (_, output) = Run("test", _url, "alice", "wrong", "15000", Out);
            Assert.Contains("Error Code 101", output);
        }

        [Fact]
        public void MissingSaveFolderFailsEachDownloadAndPullsNothing()
        {
            // Every download fails with code 104 and the documents stay on the server, so the next
            // run still finds both.
            var (_, output) = Run("run", _url, "alice", "secret", "15000", Path.Combine(_dir, "nowhere"));
            Assert.Contains("Error Code 104", output);
            Assert.Contains("Directory not exist!", output);
            (_, output) = Run("run", _url, "alice", "secret", "15000", Out);
            Assert.Contains("2 Documents found", output);
        }

        [Fact]
        public void ShortSavePathIsAccepted()
        {
            // A one-character save path passes the test mode.
            var (_, output) = Run("test", _url, "alice", "secret", "15000", "/");
            Assert.Equal("200", output.Trim());
        }
    }
}
