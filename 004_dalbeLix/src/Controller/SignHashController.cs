/*
 * Exposes a Version action, reachable by GET or POST under the same attribute as the other
 * controllers, which always returns the same fixed digit string.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Http;
using System.Web.Http.Cors;
using dalbeLix.Common;

namespace dalbeLix.Controller
{
    [nCors]
    public class SignHashController : ApiController
    {
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public string Version() 
        {
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return "3333333333333333";
        }
    }
}
