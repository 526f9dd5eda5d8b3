// Stand-in for the chip-card reader (a device that is not here) with an HBCI chip card inserted, reached the two
// ways the program reaches a reader: the vendor's CT-API driver (ct*.dll with CT_init/CT_data/CT_close, loaded by
// 031 Alfctapi; CTAPITreiber stands in for it under the name "ctstandin.dll") and the PC/SC reader access
// (winscard and its wrapper iCard with the SHARE/PROTOCOL/DISCONNECT enums; MibelixICard). The reader answers the
// CT-BCS commands to the terminal and the ISO 7816 commands to the card; the card keeps a PIN and a PUK with retry
// counters and five bank-user records (EF_BNK, readable without the PIN, written with it). The card's data are kept
// in CardReader/Karte.xml beside the library (made with the card's first use), so they are still there at the next start;
// TanGeheimnis there is the card's chipTAN secret (stubs/ChipTanUsb), a new card has that of the bank's user muster.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Mibelix.Banco.Chipcard
{
    public enum SHARE { SHARED = 2, SCARD_SHARE_SHARED = 2 }
    public enum PROTOCOL { Tx = 3, SCARD_PROTOCOL_Tx = 3 }
    public enum DISCONNECT { LEAVE = 0 }

    internal static class Kartenleser
    {
        public const string Name = "Stand-in Kartenleser";
        public static bool KarteGesteckt = true;
        public static string PIN, PUK;
        public static int PinZaehler, PukZaehler, TanGeheimnis;
        static bool bVerified;
        static string sAID = "";
        static byte[][] Saetze;
        static readonly byte[] ATR = { 0x3B, 0xFF, 0x18, 0x00, 0xFF, 0x81, 0x31, 0xFE, 0x45, 0x65, 0x63 };

        static string Datei => Path.Combine(Path.GetDirectoryName(typeof(Kartenleser).Assembly.Location) ?? "", "CardReader", "Karte.xml");

        /// <summary>Reads the card from its file; a new card (PIN 12345, PUK 12345678, TAN secret 271828, empty records) when there is none.</summary>
        internal static void Laden()
        {
            var k = File.Exists(Datei) ? XElement.Load(Datei) : new XElement("Karte");
            PIN = (string)k.Attribute("PIN") ?? "12345"; PUK = (string)k.Attribute("PUK") ?? "12345678";
            PinZaehler = (int?)k.Attribute("PinZaehler") ?? 3; PukZaehler = (int?)k.Attribute("PukZaehler") ?? 10;
            TanGeheimnis = (int?)k.Attribute("TanGeheimnis") ?? 271828;
            Saetze = k.Elements("Satz").Select(x => Convert.FromBase64String(x.Value)).ToArray();
            if (Saetze.Length != 5) Saetze = Enumerable.Range(0, 5).Select(i => Enumerable.Repeat((byte)0x20, 88).ToArray()).ToArray();
        }

        static void Speichern()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Datei));
            new XElement("Karte", new XAttribute("PIN", PIN), new XAttribute("PUK", PUK), new XAttribute("PinZaehler", PinZaehler), new XAttribute("PukZaehler", PukZaehler),
                new XAttribute("TanGeheimnis", TanGeheimnis), Saetze.Select(b => new XElement("Satz", Convert.ToBase64String(b)))).Save(Datei);
        }

        static byte[] Antwort(byte[] daten, byte sw1, byte sw2) => (daten ?? new byte[0]).Concat(new[] { sw1, sw2 }).ToArray();

        /// <summary>One command: dad 1 = the terminal (CT-BCS, class 20), dad 0 = the card.</summary>
        public static byte[] Befehl(byte dad, byte[] cmd)
        {
            if (cmd == null || cmd.Length < 4) return Antwort(null, 0x67, 0x00);
            byte ins = cmd[1], p1 = cmd[2], p2 = cmd[3];
            byte[] daten = cmd.Length > 5 ? cmd.Skip(5).Take(cmd[4]).ToArray() : new byte[0];
            if (dad == 1)
            {
                switch (ins)
                {
                    case 0x11: bVerified = false; sAID = ""; return Antwort(null, 0x90, 0x00);                      // RESET CT
                    case 0x12: bVerified = false; sAID = "";                                                         // REQUEST ICC
                        return KarteGesteckt ? Antwort(ATR, 0x90, 0x01) : Antwort(null, 0x62, 0x00);
                    case 0x15: bVerified = false; return Antwort(null, 0x90, 0x00);                                 // EJECT ICC
                    case 0x13:                                                                                       // GET STATUS
                        if (p2 == 0x46) return Antwort(System.Text.Encoding.ASCII.GetBytes(Name), 0x90, 0x00);   // manufacturer data
                        if (p2 == 0x80) return Antwort(new byte[] { 0x80, 0x01, (byte)(KarteGesteckt ? 0x05 : 0x00) }, 0x90, 0x00);
                        if (p2 == 0x81) return Antwort(new byte[] { 0x81, 0x00 }, 0x90, 0x00);                      // no display, no keypad
                        return Antwort(null, 0x6A, 0x00);
                }
                return Antwort(null, 0x6D, 0x00);
            }
            if (!KarteGesteckt) return Antwort(null, 0x64, 0x00);
            Laden();
            byte[] a = Karte(ins, p1, p2, daten);
            Speichern();
            return a;
        }

        /// <summary>One ISO 7816 command to the card.</summary>
        static byte[] Karte(byte ins, byte p1, byte p2, byte[] daten)
        {
            switch (ins)
            {
                case 0xA4:                                                                                           // SELECT FILE (AID)
                    string aid = BitConverter.ToString(daten).Replace("-", "");
                    if (aid != "D27600002548420200") return Antwort(null, 0x6A, 0x82);
                    sAID = aid; return Antwort(null, 0x90, 0x00);
                case 0x20: return Pruefe(daten, null);                                                // VERIFY
                case 0x24: return Pruefe(daten, daten.Skip(8).ToArray());                                  // CHANGE REFERENCE DATA
                case 0x2C:                                                                                           // RESET RETRY COUNTER (PUK + new PIN)
                    if (PukZaehler == 0) return Antwort(null, 0x69, 0x83);
                    if (PinBlock(daten, 0) != PUK) { PukZaehler--; return Antwort(null, 0x63, (byte)(0xC0 | PukZaehler)); }
                    PIN = PinBlock(daten, 8); PinZaehler = 3; PukZaehler = 10; return Antwort(null, 0x90, 0x00);
                case 0xB2:                                                                                           // READ RECORD of EF_BNK (SFI 3)
                case 0xDC:                                                                                           // UPDATE RECORD
                    if (sAID == "" || (p2 >> 3) != 3) return Antwort(null, 0x6A, 0x82);
                    if (p1 < 1 || p1 > Saetze.Length) return Antwort(null, 0x6A, 0x83);
                    if (ins == 0xB2) return Antwort(Saetze[p1 - 1], 0x90, 0x00);
                    if (!bVerified) return Antwort(null, 0x69, 0x82);
                    Saetze[p1 - 1] = daten.Concat(Enumerable.Repeat((byte)0x20, 88)).Take(88).ToArray();
                    return Antwort(null, 0x90, 0x00);
            }
            return Antwort(null, 0x6D, 0x00);
        }

        /// <summary>PIN check (VERIFY, or CHANGE REFERENCE DATA with the new PIN block after the old one).</summary>
        static byte[] Pruefe(byte[] daten, byte[] neu)
        {
            if (PinZaehler == 0) return Antwort(null, 0x69, 0x83);
            if (PinBlock(daten, 0) != PIN) { PinZaehler--; bVerified = false; return Antwort(null, 0x63, (byte)(0xC0 | PinZaehler)); }
            PinZaehler = 3;
            if (neu != null) PIN = PinBlock(neu, 0);
            bVerified = true;
            return Antwort(null, 0x90, 0x00);
        }

        /// <summary>ISO 9564 format 2 PIN block: 2N, then the digits, padded with F.</summary>
        static string PinBlock(byte[] b, int pos)
        {
            if (b.Length < pos + 8) return null;
            string s = BitConverter.ToString(b, pos + 1, 7).Replace("-", "");
            return s.Substring(0, Math.Min(b[pos] & 0x0F, 14));
        }
    }

    /// <summary>The CT-API driver: CT_init/CT_data/CT_close as the vendor DLL exports them.</summary>
    public static class CTAPITreiber
    {
        public const string Datei = "ctstandin.dll";
        static bool bOffen;

        /// <summary>Hands out the driver functions when sDriver names this driver.</summary>
        public static bool Laden(string sDriver)
        {
            if (!string.Equals(Path.GetFileName(sDriver ?? ""), Datei, StringComparison.OrdinalIgnoreCase)) return false;
            Alfctapi.pCT_Init = CT_init;
            Alfctapi.pCT_Data = CT_data;
            Alfctapi.pCT_Close = CT_close;
            return true;
        }

        static int CT_init(ushort ctn, ushort pn) { bOffen = pn == 1; return bOffen ? 0 : -1; }
        static sbyte CT_close(ushort ctn) { bOffen = false; return 0; }

        static sbyte CT_data(ushort ctn, ref byte dad, ref byte sad, ushort lc, byte[] cmd, ref ushort lr, byte[] rsp)
        {
            if (!bOffen) return -1;
            byte[] a = Kartenleser.Befehl(dad, cmd.Take(lc).ToArray());
            if (a.Length > lr) return -11;
            Array.Copy(a, rsp, a.Length);
            lr = (ushort)a.Length;
            byte d = dad; dad = sad; sad = d;
            return 0;
        }
    }

    /// <summary>The PC/SC reader access (iCard of MibelixCardReader).</summary>
    public class MibelixICard
    {
        public bool Connected { get; private set; }
        public string Error { get; private set; } = "";

        public string[] ListReaders() => new[] { Kartenleser.Name };

        public void Connect(string sReader, SHARE share, PROTOCOL protocol)
        {
            Connected = false;
            if (sReader != Kartenleser.Name) { Error = "SCardConnect Fehler: The specified reader name is not recognized."; return; }
            if (!Kartenleser.KarteGesteckt) { Error = "SCardConnect Fehler: The smart card has been removed."; return; }
            Kartenleser.Befehl(1, new byte[] { 0x20, 0x12, 0x01, 0x01, 0x00 });
            Connected = true; Error = "";
        }

        public void Disconnect(DISCONNECT disposition) { Connected = false; }

        /// <summary>Sends one APDU (dad 1 = reader, 0 = card); the reply ends with SW1 SW2.</summary>
        public byte[] Transmit(byte dad, byte[] cmd) => Connected ? Kartenleser.Befehl(dad, cmd) : new byte[] { 0x6F, 0x00 };
    }
}
