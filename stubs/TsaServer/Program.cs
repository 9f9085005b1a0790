// Stand-in for an RFC 3161 timestamp authority (the TSAs that 002_CyveZa and 004_dalbeLix call can't be had).
// Usage: TsaServer.exe <port> <folder>. Answers POSTs of application/timestamp-query on http://127.0.0.1:<port>/
// with real tokens signed by a software key: <folder>/tsa.pfx (no password) when present, else a new RSA key
// and self-signed TSA certificate, written there as tsa.pfx and tsa.cer for clients that verify.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace TsaServer
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: TsaServer.exe <port> <folder>");
                Environment.Exit(1);
            }
            Directory.CreateDirectory(args[1]);
            AsymmetricKeyParameter key;
            X509Certificate cert;
            LoadOrCreate(Path.Combine(args[1], "tsa.pfx"), out key, out cert);
            File.WriteAllBytes(Path.Combine(args[1], "tsa.cer"), cert.GetEncoded());

            var tokenGenerator = new TimeStampTokenGenerator(key, cert, TspAlgorithms.Sha256, "1.3.6.1.4.1.99999.1");
            tokenGenerator.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { cert }));
            var responseGenerator = new TimeStampResponseGenerator(tokenGenerator, TspAlgorithms.Allowed);
            long serial = DateTime.UtcNow.Ticks;

            var listener = new HttpListener();
            // Bound to the loopback address only, so unlike a public timestamp authority it
            // answers no request from another host.
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"TsaServer listening on http://127.0.0.1:{args[0]}/");
            while (true)
            {
                var ctx = listener.GetContext();
                byte[] reply;
                try
                {
                    var body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    var request = new TimeStampRequest(body.ToArray());
                    TimeStampResponse response;
                    lock (responseGenerator)
                        response = responseGenerator.Generate(request, BigInteger.ValueOf(++serial), DateTime.UtcNow);
                    reply = response.GetEncoded();
                    ctx.Response.ContentType = "application/timestamp-reply";
                }
                catch (Exception e)
                {
                    ctx.Response.StatusCode = 400;
                    reply = System.Text.Encoding.UTF8.GetBytes(e.Message);
                }
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
        }

        static void LoadOrCreate(string pfxPath, out AsymmetricKeyParameter key, out X509Certificate cert)
        {
            if (File.Exists(pfxPath))
            {
                var store = new Pkcs12StoreBuilder().Build();
                using (var stream = File.OpenRead(pfxPath))
                    store.Load(stream, new char[0]);
                foreach (string alias in store.Aliases)
                    if (store.IsKeyEntry(alias))
                    {
                        key = store.GetKey(alias).Key;
                        cert = store.GetCertificate(alias).Certificate;
                        return;
                    }
                throw new InvalidDataException(pfxPath + " holds no key");
            }
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var pair = generator.GenerateKeyPair();
            var certGenerator = new X509V3CertificateGenerator();
            // The same name is issuer and subject and the new key signs its own certificate, so
            // unlike a public TSA's certificate it has no issuing CA to chain to.
            var name = new X509Name("CN=Stand-in TSA");
            certGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certGenerator.SetIssuerDN(name);
            certGenerator.SetSubjectDN(name);
            certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddYears(5));
            certGenerator.SetPublicKey(pair.Public);
            certGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            cert = certGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            key = pair.Private;
            var newStore = new Pkcs12StoreBuilder().Build();
            newStore.SetKeyEntry("tsa", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(cert) });
            using (var stream = File.Create(pfxPath))
                newStore.Save(stream, new char[0], new SecureRandom());
        }
    }
}
