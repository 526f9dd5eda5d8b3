/*
 * Moves imported data from the shared Global lists into the database Global.gDB, for the account
 * Global.gKontoID. The lists hold transactions, payment orders, payees, categories, open items and
 * depot lines. Most Write methods walk their list and append rows with RecordSet.AddNew/Update,
 * taking IDs from Global.GetMax, and then report a count or a message through Global.gsInfo or
 * Global.gsLog. Payees are resolved through EmpfID, which the payee, MultiPay and open-item
 * writers share. Category IDs come from Global.GetKatID, with Global.gKatParser created first when
 * missing. Only WriteZahlungenToDB wraps its rows in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Schreibt die eingelesenen Listen von Global in die Datenbank Global.gDB
    /// </summary>
    public static class WriteToDB
    {
        /// <summary>
        /// Umsätze über den Parser (Saldenprüfung, Buchungs-IDs, Regeln, Dubletten) in das Konto gKontoID
        /// </summary>
        public static bool WriteUmsToDB()
        {
            // An empty or missing transaction list returns false before any account lookup or
            // database write, so nothing is logged either.
            if (Global.gUms == null || Global.gUms.Count == 0) return false;
            // Konto automatisch: das Konto mit der Kontonummer bzw. IBAN der Datei (MT940, CAMT)
            if (Global.gbAutoKonto)
            {
                // The account of the first transaction stands for the whole file; the IBAN is
                // preferred, the account number is used only when the IBAN is empty, and null
                // becomes an empty string.
                var k = Global.gUms[0].Konto;
                string sNr = (string.IsNullOrEmpty(k.IBAN) ? k.Nummer : k.IBAN) ?? "";
                var rs = new RecordSet("SELECT ID, KontoNummer, IBAN FROM Konten", Global.gDB);
                // Every Konten row is checked and each match overwrites gKontoID, so with several
                // matches the last row read wins; with no match, or an empty sNr, gKontoID keeps
                // its previous value. Account numbers compare without leading zeros (0012345 and
                // 12345 both become 12345 and match), while IBANs must be exactly equal.
                for (; !rs.EOF; rs.MoveNext())
                    if (sNr != "" && (rs.GetValue("IBAN") == sNr || rs.GetValue("KontoNummer").TrimStart('0') == sNr.TrimStart('0'))) Global.gKontoID = rs.GetLong("ID");
                rs.Close();
            }
            bool bRet = MibelixWriteToDB.WriteToDatabase(Global.gKontoID, Global.gUms, Global.gDB, Callback, Global.gbRegelAbgleich, true);
            // The log line is written on success and failure alike, e.g. 12 transactions for
            // account 3 that fail give "12 Umsätze in Konto 3 nicht übernommen".
            Global.gsLog += Global.gUms.Count + " Umsätze in Konto " + Global.gKontoID + (bRet ? " übernommen" : " nicht übernommen") + Environment.NewLine;
            return bRet;
        }

        /// <summary>
        /// QIF-Kategorien (L-Zeilen) der Umsätze anlegen bzw. zuordnen
        /// </summary>
        public static void CheckQIFKats()
        {
            // Without a transaction list nothing is opened; an empty list still opens and closes
            // the category recordset.
            if (Global.gUms == null) return;
            if (Global.gKatParser == null) Global.gKatParser = new MibelixKategorie();
            // Global.grsKat is a shared recordset over all categories, opened before the GetKatID
            // calls and closed after them.
            Global.grsKat = new RecordSet("Select * from Kategorien", Global.gDB);
            // Only transactions that carry a QIF category text and have no category ID yet (0) are
            // resolved; the amount is passed to GetKatID along with the text.
            foreach (MibelixUmsatz u in Global.gUms.Where(u => !string.IsNullOrEmpty(u.KategorieString) && u.Kategorie == 0))
                u.Kategorie = Global.GetKatID(u.KategorieString, u.Betrag.Wert);
            Global.grsKat.Close();
        }

        /// <summary>
        /// Status is ignored; only the percentage and the text reach the form, and only while
        /// Global.FensterOffen reports the window as open.
        /// </summary>
        private static void Callback(int Status, double pcnt, string Text)
        {
            if (Global.FensterOffen()) Anzeigen(pcnt, Text);
        }

        private static void Anzeigen(double pcnt, string Text)
        {
            Global.gfrmImport.SetProgress(pcnt, Text);
        }

        #region Zahlungen
        /// <summary>
        /// Zahlungen als Einzelaufträge (Aufträge) oder als ein Sammelauftrag (Sammelaufträge/SammelEinzel)
        /// </summary>
        public static bool WriteZahlungenToDB()
        {
            // The orders of all lists in gAuftraege are flattened into one list; when there are
            // none, false is returned and no transaction is started.
            List<MibelixAuftrag> l = Auftraege();
            if (l.Count == 0) return false;
            var o = Global.gOptions;
            // Execution date of the collective order and fallback date for single orders: today in
            // HBCI form when Sofort is set, otherwise the chosen option date formatted as
            // yyyyMMdd.
            string sDatum = o.Sofort ? MibelixProcs.TodayHbci() : o.Date.ToString("yyyyMMdd");
            // A configured KennLas wins; otherwise the code is HKCCM for a collective order and
            // HKCCS for single orders.
            string sKennung = o.KennLas != "" ? o.KennLas : (o.Sammel ? "HKCCM" : "HKCCS");
            int iStatus = o.AlsGesendet ? 4 : 0;
            // All rows, including the collective header, are written inside one transaction. Any
            // exception rolls all of them back, appends the message to gsLog and returns false
            // without setting gsInfo.
            Global.gDB.BeginTrans();
            try
            {
                if (o.Sammel)
                {
                    // The recordset is opened on ID = 0 only so that new rows can be appended; the
                    // other tables below are opened the same way.
                    var rsS = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Global.gDB);
                    // The collective ID is fetched once and stored both in the header and, as
                    // SammelID, in each single row, which ties the rows to their header.
                    int iSammel = Global.GetMax("ID", "Sammelaufträge", true);
                    rsS.AddNew();
                    rsS.SetLong("ID", iSammel);
                    rsS.SetLong("KontoID", Global.gKontoID);
                    rsS.SetValue("Name", o.SammelName);
                    rsS.SetValue("Kennung", sKennung);
                    rsS.SetLong("Status", iStatus);
                    // The total is the sum of each amount string converted by BetragWert,
                    // formatted back with Betrag2String; Anzahl is the number of orders.
                    rsS.SetValue("Betrag", MibelixProcs.Betrag2String(l.Sum(a => MibelixProcs.BetragWert(a.Betrag.Wert))));
                    rsS.SetLong("Anzahl", l.Count);
                    rsS.SetValue("Währung", "EUR");
                    rsS.SetValue("AusfDatum", sDatum);
                    rsS.SetValue("Datum", MibelixProcs.TodayHbci());
                    rsS.SetValue("Signatur", Global.gSignatur);
                    rsS.Update();
                    var rs = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", Global.gDB);
                    foreach (MibelixAuftrag a in l)
                    {
                        rs.AddNew();
                        // GetMax is called again for each row after the previous Update, so every
                        // row takes a fresh value.
                        rs.SetLong("ID", Global.GetMax("ID", "SammelEinzel", true));
                        rs.SetLong("SammelID", iSammel);
                        rs.SetValue("Name", a.Empfaenger);
                        rs.SetValue("Konto_Empf", a.GegenKonto.IBAN);
                        rs.SetValue("BLZ_Empf", a.GegenKonto.BIC);
                        rs.SetValue("Betrag", a.Betrag.Wert);
                        rs.SetValue("Währung", "EUR");
                        rs.SetValue("Vwz", a.Verwendungszweck);
                        rs.SetValue("Kennung", sKennung);
                        rs.SetValue("EndToEndId", a.EndToEndID);
                        rs.SetValue("MandatsRef", a.Mandatsref);
                        rs.Update();
                    }
                }
                else
                {
                    var rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Global.gDB);
                    foreach (MibelixAuftrag a in l)
                    {
                        rs.AddNew();
                        rs.SetLong("ID", Global.GetMax("ID", "Aufträge", true));
                        rs.SetLong("Typ", 0);
                        rs.SetLong("KontoID", Global.gKontoID);
                        rs.SetLong("Status", iStatus);
                        // A single order uses KennLas only when it has a mandate reference and
                        // KennLas is set; every other case gives HKCCS, e.g. an order without
                        // Mandatsref stays HKCCS even when KennLas is configured.
                        rs.SetValue("Kennung", a.Mandatsref != "" && o.KennLas != "" ? o.KennLas : "HKCCS");
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                        rs.SetValue("Name", a.Empfaenger);
                        rs.SetValue("EmpfKonto", a.GegenKonto.IBAN);
                        rs.SetValue("EmpfBLZ", a.GegenKonto.BIC);
                        rs.SetValue("Betrag", a.Betrag.Wert);
                        rs.SetValue("Währung", "EUR");
                        rs.SetValue("Vwz", a.Verwendungszweck);
                        // The order's own execution date wins unless it is empty or Sofort is set;
                        // in those cases sDatum is used.
                        rs.SetValue("AusfDatum", a.AusfDatum != "" && !o.Sofort ? a.AusfDatum : sDatum);
                        rs.SetValue("EndToEndId", a.EndToEndID);
                        rs.SetValue("MandatsRef", a.Mandatsref);
                        rs.SetValue("GläubigerID", a.GläubigerID);
                        rs.SetValue("Signatur", Global.gSignatur);
                        rs.Update();
                    }
                }
                Global.gDB.CommitTrans();
            }
            catch (Exception ex)
            {
                Global.gDB.RollbackTrans();
                Global.gsLog += ex.Message + Environment.NewLine;
                return false;
            }
            Global.gsInfo = "Es wurden " + l.Count + " Zahlungen übernommen.";
            return true;
        }

        /// <summary>
        /// MultiPay: je Zahlung ein Eintrag in Zahlungen (Empfänger wird angelegt, wenn er fehlt)
        /// </summary>
        public static bool WriteMultiPayZahlungenToDB()
        {
            // Uses the same flattened order list as WriteZahlungenToDB; each order becomes one
            // Zahlungen row, with no collective header.
            List<MibelixAuftrag> l = Auftraege();
            if (l.Count == 0) return false;
            var rs = new RecordSet("SELECT * FROM Zahlungen WHERE ID = 0", Global.gDB);
            foreach (MibelixAuftrag a in l)
            {
                rs.AddNew();
                rs.SetLong("ID", Global.GetMax("ID", "Zahlungen", true));
                rs.SetLong("KontoID", Global.gKontoID);
                // The payee is looked up by name and IBAN, and created with the BIC when it is
                // missing.
                rs.SetLong("EmpfID", EmpfID(a.Empfaenger, a.GegenKonto.IBAN, a.GegenKonto.BIC));
                // A mandate reference marks the payment as HKDSE, otherwise HKCCS; options such as
                // KennLas and Sofort play no part here.
                rs.SetValue("Kennung", a.Mandatsref != "" ? "HKDSE" : "HKCCS");
                rs.SetValue("Betrag", a.Betrag.Wert);
                rs.SetValue("Währung", "EUR");
                rs.SetValue("Vwz", a.Verwendungszweck);
                // The order's execution date is stored as given, even when it is empty.
                rs.SetValue("Datum", a.AusfDatum);
                rs.SetValue("EndToEndId", a.EndToEndID);
                rs.SetValue("MandatsRef", a.Mandatsref);
                rs.Update();
            }
            Global.gsInfo = "Es wurden " + l.Count + " Zahlungen übernommen.";
            return true;
        }

        private static List<MibelixAuftrag> Auftraege()
        {
            var l = new List<MibelixAuftrag>();
            // Null entries in gAuftraege are skipped, and a null gAuftraege gives an empty list,
            // which makes both callers return false.
            if (Global.gAuftraege != null) foreach (var t in Global.gAuftraege) if (t != null) l.AddRange(t);
            return l;
        }
        #endregion

        #region Empfänger, Mandate, Kategorien, OPOS, Depot
        /// <summary>
        /// Empfänger bzw. Mandate (Typ 1, mit Mandatsreferenz); vorhandene (gleicher Name und Konto) werden nicht doppelt angelegt
        /// </summary>
        public static int WriteEmpfToDB(IEnumerable<Empfaenger> l)
        {
            int n = 0;
            // Only entries marked bAdd are written; n counts them whether the payee row was new or
            // already existed.
            foreach (Empfaenger e in l.Where(e => e.bAdd))
            {
                // EmpfID returns the existing row with the same name and IBAN, or appends a bare
                // one; the following SetValue calls then fill or overwrite its details.
                int id = EmpfID(e.Name1, e.IBAN, e.BIC);
                var rs = new RecordSet("SELECT * FROM Empfänger WHERE ID = @p0", Global.gDB, id);
                rs.SetValue("BankName", e.Bankname);
                rs.SetValue("BankOrt", e.Bankort);
                rs.SetValue("Strasse", e.Strasse);
                rs.SetValue("Ort", e.Ort);
                rs.SetValue("Telefon", e.Telefon);
                rs.SetValue("Betrag", e.Betrag);
                rs.SetValue("Vwz", e.VWZ.GetAll());
                // Entries with a mandate reference become type 1 and get the signature date; other
                // entries leave MandatsRef, Datum and Typ as they are.
                if (!string.IsNullOrEmpty(e.Mandatsref))
                {
                    rs.SetValue("MandatsRef", e.Mandatsref);
                    rs.SetValue("Datum", e.DtOfSgntr);
                    rs.SetLong("Typ", 1);
                }
                // The note is overwritten only when Name2 has text, so an existing note survives
                // an empty second name line.
                if (!string.IsNullOrEmpty(e.Name2)) rs.SetValue("Notiz", e.Name2);
                rs.Update();
                n++;
            }
            Global.gsInfo = "Es wurden " + n + " Empfänger übernommen.";
            return n;
        }

        public static int WriteKategorienToDB()
        {
            // gKatParser is created when missing, before any GetKatID call, as in CheckQIFKats.
            if (Global.gKatParser == null) Global.gKatParser = new MibelixKategorie();
            // Each category gets its ID from GetKatID by name and income flag; the returned count
            // is the list size, not the number of new rows.
            foreach (MibelixKategorieDaten k in Global.gKategorie) k.ID = Global.GetKatID(k.Name, k.Einnahme);
            Global.gsInfo = "Es wurden " + Global.gKategorie.Count + " Kategorien übernommen.";
            return Global.gKategorie.Count;
        }

        /// <summary>
        /// Offene Posten als Rechnungen des Kontos gKontoID
        /// </summary>
        public static int WriteOPOSToDB()
        {
            // Betrag und Verwendungszweck stehen, wie bei frmRechnungNeu, in der Zahlung (Typ 10), auf die ZahlID zeigt.
            var rsZ = new RecordSet("SELECT * FROM Zahlungen WHERE ID = 0", Global.gDB);
            var rs = new RecordSet("SELECT * FROM Rechnungen WHERE ID = 0", Global.gDB);
            foreach (OPOS o in Global.gOPOS)
            {
                // The payee is matched by name with an empty account number, and is created with
                // an empty account and bank code when no such row exists.
                long empfID = EmpfID(o.Name, "", "");
                // The payment ID is taken before AddNew, so the same value lands in the payment
                // row and in the invoice's ZahlID.
                long zahlID = Global.GetMax("ID", "Zahlungen", true);
                rsZ.AddNew();
                rsZ.SetLong("ID", zahlID);
                rsZ.SetLong("KontoID", Global.gKontoID);
                rsZ.SetLong("EmpfID", empfID);
                rsZ.SetLong("Typ", 10);
                rsZ.SetValue("Betrag", o.Betrag);
                rsZ.SetValue("Vwz", o.VWZ.GetAll());
                // The due date serves as the payment's NextTermin and as the invoice's Faellig.
                rsZ.SetValue("NextTermin", o.Faellig);
                rsZ.Update();
                rs.AddNew();
                rs.SetLong("ID", Global.GetMax("ID", "Rechnungen", true));
                rs.SetLong("KontoID", Global.gKontoID);
                rs.SetLong("EmpfID", empfID);
                rs.SetLong("ZahlID", zahlID);
                rs.SetValue("Faellig", o.Faellig);
                rs.SetValue("AuftragDatum", o.Datum);
                // The document number is kept in the invoice's note.
                rs.SetValue("Notiz", o.BelegNr);
                rs.Update();
            }
            Global.gsInfo = "Es wurden " + Global.gOPOS.Count + " offene Posten übernommen.";
            return Global.gOPOS.Count;
        }

        /// <summary>
        /// Depotbestand (Depot) bzw. Orderbuch (DepotOrder) des Depotkontos gKontoID
        /// </summary>
        public static int WriteDepotToDB(bool bOrder)
        {
            // bOrder selects both the table and the set of columns that is filled: DepotOrder for
            // order-book rows, Depot for holdings.
            var rs = new RecordSet("SELECT * FROM " + (bOrder ? "DepotOrder" : "Depot") + " WHERE ID = 0", Global.gDB);
            foreach (Depot d in Global.gDepot)
            {
                rs.AddNew();
                rs.SetLong("ID", Global.GetMax("ID", bOrder ? "DepotOrder" : "Depot", true));
                rs.SetLong("KontoID", Global.gKontoID);
                rs.SetValue("WKN", d.WKN);
                rs.SetValue("ISIN", d.ISIN);
                rs.SetValue("WPName", d.WPName);
                if (bOrder)
                {
                    rs.SetValue("Ordernummer", d.OrderNr);
                    // Kauf is 0 when Art starts with V in any case (e.g. Verkauf or verkauf) and 1
                    // otherwise, including a null or empty Art.
                    rs.SetLong("Kauf", (d.Art ?? "").ToUpper().StartsWith("V") ? 0 : 1);
                    rs.SetValue("Menge", d.Anzahl);
                    rs.SetValue("Einheit", d.Einheit);
                    // The order price is the current price when that is not empty, otherwise the
                    // purchase price.
                    rs.SetValue("Kaufpreis", d.Kurs != "" ? d.Kurs : d.KaufKurs);
                    rs.SetValue("Boerse", d.Boerse);
                    rs.SetValue("Waehrung", d.Währung);
                    rs.SetValue("Datum", d.Datum);
                    rs.SetValue("Zeit", d.Uhrzeit);
                }
                else
                {
                    rs.SetValue("Anzahl", d.Anzahl);
                    rs.SetValue("KaufPreis", d.KaufKurs);
                    rs.SetValue("KursPreis", d.Kurs);
                    rs.SetValue("KursDatum", d.Datum);
                    rs.SetValue("KursZeit", d.Uhrzeit);
                    rs.SetValue("KursBoerse", d.Boerse);
                    rs.SetValue("Waehrung", d.Währung);
                }
                rs.Update();
            }
            Global.gsInfo = "Es wurden " + Global.gDepot.Count + " Depotzeilen übernommen.";
            return Global.gDepot.Count;
        }

        /// <summary>
        /// ID des Empfängers mit Name und Konto; wird angelegt, wenn es ihn nicht gibt
        /// </summary>
        private static int EmpfID(string sName, string sKonto, string sBLZ)
        {
            // Reads the whole Empfänger table and compares it row by row. The first row with
            // exactly the same Name and KontoNummer (case-sensitive) is returned; the bank code
            // plays no part in the match.
            var rs = new RecordSet("SELECT * FROM Empfänger", Global.gDB);
            while (!rs.EOF)
            {
                if (rs.GetValue("Name") == sName && rs.GetValue("KontoNummer") == sKonto) return rs.GetLong("ID");
                rs.MoveNext();
            }
            // When nothing matches, the new row is appended through the same recordset with
            // today's HBCI date, and its ID is returned.
            int id = Global.GetMax("ID", "Empfänger", true);
            rs.AddNew();
            rs.SetLong("ID", id);
            rs.SetValue("Name", sName);
            rs.SetValue("KontoNummer", sKonto);
            rs.SetValue("Bankleitzahl", sBLZ);
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.Update();
            return id;
        }
        #endregion
    }

    /// <summary>
    /// Ein eingelesenes SEPA-Lastschriftmandat (Empfänger mit Mandatsreferenz und Unterschriftsdatum)
    /// </summary>
    public class Mandat : Empfaenger { }
}
