/*
 * Finds a certificate's CRL distribution point URLs through the Windows CryptGetObjectUrl API and
 * downloads each CRL, returning the raw bytes of each. GetCrls calls the API twice: first with no
 * buffers to learn the sizes, then with buffers of those sizes. The URL buffer is turned into text
 * by keeping every other byte, split at null characters, and scanned for http URLs. File URLs are
 * tried only when that yields nothing. The unmanaged info buffer is allocated and freed inside
 * GetCrls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RenvaTec;
using Microsoft.Extensions.Logging;
// ReSharper disable ArrangeMethodOrOperatorBody

namespace CyveZa
{
    internal class CrlListAcquire
    {
        private readonly ILogger _logger;

        const int URL_OID_CERTIFICATE_ISSUER = 1;
        // Retrieves an http/ldap/file, ... URL for the criteria
        // checked CRL distribution point extension. ldap URLs by
        // default are returned in UNICODE. Set the
        // CRYPT_GET_URL_FROM_UNICODE flag to get ANSI LDAP URLs.

        const int URL_OID_CERTIFICATE_CRL_DIST_POINT = 2;


        // Retrieves an http/ldap/file, ... URL for the
        // Authority Information Access extension with an accessMethod of 
        // szOID_PKIX_OCSP.

        const int URL_OID_CERTIFICATE_ONLY_OCSP = 13;


        /// <summary>
        /// P/Invoke into cryptnet; pcbUrlArray and pcbUrlInfo are in/out byte counts, so passing
        /// null buffers with zero counts makes the call report the sizes it needs.
        /// </summary>
        [DllImport("cryptnet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptGetObjectUrl(
            int pszUrlOid,
            IntPtr pvPara,
            int dwFlags,
            [Optional, MarshalAs(UnmanagedType.LPArray)]
            byte[] pUrlArray,
            ref int pcbUrlArray,
            IntPtr pUrlInfo,
            ref int pcbUrlInfo,
            int pvReserved);

        /// <summary>
        /// Without a logger a NoLogger instance is used, so the LogDebug calls in GetCrls run on an
        /// object set by this constructor.
        /// </summary>
        public CrlListAcquire()
        {
            _logger = new NoLogger();
        }
        public CrlListAcquire(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns an empty list when the size query fails or no usable URL is found; a download
        /// that fails throws out of this method instead of being skipped.
        /// </summary>
        public List<byte[]> GetCrls(X509Certificate cert)
        {
            int cbUrlArrayRequired = 0;
            int cbUrlInfoRequired = 0;

            var crls= new List<byte[]>();


            // Size query: the null array and zero pointer make this call only fill
            // cbUrlArrayRequired and cbUrlInfoRequired.
            if (CryptGetObjectUrl(URL_OID_CERTIFICATE_CRL_DIST_POINT,
                cert.Handle,
                2,
                null,
                ref cbUrlArrayRequired,
                IntPtr.Zero,
                ref cbUrlInfoRequired, 0))
            {
                byte[] urlArray = new byte[cbUrlArrayRequired];
                // Unmanaged memory, released in the finally block below.
                IntPtr pUrlInfo = Marshal.AllocHGlobal(cbUrlInfoRequired);

                try
                {
                    if (CryptGetObjectUrl(URL_OID_CERTIFICATE_CRL_DIST_POINT,
                                  cert.Handle,
                                  2,
                                  urlArray,
                                  ref cbUrlArrayRequired,
                                  pUrlInfo,
                                  ref cbUrlInfoRequired, 0))
                    {
                        // Renders the URL buffer as space-separated hex byte values, which the
                        // loop below parses back into characters.
                        string content = new System.Security.Cryptography.AsnEncodedData(urlArray).Format(true);
                        var urlText = new StringBuilder();
                        var index = 0;
                        foreach (var hexByte in content.Split(' '))
                        {
                            // Keeps bytes at positions 0, 2, 4 and so on, so for two-byte
                            // characters only the low byte survives; for example 68 00 74 00
                            // becomes "ht".
                            if (index++ % 2 == 1) continue;
                            urlText.Append((char)byte.Parse(hexByte, NumberStyles.HexNumber));
                        }

                        // Substring drops everything before the first "http" in each
                        // null-separated entry, such as characters made from non-text bytes in the
                        // buffer.
                        foreach (var url in urlText.ToString().Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).Where(a => a.Contains("http")).Select(a => a.Substring(a.IndexOf("http"))))
                        {
                            // A new WebClient is created and disposed for each URL.
                            using (WebClient webClient = new WebClient())
                            {
                                _logger.LogDebug("Downloading CRL from: {url}", url);
                                crls.Add(webClient.DownloadData(url));
                            }
                        }

                        // crls can only be empty here if no http URL was found, since each http
                        // download either adds bytes or throws.
                        if (!crls.Any())
                        foreach (var url in urlText.ToString().Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).Where(a => a.Contains("file")).Select(a => a.Substring(a.IndexOf("file"))))
                        {
                            using (WebClient webClient = new WebClient())
                            {
                                _logger.LogDebug("Downloading CRL from: {url}", url);
                                crls.Add(webClient.DownloadData(url));
                            }
                        }
                    }
                }
                finally
                {
                    // Freed also when a download above throws.
                    Marshal.FreeHGlobal(pUrlInfo);
                }
            }

            return crls;
        }

    }
}
