/*
 * Runs the first setup of a bank access. DoHbciFirstInit resets shared state and opens the
 * connection window. ContinueFirstInit picks a setup path by security mode and medium, and repeats
 * it while clsSend.CheckAndAskConnRetry asks for another try. The PIN/TAN path synchronises,
 * settles the TAN method, changes the PIN when the bank asks for it and fetches the account list;
 * the FinTS path only synchronises. Helpers send customer keys, let the user compare the bank key
 * hash and store the key length in the bank record. State passes through static fields, above all
 * Result, which ContinueFirstInit writes and DoHbciFirstInit returns.
 */
using System;

using System.Windows;
using Mibelix.Banco;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using RenneDor;
using EvviDex;
using HbSecModus = EvviDex.HbSecModus;
using HbMedium = EvviDex.HbMedium;
namespace Mibelix.Banco.Send
{
    static partial class clsFirstInit
    {
        /// <summary>
        /// Copied from the DoHbciFirstInit arguments; ContinueFirstInit overwrites KeysFree with
        /// true.
        /// </summary>
        static bool NeuesMedium;
        static bool KeysFree;
        /// <summary>
        /// Passed to FalscheDaten when a step fails, and handed back as an int through the out
        /// parameter of DoHbciFirstInit.
        /// </summary>
        private static HbElementTyp mFalschElement;

