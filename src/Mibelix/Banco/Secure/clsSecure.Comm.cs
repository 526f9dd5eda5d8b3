/*
 * Static helpers that open the program's databases and that encrypt, decrypt and combine passwords
 * and keys, all delegated to ElveRen. Every call appends the string from gid(), so ElveRen
 * receives a value that changes with each local calendar day.
 */
using System;
using System.Security;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
	/// <summary>
	/// Thin static wrapper: each call creates a new ElveRen and passes the day-based value
	/// from gid() as an extra argument.
	/// </summary>
	class clsSecure
	{
		bool InitDll()
		{
			SecureString s = new SecureString();
			return false;
		}

		static internal Connection OpenConnection(string DbPath)
		{
			// No instance is kept between calls, so these methods share no state within this
			// class.
			ElveRen secure = new ElveRen();
			return secure.OpenConn(DbPath, gid());
		}

		static internal Connection OpenUserDb(string DbPath)
		{
			ElveRen secure = new ElveRen();
			return secure.OpenUserDb(DbPath, gid());
		}

		static internal Connection OpenADOConnection(string DbPath)
		{
			ElveRen secure = new ElveRen();
			return secure.OpenADOConn(DbPath, gid());
		}

		static internal string SubDecrypt(string ciphertext)
		{
			ElveRen secure = new ElveRen();
			return secure.SubDecrypt(ciphertext, gid());
		}

		/// <summary>
		/// The key, from and til arguments are passed to ElveRen unchanged, with the day value
		/// added last.
		/// </summary>
		static internal string SubDecrypt(string ciphertext, string key, int from, int til)
		{
			ElveRen secure = new ElveRen();
			return secure.SubDecrypt(ciphertext, key, from, til, gid());
		}

		static internal string SubEncrypt(string plaintext)
		{
			ElveRen secure = new ElveRen();
			return secure.SubEncrypt(plaintext, gid());
		}

		static internal string SubEncrypt(string plaintext, string key, int from, int til)
		{
			ElveRen secure = new ElveRen();
			return secure.SubEncrypt(plaintext, key, from, til, gid());
		}

		static internal bool acCheckPwd(string pwd, string combined)
		{
			ElveRen secure = new ElveRen();
			return secure.acCheckPwd(pwd, combined, gid());
		}

		static internal string acCombinePwdAndKey(string pwd, string key)
		{
			ElveRen secure = new ElveRen();
			return secure.acCombinePwdAndKey(pwd, key, gid());
		}

		static internal string acExtractKey(string combined)
		{
			ElveRen secure = new ElveRen();
			return secure.acExtractKey(combined, gid());
		}

		static internal string acGetUniqueKey()
		{
			ElveRen secure = new ElveRen();
			return secure.acGetUniqueKey(gid());
		}

		static internal bool acPwdExists(string combined)
		{
			ElveRen secure = new ElveRen();
			return secure.acPwdExists(combined, gid());
		}

		/// <summary>
		/// Joins the year, month and day of DateTime.Today with the letters a, l and f. Month and
		/// day are not zero-padded, so the length of the string varies. Today uses local time, so
		/// calls made on either side of local midnight send different values.
		/// </summary>
		static string gid()
		{
			DateTime dt = DateTime.Today;
			return dt.Year.ToString() + "a" + dt.Month.ToString() + "l" + dt.Day.ToString() + "f";
		}
	}
}
