using System;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Xunit;

namespace Banco.Tests
{
    public class ProcsTests
    {
        // A user database as the program makes it: a copy of HbLeer.new opened through clsSecure.
        static Connection NeueDb() => DbTests.OpenConnection(DbTests.NeueDb());

        static void Buchung(Connection db, string id, string betrag, string saldoVor)
        {
            Assert.Equal(1, db.Execute("INSERT INTO Umsätze (KontoID, BuchungsID, Buchungsdatum, Betrag, SaldoVor) VALUES (1, '"
                + id + "', '" + id.Substring(0, 8) + "', '" + betrag + "', '" + saldoVor + "')"));
        }

        [Fact]
        public void OfflineBookingsGetRunningBalanceAndTheAccountItsEnd()
        {
            Connection db = NeueDb();
            // Offline by its type, as the demo's offline account (OnlineKonto 1); the giro account's balance comes from the bank.
            db.Execute("INSERT INTO Konten (ID, Nr, KontoTyp, OnlineKonto, Saldo) VALUES (1, 1, 2, 1, '0')");
            Buchung(db, "202401100000", "-20,00", "100,00");
            Buchung(db, "202401200000", "5,50", "");
            Buchung(db, "202401200001", "-1000,00", "");
            MibelixProcs.UmsBerechneSaldoAb(1, db, "");
            Assert.Equal("-914,50", new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue("Saldo"));

            // A changed booking: only the balances from its date on are computed again.
            db.Execute("UPDATE Umsätze SET Betrag = '-10,00', SaldoNach = '1,00' WHERE BuchungsID = '202401100000'");
            MibelixProcs.UmsBerechneSaldoAb(1, db, "20240120");
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze ORDER BY BuchungsID", db);
            Assert.Equal("1,00", rs.GetValue("SaldoNach"));
            rs.MoveNext();
            Assert.Equal("1,00", rs.GetValue("SaldoVor"));
            rs.MoveLast();
            Assert.Equal("-993,50", rs.GetValue("SaldoNach"));
            Assert.Equal("20240120", MibelixProcs.GetLastUmsDatum(1, db, false));
            Assert.Equal("20240110", MibelixProcs.GetUmsAbfrageAbDatum(1, "", db, false));
            db.Execute("INSERT INTO Konten (ID, Nr, KontoTyp, OnlineKonto, Saldo) VALUES (2, 2, 1, 0, '50,00')");
            db.Execute("INSERT INTO Umsätze (KontoID, BuchungsID, Buchungsdatum, Betrag, SaldoVor) VALUES (2, '202401100000', '20240110', '-20,00', '70,00')");
            MibelixProcs.UmsBerechneSaldoAb(2, db, "");
            Assert.Equal("50,00", new RecordSet("SELECT * FROM Konten WHERE ID = 2", db).GetValue("Saldo"));

            // Deleted as the grid does (025 LoescheUmsZeile, then pageUmsaetze.Loesche recomputes): the first booking's start
            // balance passes to the next one, and to the account when its last booking is deleted.
            foreach (string saldo in new[] { "-894,50", "-900,00", "100,00" })
            {
                long id = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY BuchungsID", db).GetLong("ID");
                MibelixProcs.UmsVorLoeschen(id, db);
                db.Execute("DELETE FROM Umsätze WHERE ID = @p0", id);
                MibelixProcs.UmsBerechneSaldoAb(1, db, "");
                Assert.Equal(saldo, new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue("Saldo"));
            }
            db.Close();
        }

        [Fact]
        public void AccountsAreLoadedWithTheirBankAccessAndFilteredByType()
        {
            Connection db = NeueDb();
            db.Execute("INSERT INTO BankDaten (ID, Bankleitzahl, BankName, SicherheitsModus, GVs) VALUES (7, '12030000', 'Testbank', 2, 'HKSAL;HKCCS')");
            db.Execute("INSERT INTO Konten (ID, Nr, BankID, KontoNummer, KontoName, KontoTyp, Saldo) VALUES (3, 2, 7, '111', 'Giro', 1, '12,50')");
            db.Execute("INSERT INTO Konten (ID, Nr, BankID, KontoNummer, KontoName, KontoTyp) VALUES (4, 1, 0, '222', '', 2)");
            db.Execute("INSERT INTO Konten (ID, Nr, KontoNummer, KontoTyp) VALUES (5, 0, '333', 1)");
            MibelixKonten konten = new MibelixKonten(db);
            Assert.Equal(new[] { 4, 3 }, konten.Items.ConvertAll(k => k.KontoID).ToArray());
            KontoDaten giro = konten.ItemByID(3);
            Assert.Equal("Testbank", giro.BankName);
            Assert.Equal(HbSecModus.PinTan, giro.SecModus);
            Assert.True(giro.IsZahlKonto);
            Assert.Equal("222", konten.ItemByID(4).KontoName);
            Assert.False(konten.Exists(5));
            konten.Fill(db, mibelixKontoTyp.Offline);
            Assert.Equal(4, konten.Items[0].KontoID);
            Assert.Equal(1, konten.Count);
            db.Close();
        }

