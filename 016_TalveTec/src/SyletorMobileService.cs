/*
 * Wraps the document server's HTTP API in one shared instance whose state is filled in order:
 * SetServerUrl stores a base URL, and Authenticate logs in, then keeps the token, the server mode
 * and the API URL the server returns. GetSignedDocuments, DownloadDocument and PullDocument each
 * build a new HttpClient that carries that token, a User-Agent with the assembly's product
 * version, the server mode as both a cookie and a header, and the host name as the extra query
 * value. Downloads are written under a caller-given folder; file naming and writing are serialized
 * by a lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using TalveTec.Models;

namespace TalveTec
{
    public class SyletorMobileService
    {
        /// <summary>
        /// Created on the first GetInstance call and returned on every later call.
        /// </summary>
        private static SyletorMobileService _mInstance;
        /// <summary>
        /// Token, base URL and mode stay null until SetServerUrl and Authenticate fill them, so the
        /// request methods depend on that call order.
        /// </summary>
        private string _mAccessToken    = null;
        private string _mBaseServerUrl  = null;
        private string _mServerMode;
       
        /// <summary>
        /// Relative endpoint paths, joined to the base URL with one "/"; {0} is the document id and
        /// {1} the host name, filled by string.Format.
        /// </summary>
        private readonly string _mLoginUrl              = "api/user/login";
        private readonly string _mGetSignedDocuments    = "api/document/signed";
        private readonly string _mDownloadDocument      = "api/document/download?document_id={0}&revision=2&extra={1}";
        private readonly string _mPullDocument          = "api/document/pull?document_id={0}&extra={1}";
        private readonly string _mUserAgent             = "SyletorMobileDocumentPuller";
        /// <summary>
        /// "NA" is overwritten in the constructor by the executable's product version and becomes
        /// the version part of the User-Agent.
        /// </summary>
        private readonly string _mVersion               = "NA";

        private SyletorMobileService()
        {
            this._mVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            // Sets the process-wide protocol list, so it applies to every later HTTP connection in
            // the process, not just to this class.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public static SyletorMobileService GetInstance()
        {
            _mInstance = _mInstance ?? new SyletorMobileService();

            return _mInstance;
        }

        public void SetServerUrl(string serverUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(serverUrl))
                    throw new Exception();

                new Uri(serverUrl);
            }
            catch
            {
                throw new Exception("Invalid URL!");
            }

            this._mBaseServerUrl = serverUrl.TrimEnd('/');
        }

        /// <summary>
        /// Posts the credentials as JSON with interface_type "Cli"; a non-success status throws the
        /// code 101 message. Transport failures arrive wrapped in AggregateException because the
        /// code blocks on .Result.
        /// </summary>
        public void Authenticate(string username, string password, int organizationCode)
        {
            try
            {
                var postBody = new
                {
                    username,
                    password,
                    interface_type = "Cli",
                    organization_code = organizationCode
                };

                var stringContent = new StringContent(JsonConvert.SerializeObject(postBody), Encoding.UTF8, "application/json");

                using (var httpClient = new HttpClient())
                {
                    HttpResponseMessage result = httpClient.PostAsync(this._mBaseServerUrl + "/" + this._mLoginUrl, stringContent).Result;

                    if (!result.IsSuccessStatusCode)
                        throw new Exception("User Authentication failed – Check your user role if user exist – Error Code 101");

                    var loginResult = JsonConvert.DeserializeObject<LoginResultTo>(result.Content.ReadAsStringAsync().Result);

                    this._mAccessToken   = loginResult.AccessToken;
                    // Only "/api" path segments go, not the "api" of a host name such as api.example.com.
                    this._mBaseServerUrl = System.Text.RegularExpressions.Regex.Replace(loginResult.ServerAPIUrl, "(?<!/)/api(?=/|$)", "").TrimEnd('/');
                    this._mServerMode    = loginResult.ServerMode;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends GET base/api/document/signed/?extra=&lt;host&gt; and turns the JSON array into
        /// DocumentTo objects; GetStringAsync throws on a non-success status.
        /// </summary>
        public List<DocumentTo> GetSignedDocuments()
        {
            var extra = Dns.GetHostName();
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this._mAccessToken);
                httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(_mUserAgent, _mVersion));
                using (var authenticatedHttpClient = httpClient)
                {
                    // Server mode travels twice, as a server_mode cookie and as a header, on every
                    // call.
                    authenticatedHttpClient.DefaultRequestHeaders.Add("Cookie", "server_mode=" + this._mServerMode);
                    authenticatedHttpClient.DefaultRequestHeaders.Add("server-mode", this._mServerMode);

                    var stringResult = authenticatedHttpClient.GetStringAsync(this._mBaseServerUrl + "/" + this._mGetSignedDocuments + "/?extra=" + extra).Result;
                    return JsonConvert.DeserializeObject<List<DocumentTo>>(stringResult);
                }
               
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Resolves both paths fully and requires the result to lie under the folder. With folder
        /// C:\Docs, "a.pdf" gives C:\Docs\a.pdf, while "..\a.pdf" gives C:\a.pdf and throws. An
        /// absolute name also fails, because Path.Combine then returns that name unchanged. The
        /// separator appended to the base keeps C:\DocsOther from passing as a prefix of C:\Docs.
        /// </summary>
        private static string ResolvePathInFolder(string folder, string fileName)
        {
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));

            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Invalid document name!");

            return fullPath;
        }

        /// <summary>
        /// Shared by the parallel download calls, so that checking whether a name exists and
        /// writing to it happen one document at a time, and two documents with the same name cannot
        /// pick the same path.
        /// </summary>
        private readonly object _mLockObject = new object();
        public void DownloadDocument(DocumentTo documentTo, string pathToSave)
        {
            var extra = Dns.GetHostName();
            

            // The folder is only checked, never created; a missing folder fails every document.
            if (!Directory.Exists(pathToSave))
                throw new Exception("Directory not exist!");

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this._mAccessToken);
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(_mUserAgent, _mVersion));
            using (var authenticatedHttpClient = httpClient)
            {
                authenticatedHttpClient.DefaultRequestHeaders.Add("Cookie", "server_mode=" + this._mServerMode);
                authenticatedHttpClient.DefaultRequestHeaders.Add("Server-Mode", this._mServerMode);

                var url = this._mBaseServerUrl + "/" + string.Format(this._mDownloadDocument, documentTo.DocumentId, extra);

                byte[] byteResult = null;

                // Any download failure is printed here and leaves byteResult null; Wait wraps task
                // errors in AggregateException.
                try
                {
                    var downloadTask = authenticatedHttpClient.GetByteArrayAsync(url);
                    downloadTask.Wait();
                    byteResult = downloadTask.Result;
                }
                catch (AggregateException e)
                {
                    Console.WriteLine(e.ToString());
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.ToString());
                }

                // Turns every download failure into one exception, so the caller logs code 104 and
                // skips the pull.
                if (byteResult == null)
                    throw new Exception("Something went wrong with the download process");

                lock (_mLockObject)
                {
                    var filePath = ResolvePathInFolder(pathToSave, documentTo.DocumentName);

                    // For example, if report.pdf already exists and the id is 42, the file is
                    // saved as report_42.pdf.
                    if (File.Exists(filePath))
                    {
                        // Add file id at the end
                        filePath = Path.Combine(Path.GetDirectoryName(filePath),
                            $"{Path.GetFileNameWithoutExtension(filePath)}_{documentTo.DocumentId}{Path.GetExtension(filePath)}");
                    }

                    File.WriteAllBytes(filePath, byteResult);

                    // A document the server flags as an exception is still saved, and its message
                    // goes to a sibling file with the same base name, such as report_42.ERR.
                    if (documentTo.IsException)
                    {
                        File.WriteAllText(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath)) + ".ERR", documentTo.ExceptionMessage);
                    }

                    // Metadata pairs are written as a JSON array to name.metadata.json next to the
                    // file; a null or empty array writes nothing.
                    if (documentTo.Metadatas != null && documentTo.Metadatas.Length > 0)
                    {
                        File.WriteAllText(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath)) + ".metadata.json", JsonConvert.SerializeObject(documentTo.Metadatas));
                    }
                }
            }
        }

        /// <summary>
        /// Marks a downloaded document as pulled on the server; a non-2xx reply makes
        /// EnsureSuccessStatusCode throw, which the caller logs as code 105.
        /// </summary>
        public void PullDocument(DocumentTo documentTo)
        {
            var extra = Dns.GetHostName();

            // With UseCookies off, the handler does not manage cookies itself, and the hand-built
            // Cookie header below is the one that is sent.
            HttpClientHandler handler = new HttpClientHandler { UseCookies = false };
            HttpClient httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this._mAccessToken);
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(_mUserAgent, _mVersion));

            using (var authenticatedHttpClient = httpClient)
            {
                authenticatedHttpClient.DefaultRequestHeaders.Add("Cookie", "server_mode=" + this._mServerMode);
                authenticatedHttpClient.DefaultRequestHeaders.Add("Server-Mode", this._mServerMode);

                var url = this._mBaseServerUrl + "/" + string.Format(this._mPullDocument, documentTo.DocumentId, extra);

                authenticatedHttpClient.GetAsync(url).Result.EnsureSuccessStatusCode();
            }
        }
    }
}
