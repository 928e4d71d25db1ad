using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Models.Authorization_Net;
using Newtonsoft.Json;
using Xunit;

namespace Api.Authorization_Net.Tests
{
    public class AuthorizationControllerTests
    {
        [Fact]
        public async Task GetBranchesReturnsTheClientsVisibleBranches()
        {
            // The port follows the server name after a comma, as in SQL Server connection strings,
            // and no actionBy header is sent.
            HttpResponseMessage response = TestServer.Get("Authorization/GetBranches?clientCode=1&serverName=127.0.0.1,1433&databaseName=Authorization", null);
            List<BranchModel> branches = JsonConvert.DeserializeObject<List<BranchModel>>(await response.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Exactly codes 1 and 3, in this order, must come back, with names matching them pair
            // by pair in the next assertion.
            Assert.Equal(new[] { 1, 3 }, branches.ConvertAll(branch => branch.Code));
            Assert.Equal(new[] { "الفرع الرئيسي", "فرع جدة" }, branches.ConvertAll(branch => branch.Arabic_Name));
        }

        [Fact]
        public async Task GetBranchesOfAnUnknownDatabaseAnswersBadRequest()
        {
            // No database named Nowhere exists, so opening the connection fails and the answer
            // must be a 400 whose body names the database from the login error.
            HttpResponseMessage response = TestServer.Get("Authorization/GetBranches?clientCode=1&serverName=127.0.0.1,1433&databaseName=Nowhere", null);

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Nowhere", await response.Content.ReadAsStringAsync());
        }
    }
}
