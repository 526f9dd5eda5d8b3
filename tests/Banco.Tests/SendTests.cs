using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvviDex;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Parser;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// The send path below 027 (whose classes need WPF and cannot load under Mono): the banking engine with its
    /// bank (stand-in, stubs/BankEngine) as 027 drives it, its statements read by the project's MT940 parser
    /// (037), its parameters read by 016 MibelixBPD. The TAN is entered as 027 clsTAN does it: on callback 5
    /// into the request being sent, here computed from the start code like a TAN generator.
    /// </summary>
    public class SendTests
    {
        const string Blz = "10020030", Konto = "1234567890", Empf = "DE27100200301234567891";

        static MibelixHbci Engine(string bank, int tanDazu)
        {
            var hb = new MibelixHbci();
            hb.User.BLZOnline = Blz; hb.User.Benutzer = "muster"; hb.User.PIN = "12345"; hb.User.IPAddress = bank; hb.User.HbciVersion = 300;
            hb.Callback += (ref int art, ref int iVal, ref string text) =>
            {
                if (art != 5) return;
                int start = int.Parse(Regex.Match(text, @"Startcode: (\d{6})").Groups[1].Value);
                hb.Request[hb.RequestSendNr()].TAN = ((start + tanDazu) % 1000000).ToString("000000");
            };
            return hb;
        }

        internal static string NeueBank()
        {
            string datei = Path.GetTempFileName();
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(MibelixHbci).Assembly.Location), "BankEngine", "Bank.xml"), datei, true);
            return datei;
        }

        static MibelixMT940 Abruf(string bank, out string saldo)
        {
            var hb = Engine(bank, 0);
            int s = hb.Saldo.SetItSEPA(-1, Konto, Blz, "EUR", "", "", "");
            int u = hb.Umsatz.SetItSEPA(-1, Konto, Blz, "EUR", "", "", "", false, "20250101", "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            saldo = hb.Request[s].get_Antwort(1).get_Value("Saldo", "Wert");
            hb.Umsatz.Result(u);
            return new MibelixMT940(hb.Umsatz.MT940());
        }

        /// <summary>Sends one SEPA transfer as clsSendHbci fills it; returns the bank's answer (code and text).</summary>
        static string Ueberweise(string bank, int tanDazu)
        {
            var hb = Engine(bank, tanDazu);
            Assert.True(hb.Init(true), hb.Fehler.Text);
            var d = hb.Auftrag.Daten;
            d.Konto.Nummer = Konto; d.Konto.BLZ = Blz;
            d.GegenKonto.Nummer = Empf; d.GegenKonto.BLZ = "STDIDEB1XXX";
            d.Betrag.set_Wert("12,50"); d.Betrag.set_Währung("EUR");
            d.GegenName.set_Item(0, "Erika Muster"); d.Vwz.set_Item(0, "Geschenk");
            int n = hb.Auftrag.SetIt(7, "HKCCS");
            Assert.True(n > 0, hb.Fehler.Text);
            hb.Send();
            return hb.Request[n].Rueckmeldung;
        }

        [Fact]
        public void FetchAnswersTheBanksBookingsAndBalanceAsMT940()
        {
            MibelixMT940 mt = Abruf(NeueBank(), out string saldo);
            Assert.Equal(3, mt.Count);
            Assert.Equal("3035,63", saldo);
            Assert.Equal("3035,63", mt.SchlussSaldo.Wert);
            Assert.Contains(mt.Umsaetze, u => u.Betrag.Wert == "-850,00" && u.Name.GetAll('\t').Contains("Wohnbau"));
        }

        [Fact]
        public void TransferWithTheRightTanIsBookedAndShowsInTheNextFetch()
        {
            string bank = NeueBank();
            Assert.StartsWith("0010", Ueberweise(bank, 271828));
            MibelixMT940 mt = Abruf(bank, out string saldo);
            Assert.Equal(4, mt.Count);
            Assert.Equal("3023,13", saldo);
            Assert.Contains(mt.Umsaetze, u => u.Betrag.Wert == "-12,50" && u.Name.GetAll('\t').Contains("Erika"));
        }

        [Fact]
        public void TransferWithAWrongTanIsRefusedAndNotBooked()
        {
            string bank = NeueBank();
            Assert.StartsWith("9941", Ueberweise(bank, 1));
            Assert.Equal(3, Abruf(bank, out string saldo).Count);
            Assert.Equal("3035,63", saldo);
        }

        [Fact]
        public void BankParametersOfTheDialogAreReadByMibelixBPD()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bpd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var hb = Engine(NeueBank(), 0);
            hb.User.PathAppData = dir;
            Assert.True(hb.Init(false), hb.Fehler.Text);
            var bpd = new MibelixBPD();
            Assert.True(bpd.Load(Blz, 300, dir, true, false));
            Assert.Equal("Stand-in Bank", bpd.BankName);
            Assert.Equal("920", bpd.TANVerfahren.Single().Verfahren);
            Assert.Equal(6, bpd.TANVerfahren[0].TANMaxLen);
            Assert.True(bpd.GVs.IsAllowed("HKCCS"));
            Assert.Equal("Kunden-ID", bpd.GetValue("HIPINS", Elements.HIPINS, SubElements.HIPINSv1KBN));
        }
    }
}
