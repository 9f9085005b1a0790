/*
 * A cached value whose lifetime is counted in seconds from the time it was stored or last touched,
 * using local clock time.
 */
using System;

 namespace ValroTo.Utils
{
    /// <summary>
    /// Cached Object, valid until date expires
    ///The CachedObject can indicates the number of seconds to be cached. By default is 10 min
    ///If 0 invalid time passed is given, then 10 minutes will be the time by default.
    /// </summary>
    public class CachedObject
    {
        private Object tobecached;
        private DateTime cachedFrom = DateTime.Now;
        private int secondsToCach = (60 * 10);

        public CachedObject(Object tobecached, int secondsToCach =(60*10))
        {
            this.tobecached = tobecached;
            this.cachedFrom = DateTime.Now;
            // Only 1 to 1199 seconds are kept: 30 stays 30, while 0, negative values, 1200 or 3600
            // all become 600.
            if(secondsToCach > 0 && secondsToCach < (60 * 20))
            this.secondsToCach = secondsToCach;
            else
            this.secondsToCach = (60 * 10);
        }

        public Boolean isValid()
        {
            TimeSpan ts = DateTime.Now - cachedFrom;
            // A null payload is never valid, whatever its age.
            return ((tobecached != null) && (ts.TotalSeconds < secondsToCach));
        }

        /// <summary>
        /// Para evitar expiración "puniendo" el token y lo mantiene activo
        /// </summary>
        public void TouchValid()
        {
            // Restarting the clock gives the entry a full lifetime again, counted from now.
            cachedFrom = DateTime.Now;
        }

        public Object GetObject() { return this.tobecached; }
        public override string ToString()
        {
            // Goes negative once the entry has expired: a 600-second lifetime with 650 seconds
            // elapsed gives -50.
            double remains = secondsToCach - (DateTime.Now - cachedFrom).TotalSeconds;
            return "CachedObject" + (tobecached == null ? "null" : tobecached.GetType().Name) + " Remains: " + remains;
        }
    }
}
