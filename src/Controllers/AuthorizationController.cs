/*
 * Serves GET Authorization/GetBranches, which builds a connection string from the caller's server
 * and database names and returns the visible branches of one client as BranchModel rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Filters;

using Api.Authorization_Net.Filter;
using DALTATO.Dapper;
using SharedKernel.Global_Net;
using Models.Authorization_Net;
using Dapper;
namespace Api.Authorization_Net.Controllers
{
    [RoutePrefix("Authorization")]
    public class AuthorizationController : ApiController
    {
        [HttpGet]
        [Route("GetBranches")]
        [ResponseType(typeof(BranchModel))]
        public List<BranchModel> GetBranches(int clientCode, string serverName, string databaseName)
        {
            string connectionString = ConnectionStringData.GetConnectionString(null, serverName, databaseName);
            ConnectionStringData.CheckConnectionStringValid(connectionString);
            // NameAr is selected a second time under the alias Arabic_Name, so a column of that
            // name appears beside those from *. The value of clientCode is bound as the
            // @ClientCode parameter instead of being written into the SQL text.
            return DapperDataLayer.Query<BranchModel>(connectionString,
                "SELECT NameAr as Arabic_Name,* FROM [dbo].[Branches] WHERE IsVisible=1 and ClientCode=@ClientCode",
                new Dictionary<string, object> { { "ClientCode", clientCode } }).ToList();
        }

    }
}
