/*
 * Keeps the COM-visible login state of the API. Login checks the key version, refuses a second
 * login, and runs MibelixLogin.LoginX, which also fills Global.DbPfad. It maps LoginX's result to
 * an error code in Global.Error. Logout disconnects, closes the shared database and resets the
 * state. The Read methods of clsUmsatz require IsLoggedIn to be true.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Login;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.NetApi
{

  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("12324A18-778A-478A-9CC7-67377201E662")]
  public class clsUser : IUserHelper
  {

    private MibelixLogin mLogin;

    private bool mbLoggedIn = false;

    /// <summary>
    /// Login fills its ref parameter, not this field; only Logout writes it, setting it to "".
    /// </summary>
    public string UserName;

    /// <summary>
    /// Returns true only for LoginXResult.OK; any other outcome records an error and returns false.
    /// An exception is shown in a message box, and the method also returns false.
    /// </summary>
    public bool Login(ref int UserID, ref string UserName, string Password = "")
    {

      try
      {

        if (CheckVersion())
        {

          if (mbLoggedIn)
          {

            Global.Error.SetLastError(ErrCodes.AlreadyLoggedIn, "");

          } else
          {

            mLogin = new MibelixLogin();

            switch (mLogin.LoginX(ref UserID, ref UserName, ref Password, ref Global.DbPfad))
            {
              case MibelixLogin.LoginXResult.OK:
                mbLoggedIn = true;

                return true;

              case MibelixLogin.LoginXResult.UserAbort:
                Global.Error.SetLastError(ErrCodes.UserAbort, "");
                break;

              case MibelixLogin.LoginXResult.InvalidPassword:
                Global.Error.SetLastError(ErrCodes.InvalidPassword, "");
                break;

              case MibelixLogin.LoginXResult.InvalidBenutzer:
              case MibelixLogin.LoginXResult.InvalidBenutzer2:
                Global.Error.SetLastError(ErrCodes.UserNotFound, "");
                break;
              default:
                Global.Error.SetLastError(ErrCodes.Unspecified, "");
                break;

            }

          }

        }
        else
        {

          Global.Error.SetLastError(ErrCodes.VersionInvalid, "");

        }

        return false;

      } catch (Exception Ex)
      {
        MessageBox.Show(Ex.Message, "User.Login");
        return false;
      }

    }

    /// <summary>
    /// Needs a prior successful Login: if mLogin is null, the exception is shown in a message box
    /// and nothing is reset.
    /// </summary>
    public void Logout()
    {

      try
      {

        mLogin.Disconnect();

        Global.CloseDB();

        mbLoggedIn = false;
        mLogin = null;
        UserName = "";

      } catch (Exception Ex)
      {
        MessageBox.Show(Ex.Message, "User.Logout");
      }

    }

    public bool IsLoggedIn
    {
      get
      {
        return mbLoggedIn;
      }
    }

    /// <summary>
    /// Passes when RegVers contains the database version as a substring, e.g. RegVers "8081"
    /// accepts version "80"; otherwise a message box shows both values.
    /// </summary>
    private bool CheckVersion()
    {

      MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.NetApi);
      string sVersion = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DBVersion);

      bool iRes = clsCheckSum.RegVers.Contains(sVersion);

      if (iRes == false)
      {
        MessageBox.Show("Aktuelle Version: " + sVersion + Environment.NewLine +
                        "Key-Version: " + clsCheckSum.RegVers, "Key für diese Version ungültig");
      }

      return iRes;

    }

    public string DbPath
    {
      get
      {
        return Global.DbPfad;
      }
    }

  }

}