        public static bool IsInit = false;
        static bool Result = false;
        /// <summary>
        /// Result is reset to false before the window opens. ContinueFirstInit is the only other
        /// method here that writes it, so a true return means it ran and succeeded before
        /// ShowNewConnWin returned.
        /// </summary>
        public static bool DoHbciFirstInit(bool bNeuesMedium, bool bKeysFree, out int FalschElement)
        {
            Log.Clear();
            NeuesMedium = bNeuesMedium;
            KeysFree = bKeysFree;
            Result = false;
            Global.ShowNewConnWin(Global.eSendModus.FirstInit, false);
            // ContinueFirstInit sets KeysFree to true, so these lines put the caller's flags back
            // once the window has returned.
            NeuesMedium = bNeuesMedium;
            KeysFree = bKeysFree;
            FalschElement = (int)mFalschElement;
            Global.frmConn = null;
            return Result;
        }
        public static void ContinueFirstInit()
        {
            // Any exception skips clsSend.SendOver and the window close below; it is only logged
            // and shown in a message box.
            try
            { 
                Global.Hb.User.LetPin = true;
                KeysFree = true;
                bool NeuVersuch;
                do
                {
                    // The error code is cleared at the start of each attempt so that a retry does
                    // not see the code of the previous attempt.
                    Global.LastErrorCode = 0;
                    Global.Hb.User.LetPin = true;
                    Log.Out("--- Erst-Einrichtung ---");
                    Global.Connected = true;
                    // Security mode is tested before the medium, so both PIN/TAN modes win over a
                    // chip medium, and every remaining case goes to the disk path.
                    if (Global.Hb.User.SecModus == HbSecModus.HB_HBCI_PIN_TAN)
                    {
                        Result = HbciFirstInitPinTan();
                    }
                    else if (Global.Hb.User.SecModus == HbSecModus.HB_FINTS_PIN_TAN)
                    {
                        Result = FirstInitFinTS();
                    }
                    else if (Global.Hb.User.Medium == HbMedium.HB_CHIP)
                    {
                        Result = HbciFirstInitChip();
                    }
                    else
                    {
                        Result = HbciFirstInitDisk();
                    }
                    // The bank's error code is kept after each attempt; a successful result with
                    // code 3932 leads to the PIN-change question below.
                    Global.LastErrorCode = Global.Hb.Fehler.Code;
                    // PIN entry is allowed only while an attempt runs, and is switched off again
                    // before the retry question.
                    if (Global.Hb != null && Global.Hb.User != null)
                        Global.Hb.User.LetPin = false;

                    NeuVersuch = clsSend.CheckAndAskConnRetry();
                } while (NeuVersuch);

                if (Result)
                {
                    // HbciFirstInitPinTan logs 3932 as PIN change required; if the user agrees,
                    // the admin job starts with AdminGV set to HKPAE.
                    if (Global.LastErrorCode == 3932)
                    {
                        if (MibelixOption.MsgBox("Für diesen Zugang ist eine PIN-Änderung nötig. Möchten Sie diese nun durchführen?", "PIN-Änderung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            clsHbciAdmin.AdminGV = "HKPAE";
                            clsHbciAdmin.DoHbciAdmin();
                        }
                    }
                }
                // SendOver receives the final Result; the window is closed only when
                // Global.SendFinished is set.
                clsSend.SendOver(Result);
                if (Global.SendFinished) Global.frmConn.DoClose();
            }
            catch (Exception ex)
            {
                Log.Add("FirstInit: Exception = " + ex.ToString());
                MessageBox.Show(ex.Message, "Send.FirstInit");
            }
       }

        /// <summary>
        /// Returns true only when the account list was fetched. A successful sync leads to the TAN
        /// method check, an optional PIN change and then the account request.
        /// </summary>
        private static bool HbciFirstInitPinTan()
        {
            bool isOk = false;
            bool doPinChange = false;

            Log.Add("FirstInitPinTan: Start");
            Log.Titel = "Kontoeinrichtung PIN/TAN";
            Log.Aktion("Synchronisierung");
            if (Global.Hb.Sync(0))
            {
                Log.Out("Synchronisierung erfolgreich beendet");
                // Sync can succeed and still report 3932; the PIN change then waits until the TAN
                // method is settled.
                if (Global.Hb.Fehler.Code == 3932)
                {
                    Log.Add("PIN-Änderung erforderlich (3932)");
                    doPinChange = true;
                }
                // If the TAN method is not settled, the method returns false without showing a
                // message of its own.
                if (CheckTANVerfahren())
                {
                    if (doPinChange)
                    {
                        // A failed PIN change is only logged, and fetching the account data goes
                        // on.
                        if (!DoChangePin())
                        {
                            Log.Add("Fehler bei DoChangePIN");
                        }
                    }

                    Log.Aktion("Konto-Daten holen");
                    if (Global.Hb.Init(true))
                    {
                        if (Global.Hb.SendAdmin(HbSendeModus.Konten, null, true))
                        {
                            // Bank parameters are checked for updates after the account request,
                            // whether it succeeded or failed.
                            clsParams.HbCheckParamUpdate(Global.BankId, true);

                            Log.Out("Sendevorgang erfolgreich beendet");
                            isOk = true;
                        }
                        else
                        {
                            clsParams.HbCheckParamUpdate(Global.BankId, true);
                            Global.Hb.Fehler.Show("Fehler beim Holen der Konto-Daten:");
                        }
                    }
                }
            }
            else if (Global.Hb.Fehler.Code == 9955)
            {
                // Parameters are refreshed before the user is told which TAN method was picked; on
                // Cancel, isOk stays false.
                clsParams.HbCheckParamUpdate(Global.BankId, true);
                if (MibelixOption.MsgBox("Das gewählte TAN-Verfahren ist nicht zulässig." + System.Environment.NewLine
                                   + "Es wurde automatisch folgendes TAN-Verfahren gewählt:" + Global.Hb.User.TANVerfahren + System.Environment.NewLine
                                   + "Der Online-Vorgang wird nun erneut durchgeführt.", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The whole chain is run again: sync, TAN method, optional PIN change and
                    // fetching the account list.
                    isOk = HbciFirstInitPinTan();
                }
            }
            else
            {
                // FalscheDaten gets the first say on the failure; the general sync error is shown
                // only when it returns false.
                if (!FalscheDaten(mFalschElement))
                    Global.Hb.Fehler.Show("Fehler bei der Synchronisierung:");
            }


            // The HBCI log is appended on every path. After a 9955 retry it is appended once by
            // each call.
            Log.HbciLogAdd();
            return isOk;
        }

        /// <summary>
        /// Only synchronises: success returns true without any TAN method check or account request.
        /// </summary>
        public static bool FirstInitFinTS()
        {
            bool isOk = false;
            Log.Aktion("Synchronisierung");
            if (!Global.Hb.Sync(0))
            {
                if (!FalscheDaten(mFalschElement))
                    Global.Hb.Fehler.Show("Fehler bei der Synchronisierung:");
            }
            else
            {
                Log.Out("Sendevorgang erfolgreich beendet");
                isOk = true;
            }

            Log.HbciLogAdd();
            return isOk;
        }

        /// <summary>
        /// Set only after a successful key send, so it tells a real send apart from a failure that
        /// still returns true.
        /// </summary>
        static bool KeysSent = false;
        /// <summary>
        /// SendAlways is passed on to SendAdmin. A failed send returns false when FalscheDaten
        /// handles the bank messages, or when the user declines a sync. It returns true when there
        /// are no bank messages, or when the user agrees to sync.
        /// </summary>
        private static bool SendKeys(bool SendAlways, bool bPrintIni = true)
        {
            KeysSent = false;
            Log.Out("___Kundenschlüssel senden___");
            Log.Aktion("Kundenschlüssel senden");
            if (Global.Hb.SendAdmin(HbSendeModus.Schlues, null, SendAlways))
            {
                Log.HbciLogAdd();
                KeysSent = true;
                // Key length is written to the bank record only for disk media.
                if (Global.Hb.User.Medium == HbMedium.HB_DISK) WriteKeyLen(Global.Hb.User.KeyLen);
                if (bPrintIni) Global.Hb.PrintIniBrief(true);
            }
            else
            {
                Log.Out("Fehler beim Schlüssel senden");
                Log.HbciLogAdd();
                if (Global.Hb.Meldungen.Count > 0)
                {
                    Log.Out("Rückmeldungen existieren");
                    if (FalscheDaten(mFalschElement))
                    {
                        Log.Out("SendKeys = False (FD)");
                        return false;
                    }
                    Global.Hb.Fehler.Show("Die Schlüssel konnten nicht gesendet werden. Eventuell wurden sie schon gesendet.");
                    if (MibelixOption.MsgBox("Möchten Sie jetzt versuchen, eine Synchronisierung zu senden?", "Synchronisierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        Log.Out("SendKeys = False (User Exit)");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For RDH modes 3, 5, 7 and 9, the card checks the bank key first, and a return of 1
        /// accepts it without asking. The cipher key is tried only when the signing key cannot be
        /// read. A signing key that reads but fails validation therefore falls through to the
        /// manual comparison. Example: with RDH_5, the signing key is read and ValidateBankKey
        /// returns 0, so the dialog shows the signing key hash.
        /// </summary>
        public static bool HbValidateBankKey()
        {
            string sKeyNr = "";
            string sKeyVer = "";
            string sHash = "";
            string sText = "";
            string sKeyVerBez = "";
            if (Global.Hb.User.SecModus == HbSecModus.HB_RDH_3 || Global.Hb.User.SecModus == HbSecModus.HB_RDH_5 || Global.Hb.User.SecModus == HbSecModus.HB_RDH_7 || Global.Hb.User.SecModus == HbSecModus.HB_RDH_9)
            {
                if (Global.Hb.GetKey(false, true, ref sKeyNr, ref sKeyVer, ref sKeyVerBez, ref sHash))
                {
                    int Refresh = Global.Hb.Card.ValidateBankKey(Global.Hb.User.Benutzer, sKeyNr, sKeyVer, sHash);
                    if (Refresh == 1)
                    {
                        // Signatur-Key ist OK
                        return true;
                    }
                }
                else if (Global.Hb.GetKey(false, false, ref sKeyNr, ref sKeyVer, ref sKeyVerBez, ref sHash))
                {
                    int Refresh = Global.Hb.Card.ValidateBankKey(Global.Hb.User.Benutzer, sKeyNr, sKeyVer, sHash);
                    if (Refresh == 1)
                    {
                        // Chiffrier-Key ist OK
                        return true;
                    }
                }
            }


            sText = "Bitte vergleichen Sie den elektronisch übermittelten Bank-Schlüssel mit dem Ihnen (auf Papier) vorliegenden Schlüssel:" + Environment.NewLine + Environment.NewLine;
            // Other modes, and RDH keys the card did not accept, arrive here; the same
            // signing-first order decides which hash is shown.
            if (Global.Hb.GetKey(false, true, ref sKeyNr, ref sKeyVer, ref sKeyVerBez, ref sHash))
            {
                sText += "Hash-Wert des Signier-Schlüssels (Nummer: " + sKeyNr + " / Version: " + sKeyVer + ")" + Environment.NewLine + Environment.NewLine;
                sText += sHash + Environment.NewLine;
            }
            else if (Global.Hb.GetKey(false, false, ref sKeyNr, ref sKeyVer, ref sKeyVerBez, ref sHash))
            {
                sText += "Hash-Wert des Chiffrier-Schlüssels (Nummer: " + sKeyNr + " / Version: " + sKeyVer + ")" + Environment.NewLine + Environment.NewLine;
                sText += sHash + Environment.NewLine;
            }
            else
            {
                // No bank key could be read at all, so the user has nothing to compare and setup
                // stops.
                MibelixOption.MsgBox("Konnte keine Bankschlüssel vom Sicherheitsmedium lesen!" + Environment.NewLine + Global.Hb.Fehler.Text);
                return false;
            }
            sText += "Diesen Hash-Wert finden Sie in der Regel im Schreiben Ihres Institus zusammen mit Ihren Zugangs-Daten." + Environment.NewLine;
            sText += "Stimmen die Schlüssel überein?";
            if (MibelixOption.MsgBox(sText, "Schlüsselvergleich", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                return true;
            }
            else
            {
                MibelixOption.MsgBox("Die Einrichtung wird abgebrochen.");
                return false;
            }
        }

        /// <summary>
        /// Updates the bank record found by Global.BankId. With the default arguments only KeyLen
        /// is written, so WriteKeyLen(2048) changes KeyLen alone. A NeuesProfil of 0 or more also
        /// sets Sicherheitsmodus, and a non-empty CardNr sets SicherheitsDatei.
        /// </summary>
        public static void WriteKeyLen(int KeyLen, string CardNr = "", int NeuesProfil = -1)
        {
            RecordSet r = new RecordSet();
            Log.Add("WriteKeyLen - Start");
            if (clsDb.SucheBankByID(Global.BankId, r))
            {
                Log.Add("WriteKeyLen - Bank gefunden - Bank = " + r.GetValue("Bankleitzahl") + "/" + r.GetValue("BankName"));
                Log.Add("WriteKeyLen - KeyLen = " + KeyLen.ToString());
                r.SetLong("KeyLen", KeyLen);
                if (NeuesProfil > -1)
                {
                    Log.Add("WriteKeyLen - Neues Profil in DB = " + NeuesProfil);
                    r.SetLong("Sicherheitsmodus", NeuesProfil);
                }
                if (CardNr != "")
                {
                    Log.Add("WriteKeyLen - CardNr=" + CardNr);
                    r.SetValue("SicherheitsDatei", CardNr);
                }
                Log.Add("WriteKeyLen - Update");
                r.Update();
                r.Close();
            }
            else Log.Add("WriteKeyLen - Bank nicht gefunden! - BankID = " + Global.BankId.ToString());
            Log.Add("WriteKeyLen - End");
        }

        /// <summary>
        /// An empty allowed list returns true and leaves the TAN method as it is. A list longer
        /// than six characters opens the selection dialog. Otherwise sNeu, when it has exactly
        /// three characters, becomes the TAN method, and the dialog opens only if that method needs
        /// a medium name. A one- or two-character list sets nothing and returns true.
        /// </summary>
        private static bool CheckTANVerfahren()
        {
            bool isOk = false;
            bool verfOK = true;
            Log.Add("CheckTANVerfahren: start");
            if (Global.Hb.User.TANVerfErlaubt == "")
            {
                Log.Add("CheckTANVerfahren: keine Verfahren übermittelt");
            }
            else
            {
                Log.Add("CheckTANVerfahren: Verfahren = " + Global.Hb.User.TANVerfErlaubt);
                if (Global.Hb.User.TANVerfErlaubt.Length > 6)
                {
                    isOk = true;
                }
                string sNeu = MibelixProcs.Left(Global.Hb.User.TANVerfErlaubt, 3);
                Log.Add("CheckTANVerfahren: sNeu = " + sNeu);
                if (isOk)
                {
                    verfOK = GetTANVerf();
                }
                else
                {
                    if (sNeu.Length == 3)
                    {
                        Global.Hb.User.TANVerfahren = sNeu;
                        if (NeedTANBezeichnung(sNeu))
                        {
                            Log.Add("CheckTANVerfahren: NeedTANBezeichnung");
                            verfOK = GetTANVerf();
                        }
                    }
                }
            }
            return verfOK;
        }
        /// <summary>
        /// Returns the modal dialog's Result, so closing it without a choice yields false.
        /// </summary>
        private static bool GetTANVerf()
        {
            frmTANVerf frmTANVerfahren = new frmTANVerf();
            frmTANVerfahren.ShowDialog();
            if (frmTANVerfahren.Result) return true;
            else return false;
        }
        /// <summary>
        /// True only when the bank parameters know the method, it has more than one active TAN
        /// medium and a medium name is required. Using &amp; on two bools gives the same answer as
        /// &amp;&amp;.
        /// </summary>
        private static bool NeedTANBezeichnung(string verf)
        {
            DrateNia.clsTANVerfahren TV = Global.Hb.Parameter.BPD().TANVerfByNumber(verf);
            if (TV != null)
            {
                if (TV.AnzAktTANMedien > 1 & TV.BezTANMediumErf == true) return true;
            }
            return false;
        }

        /// <summary>
        /// Init(false) must succeed before SendAdmin is called with a job whose Name[1] is set. Any
        /// failure returns false.
        /// </summary>
        private static bool DoChangePin()
        {
            bool isOk = false;
            Log.Aktion("PIN-Änderung durchführen");
            if (Global.Hb.Init(false))
            {
                Log.Aktion("Online PIN-Änderung");
                clsAuftragsDaten gvHPA = new clsAuftragsDaten();
                gvHPA.Name[1] = "Online-PIN-Änderung";
                if (Global.Hb.SendAdmin(HbSendeModus.PINAendern, gvHPA, false))
                {
                    Log.Out("PIN-Änderung erfolgreich");
                    isOk = true;
                }
                else
                {
                    Log.Add("DoChangePin: SendAdmin = false");
                    Global.Hb.Fehler.Show("Fehler bei der PIN-Änderung:");
                }
                Log.HbciLogAdd();
            }
            else
            {
                Log.Add("DoChangePin: Hb.Init = false");
            }
            return isOk;
        }
    }
}
