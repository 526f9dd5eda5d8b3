using System;
using System.IO;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.OpticTan;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Xunit;
using CardReaderGlobal = Mibelix.Banco.CardReader.Global;

namespace Banco.Tests
{
    public class CardsTests
    {
        public CardsTests()
        {
            // every test with a new card: the card-reader stand-in keeps its card in CardReader/Karte.xml beside the library
            string karte = Path.Combine(Path.GetDirectoryName(typeof(MibelixCardReader).Assembly.Location), "CardReader", "Karte.xml");
            if (File.Exists(karte)) File.Delete(karte);
        }

        [Fact]
        public void ErkennungCTAPI_FindetDenLeserDesTreibers()
        {
            // as AutoErkennung: load each ct*.dll, test the terminal, connect to the reader it names
            Assert.True(Alfctapi.LoadCTAPITreiber("/opt/treiber/" + CTAPITreiber.Datei));
            try
            {
                Assert.True(CardReaderGlobal.TestCTAPIReader());
                Assert.Contains(CardReaderGlobal.gReader, new MibelixCardReader().iCard.ListReaders());
                MibelixCardReader reader = new MibelixCardReader();
                reader.iCard.Connect(CardReaderGlobal.gReader, SHARE.SHARED, PROTOCOL.Tx);
                Assert.True(reader.IsConnected());
            }
            finally { Alfctapi.FreeCTAPITreiber(); }
            Assert.False(Alfctapi.LoadCTAPITreiber("/opt/treiber/ctkeiner.dll"));
        }

        [Fact]
        public void PinAendern_MitFalscherAlterPin_WirdAbgelehnt()
        {
            MibelixCardReader reader = new MibelixCardReader();
            reader.iCard.Connect(reader.iCard.ListReaders()[0], SHARE.SCARD_SHARE_SHARED, PROTOCOL.SCARD_PROTOCOL_Tx);
            reader.Session.pin = "99999";
            Assert.False(reader.Chipcard.ChangePIN("54321"));
            Assert.Equal(2002, MibelixError.GetErrorCode());
            // a PIN with a letter is refused the same way
            reader.Session.pin = "12x45";
            Assert.False(reader.Chipcard.ChangePIN("54321"));
            Assert.Equal(2002, MibelixError.GetErrorCode());
            // the PIN stayed: the right old PIN changes it (and back)
            reader.Session.pin = "12345";
            Assert.True(reader.Chipcard.ChangePIN("54321"));
            Assert.True(reader.Chipcard.ChangePIN("12345"));
        }

        [Fact]
        public void Entsperren_MitFalscherPuk_NenntDiePuk()
        {
            MibelixCardReader reader = new MibelixCardReader();
            reader.iCard.Connect(reader.iCard.ListReaders()[0], SHARE.SHARED, PROTOCOL.Tx);
            Assert.False(reader.Chipcard.ResetRetryCounter("54321", "87654321"));
            Assert.StartsWith("Die PUK ist falsch", reader.GetError());
        }

        [Fact]
        public void ChipkarteImAssistenten_ZeigtDieZugaengeAus004_AuchNachNeustart()
        {
            // 004 (frmChipcardVerwaltung.CreateUser) writes an access to the card
            MibelixCardReader reader = new MibelixCardReader();
            reader.iCard.Connect(reader.iCard.ListReaders()[0], SHARE.SHARED, PROTOCOL.Tx);
            reader.Session.pin = "12345";
            Assert.Equal(0, reader.Chipcard.CreateUser(new MibelixUser { Benutzerkennung = "muster", BankName = "Stand-in Bank", IPAdresse = "127.0.0.1", BLZ = "10020030", Land = "280" }));
            reader.Disconnect();
            // at the program's next start the wizard's chip-card medium (009) reads it through the banking engine
            AppDomain neustart = AppDomain.CreateDomain("Neustart", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                neustart.DoCallBack(LeseChipkarte);
                Assert.Equal("True 5 1 muster 10020030 127.0.0.1", neustart.GetData("Karte"));
            }
            finally { AppDomain.Unload(neustart); }
        }

        /// <summary>As 009 Medium.ReadChipcard/ReadChipUser: reader installed, card type, number of accesses, the first one.</summary>
        static void LeseChipkarte()
        {
            MibelixOption.Serializer = new MibelixSerializer();
            var hb = new EvviDex.MibelixHbci();
            string benutzer = "", url = "", name = "", bankName = "", blz = "", cardNr = "";
            string karte = hb.Card.Installed() + " " + hb.Card.GetType() + " " + hb.Card.GetUserCount();
            hb.Card.GetUser_neu(1, ref benutzer, ref url, ref name, ref bankName, ref blz, ref cardNr);
            hb.Card.CloseCT();
            AppDomain.CurrentDomain.SetData("Karte", karte + " " + name + " " + benutzer + " " + bankName);
        }

        /// <summary>The chip card as the access's medium (009): the engine checks the PIN on the card, so after a change in 004 the
        /// new PIN is taken and the old one refused and counted; with the card pulled out the engine gives the reader's error.</summary>
        [Fact]
        public void ChipkarteAlsMedium_PinDerKarteZaehlt_OhneKarteFehlerDesLesers()
        {
            MibelixOption.Serializer = new MibelixSerializer();
            MibelixCardReader reader = new MibelixCardReader();
            reader.iCard.Connect(reader.iCard.ListReaders()[0], SHARE.SHARED, PROTOCOL.Tx);
            reader.Session.pin = "12345";
            Assert.Equal(0, reader.Chipcard.CreateUser(new MibelixUser { Benutzerkennung = "muster", BankName = "Stand-in Bank", BLZ = "10020030", Land = "280" }));
            Assert.True(reader.Chipcard.ChangePIN("54321"));
            reader.Disconnect();
            var hb = new EvviDex.MibelixHbci();
            hb.User.BLZOnline = "10020030"; hb.User.Benutzer = "muster"; hb.User.IPAddress = SendTests.NeueBank();
            typeof(EvviDex.HbUser).GetField("Medium").SetValue(hb.User, 0);     // HB_CHIP, as 009's ReadChipcard sets it
            hb.User.PIN = "12345";
            Assert.False(hb.Sync(0));
            Assert.Equal("2002: Die PIN ist falsch. Verbleibende Versuche: 2", hb.Fehler.Text);
            hb.User.PIN = "54321";
            Assert.True(hb.Sync(0), hb.Fehler.Text);
            var gesteckt = typeof(MibelixCardReader).Assembly.GetType("Mibelix.Banco.Chipcard.Kartenleser").GetField("KarteGesteckt");
            gesteckt.SetValue(null, false);
            try
            {
                Assert.False(hb.Sync(0));
                Assert.Equal("2001: SCardConnect Fehler: The smart card has been removed.", hb.Fehler.Text);
            }
            finally { gesteckt.SetValue(null, true); }
        }

        [Theory]
        [InlineData("14", "1234567", "1234567890", "", "0D84011234567F0512345678907B")]
        [InlineData("13", "91717556", "7110500000", "100,00", "130491717556057110500000163130302C303045")]
        public void Flickercode_ZurChallenge(string version, string startCode, string bde1, string bde2, string code)
        {
            Assert.Equal(code, FlickerCode.Berechne(version, startCode, bde1, bde2, ""));
        }
    }
}
