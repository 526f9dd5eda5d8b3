/*
 * Routes every cryptographic and database-open call through a new ElveRen instance, adding a key
 * that gid builds from today's local date. All the members are static and keep no state between
 * calls, so the only thing calls share is that date-based key. Two calls made on either side of
 * midnight therefore pass different keys.
 */
using System;
using System.Security;

using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
    internal class clsSecure
    {
        private bool InitDll()
        {
            var secure = new SecureString();
            return false;
        }
        /// <summary>
        /// Opens the database through ElveRen with the key for the current day, so the same
        /// call on a later date passes a different key.
        /// </summary>
        internal static Connection OpenConnection(string DbPath)
        {
            var s = new ElveRen();
            return s.OpenConn(DbPath, gid());
        }

        /// <summary>
        /// Uses only the date key, so the argument passed to ElveRen differs from one made on
        /// another day with the same ciphertext.
        /// </summary>
        internal static string SubDecrypt(string ciphertext)
        {
            var s = new ElveRen();
            return s.SubDecrypt(ciphertext, gid());
        }

        /// <summary>
        /// The from and til bounds are passed through unchanged; their meaning and valid range are
        /// set by ElveRen.
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            var s = new ElveRen();
            return s.SubDecrypt(ciphertext, key, from, til, gid());
        }

        internal static string SubEncrypt(string plaintext)
        {
            var s = new ElveRen();
            return s.SubEncrypt(plaintext, gid());
        }

        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            var s = new ElveRen();
            return s.SubEncrypt(plaintext, key, from, til, gid());
        }

        /// <summary>
        /// All the password helpers take their string arguments as given and add the date key;
        /// matching and combining are done by ElveRen.
        /// </summary>
        internal static bool acCheckPwd(string pwd, string combined)
        {
            var s = new ElveRen();
            return s.acCheckPwd(pwd, combined, gid());
        }

        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            var s = new ElveRen();
            return s.acCombinePwdAndKey(pwd, key, gid());
        }

        internal static string acExtractKey(string combined)
        {
            var s = new ElveRen();
            return s.acExtractKey(combined, gid());
        }

        /// <summary>
        /// Takes no input of its own, so the only argument ElveRen receives is the date key.
        /// </summary>
        internal static string acGetUniqueKey()
        {
            var s = new ElveRen();
            return s.acGetUniqueKey(gid());
        }

        internal static bool acPwdExists(string combined)
        {
            var s = new ElveRen();
            return s.acPwdExists(combined, gid());
        }

        /// <summary>
        /// Reads DateTime.Today, so the key follows the machine's local date and changes at local
        /// midnight. Month and day are not zero-padded, but the letter separators keep the fields
        /// apart: month 1 with day 12 yields "1l12" while month 11 with day 2 yields "11l2".
        /// </summary>
        static string gid()
        {
            DateTime dt = DateTime.Today;
            return dt.Year.ToString() + "a" + dt.Month.ToString() + "l" + dt.Day.ToString() + "f";
        }
    }
}
