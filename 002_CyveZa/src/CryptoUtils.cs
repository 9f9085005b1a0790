/*
 * Builds the pieces of a CMS SignedData message by hand with BouncyCastle, for a signature
 * produced elsewhere. BuildSignedAttributes creates the signed attribute SET; the caller encodes
 * it as [0] IMPLICIT, signs it, and passes both to EncodeSignedData. EncodeSignedData assembles
 * the SignerInfo, certificate set and encapsulated content, and can request an RFC 3161 timestamp
 * over the signature through a callback and attach it as an unsigned attribute. EncodeEccSignature
 * turns a raw r-then-s ECDSA signature into the DER SEQUENCE form that CMS expects.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using CyveZa.Classes;
using RenvaTec;

namespace CyveZa
{
    public class CryptoUtils
    {
        /// <summary>
        /// Wraps a timestamp token as the single signature-timestamp attribute; returns null for a
        /// null token so EncodeSignedData adds no unsigned attributes.
        /// </summary>
        private static Asn1EncodableVector BuildUnsignedAttributes(byte[] timeStampToken)
        {
            if (timeStampToken == null)
                return null;
            using (Asn1InputStream stream = new Asn1InputStream(timeStampToken))
            {
                // The token bytes must decode to one ASN.1 SEQUENCE, or the cast throws.
                Asn1EncodableVector timeStampAttribute = new Asn1EncodableVector(
                    PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
                    new DerSet((Asn1Sequence)stream.ReadObject())
                    );

                // This one-element vector becomes the contents of the unsignedAttrs SET built in
                // EncodeSignedData.
                return new Asn1EncodableVector(new DerSequence(timeStampAttribute));
            }
        }

        /// <summary>
        /// Returns the DER SET of signed attributes. The caller must sign exactly this encoding and
        /// pass it back to EncodeSignedData as pbAttrs, tagged [0] IMPLICIT.
        /// </summary>
        public static Asn1Object BuildSignedAttributes(
            byte[] pbDigest,
            X509Certificate signingCert,
            List<X509Crl> crls,
            bool isTimestamp
        )
        {
            //start sign cert attr
            var certHash = signingCert.GetEncoded().ComputeHash(CTDigestAlg.SHA256);
            // The ESSCertIDv2 names SHA-256 explicitly, matching the hash computed above over the
            // signing certificate's DER encoding.
            EssCertIDv2 essCertIDv2 = new EssCertIDv2(new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256,
         DerNull.Instance), certHash);
            var signingCertificateV2 = new SigningCertificateV2(new[] { essCertIDv2 });
            //end sign cert attr

            //start crl attr
            Asn1EncodableVector crlObjects = new Asn1EncodableVector();
            // With null or empty crls the CRL attribute is still emitted, holding an empty
            // SEQUENCE.
            if (crls != null && crls.Count > 0)
            {
                foreach (var crl in crls)
                    crlObjects.Add(new Asn1InputStream(crl.GetEncoded()).ReadObject());
            }

            // DerTaggedObject with only a tag number uses explicit tagging.
            DerTaggedObject taggedCrls = new DerTaggedObject(0, new DerSequence(crlObjects));
            //end crl attr

            //start Cms & content attr
            DerObjectIdentifier contentType = isTimestamp ? PkcsObjectIdentifiers.IdCTTstInfo : PkcsObjectIdentifiers.Data;
            //end Cms & content attr

            var signedAttr = new DerSet(
                new DerSequence(PkcsObjectIdentifiers.Pkcs9AtContentType, new DerSet(contentType)),
                new DerSequence(PkcsObjectIdentifiers.Pkcs9AtMessageDigest, new DerSet(new DerOctetString(pbDigest))),
                new DerSequence(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(signingCertificateV2)),
                new DerSequence(PkcsObjectIdentifiers.Pkcs9AtSigningTime, new DerSet(new DerUtcTime(DateTime.UtcNow))),
                new DerSequence(PkcsObjectIdentifiers.IdAAEtsSigPolicyID, new DerSet(DerNull.Instance)),
                new DerSequence(new DerObjectIdentifier("1.2.840.113583.1.1.8"), new DerSet(new DerSequence(taggedCrls)))
            );

            // The signing time comes from DateTime.UtcNow, so two calls give different bytes; the
            // encoding signed must come from the same returned object.
            return signedAttr;
        }

        /// <summary>
        /// Assembles a ContentInfo of type SignedData around an existing signature. pbAttrs must be
        /// the signed SET of attributes tagged [0] IMPLICIT, and pbSignature is placed unchanged.
        /// </summary>
        public static byte[] EncodeSignedData(X509Certificate signCert,
            List<X509Certificate> chainList,
            DerObjectIdentifier digestAlg,
            DerObjectIdentifier signAlg,
            byte[] pbAttrs,
            byte[] pbSignature,
            byte[] data,
            Func<byte[], SignHashResult> timeSignMethod,
            TIME_SIGN_DATA timeSignData
        )
        {
            // Only chainList certificates are embedded; signCert is used just for issuer and
            // serial number, so it must be in chainList to appear in the certificate set.
            Asn1EncodableVector certificates = new Asn1EncodableVector();
            foreach (X509Certificate certificate  in chainList)
            {
                certificates.Add(new Asn1InputStream(certificate.GetEncoded()).ReadObject());
            }
               
            Asn1Object timestampTag=null;
            if (timeSignMethod != null)
            {
                // The timestamp covers the signature value, not the content.
                var timestampHash = pbSignature.ComputeHash(CTDigestAlg.SHA256);

                TimeStampRequestGenerator tsqGenerator = new TimeStampRequestGenerator();
                tsqGenerator.SetCertReq(false);
                // The nonce mixes clock ticks and uptime so repeated requests differ.
                BigInteger nonce = BigInteger.ValueOf(DateTime.Now.Ticks + Environment.TickCount);
                    
                TimeStampRequest tsRequest = tsqGenerator.Generate(NistObjectIdentifiers.IdSha256.Id, timestampHash, nonce);
                byte[] requestBuf = tsRequest.GetEncoded();

                var resp = timeSignMethod(requestBuf);

                // On any other result the message is still built, just without a timestamp.
                if (resp.Result == RenvaTec.CTResult.SUCCESS)
                {
                    byte[] signedTsToken = resp.SignedHash;
                    var unsignedAttrsToken = BuildUnsignedAttributes(signedTsToken);
                    if (unsignedAttrsToken != null)
                    {
                        // [1] IMPLICIT SET is the unsignedAttrs field of SignerInfo.
                        timestampTag = new DerTaggedObject(false, 1, new DerSet(unsignedAttrsToken));
                    }
                }
            }

            Asn1EncodableVector signerInfo = new Asn1EncodableVector();
            // SignerInfo version 1 pairs with the issuerAndSerialNumber identifier on the next
            // line.
            signerInfo.Add(new DerInteger(1));
            signerInfo.Add(new DerSequence(Asn1Object.FromByteArray(signCert.IssuerDN.GetDerEncoded()),
                new DerInteger(signCert.SerialNumber)));
            //digAlg
            signerInfo.Add(new DerSequence(digestAlg, DerNull.Instance));
            // pbAttrs must already be the [0] IMPLICIT encoding of the DER SET; it is inserted in
            // place as the signedAttrs field without re-encoding.
            signerInfo.Add(Asn1Object.FromByteArray(pbAttrs));
            Asn1EncodableVector signAlgVec = new Asn1EncodableVector();
            signAlgVec.Add(signAlg);
            
            // RSASSA-PSS needs explicit parameters: the hash, MGF1 over the same hash, and the
            // salt length.
            if (signAlg == PkcsObjectIdentifiers.IdRsassaPss)
            {
                Asn1EncodableVector pssParamsVec = new Asn1EncodableVector();

                //digestAlg
                pssParamsVec.AddOptionalTagged(true, 0,
                    new DerSequence(digestAlg, DerNull.Instance)
                );

                //maskGenAlg
                pssParamsVec.AddOptionalTagged(true, 1,
                    new DerSequence(
                        PkcsObjectIdentifiers.IdMgf1,
                        new DerSequence(digestAlg, DerNull.Instance)
                    )
                );

                //saltLength

                var saltLen=digestAlg?.Id switch
                {
                    "1.3.14.3.2.26" => 20,
                    "2.16.840.1.101.3.4.2.1" => 32,
                    "2.16.840.1.101.3.4.2.2" => 48,
                    "2.16.840.1.101.3.4.2.3" => 64,
                    _ => 32
                };

                // The salt length is chosen from the digest OID above; a null or unlisted
                // digestAlg gives 32.
                pssParamsVec.AddOptionalTagged(true, 2,
                    new DerInteger(saltLen)
                );
                
                signAlgVec.Add(new DerSequence(pssParamsVec));
            }
            signerInfo.Add(new DerSequence(signAlgVec));

            // The signature bytes are placed unchanged; timestamp attributes, if any, must follow
            // them.
            signerInfo.Add(new DerOctetString(pbSignature));
            if (timestampTag != null)
            {
                signerInfo.Add(timestampTag);
            }

            DerSet signerInfos = new DerSet(new DerSequence(signerInfo));

            // With data the content is attached; with null data the message is detached and holds
            // only the content type.
            Asn1EncodableVector encapContentInfo = new Asn1EncodableVector();
            encapContentInfo.Add(CmsObjectIdentifiers.Data);
            if (data!=null)
                encapContentInfo.Add(new DerTaggedObject(0, new DerOctetString(data)));

            Asn1EncodableVector signedDataFields = new Asn1EncodableVector();
            // Version 3 when the encapsulated content is a TSTInfo token, as the branch below
            // places; version 1 for plain data.
            if(timeSignData!=null)
                signedDataFields.Add(new DerInteger(3));
            else
                signedDataFields.Add(new DerInteger(1));

            signedDataFields.Add(new DerSet(new DerSequence(digestAlg, DerNull.Instance)));
            // With timeSignData the encapsulated content is the signed token, and data is ignored.
            if (timeSignData!=null)
            {
                signedDataFields.Add(
                    new DerSequence(PkcsObjectIdentifiers.IdCTTstInfo, new DerTaggedObject(true, 0,
                    new DerOctetString(timeSignData.signedTsToken)))
                ); 
            }
            else
            {
                signedDataFields.Add(new DerSequence(encapContentInfo));
            }


            // [0] IMPLICIT SET is the certificates field.
            signedDataFields.Add(new DerTaggedObject(false, 0, new DerSet(certificates)));
            signedDataFields.Add(signerInfos);

            // Outer ContentInfo: the SignedData OID and the SignedData under explicit [0].
            Asn1Object signedData = new DerSequence(
                CmsObjectIdentifiers.SignedData,
                new DerTaggedObject(0, new DerSequence(signedDataFields))
            );

            return signedData.GetDerEncoded();
        }

        /// <summary>
        /// Input must be r and s of equal length back to back; a 64-byte input splits into two
        /// 32-byte halves, and with an odd length the last byte is ignored.
        /// </summary>
        public static byte[] EncodeEccSignature(byte[] rs)
        {
            int halfLength = rs.Length / 2;

            byte[] rBytes = new byte[halfLength];
            Array.Copy(rs, 0, rBytes, 0, halfLength);
            // Sign 1 reads the bytes as unsigned, so a high first bit gets a leading zero in the
            // DER INTEGER.
            BigInteger r = new BigInteger(1, rBytes);

            byte[] sBytes = new byte[halfLength];
            Array.Copy(rs, halfLength, sBytes, 0, halfLength);
            BigInteger s = new BigInteger(1, sBytes);

            DerSequence sequence = new DerSequence(new Asn1Encodable[]
            {
                new DerInteger(r),
                new DerInteger(s)
            });

            return sequence.GetDerEncoded();
        }
    }
}
