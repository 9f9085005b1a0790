/*
 * Tests how CRLLoader fetches and caches CRLs through LFCOC and AddToCach. The CRLs are made and
 * signed with BouncyCastle and served by a FileServer that each test instance starts on its own
 * port, so the hit counter starts at zero in every test. The logger is set up before each test and
 * writes warnings and above to the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.evvirio.prosigner.logger.common;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Tests.Shared;
using ValroTo.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValroToUtils.Tests
{
    public class CrlTests : IDisposable
    {
        /// <summary>
        /// One RSA key signs every CRL of the class; it is made once, when the class is first used.
        /// </summary>
        internal static readonly AsymmetricCipherKeyPair CaKey = MakeKey();
        readonly FileServer _server = new FileServer();
        Dictionary<string, byte[]> _files => _server.Files;
        string _url => _server.Url;
        /// <summary>
        /// Counts the requests the server received, which tells a download from a cache hit.
        /// </summary>
        int _hits => _server.Hits;

        public CrlTests()
        {
            LoggerManager.Init("crl", Path.GetTempPath(), LOG_LEVEL.WARN);
        }

        public void Dispose() { _server.Dispose(); }

        static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// validSeconds sets nextUpdate relative to now: 3600 gives an hour of validity, while -60
        /// gives a CRL already a minute past its next update.
        /// </summary>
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
            // The first call downloads and parses the CRL, for one hit.
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "ca.crl", out X509Crl crl));
            Assert.NotNull(crl.GetRevokedCertificate(BigInteger.ValueOf(7)));
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "ca.crl", out X509Crl again));
            // The second call returns the very same object and makes no request.
            Assert.Same(crl, again);
            Assert.Equal(1, _hits);
        }

        [Fact]
        public void ExpiredCrlIsDownloadedAgain()
        {
            // Already expired when fetched, so the next call must download it again.
            _files["old.crl"] = MakeCrl(-60, 7);
            CRLLoader.LFCOC(_url + "old.crl", out X509Crl first);
            // The replacement lists serial 8, so finding 8 proves the second result came from the
            // new download.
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
            // Adds the CRL under a URL for which the server has no file.
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.AddToCach(_url + "added.crl", crl));
            Assert.Equal(ACTION_RESULT.SUCCESS, CRLLoader.LFCOC(_url + "added.crl", out X509Crl found));
            Assert.NotNull(found.GetRevokedCertificate(BigInteger.ValueOf(9)));
            // No request was made, so the CRL came from the cache.
            Assert.Equal(0, _hits);
        }

        [Fact]
        public void MissingCrlFails()
        {
            // An empty URL is refused before any request, while a 404 gives FAIL and a null CRL.
            Assert.Equal(ACTION_RESULT.CRL_INVALID_URL, CRLLoader.LFCOC("", out X509Crl none));
            Assert.Equal(ACTION_RESULT.FAIL, CRLLoader.LFCOC(_url + "missing.crl", out X509Crl missing));
            Assert.Null(missing);
        }
    }
}
