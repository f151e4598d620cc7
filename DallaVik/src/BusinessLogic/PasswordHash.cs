/*
 * Hashes a password with a fresh random salt on each call, and checks a password by deriving again
 * with the salt read back from the stored "salt:hash" text.
 */
using System.Security.Cryptography;

namespace BusinessLogic;

/// <summary>
/// Passwords are stored as "salt:hash", both Base64, the hash PBKDF2-SHA256.
/// </summary>
public static class PasswordHash
{
    /// <summary>
    /// The count is not kept in the stored text, so changing it makes every existing hash fail
    /// Verify.
    /// </summary>
    private const int Iterations = 100_000;

    public static string Hash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(password, salt));
    }

    public static bool Verify(string password, string stored)
    {
        var parts = stored?.Split(':');
        // A null text, or one with other than two parts, gives false instead of throwing.
        if (parts is not { Length: 2 } || password == null) return false;
        return CryptographicOperations.FixedTimeEquals(Derive(password, Convert.FromBase64String(parts[0])), Convert.FromBase64String(parts[1]));
    }

    private static byte[] Derive(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
}
