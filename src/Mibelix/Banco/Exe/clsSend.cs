/*
 * Runs a send or fetch against the bank and the follow-up work on the local data, and decides at
 * startup whether to start an automatic fetch. HbDoSend checks permissions, creates the shared
 * Send object through SendInit, runs it with progress forwarded to the main window, and then
 * refreshes transactions, accounts, pending orders, favourites and news. The static Send field
 * doubles as a busy flag: it is non-null only while a send runs, and SendFinished clears it on
 * every path, including failure. AutoAbruf ends by calling into clsGVs to update all or only the
 * marked accounts.
 */
using System;
using System.Windows;

using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe
{
    public static class clsSend
    {
        /// <summary>
        /// Holds the active sender while a send is in progress and is null otherwise; HbDoSend
        /// refuses to start a second send while it is set.
        /// </summary>
        public static Send.MibelixSend Send = null;

        /// <summary>
        /// Returns true only if the sender reported success and delivered a bank message; when no
        /// message arrives the result is forced to false even if Send.Send returned true.
        /// </summary>
        public static bool HbDoSend(bool NurNeue, bool bDelete = false, bool bAskIfSend = true)
        {
            try
            {
                bool bHbciMsg = false;
                bool bGvBeleg;
                WindowState statOld = Global.MainWin.WindowState;

                bool bIsGv;
                bool bOK = false;
                gardaRiaState statOrig = gardaRiaState.OFFLINE;

                Log.Add("HbDoSend NurNeue=" + NurNeue);
                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.PermitSend))
                {
                    MibelixOption.MsgBox("Online-Funktionen nicht verfügbar.");
                    return false;
                }

                bIsGv = (MibelixOption.Rechte.HasRightOne(MibelixOption.mibelixRights.AppParent) ||
                         MibelixOption.Rechte.HasRightOne(MibelixOption.mibelixRights.SendMail));

                if (!bIsGv)
                {
                    MibelixOption.MsgBox("Sie besitzen nicht die nötigen Rechte, um Aufträge zu senden oder Konten abzurufen");
                    return false;
                }

                if (Send != null)
                {
                    MibelixOption.MsgBox("Sendevorgang aktiv!", Global.ProgrammName);
                    return false;
                }

                // Records the connection state before sending so the menu is rebuilt only if the
                // send changed it.
                statOrig = Global.Comm.User.State;

                SendInit();

                Send.Progress += Send_Progress;
                Global.MainWin.SendStart();

                // bHbciMsg reports whether the bank answered at all and gates all the refresh work
                // below; bGvBeleg decides whether a receipt may still be offered for printing.
                bOK = Send.Send(User.Db, User.Konten, Global.Comm, Global.MainWin, NurNeue, out bHbciMsg, out bGvBeleg, bDelete, bAskIfSend, User.UserId, User.SaveSend, User.UserName);

                // The handler is removed before the data work below, so later window updates no
                // longer receive send progress.
                Send.Progress -= Send_Progress;
                Global.MainWin.SendFinished();

                if (bHbciMsg)
                {
                    User.DataChanged = true;
                    clsPages.Refresh(MibelixOption.mibelixPages.Umsaetze);

                    if (statOrig != Global.Comm.User.State)
                    {
                        Global.MainWin.mainMenu.RefreshMenu();
                    }
                    // Must run before the else branch below, which moves NewSendUms rows to
                    // OldSendUms; afterwards the income check would find no new incoming
                    // transactions.
                    CheckPlanEingangNeu();

                    // nur, wenn Ums neu angezeigt werden:
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckedShowOnlyNewUms))
                    {
                        // The dialog is modal, so a minimised main window is first restored to the
                        // state it had before the send.
                        if (Global.MainWin.WindowState == WindowState.Minimized)
                            Global.MainWin.WindowState = statOld;

                        frmUmsNeue frm = new frmUmsNeue();

                        frm.SendOk = bOK;
                        frm.ShowDialog();
                    }
                    else
                    {
                        // Umsaetze markieren als "nicht mehr neu" für den neuen Filter
                        User.Db.Execute("Update Umsätze set status = " +
                                             (int)mibelixUmsatzStatus.OldSendUms + " where status = " +
                                             (int)mibelixUmsatzStatus.NewSendUms);
                    }

                    User.FillKonten();

                    clsGVs.NeueAuftraegeOK(false);

                    clsAnzeige.AktualisiereAnzeige();

                    clsHbSubs.CheckNewKIM();
                    CheckNewFav();

                    if (!bGvBeleg)
                    {
                        if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.DruckAnfrageBeleg))
                        {
                            clsDruck.DruckAnfrageBeleg(true);
                        }
                    }

                    clsDb.DeleteOldAuftraege();
                    clsDb.DatenLetzterAbrufSave(User.LetzterAbrufText);

                    Global.CurrentPage.Aktualisiere();

                    CheckAndShowMIBELIXNews();

                    // The send report opens only on failure, and not for delete runs.
                    if (!bOK && !bDelete)
                    {
                        clsForms.ShowSendebericht();
                    }
                }
                else
                {
                    bOK = false;
                    clsGVs.NeueAuftraegeOK(false);
                }

                // Clears the busy flag so the next HbDoSend call can start.
                SendFinished();
                return bOK;
            }
            catch (Exception ex)
            {
                Log.Add("clsSend.HbDoSend: " + ex.ToString());
                MessageBox.Show("Fehler beim Senden!\nFehler: " + ex.Message, "MIBELIX-BanCo.exe.clsSend.HbDoSend",
                  MessageBoxButton.OK, MessageBoxImage.Warning);
                // Also clears the busy flag here, otherwise a failed send would block every later
                // send with the active-send message.
                SendFinished();
                return false;
            }
        }
        private static void Send_Progress(int prozent)
        {
            Global.MainWin.Send_Progress(prozent);
        }

        /// <summary>
        /// Creates the sender only if none exists, so an existing one and its settings are kept;
        /// the return value is always true.
        /// </summary>
        public static bool SendInit()
        {
            if (Send == null)
            {
                Send = new Send.MibelixSend();
                Send.IsSqlServer = User.IsSqlServer;
                Send.Is4Augen = User.Is4AugenPrinzip;
            }

            return true;
        }

        public static void SendFinished()
        {
            Send = null;
        }

        /// <summary>
        /// Runs only for real, non-archive data, with scripting allowed and at least one online
        /// account. kind 0 means no automatic fetch, 1 updates all accounts, any other positive
        /// value only the marked ones. iDay is used only as zero or non-zero: zero allows a run on
        /// every start, non-zero at most once per day.
        /// </summary>
        public static void AutoAbruf()
        {
            bool doit = false;
            bool bAbfrage = false;
            bool bAuto = false;
            int iDay = 0;
            String sDate = "";
            bool bWithCardNo = false;     // now auto-update don't ask login or CardNo

            if (!User.IsDemoDaten && !User.Archiv)
            {
                // online-Funktionen vorhanden ?
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Scripting, false))
                {
                    //pruefe, ob fuer User ein online-konto existiert (bOnline)
                    for (int i = 0; i < User.Konten.Items.Count; ++i)
                    {
                        if (User.Konten.Items[i].IsOnlineKonto)
                        {
                            doit = true;
                            break;
                        }
                    }

                    if (doit)
                    {
                        // Wert aus optionen holen
                        int kind = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Autoabruf));
                        bool bAbrufOncePerSession = MibelixOption.GetFlag(MibelixOption.mibelixFlags.DoneOncePerSessionAutoabruf);

                        sDate = MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoabrufLetztesDatum);
                        iDay = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoabrufTage));
                        // With a day limit, the user is asked only if the stored last date sorts
                        // as text before today's, i.e. the fetch has not yet run today.
                        if (iDay == 0)
                            bAbfrage = MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckedAskAutoabruf);
                        else
                        {
                            if (String.Compare(sDate, MibelixProcs.TodayHbci()) < 0)
                                bAbfrage = MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckedAskAutoabruf);
                        }

                        // The dialog also appears once per session regardless of the day limit,
                        // and the session flag is set right after it so it does not appear again.
                        if (bAbfrage || !bAbrufOncePerSession)
                        {
                            frmAutoAbruf frm = new frmAutoAbruf();
                            frm.Owner = Global.MainWin;
                            frm.ShowDialog();

                            if (!bAbrufOncePerSession)
                                MibelixOption.SetFlag(MibelixOption.mibelixFlags.DoneOncePerSessionAutoabruf, true);

                            // On confirmation kind and iDay are read again from the settings; on
                            // cancel kind becomes 0 and nothing is fetched.
                            if (frm.Result)
                            {
                                kind = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Autoabruf));
                                iDay = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoabrufTage));
                            }
                            else
                                kind = 0;
                        }

                        if (kind > 0)
                        {
                            if (iDay == 0)
                                bAuto = true;
                            else
                            {
                                sDate = MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoabrufLetztesDatum);
                                // Example: iDay = 1 and a stored date earlier than today gives
                                // bAuto = true; storing today's date first makes a second call on
                                // the same day skip the fetch.
                                if (String.Compare(sDate, MibelixProcs.TodayHbci()) < 0)
                                    bAuto = true;
                            }

                            if (bAuto)
                            {
                                MibelixOption.SetSetting(MibelixOption.mibelixSettings.AutoabrufLetztesDatum, MibelixProcs.TodayHbci());
                                if (kind == 1)
                                    clsGVs.AlleAktualisieren(bWithCardNo);
                                else
                                    clsGVs.MarkierteKontenAktualisieren(bWithCardNo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills recipient favourites from the transactions only when no recipients exist and there
        /// are more than 50 transactions; 50 rows are not enough, 51 are. Errors appear only in a
        /// message box and do not stop the send follow-up.
        /// </summary>
        private static void CheckNewFav()
        {
            try
            {
                RecordSet rsFav = new RecordSet();
                if (rsFav.SelectCount("SELECT COUNT(*) FROM Empfänger", User.Db) == 0)
                {
                    RecordSet rs = new RecordSet();
                    int iRec = rs.SelectCount("SELECT COUNT(*) FROM Umsätze", User.Db);
                    rs.Close();
                    if (iRec > 50)
                    {
                        clsDb.ReadEmpfFavFromUms(true);
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "Exe.clsSend.CheckNewFav");
            }
        }

        /// <summary>
        /// Shows unread news and then updates the message count display, which changes after the
        /// news has been shown.
        /// </summary>
        public static void CheckAndShowMIBELIXNews()
        {
            if (Global.Comm.Infos.CountUnread > 0)
            {
                Global.Comm.ShowInfos();
                clsAnzeige.ZeigeAnzahlNachrichten();
            }
        }

        /// <summary>
        /// Offers to match newly fetched incoming transactions against planned income, only when
        /// planned costs are allowed and the planned-income flag is set.
        /// </summary>
        private static void CheckPlanEingangNeu()
        {
            RecordSet rsPlan, rsUms;

            
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.PlanKosten, false))
                return;

            if (!MibelixOption.GetFlag(MibelixOption.mibelixFlags.ShowPlannedIncome))
                return;

            // Alle neuen Eingänge
            rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Status = " +
                                         (int)mibelixUmsatzStatus.NewSendUms + " AND Einnahme = 1" +
                                         " ORDER BY KontoID, BuchungsID",
                                         User.Db);

            // The dialog opens only if there is at least one new incoming transaction and at least
            // one planned income entry; otherwise both record sets are just closed.
            if (rsUms.State() == 1)
            {
                rsUms.MoveFirst();
                if (!rsUms.EOF)       // nur neu geholte Eingang gefunden
                {
                    rsPlan = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + ((int)mibelixBestandsTyp.Income).ToString(),
                                     User.Db);
                    if (rsPlan.State() == 1)
                    {
                        rsPlan.MoveFirst();

                        if (!rsPlan.EOF)
                        {
                            // ok, vorhanden, dann mal Abgleich machen
                            frmPlanEingang frm = new frmPlanEingang();
                            frm.Owner = Global.MainWin;
                            // The form works directly on these open record sets; its references
                            // are cleared after the modal dialog so that only this method closes
                            // them.
                            frm.rsUms = rsUms;
                            frm.rsPlan = rsPlan;
                            frm.Faellig = false;
                            frm.ShowDialog();
                            frm.rsUms = null;
                            frm.rsPlan = null;
                        }
                        rsPlan.Close();
                    }
                }
                rsUms.Close();
            }

        }



    }


}
