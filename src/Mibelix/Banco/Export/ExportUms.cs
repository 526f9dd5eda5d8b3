/*
 * Builds a delimited text export of transactions. Zeilen first loads two lookups: full category
 * paths from Kategorien and an account column per account. It then walks Umsätze ordered by
 * booking date and ID, optionally keeps only the requested IDs, and emits a header plus one line
 * per transaction, with every field passed through Feld. Schreiben writes those lines to a file
 * and returns the number of data rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Aufrufarten des Exports (Hauptprogramm)
    /// </summary>
    public enum eExportParams { exportBanco, quickExport, eExpModeExit, eExpModeAutoAdo, Umsatz, ClipboardMarkierte, spalteMehrfachauswahl, noMessageBox }

    /// <summary>
    /// Umsätze als Textdatei mit Trennzeichen (CSV): eine Kopfzeile, dann je Umsatz eine Zeile
    /// </summary>
    public static class ExportUms
    {
        /// <summary>
        /// Umsätze des Kontos (0 = alle Konten) bzw. nur die IDs in sIDs (durch ':' getrennt) als Text;
        /// bKatSplit: Kategorie "Haupt:Unter" in zwei Spalten
        /// </summary>
        public static List<string> Zeilen(Connection db, int KontoID, string sIDs, bool bKatSplit, string sTrenn)
        {
            // Category paths are resolved once up front, so each transaction row needs only a
            // dictionary lookup.
            var kat = Kategorien(db);
            var konten = new Dictionary<int, string>();
            var rsK = new RecordSet("SELECT ID, KontoName, KontoNummer, IBAN FROM Konten", db);
            // The account column prefers the IBAN and falls back to KontoNummer when the IBAN is
            // empty. For example, IBAN "" and KontoNummer "1234" gives "1234".
            for (; !rsK.EOF; rsK.MoveNext()) konten[rsK.GetLong("ID")] = rsK.GetValue("IBAN") != "" ? rsK.GetValue("IBAN") : rsK.GetValue("KontoNummer");
            rsK.Close();

            // Empty tokens are skipped and duplicates collapse. So "12::15:" gives {12, 15}, and
            // "" gives an empty set, which means no ID filter.
            var ids = new HashSet<int>(sIDs.Split(':').Where(s => s.Trim() != "").Select(s => MibelixProcs.StringToInt(s)));
            var l = new List<string>();
            // The header has nine columns with bKatSplit and eight without. Its order must match
            // the order in which f is filled below.
            l.Add(string.Join(sTrenn, new[] { "Buchungstag", "Valuta", "Konto", "Name", "Verwendungszweck", "Betrag", "Währung" }
                .Concat(bKatSplit ? new[] { "Kategorie", "Unterkategorie" } : new[] { "Kategorie" }).Concat(new[] { "Notiz" })));
            // A KontoID of 0 or less drops the WHERE clause and exports all accounts; the
            // parameter is passed either way.
            var rs = new RecordSet("SELECT * FROM Umsätze" + (KontoID > 0 ? " WHERE KontoID = @p0" : "") + " ORDER BY Buchungsdatum, ID", db, KontoID);
            for (; !rs.EOF; rs.MoveNext())
            {
                // The ID filter is applied in memory. An empty set lets every row through.
                if (ids.Count > 0 && !ids.Contains(rs.GetLong("ID"))) continue;
                string sKat;
                // A category ID missing from the map leaves sKat null, and the next line turns it
                // into an empty field.
                kat.TryGetValue(rs.GetLong("Kategorie"), out sKat);
                sKat = sKat ?? "";
                // Tabs in the Verwendungszweck become spaces, which keeps the column layout intact
                // when the clipboard export uses a tab as separator.
                var f = new List<string> { MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum")), MibelixProcs.ConvHbci2DateString(rs.GetValue("Wertstellungsdatum")),
                    konten.ContainsKey(rs.GetLong("KontoID")) ? konten[rs.GetLong("KontoID")] : "", rs.GetValue("Name"), rs.GetValue("Vwz").Replace("\t", " ").Trim(),
                    MibelixProcs.FormatBetrag(rs.GetValue("Betrag")), rs.GetValue("Währung") };
                if (bKatSplit)
                {
                    // The split is at the first colon only. "Haushalt:Strom:Tarif" gives
                    // "Haushalt" and "Strom:Tarif"; a name without a colon gives the whole name
                    // and an empty subcategory.
                    int p = sKat.IndexOf(':');
                    f.Add(p < 0 ? sKat : sKat.Substring(0, p));
                    f.Add(p < 0 ? "" : sKat.Substring(p + 1));
                }
                else f.Add(sKat);
                f.Add(rs.GetValue("Notiz"));
                l.Add(string.Join(sTrenn, f.Select(s => Feld(s, sTrenn))));
            }
            rs.Close();
            return l;
        }

        /// <summary>
        /// Schreibt die Zeilen in sFile; liefert die Anzahl der Umsätze
        /// </summary>
        public static int Schreiben(Connection db, string sFile, int KontoID, string sIDs, bool bKatSplit, string sTrenn)
        {
            List<string> l = Zeilen(db, KontoID, sIDs, bKatSplit, sTrenn);
            File.WriteAllLines(sFile, l, Encoding.Default);
            // The header line is subtracted, so an export without matching transactions returns 0.
            return l.Count - 1;
        }

        // Felder mit Trennzeichen, Anführungszeichen oder Zeilenwechsel in Anführungszeichen
        private static string Feld(string s, string sTrenn)
        {
            s = s ?? "";
            // Embedded quotes are doubled inside the surrounding quotes: a"b becomes "a""b".
            if (s.Contains(sTrenn) || s.Contains("\"") || s.Contains("\n")) return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        /// <summary>
        /// Kategorie-ID → Name mit übergeordneten Ebenen ("Haushalt:Strom")
        /// </summary>
        private static Dictionary<int, string> Kategorien(Connection db)
        {
            var name = new Dictionary<int, string>();
            var parent = new Dictionary<int, int>();
            var rs = new RecordSet("SELECT ID, Parent, Kategorie FROM Kategorien", db);
            for (; !rs.EOF; rs.MoveNext())
            {
                name[rs.GetLong("ID")] = rs.GetValue("Kategorie");
                parent[rs.GetLong("ID")] = rs.GetLong("Parent");
            }
            rs.Close();
            var voll = new Dictionary<int, string>();
            foreach (int id in name.Keys)
            {
                string s = name[id];
                int p = parent[id];
                // Parent names are prepended while climbing the tree. The climb stops at Parent 0,
                // at an unknown parent or after ten levels, so a parent cycle cannot loop forever.
                // Example: Strom (ID 5, Parent 2) under Haushalt (ID 2, Parent 0) gives
                // "Haushalt:Strom".
                for (int n = 0; p > 0 && name.ContainsKey(p) && n < 10; n++) { s = name[p] + ":" + s; p = parent[p]; }
                voll[id] = s;
            }
            return voll;
        }
    }
}
