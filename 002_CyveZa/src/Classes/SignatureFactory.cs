using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using RenvaTec;

namespace CyveZa.Classes
{
    /// <summary>
    /// A BouncyCastle signature factory whose calculator gathers the bytes to sign and signs them when its
    /// result is asked for. The algorithm follows the certificate's key and the SIGN_DATA.
    /// </summary>
    public abstract class SignatureFactory : ISignatureFactory
    {
        protected SignatureFactory(X509Certificate2 certificate, SIGN_DATA signData)
        {
            SignData = signData;
            var keyAlg = certificate.GetKeyAlgorithm() == X9ObjectIdentifiers.IdECPublicKey.Id ? "WITHECDSA"
                : signData.RsaSigMode == RsaSigMode.PSS ? "WITHRSAANDMGF1" : "WITHRSA";
            AlgorithmDetails = new DefaultSignatureAlgorithmIdentifierFinder().Find(signData.DigestAlg + keyAlg);
        }

        protected SIGN_DATA SignData { get; }

        public object AlgorithmDetails { get; }

        public IStreamCalculator CreateCalculator() => new Calculator(this);

        protected abstract byte[] Sign(byte[] data);

        private class Calculator : IStreamCalculator
        {
            private readonly SignatureFactory _factory;
            private readonly MemoryStream _stream = new MemoryStream();

            public Calculator(SignatureFactory factory)
            {
                _factory = factory;
            }

            public Stream Stream => _stream;

            public object GetResult() => new SimpleBlockResult(_factory.Sign(_stream.ToArray()));
        }
    }
}
