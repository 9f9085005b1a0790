/*
 * Starts the local signing hub. It sets up logging and a default timestamp settings file, then
 * builds an in-process Web API pipeline. An endless loop accepts listener requests and passes each
 * one to Answer on the thread pool. Answer turns the listener request into an HttpRequestMessage,
 * runs it through that pipeline, and writes the reply back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using dalbeLix.Common;
using log4net.Config;

namespace dalbeLix.View
{
    static class Program
    {
        // Hosts the controllers on http://localhost:<port of App.config>/api/{controller}/{action} until killed.
        // Mono's System.Web.Http.SelfHost fails at random on opening (its WCF listener sometimes gives no accept
        // result), so Web API's own HttpServer is fed from an HttpListener here.
        static void Main()
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            string tsa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), nFolder.fTSA);
            // The default is written only when no file exists, so a saved TSA choice survives
            // restarts; use 0 means signing starts without a timestamp.
            if (!File.Exists(tsa))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tsa));
                File.WriteAllText(tsa, "<SignTSA><use>0</use><url></url></SignTSA>");
            }
            HttpConfiguration config = new HttpConfiguration();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
            // With the XML formatter gone, responses are formatted as JSON even when a client asks
            // for XML.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            // Without this call, the nCors policy provider on controllers is never consulted.
            config.EnableCors();
            HttpMessageInvoker server = new HttpMessageInvoker(new HttpServer(config));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + ConfigurationManager.AppSettings["port"] + "/");
            listener.Start();
            while (true)
            {
                // GetContext blocks until a request arrives, and Task.Run frees the loop at once,
                // so requests are handled concurrently.
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Answer(server, context));
            }
        }

        static async Task Answer(HttpMessageInvoker server, HttpListenerContext context)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
            request.Content = new StreamContent(context.Request.InputStream);
            foreach (string name in context.Request.Headers)
            {
                // Headers such as Content-Type are refused on the request itself because they
                // belong to its content, so they are added there instead.
                if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name)))
                {
                    request.Content.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name));
                }
            }
            using (HttpResponseMessage response = await server.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                {
                    context.Response.Headers.Add(header.Key, string.Join(", ", header.Value));
                }
                if (response.Content != null)
                {
                    // Of the content headers, only the content type is copied to the listener
                    // response.
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    await response.Content.CopyToAsync(context.Response.OutputStream);
                }
            }
            // Close sends the response and ends the exchange, whether or not any content was
            // written.
            context.Response.Close();
        }
    }
}
