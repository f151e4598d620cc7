using System.Security.Cryptography;
using System.Text;

namespace BusinessLogic;

/// <summary>Helpers for the API keys callers present.</summary>
public static class DallavikPyAuth
{
    /// <summary>
    /// The first 8 hex digits of the key's SHA-256: enough to tell keys apart in a log, too little
    /// to give the key back. "(none)" for a missing key.
    /// </summary>
    public static string KeyFingerprint(string key) =>
        string.IsNullOrEmpty(key)
            ? "(none)"
            : Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..8];
}
