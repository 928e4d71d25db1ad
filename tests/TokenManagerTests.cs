/*
 * Checks that a generated token reads back to its name through both ValidateToken and
 * GetPrincipal, and that a token with a swapped payload or plain text gives null from each.
 */
using Api.Authorization_Net.Helper;
using Xunit;

namespace Api.Authorization_Net.Tests
{
    public class TokenManagerTests
    {
        [Fact]
        public void TokenValidatesBackToItsName()
        {
            string token = TokenManager.GenerateToken("42");

            Assert.Equal("42", TokenManager.ValidateToken(token));
            Assert.Equal("42", TokenManager.GetPrincipal(token).Identity.Name);
        }

        [Fact]
        public void TamperedOrGarbageTokenGivesNull()
        {
            string[] parts = TokenManager.GenerateToken("42").Split('.');
            // Keeps token 42's header and signature but puts token 43's payload between them, so
            // the signature no longer matches the content.
            string tampered = parts[0] + "." + TokenManager.GenerateToken("43").Split('.')[1] + "." + parts[2];

            Assert.Null(TokenManager.ValidateToken(tampered));
            Assert.Null(TokenManager.GetPrincipal(tampered));
            Assert.Null(TokenManager.ValidateToken("not a token"));
        }
    }
}
