/*
 * Checks a registration key and keeps in static fields what it unlocks: the version part, the user
 * part and a bit mask of enabled functions. CheckKey resets these, splits the key on '-', and
 * accepts it only when all five parts pass the version, length and checksum tests. IsAllowed then
 * tests bits in the mask.
 */
using System;

namespace Mibelix.Banco.NetApi
{
  static class clsCheckSum
  {

    public const string AX = "MIBELIX-BanCo-8-Api";

    private const string BANCO_VERSION = "8";
    private const string SHIFT = "CHECKSUM-SHIFT-KEY-PLACEHOLDER-0000000000000000000";

    public static string RegVers;

    public static string KeyUser;

    public static int Funktionen;

    /// <summary>
    /// A function passes only when all of its bits are set in Funktionen; a value of 0 always
    /// passes.
    /// </summary>
    public static bool IsAllowed(enFunctions Funktion)
    {
      bool bRes = ((Funktionen & (int)Funktion) == (int)Funktion);
      return bRes;
    }

    /// <summary>
    /// A rejected key leaves Funktionen 0 and RegVers "". The function part of an accepted key is
    /// read as hexadecimal; if it cannot be parsed, the mask becomes 0 but the key still counts as
    /// valid.
    /// </summary>
    public static bool CheckKey(string Key)
    {

      string[] sData = Key.Split(new char[] { '-' });

      Funktionen = 0;

      RegVers = "";

      if (sData.Length == 5)
      {
        if (sData[0] == BANCO_VERSION)
        {
          if (sData[1].Length >= 2 && sData[1].Length <= 8)
          {
            if (sData[3].Length >= 4)
            {

              string InStr = sData[0] + sData[1] + AX + sData[2] + sData[3];

              if (sData[4] == GetCheckSum(InStr))
              {

                // --------------------------------------------------
                // Key ist gültig
                // --------------------------------------------------

                RegVers = sData[1];

                int iRes = 0;

                try
                {
                  iRes = int.Parse(sData[2], System.Globalization.NumberStyles.HexNumber);
                }
                catch { }

                Funktionen = iRes;

                KeyUser = sData[3];

                return true;

              }

            }
          }
        }
      }

      return false;

    }

    public static string GetCheckSum(string sKey)
    {

      long i = 0;
      long o = 0;

      for (int n = 0; n < sKey.Length; n++)
      {

        byte b = (byte)sKey[n];

        i += b * SHIFT[n] * n * 17;
        o += b * SHIFT[n + 1] * n * 31;

      }

      string sRes = i.ToString("X6") + o.ToString("X6");

      return sRes;

    }

  }
}
