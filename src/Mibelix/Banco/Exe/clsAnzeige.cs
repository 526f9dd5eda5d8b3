/*
 * Keeps the main menu's labels in step with database counts. Each Zeige method runs a COUNT query
 * and writes the number in brackets after the label, setting the item bold when the count is above
 * zero; otherwise it restores the plain text. AktualisiereAnzeige is the refresh entry point; in
 * archive mode it only updates unread Umsätze before refreshing the accounts. The Umsätze top item
 * shows unread Umsätze plus new Kontoauszüge. Both counts are kept in static fields, so whichever
 * of the two methods runs last rewrites the total.
 */
using System;

using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Print;
using System.Windows;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Exe
{
    static class clsAnzeige
    {
        /// <summary>
        /// Last total written to the Umsätze top item. It is compared with mNeueUmsaetze +
        /// mNeueAuszuege so the label is only rewritten when the sum changes. While the sum stays 0
        /// from the start, the item is left untouched.
        /// </summary>
        private static int mAnzUmsGesamt = 0;
        /// <summary>
        /// Last count from ZeigeAnzahlNeueUmsätze, read by ZeigeAnzahlKtoAuszug to build the
        /// Umsätze total.
        /// </summary>
        private static int mNeueUmsaetze = 0;
        /// <summary>
        /// Last count from ZeigeAnzahlKtoAuszug. In archive mode it is not refreshed and keeps its
        /// previous value, which is 0 if it was never set.
        /// </summary>
        private static int mNeueAuszuege = 0;
        public static void AktualisiereAnzeige()
        {
            ZeigeAnzahlNeueUmsätze();
            // Archive mode skips the order, statement, message and batch counts, so only the
            // unread Umsätze count is refreshed there.
            if (!User.Archiv)
            {
                ZeigeAnzahlAufträge();
                ZeigeAnzahlKtoAuszug();
                ZeigeAnzahlNachrichten();
                ZeigeAnzahlSammelAuftr();
            }
            // Runs after the counts in both modes.
            Global.MainWin.RefreshKonten(true);
        }
        public static void ZeigeAnzahlAufträge()
        {
            int nAnzAuftr;
            RecordSet rs = new RecordSet();
            //alle Aufträge - aber keine BKK-Aufträge
            nAnzAuftr = rs.SelectCount("SELECT COUNT(*) FROM Aufträge WHERE Typ = " + ((int)clsAuftrag.eAuftragsTyp.Auftrag).ToString(), User.Db);
            MibelixMenuItem menu = Global.MainWin.mainMenu.MenuItem(MibelixOption.mibelixPages.pgAuftrag);
            // If the menu item is null, all label changes are skipped, although the count query
            // has already run.
            if (menu != null)
            {
                if (nAnzAuftr > 0)
                {
                    menu.Text = "Aufträge (" + nAnzAuftr.ToString() + ")";
                    menu.Bold = true;
                }
                else
                {
                    menu.Text = "Aufträge";
                    menu.Bold = false;
                }
            }
        }
        public static void ZeigeAnzahlSammelAuftr()
        {
            int nAnzAuftrLast, nAnzAuftrEing, nAnzAuftrAll;
            RecordSet rs = new RecordSet();

            // Counts unresolved, non-recurring (Turnus 0), non-BKK batch orders with any of the
            // first four Kennung values. The second query does the same for the other four, and
            // the two counts are added for one label: 2 and 3 give "Sammelaufträge (5)".
            nAnzAuftrLast = rs.SelectCount("SELECT COUNT(*) FROM Sammelaufträge WHERE (Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKIPM') AND Status = " + ((int)clsAuftrag.eStatusArt.Unerledigt).ToString() +
                                                   " AND Turnus = 0 AND Typ <> " + ((int)clsAuftrag.eAuftragsTyp.BKK_Auftrag).ToString(), User.Db);
            nAnzAuftrEing = rs.SelectCount("SELECT COUNT(*) FROM Sammelaufträge WHERE (Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME' or Kennung = 'HKDMC') AND Status = " + ((int)clsAuftrag.eStatusArt.Unerledigt).ToString() +
                                                  " AND Turnus = 0 AND Typ <> " + ((int)clsAuftrag.eAuftragsTyp.BKK_Auftrag).ToString(), User.Db);

            nAnzAuftrAll = (nAnzAuftrLast + nAnzAuftrEing);
            MibelixMenuItem menu = Global.MainWin.mainMenu.MenuItem(MibelixOption.mibelixPages.pgSammelAuftr);
            if (menu != null)
            {
                if (nAnzAuftrAll > 0)
                {
                    menu.Text = "Sammelaufträge (" + nAnzAuftrAll.ToString() + ")";
                    menu.Bold = true;
                }
                else
                {
                    menu.Text = "Sammelaufträge";
                    menu.Bold = false;
                }
            }
        }
        /// <summary>
        /// Writes the stored total to the Umsätze top item; callers set mAnzUmsGesamt first.
        /// </summary>
        private static void ZeigeAnzahlUmsGesamt(MibelixMenuItem item)
        {
            if (mAnzUmsGesamt > 0)
            {
                item.Text = "Umsätze (" + mAnzUmsGesamt.ToString() + ")";
                item.Bold = true;
            }
            else
            {
                item.Text = "Umsätze";
                item.Bold = false;
            }
        }
        public static void ZeigeAnzahlKtoAuszug()
        {
            MibelixSubItem subItem;
            RecordSet rs = new RecordSet();

            // Counts statements whose Flags equal FromBank exactly, so a row with further bits set
            // is not counted.
            mNeueAuszuege = rs.SelectCount("SELECT COUNT(*) FROM Auszüge WHERE Flags = " + ((int)(clsAuszug.eFlag.FromBank)).ToString(), User.Db);
            MibelixMenuItem menu = Global.MainWin.mainMenu.MenuItem(MibelixOption.mibelixPages.pgUmsatz);
            if (menu != null)
            {
                // The Kontoauszüge entry sits under the Umsätze menu, and its label is updated
                // only when that submenu item exists.
                subItem = menu.SubMenuItem(MibelixOption.mibelixPages.pgAuszug);
                if (subItem != null)
                {
                    if (mNeueAuszuege > 0)
                    {
                        subItem.Text = "Kontoauszüge (" + mNeueAuszuege.ToString() + ")";
                        subItem.Bold = true;
                    }
                    else
                    {
                        subItem.Text = "Kontoauszüge";
                        subItem.Bold = false;
                    }
                }
                // Total of both counts, e.g. 3 unread Umsätze and 2 new statements give "Umsätze
                // (5)". The same check in ZeigeAnzahlNeueUmsätze keeps the total right whichever
                // method ran last.
                if (mAnzUmsGesamt != (mNeueUmsaetze + mNeueAuszuege))
                {
                    mAnzUmsGesamt = mNeueUmsaetze + mNeueAuszuege;
                    ZeigeAnzahlUmsGesamt(menu);
                }
            }
        }
        public static void ZeigeAnzahlNeueUmsätze()
        {
            MibelixSubItem subItem;
            RecordSet rs = new RecordSet();

            // Every row whose LeseStatus is not Gelesen counts as unread.
            mNeueUmsaetze = rs.SelectCount("SELECT COUNT(*) FROM Umsätze WHERE LeseStatus <> " + ((int)clsUmsatz.eAnzeigeStatus.Gelesen).ToString(), User.Db);
            MibelixMenuItem menu = Global.MainWin.mainMenu.MenuItem(MibelixOption.mibelixPages.pgUmsatz);
            if (menu != null)
            {
                subItem = menu.SubMenuItem(MibelixOption.mibelixPages.pgUmsLst);
                if (subItem != null)
                {
                    if (mNeueUmsaetze > 0)
                    {
                        subItem.Text = "Umsatzliste (" + mNeueUmsaetze.ToString() + ")";
                        subItem.Bold = true;
                    }
                    else
                    {
                        subItem.Text = "Umsatzliste";
                        subItem.Bold = false;
                    }
                }
                if (mAnzUmsGesamt != (mNeueUmsaetze + mNeueAuszuege))
                {
                    mAnzUmsGesamt = mNeueUmsaetze + mNeueAuszuege;
                    ZeigeAnzahlUmsGesamt(menu);
                }
            }
        }
        public static void ZeigeAnzahlNachrichten()
        {
            MibelixSubItem subItem, subMsg;
            int nAnzInfo, nAnzMsg;
            RecordSet rs = new RecordSet();
            // Unread messages come from the communication object rather than the database, while
            // bank infos are Daten rows of type BkMsg with Flag 0.
            nAnzMsg = Global.Comm.Infos.CountUnread;
            nAnzInfo = rs.SelectCount("SELECT COUNT(*) FROM Daten WHERE Typ = " + ((int)clsTexte.eTypText.BkMsg).ToString() + " AND Flag = 0", User.Db);
            MibelixMenuItem menu = Global.MainWin.mainMenu.MenuItem(MibelixOption.mibelixPages.pgMessages);
            if (menu != null)
            {
                subItem = menu.SubMenuItem(MibelixOption.mibelixPages.pgMessageBank);
                subMsg = menu.SubMenuItem(MibelixOption.mibelixPages.pgMessageInfo);
                if (subItem != null)
                {
                    if (nAnzInfo > 0)
                    {
                        subItem.Text = "Infos Ihres Instituts (" + nAnzInfo + ")";
                        subItem.Bold = true;
                    }
                    else
                    {
                        subItem.Text = "Infos Ihres Kreditinstituts";
                        subItem.Bold = false;
                    }
                }
                if (subMsg != null)
                {
                    if (nAnzMsg > 0)
                    {
                        subMsg.Text = "Mitteilungen von MIBELIX (" + nAnzMsg + ")";
                        subMsg.Bold = true;
                    }
                    else
                    {
                        subMsg.Text = "Mitteilungen von MIBELIX";
                        subMsg.Bold = false;
                    }
                }
                // The top item shows the sum of both counts and is bold if either is above zero,
                // e.g. 2 bank infos and 1 message give "Nachrichten (3)".
                if ((nAnzInfo > 0) | (nAnzMsg > 0))
                {
                    menu.Text = "Nachrichten (" + (nAnzInfo + nAnzMsg) + ")";
                    menu.Bold = true;
                }
                else
                {
                    menu.Text = "Nachrichten";
                    menu.Bold = false;
                }
            }
        }
    }
}
