/*
 * Stores a password as "key:hash". The key is a fresh GUID in 32 hex digits, and the hash is the
 * Base64 SHA-256 of the key followed by the password in UTF-8. CheckPwd takes the key before the
 * first colon, recomputes the whole string and compares it with the stored one.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Kennwort mit Schlüssel verbinden und prüfen (für ElveRen.ac*): gespeichert wird "Schlüssel:Hash(Schlüssel+Kennwort)".
/// </summary>
internal static class PasswordHelper
{
    internal static string GetUniqueKey()
    {
        return Guid.NewGuid().ToString("N");
    }

    internal static string CombinePwdAndKey(string pwd, string key)
    {
        using (SHA256 sha = SHA256.Create())
            return key + ":" + Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(key + pwd)));
    }

    internal static string ExtractKey(string combined)
    {
        // A GUID in "N" format has no colon, so the first colon ends the key.
        int i = combined.IndexOf(':');
        return i < 0 ? "" : combined.Substring(0, i);
    }

    internal static bool CheckPwd(string pwd, string combined)
    {
        return CombinedPwdExists(combined) && CombinePwdAndKey(pwd, ExtractKey(combined)) == combined;
    }

    internal static bool CombinedPwdExists(string combined)
    {
        return !string.IsNullOrEmpty(combined) && combined.IndexOf(':') > 0;
    }
}
