/*
 * Stores two user names in one signature string and reads them back. AuftrSetSavedUser writes
 * tab-terminated key~value parts, and AuftrGetSavedUser splits them apart again.
 */
using System;

#nullable disable
namespace Mibelix.Banco.Exe;

#nullable enable

internal static class clsUserSave
{
    /// <summary>
    /// Both outputs start empty and stay empty if their key is not found. Unknown keys are ignored,
    /// and a repeated key overwrites the earlier value.
    /// </summary>
    public static void AuftrGetSavedUser(string sSignatur, out string UserBuch, out string UserSend)
    {
        UserSend = "";
        UserBuch = "";
        if (sSignatur != "")
        {
            string[] sSignParts = sSignatur.Split('\t');
            for (int cntSignaturPart = 0; cntSignaturPart < sSignParts.Length; cntSignaturPart++)
            {
                string[] SignPart = sSignParts[cntSignaturPart].Split('~');
                if (SignPart.Length == 0) continue;
                switch (SignPart[0])
                {
                    case "UserBuch":
                        UserBuch = SignPart[1];
                        break;
                    case "UserSend":
                        UserSend = SignPart[1];
                        break;
                }
            }
        }
    }

    /// <summary>
    /// For example, ("U1", "U2", true, true) gives UserBuch~U1, a tab, UserSend~U2 and a tab. A
    /// name that is empty, or whose flag is false, is left out.
    /// </summary>
    public static string AuftrSetSavedUser(string UserBuch, string UserSend, bool SaveBuch, bool SaveSend)
    {
        string saveUserSign = "";
        if (SaveBuch)
        {
            if (UserBuch != "") saveUserSign = "UserBuch~" + UserBuch + "\t";
        }
        if (SaveSend)
        {
            if (UserSend != "") saveUserSign = saveUserSign + "UserSend~" + UserSend + "\t";
        }
        return saveUserSign;
    }


}
