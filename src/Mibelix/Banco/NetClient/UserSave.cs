/*
 * Keeps the signed-in user's identity and flags in static fields and decides whether that user may
 * send an order record. Sending is refused only when the four-eyes flag is on, the record has a
 * Signatur, and the creating user read from it equals Name; every other case returns true.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.NetClient
{
    public static class UserSave
    {
        public static Int32 UserId;
        public static String Name;
        public static Boolean SaveSend;
        public static Boolean Is4AugenPrinzip;           // 5.0-12 4-Augen aus cfg lesen im NetClient

        //******************************** Methoden
        public static Boolean CanSendAuftrag(RecordSet rs, Boolean ShowMsg = false)
        {
            // Messages können Saver im 4Aug.Prinz. nicht sehen, falls
            // vom anderen USER generiert
            if (Is4AugenPrinzip)
            {   // 4-Augen-Prinzip aktiv
                String buchUser, sndUser;
                String sign = rs.GetValue("Signatur");
                Log.Add("Is4Augen: CheckCanSend  SaveSend = " + SaveSend.ToString());
                if (!String.IsNullOrEmpty(sign))
                {   // Signatur vorhanden
                    // Only buchUser, the creator taken from the signature, is checked below;
                    // sndUser is not used in this decision.
                    clsUserSave.AuftrGetSavedUser(sign, out buchUser, out sndUser);
                    if (!String.IsNullOrEmpty(buchUser))
                    {
                        // Plain string equality is ordinal and case-sensitive, so a creator "ABC"
                        // and a current user "abc" would still be allowed to send.
                        if (buchUser == Name)
                        {
                            Log.Add("Is4Augen: CheckCanSend: Buch = Send: " + buchUser);
                            if (ShowMsg)
                            {
                                System.Windows.MessageBox.Show("Dieser Auftrag wurde von " + buchUser + " angelegt und darf von diesem nicht gesendet werden.", "4 Augen Prinzip aktiviert");
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
