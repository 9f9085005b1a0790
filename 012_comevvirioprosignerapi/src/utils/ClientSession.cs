/*
 * Keeps client configuration replies in a static in-memory dictionary keyed by
 * ClientSessionID.GetID(). Put inserts or overwrites, Exist checks, and Remove drops an entry. Get
 * throws KeyNotFoundException for an unknown session, so callers check Exist first.
 */
using ValroTo.Utils;
using System.Collections.Generic;
using System.Linq;

namespace com.evvirio.prosigner.api.utils
{
    public class ClientSession
    {
        public static void Put(ClientSessionID sid, JSON_CLIENT_CONFIG_REPLY si)
        {
            if(!cach.Keys.Contains(sid.GetID()))
            {
                cach.Add(sid.GetID(), si);
                return;
            }
            // An existing session's entry is replaced, so the latest config wins.
            cach[sid.GetID()] = si;
        }

        public static bool Exist(ClientSessionID sid)
        {
            return cach.Keys.Contains(sid.GetID()); 
        }

        public static JSON_CLIENT_CONFIG_REPLY Get(ClientSessionID sid)
        {
             return cach[sid.GetID()];
        }

        public static void Remove(ClientSessionID sid)
        {
            try
            {
                // Removing an unknown key does not fail, and any exception here is swallowed.
                cach.Remove(sid.GetID());
			}catch
			{

			}

        }

        private static Dictionary<string, JSON_CLIENT_CONFIG_REPLY> cach = new Dictionary<string, JSON_CLIENT_CONFIG_REPLY>();
    }

    public class ClientSessionID
    {
        string token;
        string cuID;
        public ClientSessionID(string cuID, string token)
        {
            this.cuID = cuID;
            this.token = token;
        }
        public string GetID()
        {
            // Example: cuID "u1" and token "t1" give the key "u1<->t1".
            return cuID + "<->" + token;
        }
    }
}
