/*
 * Checks the permission filter's status per user: users 1 to 3 get 200, 4 gets 403 and 5 gets 401,
 * and user 2 is forbidden an action built with the true flag.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace Api.Authorization_Net.Tests
{
    public class DALTATOPermissionActionTests
    {
        [Theory]
        [InlineData("1", HttpStatusCode.OK)]
        [InlineData("2", HttpStatusCode.OK)]
        [InlineData("3", HttpStatusCode.OK)]
        [InlineData("4", HttpStatusCode.Forbidden)]
        [InlineData("5", HttpStatusCode.Unauthorized)]
        public void PermissionFollowsTheUsersOrGroupsPrivileges(string actionBy, HttpStatusCode status)
        {
            HttpResponseMessage response = TestServer.Get("FilterTest/Permission", actionBy);

            Assert.Equal(status, response.StatusCode);
        }

        [Fact]
        public void OtherUsersAreForbiddenADALTATOOnlyAction()
        {
            // User 2 passes the endpoint built with 5 and 6 above, yet gets 403 here, so the flag
            // alone changes the outcome.
            Assert.Equal(HttpStatusCode.Forbidden, TestServer.Get("FilterTest/DALTATOOnly", "2").StatusCode);
        }
    }
}
