/*
 * Keeps parsed certificate revocation lists in one static map and refreshes them from their
 * distribution point when they are missing or past their next-update time. LFCOC is the main
 * entry: it looks up a URL under a global lock, and any failure on the cached path falls through
 * to downloading and parsing a fresh list, which then replaces the entry. AddToCach lets a caller
 * seed the map from raw bytes it already has. Both methods take the same lock, so lookups,
 * additions and downloads never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using com.evvirio.prosigner.logger.common;

namespace ValroTo.Utils
{
    /***
     * --------------------------------
     * THE CRLLOADER CLASS...
     * Main responsibility is to read remote or local CRL and filter revoked certificate
     * contained in it...
     **/
    //***********************************
    public class CRLLoader
    {

        /// <summary>
        /// Single lock for the static map. LFCOC holds it for the whole network download, so other
        /// callers wait until the download ends.
        /// </summary>
        private static readonly object _object = new object();

        
        private static Dictionary<String, X509Crl> cach = new Dictionary<string, X509Crl>();

        /// <summary>
        /// Parses the raw bytes right away and overwrites any entry under the same id. LFCOC looks
        /// entries up by URL, so seeding with any other id leaves the entry out of reach of LFCOC.
        /// </summary>
        public static ACTION_RESULT AddToCach(String id, CRLObject crl)
        {
            lock (_object)
            {
                cach[id] = new X509CrlParser().ReadCrl(crl.GetRawValue());
            }
            return ACTION_RESULT.SUCCESS;
        }

        /// <summary>
        ///  Look For Cached Object...If Not Create It
        /// </summary>
        /// <returns></returns>
        public static ACTION_RESULT LFCOC(String url, out X509Crl crlobj)
        {
            crlobj = null;
            if (String.IsNullOrEmpty(url))
                return ACTION_RESULT.CRL_INVALID_URL;
            lock (_object)
            {
                {
                    try
                    {
                        LoggerManager.Instance().GetLogger().ToLog("CRL Cach lookup...");
                        // A URL that is not in the map throws here and, like an expired list,
                        // takes the download path in the catch block below.
                        crlobj = cach[url];
                        //Look for crl expiration..
                        if (System.DateTime.Compare(DateTime.UtcNow, crlobj.NextUpdate.Value) > 0)
                        {
                            throw new Exception("CRL Expired on: " + crlobj.NextUpdate);
                        }

                        return ACTION_RESULT.SUCCESS;
                    }
                    catch (Exception ex)
                    {
                        LoggerManager.Instance().GetLogger().ToLog("CRL Lookup Error or CRL expired: " + ex.Message);
                        LoggerManager.Instance().GetLogger().ToLog("Reading CRL from CDP...");
                        // On failure crlobj comes back null, any old entry stays in the map
                        // untouched, and the caller gets the failure code.
                        ACTION_RESULT result = ReadFromCDP(url, out crlobj);

                        if (result == ACTION_RESULT.SUCCESS)
                        {
                            try
                            {
                                // Remove then Add replaces the old entry. Remove does nothing when
                                // the key is absent, so this also covers a first insertion.
                                cach.Remove(url);
                                cach.Add(url, crlobj);
                            }
                            catch
                            {
                                // The second attempt only logs if the add fails again; the fresh
                                // list is still returned to the caller either way.
                                try//Excepcion por si en rebuscarlo es nulo
                                {
                                    cach.Add(url, crlobj);
                                }
                                catch (Exception ex2)
                                {
                                    LoggerManager.Instance().GetLogger().ToLog(LOG_MESSAGE_ID.GENERAL, 
                                        "CRLLoad:LFCOC: exception: " + ex2.Message + ")", 
                                        LOG_LEVEL.ERROR);
                                }


                            }

                        }


                        return result;
                    }
                }
            }
        }

        /***
         * ReadFromCDP connects CDP and download the url, then it pass byte[] content to
         * X509CrlParser to convert to X509Crl. All in same process.
         **/
        private static ACTION_RESULT ReadFromCDP(String url, out X509Crl crlobj, int timeout = 500)
        {
            crlobj = null;
            //Porque la validacion debe ser por campo no aplica en este caso (revisar en los posible casos)
            if (String.IsNullOrEmpty(url))
            {
                LoggerManager.Instance().GetLogger()
                     .ToLog(LOG_MESSAGE_ID.GENERAL,
                         "ReadFromCDP: invalid url (empty or null)",
                         LOG_LEVEL.ERROR);
                return ACTION_RESULT.SUCCESS;
            }


            try
            {
                using (var wc = new TimedOutWebClient(timeout))
                {
                    // Declares the CRL media type on the request sent to the distribution point.
                    wc.Headers["Content-type"] = "application/pkix-crl";
                    var data = wc.DownloadData(new Uri(url));

                    var reader = new X509CrlParser();

                    //get X509CrlParser object
                    crlobj = reader.ReadCrl(data);

                    return ACTION_RESULT.SUCCESS;

                }
            }
            catch
            {
                return ACTION_RESULT.FAIL;
            }

        }
    }
}
