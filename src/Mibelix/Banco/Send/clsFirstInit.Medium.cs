using Mibelix.Banco.Option;
using EvviDex;

namespace Mibelix.Banco.Send
{
    static partial class clsFirstInit
    {
        /// <summary>Setup with a chip card: sync, confirm the bank key, then fetch the account list.</summary>
        private static bool HbciFirstInitChip()
        {
            Log.Titel = "Kontoeinrichtung Chipkarte";
            return SyncUndKonten(false);
        }

        /// <summary>Setup with a key file: new keys are sent first (and the INI letter printed), then as with a chip card.</summary>
        private static bool HbciFirstInitDisk()
        {
            Log.Titel = "Kontoeinrichtung Schlüsseldatei";
            if (NeuesMedium && !KeysFree)
            {
                if (!SendKeys(true) || !KeysSent) return false;
            }
            return SyncUndKonten(true);
        }

        static bool SyncUndKonten(bool bDisk)
        {
            bool isOk = false;
            Log.Aktion("Synchronisierung");
            if (!Global.Hb.Sync(0))
            {
                if (!FalscheDaten(mFalschElement)) Global.Hb.Fehler.Show("Fehler bei der Synchronisierung:");
            }
            else if (HbValidateBankKey())
            {
                Log.Aktion("Konto-Daten holen");
                if (Global.Hb.Init(true) && Global.Hb.SendAdmin(HbSendeModus.Konten, null, true))
                {
                    if (bDisk) WriteKeyLen(Global.Hb.User.KeyLen);
                    Log.Out("Sendevorgang erfolgreich beendet");
                    isOk = true;
                }
                else Global.Hb.Fehler.Show("Fehler beim Holen der Konto-Daten:");
                clsParams.HbCheckParamUpdate(Global.BankId, true);
            }
            Log.HbciLogAdd();
            return isOk;
        }

        /// <summary>
        /// Tells the user which of the entered access data the bank refused; false when no element is flagged,
        /// so the caller shows the general error.
        /// </summary>
        private static bool FalscheDaten(HbElementTyp element)
        {
            string text;
            switch (element)
            {
                case HbElementTyp.HbElementKIKBank: text = "Die Bankleitzahl"; break;
                case HbElementTyp.HbElementKundenID: text = "Die Kunden-ID"; break;
                case HbElementTyp.HbElementKundenSystemID: text = "Die Kundensystem-ID"; break;
                case HbElementTyp.HbElementBenutzerkennung: text = "Die Benutzerkennung"; break;
                case HbElementTyp.HbElementPIN: text = "Die PIN"; break;
                default: return false;
            }
            MibelixOption.MsgBox(text + " wurde von der Bank nicht angenommen. Bitte prüfen Sie Ihre Eingabe."
                + System.Environment.NewLine + Global.Hb.Fehler.Text, "Einrichtung");
            return true;
        }
    }
}
