using System;
using Org.BouncyCastle.X509;

namespace ValroTo.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Who answers: "APIC:" and this machine's name (a node's id starts "NODE:").
        /// </summary>
        public static String GetServerID()
        {
            return "APIC:" + Environment.MachineName;
        }

        public static String getNullableString(String value)
        {
            return value ?? "null";
        }

        /// <summary>
        /// Base URL of a server, ending in "/" so routes such as "prosignerapi/status" can be
        /// appended; null or empty gives an empty URL.
        /// </summary>
        public static String normalizeURL(String url)
        {
            if (String.IsNullOrEmpty(url))
                return String.Empty;
            url = url.Trim();
            return url.EndsWith("/") ? url : url + "/";
        }

        public static X509Certificate Base64ToBCCert(String b64Cert)
        {
            return new X509CertificateParser().ReadCertificate(Convert.FromBase64String(b64Cert));
        }
    }
}
