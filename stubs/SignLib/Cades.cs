// Stand-in for SignLib.Cades, the CAdES signer and verifier of the commercial SignLib library (it can't be had).
// Both are licensed: signing and opening a signed file for verification refuse, since no serial number is valid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SignLib.Cades
{
    public class CadesSignature
    {
        private readonly string serialNumber;

        public CadesSignature(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public X509Certificate2 DigitalSignatureCertificate { get; set; }
        public TimeStampingSettings TimeStamping { get; } = new TimeStampingSettings();

        public byte[] ApplyDigitalSignature(string fileName)
        {
            // Throws for every serial number, unlike the library, whose signer returns the signed
            // file's bytes.
            throw SerialNumber.NotValid(serialNumber);
        }
    }

    public class CadesVerify
    {
        public CadesVerify(string fileName, string serialNumber)
            : this(File.ReadAllBytes(fileName), serialNumber)
        {
        }

        public CadesVerify(byte[] signedData, string serialNumber)
        {
            // Throws for every serial number, so the properties below are never set, unlike the
            // library's verifier, which reads the signed data.
            throw SerialNumber.NotValid(serialNumber);
        }

        public string DocumentName { get; private set; }
        public byte[] UnsignedDocument { get; private set; }
        public List<CadesSignatureInfo> Signatures { get; private set; }
    }

    public class CadesSignatureInfo
    {
        public bool SignatureIsValid { get; internal set; }
        public X509Certificate2 SignatureCertificate { get; internal set; }
        public DateTime SignatureTime { get; internal set; }
        public Oid HashAlgorithm { get; internal set; }
        public bool SignatureIsTimestamped { get; internal set; }
        public TimestampInfo TimestampInfo { get; internal set; }
    }

    public class TimestampInfo
    {
        public DateTime SignatureTime { get; internal set; }
        public X509Certificate2 TsaCertificate { get; internal set; }
        public Oid HashAlgorithm { get; internal set; }
        public Oid Policy { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string Nonce { get; internal set; }
        public string TsaServerName { get; internal set; }
        public TimestampAccuracy Accuracy { get; internal set; }
    }

    public class TimestampAccuracy
    {
        public string Seconds { get; internal set; }
        public string Milliseconds { get; internal set; }
        public string Microseconds { get; internal set; }
    }
}
