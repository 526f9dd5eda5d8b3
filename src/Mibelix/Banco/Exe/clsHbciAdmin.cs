/*
 * Wraps bank administration orders in user prompts and the clsSend.Send connection. Each action
 * asks for confirmation where it applies, calls clsSend.SendInit before using clsSend.Send, and
 * calls clsSend.SendFinished afterwards in most paths. Successful orders usually reload
 * User.Konten, and PIN changes also update the stored PIN in the bank record found by
 * clsDb.SucheBankByID.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    public static class clsHbciAdmin
    {

        public static void HbciBankKeys(int BankID)
        {
            // Sends "HKISA" for the bank after a Yes answer; SendFinished is called here only when
            // the order succeeds.
            if (MibelixOption.MsgBox("Möchten Sie die Bankschlüssel auf Ihrem Sicherheitsmedium online aktualisieren?", "Bankschlüssel", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (clsSend.SendInit())
                {
                    if (clsSend.Send.HbciAdmin("HKISA", BankID, User.Db, User.Konten, Global.Comm, Global.MainWin))
                    {
                        MibelixOption.MsgBox("Auftrag erfolgreich durchgeführt");
                        clsSend.SendFinished();
                    }
                }
            }
        }


        /// <summary>
        /// Loads the bank row into rs first and returns false with a message if it is missing. RDH
        /// mode changes the PIN online via "HKPAE", otherwise the medium PIN is changed through
        /// HbciChangeMediumPin.
        /// </summary>
        public static bool HbciChangePIN(int BankID, HbSecModus modus)
        {
            bool result = false;
            RecordSet rs = new RecordSet();

            if (!clsDb.SucheBankByID(BankID, rs))
            {
                MibelixOption.MsgBox("Bank nicht gefunden", "HbciChangePIN");
                return false;
            }
            if (modus == HbSecModus.RDH)
            {
                if (MibelixOption.MsgBox("Möchten Sie Ihre PIN online ändern?", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    if (clsSend.SendInit())
                    {
                        string neuPin;
                        if (clsSend.Send.HbciAdmin("HKPAE", BankID, User.Db, User.Konten, Global.Comm, Global.MainWin, out neuPin))
                        {
                            result = true;
                            // The returned PIN is written back only when a PIN is already stored,
                            // so an empty stored PIN stays empty.
                            if (rs.GetValue("PIN") != "")
                            {
                                rs.SetValue("PIN", neuPin);
                                rs.Update();
                                MibelixOption.MsgBox("Die PIN-Vorgabe in der Datenbank wurde ebenfalls geändert.");
                            }
                        }
                    }
                }
            }
            else
            {
                if (clsSend.SendInit())
                {
                    if (clsSend.Send.HbciChangeMediumPin(BankID, User.Db))
                    {
                        // After a medium PIN change a stored PIN is cleared rather than replaced,
                        // since no new value comes back on this path.
                        if (rs.GetValue("PIN") != "")
                        {
                            rs.SetValue("PIN", "");
                            rs.Update();
                            MibelixOption.MsgBox("Die PIN-Vorgabe in der Datenbank wurde gelöscht. Falls Sie diese benötigen, geben Sie bitte hier auch die neue PIN ein.");
                        }
                    }
                }
            }
            // result becomes true only on the successful RDH path; the medium path returns false
            // even when the change succeeds.
            rs.Close();
            return result;
        }



        /// <summary>
        /// Führt eine Adminnachricht an die Bank aus.
        /// </summary>
        public static bool HbciAdmin(string Kennung, int BankID, bool bMsg = true)
        {
            string Text = "";

            // Only codes starting with "HK" are checked against the allowed orders; internal codes
            // such as "Param", "Sync0", "Anon" and "Name_HKTAB" skip this check.
            if (Kennung.StartsWith("HK"))
            {
                if (!clsGVs.HbGVErlaubt(Kennung, false, 0))
                {
                    MibelixOption.MsgBox(Mibelix.Banco.Hbci.HbciSegmente.GetSegmentText(Kennung) + " wird für Ihr Konto oder von Ihrem Institut per HBCI/FinTS nicht unterstützt");
                    return false;
                }
            }
            // Maps the code to the question text; a code not listed leaves Text empty, so the
            // prompt is just "Möchten Sie ".
            switch (Kennung)
            {
                case "HKPSA":
                    Text = "Ihre PIN online entsperren?";
                    break;
                case "HKPSP":
                    Text = "Ihre PIN online sperren?";
                    break;
                case "HKSSP":
                    Text = "Ihre Schlüssel online sperren?";
                    break;
                case "HKTAB":
                    Text = "Ihre TAN-Medien abrufen?";
                    break;
                case "Name_HKTAB":
                    Text = "Ihre TAN-Medium-Bezeichnung online abrufen?";
                    break;
                case "HKTAZ":
                    Text = "Ihre TAN-Verbrauchsinformationen abrufen?";
                    break;
                case "HKTLA":
                    Text = "eine neue TAN-Liste anfordern?";
                    break;
                case "HKTLF":
                    Text = "eine neue TAN-Liste freischalten?";
                    break;
                case "HKTSP":
                    Text = "Ihre TAN-Liste sperren?";
                    break;
                case "HKTSY":
                    Text = "Ihren TAN-Generator synchronisieren?";
                    break;
                case "Param":
                    Text = "die Parameter online aktualisieren?";
                    break;
                case "Sync0":
                    Text = "Ihren Zugang synchronisieren?";
                    break;
                case "Anon":
                    Text = "die Bankparameter online abrufen?";
                    break;
            }
            MessageBoxResult Result = MessageBoxResult.Yes;
            // With bMsg false the question is skipped and the order runs as if Yes was answered,
            // which HbciSync relies on.
            if (bMsg)
                Result = MibelixOption.MsgBox("Möchten Sie " + Text, Global.ProgrammName, MessageBoxButton.YesNo,
                     MessageBoxImage.Question);
            if (Result == MessageBoxResult.Yes)
            {
                if (clsSend.SendInit())
                {
                    if (clsSend.Send.HbciAdmin(Kennung, BankID, User.Db, User.Konten, Global.Comm, Global.MainWin))
                    {
                        // "HKDSB" succeeds silently; every other successful code shows the success
                        // message before accounts are reloaded.
                        if (Kennung != "HKDSB")
                        {
                            MibelixOption.MsgBox("Auftrag erfolgreich durchgeführt");
                        }
                        User.FillKonten();
                        clsSend.SendFinished();
                        return true;
                    }
                }
                // Reached when SendInit or the order fails; a No answer skips both the send and
                // SendFinished.
                clsSend.SendFinished();
            }
            return false;
        }

        public static bool GetTanMediumBez(int BankID, out string bezeichnung)
        {
            bezeichnung = "";
            if (MibelixOption.MsgBox("Möchten Sie Ihre TAN-Medium-Bezeichnung online abrufen ? ", Global.ProgrammName, MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (clsSend.SendInit())
                {
                    // Same flow as HbciAdmin with "Name_HKTAB", but the medium name comes back
                    // through the out parameter, which stays empty unless the call sets it.
                    if (clsSend.Send.HbciAdmin("Name_HKTAB", BankID, User.Db, User.Konten, Global.Comm, Global.MainWin, out bezeichnung))
                    {
                        MibelixOption.MsgBox("Auftrag erfolgreich durchgeführt");
                        User.FillKonten();
                        clsSend.SendFinished();
                        return true;
                    }
                }
                clsSend.SendFinished();
            }
            return false;
        }


        /// <summary>
        /// Synchronisiert den Auftragszähler mit dem Kreditinstitut.
        /// </summary>
        public static void HbciSync(int BankID)
        {
            // Runs "Sync0" without a confirmation prompt and, on success, reloads accounts again
            // and refreshes the current page.
            if (HbciAdmin("Sync0", BankID, false))
            {
                User.FillKonten();
                Global.CurrentPage.Aktualisiere();
            }
        }

        /// <summary>
        /// Zeigt den INI-Brief an.
        /// </summary>
        public static void HbciZeigeIniBrief(int BankID)
        {
            if (clsSend.SendInit())
            {
                clsSend.Send.HbciZeigeIniBrief(BankID, User.Db);
            }
        }

        /// <summary>
        /// Ruft die Erstinitialisierung für die Infodatei auf.
        /// </summary>
        public static bool HbciFirstInit(int BankID)
        {
            bool result = false;
            if (MibelixOption.MsgBox("Möchten Sie eine Erstinitialisierung durchführen?", "Erstinitialisierung", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (clsSend.SendInit())
                {
                    int newBankID;
                    // Returns the result of HbciFirstInit directly; the false passed in as result
                    // is the local initial value.
                    return clsSend.Send.HbciFirstInit(BankID, User.Db, Global.MainWin, false, result, out newBankID);
                }
            }
            return false;
        }

        public static void StartChipVerwaltung()
        {
            // Starts the program file from the Global.PathBanCo folder with an empty argument
            // string.
            Global.StartProgram(Global.PathBanCo + "MibelixChipkarte8.exe", "");
        }
    }
}
