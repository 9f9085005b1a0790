/*
 * Produces and checks digital signatures over a shared set of PKCS#11 slot sessions, CNG keys and
 * BouncyCastle CMS/TSP structures. It makes detached CMS signatures over a caller-supplied hash
 * and raw signatures over a hash. It issues timestamp tokens, either fetched from an external TSA
 * over HTTP or built locally by signing a TstInfo with a slot key, and it verifies CMS signatures.
 * Device work goes through GetPkcs11Unit, which, under a per slot/label lock, reuses a
 * Pkcs11SlotUnit from the SessionCache or creates and logs in a new one. Every login result is
 * passed through the SlotBlockMonitor. Public entry points check IsPinBlocked before using a unit,
 * and when a device operation fails they clear the cached session so the next call starts from a
 * fresh login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using CyveZa.Classes;
using RenvaTec;
using Microsoft.Extensions.Logging;
using Net.Sf.Pkcs11.Wrapper;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using ContentInfo = System.Security.Cryptography.Pkcs.ContentInfo;
using SignerInfo = System.Security.Cryptography.Pkcs.SignerInfo;
using AlgorithmIdentifier = Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace CyveZa {


    /// <summary>
    /// An instance holds only a logger and references to objects from the static Instance
    /// accessors, plus a static lock table, so several CSign objects work against the same session
    /// cache, block state and slot locks.
    /// </summary>
    public class CSign: ISign
    {
        // Maximum characters for the Certificate ID (comes for the database ID)
        public const int MAX_CERT_ID_LEN = 50;

        public const int MAX_HASH_LEN = 64;

        public const int MIN_HASH_LEN = 20;

        public const int TIME_SPAN_CLEAR_SESSION = 60000;

        private readonly ILogger _logger;

        /// <summary>
        /// Used as lock(_namedMonitor[key]) with the key built as "{Slot}_{Label}", e.g. slot 3
        /// with label "A" gives "3_A"; because the field is static, operations on the same slot and
        /// label from any CSign instance run one at a time.
        /// </summary>
        private static readonly NamedMonitor _namedMonitor = new NamedMonitor();

        /// <summary>
        /// Holds units, cached logins and certificate, chain and CRL data keyed by credentials or
        /// certificate; SignCMS, SignRaw and SignTime update it before reading the BouncyCastle
        /// forms of a certificate.
        /// </summary>
        private readonly SessionCache _sessionCache;

        // only timestamps with one of the specified policies take over the requested policy
        private static readonly List<string> m_allowedTSAPolicies = new List<string>(1)
        {
            "1.3.6.1.4.1.19389.8.1.1"
        };

        /// <summary>
        /// Tracks login outcomes per credentials and answers IsPinBlocked; its UpdateBlockState
        /// result replaces the raw login result in GetPkcs11Unit.
        /// </summary>
        private readonly SlotBlockMonitor _slotBlockMonitor;
        

        /// <summary>
        /// Delegates to the logging constructor with a NoLogger so that _logger is never null.
        /// </summary>
        public CSign() : this(new NoLogger())
        {
            // empty constructor
        }

        /// <summary>
        /// A null logger is replaced by NoLogger, so every later _logger call can go ahead without
        /// a null check.
        /// </summary>
        public CSign(ILogger logger = null)
        {
            _logger = logger ?? new NoLogger();
            // Both collaborators come from their static Instance accessors rather than being
            // constructed here, and they receive this instance's logger.
            _sessionCache = SessionCache.Instance(_logger);
            _slotBlockMonitor = SlotBlockMonitor.Instance(_logger);
        }


        /// <summary>
        /// Writes one static option that affects every CSign instance. The value is unboxed with an
        /// exact-type cast, so passing a long for an int option, or a string for a bool option,
        /// throws InvalidCastException, and a null for a bool or int option throws
        /// NullReferenceException. Keys not listed in the switch are ignored without error.
        /// </summary>
        public static void SetGlobalOption(GLOBAL_OPTIONS key, object value)
        {
            switch (key)
            {
                case GLOBAL_OPTIONS.IS_SESSION_CACHE_ENABLED:
                    // When this is false, GetPkcs11Unit never adds units or logins to the cache,
                    // so every call creates a new unit and logs in again.
                    GlobalOptions.IsSessionCacheEnabled = (bool)value;
                    break;
                case GLOBAL_OPTIONS.ENABLE_PIN_BLOCK_POLICY:
                    GlobalOptions.EnablePinBlockPolicy = (bool)value;
                    break;
                case GLOBAL_OPTIONS.MAX_CONSECUTIVE_ERR_LOGIN_NUMBER:
                    GlobalOptions.MaxConsecutiveErrLoginNumber = (int)value;
                    break;
                case GLOBAL_OPTIONS.ERR_LOGIN_BLOCK_TIMESPAN_MINUTES:
                    GlobalOptions.ErrLoginBlockTimespanMinutes = (int)value;
                    break;
                case GLOBAL_OPTIONS.TIME_SPAN_CLEAR_SESSION:
                    // The TIME_SPAN_CLEAR_SESSION key writes CachedSessionTimeSpan; the CSign
                    // constant with the same name is not consulted here.
                    GlobalOptions.CachedSessionTimeSpan = (int)value;
                    break;
                case GLOBAL_OPTIONS.BLOCK_SIGNER_EVENT:
                    // The handler is added with +=, so setting this option twice subscribes the
                    // handler twice. A null delegate leaves the event unchanged, because
                    // Delegate.Combine with null returns the other operand.
                    GlobalOptions.BlockSigner += (Action<string>)value;
                    break;
                
            }
        }

        /// <summary>
        /// GetPkcs11Unit by CRED_DATA
        /// - this is used for driver based signing
        /// </summary>
        /// <param name="credData"></param>
        /// <returns></returns>
        internal (CTResult, Pkcs11SlotUnit) GetPkcs11Unit(CRED_DATA credData)
        {
            // Starts as SUCCESS so that, on the fresh-unit path with an empty PIN, the value from
            // Init (or this initial value) is what reaches the block monitor.
            var result = CTResult.SUCCESS;

            // The lock covers the whole lookup/create/login/cache sequence, so two callers with
            // the same slot and label cannot both create and cache a unit. C# lock is re-entrant
            // on one thread, so GetKeyData can hold this same lock and still call in here.
            lock (_namedMonitor[string.Format("{0}_{1}", credData.Slot, credData.Label)])
            {
                // Cache hit path: the unit was created and logged in by an earlier call with
                // matching credentials, so no Init or login happens on the device.
                if (_sessionCache.GetSigningUnit(credData, out var unit))
                {
                    _logger.LogDebug("GetPkcs11Unit - Found cached signing unit, validating cached login, certId: {certId}, label: {label}",
                        credData.CertId, credData.Label);

                    // The PIN given now is checked against the cached login instead of the device.
                    // isCachedLoginValid says whether a check could be made; if it could,
                    // loginResult says whether the PIN matched.
                    _sessionCache.ValidateCachedLogin(unit, credData.PIN, out var isCachedLoginValid, out var loginResult);
                    if (isCachedLoginValid)
                    {
                        var cachedLoginResult = loginResult ? CTResult.SUCCESS : CTResult.LOGIN_FAILED;
                        // A wrong PIN against a cached session is still reported to the block
                        // monitor, so repeated wrong PINs count toward blocking even when the
                        // device is never touched.
                        cachedLoginResult = _slotBlockMonitor.UpdateBlockState(credData, cachedLoginResult);
                        _logger.LogDebug("GetPkcs11Unit - Cached login result: {cachedLoginResult}, certId: {certId}, label: {label}",
                            cachedLoginResult, credData.CertId, credData.Label);
                        return (cachedLoginResult, unit);
                    }

                    _logger.LogDebug("Signing unit in cache, but no credentials found, certId: {certId}, label: {label}",
                        credData.CertId, credData.Label);
                    return (CTResult.GENERAL_ERROR, null);
                }

                _logger.LogDebug("GetPkcs11Unit - Creating new signing unit, certId: {certId}, label: {label}",
                    credData.CertId, credData.Label);
                // Fresh path: the new unit is not shared with anyone until it has passed
                // initialization and the block check below.
                unit = new Pkcs11SlotUnit(_logger);

                // SlotFind picks the Init overload: by numeric slot here, by token label below. A
                // SlotFind value that is neither skips both Init calls.
                if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID)
                {
                    result = unit.Init(credData.Driver, credData.Slot);
                    if (result != CTResult.SUCCESS)
                        return (result, null);
                }

                if (credData.SlotFind == SLOT_FIND_BY.LABEL)
                {
                    _logger.LogDebug("GetPkcs11Unit - Slot find by label: {label}", credData.Label);
                    result = unit.Init(credData.Driver, credData.Label);
                    if (result != CTResult.SUCCESS)
                    {
                        _logger.LogWarning("GetPkcs11Unit - Could not find label: {label}", credData.Label);
                        return (result, null);
                    }
                }

                // Login happens only when a PIN is supplied. Without one the unit is returned and
                // cached unauthenticated, and result keeps the Init outcome.
                if (!string.IsNullOrEmpty(credData.PIN))
                {
                    _logger.LogDebug("GetPkcs11Unit - Setting PIN for slot unit, slot: {slot}, label: {label}", credData.Slot, credData.Label);
                    // The SetPincode result is not checked here; it flows into UpdateBlockState
                    // next, so a failed login both counts toward blocking and stops the method.
                    result = unit.SetPincode(credData.PIN);
                }
                else
                {
                    _logger.LogDebug("GetPkcs11Unit - No PIn provided for slot unit, slot: {slot}, label: {label}", credData.Slot, credData.Label);
                }


                // Every fresh attempt is recorded, successful or not. On failure nothing is cached
                // and the unit is dropped, so a bad PIN never leaves a half-initialized unit in
                // the cache.
                result = _slotBlockMonitor.UpdateBlockState(credData, result);
                if (result != CTResult.SUCCESS)
                    return (result, null);

                // Only units that passed Init, login and the block check are cached.
                if (GlobalOptions.IsSessionCacheEnabled)
                {
                    _sessionCache.AddSigningUnit(credData, unit);

                    if (!string.IsNullOrEmpty(credData.PIN))
                    {
                        // The PIN is stored with the unit so that ValidateCachedLogin can check
                        // later calls without contacting the device.
                        _sessionCache.CacheLogin(unit, credData.PIN);
                    }
                }

                return (CTResult.SUCCESS, unit);
            }
        }


        /// <summary>
        /// Creates a unit without a logger and calls InitSlot_SoftHsm directly, with no slot lock,
        /// cache entry or block-monitor check.
        /// </summary>
        public CTResult InitSlot_SoftHsm2(CRED_DATA credData)
        {
            var unit = new Pkcs11SlotUnit();
            return unit.InitSlot_SoftHsm(credData);
        }

        /// <summary>
        /// SignCMS_Pkcs11
        /// - signs data by performing private key decryption on PKCS11 card
        /// </summary>
        /// <param name="credData">contains credentials used for crypto device</param>
        /// <param name="signData">contains information about signing hash algorithm</param>
        /// <param name="hash">hash to be put in encrypted attribute</param>
        /// <returns></returns>
        private (CTResult, byte[]) SignCMSPkcs11(CRED_DATA credData, CERT_DATA certData, SIGN_DATA signData, Func<byte[], SignHashResult> timeSignMethod, byte[] hash, byte[] content)
        {
            try
            {
                // Login, or reuse of a cached unit, must succeed before any key use. A failure
                // result from the block monitor is returned unchanged.
                var (res,unit) = GetPkcs11Unit(credData);
                if(res != CTResult.SUCCESS)
                    return (res, null);

                // Certificate, chain and CRLs are read from the cache in BouncyCastle form.
                // SignCMS calls UpdateCertCache for certData before dispatching here, and that
                // order is required for these lookups. Content and TimeSignMethod are passed
                // through for the unit to use.
                var input = new PKCS7SignInput
                {
                    SigningCertificate = _sessionCache.GetBouncyCert(certData.SignCert),
                    CertificateChainList = _sessionCache.GetBouncyChain(certData.SignCert),
                    CrlsList = _sessionCache.GetBouncyCrl(certData.SignCert),
                    Hash = hash,
                    Content = content,
                    SignData = signData,
                    TimeSignMethod = timeSignMethod,
                    KeyLabel = credData.KeyLabel,
                };

                // The unit writes its output into input.SignedCms; that property is read only
                // after a SUCCESS result.
                res = unit.SignPkcs7(input);
                if (res != CTResult.SUCCESS)
                {
                    _logger.LogError(9, "SignCMS - Error in signing CMS: {res}", res);
                    // The cached session for these credentials is dropped on a signing failure so
                    // that a broken session is not reused. The next call creates a new unit and
                    // logs in again.
                    _sessionCache.Clear(credData);
                    return (res, null);
                }
                return (CTResult.SUCCESS, input.SignedCms);
            }
            catch (Exception e)
            {
                // Any exception from unit acquisition or signing, including cache lookups, becomes
                // GENERAL_ERROR; the cache is not cleared on this path.
                _logger.LogError(10, e, "SignCMS - Error in signing CMS for slot id: {slot}, slot label: {label}", credData.Slot, credData.Label);
                return (CTResult.GENERAL_ERROR, null);
            }
        }

        /// <summary>
        /// Builds a detached CMS SignedData whose signed attributes are fixed to four: message
        /// digest (the caller's hash), content type id-data, signing-certificate-v2 and a
        /// signature-policy-id holding NULL. The signatureFactory signs the DER encoding of those
        /// attributes. The CNG and PKCS#11 raw-sign paths share this method and differ only in the
        /// factory.
        /// </summary>
        private (CTResult, byte[]) SignCmsWithSignatureFactory(SIGN_DATA signData, CERT_DATA certData,
            ISignatureFactory signatureFactory, byte[] hash)
        {
            // The OID of the configured digest is used inside ESSCertIDv2 for the certificate
            // hash.
            var oidDigest = Mappings.CTDigest2HashAlg(signData.DigestAlg);
            // The certificate hash is taken over the SignCert DER bytes with the same CTDigestAlg
            // as the document, e.g. a 32-byte value for SHA-256.
            var digestHashData = certData.SignCert.RawData.ComputeHash(signData.DigestAlg);

            // SigningCertificate V2 > ESSCertIDv2 > Hash algorithm
            EssCertIDv2 essCertIDv2 = new EssCertIDv2(
                new AlgorithmIdentifier(oidDigest, DerNull.Instance),
                digestHashData);

            // The attribute lists only the signing certificate, as one ESSCertIDv2 with no
            // issuer/serial part.
            SigningCertificateV2 signCertV2 = new SigningCertificateV2(new[] {essCertIDv2});

            CmsSignedDataGenerator cmsGenerator = new CmsSignedDataGenerator();

            Org.BouncyCastle.Asn1.Cms.Attribute contentTypeAttribute = new Org.BouncyCastle.Asn1.Cms.Attribute(
                PkcsObjectIdentifiers.Pkcs9AtContentType,
                new DerSet(PkcsObjectIdentifiers.Data));

            // The caller's hash goes into the attribute unchanged. Because no content is given to
            // Generate, this value is the only link to the document, so it must be the digest of
            // the content under the algorithm the signer info declares.
            Org.BouncyCastle.Asn1.Cms.Attribute documentDigestAttribute = new Org.BouncyCastle.Asn1.Cms.Attribute(
                PkcsObjectIdentifiers.Pkcs9AtMessageDigest,
                new DerSet(new DerOctetString(hash)));

            // SET
            // IdAASigningCertificateV2 > SigningCertificate version 2 > SEQUENCE (1 element) [certs]
            // ESSCertIDv2 > Hash algorithm
            // ESSCertIDv2 > Certificate hash
            // IdAAEtsSigPolicyId > SigningCertificate version 2 [this is required for LTV] [null]
            Org.BouncyCastle.Asn1.Cms.Attribute signCertificateV2 = new Org.BouncyCastle.Asn1.Cms.Attribute(
                PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(signCertV2.ToAsn1Object()));

            // The signature policy attribute is added with a NULL parameter
            Org.BouncyCastle.Asn1.Cms.Attribute signaturePolicyId = new Org.BouncyCastle.Asn1.Cms.Attribute(
                PkcsObjectIdentifiers.IdAAEtsSigPolicyID,
                new DerSet(DerNull.Instance));

            Asn1EncodableVector attributes = new Asn1EncodableVector
            {
                documentDigestAttribute,
                contentTypeAttribute,
                signCertificateV2,
                signaturePolicyId
            };

            // SimpleAttributeTableGenerator returns this fixed table as it is, so the signed
            // attributes are exactly the four above; no signing-time attribute is added.
            SimpleAttributeTableGenerator tableGenerator = new SimpleAttributeTableGenerator(new AttributeTable(attributes));

            SignerInfoGeneratorBuilder siGeneratorBuilder = new SignerInfoGeneratorBuilder();
            siGeneratorBuilder.WithSignedAttributeGenerator(tableGenerator);
            // The signer info names SignCert through its BouncyCastle form, and the factory
            // produces the signature value.
            SignerInfoGenerator si = siGeneratorBuilder.Build(signatureFactory,
                DotNetUtilities.FromX509Certificate(certData.SignCert));

            cmsGenerator.AddSignerInfoGenerator(si);
            // Every certificate in CertChain is embedded in the SignedData, so CertChain must be
            // non-null. Whether it also contains SignCert decides whether that certificate appears
            // once or twice.
            var collectionParameters = new X509CollectionStoreParameters(certData.CertChain.Select(_ => DotNetUtilities.FromX509Certificate(_)).ToArray());
            var chainCertificates = X509StoreFactory.Create("Certificate/Collection", collectionParameters);
            cmsGenerator.AddCertificates(chainCertificates);
            // Passing null content with encapsulate set to false produces a detached SignedData:
            // the eContentType is id-data and there is no eContent.
            var signedDataNull = cmsGenerator.Generate(CmsSignedDataGenerator.Data,
                (CmsProcessable) null, false);

            // Encode using DER encoding
            byte[] signedCms = signedDataNull.GetEncoded();

            return (CTResult.SUCCESS, signedCms);
        }

        /// <summary>
        /// CNG path: the factory uses the key behind certData.SignCert. There is no session cache,
        /// slot lock or try/catch here, so exceptions reach the caller of SignCMS.
        /// </summary>
        private (CTResult, byte[]) SignCMSCng(SIGN_DATA signData, CERT_DATA certData, byte[] hash)
        {
            return SignCmsWithSignatureFactory(signData, certData,
                new CngSignatureFactory(certData.SignCert, signData), hash);
        }

        /// <summary>
        /// Alternative PKCS#11 path in which the factory takes credData and only the raw signature
        /// is made on the device; the CMS structure is built in software by
        /// SignCmsWithSignatureFactory.
        /// </summary>
        private (CTResult, byte[]) SignCMSWithRawSignPkcs11(SIGN_DATA signData, CERT_DATA certData, CRED_DATA credData,
            byte[] hash)
        {
            _sessionCache.UpdateCertCache(certData);
            return SignCmsWithSignatureFactory(signData, certData,
                new Pkcs11SignatureFactory(credData, certData, signData), hash);
        }

        /// <summary>
        /// SignCMS - signs the CMS to be used later for Adding to the merged PDF
        /// - signing method depends on signInterface member of the credData
        /// </summary>
        /// <param name="credData">containers credentials and info for signing </param>
        /// <param name="certData">contains certificate for signing</param>
        /// <param name="signData">contains digest algorithm used for SignedData hash and RSA signature mode</param>
        /// <param name="hash">content hash</param>
        /// <returns></returns>
        public (CTResult, byte[]) SignCMS(CRED_DATA credData, CERT_DATA certData, SIGN_DATA signData, Func<byte[], SignHashResult> timeSignMethod, byte[] hash, byte[] content)
        {
            _logger.LogDebug("SignCMS - slot id: {slot}, slot label: {label}, digest alg: {digestAlg}, RsaSigMode: {rsaSigMode}",
                credData.Slot, credData.Label, signData.DigestAlg, signData.RsaSigMode);

            // This must run before dispatch, because SignCMSPkcs11 reads the cached BouncyCastle
            // certificate, chain and CRLs for certData.SignCert.
            _sessionCache.UpdateCertCache(certData);

            // The block check runs before any device access, so blocked credentials never reach a
            // login attempt. It also applies to the CNG path, where credData is not otherwise
            // used.
            if (_slotBlockMonitor.IsPinBlocked(credData))
            {
                _logger.LogDebug("SignCMS - Pin blocked for slot id: {slot}, slot label: {label}", credData.Slot, credData.Label);
                return (CTResult.PIN_BLOCKED, null);
            }

            // timeSignMethod and content are used only on the PKCS#11 path. An interface value not
            // listed here returns INPUT_ERROR.
            switch (credData.SignInterface)
            {
                case SIGN_INTERFACE.PKCS11:
                    return SignCMSPkcs11(credData, certData, signData, timeSignMethod, hash, content);
                case SIGN_INTERFACE.CNG:
                    return SignCMSCng(signData, certData, hash);
                default:
                    return (CTResult.INPUT_ERROR, null);
            }
        }

        /// <summary>
        /// SignRaw
        /// - signs data by performing private key decryption on PKCS11 card
        /// </summary>
        /// <param name="credData">contains credentials used for crypto device</param>
        /// <param name="signData">contains information about signing hash algorithm</param>
        /// <param name="hash">hash to be put in encrypted attribute</param>
        /// <returns></returns>
        public (CTResult, byte[]) SignRaw(CRED_DATA credData, CERT_DATA certData, SIGN_DATA signData, byte[] hash, bool encoding = true)
        {
            // The modulus is set only for RSA keys and stays null for other key types or when
            // certData is null. In those cases the cert cache is not updated either.
            byte[] modulus = null;
            if (certData != null)
            {
                _sessionCache.UpdateCertCache(certData);
                // ToByteArrayUnsigned returns the big-endian modulus without a sign byte, e.g. 256
                // bytes for a 2048-bit key.
                if (_sessionCache.GetBouncyCert(certData.SignCert).GetPublicKey() is RsaKeyParameters rsa)
                    modulus = rsa?.Modulus?.ToByteArrayUnsigned();
            }

            // Unlike SignCMS, the block check here runs after the certificate has been processed,
            // so certificate handling still happens for blocked credentials.
            if (_slotBlockMonitor.IsPinBlocked(credData))
                return (CTResult.PIN_BLOCKED, null);

            try {
                var (res, unit) = GetPkcs11Unit(credData);
                if (res != CTResult.SUCCESS)
                    return (res, null);

                _logger.LogDebug("SignRaw - Using hash algorithm: {digestAlg}, encoding: {encoding}", signData.DigestAlg, encoding);
                (res, var signedData) = unit.SignHashRaw(hash, modulus, credData.KeyLabel, signData, encoding);
                if (res != CTResult.SUCCESS)
                {
                    // A failed signature drops the cached session, as in SignCMSPkcs11.
                    _sessionCache.Clear(credData);
                    return (res, null);
                }
                return (CTResult.SUCCESS, signedData);
            }
            catch (Exception e)
            {
                _logger.LogError(10, e, "SignRaw - Error in signing RAW for slot id: {slot}, slot label: {label}", credData.Slot, credData.Label);
                return (CTResult.GENERAL_ERROR, null);
            }
        }

        /// <summary>
        /// GetSlots - returns list of available slot on the device
        /// </summary>
        /// <param name="device">String representing the device (usually PKCS-##.dll)</param>
        /// <param name="slotDataList">Output list of SlotNumber, Slot Label</param>
        /// <returns></returns>
        public CTResult GetSlots(string device, out List<SLOT_DATA> slotDataList)
        {
            // Slot listing uses a throwaway unit with no slot lock, cache or login.
            var unit = new Pkcs11SlotUnit(_logger);
            return unit.GetSlots(device, out slotDataList);
        }

        /// <summary>
        /// ChangeSlotPincode
        /// - changes the PIN for the slot
        /// </summary>
        /// <param name="credData">String representing the device (usually PKCS-##.dll)</param>
        /// <param name="newPincode"></param>
        /// <returns></returns>
        public CTResult ChangeSlotPincode(CRED_DATA credData, string newPincode)
        {
            // The current PIN in credData is used to log in, or to match a cached login, before
            // the change; a wrong current PIN therefore counts in the block monitor.
            if (_slotBlockMonitor.IsPinBlocked(credData))
                return CTResult.PIN_BLOCKED;

            var (result, unit) = GetPkcs11Unit(credData);
            if (result != CTResult.SUCCESS)
                return result;

            result = unit.ChangePincode(credData.PIN, newPincode);
            // The cache is cleared whether the change succeeded or not, so a login cached with the
            // old PIN cannot satisfy later calls; the next call must log in with whatever PIN it
            // supplies.
            _sessionCache.Clear(credData);
            return result;
        }

        /// <summary>
        /// VerifyPincode
        /// - tests if the PIN is valid by obtaining PKCS11 instance
        /// </summary>
        /// <param name="credData"></param>
        /// <returns></returns>
        public CTResult VerifyPincode(CRED_DATA credData)
        {
            // A successful check also leaves the logged-in unit cached when caching is enabled, so
            // later signing calls with the same credentials skip the device login.
            if (_slotBlockMonitor.IsPinBlocked(credData))
                return CTResult.PIN_BLOCKED;

            return GetPkcs11Unit(credData).Item1;
        }

        /// <summary>
        /// ClearSession
        /// - clears the session from the cache
        /// </summary>
        /// <param name="credData"></param>
        public CTResult ClearSession(CRED_DATA credData)
        {
            // Takes the same per slot/label lock as GetPkcs11Unit, so a clear cannot interleave
            // with creating or caching a unit for the same credentials. It always reports SUCCESS.
            lock (_namedMonitor[string.Format("{0}_{1}", credData.Slot, credData.Label)])
            {
                _sessionCache.Clear(credData);
            }
            return CTResult.SUCCESS;
        }

        /// <summary>
        /// GetKeyData
        /// - returns list of available private keys and certificates on the device
        /// </summary>
        /// <param name="credData"></param>
        /// <param name="keyDataList"></param>
        /// <returns></returns>
        public CTResult GetKeyData(CRED_DATA credData, out List<KEY_DATA> keyDataList)
        {
            // Pre-set so that callers get an empty list rather than null when login fails before
            // the unit is asked.
            keyDataList = new List<KEY_DATA>();

            // The lock is held across both the login and the enumeration, so no clear or new unit
            // for this slot/label can happen between them; the nested lock inside GetPkcs11Unit
            // re-enters on the same thread.
            lock (_namedMonitor[string.Format("{0}_{1}", credData.Slot, credData.Label)])
            {
                var (result, unit) = GetPkcs11Unit(credData);

                if (result == CTResult.SUCCESS)
                    result = unit.GetKeyData(out keyDataList);
                return result;
            }
        }

        /// <summary>
        /// GetKeyData
        /// - returns list of available private keys and certificates on the device
        /// </summary>
        /// <param name="credData"></param>
        /// <param name="keyDataList"></param>
        /// <returns></returns>
        public CTResult GetKeyData(CRED_DATA credData, string keyName, KEY_DATA_TYPE keyDataType, ref KEY_DATA keyData)
        {
            // Maps the requested kind to a PKCS#11 object class. Any KEY_DATA_TYPE value not
            // listed keeps the PRIVATE_KEY default.
            CKO cko = CKO.PRIVATE_KEY;
            switch (keyDataType)
            {
                case KEY_DATA_TYPE.PRIVATE:
                {
                    cko = CKO.PRIVATE_KEY;
                    break;
                }
                case KEY_DATA_TYPE.PUBLIC:
                {
                    cko = CKO.PUBLIC_KEY;
                    break;
                }
                case KEY_DATA_TYPE.CERTIFICATE:
                {
                    cko = CKO.CERTIFICATE;
                    break;
                }
            }

            lock (_namedMonitor[string.Format("{0}_{1}", credData.Slot, credData.Label)])
            {
                var (result, unit) = GetPkcs11Unit(credData);
                if (result == CTResult.SUCCESS)
                {
                    // keyData is passed by ref, so on failure it keeps whatever the caller passed
                    // in unless the unit changes it.
                    result = unit.GetKeyData(keyName, cko, ref keyData);
                }
                return result;
            }
        }

        /// <summary>
        /// GetPublicKey
        /// - returns the public key of the slot
        /// </summary>
        /// <param name="credData"></param>
        public CTResult GetPublicKey(CRED_DATA credData, out byte[] modulus, out uint modulusBits, out byte[] exponent)
        {
            // Outputs are pre-set so they are defined (null/0) on every failure path.
            modulus = null;
            modulusBits = 0;
            exponent = null;

            var (result, unit) = GetPkcs11Unit(credData);
            if (result == CTResult.SUCCESS)
            {
                // KeyLabel selects which key's modulus, bit length and exponent are read.
                result = unit.GetPublicKey(credData.KeyLabel, out modulus, out modulusBits, out exponent);
                if (result == CTResult.SUCCESS)
                    return result;
            }

            // Both a login failure and a key lookup failure clear the session for these
            // credentials; ClearSession takes the slot lock itself.
            ClearSession(credData);
            return result;
        }

        /// <summary>
        /// Decrypt
        /// - performs the decryption
        /// </summary>
        /// <param name="credData"></param>
        public (CTResult, byte[]) Decrypt(CRED_DATA credData, byte[] modulus, byte[] data)
        {
            var (result, unit) = GetPkcs11Unit(credData);
            if (result == CTResult.SUCCESS)
            {
                // The unit's result is returned directly; a decrypt failure after a successful
                // login does not clear the cached session, only a login failure does.
                return unit.Decrypt(credData, modulus, data);
            }

            ClearSession(credData);
            return (result, null);
        }

        /// <summary>
        /// ReloadModule
        /// - performs the reload of the module
        /// </summary>
        /// <param name="credData"></param>
        public CTResult ReloadModule(CRED_DATA credData)
        {
            // Uses a new unit with no lock or cache clear; sessions cached for the module are not
            // touched here.
            var unit = new Pkcs11SlotUnit(_logger);
            return unit.ReloadModule(credData);
        }

        /// <summary>
        /// Sequence: open the driver as an admin unit, log in with adminPIN, then create the slot.
        /// Each step runs only if the previous one succeeded, and the block monitor and session
        /// cache are not involved.
        /// </summary>
        public CTResult CreateSlot_PSI(CRED_DATA credData, string adminPIN)
        {
            var unit = new Pkcs11SlotUnit();

            var result = unit.InitAdminUnit(credData.Driver);
            if (result == CTResult.SUCCESS)
                result = unit.SetPincode(adminPIN);
            if (result == CTResult.SUCCESS)
            {
                return unit.InitSlot_PSI(credData);
            }
            return result;
        }

        /// <summary>
        /// DeleteSlot_PSI
        ///  - attempts to Delete slot on the PSI at given address
        ///  - the admin must be initialized with proper credentials that have the privilege to
        ///     delete slots on PSI (aka 'Slot Administrator')
        /// 
        /// In order for DeleteSlot_PSI to perform well, the module must support CloseAllSessions
        ///  NOTE: some of the APs fail to support this function ... in that case featrue is unsupported
        /// </summary>
        /// <param name="credData"></param>
        /// <param name="adminPIN"></param>
        /// <returns></returns>
        public CTResult DeleteSlot_PSI(CRED_DATA credData, string adminPIN)
        {
            // Sequence: reload the module, open an admin unit, log in with adminPIN, delete the
            // slot, then reload again. Any failing step returns at once, so a failed delete skips
            // the final reload.
            _logger.LogDebug("Reloading module, certId: {certId}", credData.CertId);

            var unit = new Pkcs11SlotUnit(_logger);
            var result = unit.ReloadModule(credData);
            if (result != CTResult.SUCCESS)
                return result;

            _logger.LogDebug("Initializing admin unit, certId: {certId}", credData.CertId);
            result = unit.InitAdminUnit(credData.Driver);
            if (result != CTResult.SUCCESS)
                return result;

            _logger.LogDebug("Setting admin PIN, certId: {certId}", credData.CertId);
            result = unit.SetPincode(adminPIN);
            if (result != CTResult.SUCCESS)
                return result;

            _logger.LogDebug("Deleting slot, certId: {certId}", credData.CertId);

            result = unit.DeleteSlot(credData);
            if (result != CTResult.SUCCESS)
                return result;

            _logger.LogDebug("Reloading module, certId: {certId}", credData.CertId);

            result = unit.ReloadModule(credData);
            return result;
        }

        /// <summary>
        /// Time Sign part
        /// 
        /// SignTime
        ///  - main method that allows the signing of the TimeStampToken
        /// 
        /// GetErrResponse
        /// - internal method to generate the error response to be sent to calling client (if it failed to process the request, aka message imprint)
        /// </summary>
        /// <param name="pkiFailureInfo"></param>
        /// <param name="freeText"></param>
        /// <returns></returns>
        private byte[] GetErrResponse(PkiFailureInfo pkiFailureInfo, string freeText)
        {
            // Builds a rejection response with no token: the status is Rejection, the free text is
            // carried as UTF-8, and the failure bits come from pkiFailureInfo (e.g. BadAlg). The
            // whole response is DER-encoded for the caller.
            TimeStampResp tsResponse = new TimeStampResp(
                new PkiStatusInfo((int)PkiStatus.Rejection, new PkiFreeText(new DerUtf8String(freeText)), pkiFailureInfo), null);
            TimeStampResponse timeStampResponse = new TimeStampResponse(tsResponse);

            return timeStampResponse.GetEncoded();
        }

        /// <summary>
        /// GetTSAResponse
        /// - external call to the TSA service, sends the request and returns the raw response
        /// </summary>
        /// <param name="tsaUrl"></param>
        /// <param name="requestBytes"></param>
        /// <returns></returns>
        private byte[] GetTSAResponse(string tsaUrl, byte[] requestBytes)
        {
            _logger.LogDebug("GetTSAResponse");

            // Posts the DER request as is; no timeout or credentials are set, so WebRequest
            // defaults apply.
            HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(tsaUrl);

            // ContentLength is set before GetRequestStream, which fixes the body size the request
            // stream will accept.
            httpWebRequest.ContentLength = requestBytes.Length;
            httpWebRequest.ContentType = "application/timestamp-query";
            httpWebRequest.Method = "POST";

            using (Stream httpRequestStream = httpWebRequest.GetRequestStream())
            {
                httpRequestStream.Write(requestBytes, 0, requestBytes.Length);
            }

            using (HttpWebResponse httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
            {
                // Error statuses usually surface as a WebException from GetResponse; this branch
                // covers any other status than 200 that GetResponse returns without throwing, e.g.
                // 204.
                if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                {
                    _logger.LogError("Invalid HTTP response: {httpStatusCode}", httpWebResponse.StatusCode);
                    throw new IOException(String.Format("Invalid HTTP response: {0}",
                        (int) httpWebResponse.StatusCode));
                }

                using (Stream httpResponseStream = httpWebResponse.GetResponseStream())
                using (MemoryStream tokenStream = new MemoryStream())
                {
                    // Copies the body in 1024-byte reads until Read returns 0, so the whole
                    // response is held in memory before parsing; the response content type is not
                    // checked.
                    int bytesRead = 0;
                    byte[] buffer = new byte[1024];

                    while ((bytesRead = httpResponseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        tokenStream.Write(buffer, 0, bytesRead);
                    }

                    var respBytes = tokenStream.ToArray();
                    _logger.LogDebug("TSA response size: {respBytesLength}", respBytes.Length);

                    return respBytes;
                }
            }
        }

        /// <summary>
        /// GetTimeStampToken
        /// - external call to TSA service, retrieves the request and sends back the TimeStampToken object (in case of success)
        /// </summary>
        /// <param name="tsaUrl"></param>
        /// <param name="requestBytes"></param>
        /// <returns></returns>
        private byte[] GetTimeStampToken(string tsaUrl, byte[] requestBytes)
        {
            _logger.LogDebug("GetTimeStampToken, url: {tsaUrl}", tsaUrl);

            byte[] tsaResponseBytes = GetTSAResponse(tsaUrl, requestBytes);

            // Parsing throws on malformed bytes; SignTimeUrl catches that.
            TimeStampResponse tsaResponse = new TimeStampResponse(tsaResponseBytes);

            _logger.LogDebug("Response, status: {status}, timeStampToken: {timeStampToken}, response: {response}",
                tsaResponse.Status, tsaResponse.TimeStampToken, tsaResponse.GetStatusString());

            // Only Granted and GrantedWithMods yield a token; any other status returns null, which
            // SignTimeUrl reports as TSA_EXTERNAL_ACQUIRE_ERROR.
            if (tsaResponse.Status != (int)PkiStatus.Granted && tsaResponse.Status != (int)PkiStatus.GrantedWithMods)
                return null;

            // Only the token is returned, without the outer response status.
            return tsaResponse.TimeStampToken.GetEncoded();
        }

        /// <summary>
        /// tsImprint is sent as the complete HTTP body, so it must already be a DER-encoded
        /// timestamp request, not a bare hash. Every exception, from network to parsing, becomes
        /// TSA_EXTERNAL_ACQUIRE_ERROR.
        /// </summary>
        public (CTResult, byte[]) SignTimeUrl(string tsaUrl, byte[] tsImprint)
        {
            try {
                byte[] token = GetTimeStampToken(tsaUrl, tsImprint);
                if (token == null)
                    return (CTResult.TSA_EXTERNAL_ACQUIRE_ERROR, null);
                return (CTResult.SUCCESS, token);
            }
            catch (Exception e)
            {
                _logger.LogError(18, e, "SignTimeUrl, exception...");
                return (CTResult.TSA_EXTERNAL_ACQUIRE_ERROR, null);
            }
        }

        /// <summary>
        /// SignTime
        ///  - used to sign the timestamp request
        /// </summary>
        /// <param name="credData">credentials and signing info used to proceed with certificate use</param>
        /// <param name="certData">contains info about signing certificate</param>
        /// <param name="timeRequestProperties">client desired properties of the issued timestamp</param>
        /// <param name="tsRequest">the timestamp request</param>
        /// <param name="tsToken">the timestamp (output in case of success)</param>
        /// <param name="tsResponse">the full response (if we fail at selecting the certificate, the response will contain the error message)</param>
        /// <returns></returns>
        public CTResult SignTime(CRED_DATA credData, CERT_DATA certData, TIME_REQUEST_PROPERTIES timeRequestProperties, byte[] tsRequest, out byte[] tsToken, out byte[] tsResponse)
        {
            // Both outputs start null, so a PIN-blocked call returns with no error response at
            // all, while later failures set tsResponse to an encoded rejection.
            tsToken = null;
            tsResponse = null;

            // Uses the block monitor from the static Instance accessor rather than the
            // _slotBlockMonitor field.
            var slotBlockMonitor = SlotBlockMonitor.Instance(_logger);
            if(slotBlockMonitor.IsPinBlocked(credData))
            {
                _logger.LogError(22, "Pin blocked, certId: {certId}", credData.CertId);
                return CTResult.PIN_BLOCKED;
            }

            _logger.LogDebug("Parsing timestamp request, certId: {certId}", credData.CertId);
            TimeStampRequest tsRequestObj = null;
            try {
                // An unparsable request gets a BadRequest rejection and INPUT_ERROR before any
                // device access.
                tsRequestObj = new TimeStampRequest(tsRequest);
            } catch (Exception e) {
                tsResponse = GetErrResponse(new PkiFailureInfo(PkiFailureInfo.BadRequest), "Failed to parse request");
                _logger.LogError(14, e, "SignTime, exception...");
                return CTResult.INPUT_ERROR;
            }

            // test if we allow signing of timestamps from specified SHA2 alhgorihtm
            if (timeRequestProperties.AllowedDigestAlgs.Find(a => a.Value.Equals(tsRequestObj.MessageImprintAlgOid)) == null) {
                // Find compares OIDs by their dotted string value. If the request's imprint OID is
                // not in AllowedDigestAlgs, Find returns null and a BadAlg rejection is produced.
                tsResponse = GetErrResponse(new PkiFailureInfo(PkiFailureInfo.BadAlg), "Algorithm not allowed.");
                return CTResult.ALGORITHM_NOT_ALLOWED;
            }

            _logger.LogDebug("Algorithm in use: {algorithmInUse}, certId: {certId}", tsRequestObj.MessageImprintAlgOid, credData.CertId);

            // Only the certificate's subject DN is taken from it here, as the TSA name in the
            // token.
            X509Certificate bcCert = DotNetUtilities.FromX509Certificate(certData.SignCert);

            // If caller has inputed a serial number, use this - otherwise use a value of 0
		    DerInteger serialNumber = new DerInteger(0);
            // Without a caller serial every such token gets serial 0, so tokens issued this way
            // cannot be told apart by serial.
            if (timeRequestProperties.SerialNum != null) {
                serialNumber = new DerInteger(timeRequestProperties.SerialNum);
            } else {
                _logger.LogWarning("Did not detect serial number for the request, certId: {certId}", credData.CertId);
            }

            // Setting the datetime (some applications might call this with what they consider right time)
            DerGeneralizedTime genTime = new DerGeneralizedTime(timeRequestProperties.AccurateTime);

            // Use the requested policy if it is one of the allowed policies
            if (m_allowedTSAPolicies.Contains(tsRequestObj.ReqPolicy)) {
                // The request's policy replaces the configured TSAPolicyID only when it is in
                // m_allowedTSAPolicies. A request with no policy, or with any other policy, keeps
                // the configured value.
                timeRequestProperties.TSAPolicyID = tsRequestObj.ReqPolicy;
            }
            
            // Build the timestamp info structure
            _logger.LogDebug("Creating TST info, certId: {certId}", credData.CertId);
            // The TstInfo always carries a nonce field: the request's nonce when present,
            // otherwise 0.
            DerInteger dernonce = new DerInteger(0);
            if (tsRequestObj.Nonce != null) {
                dernonce = new DerInteger(tsRequestObj.Nonce);
            } else {
                _logger.LogWarning("Did not detect nonce for the request, certId: {certId}", credData.CertId);
            }
            // Fields: the chosen policy, the message imprint copied from the request with NULL
            // parameters, the serial, the caller-supplied time, an accuracy of 1 second, ordering
            // false, the nonce, and the TSA name from the certificate subject; no extensions are
            // added.
            TstInfo tstInfo = new TstInfo(new DerObjectIdentifier(timeRequestProperties.TSAPolicyID),
                new MessageImprint(new AlgorithmIdentifier(new DerObjectIdentifier(tsRequestObj.MessageImprintAlgOid), DerNull.Instance), tsRequestObj.GetMessageImprintDigest()),
                serialNumber, genTime, new Accuracy(new DerInteger(1), null, null), DerBoolean.False, dernonce,
                new GeneralName(bcCert.SubjectDN), null);

            // The SHA-256 hash of the DER TstInfo becomes the message digest the unit signs.
            // Signing always uses SHA-256, whatever algorithm the request's imprint used.
            var tstInfoHash = tstInfo.GetDerEncoded().ComputeHash(CTDigestAlg.SHA256);

            // The device is reached only after all request checks, so malformed or disallowed
            // requests never cause a login or change block state.
            var (result, unit) = GetPkcs11Unit(credData);
            if (result != CTResult.SUCCESS) {
                _logger.LogError(6, "Could not create pkcs11 unit: {res}, certId: {certId}", result, credData.CertId);
                tsResponse = GetErrResponse(new PkiFailureInfo(PkiFailureInfo.SystemFailure), "Crypto device error");
                return result;
            }

            var cache = SessionCache.Instance(_logger);
            // Here the cert cache is refreshed after login, unlike SignCMS, and before the cached
            // certificate and chain are read just below.
            cache.UpdateCertCache(certData);

            // The request is parsed a second time to read CertReq, which goes to the unit as
            // isCertRequired, and to serve as the reference for Validate below.
            var timeStampRequest = new TimeStampRequest(tsRequest);
            var timeSignData = new TIME_SIGN_DATA { signedTsToken = tstInfo.ToAsn1Object(), isCertRequired = timeStampRequest.CertReq };
            var input = new PKCS7SignInput
            {
                SigningCertificate = cache.GetBouncyCert(certData.SignCert),
                CertificateChainList = cache.GetBouncyChain(certData.SignCert),
                Hash = tstInfoHash,
                SignData = new SIGN_DATA {  DigestAlg = CTDigestAlg.SHA256 },
                TimeSignData = timeSignData,
            };

            _logger.LogDebug("Signing, certId: {certId}", credData.CertId);
            // TimeSignData carries the TstInfo and the cert flag; on success input.SignedCms holds
            // the encoded SignedData that becomes the token.
            result = unit.SignPkcs7(input);
            var signedCms = input.SignedCms;

            if (result != CTResult.SUCCESS)
            {
                tsResponse = GetErrResponse(new PkiFailureInfo(PkiFailureInfo.SystemFailure), "CMS generation failure.");
                cache.Clear(credData);
                return result;
            }

            // Deserialize the signed data
            CmsSignedData cmsSignedData = new CmsSignedData(signedCms);

            // The signed data's ContentInfo is wrapped in a Granted response; TimeStampResponse
            // parses it back into a token object.
            TimeStampResp timeStampResponse = new TimeStampResp(new PkiStatusInfo((int)PkiStatus.Granted), cmsSignedData.ContentInfo);
            TimeStampResponse tsaResponse = new TimeStampResponse(timeStampResponse);

            var token = tsaResponse.TimeStampToken;
            // Both outputs are set before validation, so if validation fails tsResponse is
            // replaced by a rejection while tsToken still holds the token.
            tsToken = token.GetEncoded();
            tsResponse = tsaResponse.GetEncoded();

            try {
                // BouncyCastle checks the response against the original request, including
                // imprint, nonce and certificate presence, and throws when they disagree.
                tsaResponse.Validate(timeStampRequest);
            } catch (Exception e) {
                tsResponse = GetErrResponse(new PkiFailureInfo(PkiFailureInfo.BadRequest), "Could not validate request.");
                _logger.LogError(10, e, "SignTime, exception...");
                return CTResult.TSA_REQUEST_VALIDATION_FAILURE;
            }

            return CTResult.SUCCESS;
        }
        
        /// <summary>
        /// Verifies a detached CMS signature against a precomputed digest instead of the content. A
        /// first parse finds the signer's digest algorithm OID; a second parse supplies the digest
        /// under that OID, so the message-digest attribute is compared with it. Only the first
        /// signer decides the result, because every path inside the loop returns.
        /// </summary>
        public CTResult VerifyCMS_Digest(byte[] sig, byte[] digest, bool verifySigOnly)
        {
            try
            {
                _logger.LogDebug("VerifyCMS_Digest, verifySigOnly: {verifySigOnly}, parsing...", verifySigOnly);
                CmsSignedData cmsSignedData = new CmsSignedData(sig);

                _logger.LogDebug("Getting signers...");

                // Both an empty signer-info set and an empty signer collection are rejected before
                // any indexing.
                if (cmsSignedData.GetSignerInfos().Count == 0)
                {
                    _logger.LogError(13, "No signer infos");
                    return CTResult.SIG_VERIFICATION_ERROR;
                }

                if (cmsSignedData.GetSignerInfos().GetSigners().Count == 0)
                {
                    _logger.LogError(13, "No signers");
                    return CTResult.SIG_VERIFICATION_ERROR;
                }

                var signerInfo = cmsSignedData.GetSignerInfos().GetSigners().OfType<SignerInformation>().FirstOrDefault();
                if (signerInfo == null)
                    return CTResult.SIG_VERIFICATION_ERROR;

                // The map key is the signer's digest OID, e.g. the SHA-256 OID mapped to the
                // caller's 32-byte digest, so the digest length and algorithm must match what the
                // signature declares.
                Dictionary<string, byte[]> map = new Dictionary<string, byte[]>
                {
                    [signerInfo.DigestAlgOid] = digest
                };

                CmsSignedData signed = new CmsSignedData(map, sig);
                var certs = signed.GetCertificates("Collection");
                var signerInfos = signed.GetSignerInfos();
                var signers = signerInfos.GetSigners();

                foreach (SignerInformation signer in signers)
                {
                    // The signer's certificate is looked up by SignerID among the certificates
                    // embedded in the CMS; if none matches, cert is null.
                    var certCollection = certs.GetMatches(signer.SignerID);
                    var cert = certCollection.OfType<X509Certificate>().FirstOrDefault();
                    if (signer.Verify(cert))
                    {
                        _logger.LogDebug("Signature verification succeeded with certificate: {subjectDN}", cert.SubjectDN); 
                        
                        // With verifySigOnly the certificate is not checked at all; otherwise
                        // X509Certificate2.Verify builds and checks a chain under the platform's
                        // default policy.
                        X509Certificate2 x509cert = new X509Certificate2(cert.GetEncoded());
                        if (verifySigOnly)
                            return CTResult.SUCCESS;

                        if (x509cert.Verify())
                            return CTResult.SUCCESS;
                        _logger.LogDebug("Certificate verification failed.");
                        return CTResult.CERT_VERIFICATION_ERROR;
                    }
                    else
                    {
                        _logger.LogWarning(21, "Signature verification failed.");
                        return CTResult.SIG_VERIFICATION_ERROR;
                    }
                }

                _logger.LogWarning("No signer infos found in CMS");
                return CTResult.SIG_VERIFICATION_ERROR;
            }
            catch (Exception e)
            {
                // Any parse or verification exception is reported as SIG_VERIFICATION_ERROR.
                _logger.LogError(13, e, "");
                return CTResult.SIG_VERIFICATION_ERROR;
            }
        }

        /// <summary>
        /// VerifyCMS_Content
        ///  Verifies the CMS, this type of verification includes the actual file content
        /// </summary>
        /// <param name="sig"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public CTResult VerifyCMS_Content(byte[] sig, byte[] content, bool verifySigOnly)
        {

            // The content is supplied, so BouncyCastle hashes it and compares the result with the
            // message-digest attribute. This method has no try/catch, so parse or verification
            // exceptions reach the caller. Only the first signer is checked.
            CmsSignedData cms = new CmsSignedData(new CmsProcessableByteArray(content), sig);
            var certs = cms.GetCertificates("Collection");
            var signerInfos = cms.GetSignerInfos();
            var signerInformation = signerInfos.GetSigners().OfType<SignerInformation>().FirstOrDefault();
            if(signerInformation == null)
                return CTResult.SIG_VERIFICATION_ERROR;
            var certCollection = certs.GetMatches(signerInformation.SignerID);
            var cert = certCollection.OfType<X509Certificate>().FirstOrDefault();

            // Verify CMS signature
            if (signerInformation.Verify(cert))
            {
                // The certificate chain is checked only when verifySigOnly is false, using
                // X509Certificate2.Verify as in VerifyCMS_Digest.
                X509Certificate2 x509cert = new X509Certificate2(cert.GetEncoded());
                if(verifySigOnly)
                    return CTResult.SUCCESS;

                if(x509cert.Verify())
                    return CTResult.SUCCESS;
                return CTResult.CERT_VERIFICATION_ERROR;
            }
            return CTResult.SIG_VERIFICATION_ERROR;
        }


        /// <summary>
        /// VerifyCMS_Complete - verifies the signature with complete verification meaning:
        /// - update the session cache with the given signature (file)
        /// - verify the signature using built in mechanisms
        /// - gather proper details about each signature in the file
        /// </summary>
        /// <param name="sig"></param>
        public (CTResult, List<VerificationResult>) VerifyCMS_Complete(byte[] sig, byte[] content)
        {
            // Uses the platform SignedCms in detached mode over the given content.
            // CheckSignature(true) checks every signer's signature but not the certificate chains,
            // and any failure returns a null list.
            List<VerificationResult> res = new List<VerificationResult>();

            SignedCms signedCms;
            try {
                signedCms = new SignedCms(new ContentInfo(content), true);
                signedCms.Decode(sig);
                signedCms.CheckSignature(true);
            } catch (Exception e) {
                _logger.LogError(e, "VerifyCMS_Complete, exception");
                return (CTResult.SIG_VERIFICATION_ERROR, null);
            }

            var cache = SessionCache.Instance(_logger);

            // Each signer contributes one entry. IsUnmodified and SignatureCoversWholeDocument are
            // always true, because reaching this loop means every signature verified, and
            // PdfRevocationArchivalRevoked is always false.
            foreach (var signerInfo in signedCms.SignerInfos.OfType<SignerInfo>()) {
                Pkcs9SigningTime signingTime = null;

                // Looks for a signing-time signed attribute by its OID; when it is absent,
                // SignDate falls back to DateTime.MinValue.
                var signingSignature = signerInfo.SignedAttributes.OfType<CryptographicAttributeObject>()
                    .FirstOrDefault(co => co.Oid.Value == PkcsObjectIdentifiers.Pkcs9AtSigningTime.Id);
                if (signingSignature != null) {
                    signingTime = signingSignature.Values.OfType<Pkcs9SigningTime>().FirstOrDefault();
                }
                
                // HashAlgorithm holds the signer's digest algorithm name, while DigestAlgorithm
                // holds the friendly name of the certificate's public-key algorithm OID.
                res.Add(new VerificationResult {
                    IsUnmodified = true,
                    SignCertificate = signerInfo.Certificate.RawData,
                    SignCertificateChain = cache.GetChain(signerInfo.Certificate),
                    HashAlgorithm = signerInfo.DigestAlgorithm.FriendlyName,
                    SignDate = signingTime?.SigningTime ?? DateTime.MinValue,
                    SignatureCoversWholeDocument = true,
                    PdfRevocationArchivalRevoked = false,
                    DigestAlgorithm = signerInfo.Certificate.PublicKey.Oid.FriendlyName
                });
            }

            return (CTResult.SUCCESS, res);
        }

        /// <summary>
        /// GetChain - returns a cert chain for given XCert
        /// </summary>
        /// <param name="xCert"></param>
        /// <returns></returns>
        public X509Chain GetChain(X509Certificate2 xCert)
        {
            // Chain building is delegated to the session cache, which keeps chain data keyed by
            // certificate.
            var sessionCache = SessionCache.Instance(_logger);
            return sessionCache.GetChain(xCert);
        }

        /// <summary>
        /// IsCertificateRevoked
        /// - returns if the certificate is revoked, it is checked by
        /// issuer
        /// </summary>
        /// <param name="xCert"></param>
        /// <returns></returns>
        public bool IsCertificateRevoked(X509Certificate2 xCert)
        {
            _logger.LogDebug("Checking if certificate is revoked: {subjectDN}", xCert.Subject);
            // Both flags are set so that UpdateCertCache prepares chain and CRL data for this
            // certificate before GetBouncyCrl reads it.
            var certData = new CERT_DATA
            {
                BuildChain = true, // we need the chain to traverse top to bottom
                BuildCRL = true, // we need the CRL for each of the certificate in the chain
                SignCert = xCert
            };
            var cache = SessionCache.Instance(_logger);
            cache.UpdateCertCache(certData);


            // Only the certificate itself is tested against the CRLs returned for it. It counts as
            // revoked if any one of those CRLs lists it, and as not revoked when no CRL is found.
            var x509Crls = cache.GetBouncyCrl(xCert);
            if (x509Crls?.Any() ?? false) {
                X509Certificate bCert = cache.GetBouncyCert(xCert);
                if (x509Crls.Any(crl => crl.IsRevoked(bCert))) {
                    _logger.LogDebug("Certificate is revoked: {subjectDN}", xCert.Subject);
                    return true;
                } else {
                    _logger.LogDebug("Certificate is not revoked: {subjectDN}", xCert.Subject);
                    return false;
                }
            } else {
                _logger.LogDebug("No crls found, assuming not revoked: {subjectDN}", xCert.Subject);
                return false;
            }
        }

    }
}
