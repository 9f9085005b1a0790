/*
 * Tracks consecutive failed logins per slot, keyed by slot id text or label in
 * MemoryCache.Default, and blocks the signer once the count exceeds
 * GlobalOptions.MaxConsecutiveErrLoginNumber. UpdateBlockState is fed each login result: a failure
 * increments the count and may turn the result into PIN_BLOCKED, while any other result clears it.
 * IsPinBlocked lets a caller check the count before trying. Both do nothing unless
 * EnablePinBlockPolicy is set.
 */
using System;
using System.Runtime;
using System.Runtime.Caching;

using RenvaTec;

using Microsoft.Extensions.Logging;

namespace CyveZa
{
    public class SlotBlockMonitor
    {
        private ILogger _logger;
        private void SetLogger(ILogger logger)
        {
            if (this._logger == null)
            {
                this._logger = logger;
            }
        }

        private static readonly System.Lazy<SlotBlockMonitor> _instance = new Lazy<SlotBlockMonitor>(() => new SlotBlockMonitor());

        public static SlotBlockMonitor Instance(ILogger logger = null)
        {
            _instance.Value.SetLogger(logger);
            return _instance.Value;
        }




        private class SlotBlockState
        {
            /// <summary>
            /// Blocking is strict: with a maximum of 3, the fourth consecutive failure blocks the
            /// signer.
            /// </summary>
            public int TRIALS_USED = 0;
            public bool IsBlocked()
            {
                return TRIALS_USED > GlobalOptions.MaxConsecutiveErrLoginNumber;
            }
        }

        private readonly ObjectCache cache = MemoryCache.Default;

        /// <summary>
        /// Rebuilt on every call, but it only affects the expiry when a new counter is stored.
        /// </summary>
        CacheItemPolicy policy = null;

        /// <summary>
        /// Static like the counters it guards, which every instance shares.
        /// </summary>
        private static readonly object _stateSync = new object();

        public SlotBlockMonitor()
        {

        }

        internal CTResult UpdateBlockState(CRED_DATA credData, CTResult res)
        {
            if (GlobalOptions.EnablePinBlockPolicy)
            {
                // Counters are mutated in place after the first failure, so the expiry is not
                // extended. With 30 minutes, an entry made at t=0 disappears at t=30 min
                // regardless of later failures.
                policy = new CacheItemPolicy() { Priority = CacheItemPriority.Default, AbsoluteExpiration = DateTimeOffset.Now.Add(TimeSpan.FromMinutes(GlobalOptions.ErrLoginBlockTimespanMinutes)) };

                if (res == CTResult.LOGIN_FAILED)
                {
                    // Wrong-PIN results of the same slot are counted one at a time.
                    lock (_stateSync)
                    {
                        object cached = null;
                        if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID) cached = cache.Get(credData.Slot.ToString());
                        else if (credData.SlotFind == SLOT_FIND_BY.LABEL) cached = cache.Get(credData.Label);
                        SlotBlockState state;
                        if (cached == null)
                        {
                            state = new SlotBlockState() { TRIALS_USED = 1 };
                            if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID) cache.Set(credData.Slot.ToString(), state, policy);
                            else if (credData.SlotFind == SLOT_FIND_BY.LABEL) cache.Set(credData.Label, state, policy);
                        }
                        else
                        {
                            state = (SlotBlockState)cached;
                            // The counter object is shared through the cache, so this in-place
                            // increment relies on the lock.
                            state.TRIALS_USED++;
                            _logger?.LogWarning("Signer: {certId} wrong attempt #{trialsUsed} out of {maxConsecutiveErrLoginNumber}", credData.CertId, state.TRIALS_USED, GlobalOptions.MaxConsecutiveErrLoginNumber);
                        }
                        if (state.IsBlocked())
                        {
                            _logger?.LogWarning("Signer is blocked, certId: {certId}", credData.CertId);
                            GlobalOptions.InvokeBlockSigner(credData.CertId);
                            // The counter is kept, so IsPinBlocked keeps reporting blocked until
                            // the entry expires.
                            return CTResult.PIN_BLOCKED;
                        }
                    }
                }
                else
                {
                    // Any result other than LOGIN_FAILED, including other errors, resets the count
                    // to nothing.
                    if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID) cache.Remove(credData.Slot.ToString());
                    else if (credData.SlotFind == SLOT_FIND_BY.LABEL) cache.Remove(credData.Label);
                }
            }
            return res;
        }

        /// <summary>
        /// Reads without the lock and returns false when the policy is off, no counter exists, or
        /// the entry has expired.
        /// </summary>
        internal bool IsPinBlocked(CRED_DATA credData)
        {
            if (GlobalOptions.EnablePinBlockPolicy)
            {
                object cached = null;
                if (credData.SlotFind == SLOT_FIND_BY.SLOT_ID) cached = cache.Get(credData.Slot.ToString());
                else if (credData.SlotFind == SLOT_FIND_BY.LABEL) cached = cache.Get(credData.Label);
                SlotBlockState state;
                if (cached == null) return false;
                else
                {
                    state = (SlotBlockState)cached;
                    return state.IsBlocked();
                }
            }
            else return false;
        }
    }
}
