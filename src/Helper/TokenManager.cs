/*
 * Issues and checks HMAC-SHA256 JWTs signed with TokenData.secret and bound to TokenData.issuer
 * and TokenData.audience. GenerateToken stores one name claim. GetPrincipal validates a token back
 * into a ClaimsPrincipal or null, and ValidateToken builds on it to return just that name claim.
 */
using System;
using System.Text;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using SharedKernel.Global_Net;
using Api.Authorization_Net;

namespace Api.Authorization_Net.Helper
{
    public class TokenManager
    {
        public static string GenerateToken(string username)
        {
            byte[] key = Encoding.ASCII.GetBytes(TokenData.secret);
            SymmetricSecurityKey securityKey = new SymmetricSecurityKey(key);

            SecurityTokenDescriptor descriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new Claim[] {
                    new Claim(ClaimTypes.Name, username)
                }),
                Issuer = TokenData.issuer,
                Audience = TokenData.audience,
                Expires = DateTime.UtcNow.AddMinutes(ConnectionManager.TokenExpireMinutes),
                NotBefore = DateTime.UtcNow,
                SigningCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256Signature)
            };

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            JwtSecurityToken token = tokenHandler.CreateJwtSecurityToken(descriptor);
            return tokenHandler.WriteToken(token);
        }

        public static ClaimsPrincipal GetPrincipal(string token)
        {
            try
            {
                JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
                // Malformed text makes ReadToken throw, and the catch turns that into null.
                JwtSecurityToken jwtToken = (JwtSecurityToken)tokenHandler.ReadToken(token);

                if (jwtToken == null)
                {
                    return null;
                }

                byte[] key = Encoding.ASCII.GetBytes(TokenData.secret);

                // Lifetime is validated by default. With ClockSkew at zero, a token is rejected
                // the moment it expires instead of after the default five-minute allowance.
                TokenValidationParameters parameters = new TokenValidationParameters
                {
                    RequireExpirationTime = true,
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    IssuerSigningKey = new SymmetricSecurityKey(key),
                    ValidIssuer = TokenData.issuer,
                    ValidAudience = TokenData.audience,
                    ClockSkew = TimeSpan.Zero
                };
                SecurityToken securityToken;
                // ValidateToken throws on a bad signature, a wrong issuer or audience, or expiry,
                // and each such failure returns null below.
                return tokenHandler.ValidateToken(token, parameters, out securityToken);
            }

            catch (Exception)
            {
                return null;
            }
        }
        public static string ValidateToken(string token)
        {
            // Any validation failure reaches the caller as null instead of an exception.
            ClaimsPrincipal principal = GetPrincipal(token);

            if (principal == null)
            {
                return null;
            }

            ClaimsIdentity identity = null;

            try
            {
                identity = (ClaimsIdentity)principal.Identity;
            }
            catch (NullReferenceException)
            {
                return null;
            }

            // The value is the username that was passed to GenerateToken.
            Claim usernameClaim = identity.FindFirst(ClaimTypes.Name);
            return usernameClaim.Value;
        }
    }
}
