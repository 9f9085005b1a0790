using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.evvirio.prosigner.logger.common;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using ValroTo.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValroToUtils.Tests
{
    public class CrlTests : IDisposable
    {
        internal static readonly AsymmetricCipherKeyPair CaKey = MakeKey();
        readonly HttpListener _server = new HttpListener();
        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        readonly string _url;
        int _hits;

        public CrlTests()
        {
            LoggerManager.Init("crl", Path.GetTempPath(), LOG_LEVEL.WARN);
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            _server.Prefixes.Add(_url);
            _server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() { _server.Close(); }

        void Serve()
        {
            try
            {
                while (true)
                {
                    var context = _server.GetContext();
                    Interlocked.Increment(ref _hits);
                    if (_files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return generator.GenerateKeyPair();
        }

        static byte[] MakeCrl(double validSeconds, long revokedSerial)
        {
            var crl = new X509V2CrlGenerator();
            crl.SetIssuerDN(new X509Name("CN=Test CA"));
            crl.SetThisUpdate(DateTime.UtcNow.AddHours(-1));
            crl.SetNextUpdate(DateTime.UtcNow.AddSeconds(validSeconds));
            crl.AddCrlEntry(BigInteger.ValueOf(revokedSerial), DateTime.UtcNow.AddHours(-1), CrlReason.KeyCompromise);
            return crl.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKey.Private)).GetEncoded();
        }

        [Fact]
        public void CrlIsDownloadedOnceThenServedFromTheCache()
        {
            _files["ca.crl"] = MakeCrl(3600, 7);
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "ca.crl", out X509Crl crl));
            Assert.NotNull(crl.GetRevokedCertificate(BigInteger.ValueOf(7)));
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "ca.crl", out X509Crl again));
            Assert.Same(crl, again);
            Assert.Equal(1, _hits);
        }

        [Fact]
        public void ExpiredCrlIsDownloadedAgain()
        {
            _files["old.crl"] = MakeCrl(-60, 7);
            CRLLoader.LFCOC(_url + "old.crl", out X509Crl first);
            _files["old.crl"] = MakeCrl(3600, 8);
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "old.crl", out X509Crl fresh));
            Assert.NotNull(fresh.GetRevokedCertificate(BigInteger.ValueOf(8)));
            Assert.Equal(2, _hits);
        }

        [Fact]
        public void AddedCrlIsFoundWithoutDownload()
        {
            var crl = new CRLObject();
            crl.SetRawValue(MakeCrl(3600, 9));
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.AddToCach(_url + "added.crl", crl));
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "added.crl", out X509Crl found));
            Assert.NotNull(found.GetRevokedCertificate(BigInteger.ValueOf(9)));
            Assert.Equal(0, _hits);
        }

        [Fact]
        public void MissingCrlFails()
        {
            Assert.Equal(ACTION_RESULT.CRL_INVALID_URL, CRLLoader.LFCOC("", out X509Crl none));
            Assert.Equal(ACTION_RESULT.FAIL, CRLLoader.LFCOC(_url + "missing.crl", out X509Crl missing));
            Assert.Null(missing);
        }
    }
}
