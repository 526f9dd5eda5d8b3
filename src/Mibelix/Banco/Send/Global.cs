using System;
using System.Collections.Generic;
using System.Windows;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Process-wide state for one send run: the current bank, progress, result flags and the HBCI
    /// objects are held here and shared by every send path, so only one send can run at a time.
    /// </summary>
    static class Global
    {
        #region declarations

        static object mOwner, mFrmConn;       // als object gehalten: die Klasse lädt ohne WPF (Tests unter Mono)
        public static Window Owner { get { return (Window)mOwner; } set { mOwner = value; } }

        // some flags showing the different send modes
        private const int CB_TYP_TEXT = 1;
        private const int CB_TYP_PROGRESS = 2;
        private const int CB_TYP_STATUS = 3;
        private const int CB_TYP_AKTION = 4;
        private const int CB_TYP_TAN2 = 5;
        private const int CB_TYP_TAN1 = 6;
        private const int CB_TYP_TANALT = 7;
        private const int CB_TYP_TANNEU = 8;
        private const int CB_TYP_TANOPT = 10;
        private const int CB_TYP_TANPHOTO = 12;
        private const int CB_TYP_TAN_QR = 13;
        private const int CB_TYP_TANCHUSB = 15;
        private const int CB_TYP_KEYGEN = 30;
        private const int CB_TYP_PIN = 40;

        // ERR_NEW_URL = wird beim chiptan-Verfahren durch den SmartCardDispatcher generiert, wenn eine neue Internet-Adresse für die Anmeldung übergeben wurde
        public const int ERR_NEW_URL = 20912;
        public const int ERR_CONNECT = 900;
        public static ConnWin frmConn { get { return (ConnWin)mFrmConn; } set { mFrmConn = value; } } // eigenständiges Send-Fenster (Fortschrittsanzeige des Sendevorgangs)
        public static EvviDex.MibelixHbci Hb;        // used when Send will be called from DLL
        public static Mibelix.Banco.Procs.MibelixKonten Konten;
        public static Mibelix.Banco.Comm.GardaRia Comm; // needed for ActiveX-Version, do not delete
        public static Mibelix.Banco.Db.Connection Db;

        // Saldenangaben werden nicht direkt abgerufen, sondern in die ausgewählten Konten übertragen
        public static bool SaldenAutom = false;
        // beim Senden Umsätze in eine Tabelle übernehmen
        public static bool UmsAutom = false;
        // beim Senden Logdatei schreiben
        public static string LogFileName;

        // set true if send called
        public static bool Sent;

        // Fortschrittsanzeige local
        private static int Fortschritt;
        public static bool Connected;
        // Fortschrittsanzeige global (Summe Fortschritt/Anzahl Kreditinstitute
        private static int GesamtFortschritt;
        public static bool AbortSend;
        public static bool SendFinished;

        public static bool HbciAddMedium = false;
        public static Mibelix.Banco.Procs.HbSecModus Modus; // Wechsel von Chip auf Disk, falls PIN gesperrt wurde

        // local variable Bank
        public static int BankId;
        public static int BankFlags;
        public static bool Result;
        static int lastKeyProgress = 0;

        // all Banks to send
        public static colBanken BankSend;
        public static colBanken XBankPins = new colBanken();

        // Anzahl aller gesendeten Aufträge
        public static int GesamtAuftr;
        public static int GesamtSuccess;

        public static int LastErrorCode;
        public static string LastErrorText;

        public static int AktivKontoId = 0;
        public static int AktivKontoId2 = 0;

        public static Mibelix.Banco.Procs.HbSecModus NeuesProfil;
        public static string ProfilCardNr;

        public static bool IsSqlServer{ get; set; }

        public static Dictionary<int, string> MT940Results = new Dictionary<int, string>();
        #endregion

        #region event handler

        public static bool IsActiveX = false;
        #endregion
        public static bool EbicsOrderSent = false;

        #region methods

        /// <summary>
        /// Starts a fresh HBCI object for the next dialog (no orders, no user data of an earlier bank); its
        /// callbacks go to Callback.
        /// </summary>
        public static EvviDex.MibelixHbci InitHb()
        {
            Hb = new EvviDex.MibelixHbci();
            Hb.User.PathAppData = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.PfadAppData);
            Hb.Callback += Callback;
            return Hb;
        }

        public static string DllVersion()
        {
            System.Reflection.Assembly execAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(execAssembly.Location);
            string version = fileVersionInfo.ProductVersion;

            return version;
        }

        
        public enum eSendModus
        {
            FirstInit,
            Freischalt,
            HbciAdmin,
            Normal
        };
        /// <summary>
        /// aktiviert das eigenständige Senden-Fenster
        /// bei Modus FirstInit wird zudem einigen Flags für den ersten Init gesetzt
        /// </summary>
        public static void ShowNewConnWin(eSendModus modus, bool bNurAbruf = false)
        {
            // The three mode flags are set so exactly one of them is true. Modus Normal leaves
            // them as they were, so a previous FirstInit, Freischalt or HbciAdmin flag stays set.
            if(modus == eSendModus.FirstInit)
            {
                clsFirstInit.IsInit = true;
                clsHbciAdmin.IsAdmin = false;
                clsFreischalt.IsFreischaltung = false;
            }
            else if (modus == eSendModus.Freischalt)
            {
                clsFirstInit.IsInit = false;
                clsHbciAdmin.IsAdmin = false;
                clsFreischalt.IsFreischaltung = true;
            }
            else if (modus == eSendModus.HbciAdmin)
            {
                clsFirstInit.IsInit = false;
                clsHbciAdmin.IsAdmin = true;
                clsFreischalt.IsFreischaltung = false;
            }

            frmConn = new ConnWin();
            frmConn.SendModus = modus;
            frmConn.NurAbruf = bNurAbruf;
            // Only the Normal send runs in a modeless window that shows in the taskbar. All other
            // modes block the caller with a modal dialog owned by Owner until the window closes.
            if (modus == eSendModus.Normal)
            {
                frmConn.ShowInTaskbar = true;
                frmConn.Show();
            }
            else
            {
                frmConn.Owner = Owner;
                frmConn.ShowDialog();
            }
        }

        /// <summary>
        /// Fortschritt auf 0 setzen
        /// </summary>
        public static void ResetProgress()
        {
            Fortschritt = 0;
            GesamtFortschritt = 0;
        }

        /// <summary>
        /// set local progress in form ConnWin (SendModus Normal)
        /// set global progress (add progress of all Banks and divided by BankSend.Count) in DLL
        /// </summary>
        /// <param name="progress"></param>
        public static void SetProgress(int progress)
        {
            // The local value is stored first because the total below is derived from it, and both
            // go to the window and to the progress event.
            Fortschritt = progress;

            if (BankSend != null)
            {
                // With zero or one bank the local progress is shown as total. With more banks,
                // banks already done count a full 100 each and the running bank adds its share.
                // Example: Active = 1, Count = 4, progress 60 gives 1*100/4 + 60/4 = 25 + 15 = 40.
                if (BankSend.Count <= 1) GesamtFortschritt = Fortschritt;
                else GesamtFortschritt = BankSend.Active * 100 / BankSend.Count + Fortschritt / BankSend.Count;
            }
            if (frmConn != null)
            {
                frmConn.SetProgress(Fortschritt, GesamtFortschritt);
            }

            // rise global progress event; only needed for spezialized projects
            clsEvents.CallProgressEvent(GesamtFortschritt);
        }

        /// <summary>
        /// Synchronisierung bzw. Schlüsselsperrung durchführen und Ergebnis anzeigen
        /// </summary>
        /// <param name="Modus"></param>
        /// <param name="showMsg"></param>
        /// <param name="BankID"></param>
        public static void HbSync(int Modus, bool showMsg, int BankID)
        {
            // show message
            switch (Modus)
            {
                // Mode 1 asks first and only goes on to the sync when the user says yes.
                case 1 : {
                        if (showMsg)
                        {
                            if (Mibelix.Banco.Option.MibelixOption.MsgBox("Die Aufträge wurden von der Bank abgelehnt, da eine Doppeleinreichung vorlag." + System.Environment.NewLine +
                                    "Dies kann daran liegen, daß sie eine ältere Version ihrer Sicherheitsdiskette verwenden wollen, weil ihre aktuelle Version z.B. verloren ging." + System.Environment.NewLine + System.Environment.NewLine +
                                "Möchten Sie jetzt eine Synchronisierung durchführen, um dieses Problem zu beheben?", "Synchronisierung?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                                return;
                        }
                        break;
                     }
                // Mode 2, like mode 1, asks first and only goes on to the sync when the user says yes.
                case 2 : {
                        if (showMsg)
                        {
                            if (Mibelix.Banco.Option.MibelixOption.MsgBox("Die Aufträge wurden von der Bank abgelehnt, da eine Doppeleinreichung vorlag." + System.Environment.NewLine +
                                    "Dies kann daran liegen, daß sie eine ältere Version ihrer Sicherheitsdiskette verwenden wollen, weil ihre aktuelle Version z.B. verloren ging." + System.Environment.NewLine + System.Environment.NewLine +
                                "Möchten Sie jetzt eine Synchronisierung durchführen, um dieses Problem zu beheben?", "Synchronisierung?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        break;
                     }
                default : break;
            }

            // The bank parameters are refreshed only after a successful Hb.Sync. On failure only
            // the error is shown.
            if (Hb.Sync(Modus))
            {
                switch (Modus)
                {
                    case 0: {
                            if (showMsg) Mibelix.Banco.Option.MibelixOption.MsgBox("Die Synchronisierung war erfolgreich!");
                            break;
                        }
                    case 1: { break; }
                    case 2: {
                            if (showMsg)
                                Mibelix.Banco.Option.MibelixOption.MsgBox("Die Synchronisierung war erfolgreich!" + System.Environment.NewLine + System.Environment.NewLine + "Sie können Ihre Aufträge jetzt erneut senden.");
                            break;
                        }
                    // Mode -10 is the key lock, not a synchronisation, so it gets its own success
                    // and error texts.
                    case -10: {
                            //spaces on purpose to use same output like send success message
                            if (showMsg) 
                                Mibelix.Banco.Option.MibelixOption.MsgBox("Die Schlüsselsperrung war erfolgreich!" + System.Environment.NewLine + System.Environment.NewLine);
                            break;
                    }
                    default: { break; }
                }


                // GV- und BPD-Werte aktualisieren
                clsParams.HbCheckParamUpdate(BankID);

            }
            else
            {
                if (Modus == -10)
                    Hb.Fehler.Show("Fehler bei der Schlüsselsperrung");
                else
                    Hb.Fehler.Show("Fehler bei der Synchronisierung");
            }

        }

        /// <summary>
        /// Eingabe der PIN; Rückgabe wahr bei OK; Falsch User wollte abbrechen
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public static bool GetPIN(ref string pin)
        {
            string pin1 = "";
            string pin2 = "";
            string pinTAN = "";
            string pinTAN2 = "";

            // A tab in the incoming text splits it into two preset values for the dialog. Without
            // a tab both presets stay empty.
            string[] pins = pin.Split('\t');
            if (pins.Length > 1)
            {
                pin1 = pins[0];
                pin2 = pins[1];
            }
            frmPIN frmPIN = new frmPIN(BankId, pin1, pin2);

            frmPIN.ShowDialog();

            //returny value
            if (frmPIN.Result)
            {
                pin = frmPIN.PIN;
                return true;
            }
            else
            {
                pin = "";
                return false;
            }

        }

        /// <summary>
        /// Meldungen via COM an die EXE schicken bzw. CB direkt aufrufen
        /// </summary>
        /// <param name="Art"></param>
        /// <param name="iVal"></param>
        /// <param name="Text"></param>
        public static void Callback(ref int Art, ref int iVal, ref string Text)
        {
            // Dispatch on the callback type. Types without their own branch, such as text, TAN1
            // and the old and new TAN types, fall through to a plain log line.
            if (Art == CB_TYP_PROGRESS)
            {
                SetProgress(iVal);
            }
            else if (Art == CB_TYP_STATUS) Log.Status(Text);
            // Aktionsmeldungen
            else if (Art == CB_TYP_AKTION) Log.Aktion(Text);
            else if (Art == CB_TYP_TAN2) clsTAN.GetTAN2Schritt(Text);
            else if (Art == CB_TYP_TANOPT) clsTAN.GetTANOptic(Text);
            else if (Art == CB_TYP_TANPHOTO) clsTAN.GetTANPhoto(Text);
            else if (Art == CB_TYP_TAN_QR) clsTAN.GetTANQR(Text);
            else if (Art == CB_TYP_TANCHUSB)
                clsTAN.GetTANChipUSB(Text);
            // Keygenerator: iVal = % fertig der aktuellen Phase
            else if (Art == CB_TYP_KEYGEN)
            {
                // Values below 2 are counted as a new key phase and only add a single dot.
                if (iVal < 2)
                {
                    Log.Out(".");
                }
                else
                {
                    // 100% => 30 Punkte => /3 = 10
                    int KeyProgress = iVal / 3;
                    // The last row is rewritten only when the dot count changes, which avoids a
                    // redraw on every percent. Because lastKeyProgress is static, it carries over
                    // between key generations.
                    if (KeyProgress != lastKeyProgress)
                    {
                        lastKeyProgress = KeyProgress;
                        Log.SetTextLastRow(new string('.', KeyProgress));
                    }
                }
            }
            else if (Art == CB_TYP_PIN)
            {
                // iVal 1 = Weiterführen; ansonsten  Abbrechen
                if (Global.GetPIN(ref Text))
                    iVal = 1;
                else
                    iVal = 0;
            }
            else
            {
                Log.Out(Text);
            }
        }

        #endregion

    }
}
