/*
 * Encodes and decodes the user names kept in an order's Signatur field as tab-separated
 * "key~value" pairs with the keys UserBuch and UserSend. AuftrSetSavedUser builds the text that
 * AuftrGetSavedUser reads back.
 */
using System;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    static class clsUserSave
    {
        /// <summary>
        /// Both outputs start empty and stay empty for absent keys. For example,
        /// "UserBuch~A\tUserSend~B\t" yields A and B, and the empty item after the final tab
        /// matches no case.
        /// </summary>
        public static void AuftrGetSavedUser(string sSignatur, out string UserBuch, out string UserSend)
        {
            UserSend = "";
            UserBuch = "";
            if (sSignatur != "")
            {
                string[] Aufteil = sSignatur.Split('\t');
                string[] UserAufteil;
                for (int i = 0; i < Aufteil.Length; i++)
                {
                    UserAufteil = Aufteil[i].Split('~');
                    if (UserAufteil.Length != 0)
                    {
                        switch (UserAufteil[0])
                        {
                            case "UserBuch":
                                UserBuch = UserAufteil[1];
                                break;
                            case "UserSend":
                                UserSend = UserAufteil[1];
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An empty name or a false flag omits that pair, so the result can be an empty string.
        /// </summary>
        public static string AuftrSetSavedUser(string UserBuch, string UserSend, bool SaveBuch, bool SaveSend)
        {
            string erg = "";
            if (SaveBuch)
            {
                if (UserBuch != "")
                    erg = "UserBuch~" + UserBuch + "\t";
            }
            if (SaveSend)
            {
                if (UserSend != "")
                    erg = erg + "UserSend~" + UserSend + "\t";
             }
            return erg;
        }

    }
}
