/*
 * These xUnit tests exercise the CyveZa signing and key-generation API against a real SoftHSM2
 * token. TokenFixture builds that token once per test class and starts a local time-stamp server
 * as a child process. It also gives each token key a certificate from a one-off CA, which the
 * tests later use to verify signatures. The tests share one CSign instance and the token's state,
 * so labels, PINs and global options changed in one test carry over to the next. Results are
 * checked through CTResult codes and by parsing the output with BouncyCastle.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CyveZa;
using CyveZa.Classes;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using RenvaTec;
using Xunit;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace CyveZa.Tests
{
    /// <summary>
    /// A SoftHSM2 token "t" in a temporary SOFTHSM2_CONF with an RSA key "rsa" and an EC key "ec", each with a
    /// certificate issued for its CSR and imported, and the stand-in TSA on a free loopback port.
    /// </summary>
    public class TokenFixture : IDisposable
    {
        public const string Driver = "/usr/lib/softhsm/libsofthsm2.so";
        /// <summary>
        /// A fresh GUID-named directory per fixture keeps parallel or repeated runs from sharing
        /// token files, and Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cyveza-" + Guid.NewGuid().ToString("N"));
        public readonly string TsaUrl;
        public readonly string Csr;
        public readonly CERT_DATA Rsa, Ec;
        readonly Process _tsa;

        public TokenFixture()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "tokens"));
            // Tokens are stored as plain files under Dir/tokens, so deleting Dir in Dispose
            // removes every token the tests created.
            File.WriteAllText(Path.Combine(Dir, "softhsm2.conf"), $"directories.tokendir = {Dir}/tokens\nobjectstore.backend = file\n");
            // The variable is set for the whole process before the first SoftHSM call, so the
            // library reads this configuration and not any system one.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(Dir, "softhsm2.conf"));
            // Binding to port 0 makes the OS pick a free port; the listener is stopped right away
            // so the TSA process can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            TsaUrl = $"http://127.0.0.1:{port}/";
            // The TSA executable path is derived from the test output directory, e.g.
            // …/tests/CyveZa.Tests/bin/Debug becomes …/stubs/TsaServer/bin/Debug/TsaServer.exe.
            var tsaExe = Path.Combine(Environment.CurrentDirectory.Replace(Path.Combine("tests", "CyveZa.Tests"), Path.Combine("stubs", "TsaServer")), "TsaServer.exe");
            // The process gets the port and Dir/tsa as arguments; the CMS timestamp test reads
            // tsa.cer from that directory.
            _tsa = Process.Start(new ProcessStartInfo("mono", $"\"{tsaExe}\" {port} \"{Path.Combine(Dir, "tsa")}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, so no request is sent before the
            // server has produced that output.
            _tsa.StandardOutput.ReadLine();

            // Cred(null) carries label "t" and PIN "1234", the values every later Cred call uses
            // by default.
            Check(new CSign().InitSlot_SoftHsm2(Cred(null)));
            var keyGen = new CKeyGen();
            // Both key pairs use this request data: digital-signature key usage and an e-mail
            // subject alternative name.
            var csrData = new CSR_DATA
            {
                EncodedDN = new X509Name("CN=Token Signer").GetDerEncoded(),
                EnableKUExtension = true, KUValue = KeyUsage.DigitalSignature,
                EnableSANExtension = true, SANRfc822 = "signer@example.org"
            };
            // No key type or size is given, so the defaults apply; the public-key test shows they
            // yield a 2048-bit RSA key. The Base64 CSR lands in the readonly Csr field through
            // out.
            Check(keyGen.GenerateCSR(new PUB_USER_TEMPLATE { Label = "rsa", Token = true },
                new PRV_USER_TEMPLATE { Label = "rsa", Token = true, Private = true, Sign = true, Decrypt = true }, Cred("rsa"), csrData, out Csr));
            Rsa = Import(keyGen, "rsa", Csr);
            Check(keyGen.GenerateCSR(new PUB_USER_TEMPLATE { Label = "ec", Token = true, KeyType = KeyType.ECC, KeySize = KeySize.KEY_ECC_256 },
                new PRV_USER_TEMPLATE { Label = "ec", Token = true, Private = true, Sign = true }, Cred("ec"), csrData, out string ecCsr));
            Ec = Import(keyGen, "ec", ecCsr);
        }

        /// <summary>
        /// CertId is set to the key label, so a certificate imported with Cred("rsa") is stored
        /// under id "rsa".
        /// </summary>
        public static CRED_DATA Cred(string keyLabel, string label = "t", string pin = "1234") =>
            new CRED_DATA { Driver = Driver, Label = label, PIN = pin, SlotFind = SLOT_FIND_BY.LABEL, KeyLabel = keyLabel, CertId = keyLabel };

        static void Check(CTResult result) => Assert.Equal(CTResult.SUCCESS, result);

        // A certificate for the CSR from a CA made here; critical EKU timeStamping so that it also serves as a TSA.
        static CERT_DATA Import(CKeyGen keyGen, string keyLabel, string csr)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var ca = generator.GenerateKeyPair();
            var certGenerator = new X509V3CertificateGenerator();
            certGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certGenerator.SetIssuerDN(new X509Name("CN=Test CA"));
            certGenerator.SetSubjectDN(new X509Name("CN=" + keyLabel));
            certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            // The CSR is Base64 DER, and taking its public key ties the certificate to the key
            // pair generated on the token.
            certGenerator.SetPublicKey(new Pkcs10CertificationRequest(Convert.FromBase64String(csr)).GetPublicKey());
            certGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
            // The CA key pair is dropped after this call, so no verifier can chain these
            // certificates to a trusted root.
            var certData = new CERT_DATA { SignCert = new X509Certificate2(certGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", ca.Private)).GetEncoded()) };
            Check(keyGen.ImportCertificate(Cred(keyLabel), certData));
            return certData;
        }

        public void Dispose()
        {
            // The TSA process is killed before its directory under Dir is deleted.
            _tsa.Kill();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// All tests share one TokenFixture, so they see the token objects, PINs and extra tokens that
    /// earlier tests left behind.
    /// </summary>
    public class CyveZaTests : IClassFixture<TokenFixture>
    {
        readonly TokenFixture _t;
        readonly CSign _sign = new CSign();
        /// <summary>
        /// Content and its 32-byte SHA-256 Hash go together: the signing calls take Hash, while the
        /// BouncyCastle checks recompute the hash from Content.
        /// </summary>
        static readonly byte[] Content = Encoding.UTF8.GetBytes("signed content");
        static readonly byte[] Hash = SHA256.Create().ComputeHash(Content);
        static readonly SIGN_DATA Pkcs1 = new SIGN_DATA { DigestAlg = CTDigestAlg.SHA256, RsaSigMode = RsaSigMode.PKCS1 };

        public CyveZaTests(TokenFixture fixture)
        {
            _t = fixture;
        }

        static CRED_DATA Cred(string keyLabel, string label = "t", string pin = "1234") => TokenFixture.Cred(keyLabel, label, pin);

        static X509Certificate Bc(CERT_DATA certData) => DotNetUtilities.FromX509Certificate(certData.SignCert);

        /// <summary>
        /// Wraps SignTimeUrl's tuple in a SignHashResult so it can be passed to SignCMS as the
        /// timestamp callback.
        /// </summary>
        SignHashResult FetchTimestamp(byte[] request)
        {
            var (result, token) = _sign.SignTimeUrl(_t.TsaUrl, request);
            return new SignHashResult(result, token);
        }

        [Fact]
        public void PinBlockPolicyCountsWrongPinsAndBlocksTheSlot()
        {
            // Set by the block event with the CertId of the blocked signer.
            string blocked = null;
            CSign.SetGlobalOption(GLOBAL_OPTIONS.ENABLE_PIN_BLOCK_POLICY, true);
            // A limit of 1 is the lowest value, so blocking happens within the few calls below.
            CSign.SetGlobalOption(GLOBAL_OPTIONS.MAX_CONSECUTIVE_ERR_LOGIN_NUMBER, 1);
            CSign.SetGlobalOption(GLOBAL_OPTIONS.BLOCK_SIGNER_EVENT, (Action<string>)(certId => blocked = certId));
            try
            {
                Assert.Equal(CTResult.SUCCESS, _sign.VerifyPincode(Cred("rsa")));
                // The first wrong PIN is checked against the cached login, the second on the token after the cache is cleared.
                Assert.Equal(CTResult.LOGIN_FAILED, _sign.VerifyPincode(Cred("rsa", pin: "0000")));
                // Clearing the session forces the next wrong PIN to be checked on the token.
                _sign.ClearSession(Cred("rsa"));
                Assert.Equal(CTResult.PIN_BLOCKED, _sign.VerifyPincode(Cred("rsa", pin: "0000")));
                Assert.Equal("rsa", blocked);
                // Once blocked, even the correct PIN is refused, and so are signing and PKCS#8
                // export through the same credential.
                Assert.Equal(CTResult.PIN_BLOCKED, _sign.VerifyPincode(Cred("rsa")));
                Assert.Equal(CTResult.PIN_BLOCKED, _sign.SignRaw(Cred("rsa"), _t.Rsa, Pkcs1, Hash).Item1);
                Assert.Equal(CTResult.PIN_BLOCKED, new CKeyGen().ExportKeyPairPKCS8(Cred("rsa"), "pw").resultCode);
            }
            finally
            {
                // Only the enable flag is reset; turning it off is enough for the next line and
                // later tests to log in with the right PIN again.
                CSign.SetGlobalOption(GLOBAL_OPTIONS.ENABLE_PIN_BLOCK_POLICY, false);
            }
            Assert.Equal(CTResult.SUCCESS, _sign.VerifyPincode(Cred("rsa")));
        }

        [Fact]
        public void SignCmsEmbedsContentAndTimestampOfTheSignature()
        {
            // Passing both the hash and Content yields a CMS with the content embedded and a
            // timestamp fetched through the callback.
            var (result, cms) = _sign.SignCMS(Cred("rsa"), _t.Rsa, Pkcs1, FetchTimestamp, Hash, Content);

            Assert.Equal(CTResult.SUCCESS, result);
            var signed = new CmsSignedData(cms);
            var embedded = new MemoryStream();
            signed.SignedContent.Write(embedded);
            Assert.Equal(Content, embedded.ToArray());
            var signer = signed.GetSignerInfos().GetSigners().OfType<SignerInformation>().Single();
            Assert.True(signer.Verify(Bc(_t.Rsa)));
            // The token sits in the signature time-stamp unsigned attribute and is itself CMS
            // signed data.
            var token = new TimeStampToken(new CmsSignedData(signer.UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken].AttrValues[0].GetEncoded()));
            token.Validate(new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(_t.Dir, "tsa", "tsa.cer"))));
            // The imprint is the SHA-256 of the signature value, not of the content, which shows
            // the timestamp covers the signature.
            Assert.Equal(SHA256.Create().ComputeHash(signer.GetSignature()), token.TimeStampInfo.GetMessageImprintDigest());
        }

        [Theory]
        [InlineData("rsa", RsaSigMode.PSS)]
        [InlineData("ec", RsaSigMode.NONE)]
        public void SignCmsWithPssAndEcdsaVerifies(string keyLabel, RsaSigMode mode)
        {
            var certData = keyLabel == "rsa" ? _t.Rsa : _t.Ec;
            // A null callback and null content give a detached CMS with no timestamp, so the check
            // below supplies Content itself.
            var (result, cms) = _sign.SignCMS(Cred(keyLabel), certData, new SIGN_DATA { DigestAlg = CTDigestAlg.SHA256, RsaSigMode = mode }, null, Hash, null);

            Assert.Equal(CTResult.SUCCESS, result);
            Assert.Equal(CTResult.SUCCESS, _sign.VerifyCMS_Digest(cms, Hash, true));
            Assert.True(new CmsSignedData(new CmsProcessableByteArray(Content), cms).GetSignerInfos().GetSigners().OfType<SignerInformation>().Single().Verify(Bc(certData)));
        }

        [Fact]
        public void SignCmsWithTheCertificatesOwnKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var pair = generator.GenerateKeyPair();
            var certGenerator = new X509V3CertificateGenerator();
            certGenerator.SetSerialNumber(BigInteger.One);
            certGenerator.SetIssuerDN(new X509Name("CN=Own key"));
            certGenerator.SetSubjectDN(new X509Name("CN=Own key"));
            certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGenerator.SetPublicKey(pair.Public);
            var cert = certGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("own", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(cert) });
            var pfx = new MemoryStream();
            store.Save(pfx, "pw".ToCharArray(), new SecureRandom());
            // The certificate loaded from the PFX carries its private key, and the CNG interface
            // with an otherwise empty CRED_DATA signs with that key instead of a token key.
            var certData = new CERT_DATA { SignCert = new X509Certificate2(pfx.ToArray(), "pw") };

            var (result, cms) = _sign.SignCMS(new CRED_DATA { SignInterface = SIGN_INTERFACE.CNG }, certData, Pkcs1, null, Hash, null);

            Assert.Equal(CTResult.SUCCESS, result);
            Assert.True(new CmsSignedData(new CmsProcessableByteArray(Content), cms).GetSignerInfos().GetSigners().OfType<SignerInformation>().Single().Verify(cert));
        }

        [Fact]
        public void SigningTimeIsUtcInAnyTimeZone()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            // ClearCachedData makes .NET reread the local zone after TZ changes; the finally block
            // restores the old value and clears again.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            byte[] cms;
            try
            {
                cms = _sign.SignCMS(Cred("rsa"), _t.Rsa, Pkcs1, null, Hash, null).Item2;
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            var signer = new CmsSignedData(cms).GetSignerInfos().GetSigners().OfType<SignerInformation>().Single();
            // A signing time written as Tokyo local time would be nine hours off and fall outside
            // the window of two minutes back to one minute ahead.
            var signingTime = ((DerUtcTime)signer.SignedAttributes[PkcsObjectIdentifiers.Pkcs9AtSigningTime].AttrValues[0]).ToAdjustedDateTime();
            Assert.InRange(signingTime, DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddMinutes(1));
        }

        [Theory]
        [InlineData("rsa", RsaSigMode.PKCS1, "SHA256withRSA")]
        [InlineData("rsa", RsaSigMode.PSS, "SHA256withRSAandMGF1")]
        [InlineData("ec", RsaSigMode.NONE, "SHA256withECDSA")]
        public void SignRawSignsTheHash(string keyLabel, RsaSigMode mode, string algorithm)
        {
            var certData = keyLabel == "rsa" ? _t.Rsa : _t.Ec;
            // SignRaw gets only the hash, while the verifier hashes Content itself, so a pass
            // shows the raw signature covers SHA-256(Content) under each scheme.
            var (result, signature) = _sign.SignRaw(Cred(keyLabel), certData, new SIGN_DATA { DigestAlg = CTDigestAlg.SHA256, RsaSigMode = mode }, Hash);

            Assert.Equal(CTResult.SUCCESS, result);
            var verifier = SignerUtilities.GetSigner(algorithm);
            verifier.Init(false, Bc(certData).GetPublicKey());
            verifier.BlockUpdate(Content, 0, Content.Length);
            Assert.True(verifier.VerifySignature(signature));
        }

        [Fact]
        public void SigningWithAMissingKeyFails()
        {
            // With no key under that label the call fails before the null certificate data is
            // used.
            Assert.Equal(CTResult.PRIVATE_KEY_NOT_FOUND, _sign.SignRaw(Cred("no-such-key"), null, Pkcs1, Hash).Item1);
            // An unknown token label fails at slot lookup, before any PIN check.
            Assert.Equal(CTResult.SLOT_DOES_NOT_EXIST, _sign.VerifyPincode(Cred("rsa", label: "no-such-token")));
        }

        [Fact]
        public void InitialiseFreeTokenListSlotsAndChangePin()
        {
            // The second token stays for the fixture's lifetime, which is why a second InitSlot
            // under that label returns SLOT_ALREADY_EXISTS.
            Assert.Equal(CTResult.SUCCESS, _sign.InitSlot_SoftHsm2(Cred(null, "second")));
            Assert.Equal(CTResult.SLOT_ALREADY_EXISTS, _sign.InitSlot_SoftHsm2(Cred(null, "second")));
            Assert.Equal(CTResult.SUCCESS, _sign.GetSlots(TokenFixture.Driver, out var slots));
            Assert.Contains(slots, s => s.Label == "second");
            Assert.Contains(slots, s => s.Label == "t");

            Assert.Equal(CTResult.SUCCESS, _sign.ChangeSlotPincode(Cred(null, "second"), "5678"));
            // After the change the default PIN 1234 fails and only 5678 logs in.
            Assert.Equal(CTResult.LOGIN_FAILED, _sign.VerifyPincode(Cred(null, "second")));
            Assert.Equal(CTResult.SUCCESS, _sign.VerifyPincode(Cred(null, "second", "5678")));
        }

        [Fact]
        public void ClearSessionAndReloadModuleThenSignAgain()
        {
            Assert.Equal(CTResult.SUCCESS, _sign.ClearSession(Cred("rsa")));
            Assert.Equal(CTResult.SUCCESS, _sign.ReloadModule(Cred("rsa")));
            // Signing after a reload shows the module and session are rebuilt on demand.
            Assert.Equal(CTResult.SUCCESS, _sign.SignRaw(Cred("rsa"), _t.Rsa, Pkcs1, Hash).Item1);
        }

        [Fact]
        public void ListKeysReadByLabelReadPublicKeyAndDecrypt()
        {
            // The EC certificate on the token is left out of the RSA listing.
            Assert.Equal(CTResult.SUCCESS, _sign.GetKeyData(Cred("rsa"), out var keys));
            var rsa = keys.Single(k => k.PrvKeyLabel == "rsa");
            Assert.Equal("rsa", rsa.PubKeyLabel);
            Assert.Equal(_t.Rsa.SignCert.RawData, rsa.Certificate);

            var keyData = new KEY_DATA();
            Assert.Equal(CTResult.SUCCESS, _sign.GetKeyData(Cred("rsa"), "rsa", KEY_DATA_TYPE.CERTIFICATE, ref keyData));
            Assert.Equal(_t.Rsa.SignCert.RawData, keyData.Certificate);

            var publicKey = (RsaKeyParameters)Bc(_t.Rsa).GetPublicKey();
            Assert.Equal(CTResult.SUCCESS, _sign.GetPublicKey(Cred("rsa"), out var modulus, out var bits, out _));
            Assert.Equal(2048u, bits);
            // GetPublicKey returns the modulus little-endian, the reverse of BouncyCastle's
            // big-endian bytes; the bit length comes back as 2048.
            Assert.Equal(publicKey.Modulus.ToByteArrayUnsigned().Reverse(), modulus);

            var encryption = new Pkcs1Encoding(new RsaEngine());
            encryption.Init(true, publicKey);
            // Decrypt is given the big-endian modulus and a PKCS#1 v1.5 block encrypted with the
            // certificate's public key.
            var (result, plain) = _sign.Decrypt(Cred("rsa"), publicKey.Modulus.ToByteArrayUnsigned(), encryption.ProcessBlock(Content, 0, Content.Length));
            Assert.Equal(CTResult.SUCCESS, result);
            Assert.Equal(Content, plain);
        }

        [Fact]
        public void FetchTimestampAndActAsTsaWithTheTokenKey()
        {
            var request = new TimeStampRequestGenerator();
            request.SetCertReq(true);
            // The request asks for the TSA certificate and carries nonce 42, which the response
            // validation below checks.
            var tsRequest = request.Generate(TspAlgorithms.Sha256, Hash, BigInteger.ValueOf(42));

            var (fetched, fetchedToken) = _sign.SignTimeUrl(_t.TsaUrl, tsRequest.GetEncoded());
            Assert.Equal(CTResult.SUCCESS, fetched);
            Assert.Equal(Hash, new TimeStampToken(new CmsSignedData(fetchedToken)).TimeStampInfo.GetMessageImprintDigest());

            // The token key can act as a TSA because the fixture's certificate has the critical
            // timeStamping EKU.
            Assert.Equal(CTResult.SUCCESS, _sign.SignTime(Cred("rsa"), _t.Rsa, new TIME_REQUEST_PROPERTIES(), tsRequest.GetEncoded(), out var token, out var response));
            var tsResponse = new TimeStampResponse(response);
            tsResponse.Validate(tsRequest);
            tsResponse.TimeStampToken.Validate(Bc(_t.Rsa));
            // The token returned on its own is byte-identical to the one inside the full response.
            Assert.Equal(token, tsResponse.TimeStampToken.GetEncoded());

            var sha1Request = new TimeStampRequestGenerator().Generate(TspAlgorithms.Sha1, new byte[20]);
            Assert.Equal(CTResult.ALGORITHM_NOT_ALLOWED, _sign.SignTime(Cred("rsa"), _t.Rsa, new TIME_REQUEST_PROPERTIES(), sha1Request.GetEncoded(), out _, out response));
            // Status 2 is the RFC 3161 rejection status, so a SHA-1 request is refused with a
            // response, not with no answer.
            Assert.Equal(2, new TimeStampResponse(response).Status);
            // Nothing listens on port 1, so the connection fails and is reported as an acquire
            // error.
            Assert.Equal(CTResult.TSA_EXTERNAL_ACQUIRE_ERROR, _sign.SignTimeUrl("http://127.0.0.1:1/", tsRequest.GetEncoded()).Item1);
            // The TSA rejects a digest algorithm it does not know.
            Assert.Equal(CTResult.TSA_EXTERNAL_ACQUIRE_ERROR, _sign.SignTimeUrl(_t.TsaUrl, new TimeStampRequestGenerator().Generate("1.2.3.4", Hash).GetEncoded()).Item1);
        }

        [Fact]
        public void VerifyDetachedCmsByDigestContentAndPerSigner()
        {
            // A detached CMS without a timestamp, checked three ways below.
            var cms = _sign.SignCMS(Cred("rsa"), _t.Rsa, Pkcs1, null, Hash, null).Item2;

            Assert.Equal(CTResult.SUCCESS, _sign.VerifyCMS_Digest(cms, Hash, true));
            Assert.Equal(CTResult.SUCCESS, _sign.VerifyCMS_Content(cms, Content, true));
            var (result, signers) = _sign.VerifyCMS_Complete(cms, Content);
            Assert.Equal(CTResult.SUCCESS, result);
            Assert.Equal(_t.Rsa.SignCert.RawData, signers.Single().SignCertificate);
            // The hash algorithm is reported as the lowercase name "sha256".
            Assert.Equal("sha256", signers.Single().HashAlgorithm);
            // The first chain element is the leaf certificate itself.
            Assert.Equal(_t.Rsa.SignCert.Thumbprint, _sign.GetChain(_t.Rsa.SignCert).ChainElements[0].Certificate.Thumbprint);
            // No CRL is found here (the distribution-point lookup is Windows' cryptnet.dll), so it is not revoked.
            Assert.False(_sign.IsCertificateRevoked(_t.Rsa.SignCert));
        }

        [Fact]
        public void VerificationFailures()
        {
            var cms = _sign.SignCMS(Cred("rsa"), _t.Rsa, Pkcs1, null, Hash, null).Item2;
            var tampered = (byte[])cms.Clone();
            // Flipping the lowest bit of the final byte changes the encoding, so the CMS no longer
            // verifies.
            tampered[tampered.Length - 1] ^= 1;

            // Thirty-two zero bytes have the right length for SHA-256 but are the wrong digest.
            Assert.Equal(CTResult.SIG_VERIFICATION_ERROR, _sign.VerifyCMS_Digest(cms, new byte[32], true));
            Assert.Equal(CTResult.SIG_VERIFICATION_ERROR, _sign.VerifyCMS_Digest(tampered, Hash, true));
            // Plain content that is not CMS at all also maps to SIG_VERIFICATION_ERROR, not to a
            // parse failure.
            Assert.Equal(CTResult.SIG_VERIFICATION_ERROR, _sign.VerifyCMS_Digest(Content, Hash, true));
            // This CMS holds content but no signer, and Pkcs11SlotUnit.Verify rejects it.
            Assert.Equal(CTResult.SIG_VERIFICATION_ERROR, new Pkcs11SlotUnit().Verify(new CmsSignedDataGenerator().Generate(new CmsProcessableByteArray(Content), true).GetEncoded(), _t.Rsa.SignCert));
            Assert.Equal(CTResult.SIG_VERIFICATION_ERROR, _sign.VerifyCMS_Content(tampered, Content, true));
            Assert.Equal(CTResult.SIG_VERIFICATION_ERROR, _sign.VerifyCMS_Complete(cms, Encoding.UTF8.GetBytes("other content")).Item1);
            // The test CA is trusted nowhere, so a full check fails at the certificate.
            Assert.Equal(CTResult.CERT_VERIFICATION_ERROR, _sign.VerifyCMS_Digest(cms, Hash, false));
        }

        [Fact]
        public void CsrCarriesTheTokenKeyAndRequestedExtensions()
        {
            var csr = new Pkcs10CertificationRequest(Convert.FromBase64String(_t.Csr));
            Assert.True(csr.Verify());
            Assert.Equal(Bc(_t.Rsa).GetPublicKey(), csr.GetPublicKey());
            // The first CSR attribute is the extension request, whose value is an X509Extensions
            // structure.
            var extensions = X509Extensions.GetInstance(AttributePkcs.GetInstance(csr.GetCertificationRequestInfo().Attributes[0]).AttrValues[0]);
            Assert.Equal("signer@example.org", GeneralNames.GetInstance(extensions.GetExtension(X509Extensions.SubjectAlternativeName).GetParsedValue()).GetNames()[0].Name.ToString());
            // A QCStatements extension is present even though CSR_DATA requested only key usage
            // and the alternative name.
            Assert.NotNull(extensions.GetExtension(X509Extensions.QCStatements));
        }

        [Fact]
        public void GenerateKeyPairsAsXmlThenDeleteByLabel()
        {
            var keyGen = new CKeyGen();
            Assert.Equal(CTResult.SUCCESS, keyGen.GenerateKeyPair(new PUB_USER_TEMPLATE { Label = "x", Token = true, KeyType = KeyType.ECC, KeySize = KeySize.KEY_ECC_384 },
                new PRV_USER_TEMPLATE { Label = "x", Token = true, Private = true }, Cred("x"), out string ecXml));
            // The EC public key XML names the curve by an OID URN.
            Assert.Contains("<NamedCurve URN=\"urn:oid:1.3.132.0.34\" />", ecXml);
            // Generating under a label first deletes what the label holds, here the EC pair.
            Assert.Equal(CTResult.SUCCESS, keyGen.GenerateKeyPair(new PUB_USER_TEMPLATE { Label = "x", Token = true, KeySize = KeySize.KEY_RSA_1024 },
                new PRV_USER_TEMPLATE { Label = "x", Token = true, Private = true }, Cred("x"), out string rsaXml));
            // A 1024-bit modulus is 128 bytes, which Base64 encodes as 172 characters, so the
            // pattern also checks the key size.
            Assert.Matches("^<RSAKeyValue><Modulus>[^<]{172}</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>$", rsaXml);
            // A private key without a label gets a generated one, which signs the CSR.
            Assert.Equal(CTResult.SUCCESS, keyGen.GenerateCSR(new PUB_USER_TEMPLATE { Label = "x", Token = true, KeyType = KeyType.ECC, KeySize = KeySize.KEY_ECC_256 },
                new PRV_USER_TEMPLATE { Private = true, Sign = true }, Cred("x"), new CSR_DATA { EncodedDN = new X509Name("CN=x").GetDerEncoded() }, out _));

            // Deleting by Cred("x") removes the objects under label x.
            Assert.Equal(CTResult.SUCCESS, keyGen.DeleteObjects(Cred("x")));
            var keyData = new KEY_DATA();
            Assert.Equal(CTResult.SUCCESS, _sign.GetKeyData(Cred("x"), "x", KEY_DATA_TYPE.PUBLIC, ref keyData));
            // Looking up a deleted label still returns SUCCESS, with an empty KEY_DATA whose label
            // is null.
            Assert.Null(keyData.PubKeyLabel);
        }

        [Fact]
        public void Pkcs8ExportAndImportNeedAesCbcPadWrappingWhichSoftHsmRefuses()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            // The PEM holds a password-encrypted PKCS#8 key using SHA-1 and 3DES PBE, for the
            // import call below.
            var pkcs8 = new Org.BouncyCastle.OpenSsl.Pkcs8Generator(generator.GenerateKeyPair().Private, Org.BouncyCastle.OpenSsl.Pkcs8Generator.PbeSha1_3DES) { Password = "pw".ToCharArray() };
            var pem = new StringWriter();
            new Org.BouncyCastle.OpenSsl.PemWriter(pem).WriteObject(pkcs8.Generate());
            var keyGen = new CKeyGen();

            Assert.Equal(CTResult.KEY_WRAP_ERROR, keyGen.ExportKeyPairPKCS8(Cred("rsa"), "pw").resultCode);
            // The failed unwrap leaves no key under the label "imported".
            Assert.Equal(CTResult.KEY_UNWRAP_ERROR, keyGen.ImportKeyPairPKCS8(Cred("imported"), "pw", pem.ToString()));
        }

        [Fact]
        public void HsmPartitionsNeedTheVendorAdminSlot()
        {
            // SoftHSM has no such admin slot, so creating and deleting a partition both fail at
            // slot lookup.
            Assert.Equal(CTResult.SLOT_DOES_NOT_EXIST, _sign.CreateSlot_PSI(Cred(null, "partition"), "1234"));
            Assert.Equal(CTResult.SLOT_DOES_NOT_EXIST, _sign.DeleteSlot_PSI(Cred(null, "partition"), "1234"));
        }
    }
}
