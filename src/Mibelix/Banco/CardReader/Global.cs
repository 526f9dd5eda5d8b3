/*
 * Holds the shared state of the card-reader setup wizard in static fields. The wizard window fills
 * these fields first, and the pages then read and update them. TestCTAPIReader checks a loaded
 * CT-API driver and leaves the terminal's name in gReader. WriteSerializer decides whether a found
 * reader becomes the saved standard reader, then persists the settings. WriteLog appends every
 * step to CTInst.log once the all-users path is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.CardReader
{
    public static class Global
    {
        public enum eProtokoll { pcsc, ctapi }

        // held as object, so this class also loads where WPF cannot (the tests under Mono)
        private static object mfrm;
        /// <summary>
        /// Casts back on read; only the wizard window assigns it.
        /// </summary>
        public static MibelixCTInstall gfrm { get { return (MibelixCTInstall)mfrm; } set { mfrm = value; } }
        public static MibelixSerializer mSerializer;
        public static eProtokoll gProtokoll = eProtokoll.pcsc;
        public static List<MibelixCardReader> glReader = new List<MibelixCardReader>();
        public static string[] gReaders;
        /// <summary>
        /// Reader name from the last CT-API test; empty when none answered.
        /// </summary>
        public static string gReader = "";
        public static MibelixCardReader gAktReader;
        public static string gDriver = "";
        /// <summary>
        /// Timeouts are kept as text and parsed only when a reader is saved.
        /// </summary>
        public static string gTime1 = "";
        public static string gTime2 = "";
        public static string gsPathAllUsers = "";
        public static string gsPathCurUser = "";
        /// <summary>Ein Leser für HBCI bzw. für chipTAN-USB ist in diesem Lauf eingerichtet worden.</summary>
        public static bool bHBCI;
        /// <summary>
        /// Accumulates across readers in one run, like bHBCI.
        /// </summary>
        public static bool bPINTAN;
        public static bool bFromProtokoll;
        public static bool bAuto;

        /// <summary>Einrichtungsprotokoll CTInst.log</summary>
        public static void WriteLog(string sFunktion, string sSchritt, string sText)
        {
            // Logging stays silent until the wizard has set the all-users path.
            if (gsPathAllUsers == "")
                return;
            try
            {
                // One tab-separated line per call; any I/O failure is swallowed so logging never
                // interrupts setup.
                File.AppendAllText(gsPathAllUsers + "CTInst.log", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "\t" + sFunktion + "\t" + sSchritt + "\t" + sText + Environment.NewLine);
            }
            catch { }
        }

        /// <summary>
        /// Prüft den geladenen CT-API-Treiber: Terminal öffnen, zurücksetzen und seinen Namen lesen (Herstellerdaten,
        /// CT-BCS GET STATUS 46); der Name kommt nach gReader. Das Terminal bleibt für die weitere Prüfung offen.
        /// </summary>
        public static bool TestCTAPIReader()
        {
            if (!Alfctapi.Init_CT())
                return false;
            // Both commands must succeed; a failure on the first skips the second.
            if (!Alfctapi.Transmit(1, 2, new byte[] { 0x20, 0x11, 0x00, 0x00, 0x00 }) || !Alfctapi.Transmit(1, 2, new byte[] { 0x20, 0x13, 0x00, 0x46, 0x00 }))
                return false;
            // The response data is read as ASCII and trimmed, and an empty name counts as failure
            // below.
            gReader = Encoding.ASCII.GetString(LetzteAntwort.mibelixApdu.Data).Trim();
            WriteLog("TestCTAPIReader", "Reader", gReader);
            return gReader != "";
        }

        /// <summary>Speichert den gewählten Leser als Standardleser (HBCI-Leser, oder solange keiner eingerichtet ist).</summary>
        public static bool WriteSerializer(clsLeser leser)
        {
            try
            {
                // A reader becomes standard if it is for HBCI, or if no HBCI reader was set up yet
                // this run. E.g. a chipTAN-only reader saved first becomes standard. A later HBCI
                // reader replaces it, and a chipTAN reader after that leaves the HBCI one in
                // place.
                if (leser.IsHBCI || !bHBCI)
                {
                    Serialize.CardReader std = mSerializer.AllUsers.Reader.StandardReader;
                    std.Reader = leser.Reader;
                    std.Driver = leser.Driver;
                    // A blank or non-numeric port falls back to 1.
                    std.Port = int.TryParse(leser.Port, out int iPort) ? iPort : 1;
                    std.SPE = std.UseSPE = leser.isSecurePIN;
                    std.UsePCSC = gProtokoll == eProtokoll.pcsc;
                    std.IsSecoder = leser.IsSecoder;
                    std.Manufacturer = leser.Hersteller;
                    // Unparsable timeouts are saved as 0.
                    std.Timeout1 = int.TryParse(gTime1, out int t1) ? t1 : 0;
                    std.Timeout2 = int.TryParse(gTime2, out int t2) ? t2 : 0;
                }
                // The flags are set after the check, so the first HBCI reader still takes the
                // standard slot.
                bHBCI |= leser.IsHBCI;
                bPINTAN |= leser.IsChipTAN;
                // Settings are written even when the standard reader was left unchanged.
                mSerializer.Write();
                WriteLog("WriteSerializer", leser.Reader, leser.Driver);
                return true;
            }
            catch (Exception ex)
            {
                WriteLog("WriteSerializer", "Catch", ex.Message);
                MessageBox.Show(ex.Message, "Kartenleser speichern");
                return false;
            }
        }
    }

    /// <summary>Ein erkannter Kartenleser (Zeile der Erkennung)</summary>
    public class clsLeser
    {
        public bool isStandard { get; set; }
        public string Reader { get; set; } = "";
        public string Driver { get; set; } = "";
        /// <summary>
        /// Text, parsed by WriteSerializer with 1 as fallback.
        /// </summary>
        public string Port { get; set; } = "1";
        public string Hersteller { get; set; } = "";
        public bool isSecurePIN { get; set; }
        public bool IsSecoder { get; set; }
        public bool IsHBCI { get; set; }
        public bool IsChipTAN { get; set; }
    }
}
