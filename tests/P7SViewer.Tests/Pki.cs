/*
 * Builds a throwaway PKI for the viewer tests with BouncyCastle. The constructor points Mono's
 * per-user certificate store at a fresh temp directory and installs a self-signed CA there. Issue
 * makes certificates, Revoke publishes CRLs on the in-memory FileServer, and Sign writes attached
 * CMS files. Every certificate except the CA's carries the one public key of Key, so any of them
 * can sign through Sign. XDG_CONFIG_HOME is set for the whole process in the constructor, and
 * Dispose does not restore it; it only stops the server and deletes the directory.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Tests.Shared;
using X509Extensions = Org.BouncyCastle.Asn1.X509.X509Extensions;

namespace P7SViewer.Tests
{
    // A test CA in a Mono user store of the tests' own (XDG_CONFIG_HOME), its certificates, and a loopback server of CRLs.
    public class Pki : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "p7sviewer-" + Guid.NewGuid().ToString("N"));
        public readonly FileServer Server = new FileServer();
        /// <summary>
        /// Two 1024-bit RSA pairs made once per fixture: CaKey signs the CA and, by default, every
        /// certificate and CRL, while Key is the subject key of all other certificates.
        /// </summary>
        public readonly AsymmetricCipherKeyPair CaKey = MakeKey(), Key = MakeKey();

        public Pki()
        {
            Directory.CreateDirectory(Dir);
            // Must come before the X509Store below, so that the CurrentUser store it opens lives
            // under Dir rather than under the real user's configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            // Self-signed: subject and issuer are both "CN=Test CA" and the signer is CaKey, so
            // Issue also gives it CaKey's public key.
            var ca = Issue("CN=Test CA", 1, DateTime.UtcNow.AddDays(-3), DateTime.UtcNow.AddDays(3), null, "CN=Test CA", CaKey);
            using (var store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(ca);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Dir, true);
        }

        static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return generator.GenerateKeyPair();
        }

        // A certificate of Key (the CA's own when signed by CaKey), with a CRL distribution point on the server when crl is named.
        public X509Certificate2 Issue(string subject, long serial, DateTime from, DateTime to, string crl = null, string issuer = "CN=Test CA", AsymmetricCipherKeyPair signer = null)
        {
            var gen = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(serial));
            gen.SetIssuerDN(new X509Name(issuer));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetNotBefore(from);
            gen.SetNotAfter(to);
            // The public key follows the signer, and only a certificate signed by CaKey gets
            // CaKey's key; e.g. Issue("CN=Self", 7, ..., "self.crl", "CN=Self", Key) yields a
            // self-signed certificate on Key.
            gen.SetPublicKey((signer == CaKey ? CaKey : Key).Public);
            // The extension is non-critical and holds one URI, Server.Url + crl, so a checker that
            // fetches it reaches the file Revoke stored under the same name.
            if (crl != null)
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                    new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, Server.Url + crl))), null, null) }));
            // A null signer means CaKey; the BouncyCastle certificate is re-read from its DER
            // bytes into a platform X509Certificate2.
            return new X509Certificate2(gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", (signer ?? CaKey).Private)).GetEncoded());
        }

        // Serves a CRL of issuer at path that revokes the given serial.
        public void Revoke(string path, long serial, string issuer = "CN=Test CA", AsymmetricCipherKeyPair signer = null)
        {
            var crl = new Org.BouncyCastle.X509.X509V2CrlGenerator();
            crl.SetIssuerDN(new X509Name(issuer));
            // The CRL runs from an hour back to a day ahead, so it counts as current while the
            // tests run.
            crl.SetThisUpdate(DateTime.UtcNow.AddHours(-1));
            crl.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            crl.AddCrlEntry(BigInteger.ValueOf(serial), DateTime.UtcNow.AddHours(-1), CrlReason.KeyCompromise);
            // Replaces any CRL already stored at path; the server answers it at Server.Url + path.
            Server.Files[path] = crl.Generate(new Asn1SignatureFactory("SHA256WithRSA", (signer ?? CaKey).Private)).GetEncoded();
        }

        // An attached CMS signature of content by certificate (a key of Key), written to name in Dir.
        public string Sign(string name, byte[] content, X509Certificate2 certificate)
        {
            // The CMS generator needs a BouncyCastle certificate, so the platform one is converted
            // through its raw DER bytes.
            var cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.RawData);
            var gen = new CmsSignedDataGenerator();
            // The signing key is always Key.Private, so certificate must have been issued with a
            // signer other than CaKey; a null signer counts as other.
            gen.AddSigner(Key.Private, cert, CmsSignedGenerator.DigestSha256);
            // The signer's certificate is embedded, so a reader can find it in the file itself.
            gen.AddCertificates(CollectionUtilities.CreateStore(new[] { cert }));
            var path = Path.Combine(Dir, name);
            // Passing true encapsulates the content, which makes the signature attached.
            File.WriteAllBytes(path, gen.Generate(new CmsProcessableByteArray(content), true).GetEncoded());
            return path;
        }
    }
}
