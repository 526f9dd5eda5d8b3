using Mibelix.Banco.Chipcard;
using Mibelix.Banco.OpticTan;
using Xunit;
using CardReaderGlobal = Mibelix.Banco.CardReader.Global;

namespace Banco.Tests
{
    public class CardsTests
    {
        [Fact]
        public void ErkennungCTAPI_FindetDenLeserDesTreibers()
        {
            // as AutoErkennung: load each ct*.dll, test the terminal, connect to the reader it names
            Assert.True(Alfctapi.LoadCTAPITreiber("/opt/treiber/" + CTAPITreiber.Datei));
            try
            {
                Assert.True(CardReaderGlobal.TestCTAPIReader());
                Assert.Contains(CardReaderGlobal.gReader, new PeldaVio().iCard.ListReaders());
                PeldaVio reader = new PeldaVio();
                reader.iCard.Connect(CardReaderGlobal.gReader, SHARE.SHARED, PROTOCOL.Tx);
                Assert.True(reader.IsConnected());
            }
            finally { Alfctapi.FreeCTAPITreiber(); }
            Assert.False(Alfctapi.LoadCTAPITreiber("/opt/treiber/ctkeiner.dll"));
        }

        [Fact]
        public void PinAendern_MitFalscherAlterPin_WirdAbgelehnt()
        {
            PeldaVio reader = new PeldaVio();
            reader.iCard.Connect(reader.iCard.ListReaders()[0], SHARE.SCARD_SHARE_SHARED, PROTOCOL.SCARD_PROTOCOL_Tx);
            reader.Session.pin = "99999";
            Assert.False(reader.Chipcard.ChangePIN("54321"));
            Assert.Equal(2002, MibelixError.GetErrorCode());
            // the PIN stayed: the right old PIN changes it (and back)
            reader.Session.pin = "12345";
            Assert.True(reader.Chipcard.ChangePIN("54321"));
            Assert.True(reader.Chipcard.ChangePIN("12345"));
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
