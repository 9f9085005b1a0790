/*
 * Serves byte arrays from the Files map over HTTP on a loopback port. The constructor finds a free
 * port, listens on it with HttpListener and starts a background thread that answers one request at
 * a time until Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Shared
{
    // A loopback HTTP server of files kept in memory, on a free port (linked into the test projects that fetch by URL).
    public class FileServer : IDisposable
    {
        readonly HttpListener _server = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly string Url;
        /// <summary>
        /// Counts every request, found or not.
        /// </summary>
        public int Hits;

        public FileServer()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            // The probe releases the port before HttpListener binds it.
            port.Stop();
            _server.Prefixes.Add(Url);
            _server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() { _server.Close(); }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // Throws once Dispose has closed the listener, which ends the loop through the
                    // empty catch.
                    var context = _server.GetContext();
                    Interlocked.Increment(ref Hits);
                    // A request for "/ca.crl" looks up the key "ca.crl"; a missing key gets a 404
                    // with no body.
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] body))
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }
    }
}
