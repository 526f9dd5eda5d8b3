using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Linq;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Db;
using Mibelix.Banco.Export;
using Mibelix.Banco.Grids;
using Mibelix.Banco.WpfControls;
using Xunit;
using static Mibelix.Banco.Grids.Global;

namespace Banco.Tests
{
    // Non-UI rules of the UI parts (006, 007, 039, 021, 025) that run without WPF.
    public class UiRulesTests
    {
        public UiRulesTests() { Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); }

        static Connection NeueDb()
        {
            Connection db = DbTests.OpenConnection(DbTests.NeueDb());
            db.Execute("INSERT INTO Konten (ID, KontoName, KontoNummer, IBAN) VALUES (1, 'Giro', '202051', ''), (2, 'Spar', '', 'DE02120300000000202052')");
            db.Execute("INSERT INTO Kategorien (ID, Parent, Kategorie) VALUES (1, 0, 'Haushalt'), (2, 1, 'Strom')");
            return db;
        }

        // 021 MibelixExport "Markierte in die Zwischenablage": only the marked bookings of the account,
        // tab separated, the category in one column with its parent.
        [Fact]
        public void ExportDerMarkiertenUmsaetzeEinesKontos()
        {
            Connection db = NeueDb();
            db.Execute("INSERT INTO Umsätze (ID, KontoID, Buchungsdatum, Wertstellungsdatum, Betrag, Währung, Name, Vwz, Kategorie, Notiz) VALUES " +
                       "(1, 1, '20240301', '20240301', '-45,5', 'EUR', 'Stadtwerke', 'Abschlag\tMärz', 2, 'a\"b'), (2, 1, '20240302', '20240302', '5', 'EUR', 'X', 'Y', 0, ''), " +
                       "(3, 2, '20240303', '20240303', '7', 'EUR', 'Z', 'W', 0, '')");
            var l = ExportUms.Zeilen(db, 1, "1:3:", false, "\t");
            Assert.Equal(2, l.Count);
            Assert.Equal("Buchungstag\tValuta\tKonto\tName\tVerwendungszweck\tBetrag\tWährung\tKategorie\tNotiz", l[0]);
            Assert.Equal("01.03.2024\t01.03.2024\t202051\tStadtwerke\tAbschlag März\t-45,50\tEUR\tHaushalt:Strom\t\"a\"\"b\"", l[1]);
            db.Close();
        }

        // 025 GridDef from an analysis (AuswData): row 0 of the table is the header of the columns, each other row
        // becomes a grid row that shows the texts of its cells.
        [Fact]
        public void GridAusAuswertungZeigtDieZeilenMitIhrenTexten() => OptionTests.ImWpf(GridAusAuswertung);     // GridDef holds WPF brushes

        static void GridAusAuswertung()
        {
            var t = new AuswDataTable();
            foreach (string[] z in new[] { new[] { "Kategorie", "Jan 24" }, new[] { "Haushalt", "-10,00" }, new[] { "Gehalt", "2000,00" } })
            {
                var r = new AuswDataRow();
                for (int c = 0; c < z.Length; c++) r.Add(new AuswDataCell(c, z[c], 0, false, false));
                t.Add(r);
            }
            var g = new GridDef(new AuswData { cData = t });
            Assert.Equal(new[] { "Kategorie", "Jan 24" }, g.Columns.Select(c => c.Title));
            Assert.Equal(new[] { "Haushalt", "-10,00", "Gehalt", "2000,00" }, g.Display.SelectMany(r => r.Cells).Select(c => c.cell));
        }

        // 039 MibelixText: with exactly one payee found, each earlier payment to him is offered with
        // amount and purpose; choosing it fills the payee's account data and the payment's own text.
        [Fact]
        public void AutoVervollstaendigungBietetFruehereZahlungenDesEmpfaengers()
        {
            Connection db = NeueDb();
            db.Execute("INSERT INTO Empfänger (ID, Name, KontoNummer, Bankleitzahl, BankName, Vwz, Kategorie) VALUES (5, 'Stadtwerke', 'DE02120300000000202051', 'BYLADEM1001', 'DKB', 'alt', 1)");
            db.Execute("INSERT INTO Zahlungen (ID, EmpfID, Typ, Betrag, Vwz, Kategorie) VALUES (9, 5, 0, '45,50', 'Abschlag März', 2)");
            var rs = new RecordSet("SELECT * FROM Empfänger WHERE Name Like 'Stadt%'", db);
            var rs2 = new RecordSet("SELECT * FROM Zahlungen WHERE EmpfId = 5 AND Typ = 0", db);
            var e = new Entry(eAutoCompleteModus.Name, rs, rs2);
            Assert.Equal("Stadtwerke  45,50  Abschlag März", e.ToString());
            Assert.Equal("DE02120300000000202051", e.IBAN);
            Assert.Equal("BYLADEM1001", e.BIC);
            Assert.Equal(9, e.ZahlId);
            Assert.Equal(2, e.KatId);
            Assert.Equal("Abschlag März", e.Vwz);
            db.Close();
        }

        // Bank-code completion (039 MibelixText in the payment form, 004 frmChipcardVerwaltung): 036 Global.Init copies FixData/blz.ai8
        // to the all-users folder, the form opens the copy without a key; a typed start of a bank code brings the bank.
        [Fact]
        public void BankleitzahlWirdAusDerBlzDatenbankVervollstaendigt()
        {
            string kopie = Path.Combine(Path.GetTempPath(), "blz" + Guid.NewGuid().ToString("N") + ".ai8");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "blz.ai8"), kopie);
            var db = new Connection(kopie);
            var rs = new RecordSet("SELECT * FROM banken8 WHERE BLZ Like '1002%'", db);
            Assert.Equal(1, rs.RecordCount);
            var e = new Entry(eAutoCompleteModus.BLZ, rs, (Mibelix.Banco.Procs.MibelixKategorien)null);
            Assert.Equal("10020030  Stand-in Bank Berlin", e.MainText);
            Assert.Equal("STDIDEB1XXX", e.BIC);
            db.Close();
        }
    }
}
