/*
 * Maps CTDigestAlg values to the digest OIDs that BouncyCastle uses in ASN.1: SHA-1 from the OIW
 * arc and the SHA-2 family from NIST.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using RenvaTec;

namespace CyveZa.Classes
{
    public static class Mappings
    {
        /// <summary>
        /// The digest algorithm's OID.
        /// </summary>
        public static DerObjectIdentifier CTDigest2HashAlg(CTDigestAlg digestAlg)
        {
            // Any value not listed, SHA256 included, falls to the default and gets SHA-256's OID.
            switch (digestAlg)
            {
                case CTDigestAlg.SHA1:
                    return OiwObjectIdentifiers.IdSha1;
                case CTDigestAlg.SHA384:
                    return NistObjectIdentifiers.IdSha384;
                case CTDigestAlg.SHA512:
                    return NistObjectIdentifiers.IdSha512;
                default:
                    return NistObjectIdentifiers.IdSha256;
            }
        }
    }
}
