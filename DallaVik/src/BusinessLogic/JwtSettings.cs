using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;

namespace BusinessLogic;

/// <summary>
/// Signs and checks the bearer tokens. Without a configured Jwt:Key, a random key is made at
/// start, so tokens last until the process stops.
/// </summary>
public class JwtSettings
{
    public byte[] Key { get; set; }

    public string Issuer { get; set; }

    public string Audience { get; set; }

    public static JwtSettings From(IConfiguration configuration)
    {
        var key = configuration["Jwt:Key"];
        return new JwtSettings
        {
            Key = string.IsNullOrEmpty(key) ? RandomNumberGenerator.GetBytes(32) : System.Text.Encoding.UTF8.GetBytes(key),
            Issuer = configuration["Jwt:Issuer"] ?? "DallaVik",
            Audience = configuration["Jwt:Audience"] ?? "DallaVik"
        };
    }
}
