/*
 * Maps string ids to CachedObject entries and drops expired ones lazily: nothing is removed on a
 * timer, only when Get finds an entry no longer valid or a caller removes it. Add replaces any
 * earlier entry with the same id. Each change and each lookup logs the whole table at debug level
 * through ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.evvirio.prosigner.logger.common;

namespace ValroTo.Utils
{
    /***
     *Cached container. It is able to store memory cached objects that expire.
     **/
    public class CachedContainer
    {
        
        protected IDictionary<String, CachedObject> mCach = new Dictionary<String, CachedObject>();
        

        public void Add(String id, CachedObject co)
        {
            // A null id or null entry is ignored rather than stored.
            if (id == null || co == null) return;
            LoggerManager.Instance().GetLogger().LogDebug("Adding Object to cache, oid=>" + id);
            // Removing first makes Add overwrite an existing entry instead of throwing on a
            // duplicate key.
            mCach.Remove(id);
            mCach.Add(id, co);
            LoggerManager.Instance().GetLogger().LogDebug(this.ToString());
        }

        public void Remove(String key)
        {
            if (mCach.ContainsKey(key))
            {
                LoggerManager.Instance().GetLogger().LogDebug("Removing Object to cache, oid=>" + key);
                mCach.Remove(key);
                LoggerManager.Instance().GetLogger().LogDebug(this.ToString());
            }
            
        }

        /// <summary>
        /// Returns true with the entry only while it is valid. An expired entry, or one holding
        /// null, is removed and reported as a miss, but cachedObj is still set to that stale entry.
        /// </summary>
        public Boolean Get(String key, out CachedObject cachedObj)
        {
            LoggerManager.Instance().GetLogger().LogDebug(this.ToString());
            if (mCach.ContainsKey(key))
            {
                cachedObj = mCach[key];
                
                if (!cachedObj.isValid())
                {
                    Remove(key);
                    return false;
                }
                return true;
            }
            cachedObj = null;
            return false;

        }
        public String PrintContainer()
        {
            return "Cache Container size: " + this.mCach.Count;
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Cache table => Count= " + mCach.Count);
            sb.Append(Environment.NewLine);
            sb.Append("Objects: ");

            foreach (KeyValuePair<String, CachedObject> kv in mCach)
            {
                // Each pair prints as "[key, value]", using CachedObject.ToString for the value.
                sb.Append(kv.ToString());
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();

        }
    }
}
