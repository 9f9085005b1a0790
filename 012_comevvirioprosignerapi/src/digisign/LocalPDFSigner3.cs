/*
 * Signs an in-memory PDF using signing settings fetched from the server: box position and size,
 * image, reason, certificate chain and policy. The private-key operation is delegated to the
 * server. Sign places or reuses "sig-N" signature fields and attaches a CMS signature whose
 * OnComputeSignature handler hashes the data locally. Only a DER DigestInfo is sent through
 * RemoteHashSigner, and the returned bytes become the signature value. Per-call parameters, login,
 * request data, policy and certificates are kept in fields that the PDF library's callbacks read,
 * so Sign runs entirely under one lock on the shared instance. Server settings are cached for 600
 * seconds per user, token index and JWT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Cms;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

using System.Drawing;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Annotations;
using Xfinium.Pdf.Forms;
using Xfinium.Pdf;
using Xfinium.Pdf.DigitalSignatures;
using ValroTo.Utils;
using com.evvirio.prosigner.api.cluster;
using log4net;
using com.evvirio.prosigner.logger.common;

namespace com.evvirio.prosigner.api.digisign
{
    public class LocalPDFSigner3
    {

        private enum HashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }

        /// <summary>
        /// Upper bound on how many signature fields CreateSignatureFields will add to a document.
        /// </summary>
        private static uint MAX_SIGNATURES_PER_DOC = 2;

        private PDFSignatureParams m_isigParams;
        private X509Objects m_signObjects;
        private APILoginResult m_loginRes;
        private SignaturePolicy m_policy;
        private AClientSideCluster m_Cluster;
        private RemoteSigWSData m_wsData;
        private CachedObject m_configCach;
        private string m_configKey;

        private static LocalPDFSigner3 m_instance = null;
        /// <summary>
        /// Lazily creates the shared instance. The cluster argument only matters on the first call;
        /// later calls return the existing instance with its original cluster.
        /// </summary>
        public static LocalPDFSigner3 Instance(AClientSideCluster cluster)
        {

            if (m_instance == null)
            {
                m_instance = new LocalPDFSigner3(cluster);
            }
            return m_instance;
        }
        /// <summary>
        /// Serializes Sign calls, because each one rewrites the fields that the signing callbacks
        /// read.
        /// </summary>
        private object mLock = new object();
        /**
         * constructor
         * 
         * @param cluster
         *            the cluster used to reach the signing service
         */
        private LocalPDFSigner3(AClientSideCluster cluster)
        {
            m_Cluster = cluster;
        }
        /// <summary>
        /// Decodes the base64 image from the parameters and stretches it over the whole widget box
        /// as its normal appearance. The widget's rectangle must already be set, either by
        /// ApplyVisualMark or by the existing field.
        /// </summary>
        private void ApplyVisualImage(PdfSignatureField toBeSigned, uint xOffSet = 0, uint yOffSet = 0)
        {
            /*
             * Adding a visual representation for the signature in its binary form
             */
            PdfImage signImage = new PdfImage(new MemoryStream(Convert.FromBase64String(m_isigParams.GetBase64Image())));


            // Only the first widget of the field is used for both size and appearance.
            PdfVisualRectangle position = toBeSigned.Widgets[0].VisualRectangle;
            PdfAnnotationAppearance signAppearance = new PdfAnnotationAppearance(position.Width, position.Height);
            // The image fills the box.
            signAppearance.Graphics.DrawImage(signImage, 0, 0, signAppearance.Width, signAppearance.Height);

            toBeSigned.Widgets[0].NormalAppearance = signAppearance;
        }
        /// <summary>
        /// Positions the field's widget from the parameters, which Sign fills from the config's X,
        /// Y, width and height in that order. The offset shifts only the first pair. Example: X=100
        /// with xOffset=150 gives a rectangle starting at 250.
        /// </summary>
        private void ApplyVisualMark(PdfSignatureField toBeSigned, uint xOffSet = 0, uint yOffSet = 0)
        {
            PDFSignatureParams ip = m_isigParams;
            PdfBrush tBrush = new PdfBrush(PdfRgbColor.Black);
            PdfStandardFont tFont = new PdfStandardFont(PdfStandardFontFace.Helvetica, ip.GetFontSize());

            int URX = ip.GetURX();
            int URY = ip.GetURY();
            int LLX = ip.GetLLX();
            int LLY = ip.GetLLY();

            URX += (int)xOffSet;
            URY += (int)yOffSet;
            toBeSigned.Widgets[0].VisualRectangle = new PdfVisualRectangle(URX, URY, LLX, LLY);
        }
        /// <summary>
        /// The signer certificate is converted from BouncyCastle to X509Certificate2 through its
        /// DER encoding, so it carries no private key. The signature value itself comes from the
        /// OnComputeSignature handler.
        /// </summary>
        private PdfCmsDigitalSignature CreateNewSignature()
        {
            PDFSignatureParams ip = m_isigParams;

            // create x509 certificate
            X509Certificate2 certificate = new X509Certificate2(m_signObjects.GetSigningCertificate().GetEncoded());

            PdfCmsDigitalSignature signature = new PdfCmsDigitalSignature();
            // Must agree with the SHA256 digest that OnComputeSignature computes and labels in the
            // DigestInfo.
            signature.SignatureDigestAlgorithm = PdfDigitalSignatureDigestAlgorithm.SHA256;
            signature.Location = ip.GetLocation();
            signature.ContactInfo = ip.GetContact();
            signature.Reason = ip.GetReason();
            signature.Certificate = certificate;


            signature.OnComputeSignature += new ComputeSignature(OnComputeSignature);

            // Apply Signature Policy
            ApplyPolicy(signature);

            return signature;
        }
        /// <summary>
        /// Each enabled policy feature adds one piece: the whole chain, a SHA256 timestamp handler
        /// or a CRL handler. Features that are off leave the library defaults.
        /// </summary>
        private void ApplyPolicy(PdfCmsDigitalSignature ds)
        {

            if (m_policy.IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER.EMBED_CHAIN))
            {
                ds.CertificateIncludeOption = PdfX509CertificateIncludeOption.WholeChain;
                // The include option is set to WholeChain even when no chain object is available
                // to assign.
                if (m_signObjects.GetSigningCertificateChain_MSObject() != null)
                {
                    ds.CertificateChain = m_signObjects.GetSigningCertificateChain_MSObject().ToArray();
                }
            }


            if (m_policy.IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER.EMBED_TIMESTAMP))
            {
                ds.TimestampDigestAlgorithm = PdfDigitalSignatureDigestAlgorithm.SHA256;
                ds.OnSignatureTimestampNeeded += new SignatureTimestampNeeded(OnTimeStampNeeded);
            }
            if (m_policy.IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER.EMBED_CRL))
            {
                ds.OnCrlInformationNeeded += new CrlInformationNeeded(OnCRLNeeded);
            }
        }
        /// <summary>
        /// Feature set used when reopening an already signed document. It loads form fields and
        /// page annotations, which hold the signature widgets, and turns off the other listed
        /// parts.
        /// </summary>
        private PdfDocumentFeatures GetPdfDocumentFeatures()
        {
            return new PdfDocumentFeatures
            {
                EnableDocumentFileAttachments = false,
                EnableDocumentFormFields = true,
                EnableDocumentJavaScriptFragments = false,
                EnableDocumentNamedDestinations = false,
                EnableDocumentOutline = false,
                EnablePageAnnotations = true,
                EnablePageGraphics = false
            };
        }
        private bool HasSignatureField(PdfFixedDocument document, uint sigindex)
        {
            string fname = "sig-" + sigindex;
            if (document == null) return false;

            return document.Form.Fields[fname] != null;
        }
        /// <summary>
        /// Uses the indexer result directly, so call it only after HasSignatureField has confirmed
        /// the field exists.
        /// </summary>
        private bool HasSignature(PdfFixedDocument document, uint sigindex)
        {
            string fname = "sig-" + sigindex;
            return !string.IsNullOrEmpty((string)document.Form.Fields[fname].Value);
        }
        private bool HasAtLeastOneSignature(PdfFixedDocument document)
        {
            // The && short-circuit keeps HasSignature from running on a missing field. Only sig-0
            // decides whether a document counts as signed.
            return (HasSignatureField(document, 0) && HasSignature(document, 0));
        }
        /// <summary>
        /// A count above MAX_SIGNATURES_PER_DOC throws, and a count of 0 adds no fields. Any
        /// existing sig-0 field makes it throw, even an unsigned one.
        /// </summary>
        private void CreateSignatureFields(PdfFixedDocument document, uint count)
        {
            if (count < 0 || count > MAX_SIGNATURES_PER_DOC)
            {
                throw new Exception("Invalid signature fields count range, must bigger then 0 and smaller then " + MAX_SIGNATURES_PER_DOC);
            }
            if (HasSignatureField(document, 0))
            {
                throw new Exception("Unable apply multiple signatures, the document allready contains previous signatures.");

            }

            PDFSignatureParams ip = m_isigParams;
            uint xOffset = 0;
            uint yOffset = 0;


            for (uint i = 0; i < count; i++)
            {
                // Each field is shifted right by i times the width, because LLX holds the config's
                // Width. With a width of 150, sig-0 sits at X and sig-1 at X+150.
                xOffset = i * (uint)ip.GetLLX();
                yOffset = 0;

                // An empty or unknown value, or an exception from GetSigPage, falls back to
                // "first". Both "last" and "all" put the field on the last page only.
                string showOnPage = "first";
                try
                {
                    showOnPage = ip.GetSigPage();
                    if ((string.IsNullOrEmpty(showOnPage)) || ((showOnPage != "first") && (showOnPage != "last") && (showOnPage != "all")))
                    {
                        throw new Exception("Invalid signature parameter - showonpage ");
                    }
                }
                catch (Exception E)
                {
                    showOnPage = "first";
                }


                if (showOnPage == "first")
                {
                    PdfSignatureField field = new PdfSignatureField("sig-" + i);
                    ApplyVisualMark(field, xOffset, yOffset);
                    document.Pages[0].Fields.Add(field);
                }
                else
                {
                    // Count-1 is the last page. For a one-page document, this is the same page as
                    // "first".
                    int currentPageCount = document.Pages.Count;
                    PdfSignatureField field = new PdfSignatureField("sig-" + i);
                    ApplyVisualMark(field, xOffset, yOffset);
                    document.Pages[currentPageCount - 1].Fields.Add(field);
                }
            }
        }

        /// <summary>
        /// Returns the position N of the first "sig-N" field with an empty value, or -1 when every
        /// one is filled or there are none. Other form fields are skipped.
        /// </summary>
        private int GetNextInLine(PdfFixedDocument document)
        {
            PdfFieldCollection fields = document.Form.Fields;
            if (fields == null || fields.Count == 0) return -1;
            int i = 0;
            foreach (PdfField field in fields)
            {
                // i counts filled sig- fields in collection order rather than reading N from a
                // name. It therefore equals N only when the fields are iterated in index order.
                if (!field.Name.StartsWith("sig-")) continue;
                if (string.IsNullOrEmpty((string)field.Value))
                {
                    break;
                }
                i++;
            }

            // Example: sig-0 filled and sig-1 empty gives i=1, which exists, so the result is 1.
            // With both filled, i=2, and because sig-2 does not exist the result is -1.
            if (HasSignatureField(document, (uint)i)) return i;

            return -1;

        }
        /**
         * sign the PDF file on PDF server.
         * 
         * @return PDF signature result informs user about errors and shows the result of the pdf signature server
         */

        public SignatureActionResult Sign(APILoginResult loginRes, RemoteSigWSData wsData, ISigParams sp, SignaturePolicy _policy = null)
        {
            lock (mLock)
            {
                // The cast throws if sp is not a PDFSignatureParams.
                m_isigParams = (PDFSignatureParams)sp;



                // The result starts as SUCCESS with no buffer. Only the config failure returns
                // early with another code; every other failure throws.
                SignatureActionResult resp = new SignatureActionResult() { resultBuffer = null, actionRes = ACTION_RESULT.SUCCESS };
                m_wsData = wsData;

                CRYPTO_SIGN_CONFIG_REPLY resConfig = null;
                // The server config is cached for 600 seconds, for the user, key and login it was
                // fetched for. A failed fetch leaves the old cache in place and returns
                // SIGNATURE_CONFIG_FAILURE.
                string configKey = wsData.cryptoUserID + "<->" + wsData.tokenindex + "<->" + loginRes?.jwt_token;
                // Refetches when there is no cache, when the cache has expired or when the user,
                // token index or JWT differs. A null loginRes contributes an empty JWT segment
                // here.
                if ((m_configCach == null) || (!m_configCach.isValid()) || (m_configKey != configKey))
                {
                    resConfig = RemoteHashSigner.GetSigConfig(loginRes, wsData.cryptoUserID, wsData.tokenindex, m_Cluster);
                    if (resConfig.returncode != API_RETURN_CODE.SUCCESS)
                    {
                        resp.actionRes = ACTION_RESULT.SIGNATURE_CONFIG_FAILURE;
                        return resp;
                    }
                    m_configCach = new CachedObject(resConfig, 600);
                    m_configKey = configKey;
                }

                resConfig = (CRYPTO_SIGN_CONFIG_REPLY)m_configCach.GetObject();
                // The config's X, Y, Width and Height go into URX, URY, LLX and LLY.
                // ApplyVisualMark and the field offsets rely on this mapping.
                m_isigParams.SetURX(resConfig.XCordinate, false);
                m_isigParams.SetURY(resConfig.YCordinate, false);
                m_isigParams.SetLLX(resConfig.Width, false);
                m_isigParams.SetLLY(resConfig.Height, false);
                m_isigParams.SetImageOnly(resConfig.ImageOnly == 1, false);
                m_isigParams.SetBase64Image(resConfig.ImageBase64, false);

                m_isigParams.SetSigPage(resConfig.Sigpage, false);
                m_isigParams.SetFontID(resConfig.FontID, false);
                m_isigParams.SetReason(resConfig.Reason, true);
                m_isigParams.SetContact(resConfig.Contact, true);
                // Sets how many fields a fresh document gets and the highest slot a signed
                // document may fill.
                m_isigParams.SetMaxSigCount(resConfig.MaxSigCount);
                m_isigParams.SetLocation(resConfig.Location, true);

                m_loginRes = loginRes;

                // The policy is rebuilt from the server's PolicyId on every call.
                m_policy = new SignaturePolicy((SIG_POLICY_IDENTIFIER)resConfig.PolicyId);

                resp.actionRes = ACTION_RESULT.SUCCESS;
                m_signObjects = new X509Objects();


                List<Org.BouncyCastle.X509.X509Certificate> fullChain = new List<Org.BouncyCastle.X509.X509Certificate>();

                foreach (string cert in resConfig.ChainB64Values)
                {
                    fullChain.Add(Utils.Base64ToBCCert(cert));
                }
                // The first chain entry is taken as the signer certificate and also stays in the
                // full chain. An empty chain list throws here.
                m_signObjects.SetSigningCertificate(Utils.Base64ToBCCert(resConfig.ChainB64Values[0]));
                m_signObjects.SetSigningCertificateChain(fullChain);


                byte[] fileBuffer = m_isigParams.GetFileBuffer();

                MemoryStream mso = new MemoryStream(fileBuffer.Length);
                for (int i = 0; i < fileBuffer.Length; i++) mso.WriteByte(fileBuffer[i]);



                PdfFixedDocument docup = new PdfFixedDocument(mso);
                docup.PdfVersion = PdfVersion.Ver_1_7;
                PdfSignatureField field = null;

                // A signed sig-0 means the document is reopened and the next empty slot is filled.
                // Otherwise fields are created and sig-0 is signed, which throws if an unsigned
                // sig-0 already exists.
                if (HasAtLeastOneSignature(docup))
                {
                    docup = new PdfFixedDocument(mso, GetPdfDocumentFeatures());
                    int nextSlot = GetNextInLine(docup);
                    // Slots run from sig-0 to sig-(MaxSigCount-1).
                    if ((nextSlot < 0) || (nextSlot >= m_isigParams.GetMaxSigCount()))
                    {
                        throw new Exception("Document is allready fully signed ");
                    }
                    field = (PdfSignatureField)docup.Form.Fields["sig-" + nextSlot];

                }
                else
                {
                    CreateSignatureFields(docup, (uint)m_isigParams.GetMaxSigCount());
                    field = (PdfSignatureField)docup.Form.Fields["sig-0"];

                }

                PdfCmsDigitalSignature signature = CreateNewSignature();
                field.Signature = signature;
                // Runs after the signature is attached and relies on the widget rectangle already
                // placed.
                ApplyVisualImage(field);

                // Saves into the same stream the document was loaded from. ToArray returns the
                // stream's entire contents regardless of its position.
                docup.Save(mso);
                resp.resultBuffer = mso.ToArray();
                return resp;
            }
        }
        private void OnComputeSignature(PdfCmsDigitalSignature cmsSignature, PdfComputeSignatureEventData csed)
        {
            byte[] hash = null;
            byte[] digestInfo = null;
            // Fixed to SHA256, so only that case runs, matching the digest algorithm set in
            // CreateNewSignature. Each case pairs a digest with its algorithm's OID.
            HashAlgorithm hashAlgorithm = HashAlgorithm.SHA256;
            switch (hashAlgorithm)
            {
                case HashAlgorithm.SHA1:
                    hash = ComputeDigest(new Org.BouncyCastle.Crypto.Digests.Sha1Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(hash, "1.3.14.3.2.26");
                    break;
                case HashAlgorithm.SHA256:
                    hash = ComputeDigest(new Org.BouncyCastle.Crypto.Digests.Sha256Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.1");
                    break;
                case HashAlgorithm.SHA384:
                    hash = ComputeDigest(new Org.BouncyCastle.Crypto.Digests.Sha384Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.2");
                    break;
                case HashAlgorithm.SHA512:
                    hash = ComputeDigest(new Org.BouncyCastle.Crypto.Digests.Sha512Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.3");
                    break;
            }

            // A null login comes back as an INVALID_TOKEN reply, and like any non-success reply it
            // is thrown here with the reply's text.
            CRYPTO_SIGN_REPLY response = RemoteHashSigner.Sign(m_loginRes, digestInfo, m_wsData, m_Cluster);
            if (response.returncode != API_RETURN_CODE.SUCCESS)
            {
                throw new Exception(response.ToString());
            }
            csed.Signature = response.bufferout;
        }

        /// <summary>
        /// Computes the hash value of the provided data using a specified hash algorithm.
        /// </summary>
        private byte[] ComputeDigest(IDigest digest, byte[] data)
        {
            if (digest == null)
            {
                throw new ArgumentNullException("digest");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The buffer is sized by the digest, for example 32 bytes for SHA256. Reset ensures a
            // reused digest object starts fresh.
            byte[] buffer = new byte[digest.GetDigestSize()];
            digest.Reset();
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(buffer, 0);
            return buffer;
        }

        /// <summary>
        /// Creates a DigestInfo according to http://tools.ietf.org/html/rfc3447#section-9.2.
        /// </summary>
        private byte[] CreateDigestInfo(byte[] hash, string hashOid)
        {
            // DigestInfo carries the algorithm with NULL parameters. For SHA256 this wraps 32
            // hash bytes.
            return new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(hashOid), DerNull.Instance), hash).GetDerEncoded();
        }


        private void OnTimeStampNeeded(PdfTimeStampEventData data)
        {
        }

        /// <summary>
        /// Every failure leaves CrlResponse unset, so signing continues without a CRL. This covers
        /// a missing URL, a loader result other than SUCCESS, a null CRL and any exception.
        /// </summary>
        private void OnCRLNeeded(PdfCrlEventData data)
        {
            try
            {
                // get crl url for the signing certificate.
                string url = data.CrlUrl;
                if (url == null) { return; }

                X509Crl crl = null;
                if (CRLLoader.LFCOC(url, out crl) != ACTION_RESULT.SUCCESS)
                {
                    return;
                }

                // check if crl loaded succefully.
                if (crl == null) { return; }

                // set pdf crl response 
                data.CrlResponse = crl.GetEncoded();
            }
            catch (Exception ex)
            {
                // ingore all exceptions
            }
        }

    }
}
