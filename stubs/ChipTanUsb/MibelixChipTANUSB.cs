// Stand-in for the chipTAN-USB reader library (MibelixChipTANUSB): a card reader with a chipTAN function on USB,
// a device that is not here. It reports that no reader is attached, so frmTAN asks the user to connect one
// (or to enter the TAN by hand).
namespace Mibelix.Banco.Chipcard
{
    public enum eResult { eOk, eNoReader, eNoChipcard, eBesetzt, eAbgebrochen, eFehler }

    public class MibelixChipTANUSB
    {
        public eResult Result { get; }
        public string TAN { get; } = "";
        public string Error { get; } = "Kein chipTAN-USB-Leser angeschlossen";

        /// <summary>Would send the HHD challenge to the reader and wait for its TAN.</summary>
        public MibelixChipTANUSB(string ChallengeHHD) { Result = eResult.eNoReader; }
    }
}
