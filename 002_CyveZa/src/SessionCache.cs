/*
 * Keeps one shared, process-wide cache of opened PKCS#11 slot units, indexed by slot id or by
 * label, with a last-access time and an optional cached PIN per unit. A 10-second timer, and every
 * GetSigningUnit call, evicts and disposes units idle longer than
 * GlobalOptions.CachedSessionTimeSpan milliseconds. UpdateCertCache converts a .NET signing
 * certificate to BouncyCastle form and stores its chain and CRLs, which GetBouncyCert,
 * GetBouncyChain and GetBouncyCrl then read back. Those getters return null or empty lists until
 * UpdateCertCache has stored data for that certificate. GetChain is independent of the rest: it
 * keeps online-revocation chain results in MemoryCache.Default keyed by thumbprint.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

using RenvaTec;

using Microsoft.Extensions.Logging;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace CyveZa
{
    class SessionCache
    {
        /// <summary>
        /// Set by the first Instance call that passes a non-null logger and never replaced after
        /// that.
        /// </summary>
        private ILogger _logger;

        // Slot cache
        private readonly ConcurrentDictionary<int, Pkcs11SlotUnit> m_signingUnits_id = new ConcurrentDictionary<int, Pkcs11SlotUnit>();
        /// <summary>
        /// Units added with SLOT_FIND_BY other than SLOT_ID land here, keyed by their label.
        /// </summary>
        private readonly ConcurrentDictionary<string, Pkcs11SlotUnit> m_signingUnits_label = new ConcurrentDictionary<string, Pkcs11SlotUnit>();
        /// <summary>
        /// The timer sweep only looks at this map, so a unit becomes eligible for eviction once
        /// AddSigningUnit or GetSigningUnit has stamped it here.
        /// </summary>
        private readonly ConcurrentDictionary<Pkcs11SlotUnit, DateTime> m_lastAccessSigningUnit = new ConcurrentDictionary<Pkcs11SlotUnit, DateTime>();
        /// <summary>
        /// PINs are removed together with their unit when it is swept, cleared or the whole cache
        /// is reset.
        /// </summary>
        private readonly ConcurrentDictionary<Pkcs11SlotUnit, SecureString> m_cachedPins = new ConcurrentDictionary<Pkcs11SlotUnit, SecureString>();

        // Cert cache
        private readonly ConcurrentDictionary<X509Certificate2, X509Certificate> m_xcer2bcer = new ConcurrentDictionary<X509Certificate2, X509Certificate>();
        /// <summary>
        /// Chains run from the signing certificate upward, and each list is reused by the CRL step
        /// of UpdateCertCache.
        /// </summary>
        private readonly ConcurrentDictionary<X509Certificate2, List<X509Certificate>> m_xcer2bcerChain = new ConcurrentDictionary<X509Certificate2, List<X509Certificate>>();
        /// <summary>
        /// A cached list is replaced when one of its CRLs is past NextUpdate, or when the caller
        /// supplies CRLs.
        /// </summary>
        private readonly ConcurrentDictionary<X509Certificate2, List<X509Crl>> m_xcer2crls = new ConcurrentDictionary<X509Certificate2, List<X509Crl>>();

        /// <summary>
        /// The interval is 10000 ms, so an idle unit can outlive its limit by up to about 10
        /// seconds before the timer removes it, unless a GetSigningUnit call sweeps first.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(10000);

        /// <summary>
        /// This is the process-wide default cache, which SlotBlockMonitor also uses; keys here are
        /// certificate thumbprints.
        /// </summary>
        private readonly MemoryCache m_cache = MemoryCache.Default;

        /// <summary>
        /// Runs on the timer's thread-pool thread and from GetSigningUnit. For example, with
        /// CachedSessionTimeSpan 600000 a unit last used 11 minutes ago is removed: its time and
        /// PIN go first, then every id and label entry pointing to it, and each removed entry's
        /// unit is disposed.
        /// </summary>
        private void RemoveOldSigningUnits()
        {
            try
            {
                // ToList fixes the set of expired units before any of the maps is changed inside
                // the loop.
                foreach (Pkcs11SlotUnit oldSigningUnit in m_lastAccessSigningUnit.Where(a => DateTime.Now - a.Value > TimeSpan.FromMilliseconds(GlobalOptions.CachedSessionTimeSpan)).Select(a => a.Key).ToList())
                {
                    _logger.LogDebug("Removing old unit, {logData}", oldSigningUnit.GetLogData());
                    m_lastAccessSigningUnit.TryRemove(oldSigningUnit, out DateTime _);
                    m_cachedPins.TryRemove(oldSigningUnit, out SecureString _);

                    foreach (int id in m_signingUnits_id.Where(a => a.Value.Equals(oldSigningUnit)).Select(a => a.Key).ToList())
                    {
                        m_signingUnits_id.TryRemove(id, out Pkcs11SlotUnit removedOldSigningUnit);
                        removedOldSigningUnit?.Dispose();
                    }

                    foreach (string label in m_signingUnits_label.Where(a => a.Value.Equals(oldSigningUnit)).Select(a => a.Key).ToList())
                    {
                        m_signingUnits_label.TryRemove(label, out Pkcs11SlotUnit removedOldSigningUnit);
                        removedOldSigningUnit?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so a bad sweep never propagates to the timer
                // or to GetSigningUnit.
                _logger.LogError(e, "");
            }
        }
        /// <summary>
        /// Reached only through _instance, so the eviction timer is wired and started once per
        /// process.
        /// </summary>
        private SessionCache()
        {
            _timer.Elapsed += (object o, System.Timers.ElapsedEventArgs e) => RemoveOldSigningUnits();
            _timer.Enabled = true;
        }
        private void SetLogger(ILogger logger)
        {
            if (this._logger == null)
            {
                this._logger = logger;
            }
        }

        /// <summary>
        /// Lazy's default thread-safe mode ensures concurrent first calls construct a single
        /// instance.
        /// </summary>
        private static readonly Lazy<SessionCache> _instance = new Lazy<SessionCache>(() => new SessionCache());

        /// <summary>
        /// The logger argument only takes effect while no logger has been stored yet; later ones
        /// are ignored.
        /// </summary>
        public static SessionCache Instance(ILogger logger = null)
        {
            _instance.Value.SetLogger(logger);
            return _instance.Value;
        }

        /// <summary>
        /// Returns false without looking when the session cache is disabled. It sweeps first so an
        /// expired unit is never handed out, then looks in the id map or the label map depending on
        /// SlotFind. A hit refreshes the unit's last-access time, which restarts its idle
        /// countdown.
        /// </summary>
        public  bool GetSigningUnit(CRED_DATA credData, out Pkcs11SlotUnit signingUnit)
        {
            signingUnit = null;
            bool found = false;

            if (GlobalOptions.IsSessionCacheEnabled)
            {
                RemoveOldSigningUnits();

                if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID && m_signingUnits_id.TryGetValue(credData.Slot, out signingUnit))
                {
                    _logger.LogDebug("Unit found by slot id: {slot} exists", credData.Slot);
                    m_lastAccessSigningUnit[signingUnit] = DateTime.Now;
                    found = true;
                }

                if (credData.SlotFind == SLOT_FIND_BY.LABEL && m_signingUnits_label.TryGetValue(credData.Label, out signingUnit))
                {
                    _logger.LogDebug("Unit found by label: {label} exists", credData.Label);
                    m_lastAccessSigningUnit[signingUnit] = DateTime.Now;
                    found = true;
                }

                if (!found)
                {
                    _logger.LogDebug("Slot unit not found in cache. slot id: {slot}, Slot Label: {label}", credData.Slot, credData.Label);
                }
            }
            return found;
        }

        /// <summary>
        /// Does nothing when the session cache is disabled. An existing entry under the same slot
        /// id or label is replaced.
        /// </summary>
        public void AddSigningUnit(CRED_DATA credData, Pkcs11SlotUnit signingUnit)
        {
            if (GlobalOptions.IsSessionCacheEnabled)
            {
                if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID)
                {
                    _logger.LogDebug("Sign unit added by slot id: {slot}", credData.Slot);
                    m_signingUnits_id[credData.Slot] = signingUnit;
                }
                else
                {
                    _logger.LogDebug("Sign unit added by label: {label}", credData.Label);
                    m_signingUnits_label[credData.Label] = signingUnit;
                }

                // Stamping the time here is what makes the new unit visible to the idle sweep.
                m_lastAccessSigningUnit[signingUnit] = DateTime.Now;
            }
        }

        /// <summary>
        /// Stores the PIN even when the session cache is disabled, replacing any earlier one for
        /// the unit. The lock pairs with the one in ValidateCachedLogin.
        /// </summary>
        public void CacheLogin(Pkcs11SlotUnit signingUnit, string pincode)
        {
            SecureString password = new SecureString();
            for (int i = 0; i < pincode.Length; i++) password.AppendChar(pincode[i]);
            lock (m_cachedPins)
            {
                m_cachedPins[signingUnit] = password;
            }
        }

        /// <summary>
        /// A null input yields an empty string. The PIN is copied into an unmanaged Unicode buffer,
        /// read into a managed string, and the buffer is zeroed and freed in finally even if the
        /// read throws.
        /// </summary>
        private static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null) return string.Empty;
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// isInCache false means no PIN is stored for the unit, for example never cached, swept or
        /// cleared; then isValid is false too. isValid is true only when the cached PIN matches
        /// pincode exactly.
        /// </summary>
        public void ValidateCachedLogin(Pkcs11SlotUnit signingUnit, string pincode, out bool isInCache, out bool isValid)
        {
            isValid = false;
            isInCache = false;
            SecureString cachedPin;

            lock (m_cachedPins)
            {
                if (!m_cachedPins.TryGetValue(signingUnit, out cachedPin)) return;
            }
            isInCache = true;

            lock (m_cachedPins)
            {
                // string.Equals is ordinal and case-sensitive, so "1234" and "1234 " do not match.
                if (ConvertToUnsecureString(cachedPin).Equals(pincode)) isValid = true;
            }
        }


        /// <summary>
        /// Removes the unit from the map chosen by SlotFind, drops its time and PIN, and disposes
        /// it. An entry for the same unit in the other map is left in place. When nothing is found,
        /// signingUnit is null and Dispose is skipped.
        /// </summary>
        public void Clear(CRED_DATA credData)
        {
            if (GlobalOptions.IsSessionCacheEnabled)
            {
                if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID)
                {
                    _logger.LogDebug("Clear session, slot id: {slot}", credData.Slot);
                    if (m_signingUnits_id.TryRemove(credData.Slot, out Pkcs11SlotUnit signingUnit))
                    {
                        m_lastAccessSigningUnit.TryRemove(signingUnit, out DateTime _);
                        m_cachedPins.TryRemove(signingUnit, out SecureString _);
                    }
                    signingUnit?.Dispose();
                }
                else
                {
                    _logger.LogDebug("Clear session, slot label: {label}", credData.Label);
                    if (m_signingUnits_label.TryRemove(credData.Label, out Pkcs11SlotUnit signingUnit))
                    {
                        m_lastAccessSigningUnit.TryRemove(signingUnit, out DateTime _);
                        m_cachedPins.TryRemove(signingUnit, out SecureString _);
                    }
                    signingUnit?.Dispose();
                }

            }
        }

        /// <summary>
        /// Fills three caches for certData.SignCert in order: BouncyCastle certificate, chain, then
        /// CRLs. The CRL step reads the chain stored by the step before, so both must succeed for
        /// CRLs to be fetched. It may also write certData.CertChain back for the caller. Any
        /// exception is logged and swallowed, leaving the getters to return null or empty results.
        /// </summary>
        public void UpdateCertCache(CERT_DATA certData)
        {
            try
            {
                if (!m_xcer2bcer.ContainsKey(certData.SignCert))
                {
                    m_xcer2bcer.TryAdd(certData.SignCert, DotNetUtilities.FromX509Certificate(certData.SignCert));
                }

                bool chainInCache = m_xcer2bcerChain.TryGetValue(certData.SignCert, out List<Org.BouncyCastle.X509.X509Certificate> chainInCertStore);

                if (!chainInCache)
                {
                    if (certData.BuildChain)
                    {
                        _logger.LogDebug("Building chain...");
                        X509Chain chain = X509Chain.Create();
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                        // TimeSpan(long) counts ticks of 100 ns, so 1000 ticks is 0.1 ms.
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(1000);
                        chain.ChainPolicy.VerificationTime = DateTime.Now;

                        bool chainBuildRes = chain.Build(certData.SignCert);
                        _logger.LogDebug("Chain build result: {chainBuildRes}", chainBuildRes);
                        if (!chainBuildRes)
                        {
                            _logger.LogWarning("Errors while building chain result: {chainBuildError}", chain.ChainStatus.FirstOrDefault(c => c.Status != X509ChainStatusFlags.NoError).StatusInformation);
                        }
                        // The elements are stored even when Build failed, so the cached chain is
                        // whatever part could be assembled.
                        m_xcer2bcerChain[certData.SignCert] = chain.ChainElements.Cast<X509ChainElement>().Select(a => DotNetUtilities.FromX509Certificate(a.Certificate)).ToList();
                    }
                    else
                    {
                        // With no supplied chain, the signing certificate alone becomes the chain,
                        // and certData is updated to match.
                        if (certData.CertChain == null || !certData.CertChain.Any())
                        {
                            certData.CertChain = new X509Certificate2[] { certData.SignCert };
                        }
                        List<X509Certificate> signingChain = certData.CertChain.Select(DotNetUtilities.FromX509Certificate).ToList();
                        // Distinct drops repeated certificates before the list is stored.
                        m_xcer2bcerChain.TryAdd(certData.SignCert, signingChain.Distinct().ToList());
                    }
                }
                else
                {
                    // Only on a cache hit is the caller's empty chain filled in, re-creating .NET
                    // certificates from the cached DER encodings.
                    if (certData.BuildChain && (certData.CertChain == null || !certData.CertChain.Any()))
                    {
                        certData.CertChain = chainInCertStore.Select(x => new X509Certificate2(x.GetEncoded())).ToArray();
                    }
                }

                if (certData.BuildCRL)
                {
                    // Refetched when any cached CRL is past NextUpdate (UTC). For example, a CRL
                    // due at 10:00 UTC forces a fetch on the first call after 10:00 UTC. An empty
                    // cached list counts as fresh.
                    if (!m_xcer2crls.ContainsKey(certData.SignCert) ||
                        m_xcer2crls[certData.SignCert].Any(c => c.NextUpdate.Value < DateTime.UtcNow))
                    {
                        _logger.LogDebug("Building CRL - not in cache");

                        List<Org.BouncyCastle.X509.X509Crl> crlsList = new List<Org.BouncyCastle.X509.X509Crl>();
                        CrlListAcquire crlListAcquire = new CrlListAcquire(_logger);
                        // If no chain is stored for the certificate this indexer throws, which the
                        // outer catch logs.
                        foreach (Org.BouncyCastle.X509.X509Certificate c in m_xcer2bcerChain[certData.SignCert])
                        {
                            List<byte[]> crls = crlListAcquire.GetCrls(DotNetUtilities.ToX509Certificate(c));
                            if (crls != null && crls.Any())
                            {
                                _logger.LogDebug("Retreived CRL, parsing...");
                                // Only the first CRL returned for each chain certificate is parsed
                                // and kept.
                                crlsList.Add(new X509CrlParser().ReadCrl(crls.First()));
                            }

                        }
                        m_xcer2crls[certData.SignCert] = crlsList.Distinct().ToList();
                    }
                    else
                    {
                        _logger.LogDebug("Building CRL - from cache.");
                    }
                }
                else
                {
                    // Supplied CRLs replace the cached list; when none are supplied the existing
                    // list is kept unchanged.
                    if (certData.Crls?.Any() == true)
                    {
                        _logger.LogDebug("Setting provided CRL.");
                        m_xcer2crls[certData.SignCert] = certData.Crls.Select(c => new X509CrlParser().ReadCrl(c)).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "");
            }
        }

        /// <summary>
        /// Null until UpdateCertCache has converted this certificate.
        /// </summary>
        public Org.BouncyCastle.X509.X509Certificate GetBouncyCert(X509Certificate2 xcer)
        {

            if (this.m_xcer2bcer.TryGetValue(xcer, out Org.BouncyCastle.X509.X509Certificate cert))
            {
                return cert;
            }
            return null;
        }

        public List<Org.BouncyCastle.X509.X509Certificate> GetBouncyChain(X509Certificate2 xcer)
        {

            // The stored list itself is returned, so changes by a caller affect the cache.
            if (this.m_xcer2bcerChain.TryGetValue(xcer, out List<Org.BouncyCastle.X509.X509Certificate> cert))
            {
                return cert;
            }
            // A fresh empty list is returned when nothing is cached.
            return new List<Org.BouncyCastle.X509.X509Certificate>();
        }

        /// <summary>
        /// Same behaviour as GetBouncyChain: stored list when cached, new empty list otherwise.
        /// </summary>
        public List<Org.BouncyCastle.X509.X509Crl> GetBouncyCrl(X509Certificate2 xcer)
        {

            if (this.m_xcer2crls.TryGetValue(xcer, out List<Org.BouncyCastle.X509.X509Crl> crl))
            {
                return crl;
            }
            return new List<Org.BouncyCastle.X509.X509Crl>();
        }

        /// <summary>
        /// Clear the cache of signing units.   If dispose is true, also dispose of the underlying Pkcs11SlotUnit units.   If dispose is false there is the potential to leak memory on multi-slot tokens because we don't know how to get to the parent token from the slot.   Dispose is the intended operation unless you want to go force a reload of fundamental state information.   This may be required for some tokens that are very finicky about user removals / repins. 
        /// </summary>
        /// <param name="dispose">is true, also dispose of the underlying Pkcs11SlotUnit units</param>
        public void ClearUnitsCache(bool dispose = false)
        {
            if (dispose)
            {
                // Union removes duplicates, so a unit registered under both an id and a label is
                // disposed once.
                foreach (Pkcs11SlotUnit unit in m_signingUnits_id.Values.Union(m_signingUnits_label.Values))
                {
                    unit.Dispose();
                }
            }
            m_signingUnits_id.Clear();
            m_signingUnits_label.Clear();
            // Times and PINs are cleared too, so no stale entry outlives its unit.
            m_lastAccessSigningUnit.Clear();
            m_cachedPins.Clear();
        }

        /// <summary>
        /// Caches the built chain by thumbprint in MemoryCache for one hour from its build, so its
        /// revocation result is at most an hour old however often it is used.
        /// The Build result is not checked, so callers must read ChainStatus. The lock makes the
        /// check and the add atomic.
        /// </summary>
        public X509Chain GetChain(X509Certificate2 signingCert)
        {
            X509Chain chain;
            lock (m_cache)
            {
                if (m_cache.Contains(signingCert.Thumbprint))
                {
                    _logger.LogDebug("Chain validation cached");
                    chain = (X509Chain)m_cache[signingCert.Thumbprint];
                }
                else
                {
                    _logger.LogDebug("Creating new chain validation");
                    chain = X509Chain.Create();
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    // AllFlags sets every ignore flag, so problems are reported in ChainStatus
                    // instead of making Build fail.
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                    chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(10);
                    // The verification time is fixed at build, and cached callers see that result
                    // for the whole hour.
                    chain.ChainPolicy.VerificationTime = DateTime.Now;
                    chain.Build(signingCert);
                    // Every caller within the hour receives this same X509Chain instance.
                    m_cache.Add(new CacheItem(signingCert.Thumbprint, chain), new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddHours(1) });
                }
            }
            return chain;
        }
    }
}
