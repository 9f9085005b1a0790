/*
 * Signs a PDF with a key held by a remote service. Sign loads the signing configuration (cached
 * per user, token index and login token) and applies its layout to the caller's
 * PDFSignatureParams. It then builds the certificate chain, adds signature fields with a visible
 * appearance and saves the document. On save, Xfinium.Pdf raises OnComputeSignature, which hashes
 * the message, wraps the hash in a DigestInfo and sends it to RemoteHashSigner.Sign. That callback
 * reads m_loginRes, m_wsData and m_Cluster, so Sign sets them before Save, and the one shared
 * instance serves one Sign at a time. OnCRLNeeded, attached only under a CRL policy, supplies CRL
 * bytes.
 */
using Org.BouncyCastle.Crypto.Digests;
using ValroTo.Utils;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Xfinium.Pdf;
using Xfinium.Pdf.Annotations;
using Xfinium.Pdf.DigitalSignatures;
using Xfinium.Pdf.Forms;
using Xfinium.Pdf.Graphics;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using com.evvirio.prosigner.logger.common;
using com.evvirio.prosigner.api.cluster;
using com.evvirio.prosigner.api.digisign;

namespace com.evvirio.prosigner.api
{
    /// <summary>
    /// One instance is shared process-wide, so the fields below carry the state of the Sign call in
    /// progress over to the signing callbacks.
    /// </summary>
    public class LocalXMLSigner
    {
        // digesting alg that is used to sign a PDF Document.
        private enum HashAlgorithm { SHA1, SHA256, SHA384, SHA512 }
        ISigParams m_isigParams;
        // Holds PC devece certificate and certificate chain.
        X509Objects m_signObjects;
        // Login Data used for signing process
        APILoginResult m_loginRes;
        // Signature policy
        SignaturePolicy m_policy;
        /// <summary>
        /// Used both for fetching the signing configuration and for the remote hash-signing call.
        /// </summary>
        private AClientSideCluster m_Cluster;
        private static LocalXMLSigner m_instance;
        /// <summary>
        /// Set at the start of Sign and read by OnComputeSignature to address the remote key.
        /// </summary>
        private RemoteSigWSData m_wsData;
        /// <summary>
        /// The cached configuration reply. m_configKey records which user, token index and login
        /// token it was fetched for.
        /// </summary>
        private CachedObject m_configCach;
        private string m_configKey;

        /// <summary>
        /// Creates the instance on first use. The cluster passed in later calls is ignored, so
        /// every caller shares the first cluster.
        /// </summary>
        public static LocalXMLSigner Instance(AClientSideCluster cluster)
        {
            if(m_instance == null)
                m_instance = new LocalXMLSigner(cluster);
            return m_instance;
        }

        private LocalXMLSigner(AClientSideCluster cluster)
        {
            this.m_Cluster = cluster;
        }

