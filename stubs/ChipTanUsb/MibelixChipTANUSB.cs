// Stand-in for the chipTAN-USB reader library (MibelixChipTANUSB): a card reader with a chipTAN function on USB,
// a device that is not here. It is the reader of stubs/CardReader with its card: the card computes the TAN to the HHD
// challenge by the stand-in bank's rule, (start code + the card's TAN secret) mod 1000000, six digits; the secret is
// TanGeheimnis in CardReader/Karte.xml. With no card in that reader it reports so, and frmTAN asks to insert one.
namespace Mibelix.Banco.Chipcard
{
    public enum eResult { eOk, eNoReader, eNoChipcard, eBesetzt, eAbgebrochen, eFehler }

    public class MibelixChipTANUSB
    {
        public eResult Result { get; }
        public string TAN { get; } = "";
        public string Error { get; } = "";

        /// <summary>Sends the HHD challenge (the length of the rest, then the start code and the data elements, each after
        /// its two-digit length) to the reader and waits for its TAN.</summary>
        public MibelixChipTANUSB(string ChallengeHHD)
        {
            if (!Kartenleser.KarteGesteckt) { Result = eResult.eNoChipcard; Error = "Keine Chipkarte im chipTAN-USB-Leser"; return; }
            Kartenleser.Laden();
            int start = int.Parse(ChallengeHHD.Substring(4, int.Parse(ChallengeHHD.Substring(2, 2))));
            TAN = ((start + Kartenleser.TanGeheimnis) % 1000000).ToString("000000");
            Result = eResult.eOk;
        }
    }
}
