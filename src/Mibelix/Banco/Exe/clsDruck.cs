/*
 * These helpers build print documents for the pages and show them in a preview: the print dialog,
 * header and footer rows, and tables of transactions and orders. A job calls PrintInit for a fresh
 * Print and PrintDirector, draws the header and footer, fills tables made by PrintCreateTable,
 * adds them to blocks and ends with ShowPreview. A header has six slots: title, account name,
 * date, IBAN or number, BIC and owner. Jobs that start from a grid take row IDs from Zeilen,
 * either the marked rows or all rows, and reload each record by ID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Gemeinsame Druckfunktionen der Seiten: Druckdialog (frmDruckBereich), Kopf- und Fußzeilen
    /// (je 6 Texte: oben links/mitte/rechts, darunter links/mitte/rechts), Tabellen und die Ausdrucke von
    /// Umsätzen und Aufträgen. Die Grids liefern in SelectedRows/GetRowData die IDs der Zeilen.
    /// </summary>
    public static class clsDruck
    {
        /// <summary>
        /// Counter shared by all print jobs. Each new table takes the next number, so numbers keep
        /// rising for the whole session and are not reset per job.
        /// </summary>
        private static int mTabelle;

        #region Dialog, Kopf und Fuß
        public static DruckOptionen WähleDruckBereich()
        {
            // Overload for callers that only ask for orientation and range.
            return WähleDruckBereich(DruckModus.AusrichtungUndBereich);
        }

        public static DruckOptionen WähleDruckBereich(int BereichNummer)
        {
            // Opening the dialog with a range number always uses transaction mode with marking
            // allowed.
            return Dialog(DruckModus.Umsaetze, true, BereichNummer);
        }

        public static DruckOptionen WähleDruckBereich(DruckModus Modus, bool bMarkiert = true)
        {
            return Dialog(Modus, bMarkiert, -1);
        }

        /// <summary>
        /// Shows the dialog modally, owned by the main window, and returns the Options it holds
        /// after closing; callers read orientation and range from them.
        /// </summary>
        private static DruckOptionen Dialog(DruckModus Modus, bool bMarkiert, int BereichNummer)
        {
            var f = new frmDruckBereich(Modus, bMarkiert, BereichNummer);
            f.Owner = Global.MainWin;
            f.ShowDialog();
            return f.Options;
        }

        private static string Heute()
        {
            return DateTime.Today.ToString("dd.MM.yyyy");
        }

        private static string[] Konto(int KontoID, string Titel)
        {
            // A KontoID of 0 or below means the active account. If no account is found, the header
            // keeps only the title and today's date.
            KontoDaten k = User.Konten.ItemByID(KontoID > 0 ? KontoID : User.AktivKontoId);
            if (k == null) return new[] { Titel, "", Heute(), "", "", "" };
            // Slot 3 prefers the IBAN. For example, an account with an empty IBAN and number 123
            // shows "Konto 123".
            return new[] { Titel, k.KontoName, Heute(), k.IBAN != "" ? "IBAN " + k.IBAN : "Konto " + k.KontoNummer, k.BIC, k.Inhaber };
        }

        public static string[] GetHeader()
        {
            // When all accounts are shown, the header names no single account.
            if (User.AlleKonten) return GetHeaderAlleKonten("");
            return Konto(User.AktivKontoId, "");
        }

        public static string[] GetHeaderNurTitel(string Titel)
        {
            return new[] { Titel, "", Heute(), "", "", "" };
        }

        public static string[] GetHeaderAlleKonten(string Titel)
        {
            return new[] { Titel, "Alle Konten", Heute(), "", "", "" };
        }

        /// <summary>Kopf der Umsatzliste mit dem Zeitraum der Anzeige.</summary>
        public static string[] GetHeaderUms(string Bereich)
        {
            // GetHeader builds a new array on every call, so overwriting slot 4, normally the BIC,
            // with the period does not touch other headers.
            string[] h = GetHeader();
            h[4] = "Zeitraum: " + Bereich;
            return h;
        }

        public static string[] GetFooter()
        {
            // The footer has five slots. Slot 2 carries the print date and time as "gedruckt am
            // dd.MM.yyyy HH:mm"; PrintFooter may replace slots 0 and 3.
            return new[] { Global.ProgrammName, "", "gedruckt am " + Heute() + " " + DateTime.Now.ToString("HH:mm"), "", "" };
        }
        #endregion

        #region Bausteine
        public static void PrintInit(out Print.Print pr, out PrintDirector pd)
        {
            pr = new Print.Print();
            pd = new PrintDirector();
            pd.DocumentName = Global.ProgrammName;
            // Landscape starts from the global option. Every job below except DruckKontoStand then
            // overwrites it with the orientation chosen in the dialog.
            pd.Landscape = MibelixOption.Flag.DruckQuerformat;
        }

        public static void PrintHeader(PrintDirector pd, string s1, string s2, string s3, string s4)
        {
            // Today's date always goes into slot 2, and slot 5 stays empty.
            string[] h = { s1, s2, Heute(), s3, s4, "" };
            pd.DefaultHeader.DrawHeader(ref h, null);
        }

        public static void PrintHeaderKonto(PrintDirector pd, string Titel, int KontoID)
        {
            string[] h = Konto(KontoID, Titel);
            pd.DefaultHeader.DrawHeader(ref h, null);
        }

        public static void PrintFooter(PrintDirector pd, string s1, string s2)
        {
            string[] f = GetFooter();
            // A null or empty s1 keeps the program name. s2 goes into slot 3, with null becoming
            // an empty string.
            if (!string.IsNullOrEmpty(s1)) f[0] = s1;
            f[3] = s2 ?? "";
            pd.DefaultFooter.DrawFooter(ref f, null);
        }

        public static Table PrintCreateTable(PrintDirector pd)
        {
            // The pre-increment means the first table of the session gets number 1.
            Table tb = pd.CreateTable(++mTabelle);
            tb.AutoRowHeight = true;
            return tb;
        }

        /// <summary>Zwei Spalten Bezeichnung/Wert ohne Kopfzeile.</summary>
        public static void TableAdd2Columns(Table tb, bool bQuerformat)
        {
            tb.Header = false;
            // Column widths depend on orientation: 500 and 1600 in landscape, 400 and 1100 in
            // portrait.
            tb.Columns.Add("Bez", "", bQuerformat ? 500 : 400, eHorizontalAlignment.Left);
            tb.Columns.Add("Wert", "", bQuerformat ? 1600 : 1100, eHorizontalAlignment.Left);
        }

        public static void TableAddRow(Table tb, string Bezeichnung, string Wert, bool bMehrzeilig = false)
        {
            TableRow row = tb.Rows.Add();
            row.Cells[0].Text = Bezeichnung;
            row.Cells[1].Text = Wert ?? "";
            // PrintCreateTable already turns AutoRowHeight on, so this line matters only for
            // tables created some other way.
            if (bMehrzeilig) tb.AutoRowHeight = true;
        }

        private static List<int> Zeilen(MibelixGridBase grd, DruckOptionen opt)
        {
            // With the Markierung range only the marked rows are printed. Any other range, or null
            // options, prints all rows in grid order, taking each row's ID from GetRowData.
            if (opt != null && opt.Bereich == DruckBereich.Markierung) return grd.SelectedRows;
            var l = new List<int>();
            for (int i = 0; i < grd.Rows; i++) l.Add(grd.GetRowData(i));
            return l;
        }

        private static string Text(string s)
        {
            // Tabs separate sub-lines in stored text; here they become spaces so the value prints
            // on one line. Null becomes an empty string.
            return (s ?? "").Replace('\t', ' ').Trim();
        }
        #endregion

        #region Umsätze
        /// <summary>Kontostand des Kontos am Tag Von (HBCI-Datum): Saldo nach der letzten Buchung bis dahin.</summary>
        public static void DruckKontoStand(int KontoID, string Von)
        {
            KontoDaten k = User.Konten.ItemByID(KontoID);
            if (k == null) return;
            // An empty or null Von means today.
            if (string.IsNullOrEmpty(Von)) Von = MibelixProcs.TodayHbci();
            string saldo = k.Saldo;
            // Rows come in booking order, with ID breaking ties within a day. If the account has
            // no bookings, its current Saldo is printed unchanged.
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = @p0 ORDER BY Buchungsdatum, ID", User.Db, KontoID))
            {
                rs.MoveFirst();
                bool gefunden = false;
                while (!rs.EOF)
                {
                    // Dates are compared as ordinal strings, so HBCI dates must sort like dates.
                    // Example: bookings on day 1 (SaldoNach 100) and day 10 (SaldoNach 80). With
                    // Von on day 5 the result is 100, and the scan goes on but changes nothing
                    // after that. With Von before day 1 the first booking's SaldoVor is used and
                    // the loop stops.
                    if (string.CompareOrdinal(rs.GetValue("Buchungsdatum"), Von) <= 0)
                    {
                        saldo = rs.GetValue("SaldoNach");
                        gefunden = true;
                    }
                    else if (!gefunden)
                    {
                        saldo = rs.GetValue("SaldoVor");
                        break;
                    }
                    rs.MoveNext();
                }
            }
            // The balance is worked out before the document is built. This job keeps the global
            // landscape setting.
            PrintInit(out Print.Print pr, out PrintDirector pd);
            PrintHeaderKonto(pd, "Kontostand", KontoID);
            PrintFooter(pd, "", "");
            Table tb = PrintCreateTable(pd);
            TableAdd2Columns(tb, pd.Landscape);
            TableAddRow(tb, "Kontostand am", MibelixProcs.ConvHbci2DateString(Von));
            TableAddRow(tb, "Saldo", MibelixProcs.FormatBetragOut(saldo) + " " + k.KontoWährung);
            Block bl = pd.NewBlock("Kontostand", "1");
            bl.AddTable(tb);
            pr.ShowPreview(pd);
        }

        private static void UmsDetails(PrintDirector pd, RecordSet rs, int n)
        {
            Table tb = PrintCreateTable(pd);
            TableAdd2Columns(tb, pd.Landscape);
            TableAddRow(tb, "Buchungsdatum", MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum")));
            TableAddRow(tb, "Wertstellung", MibelixProcs.ConvHbci2DateString(rs.GetValue("Wertstellungsdatum")));
            TableAddRow(tb, "Name", Text(rs.GetValue("Name")));
            TableAddRow(tb, "Konto", rs.GetValue("KontoNummer") + " / " + rs.GetValue("BLZ_Konto"));
            TableAddRow(tb, "Betrag", MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")) + " " + rs.GetValue("Währung"));
            // Tabs in Vwz become line breaks so each purpose line prints on its own line, and the
            // row is marked multi-line.
            TableAddRow(tb, "Verwendungszweck", rs.GetValue("Vwz").Replace('\t', '\n'), true);
            TableAddRow(tb, "Buchungstext", rs.GetValue("Buchungstext"));
            // The category and note rows appear only when they are set.
            if (rs.GetLong("Kategorie") > 0) TableAddRow(tb, "Kategorie", User.Kategorien.NameByID(rs.GetLong("Kategorie")));
            if (rs.GetValue("Notiz") != "") TableAddRow(tb, "Notiz", rs.GetValue("Notiz"), true);
            // Each transaction gets its own block, named by its running number n, with a spacer
            // after its table.
            Block bl = pd.NewBlock("Umsatz", n.ToString());
            bl.StartRegion();
            bl.AddTable(tb);
            bl.AddSpacer(1);
            bl.EndRegion();
        }

        /// <summary>Details des aktuellen Umsatzes von rs.</summary>
        public static void PrintUmsDetails(RecordSet rs, DruckOptionen opt)
        {
            PrintInit(out Print.Print pr, out PrintDirector pd);
            pd.Landscape = opt.Querformat;
            PrintHeaderKonto(pd, "Umsatzdetails", rs.GetLong("KontoID"));
            PrintFooter(pd, "", "");
            UmsDetails(pd, rs, 1);
            pr.ShowPreview(pd);
        }

        /// <summary>Details der (markierten) Umsätze des Grids.</summary>
        public static void PrintUmsDetails(MibelixGridBase grd, DruckOptionen opt)
        {
            PrintInit(out Print.Print pr, out PrintDirector pd);
            pd.Landscape = opt.Querformat;
            // The header always shows the active account, even when the grid rows belong to other
            // accounts.
            PrintHeaderKonto(pd, "Umsatzdetails", User.AktivKontoId);
            PrintFooter(pd, "", "");
            int n = 0;
            // IDs whose record no longer exists are skipped without using up a number, so the
            // blocks stay numbered 1, 2, 3 in order.
            foreach (int id in Zeilen(grd, opt))
                using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = @p0", User.Db, id))
                    if (!rs.EOF) UmsDetails(pd, rs, ++n);
            pr.ShowPreview(pd);
        }

        /// <summary>Umsatzliste mit mehrzeiligem Verwendungszweck (Kontoauszug: mit Wertstellung und Saldo).</summary>
        private static void UmsTabelle(MibelixGridBase grd, DruckOptionen opt, bool bAuszug)
        {
            PrintInit(out Print.Print pr, out PrintDirector pd);
            pd.Landscape = opt.Querformat;
            PrintHeaderKonto(pd, bAuszug ? "Kontoauszug" : "Umsätze", User.AktivKontoId);
            PrintFooter(pd, "", "");
            Table tb = PrintCreateTable(pd);
            // The statement adds value date and balance columns and narrows Vorgang. Its widths
            // add up to 250+250+700+300+300 = 1800, against 250+950+300 = 1500 for the plain list.
            tb.Columns.Add("Datum", "Buchung", 250, eHorizontalAlignment.Left);
            if (bAuszug) tb.Columns.Add("Wert", "Wert", 250, eHorizontalAlignment.Left);
            tb.Columns.Add("Vorgang", "Vorgang", bAuszug ? 700 : 950, eHorizontalAlignment.Left);
            tb.Columns.Add("Betrag", "Betrag", 300, eHorizontalAlignment.Right);
            if (bAuszug) tb.Columns.Add("Saldo", "Saldo", 300, eHorizontalAlignment.Right);
            foreach (int id in Zeilen(grd, opt))
                using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = @p0", User.Db, id))
                {
                    if (rs.EOF) continue;
                    TableRow row = tb.Rows.Add();
                    // c tracks the next cell because the optional columns shift positions. For
                    // example, Vorgang is cell 1 in the list and cell 2 in the statement.
                    int c = 0;
                    row.Cells[c++].Text = MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum"));
                    if (bAuszug) row.Cells[c++].Text = MibelixProcs.ConvHbci2DateString(rs.GetValue("Wertstellungsdatum"));
                    // The Vorgang cell holds the name on its first line, followed by each purpose
                    // line.
                    row.Cells[c++].Text = Text(rs.GetValue("Name")) + "\n" + rs.GetValue("Vwz").Replace('\t', '\n').Trim();
                    row.Cells[c++].Text = MibelixProcs.FormatBetragOut(rs.GetValue("Betrag"));
                    // The balance printed is the stored SaldoNach of each booking and is not
                    // recomputed from the rows shown.
                    if (bAuszug) row.Cells[c].Text = MibelixProcs.FormatBetragOut(rs.GetValue("SaldoNach"));
                }
            Block bl = pd.NewBlock("Umsätze", "1");
            bl.AddTable(tb);
            pr.ShowPreview(pd);
        }

        public static void PrintUmsList(MibelixGridBase grd, DruckOptionen opt)
        {
            UmsTabelle(grd, opt, false);
        }

        public static void PrintUmsKontoAuszug(MibelixGridBase grd, DruckOptionen opt)
        {
            UmsTabelle(grd, opt, true);
        }
        #endregion

        #region Aufträge
        private static void Auftrag(PrintDirector pd, RecordSet rs, int n, bool bBeleg)
        {
            Table tb = PrintCreateTable(pd);
            TableAdd2Columns(tb, pd.Landscape);
            KontoDaten k = User.Konten.ItemByID(rs.GetLong("KontoID"));
            // A receipt starts with the ordering party's owner and IBAN, or the account number if
            // there is no IBAN, but only when the account is found.
            if (bBeleg && k != null) TableAddRow(tb, "Auftraggeber", k.Inhaber + " / " + (k.IBAN != "" ? k.IBAN : k.KontoNummer));
            TableAddRow(tb, "Auftrag", rs.GetValue("Kennung"));
            TableAddRow(tb, "Erstellt am", MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")) + " " + rs.GetValue("Zeit"));
            // Each optional row is printed only when its field is non-empty.
            if (rs.GetValue("AusfDatum") != "") TableAddRow(tb, "Ausführung", MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum")));
            if (rs.GetValue("Name") != "") TableAddRow(tb, "Empfänger", Text(rs.GetValue("Name")));
            if (rs.GetValue("EmpfKonto") != "") TableAddRow(tb, "Konto", rs.GetValue("EmpfKonto") + " / " + rs.GetValue("EmpfBLZ"));
            // For orders the currency comes before the stored amount text, which is printed
            // without FormatBetragOut.
            if (rs.GetValue("Betrag") != "") TableAddRow(tb, "Betrag", rs.GetValue("Währung") + " " + rs.GetValue("Betrag"));
            if (rs.GetValue("Vwz") != "") TableAddRow(tb, "Verwendungszweck", rs.GetValue("Vwz").Replace('\t', '\n'), true);
            if (rs.GetValue("MandatsRef") != "") TableAddRow(tb, "Mandatsreferenz", Text(rs.GetValue("MandatsRef")));
            if (rs.GetValue("ErrText") != "") TableAddRow(tb, "Status", rs.GetValue("ErrText"), true);
            Block bl = pd.NewBlock(bBeleg ? "Beleg" : "Auftrag", n.ToString());
            // Receipts get the heading "Zahlungsbeleg"; other orders get "Auftrag n".
            bl.AddHeader(1, bBeleg ? "Zahlungsbeleg" : "Auftrag " + n, "");
            bl.StartRegion();
            bl.AddTable(tb);
            bl.AddSpacer(1);
            bl.EndRegion();
        }

        private static void Auftraege(List<int> IDs, string Titel, bool bBeleg, bool bQuerformat)
        {
            PrintInit(out Print.Print pr, out PrintDirector pd);
            pd.Landscape = bQuerformat;
            PrintHeaderKonto(pd, Titel, User.AktivKontoId);
            PrintFooter(pd, "", "");
            int n = 0;
            foreach (int id in IDs)
                using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = @p0", User.Db, id))
                    if (!rs.EOF) Auftrag(pd, rs, ++n, bBeleg);
            // The preview opens only if at least one order record was found.
            if (n > 0) pr.ShowPreview(pd);
        }

        /// <summary>Details der (markierten) Aufträge der Auftragsliste.</summary>
        public static void PrintAuftragDetails(RecordSet rs, MibelixGridBase grd, bool bAlteAuftraege, DruckOptionen opt)
        {
            // The title depends on whether sent or open orders are listed, and the orientation
            // comes from the dialog.
            Auftraege(Zeilen(grd, opt), bAlteAuftraege ? "Gesendete Aufträge" : "Offene Aufträge", false, opt.Querformat);
        }

        /// <summary>Zahlungsbelege der markierten Aufträge.</summary>
        public static void PrintZahlungsbelegSel(MibelixGridBase grd)
        {
            // Receipts need marked rows. Without any, the user is told and nothing prints;
            // receipts always print in portrait.
            if (grd.SelectedRows.Count == 0)
            {
                MibelixOption.MsgBox("Bitte markieren Sie die Aufträge, für die ein Beleg gedruckt werden soll.");
                return;
            }
            Auftraege(grd.SelectedRows, "Zahlungsbelege", true, false);
        }

        /// <summary>Zahlungsbelege der heute gesendeten Aufträge; nach dem Senden (bNachSenden) erst mit Rückfrage.</summary>
        public static void DruckAnfrageBeleg(bool bNachSenden)
        {
            var ids = new List<int>();
            // Collects today's orders of Typ 1 in ID order. Only orders with a non-empty amount
            // become receipts.
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 1 AND Datum = @p0 ORDER BY ID", User.Db, MibelixProcs.TodayHbci()))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetValue("Betrag") != "") ids.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            if (ids.Count == 0)
            {
                // After sending, an empty result stays silent; when called directly, the user is
                // told that no payment orders were sent today.
                if (!bNachSenden) MibelixOption.MsgBox("Heute wurden keine Zahlungsaufträge gesendet.");
                return;
            }
            // After sending, the user is asked first, and any answer other than Yes cancels the
            // printing.
            if (bNachSenden && MibelixOption.MsgBox("Sollen Belege für die gesendeten Zahlungsaufträge gedruckt werden?", "Belege", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            Auftraege(ids, "Zahlungsbelege", true, false);
        }
        #endregion
    }
}
