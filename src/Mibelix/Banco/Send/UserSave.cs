/*
 * Decides whether the current user may send an order record. When Is4AugenPrinzip is set, the
 * record's Signatur value is passed to clsUserSave.AuftrGetSavedUser, and sending is refused if
 * the stored name equals Name. CanSendAuftrag reads the static fields at call time, so whatever
 * values they hold then decide the result.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Option;
using System.Windows;

namespace Mibelix.Banco.Send
{
    static class UserSave
    {
        public static int UserId;
        public static string Name;

        /// <summary>
        /// Within this class SaveSend is only written to the log and does not affect whether
        /// sending is allowed.
        /// </summary>
        public static bool SaveSend;

        public static bool Is4AugenPrinzip;

        public static bool CanSendAuftrag(RecordSet rs, bool ShowMsg = false)
        {
            if (Is4AugenPrinzip)
            {
                string newName;
                string fileName;

                string buchSignatur = rs.GetValue("Signatur");
                Log.Add("Is4Augen: CheckCanSend  SaveSend = " + SaveSend.ToString());
                // A missing or empty signature skips the lookup entirely, so the order is allowed.
                if (!string.IsNullOrEmpty(buchSignatur))
                {
                    clsUserSave.AuftrGetSavedUser(buchSignatur, out newName,out fileName);

                    if (!string.IsNullOrEmpty(newName))
                    {
                        // This is an exact string comparison. When the names differ, no name is
                        // found, or Is4AugenPrinzip is off, control falls through to return true.
                        if (newName == Name)
                        {
                            Log.Add("Is4Augen: CheckCanSend: Buch = Send: " + newName);
                            if (ShowMsg)
                            {
                                System.Windows.MessageBox.Show("Dieser Auftrag wurde von " + newName + " angelegt und darf von diesem nicht gesendet werden.", "4 Augen Prinzip aktiviert");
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
