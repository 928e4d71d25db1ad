/*
 * Checks the authorization filter with only an actionBy header: users 2 and 3 pass, while a
 * missing or non-numeric header, user 5 and user 4 are refused with 401 and a JSON body naming the
 * reason.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Api.Authorization_Net.Tests
{
    public class DALTATOAuthorizationActionTests
    {
        [Theory]
        [InlineData("2")]
        [InlineData("3")]
        public void UserOrGroupWithTheEndpointsPrivilegePasses(string actionBy)
        {
            HttpResponseMessage response = TestServer.Get("FilterTest/Action", actionBy);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Theory]
        [InlineData(null, "InvalidUserInformation")]
        [InlineData("abc", "InvalidUserInformation")]
        [InlineData("5", "SecurityUserNotValid")]
        [InlineData("4", "UnauthorizedAccess")]
        public async Task OthersAnswerUnauthorizedWithTheReason(string actionBy, string reason)
        {
            HttpResponseMessage response = TestServer.Get("FilterTest/Action", actionBy);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The body is compared character by character, so the property name, quoting and
            // absence of spaces all matter.
            Assert.Equal("{\"Unauthorized\":\"" + reason + "\"}", await response.Content.ReadAsStringAsync());
        }
    }
}
