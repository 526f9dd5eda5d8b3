/*
 * Runs the banking import and export code end to end against a fresh user database for each test.
 * MT940 and camt.053 statements go through MibelixWriteToDB.WriteToDatabase into Umsätze, and the
 * tests then check amounts, running balances, rule categories, split templates and open items.
 * Other tests write and re-read SEPA pain files, DTAZV records and MT502 securities orders through
 * their generators and parsers, and read ZUGFeRD invoice data out of PDF files. The remaining
 * tests check the SepaCheck helpers, rule application and category lookup. Amounts are compared as
 * comma-formatted strings, which is why the constructor sets the German culture before each test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Serialize;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// Kontoauszüge (MT940, camt.053) über MibelixWriteToDB in eine neue Benutzer-Datenbank,
    /// SEPA-Datei schreiben und lesen, Regeln.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// Statement for account 0532013000 with an opening credit balance of 1000,00, a card debit
        /// of 50,25 and a salary credit of 1500, closing at 2449,75. The REWE purpose text is split
        /// by a CRLF inside "1\r\n23", and the import must join it back to "123".
        /// </summary>
        private const string MT940 =
            ":20:STARTUMS\r\n:25:37040044/0532013000\r\n:28C:00001/001\r\n:60F:C240102EUR1000,00\r\n" +
            ":61:2401030103DR50,25NMSCNONREF//BANKREF1\r\n" +
            ":86:106?00KARTENZAHLUNG?10931?20EREF+4711?21SVWZ+REWE SAGT DANKE 1\r\n23?30COBADEFFXXX?31DE02500105170137075030?32REWE Markt GmbH\r\n" +
            ":61:2401040104CR1500,NTRFNONREF\r\n" +
            ":86:166?00GUTSCHRIFT?20SVWZ+Gehalt Januar?32Firma Muster AG\r\n" +
            ":62F:C240104EUR2449,75\r\n-\r\n";

        /// <summary>
        /// Statement for IBAN DE89370400440532013000 with a PRCD opening balance of 500.00, a
        /// direct debit of 80.00 and a credit of 19.99, closing at a CLBD balance of 439.99. Only
        /// the debit carries a mandate reference and an end-to-end ID.
        /// </summary>
        private const string CAMT053 =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt>" +
            "<GrpHdr><MsgId>M1</MsgId></GrpHdr><Stmt><Id>S1</Id><LglSeqNb>5</LglSeqNb>" +
            "<Acct><Id><IBAN>DE89370400440532013000</IBAN></Id><Ccy>EUR</Ccy></Acct>" +
            "<Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">500.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2024-01-31</Dt></Dt></Bal>" +
            "<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">439.99</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2024-02-02</Dt></Dt></Bal>" +
            "<Ntry><Amt Ccy=\"EUR\">80.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2024-02-01</Dt></BookgDt><ValDt><Dt>2024-02-01</Dt></ValDt>" +
            "<NtryDtls><TxDtls><Refs><EndToEndId>E2E-1</EndToEndId><MndtId>M-77</MndtId></Refs>" +
            "<RltdPties><Cdtr><Nm>Stadtwerke Musterstadt</Nm></Cdtr><CdtrAcct><Id><IBAN>DE02500105170137075030</IBAN></Id></CdtrAcct></RltdPties>" +
            "<RmtInf><Ustrd>Abschlag Strom Februar</Ustrd></RmtInf></TxDtls></NtryDtls><AddtlNtryInf>LASTSCHRIFT</AddtlNtryInf></Ntry>" +
            "<Ntry><Amt Ccy=\"EUR\">19.99</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2024-02-02</Dt></BookgDt><ValDt><Dt>2024-02-02</Dt></ValDt>" +
            "<NtryDtls><TxDtls><RltdPties><Dbtr><Nm>Max Mustermann</Nm></Dbtr><DbtrAcct><Id><IBAN>DE02500105170137075030</IBAN></Id></DbtrAcct></RltdPties>" +
            "<RmtInf><Ustrd>Rueckzahlung</Ustrd></RmtInf></TxDtls></NtryDtls><AddtlNtryInf>GUTSCHRIFT</AddtlNtryInf></Ntry>" +
            "</Stmt></BkToCstmrStmt></Document>";

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test method.
        /// CurrentCulture applies to the current thread only, which is why the UI-thread test sets
        /// it again on its own thread.
        /// </summary>
        public ParserTests()
        {
            // Das Programm läuft deutsch (Beträge mit Komma); angemeldeter Benutzer mit Standard-Optionen.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            MibelixOption.Serializer = new MibelixSerializer();
            // Each test gets a freshly created serializer with a new CurrentUser assigned to it.
            MibelixOption.Serializer.CurUser = new CurrentUser();
        }

        // Neue Benutzer-Datenbank wie im Programm (Kopie von HbLeer.new, geöffnet über clsSecure) mit einem Konto.
        private static Connection NeueDb()
        {
            Connection db = DbTests.OpenConnection(DbTests.NeueDb());
            // The filter ID = 0 selects no rows, so the record set is used only as a handle for
            // appending account 1.
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1);
            // This number matches the account part of the MT940 :25: field (37040044/0532013000).
            // Every import in this class writes to account ID 1.
            rs.SetValue("Kontonummer", "0532013000");
            rs.Update();
            return db;
        }

        /// <summary>
        /// No-op progress callback passed to WriteToDatabase and WriteToDB. Status, percent and
        /// text are ignored.
        /// </summary>
        private static void Callback(int Status, double percent, string text) { }

        [Fact]
        public void MT940_wird_mit_Regel_in_Umsaetze_geschrieben()
        {
            Connection db = NeueDb();
            RecordSet rsRegel = new RecordSet("SELECT * FROM Regeln WHERE ID = 0", db);
            rsRegel.AddNew();
            rsRegel.SetLong("ID", 1);
            rsRegel.SetLong("Nr", 1);
            rsRegel.SetLong("Typ", 0);
            rsRegel.SetLong("KatID", 7);
            // The booking's name is upper case and this pattern is lower case, so the expected
            // category 7 on the REWE booking shows that the match ignores case.
            rsRegel.SetValue("Regel", "E=*rewe");
            // Splitbuchungsvorlage (Buchung 20231201.0001, geteilt 600/400) für das Gehalt
            rsRegel.AddNew();
            rsRegel.SetLong("ID", 2);
            rsRegel.SetLong("Nr", 2);
            // This rule's V pattern *gehalt hits the salary. Its Daten point at booking
            // 20231201.0001, whose split rows are inserted below.
            rsRegel.SetLong("Typ", 4);
            rsRegel.SetValue("Regel", "V=*gehalt");
            rsRegel.SetValue("Daten", "1\t20231201.0001");
            rsRegel.Update();
            RecordSet rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE ID = 0", db);
            // The two rows of 600,00 and 400,00 under booking 20231201.0001 form the template,
            // with categories 3 and 4.
            foreach (var z in new[] { new { ID = 1, Betrag = "600,00", Kat = 3 }, new { ID = 2, Betrag = "400,00", Kat = 4 } })
            {
                rsZus.AddNew();
                rsZus.SetLong("ID", z.ID);
                rsZus.SetLong("KontoID", 1);
                rsZus.SetLong("Typ", 1);
                rsZus.SetValue("BuchungsID", "20231201.0001");
                rsZus.SetValue("Betrag", z.Betrag);
                rsZus.SetLong("Kategorie", z.Kat);
            }
            rsZus.Update();

            // The first import writes both bookings, their running balances and the account
            // balance.
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, MT940, false, db, Callback));
            // derselbe Auszug noch einmal abgerufen: die Tage werden ersetzt, nicht verdoppelt
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, MT940, false, db, Callback));

            // Ordering by BuchungsID puts the 3 January debit first and the 4 January credit
            // second.
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY BuchungsID", db);
            Assert.Equal(2, rs.RecordCount);
            // The DR mark turns 50,25 into a negative amount. The :61: value date 240103 becomes
            // 20240103.
            Assert.Equal("-50,25", rs.GetValue("Betrag"));
            Assert.Equal("20240103", rs.GetValue("BuchungsDatum"));
            Assert.Equal("REWE Markt GmbH", rs.GetValue("Name"));
            Assert.Equal("REWE SAGT DANKE 123", rs.GetValue("VWZ"));
            // EREF+ in subfield ?20 supplies the end-to-end ID, and subfield ?31 supplies the
            // counterpart IBAN.
            Assert.Equal("4711", rs.GetValue("EndToEndId"));
            Assert.Equal("DE02500105170137075030", rs.GetValue("KontoNummer"));
            // Running balance: 1000,00 − 50,25 = 949,75 after the debit, then + 1500,00 = 2449,75
            // after the salary, which equals the :62F: closing balance.
            Assert.Equal("949,75", rs.GetValue("SaldoNach"));
            Assert.Equal(7, rs.GetLong("Kategorie"));
            rs.MoveNext();
            Assert.Equal("1500,00", rs.GetValue("Betrag"));
            Assert.Equal("Firma Muster AG", rs.GetValue("Name"));
            // The salary stays at category 0 because rule 1 does not match it. Its categories live
            // in the split rows checked below.
            Assert.Equal(0, rs.GetLong("Kategorie"));
            Assert.Equal("2449,75", rs.GetValue("SaldoNach"));
            Assert.Equal(2, rs.GetLong("EditStatus"));
            // The split rows are looked up by the new booking's own BuchungsID, so the template
            // must have been copied onto it.
            RecordSet rsSplit = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + rs.GetValue("BuchungsID") + "' ORDER BY ID", db);
            Assert.Equal(2, rsSplit.RecordCount);
            // The template totals 1000,00 but the salary is 1500,00. The expected 900,00 for the
            // first part equals 600,00 × 1500 / 1000, so the parts are scaled to the new amount.
            Assert.Equal("900,00", rsSplit.GetValue("Betrag"));
            Assert.Equal(3, rsSplit.GetLong("Kategorie"));
            // The account's Saldo ends at the statement's closing balance.
            Assert.Equal("2449,75", new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue("Saldo"));
            db.Close();
        }

        [Fact]
        public void Scheitert_das_Schreiben_bleiben_die_ersetzten_Tage_stehen()
        {
            Connection db = NeueDb();
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, MT940, false, db, Callback));
            // derselbe Auszug noch einmal, das Gehalt lässt sich nicht schreiben (Platte voll)
            db.Execute("CREATE TRIGGER voll BEFORE INSERT ON Umsätze WHEN NEW.Betrag = '1500,00' BEGIN SELECT RAISE(ABORT, 'database or disk is full'); END");
            // The failure opens a form, so the import runs through UiThread.Run. The text "message
            // still open" is the assertion message shown when Run returns false.
            Assert.True(UiThread.Run(() =>
            {
                // CurrentCulture is per thread, so the German culture must be set again here for
                // the comma amounts.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var t = new System.Windows.Forms.Timer { Interval = 50 };      // der Benutzer schließt die Fehlermeldung
                // Every 50 ms the timer closes all open forms, which lets the blocking error
                // dialog return.
                t.Tick += (o, e) => { foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) f.Close(); };
                t.Start();
                // Stopping the timer in finally keeps it from closing forms after the import has
                // returned.
                try { return MibelixWriteToDB.WriteToDatabase(1, MT940, false, db, Callback); } finally { t.Stop(); }
            }, out bool ok, out Exception fehler), "message still open");
            // No exception escapes the import; the failure arrives only as the false result in ok.
            Assert.Null(fehler);
            Assert.False(ok);
            db.Close();
            // gelöscht wurde nichts: beide Tage stehen nach dem Wiederöffnen wie zuvor in der Datenbank
            db = DbTests.OpenConnection(db.DBPath());
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY BuchungsID", db);
            Assert.Equal(2, rs.RecordCount);
            Assert.Equal("-50,25", rs.GetValue("Betrag"));
            rs.MoveNext();
            Assert.Equal("1500,00", rs.GetValue("Betrag"));
            db.Close();
        }

        [Fact]
        public void CAMT053_wird_in_Umsaetze_geschrieben()
        {
            Connection db = NeueDb();
            // The boolean is true for this XML statement, where the MT940 tests pass false.
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, CAMT053, true, db, Callback));

            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY BuchungsID", db);
            Assert.Equal(2, rs.RecordCount);
            // DBIT yields the negative amount -80,00, and the ISO date 2024-02-01 is stored as
            // 20240201.
            Assert.Equal("-80,00", rs.GetValue("Betrag"));
            Assert.Equal("20240201", rs.GetValue("BuchungsDatum"));
            Assert.Equal("Stadtwerke Musterstadt", rs.GetValue("Name"));
            Assert.Equal("Abschlag Strom Februar", rs.GetValue("VWZ"));
            // The mandate reference comes from MndtId in Refs.
            Assert.Equal("M-77", rs.GetValue("MandatsRef"));
            // 500,00 − 80,00 = 420,00 after the debit. Adding 19,99 gives the CLBD balance of
            // 439,99, which is checked as Saldo below.
            Assert.Equal("420,00", rs.GetValue("SaldoNach"));
            rs.MoveNext();
            Assert.Equal("19,99", rs.GetValue("Betrag"));
            Assert.Equal("Max Mustermann", rs.GetValue("Name"));
            Assert.Equal("439,99", new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue("Saldo"));
            db.Close();
        }

        [Fact]
        public void CAMT053_mit_IBAN_liest_das_Konto_hinter_einem_fremden_Auszug()
        {
            // EBICS C53 liefert die Auszüge aller Konten in einem Block; hier steht ein fremdes Konto vor dem gesuchten.
            string fremd = "<Stmt><Id>S0</Id><Acct><Id><IBAN>DE12500105170648489890</IBAN></Id><Ccy>EUR</Ccy></Acct>" +
                "<Ntry><Amt Ccy=\"EUR\">5.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><BookgDt><Dt>2024-02-01</Dt></BookgDt>" +
                "<NtryDtls><TxDtls><RmtInf><Ustrd>Fremd</Ustrd></RmtInf></TxDtls></NtryDtls></Ntry></Stmt>";
            // S0 is placed before S1 and the wanted IBAN is passed. The parser must therefore skip
            // S0's 5.00 entry and return only S1's two entries.
            MibelixCAMT camt = new MibelixCAMT(CAMT053.Replace("<Stmt><Id>S1</Id>", fremd + "<Stmt><Id>S1</Id>"), "DE89370400440532013000");
            Assert.Equal(new[] { "-80,00", "19,99" }, camt.Umsaetze.Select(u => u.Betrag.Wert));
            // Every returned entry must be tagged with the wanted IBAN, not the foreign one.
            Assert.All(camt.Umsaetze, u => Assert.Equal("DE89370400440532013000", u.Konto.IBAN));
        }

        [Fact]
        public void Offener_Posten_mit_anderem_Gegenkonto_bleibt_stehen()
        {
            Connection db = NeueDb();
            // gleicher Betrag wie die Lastschrift der Stadtwerke, aber an ein anderes Konto
            RecordSet rsOffen = new RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = 0", db);
            rsOffen.AddNew();
            rsOffen.SetLong("ID", 1);
            rsOffen.SetLong("KontoID", 1);
            rsOffen.SetLong("Typ", 0);
            // The amount -80,00 equals the Stadtwerke debit, so only the different counterpart
            // IBAN keeps this open item from being matched.
            rsOffen.SetValue("Betrag", "-80,00");
            rsOffen.SetValue("Name", "Wohnbau eG");
            rsOffen.SetValue("KontoNummer", "DE12500105170648489890");
            rsOffen.Update();

            Assert.True(MibelixWriteToDB.WriteToDatabase(1, CAMT053, true, db, Callback));
            // The open item is still there after the import.
            Assert.Equal(1, new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = 1", db).RecordCount);
            db.Close();
        }

        [Fact]
        public void Fehlerhafter_Auszug_wird_abgewiesen()
        {
            Connection db = NeueDb();
            // :61: ohne Betrag: der ganze Auszug wird verworfen, in die Datenbank kommt nichts.
            string kaputt = MT940.Replace("DR50,25NMSC", "DRNMSC");
            // The parser drops the whole statement rather than just the broken line, so even the
            // intact salary booking is missing.
            Assert.Empty(new MibelixMT940(kaputt).Umsaetze);
            Assert.False(MibelixWriteToDB.WriteToDatabase(1, kaputt, false, db, Callback));
            // The failed import writes no rows at all.
            Assert.Equal(0, new RecordSet("SELECT * FROM Umsätze", db).RecordCount);
            db.Close();
        }

        [Fact]
        public void SEPA_Ueberweisung_wird_geschrieben_und_gelesen()
        {
            MibelixSepa sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
            MibelixAuftrag a = new MibelixAuftrag();
            a.AuftragGeber = "Erika Mustermann";
            a.Konto.IBAN = "DE89370400440532013000";
            a.Konto.BIC = "COBADEFFXXX";
            a.GegenKonto.IBAN = "DE02500105170137075030";
            a.GegenKonto.BIC = "INGDDEFFXXX";
            // The amount is entered with a single decimal and is read back below as 1234,50.
            a.Betrag.Wert = "1234,5";
            a.Empfaenger = "Hans Müller";
            a.Verwendungszweck = "Rechnung 42";
            a.EndToEndID = "E2E-42";
            a.AusfDatum = "20240315";
            sepa.Add(a);
            // The ATSEPAV31 version must produce a pain.001.001.03 document.
            string xml = sepa.GenerateXML(mibelixXMLFormat.standard, mibelixXMLVersion.ATSEPAV31);
            Assert.Contains("pain.001.001.03", xml);

            // The string constructor parses the generated XML back into orders.
            MibelixSepa gelesen = new MibelixSepa(xml);
            Assert.Equal(1, gelesen.Count);
            MibelixAuftrag b = gelesen.Auftrag(0);
            Assert.Equal("1234,50", b.Betrag.Wert);
            Assert.Equal("DE02500105170137075030", b.GegenKonto.IBAN);
            Assert.Equal("DE89370400440532013000", b.Konto.IBAN);
            // Index 0 selects the first recipient and purpose line.
            Assert.Equal("Hans Müller", b.getEmpfaenger(0));
            Assert.Equal("Rechnung 42", b.getVerwendungszweck(0));
            Assert.Equal("20240315", b.AusfDatum);
        }

        [Fact]
        public void SEPA_Lastschrift_3_2_4_traegt_den_Namen_ihres_Schemas()
        {
            MibelixSepa sepa = new MibelixSepa(mibelixGutLastKennung.Lastschrift);
            MibelixAuftrag a = new MibelixAuftrag();
            a.AuftragGeber = "Sportverein Musterstadt";
            a.Konto.IBAN = "DE89370400440532013000";
            a.Konto.BIC = "COBADEFFXXX";
            a.GegenKonto.IBAN = "DE02500105170137075030";
            a.GegenKonto.BIC = "INGDDEFFXXX";
            a.Betrag.Wert = "30";
            a.Empfaenger = "Hans Müller";
            a.Verwendungszweck = "Beitrag 2024";
            a.Mandatsref = "M-1";
            a.DtOfSgntr = "20230101";
            // A creditor ID that the SepaCheck test accepts as valid.
            a.GläubigerID = "DE98ZZZ09999999999";
            a.AusfDatum = "20240315";
            sepa.Add(a);
            XDocument xml = XDocument.Parse(sepa.GenerateXML(mibelixXMLFormat.standard, mibelixXMLVersion.anlage_3_2_4));
            // Single() requires the root to have exactly one child element. That element's local
            // name and namespace must both carry pain.008.002.01.
            Assert.Equal(XName.Get("pain.008.002.01", "urn:swift:xsd:$pain.008.002.01"), xml.Root.Elements().Single().Name);
        }

        [Fact]
        public void ZUGFeRD_Rechnung_gibt_ID_und_Name_heraus()
        {
            string datei = Path.GetTempFileName();
            // The file holds a PDF header, a plain ZUGFeRD XML fragment and the end marker, with
            // no PDF object structure. The reader must find ID and Name in it all the same.
            File.WriteAllText(datei, "%PDF-1.4\n<rsm:CrossIndustryDocument xmlns:rsm=\"urn:ferd:CrossIndustryDocument:invoice:1p0\" " +
                "xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:12\"><ram:ID>RE-4711</ram:ID><ram:Name>RECHNUNG</ram:Name>" +
                "</rsm:CrossIndustryDocument>\n%%EOF\n");
            MibelixZUGFeRD z = new MibelixZUGFeRD(datei);
            // Comparing one object array checks OK, ID and Name together in a single assertion.
            Assert.Equal(new object[] { true, "RE-4711", "RECHNUNG" }, new object[] { z.OK, z.ID, z.Name });
        }

        [Fact]
        public void ZUGFeRD_Rechnung_im_gepackten_Strom_wird_gefunden()
        {
            string datei = Path.GetTempFileName();
            MemoryStream gepackt = new MemoryStream();
            // Leaving the using block closes the DeflateStream and flushes its last compressed
            // bytes. This is why gepackt.ToArray() is called only afterwards.
            using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(gepackt, System.IO.Compression.CompressionMode.Compress))
            {
                byte[] xml = System.Text.Encoding.UTF8.GetBytes("<rsm:CrossIndustryDocument xmlns:rsm=\"urn:ferd:CrossIndustryDocument:invoice:1p0\" " +
                    "xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:12\"><ram:ID>RE-4712</ram:ID><ram:Name>RECHNUNG</ram:Name>" +
                    "</rsm:CrossIndustryDocument>");
                ds.Write(xml, 0, xml.Length);
            }
            // The compressed XML sits inside a stream object marked /FlateDecode, after two fixed
            // bytes. The reader must inflate the stream to find invoice RE-4712.
            byte[] pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj\n<< /Type /EmbeddedFile /Filter /FlateDecode >>\nstream\n")
                .Concat(new byte[] { 0x78, 0x9C }).Concat(gepackt.ToArray()).Concat(System.Text.Encoding.ASCII.GetBytes("\nendstream\nendobj\n%%EOF\n")).ToArray();
            File.WriteAllBytes(datei, pdf);
            MibelixZUGFeRD z = new MibelixZUGFeRD(datei);
            Assert.Equal(new object[] { true, "RE-4712", "RECHNUNG" }, new object[] { z.OK, z.ID, z.Name });
        }

        [Fact]
        public void DTAZV_Auslandsauftrag_wird_geschrieben_und_gelesen()
        {
            MibelixDTAZVDaten d = new MibelixDTAZVDaten();
            d.Konto.BLZ = "37040044";
            d.Konto.Nummer = "532013000";
            d.Auftraggeber.Name = "Erika Mustermann";
            d.GegenKonto.BIC = "CHASUS33";
            d.GegenKonto.Nummer = "123456789";
            d.GegenBank.Name = "JPMorgan Chase";
            d.Empfaenger.Name = "John Smith";
            d.Empfaenger.Land = "US";
            // The amount is entered as 250,5 USD and read back as 250,50.
            d.Betrag.Wert = "250,5";
            d.Betrag.Waehrung = "USD";
            d.VWZ.Add("Invoice 7");
            d.Entgelt = "00";
            d.AusfDatum = new DateTime(2024, 3, 15);
            string s = new MibelixDTAZV(d).DTAZV;
            // The generated text must be exactly 256 + 768 + 256 = 1280 characters long.
            Assert.Equal(256 + 768 + 256, s.Length);

            MibelixDTAZVDaten r = new MibelixDTAZV(s, false).Data;
            Assert.Equal("250,50", r.Betrag.Wert);
            Assert.Equal("USD", r.Betrag.Waehrung);
            Assert.Equal("123456789", r.GegenKonto.Nummer);
            Assert.Equal("John Smith", r.Empfaenger.Name);
            Assert.Equal("Invoice 7", r.VWZ.GetAll());
            Assert.Equal(new DateTime(2024, 3, 15), r.AusfDatum);
            // Cutting the text to 500 characters makes it unreadable, and Data is then null
            // instead of a partial order.
            Assert.Null(new MibelixDTAZV(s.Substring(0, 500), false).Data);
        }

        // Wertpapierorder wie pageDepotKauf sie füllt; GenerateMT502 schreibt sie, Parse liest sie (037 MibelixDepot.WriteOrderToDatabase).
        private static MibelixMT502 Order(string limitArt, string sonder, string guelt)
        {
            // A fixed purchase of 5 SAP SE units on XETR. Only the limit type, the special
            // condition and the validity vary between tests.
            MibelixMT502 o = new MibelixMT502 { Buy = true, ISIN = "DE0007164600", WKN = "716460", WPName = "SAP SE", Anzahl = "5", AnzahlTyp = "UNIT", Kaufpreis = "",
                Boerse = "XETR", LimitArt = limitArt, KursArt = "AUCT", SonderBed = sonder, LimitGuelt = guelt, LimitDatum = "", Fon = "" };
            // Market orders (MAKT) get no limit price. Every other limit type gets 190,00 EUR,
            // which the price-block test reads back.
            if (limitArt != "MAKT") { o.LimitPreis.Wert = "190,00"; o.LimitPreis.Datum = "LIMI"; o.LimitPreis.Waehrung = "EUR"; }
            o.DepotKonto.Nummer = "1234567"; o.DepotKonto.BLZ = "37040044";
            o.Geldzahlung.Nummer = "532013000"; o.Geldzahlung.BLZ = "37040044";
            return o;
        }

        [Fact]
        public void MT502_Sonderbedingung_ist_das_zweite_TOOR_Feld()
        {
            MibelixMT502 p = new MibelixMT502();
            // With an empty special condition the order carries only the limit type, and the
            // parser must leave SonderBed empty rather than fill it from another field.
            Assert.True(p.Parse(Order("LMTO", "", "GDAY").GenerateMT502(3)));
            Assert.True(string.IsNullOrEmpty(p.SonderBed));     // nur die Limitart
            p = new MibelixMT502();
            Assert.True(p.Parse(Order("LMTO", "ALNO", "GDAY").GenerateMT502(3)));
            // With ALNO, the first TOOR value lands in LimitArt and the second in SonderBed.
            Assert.Equal(new[] { "LMTO", "ALNO" }, new[] { p.LimitArt, p.SonderBed });
        }

        [Fact]
        public void MT502_Bestensorder_ohne_Gueltigkeit_wird_gelesen()
        {
            MibelixMT502 p = new MibelixMT502();
            Assert.True(p.Parse(Order("MAKT", "", "").GenerateMT502(2)));     // TRADPRTY steht im Auftragsblock vor der Stelle, an der der Block in der Nachricht beginnt
            // Besides the limit type, the quantity and the ISIN must also survive.
            Assert.Equal(new[] { "MAKT", "5", "DE0007164600" }, new[] { p.LimitArt, p.Anzahl, p.ISIN });
        }

        [Fact]
        public void MT502_Limitorder_der_Version_1_wird_gelesen()
        {
            MibelixMT502 p = new MibelixMT502();
            Assert.True(p.Parse(Order("LMTO", "ALNO", "GDAY").GenerateMT502(1)));     // TOOR und TILI mit 22H
            Assert.Equal(new[] { "LMTO", "ALNO", "GDAY" }, new[] { p.LimitArt, p.SonderBed, p.LimitGuelt });
        }

        [Fact]
        public void MT502_Version_1_ohne_Verrechnungskonto_behaelt_die_Telefonnummer()
        {
            MibelixMT502 o = Order("LMTO", "", "GDAY");
            o.Geldzahlung.BLZ = ""; o.Geldzahlung.Nummer = ""; o.Fon = "0301234567";     // kein Verrechnungskonto gewählt
            MibelixMT502 p = new MibelixMT502();
            Assert.True(p.Parse(o.GenerateMT502(1)));
            // The BLZ stays empty and the phone number survives the round trip in version 1.
            Assert.Equal(new[] { "", "0301234567" }, new[] { p.Geldzahlung.BLZ, p.Fon });
        }

        [Fact]
        public void MT502_Gueltigkeitsdatum_wird_gelesen()
        {
            MibelixMT502 o = Order("LMTO", "", "GTHD");
            o.LimitDatum = "20251231";     // wie pageDepotKauf es aus dem Datumsfeld schreibt
            MibelixMT502 p = new MibelixMT502();
            Assert.True(p.Parse(o.GenerateMT502(3)));
            // The validity date comes back unchanged.
            Assert.Equal("20251231", p.LimitDatum);
        }

        [Fact]
        public void MT502_freier_und_ausserboerslicher_Handelsplatz_wird_gelesen()
        {
            foreach (string boerse in new[] { "FREE", "OTCO" })     // erster Eintrag der Börsenliste und "Außerbörslich"
            {
                MibelixMT502 o = Order("MAKT", "", "GDAY");
                // Only the trading venue differs from a standard market order.
                o.Boerse = boerse;
                MibelixMT502 p = new MibelixMT502();
                Assert.True(p.Parse(o.GenerateMT502(5)));     // Standard-Aufbau ab HKWPO Version 5
                Assert.Equal(boerse, p.Boerse);
            }
        }

        [Fact]
        public void MT502_Standard_Preisblock_wird_geoeffnet_und_geschlossen()
        {
            Assert.DoesNotContain(":16S:PRIC", Order("MAKT", "", "GDAY").GenerateMT502(5));     // Bestens: kein Preisblock
            MibelixMT502 p = new MibelixMT502();
            // STLI is not MAKT, so Order sets the 190,00 limit price. The price block is written,
            // and it must be closed for parsing to succeed.
            Assert.True(p.Parse(Order("STLI", "", "GDAY").GenerateMT502(5)));
            Assert.Equal(new[] { "STLI", "190,00" }, new[] { p.LimitArt, p.LimitPreis.Wert });
        }

        /// <summary>
        /// The test also checks SEPAVorlaufDatum. One TARGET day after Thursday 28.03.2024 skips
        /// Good Friday, the weekend and Easter Monday, which gives Tuesday 02.04.2024.
        /// </summary>
        [Fact]
        public void SepaCheck_IBAN_GlaeubigerID_Vorlauf()
        {
            string iban = "", bic = "";
            // Bank code and account number are turned into the IBAN. Both results come back
            // through the ref parameters.
            SepaCheck.GetIBANandBICFromKonto("37040044", "532013000", ref iban, ref bic);
            Assert.Equal("DE89370400440532013000", iban);
            // Groups of four separated by spaces are accepted.
            Assert.True(SepaCheck.IsIBAN("DE89 3704 0044 0532 0130 00"));
            // Changing the check digits from 89 to 88 makes the mod-97 check fail.
            Assert.False(SepaCheck.IsIBAN("DE88370400440532013000"));
            bic = "COBADEFFXXX";
            // An Austrian IBAN paired with a German BIC is rejected.
            Assert.False(SepaCheck.CheckIBANBIC("AT611904300234573201", ref bic));
            Assert.True(SepaCheck.CheckGlaubigerID("DE98ZZZ09999999999"));
            // Check digits 98 are valid for this creditor ID; 97 is not.
            Assert.False(SepaCheck.CheckGlaubigerID("DE97ZZZ09999999999"));
            // Karfreitag und Ostermontag sind keine TARGET-Tage.
            Assert.Equal("02.04.2024", SepaCheck.SEPAVorlaufDatum(new DateTime(2024, 3, 28), 1));
        }

        [Fact]
        public void Regeln_verneint_Betrag_und_Konto()
        {
            Connection db = NeueDb();
            // The two MT940 bookings are imported first so that the rules have data to act on.
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, MT940, false, db, Callback));
            RecordSet rsRegel = new RecordSet("SELECT * FROM Regeln WHERE ID = 0", db);
            // 2: Name enthält nicht REWE und Betrag größer 1000; 3: gilt nur für Konto 2.
            foreach (var r in new[] { new { ID = 2, Konto = 0, Kat = 8, Regel = "EN*rewe~B>*1000,00" }, new { ID = 3, Konto = 2, Kat = 9, Regel = "A=*rewe" } })
            {
                rsRegel.AddNew();
                rsRegel.SetLong("ID", r.ID);
                rsRegel.SetLong("Nr", r.ID);
                // Rule 2 has KontoID 0 and rule 3 has KontoID 2. All bookings belong to account 1,
                // so rule 3 must not apply even though its pattern matches REWE.
                rsRegel.SetLong("KontoID", r.Konto);
                rsRegel.SetLong("Typ", 0);
                rsRegel.SetLong("KatID", r.Kat);
                rsRegel.SetValue("Regel", r.Regel);
            }
            rsRegel.Update();

            MibelixRegeln regeln = new MibelixRegeln(new RecordSet("SELECT * FROM Regeln", db), false);
            // The expected 1 is the one booking that rule 2 hits: the salary, whose name lacks
            // REWE and whose 1500,00 exceeds 1000,00. The REWE debit fails the negated name test.
            Assert.Equal(1, regeln.UmsRegelnAnwenden(new[] { 2, 3 }, 0, true));
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE Kategorie = 8", db);
            // Exactly one booking now has category 8, and it is the salary.
            Assert.Equal(1, rs.RecordCount);
            Assert.Equal("1500,00", rs.GetValue("Betrag"));
            db.Close();
        }

        // Eine Einnahmen-Kategorie aus WriteToDB wird über GetKatID (wie beim Schreiben der Umsätze) wiedergefunden, nicht doppelt angelegt.
        [Fact]
        public void Einnahmen_Kategorie_aus_WriteToDB_wird_wiedergefunden()
        {
            Connection db = NeueDb();
            MibelixKategorie kat = new MibelixKategorie();
            kat.Add(new MibelixKategorieDaten { Name = "Einkommen:Gehalt", Einnahme = true });
            // WriteToDB reports the one category it wrote.
            Assert.Equal(1, kat.WriteToDB(db, Callback));
            // The same name with the income flag set must resolve to ID 2, the ID the test expects
            // for the category just written.
            Assert.Equal(2, new MibelixKategorie().GetKatID("Einkommen:Gehalt", true, new RecordSet("SELECT * FROM Kategorien", db), db, false));
            db.Close();
        }
    }
}
