/*
 * Builds a disposable world for the hub process. It makes a temp folder with its own HOME, and an
 * RSA test CA trusted via certmgr and cert-sync. It issues three CA-signed user certificates and
 * imports them with their keys into that HOME's personal store. It also runs an HTTP listener
 * serving a CRL that revokes bob, and a TSA process. Then it writes the hub's config and starts
 * the hub under mono. Every child process gets that HOME through Info, and tests reach the hub
 * through Client or Post. Dispose kills both processes, stops the listener and deletes Dir.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace dalbeLix.Tests
{
    // The hub started as its user starts it, with its own HOME: a test CA trusted there, three certificates with
    // keys in the user's store (alice valid, bob revoked by the CRL served here, carol expired), a TSA.
    public class HubFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dalbelix-" + Guid.NewGuid().ToString("N"));
        public readonly HttpClient Client = new HttpClient();
        public readonly System.Security.Cryptography.X509Certificates.X509Certificate2 Alice;
        public string TsaUrl, Home;
        readonly Process _hub, _tsa;
        readonly HttpListener _crlServer = new HttpListener();

        public HubFixture()
        {
            Home = Path.Combine(Dir, "home");
            Directory.CreateDirectory(Home);
            // The CRL port is chosen before any certificate is issued because each user
            // certificate embeds this URL.
            int crlPort = FreePort();
            string crlUrl = "http://127.0.0.1:" + crlPort + "/ca.crl";
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair caKey = NewKey(generator);
            X509Certificate ca = Issue(caKey, "CN=Hub Test CA " + Guid.NewGuid(), null, null, 1, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1), null);
            File.WriteAllBytes(Path.Combine(Dir, "ca.cer"), ca.GetEncoded());
            X509Certificate alice = null;
            // alice and bob run from yesterday for a year, and carol ran from 400 to 30 days ago,
            // so she is expired. bob's serial 0x22 is the one the CRL lists.
            foreach (var (name, serial, from, to) in new[] { ("alice", 0x11, -1, 365), ("bob", 0x22, -1, 365), ("carol", 0x33, -400, -30) })
            {
                AsymmetricCipherKeyPair key = NewKey(generator);
                X509Certificate cert = Issue(key, "CN=" + name, caKey, ca, serial, DateTime.UtcNow.AddDays(from), DateTime.UtcNow.AddDays(to), crlUrl);
                alice = alice ?? cert;
                Pkcs12Store p12 = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
                p12.SetKeyEntry(name, new AsymmetricKeyEntry(key.Private), new[] { new X509CertificateEntry(cert) });
                string file = Path.Combine(Dir, name + ".p12");
                using (var stream = File.Create(file))
                    p12.Save(stream, "pw".ToCharArray(), new SecureRandom());
                // The certificate goes into My first, then -importKey adds its private key from
                // the same PKCS#12 file.
                Run("certmgr", "-add -c -p pw My " + file);
                Run("certmgr", "-importKey -p pw My " + file);
            }
            Alice = new System.Security.Cryptography.X509Certificates.X509Certificate2(alice.GetEncoded());
            // The CA is trusted both in the Trust store via certmgr and, as PEM, through cert-sync
            // --user.
            Run("certmgr", "-add -c Trust " + Path.Combine(Dir, "ca.cer"));
            File.WriteAllText(Path.Combine(Dir, "ca.pem"), "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(ca.GetEncoded()) + "\n-----END CERTIFICATE-----\n");
            Run("cert-sync", "--user " + Path.Combine(Dir, "ca.pem"));

            var crl = new X509V2CrlGenerator();
            crl.SetIssuerDN(ca.SubjectDN);
            crl.SetThisUpdate(DateTime.UtcNow.AddMinutes(-1));
            crl.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            // Only bob's serial is revoked, a minute ago, for key compromise. The CRL is valid for
            // one day.
            crl.AddCrlEntry(BigInteger.ValueOf(0x22), DateTime.UtcNow.AddMinutes(-1), CrlReason.KeyCompromise);
            byte[] crlBytes = crl.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKey.Private)).GetEncoded();
            _crlServer.Prefixes.Add("http://127.0.0.1:" + crlPort + "/");
            _crlServer.Start();
            // Serves the same CRL bytes for every request, whatever the path. After Dispose stops
            // the listener, GetContext throws, the catch swallows it, and IsListening ends the
            // loop.
            new Thread(() =>
            {
                while (_crlServer.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = _crlServer.GetContext();
                        context.Response.OutputStream.Write(crlBytes, 0, crlBytes.Length);
                        context.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();

            int tsaPort = FreePort();
            TsaUrl = "http://127.0.0.1:" + tsaPort + "/";
            _tsa = Start("TsaServer.exe " + tsaPort + " " + Path.Combine(Dir, "tsa"));
            // Reading one line blocks until the TSA has printed it, so the hub never starts before
            // the TSA answers.
            _tsa.StandardOutput.ReadLine();
            // Timestamping starts off; SetTsa(true) rewrites the same file.
            SetTsa(false);
            int port = FreePort();
            // The config goes to the current directory, from which dalbeLix.exe is started, with
            // the chosen port and one allowed origin.
            File.WriteAllText("dalbeLix.exe.config", "<configuration><appSettings><add key=\"port\" value=\"" + port + "\" /><add key=\"origins\" value=\"http://bank.example\" /></appSettings></configuration>");
            Client.BaseAddress = new Uri("http://localhost:" + port + "/api/");
            _hub = Start("dalbeLix.exe");
            // Polls up to 100 times, 200 ms apart (about 20 s). A refused connection surfaces from
            // Wait as AggregateException, while any HTTP reply, even an error status, ends the
            // wait.
            for (int i = 0; i < 100; i++)
            {
                try { Client.PostAsync("Info/GetInfoCert", new StringContent("")).Wait(); break; }
                catch (AggregateException) { Thread.Sleep(200); }
            }
        }

        public void SetTsa(bool use)
        {
            Directory.CreateDirectory(Path.Combine(Home, ".config", "dalbeLix"));
            File.WriteAllText(Path.Combine(Home, ".config", "dalbeLix", "SignTSA.xml"), "<SignTSA><use>" + (use ? 1 : 0) + "</use><url>" + TsaUrl + "</url></SignTSA>");
        }

        public JObject Post(string route, object body)
        {
            // A null body is sent as an empty string. The reply must parse as a JSON object, or
            // JObject.Parse throws.
            HttpResponseMessage response = Client.PostAsync(route, new StringContent(body == null ? "" : JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        static X509Certificate Issue(AsymmetricCipherKeyPair key, string subject, AsymmetricCipherKeyPair caKey, X509Certificate ca, int serial, DateTime from, DateTime to, string crlUrl)
        {
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.ValueOf(serial));
            certificate.SetIssuerDN(ca?.SubjectDN ?? new X509Name(subject));
            certificate.SetSubjectDN(new X509Name(subject));
            certificate.SetNotBefore(from);
            certificate.SetNotAfter(to);
            certificate.SetPublicKey(key.Public);
            // Without a CA the certificate is self-signed and is marked as a CA by a critical
            // extension. Otherwise it names the CA as issuer, carries the CRL URL, and is signed
            // with the CA key.
            if (ca == null)
                certificate.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            else
                certificate.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                    new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, crlUrl))), null, null) }));
            return certificate.Generate(new Asn1SignatureFactory("SHA256WithRSA", (caKey ?? key).Private));
        }

        // Mono's key store loses a key whose CRT values are shorter than half the modulus: only keys without.
        static AsymmetricCipherKeyPair NewKey(RsaKeyPairGenerator generator)
        {
            while (true)
            {
                AsymmetricCipherKeyPair key = generator.GenerateKeyPair();
                var p = (RsaPrivateCrtKeyParameters)key.Private;
                // For the 2048-bit modulus, DP, DQ and QInv must each exceed 1016 bits and the
                // private exponent 2040 bits; if not, a new pair is drawn.
                if (new[] { p.DP, p.DQ, p.QInv }.All(v => v.BitLength > 1016) && p.Exponent.BitLength > 2040)
                    return key;
            }
        }

        static int FreePort()
        {
            // Port 0 makes the OS pick a free loopback port, which is read back and released for
            // the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        ProcessStartInfo Info(string file, string arguments)
        {
            // UseShellExecute must be false for the redirect and the environment changes to take
            // effect.
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["HOME"] = Home;
            // Removed so an inherited value cannot move the child's config folder away from Home,
            // where SetTsa writes.
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            return info;
        }

        void Run(string file, string arguments)
        {
            using (Process process = Process.Start(Info(file, arguments)))
            {
                // Output is drained before waiting so the child cannot block on a full pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        Process Start(string arguments)
        {
            return Process.Start(Info("mono", arguments));
        }

        public void Dispose()
        {
            // Deleting Dir also removes Home, with its stores and config.
            _hub.Kill();
            _tsa.Kill();
            _crlServer.Stop();
            Directory.Delete(Dir, true);
        }
    }
}