        [Fact]
        public void CategoriesFormATreeAfterThePseudoCategories()
        {
            Connection db = NeueDb();
            Assert.Equal(2, new MibelixKategorien(db).Items.Count);
            db.Execute("INSERT INTO Kategorien (ID, Parent, Kategorie, Einnahmen) VALUES (1, 0, 'Haushalt', 0)");
            db.Execute("INSERT INTO Kategorien (ID, Parent, Kategorie, Einnahmen) VALUES (2, 1, 'Strom', 0)");
            MibelixKategorien kats = new MibelixKategorien(db);
            Assert.Equal(3, kats.Items.Count);
            Assert.Equal("Strom", kats.ItemById(1).Childs[0].Name);
            Assert.Equal("Haushalt:Strom", kats.FullName(2));
            Assert.Equal(2, kats.IdByName("strom", 1));
            Assert.Equal("", kats.NameByID(99));
            Assert.Equal(0, new MibelixKategorien(db, false, false).ItemById(1).ParentID);
            db.Close();
        }

        [Fact]
        public void AmountsAreReadInGermanFormStoredWithoutAndShownWithThousands()
        {
            Assert.Equal(1234.56, MibelixProcs.BetragWert("1.234,56"));
            Assert.Equal(-12.5, "-12,5".BetragWert());
            Assert.Equal("1234,50", MibelixProcs.FormatBetrag("1.234,5"));
            Assert.Equal("-1.234,50", MibelixProcs.FormatBetragOut("-1234,5"));
            Assert.Equal("-0,30", MibelixProcs.Betrag2String(-0.3));
        }

        [Fact]
        public void InvalidAmountReadsAsZeroAndPointIsDecimalOnlyWithoutThreeDigits()
        {
            Assert.Equal(0, MibelixProcs.BetragWert("abc"));
            Assert.Equal(0, MibelixProcs.BetragWert(""));
            Assert.Equal(12.5, MibelixProcs.BetragWert("12.50"));
            Assert.Equal(1234, MibelixProcs.BetragWert("1.234"));
        }

        [Fact]
        public void DatesGoToHbciAndBack()
        {
            Assert.Equal("20240131", MibelixProcs.ConvDate2Hbci(new DateTime(2024, 1, 31)));
            Assert.Equal(new DateTime(2024, 1, 31), MibelixProcs.ConvHbci2Date("20240131"));
            Assert.Equal("31.01.2024", MibelixProcs.ConvHbci2DateString("20240131"));
            Assert.Equal("20240131", MibelixProcs.ConvDateString2Hbci("31.01.2024"));
            Assert.Equal("14:30", MibelixProcs.ConvTime2String("143005"));
            Assert.Equal(7, MibelixProcs.HbciDayOfWeek("20240107"));
        }

        [Fact]
        public void InvalidDatesGiveNoDate()
        {
            Assert.Equal(DateTime.MinValue, MibelixProcs.ConvHbci2Date("2024-13"));
            Assert.Equal("", MibelixProcs.ConvDateString2Hbci("kein Datum"));
            Assert.Equal("", MibelixProcs.ConvHbci2DateString(""));
        }

        [Fact]
        public void StringToIntReadsTheLeadingNumberOnly()
        {
            Assert.Equal(12, MibelixProcs.StringToInt("12 Monate"));
            Assert.Equal(-3, MibelixProcs.StringToInt("-3"));
            Assert.Equal(0, MibelixProcs.StringToInt("x1"));
            Assert.Equal("", MibelixProcs.Left("abc", -1));
        }

        [Fact]
        public void IniValueIsWrittenAndReadBack()
        {
            string ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "BanCoZedi.ini");
            Assert.Equal("", clsINIFile.ReadIniValue(ini, "Comm", "IP"));
            clsINIFile.WriteIniValue(ini, "Comm", "IP", "127.0.0.1");
            clsINIFile.WriteIniValue(ini, "USB", "Show", "1");
            clsINIFile.WriteIniValue(ini, "comm", "ip", "127.0.0.2");
            Assert.Equal("127.0.0.2", clsINIFile.ReadIniValue(ini, "COMM", "Ip"));
            Assert.Equal("1", clsINIFile.ReadIniValue(ini, "USB", "Show"));
            Assert.Equal("", clsINIFile.ReadIniValue(ini, "USB", "IP"));
            Assert.Equal(5, File.ReadAllLines(ini).Length);
        }
    }
}
