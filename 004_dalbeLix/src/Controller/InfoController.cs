/*
 * Exposes GetInfoCert, reachable by GET or POST, which returns the string "1" without reading any
 * certificate or request data.
 */
using System.Net.Http;
using System.Web.Http;
using dalbeLix.Service;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http.Cors;
using dalbeLix.Common;

namespace dalbeLix.Controller
{
    [nCors]
    public class InfoController : ApiController
    {
        [HttpPost]
        [AcceptVerbs("GET", "POST")]
        public string GetInfoCert()
        {
            return "1";
        }
    }
}
