// Stand-in for System.Web.Http.Cors (ASP.NET Web API's CORS support, not served for Mono's Web API): the
// attribute adds the CORS headers to the answers of the controller it marks, and EnableCors answers the
// browsers' preflight requests (OPTIONS) for such controllers.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Cors;
using System.Web.Http.Filters;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EnableCorsAttribute : ActionFilterAttribute
    {
        readonly string _origins, _headers, _methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            _origins = origins;
            _headers = headers;
            _methods = methods;
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Response != null)
                AddHeaders(actionExecutedContext.Request, actionExecutedContext.Response);
        }

        internal bool AddHeaders(HttpRequestMessage request, HttpResponseMessage response)
        {
            string origin = First(request, "Origin");
            if (origin == null || (_origins != "*" && !_origins.Split(',').Any(o => o.Trim() == origin)))
                return false;
            response.Headers.Add("Access-Control-Allow-Origin", _origins == "*" ? "*" : origin);
            string method = First(request, "Access-Control-Request-Method");
            if (method == null)
                return true;
            if (_methods != "*" && !_methods.Split(',').Any(m => m.Trim().Equals(method, StringComparison.OrdinalIgnoreCase)))
                return false;
            response.Headers.Add("Access-Control-Allow-Methods", _methods == "*" ? method : _methods);
            string headers = First(request, "Access-Control-Request-Headers");
            if (headers != null)
                response.Headers.Add("Access-Control-Allow-Headers", _headers == "*" ? headers : _headers);
            return true;
        }

        static string First(HttpRequestMessage request, string name)
        {
            return request.Headers.Contains(name) ? request.Headers.GetValues(name).First() : null;
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            httpConfiguration.MessageHandlers.Add(new CorsPreflightHandler(httpConfiguration));
        }

        class CorsPreflightHandler : DelegatingHandler
        {
            readonly HttpConfiguration _configuration;

            public CorsPreflightHandler(HttpConfiguration configuration)
            {
                _configuration = configuration;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                IHttpRouteData route = request.Method == HttpMethod.Options && request.Headers.Contains("Access-Control-Request-Method")
                    ? _configuration.Routes.GetRouteData(request) : null;
                if (route == null)
                    return base.SendAsync(request, cancellationToken);
                request.Properties[HttpPropertyKeys.HttpRouteDataKey] = route;
                HttpControllerDescriptor controller;
                try
                {
                    controller = _configuration.Services.GetHttpControllerSelector().SelectController(request);
                }
                catch (HttpResponseException e)
                {
                    return Task.FromResult(e.Response);
                }
                EnableCorsAttribute cors = controller.GetCustomAttributes<EnableCorsAttribute>().FirstOrDefault();
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = request };
                if (cors == null || !cors.AddHeaders(request, response))
                    response.StatusCode = HttpStatusCode.BadRequest;
                return Task.FromResult(response);
            }
        }
    }
}
