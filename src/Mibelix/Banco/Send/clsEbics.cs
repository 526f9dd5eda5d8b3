/*
 * Runs EBICS and PayPal orders and EBICS admin commands through a MibelixNet client, feeding the
 * client's progress and status events into the application's Log and progress display.
 * CountEbicsAndPayPal totals the order counts of the banks in Global.BankSend by security mode,
 * and SendEbics uses those totals for its log heading, sends the orders and merges the client's
 * log into the main log. Both SendEbics and EbicsAdmin create the client through InitEbics, which
 * subscribes four event handlers and copies the user-save settings, and finish through EndEbics,
 * which clears the client and removes those handlers. EbicsAdmin sets Global.Db for a single admin
 * command, stores the log in the database, then sets Global.Db back to null.
 */
using System;
using System.Windows;
using Mibelix.Banco.NetClient;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    /// <summary>
    ///     Ebics functions for processing one ot more orders
    /// </summary>
    internal static class clsEbics
    {
        /// <summary>
        ///     flag to ebics or PayPal ?
        /// </summary>
        public static bool DoSendEbicsOrPayPal;

        /// <summary>
        ///     Anzahl der zu sendenden Ebics-Aufträge
        /// </summary>
        public static int EbicsCount;

        /// <summary>
        ///     Anzahl der zu sendenden PayPal-Aufträge
        /// </summary>
        public static int PayPalCount;

        /// <summary>
        ///     processes new Ebics
        /// </summary>
        /// <param name="Status">alt oder neu</param>
        /// <returns>True wenn alles sauber durchgelaufen ist</returns>
        public static bool SendEbics(int Status)
        {
            string pos;
            var sAnzahl = "";

            var isOK = false;

            // The client is constructed with the current Global.Db, so the database has to be set
            // before sending.
            MibelixNet net = InitEbics();

            if (Status == 5)
                pos = " sendneu";
            else if (Status == 256)
                pos = " sendax";
            else
                pos = " send";

            pos = pos + " user:" + Convert.ToString(UserSave.UserId);

            // The heading names only nonzero counts; 3 EBICS and 2 PayPal orders give
            // "EBICS-Aufträge (3) und PayPal-Aufträge (2)", and with only PayPal orders the " und
            // " is left out.
            if (EbicsCount > 0)
                sAnzahl = "EBICS-Aufträge (" + EbicsCount + ")";

            if (PayPalCount > 0)
            {
                if (sAnzahl != "")
                    sAnzahl += " und ";

                sAnzahl = sAnzahl + "PayPal-Aufträge (" + PayPalCount + ")";
            }

            Log.Out("_______________________________________________________");
            Log.Out("Sende " + sAnzahl);

            Global.SetProgress(10);

            // Send to server
            InitEbics();
            // Status is passed through unchanged, and Send's result becomes the return value of
            // this method.
            isOK = net.Send(Status);

            // The client's log is copied into the main log before EndEbics calls net.Clear.
            pAddEbicsLog(net.GetLog());

            EndEbics(net);
            // Global.Sent is set after every send attempt, whether or not Send returned true.
            Global.Sent = true;

            return isOK;
        }

        private static void Net_ShowAction(string text)
        {
            Log.Aktion(text);
        }

        private static void Net_Progress(int percent, string text)
        {
            // Each progress event updates the progress display and also writes its text to the
            // log.
            Global.SetProgress(percent);
            Log.Out(text);
        }

        /// <summary>
        ///     count known EBICS or PayPal orders
        /// </summary>
        public static void CountEbicsAndPayPal()
        {
            // durch alle Banken durchgehen
            EbicsCount = 0;
            PayPalCount = 0;
            // Counts are summed from AnzAuftr per bank, and banks in any other mode add nothing;
            // two EBICS banks with 4 and 1 orders give EbicsCount = 5.
            for (var i = 0; i < Global.BankSend.Count; i++)
            {
                if (Global.BankSend.Items[i].Modus == Procs.HbSecModus.EBICS)
                    EbicsCount += Global.BankSend.Items[i].AnzAuftr;
                else if (Global.BankSend.Items[i].Modus == Procs.HbSecModus.PayPal)
                    PayPalCount += Global.BankSend.Items[i].AnzAuftr;
            }

            // The flag is only ever set to true here, so with both counts at zero it keeps
            // whatever value it had before.
            if (EbicsCount > 0 || PayPalCount > 0) DoSendEbicsOrPayPal = true;
        }


        /// <summary>
        ///     add ebics log to main log
        /// </summary>
        /// <param name="ebicslog"></param>
        private static void pAddEbicsLog(string ebicslog)
        {
            // Two blank lines and a heading separate the client's protocol from the earlier
            // main-log entries.
            Log.AddNewLine();
            Log.AddNewLine();
            Log.Add("__________ EBICS / PayPal Protokoll ____________" + Environment.NewLine);
            Log.Add(ebicslog);
            Log.AddNewLine();
        }

        /// <summary>
        ///     Run EBICS admin commands
        /// </summary>
        public static bool EbicsAdmin(EbicsAdm modus, int BankID, Db.Connection db, string von, string bis)
        {
            var ret = false;

            // Global.Db must be set before InitEbics, because the new MibelixNet is constructed
            // with it.
            Global.Db = db;                                              // for use in send

            MibelixNet net = InitEbics();
            // The log is cleared so that the log stored later covers only this admin command.
            Log.Clear();

            switch (modus)
            {
                case EbicsAdm.Sync:
                    {
                        Log.Titel = "EBICS Synchronisierung";
                        ret = net.Sync(BankID);
                        break;
                    }
                case EbicsAdm.Einrichtung:
                    {
                        Log.Titel = "EBICS-Einrichtung";
                        ret = net.Einr();
                        break;
                    }
                case EbicsAdm.UpgradeKeys:
                    {
                        // No result is assigned for UpgradeKeys, so the method returns false for
                        // it.
                        Log.Titel = "EBICS Schlüsseländerung";
                        net.UpgradeKeys(BankID);
                        break;
                    }
                case EbicsAdm.BankKeys:
                    {
                        Log.Titel = "EBICS BankKeys";
                        ret = net.SyncBankKeys(BankID, false);
                        break;
                    }
                case EbicsAdm.ChangePIN:
                    {
                        Log.Titel = "EBICS PIN ändern";
                        ret = net.ChangePIN(BankID);
                        break;
                    }

                case EbicsAdm.GetKeyAndSync:
                    {
                        Log.Titel = "EBICS Keys and Sync";
                        ret = net.BankKeysAndSync(BankID);
                        break;
                    }

                case EbicsAdm.PrintIni:
                    {
                        // PrintIni sets no log title and also leaves the return value false.
                        net.PrintIniBrief(BankID);
                        break;
                    }

                case EbicsAdm.Protokoll:
                    {
                        Log.Titel = "EBICS-Protokoll abrufen";
                        ret = net.Protokoll(BankID, von, bis);
                        break;
                    }
            }

            pAddEbicsLog(net.GetLog());

            // WriteLogToDb writes through Global.Db, so it must run before Global.Db is reset to
            // null below; with a null database it only logs that fact.
            clsDb.WriteLogToDb();
            EndEbics(net);
            Global.Db = null;
            return ret;
        }

        /// <summary>
        ///     Create EBICS Net object with my handlers 
        /// </summary>
        /// <returns></returns>
        private static MibelixNet InitEbics()
        {
            // The handlers are static methods, and each subscription made here has a matching
            // removal in EndEbics.
            var net = new MibelixNet(Global.Db);
            net.Progress += Net_Progress;
            net.ShowAction += Net_ShowAction;
            net.StatusChanged += Net_ShowStatus;
            net.ProgressLastRow += Net_ProgressLastRow;

            Log.Add(" EBICS: Setze 4 Augen-Prinzip = " + UserSave.Is4AugenPrinzip);
            // The client reads its own UserSave, so the four-eyes flag, the save-send flag and the
            // user name are copied over before each operation.
            Mibelix.Banco.NetClient.UserSave.Is4AugenPrinzip = UserSave.Is4AugenPrinzip;
            Mibelix.Banco.NetClient.UserSave.SaveSend = UserSave.SaveSend;
            Mibelix.Banco.NetClient.UserSave.Name = UserSave.Name;

            return net;
        }

        private static void Net_ProgressLastRow(string text)
        {
            Log.SetTextLastRow(text);
        }

        /// <summary>
        ///     remove ebics process from ui
        /// </summary>
        /// <param name="net"></param>
        private static void EndEbics(MibelixNet net)
        {
            // net.Clear runs before the handlers are removed; setting net to null only clears the
            // local parameter and leaves the caller's reference as it is.
            net.Clear();
            net.Progress -= Net_Progress;
            net.ShowAction -= Net_ShowAction;
            net.StatusChanged -= Net_ShowStatus;
            net.ProgressLastRow -= Net_ProgressLastRow;

            net = null;
        }

        private static void Net_ShowStatus(string text)
        {
            Log.Status(text);
        }
    }
}
