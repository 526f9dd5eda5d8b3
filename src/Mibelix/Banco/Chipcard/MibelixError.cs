using System.Linq;

namespace Mibelix.Banco.Chipcard
{
    /// <summary>Antwort-APDU: Daten, dann die Statusbytes SW1 SW2</summary>
    public class MIBELIXResponse
    {
        public byte[] Data;
        public byte SW1;
        public byte SW2;

        public MIBELIXResponse(byte[] baResponse)
        {
            int n = baResponse.Length;
            Data = baResponse.Take(n - 2).ToArray();
            SW1 = n > 1 ? baResponse[n - 2] : (byte)0;
            SW2 = n > 0 ? baResponse[n - 1] : (byte)0;
        }
    }

    public static class MibelixError
    {
        public static int giErrorcode;
        public static string gsErrorText = "";

        public static int GetErrorCode() { return giErrorcode; }
        public static string GetErrortext() { return gsErrorText; }

        /// <summary>
        /// true bei 90xx; sonst Fehlercode und -text nach den Statusbytes (2002 = falsche PIN, 2010 = Karte gesperrt).
        /// </summary>
        public static bool CheckResponse(MIBELIXResponse r)
        {
            if (r.SW1 == 0x90)
                return true;
            if (r.SW1 == 0x63 && (r.SW2 & 0xF0) == 0xC0)
                SetError(2002, "Die PIN ist falsch. Verbleibende Versuche: " + (r.SW2 & 0x0F));
            else if (r.SW1 == 0x69 && r.SW2 == 0x83)
                SetError(2010, "Die Chipkarte ist gesperrt.");
            else if (r.SW1 == 0x69 && r.SW2 == 0x82)
                SetError(2003, "Die PIN wurde nicht geprüft.");
            else if (r.SW1 == 0x6A && (r.SW2 == 0x82 || r.SW2 == 0x83))
                SetError(2004, "Die Daten sind auf der Chipkarte nicht vorhanden.");
            else if (r.SW1 == 0x62 || r.SW1 == 0x64)
                SetError(2001, "Es steckt keine Chipkarte im Lesegerät.");
            else
                SetError(2000, "Fehler der Chipkarte: " + r.SW1.ToString("X2") + " " + r.SW2.ToString("X2"));
            return false;
        }

        /// <summary>Fehlertext zum Rückgabewert von CT_data</summary>
        public static void RetrieveCTAPIErrorText(sbyte rc)
        {
            switch (rc)
            {
                case -1: SetError(rc, "CT-API: ungültiger Parameter"); break;
                case -8: SetError(rc, "CT-API: Fehler des Kartenterminals"); break;
                case -10: SetError(rc, "CT-API: Übertragungsfehler"); break;
                case -11: SetError(rc, "CT-API: Speicherfehler"); break;
                case -127: SetError(rc, "CT-API: Abbruch durch den Host"); break;
                default: SetError(rc, "CT-API: Fehler " + rc); break;
            }
        }

        public static void SetError(int iCode, string sText)
        {
            giErrorcode = iCode;
            gsErrorText = sText;
        }
    }
}
