/*
 * Wraps a certificate's DER bytes as PEM: Base64 lines of 76 characters between the BEGIN and END
 * CERTIFICATE lines.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace dalbeLix.Certificates
{
    public class CertificateVerify
    {
        public string ExportToPem(X509Certificate2 cert)
        {
            return "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----";
        }
    }
}
