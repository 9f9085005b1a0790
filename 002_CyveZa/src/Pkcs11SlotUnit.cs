/*
 * Wraps one PKCS#11 token slot: an Init overload picks a slot by label, slot id or a token flag
 * bit and opens a session on it, and SetPincode then logs in as USER, reconnecting first when
 * needed. Signing, decryption, key generation, key import and export, certificate import and
 * object queries all run on that single session held in m_session. Module instances are shared by
 * every unit in the process through a static dictionary keyed by device string and guarded by
 * s_deviceSync. Private-key handles found on the token are cached per unit by modulus or label.
 * Dispose clears those caches and closes the session but leaves the shared module loaded.
 */
using CyveZa.Classes;
using CyveZa.Pkcs11.Params;
using RenvaTec;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.IO;
using Net.Sf.Pkcs11;
using Net.Sf.Pkcs11.Objects;
using Net.Sf.Pkcs11.Wrapper;
using System.Collections.Generic;
using CyveZa.Pkcs11;
using Slot = Net.Sf.Pkcs11.Slot;
using PublicKey = Net.Sf.Pkcs11.Objects.PublicKey;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace CyveZa
{
    public sealed class Pkcs11SlotUnit : IDisposable
    {
        readonly ILogger _logger;
        /// <summary>
        /// Shared by all units in the process and keyed by the device string handed to
        /// Module.GetInstance. Entries are added only through GetModuleInstanceSync; DisposeModule
        /// and ReloadModule remove and dispose them, which invalidates the sessions of every unit
        /// using that device.
        /// </summary>
        static readonly ConcurrentDictionary<string, Module> s_device2module = new ConcurrentDictionary<string, Module>();
        /// <summary>
        /// Keyed by the Int32 that GetHashCodeEx computes over the modulus bytes, not by the bytes
        /// themselves. Entries hold session-bound key handles, so Dispose clears the map together
        /// with the session.
        /// </summary>
        readonly ConcurrentDictionary<Int32, PrivateKey> m_modulus2priv = new ConcurrentDictionary<Int32, PrivateKey>();
        /// <summary>
        /// Label-to-handle cache filled by FindPrivateKey. DeleteObjects removes the entry for a
        /// label whose objects it destroys, so a later lookup searches the token again.
        /// </summary>
        readonly ConcurrentDictionary<string, PrivateKey> m_keyLabel2priv = new ConcurrentDictionary<string, PrivateKey>();
        /// <summary>
        /// Held for the whole cache check, token search and cache insert, so two threads of this
        /// unit cannot run FindObjectsInit/FindObjects/FindObjectsFinal on the session at the same
        /// time.
        /// </summary>
        readonly object m_findKeySync = new Object();
        /// <summary>
        /// Set to true only by SetPincode after a USER login. It decides whether SetPincode logs in
        /// again and whether CloseSession calls Logout.
        /// </summary>
        bool m_loggedIn = false;
        /// <summary>
        /// Key into s_device2module for this unit. Init sets it, and DisposeModule and Wait read
        /// it.
        /// </summary>
        string m_device = String.Empty;
        /// <summary>
        /// Null until Init or Reconnect opens a session. CloseSession, DeleteSlot and the InitSlot
        /// methods set it back to null, so every operation on it first needs a fresh Init or
        /// Reconnect.
        /// </summary>
        Session m_session = null;
        Module m_module = null;
        /// <summary>
        /// Read by the predicate built in Init(device, int) at call time, because the lambda
        /// captures this field and not the parameter.
        /// </summary>
        Int32 m_slot = 0;
        /// <summary>
        /// Used only for log output through GetLogData; slot matching uses the predicate's own
        /// captured label.
        /// </summary>
        String m_label = String.Empty;
        /// <summary>
        /// Kept so that Reconnect can find the same slot again without the original Init arguments.
        /// </summary>
        Predicate<Slot> m_predicate = null;


        public Pkcs11SlotUnit()
        {
            // With no logger supplied, a NoLogger is used, so the many logging calls below always
            // have a target.
            _logger = new NoLogger();
        }

        /// <summary>
        /// The logger is stored as given; every method in the class logs through it.
        /// </summary>
        public Pkcs11SlotUnit(ILogger logger)
        {
            _logger = logger;
        }

        //--------------------- class helpers ---------------------------------
        public string GetLogData() => String.Format("slot id: {0}, label: {1}, thread id: {2}, session id: {3}",
            m_slot, m_label, Thread.CurrentThread.ManagedThreadId, m_session?.HSession);

        //--------------------- PKCS11 access ------------------------
        static Module GetModuleInstanceSync(string device)
        {
            // ConcurrentDictionary.GetOrAdd may run its factory more than once under contention.
            // The shared lock, also taken by DisposeModule, keeps Module.GetInstance to one call
            // per device at a time and keeps loading from overlapping with disposal.
            lock (s_deviceSync)
            {
                // Exceptions from Module.GetInstance are not caught here. Callers catch them and
                // map them to CANNOT_LOAD_MODULE.
                return s_device2module.GetOrAdd(device, Module.GetInstance);
            }
        }

        /// <summary>
        /// Static lock object shared by GetModuleInstanceSync and DisposeModule across all units.
        /// </summary>
        static object s_deviceSync = new object();

        /// <summary>
        /// Removes and disposes the shared module for m_device, so the next GetModuleInstanceSync
        /// loads it again. m_module is cleared only when an entry was actually removed.
        /// </summary>
        void DisposeModule()
        {
            lock (s_deviceSync)
            {
                if (s_device2module.TryRemove(m_device, out var module))
                {
                    module.Dispose();
                    m_module = null;
                }
            }
        }

        /// <summary>
        /// The signature OID comes from the certificate's key type and SignData, and the RSA
        /// modulus, when present, is used to find the key. Signed attributes are built over
        /// pkcs7input.Hash and hashed, and that hash is signed through SignHashRaw, with a second
        /// attempt if the first fails. The CMS structure is then assembled into
        /// pkcs7input.SignedCms, which stays null whenever a non-success result is returned.
        /// </summary>
        public CTResult SignPkcs7(PKCS7SignInput pkcs7input)
        {
            //sign hash
            var hashAlg = Mappings.CTDigest2HashAlg(pkcs7input.SignData.DigestAlg);
            DerObjectIdentifier signOID;
            // Cleared up front so that any early failure leaves the caller with null instead of
            // output from an earlier call.
            pkcs7input.SignedCms = null;

            // EC certificates get an ECDSA OID that matches the digest; any digest value not
            // listed falls back to ECDSA with SHA-256.
            if (pkcs7input.SigningCertificate.GetPublicKey() is ECPublicKeyParameters)
            {
                signOID = pkcs7input.SignData?.DigestAlg switch
                {
                    CTDigestAlg.SHA1 => X9ObjectIdentifiers.ECDsaWithSha1,
                    CTDigestAlg.SHA256 => X9ObjectIdentifiers.ECDsaWithSha256,
                    CTDigestAlg.SHA384 => X9ObjectIdentifiers.ECDsaWithSha384,
                    CTDigestAlg.SHA512 => X9ObjectIdentifiers.ECDsaWithSha512,
                    _ => X9ObjectIdentifiers.ECDsaWithSha256,
                };
            }
            else
            {
                // In PSS mode the OID is id-RSASSA-PSS whatever the digest. Otherwise the OID is
                // RSA PKCS#1 v1.5 with the matching digest, defaulting to SHA-256.
                signOID = pkcs7input.SignData?.RsaSigMode switch
                {
                    RsaSigMode.PSS => PkcsObjectIdentifiers.IdRsassaPss,
                    _ => pkcs7input.SignData?.DigestAlg switch
                    {
                        CTDigestAlg.SHA1 => PkcsObjectIdentifiers.Sha1WithRsaEncryption,
                        CTDigestAlg.SHA256 => PkcsObjectIdentifiers.Sha256WithRsaEncryption,
                        CTDigestAlg.SHA384 => PkcsObjectIdentifiers.Sha384WithRsaEncryption,
                        CTDigestAlg.SHA512 => PkcsObjectIdentifiers.Sha512WithRsaEncryption,
                        _ => PkcsObjectIdentifiers.Sha256WithRsaEncryption,
                    }
                };
            }

            // Stays null for EC certificates, and SignHashRaw then has to find the key by label.
            byte[] modulus = null;

            // FindPrivateKey matches this modulus against the CKA_MODULUS of private keys on the
            // token.
            if (pkcs7input.SigningCertificate.GetPublicKey() is RsaKeyParameters rsak)
            {
                modulus = rsak.Modulus.ToByteArrayUnsigned(); // сигнатура не должна содержать лидирующий 0, дотнет возвращает с ним, поэтому преобразуем в ByteArrayUnsigned()
            }

            // The last argument tells the attribute builder whether time-stamp data will follow,
            // based on whether TimeSignData is set.
            var sAttr = CryptoUtils.BuildSignedAttributes(pkcs7input.Hash, pkcs7input.SigningCertificate, pkcs7input.CrlsList,
                pkcs7input.TimeSignData != null);
            // CMS signs the DER of the signed attributes encoded with the SET tag, so these bytes,
            // not the tagged form built later, are hashed.
            var attrDer = sAttr.GetDerEncoded();

            // Hashed with the requested digest. For RSA v1.5, SignHashRaw wraps this hash in a
            // DigestInfo before the token signs it.
            var attrDerHash = attrDer.ComputeHash(pkcs7input.SignData.DigestAlg);
            var (res, signature) = SignHashRaw(attrDerHash, modulus, pkcs7input.KeyLabel, pkcs7input.SignData);

            // The second call repeats the first with the same inputs. If it also fails, its result
            // is returned and SignedCms stays null.
            if (res != CTResult.SUCCESS)
            {
                (res, signature) = SignHashRaw(attrDerHash, modulus, pkcs7input.KeyLabel, pkcs7input.SignData);
                if (res != CTResult.SUCCESS) return res;
            }

            // Inside a SignerInfo the same attributes appear as implicit context tag [0], so they
            // are re-encoded. The content is identical and only the outer tag differs from the
            // bytes that were signed.
            attrDer = new DerTaggedObject(false, 0, sAttr).GetDerEncoded();
            // Passes the chain, digest OID, signature OID, tagged attributes, raw signature,
            // content and time-stamp settings to CryptoUtils.EncodeSignedData, whose result
            // becomes the output.
            pkcs7input.SignedCms = CryptoUtils.EncodeSignedData(pkcs7input.SigningCertificate, pkcs7input.CertificateChainList, hashAlg, signOID, attrDer, signature, pkcs7input.Content,
                pkcs7input.TimeSignMethod, pkcs7input.TimeSignData);

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Returns the token signature over an already computed hash, or null with an error code. A
        /// label takes priority over a modulus when locating the key. The encoding flag only
        /// affects RSA v1.5, where it controls DigestInfo wrapping; PSS and ECDSA sign the hash as
        /// given.
        /// </summary>
        public (CTResult, byte[]) SignHashRaw(byte[] hash, byte[] modulus, string keyLabel, SIGN_DATA signData, bool encoding = true)
        {
            _logger.LogDebug("Pkcs11Unit SignHashRaw, algorithm: {digestAlg} {logData}", signData.DigestAlg, GetLogData());

            // An empty or null hash is rejected before any token call.
            if (hash == null || hash.Length == 0)
            {
                _logger.LogError(1, "No input hash: {logData}", GetLogData());
                return (CTResult.INPUT_ERROR, null);
            }

            _logger.LogDebug("Signing hash (size): {hashLength}, Algorithm: {digestAlg} {logData}", hash.Length, signData.DigestAlg, GetLogData());

            try
            {
                PrivateKey key = null;

                // With a label the modulus is ignored entirely, even when both are supplied.
                if (!String.IsNullOrEmpty(keyLabel))
                {
                    _logger.LogDebug("Searching key by key label: {keyLabel}", keyLabel);
                    var (keyFindRes, privKey) = FindPrivateKey(null, keyLabel); key = privKey;
                    if (keyFindRes != CTResult.SUCCESS) return (keyFindRes, null);
                }
                else
                {
                    _logger.LogDebug("Searching key by modulus, {logData}", GetLogData());
                    // Passes an empty label, so FindPrivateKey can still hit the label cache if
                    // the modulus lookup misses.
                    var (keyFindRes, privKey) = FindPrivateKey(modulus, "");
                    key = privKey;
                    if (keyFindRes != CTResult.SUCCESS) return (keyFindRes, null);
                }

                _logger.LogDebug("Private key was found, {logData}", GetLogData());

                // FindPrivateKey can report SUCCESS with a null key when the object it found does
                // not cast to PrivateKey.
                if (key == null)
                {
                    _logger.LogError(8, "No key was found: {logData}", GetLogData());
                    return (CTResult.INPUT_ERROR, null);
                }

                // CloseSession, DeleteSlot and the InitSlot methods on this instance set m_session
                // to null.
                if (m_session == null)
                {
                    _logger.LogError(3, "Session has been interrupted: {logData}", GetLogData());
                    return (CTResult.FAILED_TO_OPEN_SESSION, null); // failed to open session
                }

                // Serializes the SignInit and Sign pair for callers using the same cached key
                // object, since a session holds only one active sign operation.
                lock (key)
                {
                    if (key is RSAPrivateKey)
                    {
                        // CKM_RSA_PKCS_PSS takes an already hashed input. The first PssParameters
                        // argument is the hash mechanism and the last is the salt length, equal to
                        // the digest size in bytes (SHA-1: 20, SHA-256: 32, SHA-384: 48, SHA-512:
                        // 64).
                        if (signData.RsaSigMode == RsaSigMode.PSS)
                        {
                            var mechanism = new Mechanism(CKM.RSA_PKCS_PSS);
                            var parameters = signData.DigestAlg switch
                            {
                                CTDigestAlg.SHA1 => new PssParameters((uint)CKM.SHA_1, 1u, 20),
                                CTDigestAlg.SHA256 => new PssParameters((uint)CKM.SHA256, 2u, 32),
                                CTDigestAlg.SHA384 => new PssParameters((uint)CKM.SHA384, 0x80000003u, 48),
                                CTDigestAlg.SHA512 => new PssParameters((uint)CKM.SHA512, 0x80000004u, 64),
                                _ => new PssParameters((uint)CKM.SHA256, 2u, 32),
                            };

                            mechanism.Parameters = parameters;
                            m_session.SignInit(mechanism, key);
                        }
                        else // RSA !PSS
                        {
                            // CKM_RSA_PKCS only applies PKCS#1 v1.5 padding, so the digest
                            // algorithm must be supplied inside a DER DigestInfo. For example, a
                            // 32-byte SHA-256 hash becomes 51 bytes: a 19-byte algorithm prefix
                            // followed by the hash.
                            if (encoding)
                            {
                                var hashAlg = Mappings.CTDigest2HashAlg(signData.DigestAlg);
                                var digestInfo = new DigestInfo(new AlgorithmIdentifier(hashAlg, DerNull.Instance), hash);
                                hash = digestInfo.GetDerEncoded();
                            }

                            m_session.SignInit(new Mechanism(CKM.RSA_PKCS), key);
                        }
                    }
                    else
                    {
                        // Every non-RSA key is treated as EC and signed with CKM_ECDSA over the
                        // raw hash.
                        m_session.SignInit(new Mechanism(CKM.ECDSA), key);
                    }

                    // Single-part sign, which completes the operation started by SignInit.
                    var signature = m_session.Sign(hash);

                    // PKCS#11 ECDSA returns r and s concatenated. The result goes through
                    // CryptoUtils.EncodeEccSignature before it is returned, while RSA signatures
                    // are returned as the token produced them.
                    if (key is ECCPrivateKey)
                    {
                        signature = CryptoUtils.EncodeEccSignature(signature);
                    }

                    _logger.LogDebug("Signed successfully: {logData}", GetLogData());
                    return (CTResult.SUCCESS, signature);
                }
            }
            catch (TokenException tokenException)
            {
                // A token without the requested mechanism, for example one lacking PSS, is
                // reported as ALGORITHM_NOT_SUPPORTED. Every other token error becomes TOKEN_ERROR
                // after logging.
                if (tokenException.ErrorCode == CKR.MECHANISM_INVALID)
                {
                    _logger.LogError(14, tokenException, "Algorithm not supported: {logData}", GetLogData());
                    return (CTResult.ALGORITHM_NOT_SUPPORTED, null);
                }
                else if (tokenException.ErrorCode == CKR.OBJECT_HANDLE_INVALID)
                {
                    // A handle that is no longer valid has the same result as other token errors;
                    // only the log text differs.
                    _logger.LogError(11, tokenException, "Object handle is invalid, check if session is closed: {logData}", GetLogData());
                }
                else
                {
                    _logger.LogError(6, tokenException, "{logData}", GetLogData());
                }

                return (CTResult.TOKEN_ERROR, null);
            }
            catch (Exception exc)
            {
                _logger.LogError(9, exc, "Signing operation failed (Init/Final): {logData}", GetLogData());
                return (CTResult.TOKEN_ERROR, null);
            }
        }

        /// <summary>
        /// Loads or reuses the shared module, lists slots that have a token present, takes the
        /// first slot matching the predicate and opens a new session there. m_device is set first
        /// so DisposeModule can find the module if the slot list fails. The session starts
        /// unauthenticated; SetPincode must log in before private objects can be used.
        /// </summary>
        CTResult Init(string device, Predicate<Slot> predicate)
        {
            m_device = device;

            //initialize library
            try
            {
                _logger.LogDebug("Init: verify module instance, {logData}", GetLogData());
                m_module = GetModuleInstanceSync(device);
                _logger.LogDebug("Init: instance verified, {logData}", GetLogData());
            }
            catch (TokenException tokenException)
            {
                // Unlike Reconnect, an already-initialized library is reported as
                // CANNOT_LOAD_MODULE here.
                if (tokenException.ErrorCode == CKR.CRYPTOKI_ALREADY_INITIALIZED)
                {
                    _logger.LogDebug("Module is already initialized, {logData}", GetLogData());
                    return CTResult.CANNOT_LOAD_MODULE;
                }

                _logger.LogError(6, tokenException, "Token error: {pkcs11ErrorCode}", tokenException.ErrorCode);
                return CTResult.CANNOT_LOAD_MODULE;
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Init exception, {logData}", GetLogData());
                return CTResult.CANNOT_LOAD_MODULE;
            }


            //find slot
            Slot[] slots = null;
            try
            {
                // A failure to list slots disposes the shared module so that a later call loads
                // the library again.
                slots = m_module.GetSlotList(true);
            }
            catch (TokenException tokenException)
            {
                _logger.LogError(6, tokenException, "Token error: {pkcs11ErrorCode}, {logData}", tokenException.ErrorCode, GetLogData());
                DisposeModule();
                return CTResult.FAILED_TO_OPEN_SESSION;
            }

            // No slot with a token present gives SLOT_DOES_NOT_EXIST.
            if (!slots.Any())
            {
                _logger.LogError(2, "No slots available, {logData}", GetLogData());
                return CTResult.SLOT_DOES_NOT_EXIST;
            }

            _logger.LogDebug("No cached slot, searching. {logData}", GetLogData());
            // Only the first match is used when several slots satisfy the predicate.
            var slot = slots.FirstOrDefault(s => predicate(s));

            if (slot == null)
            {
                return CTResult.SLOT_DOES_NOT_EXIST;
            }

            //open session
            _logger.LogDebug("Init: slot found: {logData}", GetLogData());
            // CloseAllSessions ends every session on this slot held by the process, including
            // those of other units sharing the module, before this unit opens its own.
            try
            {
                //close all sessions for this slot
                m_module.P11Module.CloseAllSessions(slot.SlotId);
                _logger.LogDebug("Init: Opening session: {logData}", GetLogData());
                // The new session is not logged in. Private-key operations need SetPincode first.
                m_session = slot.Token.OpenSession(false);

                //initial slot info
                _logger.LogDebug("Init: Session opened, number of sessions: {sessionCount}, {logData}", slot.Token.TokenInfo?.SessionCount, GetLogData());
            }
            catch (TokenException tokenException)
            {
                _logger.LogError(6, tokenException, "Token error {pkcs11ErrorCode}, {logData}", tokenException.ErrorCode, GetLogData());
                return CTResult.FAILED_TO_OPEN_SESSION; // failed to open session
            }
            catch (Exception exc)
            {
                _logger.LogError(3, exc, "Init exception, {logData}", GetLogData());
                return CTResult.FAILED_TO_OPEN_SESSION; // failed to open session
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Matches either the token label or the slot description, trimmed and case-insensitive,
        /// because PKCS#11 pads these fields with blanks. For example, " sign " matches a token
        /// labelled "SIGN" followed by padding spaces.
        /// </summary>
        public CTResult Init(string device, string label)
        {
            m_label = label;
            m_predicate = (a) => a.Token.TokenInfo.Label.Trim().Equals(label.Trim(), StringComparison.InvariantCultureIgnoreCase) ||
                                 a.SlotInfo.SlotDescription.Trim().Equals(label.Trim(), StringComparison.InvariantCultureIgnoreCase);
            return Init(device, m_predicate);
        }

        public CTResult Init(string device, int slot)
        {
            m_slot = slot;
            // Compares against the m_slot field, which holds the value set on the line above.
            m_predicate = (a) => a.SlotId == m_slot;
            return Init(device, m_predicate);
        }

        /// <summary>
        /// Selects the first slot whose token info flags have bit 0x10000000 set. GetSlots hides
        /// exactly these slots from its listing.
        /// </summary>
        public CTResult InitAdminUnit(string device)
        {
            m_predicate = (a) => (a.Token.TokenInfo.Flags & 0x10000000u) != 0;
            return Init(device, m_predicate);
        }

        /// <summary>
        /// Makes sure the module for m_device is back in the shared dictionary, reloading it if it
        /// was removed, and opens a session with the stored predicate only when m_session is null.
        /// An existing session is kept as it is.
        /// </summary>
        CTResult Reconnect()
        {
            _logger.LogDebug("Reconnecting, {logData}", GetLogData());

            Module module = null;
            //initialize
            try
            {
                module = GetModuleInstanceSync(m_device);
            }
            catch (TokenException tokenException)
            {
                // Treated as success here, returning before the session step below.
                if (tokenException.ErrorCode == CKR.CRYPTOKI_ALREADY_INITIALIZED)
                {
                    _logger.LogDebug("Module is already initialized, {logData}", GetLogData());
                    return CTResult.SUCCESS;
                }

                _logger.LogError(tokenException, "Reconnect exception, {logData}", GetLogData());
                return CTResult.CANNOT_LOAD_MODULE;
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Reconnect exception, {logData}", GetLogData());
                return CTResult.CANNOT_LOAD_MODULE;
            }

            //open session
            if (m_session == null)
            {
                _logger.LogDebug("Initiating session: {logData}", GetLogData());
                Slot slot = null;
                //find slot
                try
                {
                    // If no Init ran, m_predicate is null and invoking it throws, which is
                    // reported as SLOT_DOES_NOT_EXIST.
                    var slots = module.GetSlotList(true);
                    slot = slots.FirstOrDefault(s => m_predicate(s));
                }
                catch (Exception exc)
                {
                    _logger.LogError(2, exc, "{logData}", GetLogData());
                    return CTResult.SLOT_DOES_NOT_EXIST;
                }

                //open session
                try
                {
                    _logger.LogDebug("Opening session: {logData}", GetLogData());
                    // When no slot matched, slot is null and the resulting exception is reported
                    // as FAILED_TO_OPEN_SESSION.
                    m_session = slot.Token.OpenSession(false);
                }
                catch (Exception exc)
                {
                    _logger.LogError(3, exc, "{logData}", GetLogData());
                    return CTResult.FAILED_TO_OPEN_SESSION; // failed to open session
                }
            }

            return CTResult.SUCCESS;
        }

        (CTResult, PrivateKey) FindPrivateKey(
            byte[] modulus,
            string keyLabel)
        {
            // Looks in the modulus cache, then in the label cache, and otherwise searches the
            // token for a private key carrying the given modulus or, when the modulus is null, the
            // given label. The first hit is cached under the same key that was used for the
            // search. When a modulus is supplied but misses the cache, a label-cache hit is still
            // returned before any token search runs.
            if (m_session == null)
            {
                _logger.LogError("FindPrivateKey - session is null: {logData}", GetLogData());
                return (CTResult.INVALID_SESSION, null);
            }

            try
            {
                // Makes the cache check, search and insert one atomic step for this unit.
                lock (m_findKeySync)
                {
                    //try get from cache first
                    if (modulus != null && m_modulus2priv.TryGetValue(modulus.GetHashCodeEx(), out PrivateKey privKey))
                    {
                        _logger.LogDebug("FindPrivateKey - reference to private key found in cache: {logData}", GetLogData());
                        return (CTResult.SUCCESS, privKey);
                    }
                    else if (keyLabel != null && m_keyLabel2priv.TryGetValue(keyLabel, out privKey))
                    {
                        _logger.LogDebug("FindPrivateKey - reference to private key found in cache: {logData}", GetLogData());
                        return (CTResult.SUCCESS, privKey);
                    }

                    // PKCS#11 template attributes must all match: object class PRIVATE_KEY plus
                    // either CKA_MODULUS or CKA_LABEL.
                    var searchTemplate = new P11Attribute[2];
                    searchTemplate[0] = new ObjectClassAttribute(CKO.PRIVATE_KEY);

                    if (modulus != null)
                    {
                        _logger.LogDebug("FindPrivateKey - searching for key with the specified modulus: {logData}", GetLogData());
                        var modulusAttribute = new ByteArrayAttribute(CKA.MODULUS)
                        {
                            Value = modulus
                        };
                        searchTemplate[1] = modulusAttribute;
                    }
                    else
                    {
                        // A null label with a null modulus throws on ToCharArray, which is
                        // reported as TOKEN_ERROR.
                        _logger.LogDebug("FindPrivateKey - searching for key with the specified key label - {keyLabel}: {logData}", keyLabel, GetLogData());
                        var labelAttribute = new CharArrayAttribute(CKA.LABEL)
                        {
                            Value = keyLabel.ToCharArray()
                        };
                        searchTemplate[1] = labelAttribute;
                    }

                    m_session.FindObjectsInit(searchTemplate);
                    // Asks for at most one handle, so when several keys share a label or modulus,
                    // whichever the token lists first is used.
                    var objs = m_session.FindObjects(1);
                    // Ends the search so the session can start another find operation.
                    m_session.FindObjectsFinal();

                    if (!objs.Any())
                    {
                        _logger.LogError(8, "FindPrivateKey - PrivateKey not found: {logData}", GetLogData());
                        return (CTResult.PRIVATE_KEY_NOT_FOUND, null);
                    }

                    _logger.LogDebug("FindPrivateKey - found match: {logData}", GetLogData());

                    // The cast yields null for a found object that is not a PrivateKey;
                    // SignHashRaw checks for that.
                    var prvKey = objs[0] as PrivateKey;

                    // TryAdd keeps any entry another caller inserted under the same key.
                    if (modulus != null)
                        m_modulus2priv.TryAdd(modulus.GetHashCodeEx(), prvKey);
                    else
                        m_keyLabel2priv.TryAdd(keyLabel, prvKey);

                    return (CTResult.SUCCESS, prvKey);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(6, exc, "FindPrivateKey - {logData}", GetLogData());
                return (CTResult.TOKEN_ERROR, null);
            }
        }

        /// <summary>
        /// Returns the slot reported by the module's WaitForSlotEvent, or null when no module for
        /// m_device is currently loaded, for example before Init or after the module was removed.
        /// </summary>
        public Slot Wait()
        {
            if (s_device2module.TryGetValue(m_device, out var module))
            {
                return module.WaitForSlotEvent(true);
            }
            else
                return null;
        }

        public bool IsLoggedOn() => m_loggedIn;

        /// <summary>
        /// Once a login has succeeded, later calls return SUCCESS without using the PIN. Otherwise
        /// the method reconnects, logs out, logs in as USER and records the login.
        /// USER_ALREADY_LOGGED_IN falls through to SUCCESS without setting m_loggedIn, so the next
        /// call repeats this path.
        /// </summary>
        public CTResult SetPincode(string pincode)
        {
            // An empty PIN is refused before any token call.
            if (String.IsNullOrEmpty(pincode))
            {
                _logger.LogError("Pincode empty: {logData}", GetLogData());
                return CTResult.TOKEN_ERROR;
            }

            _logger.LogDebug("Setting pincode: {logData}", GetLogData());
            if (!IsLoggedOn())
            {
                _logger.LogDebug("Not logged in, reconnecting: {logData}", GetLogData());
                //try reconnect
                try
                {
                    var ret = Reconnect();
                    if (ret != CTResult.SUCCESS)
                        return ret;

                    try
                    {
                        _logger.LogDebug("Logging out: {logData}", GetLogData());
                        // Logout clears any login state left on the token before the fresh Login.
                        // USER_NOT_LOGGED_IN is the usual outcome and is ignored; other logout
                        // errors are only logged.
                        m_session.Logout();
                    }
                    catch (TokenException tokenException)
                    {
                        if (tokenException.ErrorCode != CKR.USER_NOT_LOGGED_IN)
                        {
                            _logger.LogWarning(tokenException, "Logout error: {logData}", GetLogData());
                        }
                    }

                    _logger.LogDebug("Logging in: {logData}", GetLogData());
                    m_session.Login(UserType.USER, pincode);
                    _logger.LogDebug("Login successfull as USER: {logData}", GetLogData());
                    m_loggedIn = true;
                }
                catch (TokenException tokenException)
                {
                    if (tokenException.ErrorCode != CKR.USER_ALREADY_LOGGED_IN)
                    {
                        // Maps the PIN errors to distinct results: PIN_INCORRECT gives
                        // LOGIN_FAILED, PIN_LOCKED gives PIN_LOCKED, and anything else gives
                        // TOKEN_ERROR.
                        if (tokenException.ErrorCode == CKR.PIN_INCORRECT)
                        {
                            _logger.LogError(4, tokenException, "{logData}", GetLogData());
                            return CTResult.LOGIN_FAILED;
                        }
                        else if (tokenException.ErrorCode == CKR.PIN_LOCKED)
                        {
                            _logger.LogError(5, tokenException, "{logData}", GetLogData());
                            return CTResult.PIN_LOCKED;
                        }
                        else
                        {
                            _logger.LogError(6, tokenException, "{logData}", GetLogData());
                            return CTResult.TOKEN_ERROR;
                        }
                    }
                }
                catch (Exception exc)
                {
                    _logger.LogError(7, exc, "{logData}", GetLogData());
                    return CTResult.TOKEN_ERROR;
                }
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Authenticates with the old PIN through SetPincode, changes it with SetPIN, logs out and
        /// logs in again with the new PIN so the session stays usable. A LOGIN_FAILED result from
        /// the last step means the token already holds the new PIN and only the re-login failed.
        /// </summary>
        public CTResult ChangePincode(string oldPIN, string newPIN)
        {
            try
            {
                //set old pin
                var ret = SetPincode(oldPIN);
                if (ret != CTResult.SUCCESS)
                    return ret;

                _logger.LogDebug("Session opened, setting new pincode: {logData}", GetLogData());
                try
                {
                    // SetPIN changes the PIN of the user logged in on this session, which is why
                    // the SetPincode login comes first.
                    m_session.SetPIN(oldPIN, newPIN);
                    _logger.LogDebug("New pincode set successfully, logout: {logData}", GetLogData());
                    m_session.Logout();
                    _logger.LogDebug("Logout successfull: {logData}", GetLogData());
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "{logData}", GetLogData());
                    return CTResult.TOKEN_ERROR;
                }

                _logger.LogDebug("Login: {logData}", GetLogData());
                try
                {
                    m_session.Login(UserType.USER, newPIN);
                }
                catch (Exception ex)
                {
                    _logger.LogError(7, ex, "{logData}", GetLogData());
                    return CTResult.LOGIN_FAILED;
                }

                _logger.LogDebug("Login successfull: {logData}", GetLogData());
            }
            catch (Exception exc)
            {
                _logger.LogError(10, exc, "{logData}", GetLogData());
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Every signer in the CMS blob must verify against this single certificate. No signers, a
        /// failed signer, or any parse or verification exception gives SIG_VERIFICATION_ERROR.
        /// </summary>
        public CTResult Verify(byte[] signedHash, X509Certificate2 xcer2)
        {
            try
            {
                //verify PKCS#7
                var parser = new X509CertificateParser();
                // The .NET certificate is re-parsed from its raw DER into a BouncyCastle
                // certificate, which SignerInformation.Verify accepts.
                X509Certificate certificate = parser.ReadCertificate(xcer2.RawData);
                CmsSignedData signedData = new CmsSignedData(signedHash);
                if (signedData.GetSignerInfos().Count == 0)
                {
                    _logger.LogError(21, "No signer infos: {logData}", GetLogData());
                    return CTResult.SIG_VERIFICATION_ERROR;
                }
                foreach (SignerInformation signer in signedData.GetSignerInfos().GetSigners())
                {
                    bool verified = signer.Verify(certificate);
                    if (!verified)
                    {
                        _logger.LogError(21, "Signature verification failed: {logData}", GetLogData());
                        return CTResult.SIG_VERIFICATION_ERROR;
                    }
                }

                return CTResult.SUCCESS;
            }
            catch (Exception exc)
            {
                this._logger.LogError(21, exc, "");
                return CTResult.SIG_VERIFICATION_ERROR;
            }
        }
        /// <summary>
        /// Chooses the generation mechanism from the public-key template's type: RSA templates use
        /// CKM_RSA_PKCS_KEY_PAIR_GEN and ECC templates use CKM_EC_KEY_PAIR_GEN. A template of any
        /// other type matches no case, so keyPair stays null and SUCCESS is returned.
        /// </summary>
        public CTResult GenerateKeyPair(PublicKey pubKeyTemplate, PrivateKey prvKeyTemplate, out KeyPair keyPair)
        {
            keyPair = null;

            try
            {
                switch (pubKeyTemplate)
                {
                    case RSAPublicKey _:
                        // The ?? lets a template without an Id be logged as an empty string.
                        _logger.LogDebug("Generating rsa key pair, id: {keyPairId}: {logData}", BitConverter.ToString(pubKeyTemplate.Id.Value ?? new byte[0]), GetLogData());

                        keyPair = m_session.GenerateKeyPair(new Mechanism(CKM.RSA_PKCS_KEY_PAIR_GEN), pubKeyTemplate, prvKeyTemplate);
                        break;

                    case ECCPublicKey _:
                        _logger.LogDebug("Generating ecc key pair, id: {keyPairId}: {logData}", BitConverter.ToString(pubKeyTemplate.Id.Value ?? new byte[0]), GetLogData());

                        keyPair = m_session.GenerateKeyPair(new Mechanism(CKM.EC_KEY_PAIR_GEN), pubKeyTemplate, prvKeyTemplate);
                        break;
                }
            }
            catch (Exception exc)
            {
                this._logger.LogError(27, exc, "");
                return CTResult.KEY_GENERATION_ERROR;
            }
            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Destroys up to 100 objects of any class that carry the label, such as keys and
        /// certificates, then drops the label cache entry. No matching object still counts as
        /// SUCCESS. A null label throws, which is reported as TOKEN_ERROR.
        /// </summary>
        public CTResult DeleteObjects(string label)
        {
            try
            {
                _logger.LogDebug("Deleting objects with label: {keyLabel}", label);
                var searchTemplate = new P11Attribute[1];
                var labelAttribute = new CharArrayAttribute(CKA.LABEL)
                {
                    Value = label.ToCharArray()
                };
                searchTemplate[0] = labelAttribute;

                m_session.FindObjectsInit(searchTemplate);
                // At most 100 handles are returned, so only that many objects are destroyed in one
                // call.
                var objs = m_session.FindObjects(100);
                m_session.FindObjectsFinal();

                if (objs == null || objs.Length == 0)
                {
                    _logger.LogDebug("Did not find objects to delete with label: {keyLabel}", label);
                    return CTResult.SUCCESS;
                }

                _logger.LogDebug("Found {keysCount} keys to delete", objs.Length);

                foreach (var obj in objs)
                {
                    m_session.DestroyObject(obj);
                }

                m_keyLabel2priv.TryRemove(label, out _);

                _logger.LogDebug("Found after deletion {keysCount} keys to delete", objs.Length);

                return CTResult.SUCCESS;
            }
            catch (Exception exc)
            {
                this._logger.LogError(28, exc, "");
            }

            return CTResult.TOKEN_ERROR;
        }

        /// <summary>
        /// Lists slots for any device string without touching this unit's session, loading the
        /// shared module if needed. Each slot with a token present becomes an entry with its id and
        /// trimmed label.
        /// </summary>
        public CTResult GetSlots(string device, out List<SLOT_DATA> slotDataList)
        {
            _logger.LogDebug("GetSlots, device: {device}", device);

            slotDataList = new List<SLOT_DATA>();
            //initialize library
            Module module;
            try
            {
                _logger.LogDebug("Init: Creating module instance, device: {device}", device);
                module = GetModuleInstanceSync(device);
                _logger.LogDebug("Init: Instance created, device: {device}", device);
            }
            catch (TokenException tokenException)
            {
                if (tokenException.ErrorCode == CKR.CRYPTOKI_ALREADY_INITIALIZED)
                {
                    _logger.LogDebug("Module is already initialized");
                    return CTResult.CANNOT_LOAD_MODULE;
                }

                _logger.LogError(6, tokenException, "Token error: {pkcs11ErrorCode}", tokenException.ErrorCode);
                return CTResult.CANNOT_LOAD_MODULE;
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "GetSlots exception...");
                return CTResult.CANNOT_LOAD_MODULE;
            }

            //get slots
            Slot[] slots = module.GetSlotList(true);
            foreach (var slot in slots)
            {
                // Skips tokens with flag bit 0x10000000, the same slots InitAdminUnit selects.
                if ((slot.Token.TokenInfo.Flags & 0x10000000u) != 0)
                {
                    continue;
                }

                var slotData = new SLOT_DATA
                {
                    Id = (int)slot.SlotId
                };

                try
                {
                    // If reading the token info throws, the trimmed slot description is used as
                    // the label.
                    slotData.Label = slot.Token.TokenInfo.Label.Trim();
                }
                catch
                {
                    slotData.Label = slot.SlotInfo.SlotDescription.Trim();
                }

                slotDataList.Add(slotData);
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Creates a token object of class Slot through the open session, closes the session and
        /// reloads the module, then initializes the new slot with credData.PIN and credData.Label.
        /// It then finds the slot again by exact label, logs in as SO, sets the user PIN to the
        /// same value, logs out and closes everything. A final reload leaves the unit without a
        /// session.
        /// </summary>
        public CTResult InitSlot_PSI(CRED_DATA credData)
        {
            try
            {
                var slot = new Net.Sf.Pkcs11.Objects.Slot();
                slot.Token.Value = true;
                // Requires an open session from Init. The returned object supplies the new slot id
                // used by InitToken.
                var createdSlotObj = (Net.Sf.Pkcs11.Objects.Slot)m_session.CreateObject(slot);


                // The session is dropped before ReloadModule disposes the module that owns it.
                m_session?.Dispose();
                m_session = null;

                // Reloading makes the slot list reflect the new slot and clears the units held in
                // SessionCache.
                ReloadModule(credData);
                //This method shall zero out (clear all information in) the Slot, remove any on-token objects and non-SO session objects associated with it's Token. 
                s_device2module[credData.Driver].P11Module.InitToken((uint)createdSlotObj.Slot_Id.Value, credData.PIN, credData.Label);
                // Case-sensitive comparison of the trimmed token label with credData.Label as
                // given, unlike the case-insensitive match in Init(device, label).
                var createdSlot = s_device2module[credData.Driver].GetSlotList(true).FirstOrDefault(a => a.Token.TokenInfo.Label.Trim().Equals(credData.Label));

                if (createdSlot != null)
                {
                    m_session = createdSlot.Token.OpenSession(false);
                    m_session.Login(UserType.SO, credData.PIN);
                    try
                    {
                        // Gives the user the same PIN as the SO. A failure here is only logged as
                        // a warning.
                        m_session.InitPIN(credData.PIN);
                    }
                    catch (Exception exc)
                    {
                        _logger.LogWarning(exc, "");
                    }

                    m_session.Logout();
                    m_session.Dispose();
                    m_session = null;
                    // Closes any sessions still open on the new slot before the final reload.
                    s_device2module[credData.Driver].P11Module.CloseAllSessions(createdSlot.SlotId);
                }
                else
                {
                    return CTResult.SLOT_DOES_NOT_EXIST;
                }

                // Loads the module again so the initialized token is seen with fresh state, and
                // clears SessionCache once more.
                ReloadModule(credData);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "");
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Reloads the module and refuses a label already in use. It then initializes the first
        /// slot whose token is not yet initialized, logs in as SO, sets the user PIN equal to
        /// credData.PIN and closes the session. If no uninitialized slot exists, nothing is
        /// initialized and SUCCESS is still returned.
        /// </summary>
        public CTResult InitSlot_SoftHsm(CRED_DATA credData)
        {
            try
            {
                ReloadModule(credData);
                // Slots without a readable token or token info are filtered out before their
                // labels are read.
                var updSlots = s_device2module[credData.Driver].GetSlotList(true).Where(s => s.Token != null && s.Token.TokenInfo != null);
                // TrimEnd strips the blank padding from PKCS#11 labels. The comparison with
                // credData.Label is exact and case-sensitive.
                if (updSlots.Any(s => s.Token.TokenInfo.Label.TrimEnd() == credData.Label))
                {
                    return CTResult.SLOT_ALREADY_EXISTS;
                }

                var slot = s_device2module[credData.Driver].GetSlotList(true).FirstOrDefault(s => s.Token != null && s.Token.TokenInfo != null && !s.Token.TokenInfo.TokenInitialized);
                if (slot != null)
                {
                    s_device2module[credData.Driver].P11Module.InitToken(slot.SlotId, credData.PIN, credData.Label);
                    // m_session is used only temporarily here and is null again once the method
                    // finishes, so the unit needs Init before further use.
                    m_session = slot.Token.OpenSession(false);
                    m_session.Login(UserType.SO, credData.PIN);
                    try
                    {
                        m_session.InitPIN(credData.PIN);
                    }
                    catch (Exception exc)
                    {
                        _logger.LogWarning(exc, "");
                    }

                    m_session.Logout();
                    m_session.Dispose();
                    m_session = null;
                    s_device2module[credData.Driver].P11Module.CloseAllSessions(slot.SlotId);
                }
                ReloadModule(credData);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "");
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Resolves the target slot id either by label or from credData.Slot. It then scans the
        /// CKO.SLOT objects visible to the current session one at a time and destroys the one whose
        /// Slot_Id matches. The session is always disposed and cleared at the end. If the module
        /// for credData.Driver is not loaded, the dictionary indexer throws and TOKEN_ERROR is
        /// returned.
        /// </summary>
        public CTResult DeleteSlot(CRED_DATA credData)
        {
            try
            {
                int slotId;

                if (credData.SlotFind == SLOT_FIND_BY.LABEL)
                {
                    // GetSlotList(false) also returns slots without a token present. Both labels
                    // are trimmed and compared case-sensitively.
                    var slot = s_device2module[credData.Driver].GetSlotList(false).FirstOrDefault(a => credData.Label.Trim().Equals(a.Token.TokenInfo.Label.Trim()));
                    if (slot == null)
                    {
                        return CTResult.SLOT_DOES_NOT_EXIST;
                    }
                    // Convert.ToInt32 throws for a slot id above Int32.MaxValue, which is reported
                    // as TOKEN_ERROR.
                    slotId = Convert.ToInt32(slot.SlotId);
                }
                else
                {
                    slotId = credData.Slot;
                }

                m_session.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.SLOT) });
                var res = CTResult.SLOT_DOES_NOT_EXIST;
                var objs = m_session.FindObjects(1);
                while (objs != null && objs.Length > 0)
                {
                    if (objs[0] is Net.Sf.Pkcs11.Objects.Slot slotObject)
                    {
                        // A negative credData.Slot makes Convert.ToUInt32 throw, which is reported
                        // as TOKEN_ERROR.
                        if (slotObject.Slot_Id.Value.Equals(Convert.ToUInt32(slotId)))
                        {
                            try
                            {
                                m_session.DestroyObject(objs[0]);
                                res = CTResult.SUCCESS;
                                _logger.LogDebug("Successfully deleted partition: {logData}", GetLogData());
                                // Stops at the first successful deletion. When destruction fails,
                                // the result is TOKEN_ERROR and the scan continues.
                                break;
                            }
                            catch (Exception exc)
                            {
                                _logger.LogError(exc, "");
                                res = CTResult.TOKEN_ERROR;
                            }
                        }
                    }

                    // Each FindObjects(1) call fetches the next handle from the same active search
                    // until none are left.
                    objs = m_session.FindObjects(1);
                }
                m_session.FindObjectsFinal();
                m_session.Dispose();
                m_session = null;

                return res;
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "");
                return CTResult.TOKEN_ERROR;
            }
        }

        /// <summary>
        /// Builds one KEY_DATA entry per RSA modulus by merging three searches of up to 64 objects
        /// each: public keys, private keys and certificates, joined by exact modulus bytes. For
        /// example, a public key labelled A, a private key labelled B and a certificate sharing
        /// modulus M give a single entry with both labels and the certificate. Non-RSA keys and
        /// certificates with non-RSA keys are skipped.
        /// </summary>
        public CTResult GetKeyData(out List<KEY_DATA> keyDataList)
        {
            keyDataList = new List<KEY_DATA>();
            if (m_session == null)
            {
                _logger.LogWarning("GetKeyData - session is empty, {logData}", GetLogData());
                return CTResult.INVALID_SESSION;
            }

            try
            {
                m_session.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.PUBLIC_KEY) });
                var objs = m_session.FindObjects(64);
                foreach (var obj in objs)
                {
                    if (obj is RSAPublicKey pubKey)
                    {
                        var keyName = new string(pubKey.Label.Value);
                        // Two public keys with the same modulus merge into one entry, and the
                        // later one's label and exponent overwrite the earlier.
                        var keyData = keyDataList.FirstOrDefault(k => k.Modulus != null && k.Modulus.SequenceEqual(pubKey.Modulus.Value));
                        if (keyData != null)
                        {
                            keyData.PubKeyLabel = keyName;
                            keyData.Modulus = pubKey.Modulus.Value;
                            keyData.Exponent = pubKey.PublicExponent.Value;
                        }
                        else
                        {
                            keyData = new KEY_DATA
                            {
                                PubKeyLabel = keyName,
                                Modulus = pubKey.Modulus.Value,
                                Exponent = pubKey.PublicExponent.Value
                            };
                            keyDataList.Add(keyData);
                        }
                    }
                }
                m_session.FindObjectsFinal();

                m_session.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.PRIVATE_KEY) });
                objs = m_session.FindObjects(64);
                foreach (var obj in objs)
                {
                    if (obj is RSAPrivateKey prvKey)
                    {
                        var keyName = new string(prvKey.Label.Value);
                        // A private key without a matching public key gets its own entry with no
                        // exponent.
                        var keyData = keyDataList.FirstOrDefault(k => k.Modulus != null && k.Modulus.SequenceEqual(prvKey.Modulus.Value));
                        if (keyData != null)
                        {
                            keyData.PrvKeyLabel = keyName;
                        }
                        else
                        {
                            keyData = new KEY_DATA
                            {
                                PrvKeyLabel = keyName,
                                Modulus = prvKey.Modulus.Value
                            };
                            keyDataList.Add(keyData);
                        }
                    }
                }
                m_session.FindObjectsFinal();

                m_session.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.CERTIFICATE) });
                objs = m_session.FindObjects(64);
                foreach (var obj in objs)
                {
                    if (obj is X509PublicKeyCertificate certObject)
                    {
                        var parser = new X509CertificateParser();
                        var buffer = certObject.Value.Value;
                        var xcer = parser.ReadCertificate(buffer);

                        // ToByteArrayUnsigned drops the sign byte, so the certificate modulus can
                        // be compared byte for byte with the token's CKA_MODULUS.
                        var certModulus = (xcer.GetPublicKey() as RsaKeyParameters)?.Modulus.ToByteArrayUnsigned();
                        if (certModulus == null) continue;
                        var keyData = keyDataList.FirstOrDefault(k => k.Modulus != null && k.Modulus.SequenceEqual(certModulus));
                        if (keyData != null)
                        {
                            keyData.Certificate = buffer;
                        }
                        else
                        {
                            keyData = new KEY_DATA
                            {
                                Modulus = certModulus,
                                Certificate = buffer
                            };
                            keyDataList.Add(keyData);
                        }
                    }
                }
                m_session.FindObjectsFinal();

                // An empty result still returns SUCCESS; it is only logged as a warning.
                if (keyDataList.Count == 0)
                {
                    _logger.LogWarning("GetKeyData - nothing found: {logData}", GetLogData());
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "{logData}", GetLogData());
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Fills the fields of the given KEY_DATA from the first object that has class keyType and
        /// exactly label keyName. Which fields are set depends on whether that object is an RSA
        /// private key, an RSA public key or an X.509 certificate. If nothing matches or the object
        /// is of another type, keyData is left unchanged and SUCCESS is returned.
        /// </summary>
        public CTResult GetKeyData(string keyName, CKO keyType, ref KEY_DATA keyData)
        {
            if (m_session == null)
            {
                _logger.LogWarning("GetKeyData - keyName: {keyName}, session is empty, {logData}", keyName, GetLogData());
                return CTResult.INVALID_SESSION;
            }

            try
            {
                var labelAttribute = new CharArrayAttribute(CKA.LABEL);
                labelAttribute.Value = keyName.ToCharArray();

                m_session.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(keyType), labelAttribute });
                var objs = m_session.FindObjects(1);
                if (objs != null && objs.Length > 0)
                {
                    if (objs[0] is RSAPrivateKey prvKey)
                    {
                        keyData.PrvKeyLabel = keyName;
                        keyData.Modulus = prvKey.Modulus.Value;
                    }
                    else if (objs[0] is RSAPublicKey pubKey)
                    {
                        keyData.PubKeyLabel = keyName;
                        keyData.Modulus = pubKey.Modulus.Value;
                        keyData.Exponent = pubKey.PublicExponent.Value;
                    }
                    else if (objs[0] is X509PublicKeyCertificate pubKeyCert)
                    {
                        keyData.Certificate = pubKeyCert.Value.Value;
                    }
                }

                m_session.FindObjectsFinal();
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "{logData}", GetLogData());
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Scans the RSA public keys one by one for an exact label match and copies out the
        /// modulus, its bit length and the exponent with byte order reversed. When no key matches,
        /// the outputs stay null and zero while the result is still SUCCESS, so callers must check
        /// modulus for null.
        /// </summary>
        public CTResult GetPublicKey(string label, out byte[] modulus, out uint modulusBits, out byte[] exponent)
        {
            modulus = null;
            modulusBits = 0;
            exponent = null;
            if (m_session == null)
            {
                _logger.LogWarning("GetPublicKey - session is empty, {logData}", GetLogData());
                return CTResult.INVALID_SESSION;
            }

            try
            {
                m_session.FindObjectsInit(new P11Attribute[]
                {
                    new ObjectClassAttribute(CKO.PUBLIC_KEY),
                    new KeyTypeAttribute(CKK.RSA)
                });

                var objs = m_session.FindObjects(1);
                while (objs != null && objs.Length > 0)
                {
                    if (objs[0] is RSAPublicKey pubKey)
                    {
                        // SequenceEqual compares the whole char arrays, so the label must match in
                        // length and content, blank padding included.
                        if (pubKey.Label.Value.SequenceEqual(label.ToCharArray()))
                        {
                            _logger.LogDebug("GetPublicKey - found key, extracting values: {logData}", GetLogData());
                            modulus = pubKey.Modulus.Value;
                            modulusBits = pubKey.ModulusBits.Value;
                            exponent = pubKey.PublicExponent.Value;

                            // PKCS#11 stores big integers most significant byte first, so
                            // reversing puts the least significant byte first. The common exponent
                            // 65537 (01 00 01) reads the same either way, while the modulus's
                            // leading byte moves to the end.
                            Array.Reverse(modulus);
                            Array.Reverse(exponent);

                            break;
                        }
                    }

                    objs = m_session.FindObjects(1);
                }
                m_session.FindObjectsFinal();

                if (objs == null || objs.Length == 0)
                {
                    _logger.LogWarning("GetPublicKey - no public key found: {logData}", GetLogData());
                    return CTResult.SUCCESS;
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "{logData}", GetLogData());
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Locates the private key by modulus or credData.KeyLabel, following FindPrivateKey's
        /// cache order, and decrypts with CKM_RSA_PKCS, so the token strips the PKCS#1 v1.5
        /// padding. A failed key search returns that search's code. A null key or any token failure
        /// throws and is reported as TOKEN_ERROR.
        /// </summary>
        public (CTResult, byte[]) Decrypt(CRED_DATA credData, byte[] modulus, byte[] data)
        {
            try
            {
                var (keyFindRes, privKey) = FindPrivateKey(modulus, credData.KeyLabel);
                if (keyFindRes == CTResult.SUCCESS)
                {
                    Mechanism mechanism = new Mechanism(CKM.RSA_PKCS);
                    _logger.LogDebug("Decrypting data of size: {dataLength}", data?.Length);
                    m_session.DecryptInit(mechanism, privKey);
                    var decryptedData = m_session.Decrypt(data);
                    return (keyFindRes, decryptedData);
                }
                else
                {
                    _logger.LogError("Decrypt = {res}", keyFindRes);
                    return (keyFindRes, null);

                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "");
            }

            return (CTResult.TOKEN_ERROR, null);
        }

        /// <summary>
        /// Removes and disposes the shared module for credData.Driver, loads it again and clears
        /// the units cached by SessionCache. Every session opened on the old module, in any unit,
        /// stops being usable.
        /// </summary>
        public CTResult ReloadModule(CRED_DATA credData)
        {
            _logger.LogDebug("ReloadModule");
            try
            {
                if (s_device2module.TryRemove(credData.Driver, out var module))
                    module.Dispose();
                GetModuleInstanceSync(credData.Driver);
                var cache = SessionCache.Instance(_logger);
                cache.ClearUnitsCache(true);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "");
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Finds the private key by label and creates a temporary 32-byte AES token key. The
        /// private key is wrapped with CKM_AES_CBC_PAD, and the wrapped blob is decrypted with the
        /// same key and IV to recover the key's DER PrivateKeyInfo. The AES key is then destroyed,
        /// and the key is written out as password-encrypted PKCS#8 PEM. The token must permit
        /// wrapping this private key.
        /// </summary>
        public (CTResult, string) ExportKeyPairPKCS8(string keyLabel, string password)
        {
            try
            {
                _logger.LogDebug("ExportKeyPairPKCS8, keyLabel: {keyLabel}", keyLabel);

                //find private key
                var (res, privKey) = FindPrivateKey(null, keyLabel);
                if (res != CTResult.SUCCESS) { return (res, null); }
                _logger.LogDebug("Is private key null? {isPrivateKeyNull}", privKey == null);

                AesSecretKey secretKeyTemplate = new AesSecretKey();
                // Token=true makes the wrapping key a persistent object, which is why it is
                // destroyed explicitly after use.
                secretKeyTemplate.Token.Value = true;
                secretKeyTemplate.Private.Value = false;
                secretKeyTemplate.Label.Value = Encoding.ASCII.GetChars(Encoding.ASCII.GetBytes("symwrap"));
                secretKeyTemplate.Encrypt.Value = true;
                secretKeyTemplate.Wrap.Value = true;
                // A value length of 32 bytes gives an AES-256 key.
                secretKeyTemplate.ValueLength.Value = 32;

                var secretKey = m_session.GenerateKey(new Mechanism(CKM.AES_KEY_GEN), secretKeyTemplate) as AesSecretKey;
                _logger.LogDebug("ExportKeyPairPKCS8, generated AES wrapping key");

                //wrap it
                Mechanism mechanism = new Mechanism(CKM.AES_CBC_PAD);

                //generate bytes
                byte[] wrappedPrivKey;
                byte[] privKeyBytes = null;
                // Wrapping and the later decryption must use the same 16-byte IV, here all zeros,
                // for the decrypted bytes to be the plain PrivateKeyInfo.
                using (IvParameters parameters = new IvParameters(new byte[16]))
                {
                    mechanism.Parameters = parameters;
                    _logger.LogDebug("ExportKeyPairPKCS8, wrapping private key");
                    wrappedPrivKey = m_session.WrapKey(mechanism, secretKey, privKey);
                    _logger.LogDebug("ExportKeyPairPKCS8, key wrapped successfully");

                    //unwrap secret key and encode as PKCS#8
                    m_session.DecryptInit(mechanism, secretKey);
                    privKeyBytes = m_session.Decrypt(wrappedPrivKey);
                }
                m_session.DestroyObject(secretKey);

                // BouncyCastle parses the DER PrivateKeyInfo into a key parameter object for
                // re-encryption.
                var importedKey = PrivateKeyFactory.CreateKey(privKeyBytes);
                StringWriter writer = new StringWriter();
                PemWriter pemWriter = new PemWriter(writer);
                // The PEM is protected with password-based SHA-1/3DES encryption using 100000
                // iterations.
                var pkcsGen = new Pkcs8Generator(importedKey, Pkcs8Generator.PbeSha1_3DES);
                pkcsGen.IterationCount = 100000;
                pkcsGen.Password = password.ToCharArray();
                var pem = pkcsGen.Generate();
                pemWriter.WriteObject(pem);
                // The flush is needed so that writer.ToString() returns the complete PEM text.
                pemWriter.Writer.Flush();

                return (CTResult.SUCCESS, writer.ToString());
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "ExportKeyPairPKCS8, exception...");
                return (CTResult.KEY_WRAP_ERROR, null);
            }
        }

        /// <summary>
        /// Decrypts the password-protected PEM and re-encodes the key as DER PrivateKeyInfo. A
        /// temporary AES token key encrypts that DER, and the token unwraps the result into a
        /// persistent private-key object with the given label. Only the private key is stored; no
        /// public-key object is created. If ReadObject yields anything that is not an
        /// AsymmetricKeyParameter, key is null and the following call throws, reported as
        /// KEY_UNWRAP_ERROR.
        /// </summary>
        public CTResult ImportKeyPairPKCS8(string pkcs8, string keyLabel, string password)
        {
            try
            {
                _logger.LogDebug("Reading private key from pkcs8, keyLabel: {keyLabel}", keyLabel);
                using (var reader = new StringReader(pkcs8))
                {
                    // PasswordFinder supplies the password that PemReader needs to decrypt an
                    // encrypted PEM.
                    PemReader rd = new PemReader(reader, new PasswordFinder(password));
                    AsymmetricKeyParameter key = rd.ReadObject() as AsymmetricKeyParameter;
                    _logger.LogDebug("Successfully read private key");
                    var privKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(key);
                    var privKeyBytes = privKeyInfo.GetDerEncoded();

                    //generate secret key
                    AesSecretKey secretKeyTemplate = new AesSecretKey();
                    secretKeyTemplate.Token.Value = true;
                    secretKeyTemplate.Private.Value = false;
                    secretKeyTemplate.Label.Value = Encoding.ASCII.GetChars(Encoding.ASCII.GetBytes("symwrap"));
                    secretKeyTemplate.Encrypt.Value = true;
                    // Unwrap permission is what allows UnwrapKey to use this AES key below.
                    secretKeyTemplate.Unwrap.Value = true;
                    secretKeyTemplate.ValueLength.Value = 32;

                    var secretKey = m_session.GenerateKey(new Mechanism(CKM.AES_KEY_GEN), secretKeyTemplate) as AesSecretKey;
                    _logger.LogDebug("Generated secret key");

                    Mechanism mechanism = new Mechanism(CKM.AES_CBC_PAD);
                    // The template object is of type RSAPrivateKey even for EC keys; the KeyType
                    // attribute set below decides the actual key type on the token.
                    RSAPrivateKey privKeyTemplate = new RSAPrivateKey();
                    privKeyTemplate.Token.Value = true;
                    privKeyTemplate.Private.Value = true;
                    privKeyTemplate.Label.Value = keyLabel.ToCharArray();
                    // Extractable is set so that ExportKeyPairPKCS8 can wrap the key again later.
                    privKeyTemplate.Extractable.Value = true;
                    privKeyTemplate.Sensitive.Value = true;
                    privKeyTemplate.Sign.Value = true;
                    privKeyTemplate.Decrypt.Value = true;

                    privKeyTemplate.Class.ObjectType = CKO.PRIVATE_KEY;
                    if (key is RsaPrivateCrtKeyParameters)
                    {
                        privKeyTemplate.KeyType.KeyType = CKK.RSA;
                    }
                    else if (key is ECPrivateKeyParameters)
                    {
                        privKeyTemplate.KeyType.KeyType = CKK.EC;
                    }

                    Key privKey;
                    using (IvParameters parameters = new IvParameters(new byte[16]))
                    {
                        //encrypt description
                        mechanism.Parameters = parameters;
                        // Encrypting the DER with the same AES key, mechanism and IV produces the
                        // blob that UnwrapKey expects, so the plain key enters the token only in
                        // encrypted form.
                        m_session.EncryptInit(mechanism, secretKey);
                        _logger.LogDebug("Unwrapping key");

                        //encrypt private key
                        var wrappedKey = m_session.Encrypt(privKeyBytes);

                        //unwrap using our device
                        privKey = m_session.UnwrapKey(mechanism, secretKey, wrappedKey, privKeyTemplate);
                    }

                    _logger.LogDebug("Destroying secret key object");
                    m_session.DestroyObject(secretKey);

                    // A null handle from UnwrapKey is reported as KEY_UNWRAP_ERROR after the AES
                    // key is destroyed.
                    if (privKey == null) return CTResult.KEY_UNWRAP_ERROR;
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "ImportKeyPairPKCS8, exception...");
                return CTResult.KEY_UNWRAP_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Stores the certificate as a persistent, non-private X.509 object under keyLabel. Reusing
        /// the key's label lets a label search with class CERTIFICATE find it next to the key.
        /// Parse or token errors give TOKEN_ERROR.
        /// </summary>
        public CTResult ImportCertificate(CERT_DATA certData, string keyLabel)
        {
            //import certificate
            try
            {
                //Parse certificate
                var parser = new X509CertificateParser();
                X509Certificate xcer = parser.ReadCertificate(certData.SignCert.RawData);

                X509PublicKeyCertificate x509PublicKeyCertificate = new X509PublicKeyCertificate();
                x509PublicKeyCertificate.CertificateType.Value = (uint)CKC.X_509;
                x509PublicKeyCertificate.Token.Value = true;
                x509PublicKeyCertificate.Private.Value = false;
                x509PublicKeyCertificate.Modifiable.Value = true;

                x509PublicKeyCertificate.Label.Value = keyLabel.ToCharArray();
                // Subject and issuer are stored as their DER-encoded names, taken from the parsed
                // certificate.
                x509PublicKeyCertificate.Subject.Value = xcer.SubjectDN.GetDerEncoded();
                x509PublicKeyCertificate.Value.Value = certData.SignCert.RawData;
                x509PublicKeyCertificate.Issuer.Value = xcer.IssuerDN.GetDerEncoded();
                // CKA_SERIAL_NUMBER holds the complete DER INTEGER, meaning tag, length and value,
                // not the bare number bytes.
                x509PublicKeyCertificate.SerialNumber.Value = new DerInteger(xcer.SerialNumber).GetDerEncoded();
                m_session.CreateObject(x509PublicKeyCertificate);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "ImportCertificate, exception...");
                return CTResult.TOKEN_ERROR;
            }

            return CTResult.SUCCESS;
        }

        /// <summary>
        /// Logs out when this unit logged in and disposes the session, logging any error only as a
        /// warning. When the module is null or already disposed, the early return also skips
        /// clearing m_session.
        /// </summary>
        void CloseSession()
        {
            _logger.LogDebug("CloseSession: {logData}", GetLogData());

            try
            {
                // A disposed module has already ended its sessions, so no call is made on them.
                if (m_module?.IsDisposed ?? true) return;

                if (IsLoggedOn()) m_session?.Logout();
                m_session?.Dispose();
            }
            catch (TokenException exc)
            {
                if (exc.ErrorCode == CKR.SESSION_HANDLE_INVALID)
                {
                    _logger.LogWarning(exc, "Session no more valid, probably was closed before: {logData}", GetLogData());
                }
                else
                {
                    _logger.LogWarning(exc, "CloseSession - Session logout and dispose: {logData}", GetLogData());
                }
            }
            catch (Exception exc)
            {
                _logger.LogWarning(exc, "CloseSession - Session logout and dispose: {logData}", GetLogData());
            }
            m_session = null;
        }

        //--------------------- dispose pattern -------------------------------
        #region   Dispose
        public void Dispose()
        {
            // Dispose(true) and the finalizer's Dispose(false) run the same steps.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Both caches are cleared because their handles belong to the session that is closed next.
        /// </summary>
        void Dispose(bool disposing)
        {
            _logger.LogDebug("Dispose: {logData}", GetLogData());
            m_modulus2priv.Clear();
            m_keyLabel2priv.Clear();

            CloseSession();

            //module could be shared between CT units, so only close session on dispose
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~Pkcs11SlotUnit()
        {
            this.Dispose(false);
        }
        #endregion
        /// <summary>
        /// Supplies the password stored at construction to BouncyCastle's PemReader, returning a
        /// new char array on every call.
        /// </summary>
        internal class PasswordFinder : IPasswordFinder
        {
            private string _password;

            /// <summary>
            /// Passwords the finder.
            /// </summary>
            /// <param name="password">The password.</param>
            public PasswordFinder(string password)
            {
                _password = password;
            }
            /// <summary>
            /// Gets the password.
            /// </summary>
            /// <returns></returns>
            public char[] GetPassword()
            {
                return _password.ToCharArray();
            }
        }
    }
}
