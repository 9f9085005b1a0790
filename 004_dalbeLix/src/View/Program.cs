using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Web.Http;
using System.Web.Http.SelfHost;
using dalbeLix.Common;
using log4net.Config;

namespace dalbeLix.View
{
    static class Program
    {
        // Hosts the controllers on http://localhost:<port of App.config>/api/{controller}/{action} until killed.
        static void Main()
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            string tsa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), nFolder.fTSA);
            if (!File.Exists(tsa))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tsa));
                File.WriteAllText(tsa, "<SignTSA><use>0</use><url></url></SignTSA>");
            }
            // Mono's WCF fails the infinite accept and receive timeouts that its self-host asks for.
            foreach (string timeout in new[] { "_acceptTimeout", "_receiveTimeout" })
            {
                typeof(HttpSelfHostServer).GetField(timeout, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TimeSpan.FromDays(1));
            }
            HttpSelfHostConfiguration config = new HttpSelfHostConfiguration("http://localhost:" + ConfigurationManager.AppSettings["port"]);
            config.HostNameComparisonMode = HostNameComparisonMode.Exact;
            config.MaxReceivedMessageSize = config.MaxBufferSize = int.MaxValue;
            config.MaxConcurrentRequests = 8;
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            config.EnableCors();
            new HttpSelfHostServer(config).OpenAsync().Wait();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
