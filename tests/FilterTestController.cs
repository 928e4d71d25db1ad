/*
 * Gives each filter its own GET endpoint under FilterTest returning a fixed string, so a test
 * reads the filter's verdict from the status code alone.
 */
using System.Web.Http;
using Api.Authorization_Net.Filter;

namespace Api.Authorization_Net.Tests
{
    // A caller's controller that carries the three filters.
    [RoutePrefix("FilterTest")]
    public class FilterTestController : ApiController
    {
        [HttpGet]
        [Route("Authenticated")]
        [DALTATOAuthentication]
        public string Authenticated()
        {
            return "reached";
        }

        [HttpGet]
        [Route("Action")]
        [DALTATOAuthorizationAction]
        public string Action()
        {
            return "reached";
        }

        [HttpGet]
        [Route("Permission")]
        [DALTATOPermissionAction(5, 6)]
        public string Permission()
        {
            return "reached";
        }

        [HttpGet]
        [Route("DALTATOOnly")]
        [DALTATOPermissionAction(true)]
        public string DALTATOOnly()
        {
            return "reached";
        }
    }
}
