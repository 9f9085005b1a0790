using System;
using System.Configuration;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http.Cors;

namespace dalbeLix.Common
{
    // CORS of the controllers: only the pages of "origins" in App.config (scheme://host[:port], comma-separated)
    // may call the hub from a browser.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    class nCorsAttribute : Attribute, ICorsPolicyProvider
    {
        public Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return new EnableCorsAttribute(ConfigurationManager.AppSettings["origins"], "*", "*").GetCorsPolicyAsync(request, cancellationToken);
        }
    }
}
