/*
 * Runs the online registration step and, when asked, the payment that unlocks a purchased version.
 * StartOnline picks the GardaRia mode from Global.Mode, sends, and continues to DoZahlung only on
 * gardaRiaResult.Success. DoZahlung asks the user, builds a transfer order from comm.User.PayData
 * and KaufPreis, checks it, and hands it to MibelixSend.SendFreischalt. It uses Database.Db and
 * the account in Global.KaufKontoID, so the database login and that account ID must be in place
 * first.
 */
using System;
using System.Windows;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    static internal class clsOnline
    {
        static public bool StartOnline(GardaRia comm, bool bZahlung, Window owner)
        {
            if (Global.Mode == WizMode.Upgrade)
            {
                comm.Modus = gardaRiaModus.CheckUser;
            }
            else
            {
                comm.Modus = gardaRiaModus.SendUserData;
            }
            comm.Send();
            // The return value reports only the send result. It is true even when the payment is
            // declined or fails, because DoZahlung's result is not used.
            if (comm.Result == gardaRiaResult.Success)
            {
                if (bZahlung == true)
                {
                    DoZahlung(comm, owner);
                }
                return true;
            }
            return false;
        }

        static private bool DoZahlung(GardaRia comm, Window owner)
        {
            MessageBoxResult ret = MibelixOption.MsgBox("Möchten Sie jetzt den Freischalt-Betrag überweisen?",
                "Freischaltung", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (ret == MessageBoxResult.Yes)
            {
                MibelixSend mibelixSend = new MibelixSend();
                MibelixKonten konten = new MibelixKonten(Database.Db);
                KontoDaten kto = konten.ItemByID(Global.KaufKontoID);
                if (kto == null)
                {
                    MessageBox.Show("Kein gültiges Konto gefunden: " + Global.KaufKontoID, "DoZahlung");
                    return false;
                }
                MibelixAuftrag auftrag = new MibelixAuftrag();
                // The version entry is only checked for presence. A KaufVersion missing from
                // PayData.Versions ends the payment without a message, and the amount comes from
                // KaufPreis, not from the entry.
                clsPayVersion pay = comm.User.PayData.GetPayByVersion(comm.User.KaufVersion);
                if (pay == null)
                {
                    return false;
                }
                auftrag.GegenKonto.IBAN = comm.User.PayData.IBAN;
                auftrag.GegenKonto.BIC = comm.User.PayData.BIC;
                auftrag.Empfaenger = comm.User.PayData.Name;
                auftrag.Betrag.Wert = comm.User.KaufPreis;
                auftrag.Betrag.Waehrung = "EUR";
                auftrag.Verwendungszweck = comm.User.PayData.VWZ + " " + comm.User.MailAsVwz;
                // Rejects an IBAN under 22 characters, a BIC under 8, a recipient under 5, and an
                // empty amount or one whose BetragWert is 0 or below. An empty Betrag.Wert
                // short-circuits before BetragWert is called.
                if (auftrag.GegenKonto.IBAN.Length < 22 ||
                     auftrag.GegenKonto.BIC.Length < 8 ||
                     auftrag.Empfaenger.Length < 5 ||
                     auftrag.Betrag.Wert == "" ||
                     MibelixProcs.BetragWert(auftrag.Betrag.Wert) <= 0)
                {
                    MessageBox.Show("Die Zahlungsdaten sind nicht korrekt:" + Environment.NewLine +
                                    "Konto: " + auftrag.GegenKonto.BIC + "/" + auftrag.GegenKonto.IBAN + Environment.NewLine +
                                    "Name/Betrag:" + auftrag.Empfaenger + "/" + auftrag.Betrag.Wert,
                                    "Freischaltung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                bool bOnlineModus;
                string sErrMsg;
                if (mibelixSend.SendFreischalt(Database.Db, konten, comm,
                                   owner, auftrag,
                                   Global.KaufKontoID,
                                   out bOnlineModus,
                                   out sErrMsg) == true)
                {
                    return true;
                }
                else
                {
                    // An empty error text gets the generic message asking the user to check
                    // whether the amount was transferred; otherwise the returned text is shown.
                    if (String.IsNullOrEmpty(sErrMsg))
                    {
                        MessageBox.Show("Beim Überweisen des Freischalt-Betrags ist ein Fehler aufgetreten. Bitte prüfen Sie, " +
                                        "ob der Betrag überwiesen wurde.",
                                        "Freischaltung");
                    }
                    else
                    {
                        MessageBox.Show("Beim Überweisen des Freischalt-Betrags ist ein Fehler aufgetreten:" + Environment.NewLine +
                                        sErrMsg,
                                        "Freischaltung");
                    }
                }
            }
            return false;
        }
    }
}
