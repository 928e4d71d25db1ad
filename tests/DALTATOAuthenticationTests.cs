/*
 * Checks the bearer-token filter: a token generated for the same user as the actionBy header gets
 * through, while a missing header, a non-Bearer scheme or another user's token are all refused
 * with 401.
 */
using System.Net;
using System.Net.Http;
using Api.Authorization_Net.Helper;
using Xunit;

namespace Api.Authorization_Net.Tests
{
    public class DALTATOAuthenticationTests
    {
        [Fact]
        public void TokenOfTheActionByUserReachesTheAction()
        {
            // The token's name "2" matches the actionBy header "2", the one case the filter lets
            // reach the action.
            HttpResponseMessage response = TestServer.Get("FilterTest/Authenticated", "2", "Bearer " + TokenManager.GenerateToken("2"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public void MissingOrWrongCredentialsAnswerUnauthorized()
        {
            // Each request differs in one respect only: no Authorization header, the Basic scheme
            // with a valid token, or a Bearer token issued to user 3.
            HttpResponseMessage missing = TestServer.Get("FilterTest/Authenticated", "2");
            HttpResponseMessage basic = TestServer.Get("FilterTest/Authenticated", "2", "Basic " + TokenManager.GenerateToken("2"));
            HttpResponseMessage otherUser = TestServer.Get("FilterTest/Authenticated", "2", "Bearer " + TokenManager.GenerateToken("3"));

            Assert.Equal(HttpStatusCode.Unauthorized, missing.StatusCode);
            // The first two refusals are told apart by their reason phrases, so those texts must
            // stay as they are.
            Assert.Equal("Missing Authorization Header", missing.ReasonPhrase);
            Assert.Equal(HttpStatusCode.Unauthorized, basic.StatusCode);
            Assert.Equal("Invalid Authorization Schema", basic.ReasonPhrase);
            Assert.Equal(HttpStatusCode.Unauthorized, otherUser.StatusCode);
            // The other user's token is recognised by the WWW-Authenticate challenge in the reply,
            // not by a reason phrase.
            Assert.NotEmpty(otherUser.Headers.WwwAuthenticate);
        }
    }
}
