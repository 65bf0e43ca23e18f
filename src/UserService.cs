using System;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace cryptows.classes
{
    public class UserService
    {
        /// <summary>
        /// Validates the bearer token (JWT, HS256, signed with CRYPTOWS_SECRET) and returns its
        /// unique_name claim; an empty, malformed, wrongly signed or expired token, or no secret,
        /// gives null.
        /// </summary>
        public string GetUserFromToken(string tokenString)
        {
            try
            {
                var parameters = new TokenValidationParameters
                {
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("CRYPTOWS_SECRET"))),
                    ValidAlgorithms = new[] { SecurityAlgorithms.HmacSha256 },
                    ValidateIssuer = false,
                    ValidateAudience = false
                };
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                return handler.ValidateToken(tokenString, parameters, out _).FindFirst(JwtRegisteredClaimNames.UniqueName)?.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
