/*
 * Reads import files into the shared lists on Global, either by handing QIF, MT940, CAMT or SEPA
 * XML text to a format parser or by reading the file as CSV through LeseCSV. LeseCSV splits the
 * file with Spalten into gKopf and gZeilen and, while mbAllocateFields is set, rebuilds
 * Global.gCSVFields from the header via FelderZuordnen. Each Parse method first resets its own
 * list, then reads row values with Feld, which yields an empty string for an unmapped column index
 * of -1 or a short row. When required column indexes are missing, ZuordnungNoetig sets Zuordnung
 * and opens the field page if the wizard window is open, otherwise it fails. Rejected rows and
 * messages accumulate in Global.gsLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Einlesen der Importdateien in die Listen von Global (gUms, gEmpf, gMandat, gKategorie, gOPOS, gDepot, gAuftraege).
    /// CSV-Spalten werden über die Kopfzeile und die Namen aus Import.xml zugeordnet; fehlen Pflichtspalten,
    /// ordnet der Benutzer sie auf der Seite Felder zu (Zuordnung).
    /// </summary>
    public static class Import
    {
        /// <summary>Felder neu aus der Kopfzeile zuordnen (false: Zuordnung der Seite Felder verwenden)</summary>
        public static bool mbAllocateFields = true;
        /// <summary>Die Spalten müssen von Hand zugeordnet werden (Seite Felder)</summary>
        public static bool Zuordnung = false;
        /// <summary>Kopfzeile und Datenzeilen der zuletzt gelesenen CSV-Datei</summary>
        public static string[] gKopf = new string[0];
        /// <summary>
        /// Data rows after the header, each already split by Spalten; a row may have fewer entries
        /// than gKopf, which Feld tolerates.
        /// </summary>
        public static List<string[]> gZeilen = new List<string[]>();

        #region Umsätze
        /// <summary>
        /// Clears gUms and Zuordnung first, so a failed or repeated call never keeps transactions
        /// of an earlier file; QIF, MT940 and CAMT return here, every other format falls through to
        /// the CSV path.
        /// </summary>
        public static bool ParseUms(string sFile)
        {
            Global.gUms = new List<MibelixUmsatz>();
            Zuordnung = false;
            switch (Global.gFormat)
            {
                case Global.eFormat.QIF:
                    return ParseQIF(sFile);
                case Global.eFormat.MT940:
                    // The MT940 and CAMT parsers receive the whole file text; Fertig then stamps
                    // the account ID and reports an empty result.
                    return Fertig(new MibelixMT940(Lesen(sFile)).Umsaetze);
                case Global.eFormat.CAMT:
                    return Fertig(new MibelixCAMT(Lesen(sFile)).Umsaetze);
            }
            if (!LeseCSV(sFile)) return false;
            var f = Global.gCSVFields;
            // A CSV needs a booking date column and at least one amount source among Betrag, Soll
            // and Haben; otherwise the result of ZuordnungNoetig is returned, which is true while
            // the wizard window is open.
            if (f.BuchDat < 0 || (f.Betrag < 0 && f.Soll < 0 && f.Haben < 0)) return ZuordnungNoetig();
            if (f.Kat > -1)
            {
                // Only with a category column are the category parser and the Kategorien recordset
                // set up, once before the row loop.
                if (Global.gKatParser == null) Global.gKatParser = new MibelixKategorie();
                Global.grsKat = new Db.RecordSet("Select * from Kategorien", Global.gDB);
            }
            for (int z = 0; z < gZeilen.Count; z++)
            {
                string[] s = gZeilen[z];
                var ums = new MibelixUmsatz();
                ums.Buchungsdatum = Global.ConvertDate2HBCI(Feld(s, f.BuchDat));
                // A row with an invalid booking date is logged and skipped while the import goes
                // on.
                if (!Global.CheckBuchungsdatum(ums.Buchungsdatum))
                {
                    Abgelehnt(z + 2, "Buchungsdatum '" + Feld(s, f.BuchDat) + "' ist ungültig");
                    continue;
                }
                // A missing or invalid value date falls back to the booking date.
                ums.Wertstellungsdatum = f.WertDat < 0 ? ums.Buchungsdatum : Global.ConvertDate2HBCI(Feld(s, f.WertDat));
                if (!Global.CheckBuchungsdatum(ums.Wertstellungsdatum)) ums.Wertstellungsdatum = ums.Buchungsdatum;
                ums.Betrag.Wert = Betrag(s, f);
                // Currency defaults to EUR when the column is unmapped or empty in this row.
                ums.Betrag.Waehrung = f.Waehrung < 0 || Feld(s, f.Waehrung) == "" ? "EUR" : Feld(s, f.Waehrung);
                // Name columns are joined with a space and trimmed, so a lone Name1 leaves no
                // trailing blank.
                ums.Name = new MibelixHbciText((Feld(s, f.Name1) + " " + Feld(s, f.Name2)).Trim());
                ums.VWZ = new MibelixHbciText();
                ums.VWZ.Add(Feld(s, f.VWZ));
                // Further purpose columns found by FelderZuordnen follow the first one in header
                // order; VWZIndex slots below 0 are skipped.
                foreach (int i in f.VWZIndex.Where(i => i > -1)) ums.VWZ.Add(Feld(s, i));
                ums.Buchungstext = Feld(s, f.BuchText);
                ums.Primanota = Feld(s, f.Primanota);
                ums.EndToEndID = Feld(s, f.EndToEndID);
                ums.MandatsRef = Feld(s, f.Mandatsref);
                ums.Notiz = Feld(s, f.Notiz);
                ums.GegenKonto.Nummer = Feld(s, f.Konto);
                ums.GegenKonto.BLZ = Feld(s, f.BLZ);
                ums.GegenKonto.IBAN = Feld(s, f.IBAN);
                ums.GegenKonto.BIC = Feld(s, f.BIC);
                if (f.SaldoNach > -1) ums.SchlussSaldo.Wert = MibelixProcs.FormatBetrag(Feld(s, f.SaldoNach));
                // Category and subcategory are combined as "Kat:UnterKat", e.g. "Auto" and
                // "Tanken" give "Auto:Tanken"; the amount is passed to GetKatID along with the
                // name.
                if (f.Kat > -1 && Feld(s, f.Kat) != "") ums.Kategorie = Global.GetKatID(Feld(s, f.Kat) + (Feld(s, f.UnterKat) != "" ? ":" + Feld(s, f.UnterKat) : ""), ums.Betrag.Wert);
                if (f.Kostenstelle > -1) ums.Kostenstelle = Global.GetKostenstelleID(Feld(s, f.Kostenstelle));
                // With an SSC account column and a filter account set, rows of other accounts are
                // dropped without a log entry; the check comes after all fields are filled, so
                // only the Add is skipped.
                if (f.SSCKonto > -1 && Global.gsSSCKonto != "" && Feld(s, f.SSCKonto) != Global.gsSSCKonto) continue;
                Global.gUms.Add(ums);
            }
            return Fertig(Global.gUms);
        }

        /// <summary>
        /// QIF: Sätze aus D (Datum), T/U (Betrag), P (Empfänger), M (Memo), L (Kategorie), N (Nummer), je mit ^ abgeschlossen
        /// </summary>
        private static bool ParseQIF(string sFile)
        {
            // One record is filled line by line and only added when its '^' terminator arrives, so
            // a final record without '^' is not taken over; sDatum keeps the raw date text for the
            // rejection message.
            var ums = new MibelixUmsatz();
            string sDatum = "";
            // iZeile counts every physical line, blank and '!' lines included, so logged numbers
            // match the file; iSatz numbers records from 1.
            int iZeile = 0, iSatz = 1;
            foreach (string sZeile in Lesen(sFile).Replace("\r", "").Split('\n'))
            {
                iZeile++;
                // Blank lines and '!' type headers carry no field data.
                if (sZeile.Length == 0 || sZeile[0] == '!') continue;
                // The first character is the QIF field code, the trimmed rest its value.
                string sWert = sZeile.Substring(1).Trim();
                switch (sZeile[0])
                {
                    case 'D': sDatum = sWert; ums.Buchungsdatum = Global.ConvQIFDate2HBCI(sWert); break;
                    case 'T':
                    // T and U write the same field, so whichever comes last in a record wins.
                    case 'U': ums.Betrag.Wert = MibelixProcs.FormatBetrag(Global.ConvQIFBetrag2HBCI(sWert)); break;
                    case 'P': ums.Name = new MibelixHbciText(sWert); break;
                    case 'M': ums.VWZ.Add(sWert); break;
                    // Surrounding brackets are removed from the category; gbHasQIFKat records that
                    // the file carried categories.
                    case 'L': ums.KategorieString = sWert.Trim('[', ']'); Global.gbHasQIFKat = true; break;
                    case 'N': ums.Primanota = sWert; break;
                    case '^':
                        // On '^' the record is either rejected for an invalid date or completed
                        // with value date equal to booking date and EUR; in both cases a fresh
                        // record and the next record number start.
                        if (!Global.CheckBuchungsdatum(ums.Buchungsdatum))
                            Abgelehnt(iZeile, "Satz " + iSatz + ": Datum '" + sDatum + "' ist ungültig");
                        else
                        {
                            ums.Wertstellungsdatum = ums.Buchungsdatum;
                            ums.Betrag.Waehrung = "EUR";
                            Global.gUms.Add(ums);
                        }
                        ums = new MibelixUmsatz();
                        sDatum = "";
                        iSatz++;
                        break;
                }
            }
            return Fertig(Global.gUms);
        }

        /// <summary>
        /// Publishes the list as gUms and gives every entry whose account ID is still 0 the current
        /// gKontoID; an empty list is reported through Meldung and returns false.
        /// </summary>
        private static bool Fertig(List<MibelixUmsatz> l)
        {
            Global.gUms = l;
            foreach (var u in l) if (u.Konto.ID == 0) u.Konto.ID = Global.gKontoID;
            if (l.Count == 0) Meldung("Die Datei enthält keine gültigen Umsätze.");
            return l.Count > 0;
        }

        /// <summary>
        /// Returns the signed amount as text. With a Betrag column the cleaned value is parsed and
        /// forced negative by a debit marker; otherwise d = Haben - |Soll|, e.g. if BetragWert
        /// reads 100 and 30 the result is 70, and a Soll of -30 also gives 70 because of Math.Abs.
        /// </summary>
        private static string Betrag(string[] s, Global.csvFields f)
        {
            double d;
            if (f.Betrag > -1)
            {
                string b = Global.BetragBereinigen(Feld(s, f.Betrag));
                d = MibelixProcs.BetragWert(Global.ConvQIFBetragToHBCI(b));
                // Soll/Haben-Kennzeichen in eigener Spalte ("S", "Soll", "-")
                string sh = Feld(s, f.Soll_Haben).ToUpper();
                // After upper-casing, "soll", "S", "Debit" and "-" all count as debit; any other
                // marker, an empty one included, keeps the sign from the amount column.
                if (sh.StartsWith("S") || sh == "-" || sh.StartsWith("D")) d = -Math.Abs(d);
            }
            else
                d = MibelixProcs.BetragWert(Global.BetragBereinigen(Feld(s, f.Haben))) - Math.Abs(MibelixProcs.BetragWert(Global.BetragBereinigen(Feld(s, f.Soll))));
            return MibelixProcs.Betrag2String(d);
        }
        #endregion

        #region Empfänger, Mandate, Kategorien
        /// <summary>
        /// Only a Name1 column is required; every row becomes a payee, none are rejected.
        /// </summary>
        public static bool ParseEmpf(string sFile)
        {
            Global.gEmpf = new List<Empfaenger>();
            if (!LeseCSV(sFile)) return false;
            if (Global.gCSVFields.Name1 < 0) return ZuordnungNoetig();
            foreach (string[] s in gZeilen) Global.gEmpf.Add(FuelleEmpf(new Empfaenger(), s));
            return Global.gEmpf.Count > 0;
        }

        public static bool ParseMandat(string sFile)
        {
            Global.gMandat = new List<Mandat>();
            if (!LeseCSV(sFile)) return false;
            // Mandates additionally need a mandate reference column.
            if (Global.gCSVFields.Name1 < 0 || Global.gCSVFields.Mandatsref < 0) return ZuordnungNoetig();
            foreach (string[] s in gZeilen)
            {
                // FuelleEmpf fills the Mandat it is given and returns that same object, so the
                // cast back keeps the mandate type.
                var m = (Mandat)FuelleEmpf(new Mandat(), s);
                // MandatOK needs a non-empty reference and a signature date that passes
                // CheckBuchungsdatum; entries failing it are still added so the preview can flag
                // them.
                m.MandatOK = m.Mandatsref != "" && Global.CheckBuchungsdatum(m.DtOfSgntr);
                Global.gMandat.Add(m);
            }
            return Global.gMandat.Count > 0;
        }

        /// <summary>
        /// Fills the shared payee fields in place and returns the same instance; bAdd is set on
        /// every entry.
        /// </summary>
        private static Empfaenger FuelleEmpf(Empfaenger e, string[] s)
        {
            var f = Global.gCSVFields;
            e.bAdd = true;
            e.Name1 = Feld(s, f.Name1); e.Name2 = Feld(s, f.Name2);
            // Spaces are removed and letters upper-cased, e.g. "de12 3456" becomes "DE123456";
            // without IBAN or BIC the account number and bank code columns are used instead.
            e.IBAN = Feld(s, f.IBAN).Replace(" ", "").ToUpper(); e.BIC = Feld(s, f.BIC).Replace(" ", "").ToUpper();
            if (e.IBAN == "") e.IBAN = Feld(s, f.Konto);
            if (e.BIC == "") e.BIC = Feld(s, f.BLZ);
            e.Bankname = Feld(s, f.BankName); e.Bankort = Feld(s, f.BankOrt);
            e.Strasse = Feld(s, f.Strasse); e.Ort = Feld(s, f.Ort); e.Telefon = Feld(s, f.Telefon);
            e.VWZ.Add(Feld(s, f.VWZ));
            // Without an amount column Betrag stays empty instead of holding a formatted zero.
            e.Betrag = f.Betrag < 0 ? "" : MibelixProcs.FormatBetrag(Feld(s, f.Betrag));
            e.Währung = "EUR";
            e.Mandatsref = Feld(s, f.Mandatsref);
            // An empty signature date stays empty rather than going through date conversion.
            e.DtOfSgntr = Feld(s, f.DtOfSgntr) == "" ? "" : Global.ConvertDate2HBCI(Feld(s, f.DtOfSgntr));
            e.Sequenz = Feld(s, f.Sequenz);
            // A missing or non-numeric type gives 0.
            int t; e.Typ = int.TryParse(Feld(s, f.Typ), out t) ? t : 0;
            // IBANOK only requires more than 14 characters with two leading letters; an account
            // number taken over from Konto starts with digits and is flagged.
            e.IBANOK = e.IBAN.Length > 14 && char.IsLetter(e.IBAN[0]) && char.IsLetter(e.IBAN[1]);
            // A BIC is accepted when empty or exactly 8 or 11 characters long.
            e.BICOK = e.BIC == "" || e.BIC.Length == 8 || e.BIC.Length == 11;
            return e;
        }

        /// <summary>
        /// Kategorien: CSV (Kategorie[, Unterkategorie][, Einnahmen]) oder QIF (!Type:Cat, N = Name, I = Einnahme, E = Ausgabe)
        /// </summary>
        public static bool ParseKategorie(string sFile)
        {
            // In QIF each '^' closes a category and nameless ones are dropped; only an 'I' line
            // sets Einnahme, so 'E' or no flag leaves it false.
            Global.gKategorie = new List<MibelixKategorieDaten>();
            if (Global.gFormat == Global.eFormat.QIF)
            {
                var k = new MibelixKategorieDaten();
                foreach (string sZeile in Lesen(sFile).Replace("\r", "").Split('\n'))
                {
                    if (sZeile.Length == 0 || sZeile[0] == '!') continue;
                    if (sZeile[0] == 'N') k.Name = sZeile.Substring(1).Trim();
                    else if (sZeile[0] == 'I') k.Einnahme = true;
                    else if (sZeile[0] == '^') { if (!string.IsNullOrEmpty(k.Name)) Global.gKategorie.Add(k); k = new MibelixKategorieDaten(); }
                }
                return Global.gKategorie.Count > 0;
            }
            if (!LeseCSV(sFile)) return false;
            var f = Global.gCSVFields;
            // Either the category or the category-name column suffices; Kat takes precedence when
            // both are mapped.
            if (f.Kat < 0 && f.KatName < 0) return ZuordnungNoetig();
            foreach (string[] s in gZeilen)
            {
                string sName = f.Kat > -1 ? Feld(s, f.Kat) : Feld(s, f.KatName);
                // The subcategory is appended with ':' as in ParseUms; rows whose name ends up
                // empty are skipped.
                if (Feld(s, f.UnterKat) != "") sName += ":" + Feld(s, f.UnterKat);
                if (sName == "") continue;
                // The income flag text is upper-cased before IsKatEinnahme decides.
                Global.gKategorie.Add(new MibelixKategorieDaten { Name = sName, Einnahme = Global.IsKatEinnahme(Feld(s, f.Einnahmen).ToUpper()) });
            }
            return Global.gKategorie.Count > 0;
        }
        #endregion

        #region OPOS, Depot
        /// <summary>
        /// Name and amount columns are required; the LfdNr column fills the customer number KndNr
        /// and currency is always EUR.
        /// </summary>
        public static bool ParseOPOS(string sFile)
        {
            Global.gOPOS = new List<OPOS>();
            if (!LeseCSV(sFile)) return false;
            var f = Global.gCSVFields;
            if (f.Name1 < 0 || f.Betrag < 0) return ZuordnungNoetig();
            foreach (string[] s in gZeilen)
            {
                var o = new OPOS { KndNr = Feld(s, f.LfdNr), Name = Feld(s, f.Name1), BelegNr = Feld(s, f.beleg_nr), Faellig = Global.ConvertDate2HBCI(Feld(s, f.Faellig)), Betrag = MibelixProcs.FormatBetrag(Feld(s, f.Betrag)), Währung = "EUR", Datum = Global.ConvertDate2HBCI(Feld(s, f.Datum)) };
                o.VWZ.Add(Feld(s, f.VWZ));
                Global.gOPOS.Add(o);
            }
            return Global.gOPOS.Count > 0;
        }

        /// <summary>
        /// Depot transactions are read exactly like holdings; the two imports only differ when
        /// Vorschau passes true to WriteDepotToDB.
        /// </summary>
        public static bool ParseDepotUms(string sFile)
        {
            return ParseDepot(sFile);
        }

        public static bool ParseDepot(string sFile)
        {
            Global.gDepot = new List<Depot>();
            if (!LeseCSV(sFile)) return false;
            var f = Global.gCSVFields;
            // At least one of WKN, ISIN or order number must be mapped.
            if (f.WKN < 0 && f.ISIN < 0 && f.OrderNr < 0) return ZuordnungNoetig();
            // The date comes from the quote date column if mapped, else from the purchase date;
            // currency is taken from the file without an EUR default.
            foreach (string[] s in gZeilen)
                Global.gDepot.Add(new Depot { WPName = Feld(s, f.WpName), WKN = Feld(s, f.WKN), ISIN = Feld(s, f.ISIN), Boerse = Feld(s, f.Boerse), Anzahl = Feld(s, f.Anzahl), Einheit = Feld(s, f.Einheit), KaufKurs = Feld(s, f.KaufPreis), Kurs = Feld(s, f.KursPreis), Datum = Global.ConvertDate2HBCI(Feld(s, f.KursDatum > -1 ? f.KursDatum : f.KaufDatum)), Uhrzeit = Feld(s, f.KursZeit), DatumZeit = Feld(s, f.KursDatumZeit), Währung = Feld(s, f.Waehrung), OrderNr = Feld(s, f.OrderNr), Art = Feld(s, f.Art) });
            return Global.gDepot.Count > 0;
        }
        #endregion

        #region Zahlungen, TAN
        /// <summary>
        /// Zahlungen aus SEPA-XML (037 MibelixSepa) oder CSV; sFiles: ein Pfad oder mehrere, je mit '§' abgeschlossen
        /// </summary>
        public static bool ParseZahlung(string sFiles)
        {
            // Both lists are created once for all files, so several files append into the same two
            // lists.
            Global.gAuftraege = new[] { new List<MibelixAuftrag>(), new List<MibelixAuftrag>() };
            // '§' ends each path and RemoveEmptyEntries drops the empty piece after the last one,
            // e.g. "a.xml§b.xml§" gives two files.
            foreach (string sFile in sFiles.Split(new[] { '§' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Global.gFormat == Global.eFormat.XML)
                {
                    var sepa = new MibelixSepa(Lesen(sFile));
                    // Only the first two order lists of the SEPA result are taken over, null lists
                    // skipped.
                    for (int i = 0; i < sepa.Auftraege.Length && i < 2; i++)
                        if (sepa.Auftraege[i] != null) Global.gAuftraege[i].AddRange(sepa.Auftraege[i]);
                    continue;
                }
                // A read failure or missing mapping ends the loop with that result; orders read
                // from earlier files stay in the lists.
                if (!LeseCSV(sFile)) return false;
                var f = Global.gCSVFields;
                // Requires name, amount and either IBAN or account number.
                if (f.Name1 < 0 || f.Betrag < 0 || (f.IBAN < 0 && f.Konto < 0)) return ZuordnungNoetig();
                foreach (string[] s in gZeilen)
                {
                    var a = new MibelixAuftrag();
                    a.Empfaenger = Feld(s, f.Name1);
                    // IBAN loses its spaces; the fallback to Konto and BLZ matches FuelleEmpf.
                    a.GegenKonto.IBAN = Feld(s, f.IBAN) != "" ? Feld(s, f.IBAN).Replace(" ", "") : Feld(s, f.Konto);
                    a.GegenKonto.BIC = Feld(s, f.BIC) != "" ? Feld(s, f.BIC) : Feld(s, f.BLZ);
                    a.Betrag.Wert = MibelixProcs.FormatBetrag(Feld(s, f.Betrag));
                    a.Betrag.Waehrung = "EUR";
                    a.Verwendungszweck = Feld(s, f.VWZ);
                    // The execution date stays empty when the file gives none.
                    a.AusfDatum = Feld(s, f.Faellig) == "" ? "" : Global.ConvertDate2HBCI(Feld(s, f.Faellig));
                    a.Mandatsref = Feld(s, f.Mandatsref);
                    a.DtOfSgntr = Feld(s, f.DtOfSgntr) == "" ? "" : Global.ConvertDate2HBCI(Feld(s, f.DtOfSgntr));
                    a.SequenceTyp = Feld(s, f.Sequenz);
                    a.EndToEndID = Feld(s, f.EndToEndID);
                    // Lastschriften (mit Mandat) in [1], Überweisungen in [0]
                    Global.gAuftraege[a.Mandatsref != "" ? 1 : 0].Add(a);
                }
            }
            // True as soon as either list holds an order.
            return Global.gAuftraege[0].Count + Global.gAuftraege[1].Count > 0;
        }

        /// <summary>
        /// TAN-Liste (Textdatei, eine TAN je Zeile) der Bank gBankID: wird in BankDaten.TAN übernommen
        /// </summary>
        public static void ImportTAN()
        {
            // Joins the non-blank trimmed lines of the chosen file with commas, e.g. " 123 ", "",
            // "456" give "123,456", and stores that in the TAN column of the bank row gBankID;
            // cancelling the dialog changes nothing.
            var dlg = new Microsoft.Win32.OpenFileDialog { Title = "TAN-Liste importieren", Filter = "TAN-Listen (*.txt;*.tan)|*.txt;*.tan|Alle Dateien (*.*)|*.*", InitialDirectory = Global.gsPathAppData };
            if (dlg.ShowDialog() != true) return;
            string sTAN = string.Join(",", File.ReadAllLines(dlg.FileName).Select(z => z.Trim()).Where(z => z != ""));
            // gBankID is kept as text and converted to the integer key for the query parameter.
            var rs = new Db.RecordSet("SELECT * FROM BankDaten WHERE ID = @p0", Global.gDB, MibelixProcs.StringToInt(Global.gBankID));
            // For an unknown bank only a message is given and gResult stays untouched.
            if (rs.EOF) { Meldung("Die Bank " + Global.gBankID + " ist nicht vorhanden."); return; }
            rs.SetValue("TAN", sTAN);
            rs.Update();
            Global.gsInfo = "TAN-Liste übernommen.";
            // gResult = 1 signals success, as Vorschau.Plausi does for its imports.
            Global.gResult = 1;
        }
        #endregion

        #region CSV
        /// <summary>
        /// Liest die CSV-Datei in gKopf/gZeilen; mit mbAllocateFields werden die Spalten über Import.xml zugeordnet
        /// </summary>
        private static bool LeseCSV(string sFile)
        {
            // Blank lines are removed before the header is taken, so the first non-blank line
            // always serves as header.
            string[] sAlle = Lesen(sFile).Replace("\r", "").Split('\n').Where(z => z.Trim() != "").ToArray();
            if (sAlle.Length == 0) { Meldung("Die Datei " + sFile + " ist leer."); return false; }
            // Delimiter detection must run before Spalten, which splits with gTrennzeichen; with
            // mbAllocateFields false the previous delimiter and mapping stay in effect.
            if (mbAllocateFields)
            {
                Global.LoadHeadersFromConfig();
                Global.FindDelimeter(sAlle[0]);
                Global.FieldCount(sAlle[0]);
            }
            gKopf = Spalten(sAlle[0]);
            gZeilen = sAlle.Skip(1).Select(Spalten).ToList();
            // The mapping is rebuilt only after the header is split and replaces gCSVFields
            // completely.
            if (mbAllocateFields) FelderZuordnen(gKopf);
            return true;
        }

        /// <summary>
        /// Ordnet die Spalten der Kopfzeile den Feldern zu (Vergleich in Großbuchstaben mit den Namen aus Import.xml)
        /// </summary>
        public static void FelderZuordnen(string[] kopf)
        {
            // Builds the mapping from a cleared csvFields, so unfound columns keep the cleared
            // value that parsers compare with -1. The first name list containing a header wins, in
            // the fixed order below; a repeated name lets the later column overwrite, except for
            // purpose columns, where the first goes to VWZ and later ones fill VWZIndex until it
            // is full.
            var f = new Global.csvFields();
            f.Clear();
            int iVWZ = 0;
            for (int i = 0; i < kopf.Length; i++)
            {
                string k = kopf[i].Trim().ToUpper();
                if (k == "") continue;
                // A null name list never matches, and an entry only matches when it equals the
                // trimmed, upper-cased header exactly.
                Func<string[], bool> ist = a => a != null && a.Contains(k);
                if (ist(Global.sVWZ)) { if (f.VWZ < 0) f.VWZ = i; else if (iVWZ < f.VWZIndex.Length) f.VWZIndex[iVWZ++] = i; }
                else if (ist(Global.sBuchDat)) f.BuchDat = i;
                else if (ist(Global.sWertDat)) f.WertDat = i;
                else if (ist(Global.sBetrag)) f.Betrag = i;
                else if (ist(Global.sSoll)) f.Soll = i;
                else if (ist(Global.sHaben)) f.Haben = i;
                else if (ist(Global.sSoll_Haben)) f.Soll_Haben = i;
                else if (ist(Global.sBetrag_Typ)) f.Betrag_Typ = i;
                else if (ist(Global.sWaeh)) f.Waehrung = i;
                else if (ist(Global.sSaldoNach)) f.SaldoNach = i;
                else if (ist(Global.sSaldoVor)) f.SaldoVor = i;
                else if (ist(Global.sName1)) f.Name1 = i;
                else if (ist(Global.sName2)) f.Name2 = i;
                else if (ist(Global.sBuchText)) f.BuchText = i;
                else if (ist(Global.sIBAN)) f.IBAN = i;
                else if (ist(Global.sBIC)) f.BIC = i;
                else if (ist(Global.sKtoNr)) f.Konto = i;
                else if (ist(Global.sBLZ)) f.BLZ = i;
                else if (ist(Global.sKategorie)) f.Kat = i;
                else if (ist(Global.sUnterKategorie)) f.UnterKat = i;
                else if (ist(Global.sKategorieName)) f.KatName = i;
                else if (ist(Global.sBankName)) f.BankName = i;
                else if (ist(Global.sBankOrt)) f.BankOrt = i;
                else if (ist(Global.sStrasse)) f.Strasse = i;
                else if (ist(Global.sOrt)) f.Ort = i;
                else if (ist(Global.sTelefon)) f.Telefon = i;
                else if (ist(Global.sEinnahmen)) f.Einnahmen = i;
                else if (ist(Global.sFaellig)) f.Faellig = i;
                else if (ist(Global.sDatum)) f.Datum = i;
                else if (ist(Global.sLfdNr)) f.LfdNr = i;
                else if (ist(Global.sMandat)) f.Mandatsref = i;
                else if (ist(Global.sSequenz)) f.Sequenz = i;
                else if (ist(Global.sDateOfSig)) f.DtOfSgntr = i;
                else if (ist(Global.sTyp)) f.Typ = i;
                else if (ist(Global.sEndToEndID)) f.EndToEndID = i;
                else if (ist(Global.sPrimanota)) f.Primanota = i;
                else if (ist(Global.sNotiz)) f.Notiz = i;
                else if (ist(Global.sBelegNr)) f.beleg_nr = i;
                else if (ist(Global.sSSCKonto)) f.SSCKonto = i;
                else if (ist(Global.sKostenstelle)) f.Kostenstelle = i;
                else if (ist(Global.sWPName)) f.WpName = i;
                else if (ist(Global.sWKN)) f.WKN = i;
                else if (ist(Global.sISIN)) f.ISIN = i;
                else if (ist(Global.sAnzahl)) f.Anzahl = i;
                else if (ist(Global.sEinheit)) f.Einheit = i;
                else if (ist(Global.sKaufPreis)) f.KaufPreis = i;
                else if (ist(Global.sKaufDatum)) f.KaufDatum = i;
                else if (ist(Global.sKursDatum)) f.KursDatum = i;
                else if (ist(Global.sKursZeit)) f.KursZeit = i;
                else if (ist(Global.sKursDatumZeit)) f.KursDatumZeit = i;
                else if (ist(Global.sKursPreis)) f.KursPreis = i;
                else if (ist(Global.sBoerse)) f.Boerse = i;
                else if (ist(Global.sOrderNr)) f.OrderNr = i;
                else if (ist(Global.sArt)) f.Art = i;
            }
            // Stored globally, so the field page and all parsers share the same mapping.
            Global.gCSVFields = f;
        }

        /// <summary>
        /// Zerlegt eine Zeile am Trennzeichen; Felder in Anführungszeichen dürfen das Trennzeichen enthalten ("" = ")
        /// </summary>
        public static string[] Spalten(string sZeile)
        {
            // Walks the line once; a quote toggles quoted mode and a doubled quote inside quotes
            // emits one quote, e.g. with ';' the line a;"b;""c""";d gives a, b;"c" and d. Fields
            // are trimmed, enclosing quotes are not kept, and a trailing delimiter yields a final
            // empty field.
            var l = new List<string>();
            var sb = new StringBuilder();
            bool bInQuote = false;
            // Only the first character of gTrennzeichen is used as delimiter.
            char t = Global.gTrennzeichen[0];
            for (int i = 0; i < sZeile.Length; i++)
            {
                char c = sZeile[i];
                if (c == '"')
                {
                    if (bInQuote && i + 1 < sZeile.Length && sZeile[i + 1] == '"') { sb.Append('"'); i++; }
                    else bInQuote = !bInQuote;
                }
                else if (c == t && !bInQuote) { l.Add(sb.ToString().Trim()); sb.Clear(); }
                else sb.Append(c);
            }
            l.Add(sb.ToString().Trim());
            return l.ToArray();
        }

        /// <summary>
        /// Returns "" for the unmapped index -1 or a column beyond a short row, so callers need no
        /// bounds checks.
        /// </summary>
        private static string Feld(string[] s, int i)
        {
            return i > -1 && i < s.Length ? s[i] : "";
        }

        /// <summary>
        /// Reads the whole file as UTF-8 when gbUTF8 is set, otherwise with Encoding.Default.
        /// </summary>
        private static string Lesen(string sFile)
        {
            return File.ReadAllText(sFile, Global.gbUTF8 ? Encoding.UTF8 : Encoding.Default);
        }

        /// <summary>
        /// Pflichtspalten fehlen: im Assistenten ordnet der Benutzer sie auf der Seite Felder zu; ohne Fenster ist der Import gescheitert
        /// </summary>
        private static bool ZuordnungNoetig()
        {
            // Callers return this value right away, before filling their list; true lets the
            // wizard continue on the field page.
            if (!Global.FensterOffen())
            {
                Meldung("Die Spalten der Datei konnten nicht zugeordnet werden.");
                return false;
            }
            Zuordnung = true;
            FelderZeigen();
            return true;
        }

        private static void FelderZeigen()
        {
            Global.gfrmImport.InsertField(true);
            Global.gfrmImport.fe.ShowFields();
        }

        /// <summary>
        /// Only appends a line to the log that the Info page later shows; the row itself is simply
        /// not added.
        /// </summary>
        private static void Abgelehnt(int iZeile, string sText)
        {
            Global.gsLog += "Zeile " + iZeile + " nicht übernommen: " + sText + Environment.NewLine;
        }

        /// <summary>
        /// Always logs; a message box appears only while the wizard window is open.
        /// </summary>
        private static void Meldung(string sText)
        {
            Global.gsLog += sText + Environment.NewLine;
            if (Global.FensterOffen()) Zeigen(sText);
        }

        private static void Zeigen(string sText)
        {
            System.Windows.MessageBox.Show(sText, Global.gName);
        }
        #endregion
    }
}
