using Mibelix.Banco;
using System;
using System.Windows.Forms;

namespace Mibelix.Banco.Secure
{
  /// <summary>
  /// Static pass-throughs to ElveRen. Each call builds a new instance and appends gid() as
  /// the last argument, and nothing is kept between calls.
  /// </summary>
  internal class clsSecure
  {
    #region Wrapper functions for ElveRen.dll

    private bool InitDll()
    {
      System.Security.SecureString pwd = new System.Security.SecureString();

      return false;
    }

    /// <summary>
    /// Wrapper function for invoking OpenConn in ElveRen.dll
    /// </summary>
    /// <param name="DbPath">Path to database</param>
    /// <returns>A Connection to the database</returns>
    internal static Db.Connection OpenConnection(string DbPath)
    {
      ElveRen al = new ElveRen();
      return al.OpenConn(DbPath, gid());
    }

    /// <summary>
    /// Wrapper function for accessing OpenUserDb in ElveRen.dll
    /// </summary>
    /// <param name="DbPath">Path to database</param>
    /// <returns>A Connection to the database</returns>
    internal static Db.Connection OpenUserDb(string DbPath)
    {
      ElveRen al = new ElveRen();
      return al.OpenUserDb(DbPath, gid());
    }

    /// <summary>
    /// Wrapper function for accessing OpenADOConn in ElveRen.dll
    /// </summary>
    /// <param name="DbPath">Path to database</param>
    /// <returns>A Connection to the database</returns>
    internal static Db.Connection OpenADOConnection(string DbPath)
    {
      ElveRen al = new ElveRen();
      return al.OpenADOConn(DbPath, gid());
    }

    internal static string SubDecrypt(string ciphertext)
    {
      ElveRen al = new ElveRen();
      return al.SubDecrypt(ciphertext, gid());
    }

    /// <summary>
    /// from and til are passed on without any range check here.
    /// </summary>
    internal static string SubDecrypt(string ciphertext, string key, int from, int til)
    {
      ElveRen al = new ElveRen();
      return al.SubDecrypt(ciphertext, key, from, til, gid());
    }

    internal static string SubEncrypt(string plaintext)
    {
      ElveRen al = new ElveRen();
      return al.SubEncrypt(plaintext, gid());
    }

    /// <summary>
    /// Same pass-through as the decrypt overload, with from and til unchecked.
    /// </summary>
    internal static string SubEncrypt(string plaintext, string key, int from, int til)
    {
      ElveRen al = new ElveRen();
      return al.SubEncrypt(plaintext, key, from, til, gid());
    }

    internal static bool acCheckPwd(string pwd, string combined)
    {
      ElveRen al = new ElveRen();
      return al.acCheckPwd(pwd, combined, gid());
    }

    internal static string acCombinePwdAndKey(string pwd, string key)
    {
      ElveRen al = new ElveRen();
      return al.acCombinePwdAndKey(pwd, key, gid());
    }

    internal static string acExtractKey(string combined)
    {
      ElveRen al = new ElveRen();
      return al.acExtractKey(combined, gid());
    }

    internal static string acGetUniqueKey()
    {
      ElveRen al = new ElveRen();
      return al.acGetUniqueKey(gid());
    }

    internal static bool acPwdExists(string combined)
    {
      ElveRen al = new ElveRen();
      return al.acPwdExists(combined, gid());
    }

    /// <summary>
    /// Built from DateTime.Today (local date) in the form ElveRen.CheckCompatible accepts, without
    /// leading zeros, so its length varies with month and day. It changes at local midnight, so
    /// calls spanning midnight pass different values.
    /// </summary>
    private static string gid()
    {
      DateTime today = DateTime.Today;

      return today.Year.ToString() + "1l45" + today.Month.ToString() + "67u279" + today.Day.ToString() + "a6aj";
    }

    #endregion Wrapper functions
  }
}
