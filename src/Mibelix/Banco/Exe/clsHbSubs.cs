/*
 * Helpers for the banking front end that build display texts for stored orders, drive the dialogs
 * for creating accounts, show institute messages and track the newest transactions. Account
 * creation flows through NeuesKontoNeueBank, which checks limits with CheckNeuesKonto, shows
 * frmKontoNeu, acts on its static Result and may chain into KontoAbfrageNeueKonten. That method
 * can in turn call NeuesKontoNeueBank again, so the two dialogs can alternate. Most members read
 * and update the shared User state (Konten, Db, LastUmsDatum, LastUmsId) and refresh
 * Global.CurrentPage and Global.MainWin after changes.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Update;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Mibelix.Banco.Exe
{
    public static class clsHbSubs
    {
        /// <summary>Zahlungen.Typ einer Rechnung.</summary>
        public enum TransTyp { Ra = 10 }
        /// <summary>
        /// Builds a one-line description of an order row, chosen by its Kennung. Transfer-like
        /// codes give "segment: amount an name auf Konto IBAN (purpose)", batch codes give the
        /// amount plus the Turnus value read as an order count, standing-order codes add a start
        /// date and rhythm, and query codes describe a date range. Unlisted codes return the plain
        /// segment text; any exception is shown in a message box and yields an empty string.
        /// </summary>
        public static string HbAuftragsText(RecordSet rs)
        {
            try
            {
                string result, s2;
                // Pieces are built up front for every row, so all listed columns are read even
                // when the chosen case does not use them.
                string sBetrag = MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")) + " " + rs.GetValue("Währung");
                string sName = rs.GetValue("Name");
                // Name and Vwz go through DbSplitWert with index 1, while the batch and HKKDM
                // cases use sName unsplit.
                string sAnEmportg = " an " + clsDb.DbSplitWert(sName, 1);
                string sKontoBank = " auf Konto " + clsSepa.FormatIBAN(rs.GetValue("EmpfKonto"));
                string sVwzZeile1 = " (" + clsDb.DbSplitWert(rs.GetValue("Vwz"), 1) + ")";
                string ds = rs.GetValue("AusfDatum");
                // The Turnus column is read once and reused per case: as a selector (DKBUM, HKWPK,
                // HKWSD), as an order count (batch codes) or as a rhythm (HKCDE/HKCDL/HKCDN).
                int ti = rs.GetLong("Turnus");
                string sKennung = rs.GetValue("Kennung");

                string sSegment = clsGVs.SegmentText(sKennung);
                // result starts as the segment text without the colon; cases that append with
                // result + keep that form, while cases using sSegment get "segment: ".
                result = sSegment;
                sSegment = sSegment + ": ";

                // Kennung comparisons are exact and case-sensitive, so any unlisted code falls
                // through to the default and keeps the bare segment text.
                switch (sKennung)
                {
                    case "DKBUM":
                        // 1 and 2 pick the first two texts; every other value, including 0, gives
                        // the third.
                        if (ti == 1)
                            result = "Spar-Umsätze abrufen";
                        else if (ti == 2)
                            result = "Kredit-Umsätze abrufen";
                        else
                            result = "Darlehens-Umsätze abrufen";
                        break;
                    case "DKKKU":
                        // An empty DatumVon means no range, an empty DatumBis means an open-ended
                        // range from DatumVon, otherwise both ends are shown.
                        if (rs.GetValue("DatumVon") == "")
                            result = "alle vorhandenen Kreditkarten-Umsätze holen";
                        else if (rs.GetValue("DatumBis") == "")
                            result = "Kreditkarten-Umsätze ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " holen";
                        else
                            result = "Kreditkarten-Umsätze vom " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " bis " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumBis")) + " holen";
                        break;
                    case "HKAUB":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKAUP":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKBME":
                        result = sSegment + sName + " " + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKBML":
                        result = sSegment + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKBSE":
                        // Starts from the segment text and inserts the execution date from
                        // AusfDatum after " am ".
                        result = result + " am " + MibelixProcs.ConvHbci2DateString(ds) + ": " + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKBSL":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKCCM":
                        result = sSegment + sName + " " + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKCCS":
                    case "HKIPZ":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKCDE":
                        // Example: ZeitEinheit "M" with Turnus 1 ends the text with "(ab
                        // <converted DatumVon> jeden Monat)".
                        s2 = " " + HbDATurnusText(rs.GetValue("ZeitEinheit"), ti) + ")";
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + " (ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + s2;
                        break;
                    case "HKCDL":
                        s2 = " " + HbDATurnusText(rs.GetValue("ZeitEinheit"), ti) + ")";
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + " (ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + s2;
                        break;
                    case "HKCDN":
                        s2 = " " + HbDATurnusText(rs.GetValue("ZeitEinheit"), ti) + ")";
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + " (ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + s2;
                        break;
                    case "HKCME":
                        result = sSegment + sName + " " + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKCML":
                        result = sSegment + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKCSA":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKCSE":
                        result = result + " am " + MibelixProcs.ConvHbci2DateString(ds) + ": " + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKCSL":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKCUM":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKDMC":
                        result = sSegment + sName + " " + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKDME":
                        result = sSegment + sName + " " + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKDML":
                        result = sSegment + sBetrag + " (" + ti.ToString() + " Aufträge)";
                        break;
                    case "HKDSA":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKDSC":
                        result = result + " am " + MibelixProcs.ConvHbci2DateString(ds) + ": " + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKDSE":
                        result = result + " am " + MibelixProcs.ConvHbci2DateString(ds) + ": " + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKDSL":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKEKA":
                        // A non-zero AusfTag is printed followed by "/" and the raw AusfDatum
                        // string, which is not passed through ConvHbci2DateString here.
                        if (rs.GetLong("AusfTag") != 0)
                            result = sSegment + rs.GetLong("AusfTag").ToString() + "/" + ds;
                        else
                            result = sSegment + "aktuellen Auszug";
                        break;
                    case "HKKAZ":
                        // Same three-way range logic as DKKKU, but appended to the segment text
                        // instead of replacing it.
                        if (rs.GetValue("DatumVon") == "")
                            result = "alle vorhandenen Kontoumsätze holen";
                        else if (rs.GetValue("DatumBis") == "")
                            result = result + " ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon"));
                        else
                            result = result + " vom " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumVon")) + " bis " + MibelixProcs.ConvHbci2DateString(rs.GetValue("DatumBis"));
                        break;
                    case "HKKDM":
                        result = sSegment + sName;
                        break;
                    case "HKPPD":
                        result = sSegment + sBetrag + " auf Handynummer " + rs.GetValue("EmpfKonto");
                        break;
                    case "HKUEB":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKUMB":
                        result = sSegment + sBetrag + sAnEmportg + sKontoBank + sVwzZeile1;
                        break;
                    case "HKWPK":
                        // Turnus 1 labels the Memo value as ISIN, any other value as WKN.
                        result = "Wertpapier-Kurs abfragen ";
                        if (ti == 1)
                            result = result + "ISIN ";
                        else
                            result = result + "WKN ";
                        result = result + rs.GetValue("Memo");
                        break;
                    case "HKWPO":
                        result = sSegment + sBetrag + " von " + sName;
                        break;
                    case "HKWPS":
                        result = sSegment + sBetrag + " " + sName;
                        break;
                    case "HKWSD":
                        if (ti == 1)
                            result = sSegment + "ISIN ";
                        else
                            result = sSegment + "WKN ";
                        result = result + rs.GetValue("Memo");
                        break;
                    case "HKZDF":
                    case "HKZDL":
                    case "DKZDF":
                    case "DKZDL":
                        // Appends the amount and the raw Turnus value; rs.GetLong is read again
                        // rather than reusing ti.
                        result = result + " mit Betrag " + sBetrag + " Anzahl Aufträge " + rs.GetLong("Turnus");
                        break;
                    default:
                        break;
                }
                return result;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "AuftragsText");
                return "";
            }
        }

        /// <summary>
        /// Turns a unit and interval into German rhythm text. Examples: ("M", 6) gives "jedes
        /// Halbjahr", ("M", 3) gives "jeden 3. Monat", ("W", 2) gives "jede 2. Woche"; any unit
        /// other than "M" or "W" gives an empty string.
        /// </summary>
        public static string HbDATurnusText(string sZeiteinheit, int Turnus)
        {
            string result = "";
            switch (sZeiteinheit)
            {
                case "M":
                    switch (Turnus)
                    {
                        case 1:
                            result = "jeden Monat";
                            break;
                        case 6:
                            result = "jedes Halbjahr";
                            break;
                        case 12:
                            result = "jedes Jahr";
                            break;
                        default:
                            result = "jeden " + Turnus.ToString() + ". Monat";
                            break;
                    }
                    break;
                case "W":
                    if (Turnus == 1)
                        result = "jede Woche";
                    else
                        result = "jede " + Turnus.ToString() + ". Woche";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// After the dialog confirms and asks for a query, queues one account query per online
        /// account with an empty Saldo and sends them together; otherwise it opens the new-account
        /// flow instead.
        /// </summary>
        public static void KontoAbfrageNeueKonten()
        {
            frmNeuesKontoAbruf f = new frmNeuesKontoAbruf();
            f.ShowDialog();
            if (f.Result)
            {
                if (f.Abruf)
                {
                    // The ID = 0 filter opens the table as an empty record set to which
                    // clsGVs.KontoAbfrage adds rows.
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    // id starts one above the largest existing ID and is passed by ref so each
                    // query call can move it on for the next row.
                    int id = clsDb.FindLastID("Aufträge") + 1;
                    for (int i = 0; i < User.Konten.Items.Count; i++)
                    {
                        KontoDaten k = User.Konten.Items[i];
                        if (k.IsOnlineKonto)
                        {
                            if (k.Saldo == "")
                            {
                                clsGVs.KontoAbfrage(rs, k.KontoID, ref id);
                            }
                        }
                    }
                    // All queued rows are written in a single Update, then sending starts once for
                    // the whole batch.
                    rs.Update();
                    rs.Close();
                    clsSend.HbDoSend(true, true, false);
                }
                else
                {
                    NeuesKontoNeueBank();
                }
            }
        }

        /// <summary>
        /// Runs the new-account dialog when CheckNeuesKonto allows it, then reacts to the static
        /// frmKontoNeu.Result. BankID 0 means no preselected bank, any other value is passed to the
        /// dialog.
        /// </summary>
        public static void NeuesKontoNeueBank(int BankID = 0)
        {
            // Switches to the account management page only when a page is shown and it is a
            // different page.
            if (Global.CurrentPage != null)
            {
                if (!(Global.CurrentPage is Mibelix.Banco.Exe.Pages.pageKontenverwaltung))
                {
                    clsPages.NavigateToPage(MibelixOption.mibelixPages.Kontenverwaltung);
                }
            }

            bool newAuftraege = false;
            RecordSet rsBanken = new RecordSet();
            // The count taken before the dialog is compared afterwards to tell whether an account
            // was actually added.
            int anzKonten = User.Konten.Items.Count;
            if (BankID == 0)
                rsBanken.Open("SELECT * FROM BankDaten", User.Db);
            else
                rsBanken.Open("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), User.Db);
            if (CheckNeuesKonto())
            {
                frmKontoNeu fKontoNeu = new frmKontoNeu();
                fKontoNeu.KontoTyp = mibelixKontoTyp.Offline;
                fKontoNeu.BankId = BankID;
                fKontoNeu.ShowDialog();
                clsPages.Refresh(MibelixOption.mibelixPages.Kontodetails);
                // Result is read from the type rather than the instance, so it reflects the last
                // dialog shown.
                switch (frmKontoNeu.Result)
                {
                    case frmKontoNeu.eResult.HbciEinr:
                        HbciEinrichten();
                        newAuftraege = true;
                        break;
                    case frmKontoNeu.eResult.KontoOnline:
                        // DDV accounts get a "Param" update, all other security modes a "Sync0"
                        // run, both for the bank of the active account.
                        if (User.Konten.ItemByID(User.AktivKontoId).SecModus == HbSecModus.DDV)
                            clsHbciAdmin.HbciAdmin("Param", User.Konten.ItemByID(User.AktivKontoId).BankID);
                        else
                            clsHbciAdmin.HbciAdmin("Sync0", User.Konten.ItemByID(User.AktivKontoId).BankID);
                        break;
                    case frmKontoNeu.eResult.Offline:
                        User.FillKonten();
                        Global.CurrentPage.Aktualisiere();
                        Global.MainWin.RefreshKonten(true);
                        break;
                    case frmKontoNeu.eResult.PayPal:
                        User.FillKonten();
                        Global.CurrentPage.Aktualisiere();
                        Global.MainWin.RefreshKonten(true);
                        newAuftraege = true;
                        break;
                    case frmKontoNeu.eResult.Ssc:
                        User.FillKonten();
                        Global.CurrentPage.Aktualisiere();
                        Global.MainWin.RefreshKonten(true);
                        newAuftraege = true;
                        break;
                    case frmKontoNeu.eResult.Ebics:
                        // Accounts are reloaded and marked for follow-up queries only when the
                        // EBICS setup call returns true.
                        if (clsEbics.EbicsAdmin(Mibelix.Banco.Send.EbicsAdm.InitEbics, 0))
                        {
                            User.FillKonten();
                            Global.CurrentPage.Aktualisiere();
                            Global.MainWin.RefreshKonten(true);
                            newAuftraege = true;
                        }
                        break;
                }
                // Only growth in the account count triggers the follow-up: DataChanged is set, and
                // when the chosen path set newAuftraege the balance query for new accounts runs.
                if (User.Konten.Items.Count > anzKonten)
                {
                    if (newAuftraege)
                    {
                        KontoAbfrageNeueKonten();
                    }
                    User.DataChanged = true;
                }
            }
        }

        /// <summary>
        /// Unlike NeuesKontoNeueBank this skips the limit check and refreshes only when the dialog
        /// ends with the Offline result.
        /// </summary>
        public static void NeuesOfflineKonto(mibelixKontoTyp KontoTyp)
        {
            frmKontoNeu f = new frmKontoNeu();
            f.KontoTyp = KontoTyp;
            f.ShowDialog();
            if (frmKontoNeu.Result != frmKontoNeu.eResult.Offline) return;
            User.FillKonten();
            Global.CurrentPage.Aktualisiere();
        }

        /// <summary>
        /// Demo data defers to the demo dialog. With account rights, creation is allowed below
        /// three accounts, or when either the unlimited-accounts or the further-accounts function
        /// is allowed; without rights the user is told and false is returned.
        /// </summary>
        private static bool CheckNeuesKonto()
        {
            if (User.IsDemoDaten)
            {
                return CheckNeuesKontoDemoDaten();
            }
            if (MibelixOption.Rechte.HasRightKonten())
            {
                if (User.Konten.Items.Count < 3)
                {
                    return true;
                }
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KeineAnzahlKontenBegrenzung, false))
                {
                    return true;
                }
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.WeitereKonten, true))
                    return true;
            }
            else
            {
                MibelixOption.MsgBox("Sie besitzen nicht die nötigen Rechte, um neue Konten einzurichten");
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the user confirms and chooses to keep the demo data; choosing
        /// otherwise calls User.Change and still returns false.
        /// </summary>
        private static bool CheckNeuesKontoDemoDaten()
        {
            frmDemoNeuesKonto f = new frmDemoNeuesKonto();
            f.Owner = Global.MainWin;
            f.ShowDialog();
            if (f.Result)
            {
                if (f.DemoDaten)
                    return true;
                else
                    User.Change(Global.MainWin.ribbon);
            }
            return false;
        }


        /// <summary>
        /// Only when the KIM_Meldungen flag is set, opens frmKIM on the KIM rows with Flag 0, and
        /// only if at least one exists; errors are shown in a message box.
        /// </summary>
        public static void CheckNewKIM()
        {
            try
            {
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.KIM_Meldungen))
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixOption.mibelixDatenTyp.KIM).ToString() + " AND Flag = 0", User.Db);
                    if (rs.State() == 1)
                    {
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            frmKIM f = new frmKIM(rs);
                            f.ShowDialog();
                        }
                        rs.Close();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "CheckNewKIM");
            }
        }

        /// <summary>
        /// Zeiuge letzte Meldung.
        /// </summary>
        public static void zeigeKIM()
        {
            try
            {
                // Unlike CheckNewKIM this reads every KIM row regardless of Flag, newest Datum
                // first, and refreshes the message count after the dialog.
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixOption.mibelixDatenTyp.KIM).ToString() + " ORDER BY Datum DESC", User.Db);
                if (rs.State() == 1)
                {
                    rs.MoveFirst();
                    if (rs.EOF)
                        MibelixOption.MsgBox("Es sind keine Meldungen eines Instituts vorhanden!");
                    else
                    {
                        frmKIM f = new frmKIM(rs);
                        f.ShowDialog();
                        clsAnzeige.ZeigeAnzahlNachrichten();
                    }
                    rs.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "zeigeKIM");
            }
        }

        /// <summary>
        /// Returns true with LastDatum set to 90 days before User.LastUmsDatum, converted by
        /// ConvDate2Hbci, unless the AchtFristAbschalten function is allowed or UserId is 999; in
        /// those cases LastDatum stays empty and false is returned.
        /// </summary>
        public static bool UmsDoHide(out string LastDatum)
        {
            LastDatum = "";
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AchtFristAbschalten, false))
            {
                if (!(User.UserId == 999))
                {
                    // A LastUmsDatum with a year below 2000 is treated as unset and replaced, and
                    // stored, with the newest booking date.
                    if (User.LastUmsDatum.Year < 2000)
                        User.LastUmsDatum = GetMaxUmsDatum();
                    DateTime hideDatum = User.LastUmsDatum.AddDays(-90);
                    LastDatum = MibelixProcs.ConvDate2Hbci(hideDatum);
                    return true;
                }
            }
            return false;
        }

        public static DateTime GetMaxUmsDatum()
        {
            RecordSet rs = new RecordSet();
            // GetMax returns a number whose text must have exactly eight characters to be
            // converted; any other length falls back to 30 days before today.
            string maxDatum = rs.GetMax("Buchungsdatum", "Umsätze", User.Db).ToString();
            if (maxDatum.Length == 8)
                return MibelixProcs.ConvHbci2Date(maxDatum);
            else
                return DateTime.Today.AddDays(-30);
        }

        public static int GetMaxUmsID()
        {
            RecordSet rs = new RecordSet();
            int max = rs.GetMax("ID", "UmsWithoutAdd", User.Db);
            return max;
        }

        public static bool HasNewUms()
        {
            int max = GetMaxUmsID();
            // The non-short-circuit OR reports new transactions when the maximum is 0 or differs
            // from the stored value, and stores the new maximum. A second call with unchanged data
            // therefore returns false, unless the maximum is 0, which always reports true.
            if (max == 0 | max != User.LastUmsId)
            {
                User.LastUmsId = max;
                return true;
            }
            return false;
        }

        private static void HbciEinrichten()
        {
            Hbci.Einr.MibelixHbciEinr mibelixHbciEinr = new Mibelix.Banco.Hbci.Einr.MibelixHbciEinr();
            bool _done = mibelixHbciEinr.Start(User.Db, Global.MainWin);
            if (_done)
            {
                User.FillKonten();
                // After setup, if accounts exist but none is active (ID below 1), the first
                // account becomes active.
                if (User.Konten.Count > 0 && User.Konten.AktivKontoID < 1)
                {
                    User.SetzeAktivesKonto(User.Konten.Items[0]);
                }
                if (Global.CurrentPage != null)
                {
                    // The overview page is deliberately not refreshed here; every other current
                    // page is.
                    if (Global.CurrentPage is Mibelix.Banco.Exe.Pages.pageUebersicht)
                    {
                    }
                    else
                    {
                        Global.CurrentPage.Aktualisiere();
                    }
                }
                clsAnzeige.AktualisiereAnzeige();
                Global.MainWin.RefreshKonten(true);
            }
        }

        /// <summary>
        /// Wenn keine Konten vorhanden sind, gibt es die Möglichkeit ein Konto einzurichten
        /// </summary>
        /// <returns>wenn Auswahl getroffen wurde</returns>
        public static bool CheckKeinKonto()
        {
            // Offers the new-account flow only for real, non-archive data with zero accounts, and
            // returns true whenever that flow was started.
            if (!User.IsDemoDaten && !User.Archiv)
            {
                if (User.Konten.Items.Count == 0)
                {
                    NeuesKontoNeueBank();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// setzt MibelixComboBox von Kontostammdaten nach KontoID
        /// </summary>
        public static void SetzeCboKontoById(Mibelix.Banco.Controls.MibelixComboBox cboKonto, int KontoID)
        {
            // Items that are not KontoDaten are skipped; the first match is selected, and no match
            // leaves the current selection unchanged.
            for (int i = 0; i < cboKonto.Items.Count; i++)
            {
                KontoDaten k = cboKonto.Items[i] as KontoDaten;
                if (k != null)
                {
                    if (KontoID == k.KontoID)
                    {
                        cboKonto.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

    }
}