        /// <summary>
        /// Casts sp to PDFSignatureParams, so any other ISigParams type throws InvalidCastException
        /// here. Calls run one at a time, because OnComputeSignature reads this call's fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public SignatureActionResult Sign(APILoginResult loginRes, 
                                          RemoteSigWSData wsData,
                                          ISigParams sp,
                                          SignaturePolicy _policy = null)
        {
            LoggerManager.Instance().GetLogger().ToLog("@LocalXMLSigner");
            PDFSignatureParams pdfParams = (PDFSignatureParams)sp;
            SignatureActionResult ret = new SignatureActionResult
            {
                resultBuffer = null,
                actionRes = ACTION_RESULT.OK
            };

            // Stored before the document is saved, because the signing callback has no other way
            // to reach the request data.
            m_wsData = wsData;

            // Read Configuration
            CRYPTO_SIGN_CONFIG_REPLY tmpConfig = null;

            // fetch signature config
            // if using cache avoid calling CO; the cache serves only the user, key and login it was
            // fetched for
            string configKey = wsData.cryptoUserID + "<->" + wsData.tokenindex + "<->" + loginRes?.jwt_token;
            // Example: the same user and token index but a new jwt_token gives a different key, so
            // the configuration is fetched again even if the cache is still valid.
            if (m_configCach == null || !m_configCach.isValid() || m_configKey != configKey)
            {
                // Runs only when there is no cached config for this user, key and login or it has
                // expired, which keeps remote calls to one per cache lifetime.
                tmpConfig = RemoteHashSigner.GetSigConfig(loginRes, wsData.cryptoUserID, wsData.tokenindex, m_Cluster);
                // On failure Sign returns ERROR_CANT_SIGN with a null resultBuffer, and the
                // previous cache and key are left as they were.
                if (tmpConfig.returncode != API_RETURN_CODE.OK)
                {
                    ret.actionRes = ACTION_RESULT.ERROR_CANT_SIGN;
                    return ret;
                }
                // Cached for 600 as passed to CachedObject.
                m_configCach = new CachedObject(tmpConfig, 600);
                // Storing the key together with the cache lets the next call with the same user,
                // token index and login reuse it.
                m_configKey = configKey;
            }

            // Reads from the cache both when it was just filled and when it was reused.
            tmpConfig = (CRYPTO_SIGN_CONFIG_REPLY)m_configCach.GetObject();

            // applying default config from server
            pdfParams.SetURX(tmpConfig.XCordinate, true);
            pdfParams.SetURY(tmpConfig.YCordinate, true);
            // The configured width and height go into the LLX/LLY slots, and X/Y go into URX/URY.
            // The drawing code below reads them back the same way: URX/URY as the box origin and
            // LLX/LLY as the image size.
            pdfParams.SetLLX(tmpConfig.Width, true);
            pdfParams.SetLLY(tmpConfig.Height, true);
            pdfParams.SetImageOnly(tmpConfig.ImageOnly == 1, true);
            pdfParams.SetBase64Image(tmpConfig.ImageBase64, true);
            pdfParams.SetContact(tmpConfig.Contact, true);
            // This policy, built from the configured id, decides which handlers are attached
            // below.
            m_policy = new SignaturePolicy((SIG_POLICY_IDENTIFIER)tmpConfig.PolicyId);

            ret.actionRes = ACTION_RESULT.OK;
            m_signObjects = new X509Objects();
            List<Org.BouncyCastle.X509.X509Certificate> tmpChain = new List<Org.BouncyCastle.X509.X509Certificate>();

            // Every configured certificate is decoded into the chain, the signing certificate
            // included.
            foreach (string certB64 in tmpConfig.ChainB64Values)
            {
                tmpChain.Add(Utils.Base64ToBCCert(certB64));
            }

            // The first chain entry is taken as the signing certificate; an empty list throws
            // here.
            m_signObjects.SetSigningCertificate(Utils.Base64ToBCCert(tmpConfig.ChainB64Values[0]));
            m_signObjects.SetSigningCertificateChain(tmpChain);

            // creating x509Certificate2 object that contains the signing Certificate.
            X509Certificate2 sigCert = new X509Certificate2(m_signObjects.GetSigningCertificate().GetEncoded());

            // The source PDF comes from the parameters' buffer and is written back as PDF 1.6.
            PdfFixedDocument document = new PdfFixedDocument(new MemoryStream(pdfParams.GetFileBuffer()));
            document.PdfVersion = PdfVersion.v16;
            PdfBrush brush = new PdfBrush(PdfRgbColor.Black);
            PdfStandardFont font = new PdfStandardFont(PdfStandardFontFace.Helvetica, pdfParams.GetFontSize());

            PdfCmsDigitalSignature signature = new PdfCmsDigitalSignature();
            // SHA-256 matches the hash that OnComputeSignature always computes.
            signature.SignatureDigestAlgorithm = PdfDigitalSignatureDigestAlgorithm.Sha256;
            signature.CertificateIncludeOption = PdfX509CertificateIncludeOption.WholeChain;
            signature.Location = pdfParams.GetLocation();
            signature.Certificate = sigCert;
            // Runs when the document is saved and reads the fields set at the end of Sign.
            signature.OnComputeSignature += OnComputeSignature;
            if (m_policy.IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER.TIMESTAMP))
            {
                signature.OnSignatureTimestampNeeded += OnTimeStampNeeded;
            }
            if (m_policy.IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER.CRL))
            {
                signature.OnCrlInformationNeeded += OnCRLNeeded;
            }
            if (m_policy.IsFeatureOn(SIG_POLICY_FEATURE_IDENTIFIER.CERTIFICATE_CHAIN))
            {
                signature.CertificateIncludeOption = PdfX509CertificateIncludeOption.WholeChain;
                // The chain is passed to the library only when the policy includes the
                // certificate-chain feature.
                signature.CertificateChain = m_signObjects.GetSigningCertificateChain_MSObject().ToArray();
            }
            signature.Reason = pdfParams.GetReason();

            // Fields are named sig-0, sig-1 and so on, and all of them are added to the page. Only
            // the first one receives the signature, and a count of zero throws at the first field
            // access.
            int maxSigCount = pdfParams.GetMaxSigCount();
            int fieldIndex = 0;
            PdfSignatureField[] fields = new PdfSignatureField[maxSigCount];
            for (int i = 0; i < maxSigCount; i++)
            {
                fields[i] = new PdfSignatureField("sig-" + i.ToString());
            }

            PdfImage image = new PdfImage(new MemoryStream(Convert.FromBase64String(pdfParams.GetBase64Image())));
            int llx = pdfParams.GetLLX();
            int lly = pdfParams.GetLLY();
            int urx = pdfParams.GetURX();
            int ury = pdfParams.GetURY();
            int textY = 10;
            int lineHeight = 15;
            string contact = pdfParams.GetContact();
            // The widget is as wide as the image, plus 150 points for the text column unless it is
            // image-only. Example: an image width of 100 gives a widget 250 wide.
            int width = llx;
            int height = lly;
            if (!pdfParams.ImageOnly())
            {
                width += 150;
            }

            // With one page the loop runs once, so page and fieldIndex are both 0.
            int pagesToSign = 1;
            for (int page = 0; page < pagesToSign; page++)
            {
                fields[fieldIndex].Signature = signature;
                PdfFieldWidget widget = fields[fieldIndex].Widgets[0];
                // The box starts at the configured X/Y and spans the widget width and the image
                // height.
                widget.VisualRectangle = new PdfVisualRectangle(urx, ury, width, height);
                PdfAnnotationAppearance appearance = new PdfAnnotationAppearance(width, height);
                if (!pdfParams.ImageOnly())
                {
                    if (!string.IsNullOrEmpty(contact))
                    {
                        // The text sits 5 points right of the image. Lines are drawn at y = 10, 25
                        // and 40, because textY grows before each later line; with no contact, the
                        // reason still starts at 25.
                        appearance.Graphics.DrawString("Signed By: " + contact, font, brush, llx + 5, textY);
                    }
                    if (!string.IsNullOrEmpty(signature.Reason))
                    {
                        appearance.Graphics.DrawString("Reason: " + signature.Reason, font, brush, llx + 5, textY += lineHeight);
                    }
                    appearance.Graphics.DrawString("Date: " + signature.SignatureDate.ToShortDateString(), font, brush, llx + 5, textY += lineHeight);
                    // The image fills the left part of the appearance, from the origin to its
                    // configured width and height.
                    appearance.Graphics.DrawImage(image, 0, 0, llx, lly);
                }
                else
                {
                    appearance.Graphics.DrawImage(image, 0, 0, llx, lly);
                }

                // Every field is added to the signed page, not just the signed one.
                for (int i = 0; i < maxSigCount; i++)
                {
                    document.Pages[page].Fields.Add(fields[i]);
                }

                // For a page rotated 270 degrees, this matrix maps (x, y) to (y, width − x). That
                // turns the drawing a quarter turn and shifts it by its width so it stays inside
                // the box.
                if (fields[page].Widgets[0].Page.Rotation == 270)
                {
                    appearance.Matrix = new PdfMatrix(0, -1, 1, 0, 0, appearance.Width);
                }
                widget.NormalAppearance = appearance;
            }

            // These are assigned before Save because OnComputeSignature runs during Save and reads
            // m_loginRes. m_policy is replaced by the caller's argument after the configured
            // policy has chosen the handlers.
            m_isigParams = sp;
            m_policy = _policy;
            m_loginRes = loginRes;

            MemoryStream output = new MemoryStream();
            document.Save(output);
            ret.resultBuffer = output.ToArray();
            return ret;
        }

        /// <summary>
        /// May be called more than once per signature. Each call hashes MessageToSign, has the
        /// remote service sign the DigestInfo, and hands back the raw signature bytes.
        /// </summary>
        private void OnComputeSignature(PdfCmsDigitalSignature cmsSignature, PdfComputeSignatureEventData csed)
        {
            byte[] digest = null;
            byte[] digestInfo = null;

            // The algorithm is fixed to SHA-256, so only that case runs.
            HashAlgorithm hashAlgorithm = HashAlgorithm.SHA256;
            switch (hashAlgorithm)
            {
                case HashAlgorithm.SHA1:
                    digest = ComputeDigest(new Sha1Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(digest, "1.3.14.3.2.26"); // OID for SHA1 
                    break;
                case HashAlgorithm.SHA256:
                    digest = ComputeDigest(new Sha256Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(digest, "2.16.840.1.101.3.4.2.1"); // OID for SHA256 
                    break;
                case HashAlgorithm.SHA384:
                    digest = ComputeDigest(new Sha384Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(digest, "2.16.840.1.101.3.4.2.2"); // OID for SHA384 
                    break;
                case HashAlgorithm.SHA512:
                    digest = ComputeDigest(new Sha512Digest(), csed.MessageToSign);
                    digestInfo = CreateDigestInfo(digest, "2.16.840.1.101.3.4.2.3"); // OID for SHA512 
                    break;
            }

            // this method maybe called several times during a signature process, usually once or twice.
            // Xfinium.Pdf automatically decides how many times to call this method.
            CRYPTO_SIGN_REPLY sres = RemoteHashSigner.Sign(m_loginRes, digestInfo, m_wsData, m_Cluster);
            // A failed remote signature is raised as an exception whose message is the reply text,
            // and csed.Signature stays unset.
            if (sres.returncode != API_RETURN_CODE.OK)
            {
                throw new Exception(sres.ToString());
            }
            // The remote reply bytes become the CMS signature value.
            csed.Signature = sres.bufferout;
        }

        /// <summary>
        /// Computes the digest of the message signature using the specified digest algorithm.
        /// </summary>
        /// <param name="digest">Specifies the digest algorithm.</param>
        /// <param name="data">Specifies the message to be hashed.</param>
        /// <returns>Returns a message digest.</returns>
        private byte[] ComputeDigest(Org.BouncyCastle.Crypto.IDigest digest, byte[] data)
        {
            if (digest == null)
            {
                throw new ArgumentNullException("digest");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The result is sized by the algorithm, for example 32 bytes for SHA-256.
            byte[] result = new byte[digest.GetDigestSize()];
            // Reset clears any earlier input, so a reused digest object starts fresh.
            digest.Reset();
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(result, 0);
            return result;
        }
        /// <summary>
        /// Returns the specified hash wrapped into a structure prescribed by the PKCS #1 standard.
        /// </summary>
        /// <param name="hash">Specifies the hash.</param>
        /// <param name="hashOid">Specifies the has oid.</param>
        /// <returns></returns>
        private byte[] CreateDigestInfo(byte[] hash, string hashOid)
        {
            // The parameters are encoded as DER NULL, as PKCS #1 v1.5 prescribes.
            return new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(hashOid), DerNull.Instance), hash).GetDerEncoded();
        }

        // not using time stamp
        private void OnTimeStampNeeded(PdfTimeStampEventData data)
        {
        }

        /// <summary>
        /// Every failure path logs and returns without setting CrlResponse, and exceptions are
        /// caught here rather than passed to the library.
        /// </summary>
        private void OnCRLNeeded(PdfCrlEventData data)
        {
            LoggerManager.Instance().GetLogger().ToLog("@X-PDFSigner.OnCRLNeeded");
            try
            {
                string crlUrl = data.CrlUrl;
                // A missing URL means there is nothing to load, so the signature goes on without
                // CRL data.
                if (crlUrl == null)
                {
                    LoggerManager.Instance().GetLogger().ToLog("Unable to read CRL - Invalid CRL URL");
                    return;
                }
                X509Crl cRLObj = null;
                // A non-OK result stops here, leaving the CRL out of the signature.
                if (ValroTo.Utils.CRLLoader.LFCOC(crlUrl, out cRLObj) != ACTION_RESULT.OK)
                {
                    LoggerManager.Instance().GetLogger().ToLog("Unable to read CRL - Faild to activly read the CRL from URL");
                    return;
                }
                if (cRLObj == null)
                {
                    LoggerManager.Instance().GetLogger().ToLog("Unable to read CRL - Invalid data");
                    return;
                }
                // The CRL is handed to the library in its encoded binary form.
                data.CrlResponse = cRLObj.GetEncoded();
            }
            catch (Exception ex)
            {
                LoggerManager.Instance().GetLogger().ToLog("CRL read Fail, Exception: " + ex.Message);
            }
        }
    }
}
