// Example of 002_CyveZa on a SoftHSM2 token: initialise a token, generate a key and CSR, import a certificate
// issued for it, sign a hash as CMS with a timestamp, verify it, change the PIN.
// Usage: CyveZa.Example.exe <PKCS#11 module> <TSA url>   (SOFTHSM2_CONF names a configuration with a free token)
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CyveZa;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using RenvaTec;

class Program
{
    static void Main(string[] args)
    {
        // One credential serves every later call: the token is found by its label, and the key
        // pair by KeyLabel, which matches the Label of both key templates below.
        var cred = new CRED_DATA { Driver = args[0], Label = "example", PIN = "1234", SlotFind = SLOT_FIND_BY.LABEL, KeyLabel = "signer" };
        var sign = new CSign();
        Console.WriteLine("Initialise token: " + sign.InitSlot_SoftHsm2(cred));

        var keyGen = new CKeyGen();
        // The CSR comes back in base64, as its decoding below shows; its subject is the DER form
        // of the name given here.
        var result = keyGen.GenerateCSR(new PUB_USER_TEMPLATE { Label = "signer", Token = true },
            new PRV_USER_TEMPLATE { Label = "signer", Token = true, Private = true, Sign = true },
            cred, new CSR_DATA { EncodedDN = new X509Name("CN=Example Signer").GetDerEncoded() }, out string csr);
        Console.WriteLine($"Generate key and CSR: {result}, {csr.Length} base64 characters");

        // The request's subject and public key are copied into a certificate signed by a throwaway
        // CA, and its DER bytes become the X509Certificate2 that is imported onto the token.
        var certificate = new X509Certificate2(Issue(new Pkcs10CertificationRequest(Convert.FromBase64String(csr))).GetEncoded());
        var certData = new CERT_DATA { SignCert = certificate };
        Console.WriteLine($"Import certificate {certificate.Subject}: {keyGen.ImportCertificate(cred, certData)}");

        var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Hello, token"));
        // Only the SHA-256 hash goes to the token. The callback receives a timestamp request and
        // hands it to the TSA given as the second argument, wrapping its result and token in a
        // SignHashResult.
        var (signResult, cms) = sign.SignCMS(cred, certData, new SIGN_DATA { DigestAlg = CTDigestAlg.SHA256, RsaSigMode = RsaSigMode.PKCS1 },
            request =>
            {
                var (tsResult, token) = sign.SignTimeUrl(args[1], request);
                return new SignHashResult(tsResult, token);
            }, hash, null);
        Console.WriteLine($"Sign CMS with timestamp: {signResult}, {cms?.Length} bytes");
        Console.WriteLine("Verify CMS: " + sign.VerifyCMS_Digest(cms, hash, true));

        Console.WriteLine("Change PIN: " + sign.ChangeSlotPincode(cred, "5678"));
        // Updated so that VerifyPincode tries the PIN just set on the token rather than the old
        // one.
        cred.PIN = "5678";
        Console.WriteLine("Verify new PIN: " + sign.VerifyPincode(cred));
    }

    // A certificate for the request, issued by a CA key made here.
    static Org.BouncyCastle.X509.X509Certificate Issue(Pkcs10CertificationRequest request)
    {
        var generator = new RsaKeyPairGenerator();
        // A fresh 2048-bit RSA CA key on every call, kept only in memory.
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        var ca = generator.GenerateKeyPair();
        var certGenerator = new X509V3CertificateGenerator();
        // UTC ticks serve as the serial number, so calls made in separate ticks get different
        // serials.
        certGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
        certGenerator.SetIssuerDN(new X509Name("CN=Example CA"));
        certGenerator.SetSubjectDN(request.GetCertificationRequestInfo().Subject);
        // Backdated one day so the certificate is already valid where a clock lags the host's by
        // less than that.
        certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        certGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
        certGenerator.SetPublicKey(request.GetPublicKey());
        return certGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", ca.Private));
    }
}
