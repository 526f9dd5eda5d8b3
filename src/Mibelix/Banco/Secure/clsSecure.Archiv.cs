/*
 * Static wrappers that pass database opening, string encryption and password helpers on to
 * ElveRen, each adding a token built from the current local date.
 */
using System;
using System.Security;

using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
    /// <summary>
    /// Each wrapper creates a fresh ElveRen and passes the day token from gid() as the last
    /// argument. No instance or state is kept between calls.
    /// </summary>
    class clsSecure
    {
        /// <summary>
        /// The Connection comes straight from ElveRen and is not closed here, so the caller owns
        /// it.
        /// </summary>
        internal static Connection OpenConnection(string DbPath)
        {
            ElveRen aS = new ElveRen();
            return aS.OpenConn(DbPath, gid());
        }
        internal static Connection OpenUserDb(string DbPath)
        {
            ElveRen aS = new ElveRen();
            return aS.OpenUserDb(DbPath, gid());
        }
        internal static Connection OpenADOConnection(string DbPath)
        {
            ElveRen aS = new ElveRen();
            return aS.OpenADOConn(DbPath, gid());
        }
        internal static string SubDecrypt(string ciphertext)
        {
            ElveRen aS = new ElveRen();
            return aS.SubDecrypt(ciphertext, gid());
        }
        /// <summary>
        /// from and til are passed on unchanged, with no range check in this method.
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            ElveRen aS = new ElveRen();
            return aS.SubDecrypt(ciphertext, key, from,til, gid());
        }
        internal static string SubEncrypt(string plaintext)
        {
            ElveRen aS = new ElveRen();
            return aS.SubEncrypt(plaintext, gid());
        }
        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            ElveRen aS = new ElveRen();
            return aS.SubEncrypt(plaintext, key, from, til, gid());
        }
        internal static bool acCheckPwd(string pwd, string combined)
        {
            ElveRen aS = new ElveRen();
            return aS.acCheckPwd(pwd, combined, gid());
        }
        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            ElveRen aS = new ElveRen();
            return aS.acCombinePwdAndKey(pwd, key, gid());
        }
        internal static string acExtractKey(string combined)
        {
            ElveRen aS = new ElveRen();
            return aS.acExtractKey(combined, gid());
        }
        internal static string acGetUniqueKey()
        {
            ElveRen aS = new ElveRen();
            return aS.acGetUniqueKey(gid());
        }
        internal static bool acPwdExists(string combined)
        {
            ElveRen aS = new ElveRen();
            return aS.acPwdExists(combined, gid());
        }
        /// <summary>
        /// The token is year, 'a', month, 'l', day, 'f' with no zero padding, so month and day each
        /// take one or two digits. The token changes at local midnight, so two calls either side of
        /// midnight get different tokens.
        /// </summary>
        private static string gid()
        {
            // Today has no time part, so only the date feeds the token.
            DateTime t = DateTime.Today;
            return (t.Year.ToString() + "a" + t.Month.ToString() + "l" + t.Day.ToString() + "f");
        }
    }
}
