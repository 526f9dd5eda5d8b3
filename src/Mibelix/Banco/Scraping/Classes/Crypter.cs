using System.Security.Cryptography;

namespace Mibelix.Banco.Scraping.Classes
{
    /// <summary>
    /// Opens the scripts and script states the scraping service sends. Plain ones (XML or status
    /// words) pass as they are; the service's encryption method is not in the repo, so encrypted
    /// ones are refused (the callers log it and keep their cached script).
    /// </summary>
    internal static class Crypter
    {
        public static string Decrypt(string text, string key)
        {
            string t = text.TrimStart();
            if (t.StartsWith("<") || t.StartsWith("_")) return text;
            throw new CryptographicException("Verschlüsselte Steuerdatei: Verfahren nicht vorhanden.");
        }
    }
}
