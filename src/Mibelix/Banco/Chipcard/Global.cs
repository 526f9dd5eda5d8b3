using System;
using System.IO;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Chipcard
{
    public static class Global
    {
        /// <summary>Rückgabewert der Kartenfunktionen für "ausgeführt"</summary>
        public const int OK = 0;
        public static MibelixSession gSession;

        /// <summary>
        /// Schreibt eine Zeile in ctapi.log (Benutzerverzeichnis), wenn das Chipkarten-Protokoll eingeschaltet ist.
        /// </summary>
        public static void WriteLog(string sFunktion, string sSchritt, string sText, bool bLog)
        {
            try
            {
                if (!bLog || !MibelixOption.Serializer.AllUsers.Setting.ChipcardLog)
                    return;
                File.AppendAllText(MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData) + "ctapi.log",
                    DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "\t" + sFunktion + "\t" + sSchritt + "\t" + sText + Environment.NewLine);
            }
            catch { }
        }
    }

    public static class Globals
    {
        /// <summary>Vergisst die Sitzung mit dem Kartenterminal (nach CT_close bzw. Freigabe des Treibers).</summary>
        public static void ResetGlobals()
        {
            Global.gSession = null;
        }
    }

    public static class LetzteAntwort
    {
        /// <summary>Die letzte Antwort von Kartenterminal bzw. Chipkarte</summary>
        public static MIBELIXResponse mibelixApdu;
    }

    public class MibelixSession
    {
        public int ctn;
        public int com;
        public bool IsCT_Open;
        public string pin = "";
        public bool UsePinPad;
    }
}
