/*
 * Talks to a chip card through a PC/SC reader. MibelixCardReader owns the connection (iCard) and
 * the session with the PIN, and creates a MibelixChipcard that sends every APDU through it. Each
 * command's response lands in the static LetzteAntwort.mibelixApdu and each error in
 * MibelixError's static fields, so results must be read right after the call and calls must not
 * interleave. GetUserCount and DeleteUser verify the PIN first; CreateUser and UpdateUser reach it
 * through GetUserCount. GetUser, GetKeyStatus and GetSequenz do not verify and rely on an earlier
 * call.
 */
using System;
using System.Linq;
using System.Text;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Chipcard
{
    /// <summary>
    /// GetCardVersion here returns only Seccos, DDV or Unbekannt.
    /// </summary>
    public enum eVersion { Unbekannt, UserSetting, Old_RDH, RDH_Light, RDH, EBICS, EBICS_Light, EBICS_G2, EBICS_G2R, DDV, DDVNeo, DDVNeo2, Sec, Seccos, Seccos7, PNSeccos }

    public class MibelixUser
    {
        public int UserInd;
        public string Benutzerkennung = "";
        public string BLZ = "";
        public string BankName = "";
        public string IPAdresse = "";
        public string Land = "";
    }

    public class KeyStatus
    {
        public bool SignKeyPresent;
        public bool CryptKeyPresent;
        /// <summary>
        /// -1 means not read yet; GetKeyStatus stores a byte 0..255.
        /// </summary>
        public int SignKeyStatus = -1;
        public int CryptKeyStatus = -1;
    }

    /// <summary>
    /// Der Kartenleser (PC/SC über iCard) mit der gesteckten Chipkarte
    /// </summary>
    public class MibelixCardReader : IDisposable
    {
        public MibelixICard iCard = new MibelixICard();
        public MibelixSession Session = new MibelixSession();
        public MibelixChipcard Chipcard;

        public MibelixCardReader()
        {
            Chipcard = new MibelixChipcard(this);
        }

        /// <summary>
        /// Comes from the global error state, not from this reader.
        /// </summary>
        public int Errorcode { get { return MibelixError.giErrorcode; } }
        /// <summary>
        /// An iCard error takes precedence over the global error text.
        /// </summary>
        public string GetError() { return iCard.Error != "" ? iCard.Error : MibelixError.gsErrorText; }
        public bool IsConnected() { return iCard.Connected; }
        public void Disconnect() { iCard.Disconnect(DISCONNECT.LEAVE); }
        public void CloseConnection() { Disconnect(); }
        public void Dispose() { Disconnect(); }

        /// <summary>Funktionseinheiten des Lesers (CT-BCS GET STATUS, DO 81): 40 = Display, 50 = Tastatur, 60 = Secoder</summary>
        private byte[] Funktionen()
        {
            // The first two data bytes are skipped, leaving the unit codes. A failed command gives
            // an empty array, so every check below then returns false.
            return Chipcard.Senden(1, 0x20, 0x13, 0x00, 0x81, 0x00) ? LetzteAntwort.mibelixApdu.Data.Skip(2).ToArray() : new byte[0];
        }

        public bool HasSPE() { return Funktionen().Contains((byte)0x50); }
        public bool IsSecoder() { return Funktionen().Contains((byte)0x60); }
        /// <summary>
        /// Both a display and a keypad are needed; each of these checks sends its own command.
        /// </summary>
        public bool IsChipTAN() { byte[] f = Funktionen(); return f.Contains((byte)0x40) && f.Contains((byte)0x50); }

        /// <summary>Steckt eine Karte im eingerichteten Standardleser? (Hinweis beim Programmende)</summary>
        public bool IsCardInserted()
        {
            string sReader = MibelixOption.Serializer.AllUsers.Reader.StandardReader.Reader;
            if (string.IsNullOrEmpty(sReader))
                return false;
            // A successful connection only occurs with a card present; the reader is disconnected
            // again either way.
            iCard.Connect(sReader, SHARE.SHARED, PROTOCOL.Tx);
            bool bInserted = iCard.Connected;
            Disconnect();
            return bInserted;
        }

        /// <summary>
        /// Ist ein Standardleser eingerichtet und angeschlossen? Ohne Einrichtung wird ein einzelner angeschlossener
        /// Leser als Standardleser übernommen (und bei bSave gespeichert).
        /// </summary>
        public bool IsInstalled(ref MibelixSerializer ser, bool bSave)
        {
            Serialize.CardReader std = ser.AllUsers.Reader.StandardReader;
            // A null list is treated as no readers attached.
            string[] readers = iCard.ListReaders() ?? new string[0];
            if (!string.IsNullOrEmpty(std.Reader))
                return readers.Contains(std.Reader);
            // With none or several readers attached nothing is chosen.
            if (readers.Length != 1)
                return false;
            // The single reader is stored in ser even when bSave is false.
            std.Reader = readers[0];
            std.UsePCSC = true;
            std.Port = 1;
            if (bSave)
                ser.Write();
            return true;
        }
    }

    /// <summary>
    /// Die Funktionen der Chipkarte (ISO 7816): Kartentyp, Benutzer-Sätze (EF_BNK), PIN, PUK, Schlüsselstatus
    /// </summary>
    public class MibelixChipcard
    {
        // EF_BNK-Satz: Bankname 20 | BLZ 4 (BCD) | Dienst 1 | Adresse 28 | Zusatz 2 | Land 3 | Benutzerkennung 30
        private const int SATZ = 88, SFI_BNK = 3, SFI_KEY = 0x13, SFI_SEQ = 0x1C;
        /// <summary>
        /// Tried in this order; the first successful select decides the type.
        /// </summary>
        private static readonly Tuple<eVersion, string>[] Anwendungen =
        {
            Tuple.Create(eVersion.Seccos, "D27600002548420200"),
            Tuple.Create(eVersion.DDV, "D27600002548420100"),
        };
        private readonly MibelixCardReader mReader;

        public MibelixChipcard(MibelixCardReader reader) { mReader = reader; }

        public void ClearError() { MibelixError.SetError(0, ""); }

        /// <summary>Sendet ein APDU (dad 0 = Karte, 1 = Leser); die Antwort steht in LetzteAntwort.mibelixApdu.</summary>
        public bool Senden(byte dad, params byte[] apdu)
        {
            LetzteAntwort.mibelixApdu = new MIBELIXResponse(mReader.iCard.Transmit(dad, apdu));
            return MibelixError.CheckResponse(LetzteAntwort.mibelixApdu);
        }

        private static byte[] PinBlock(string pin)
        {
            // Digits padded with F to 14 nibbles behind a length byte. E.g. "1234" gives 24 12 34
            // FF FF FF FF FF, 8 bytes, matching Lc 0x08 in Oeffne and 0x10 for two blocks.
            string s = (pin ?? "").PadRight(14, 'F');
            return new[] { (byte)(0x20 | (pin ?? "").Length) }.Concat(Enumerable.Range(0, 7).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16))).ToArray();
        }

        /// <summary>PIN und PUK bestehen aus Ziffern; sonst abgelehnt wie eine falsche (2002), ohne die Karte zu fragen.</summary>
        private static bool NurZiffern(string sName, string sWert)
        {
            // Empty or null values pass this check.
            if ((sWert ?? "").All(c => c >= '0' && c <= '9'))
                return true;
            MibelixError.SetError(2002, "Die " + sName + " ist falsch: eine " + sName + " besteht nur aus Ziffern.");
            return false;
        }

        private bool Waehle(string aid)
        {
            // Two hex characters per byte; the length byte precedes the bytes.
            byte[] b = Enumerable.Range(0, aid.Length / 2).Select(i => Convert.ToByte(aid.Substring(2 * i, 2), 16)).ToArray();
            return Senden(0, new byte[] { 0x00, 0xA4, 0x04, 0x0C, (byte)b.Length }.Concat(b).ToArray());
        }

        public eVersion GetCardVersion()
        {
            foreach (var a in Anwendungen)
                if (Waehle(a.Item2))
                    return a.Item1;
            return eVersion.Unbekannt;
        }

        public string GetCardVersionAsText(eVersion version)
        {
            return version == eVersion.Unbekannt ? "Unbekannter Chipkartentyp" : "Chipkarte vom Typ " + version;
        }

        /// <summary>Wählt die Bankanwendung und prüft die PIN der Sitzung.</summary>
        private bool Oeffne()
        {
            // Short-circuits: the digit check, then selecting the application, then PIN
            // verification.
            return NurZiffern("PIN", mReader.Session.pin) && GetCardVersion() != eVersion.Unbekannt && Senden(0, new byte[] { 0x00, 0x20, 0x00, 0x81, 0x08 }.Concat(PinBlock(mReader.Session.pin)).ToArray());
        }

        /// <summary>
        /// The SFI goes in the upper five bits of P2, e.g. SFI 3 gives 0x1C; Le 0 reads the whole
        /// record.
        /// </summary>
        private bool LeseSatz(int sfi, int nr) { return Senden(0, 0x00, 0xB2, (byte)nr, (byte)((sfi << 3) | 4), 0x00); }

        private bool SchreibeSatz(int nr, byte[] satz)
        {
            // Writes always go to EF_BNK.
            return Senden(0, new byte[] { 0x00, 0xDC, (byte)nr, (byte)((SFI_BNK << 3) | 4), (byte)satz.Length }.Concat(satz).ToArray());
        }

        /// <summary>
        /// Code page 28591 maps one character to one byte, so fields are exactly len bytes, padded
        /// with spaces or cut.
        /// </summary>
        private static byte[] Feld(string s, int len) { return Encoding.GetEncoding(28591).GetBytes((s ?? "").PadRight(len).Substring(0, len)); }
        private static string Text(byte[] b, int pos, int len) { return Encoding.GetEncoding(28591).GetString(b, pos, len).Trim(); }

        private static byte[] Satz(MibelixUser u)
        {
            string blz = (u.BLZ ?? "").PadRight(8, ' ').Substring(0, 8);
            // "12345678" becomes 12 34 56 78; "1234" is padded to 12 34 00 00. An empty BLZ stays
            // four spaces, the blank marker GetUserCount stops at.
            byte[] bcd = blz.Trim() == "" ? Feld("", 4) : Enumerable.Range(0, 4).Select(i => Convert.ToByte(blz.Substring(2 * i, 2).Replace(' ', '0'), 16)).ToArray();
            // 20+4+1+28+2+3+30 = 88 bytes, SATZ; the service byte is written as 0.
            return Feld(u.BankName, 20).Concat(bcd).Concat(new byte[] { 0 }).Concat(Feld(u.IPAdresse, 28)).Concat(Feld("", 2))
                .Concat(Feld(u.Land, 3)).Concat(Feld(u.Benutzerkennung, 30)).ToArray();
        }

        /// <summary>Belegte Benutzer-Sätze (vorne, lückenlos); 0 mit Fehler 9999, wenn keiner belegt ist.</summary>
        public int GetUserCount()
        {
            ClearError();
            if (!Oeffne())
                return 0;
            int n = 0;
            // Counting stops at five, at a failed read or at the first blank BLZ. E.g. records 1–2
            // filled and 3 blank gives 2, and records after a gap are not counted.
            while (n < 5 && LeseSatz(SFI_BNK, n + 1) && BitConverter.ToString(LetzteAntwort.mibelixApdu.Data, 20, 4) != "20-20-20-20")
                n++;
            // The error state is set from n alone, replacing any read error from the loop.
            MibelixError.SetError(n == 0 ? 9999 : 0, n == 0 ? "Auf der Chipkarte ist kein Benutzer eingetragen." : "");
            return n;
        }

        public bool GetUser(ref MibelixUser u)
        {
            if (!LeseSatz(SFI_BNK, u.UserInd))
                return false;
            byte[] d = LetzteAntwort.mibelixApdu.Data;
            u.BankName = Text(d, 0, 20);
            // BLZ comes back as hex digits; a blank record reads "20202020".
            u.BLZ = BitConverter.ToString(d, 20, 4).Replace("-", "");
            // Offset 25 skips the service byte; the two extra bytes at 53–54 are not read.
            u.IPAdresse = Text(d, 25, 28);
            u.Land = Text(d, 55, 3);
            u.Benutzerkennung = Text(d, 58, 30);
            return true;
        }

        /// <summary>Trägt den Benutzer in den ersten freien Satz ein.</summary>
        public int CreateUser(MibelixUser u)
        {
            int n = GetUserCount();
            // 9999 only means no user yet, so creation continues with record 1.
            if (MibelixError.giErrorcode != 0 && MibelixError.giErrorcode != 9999)
                return MibelixError.giErrorcode;
            if (n >= 5)
            {
                MibelixError.SetError(2005, "Auf der Chipkarte ist kein Benutzer-Satz mehr frei.");
                return 2005;
            }
            // n+1 is the first free record, since occupied ones are contiguous.
            return SchreibeSatz(n + 1, Satz(u)) ? Global.OK : MibelixError.giErrorcode;
        }

        /// <summary>Überschreibt den Satz des Benutzers sUser mit u.</summary>
        public int UpdateUser(string sUser, MibelixUser u)
        {
            int n = GetUserCount();
            for (int i = 1; i <= n; i++)
            {
                MibelixUser alt = new MibelixUser { UserInd = i };
                // Unreadable records are skipped; the first trimmed identifier equal to sUser
                // wins.
                if (GetUser(ref alt) && alt.Benutzerkennung == sUser)
                    return SchreibeSatz(i, Satz(u)) ? Global.OK : MibelixError.giErrorcode;
            }
            // 2006 is set only if no other error is pending.
            if (MibelixError.giErrorcode == 0 || MibelixError.giErrorcode == 9999)
                MibelixError.SetError(2006, "Der Benutzer " + sUser + " steht nicht auf der Chipkarte.");
            return MibelixError.giErrorcode;
        }

        /// <summary>Leert den Satz des Benutzers (Leerzeichen, BLZ 20202020).</summary>
        public int DeleteUser(MibelixUser u)
        {
            if (!Oeffne())
                return MibelixError.giErrorcode;
            // 88 spaces make the BLZ bytes 0x20, the blank marker.
            return SchreibeSatz(u.UserInd, Feld("", SATZ)) ? Global.OK : MibelixError.giErrorcode;
        }

        /// <summary>Ändert die PIN: alte PIN = Session.pin, neue = newPin.</summary>
        public bool ChangePIN(string newPin)
        {
            ClearError();
            if (!NurZiffern("PIN", mReader.Session.pin) || !NurZiffern("PIN", newPin) || GetCardVersion() == eVersion.Unbekannt)
                return false;
            // Old PIN block, then new, 16 bytes; the session PIN changes only on success, so later
            // verifications use the new one.
            if (!Senden(0, new byte[] { 0x00, 0x24, 0x00, 0x81, 0x10 }.Concat(PinBlock(mReader.Session.pin)).Concat(PinBlock(newPin)).ToArray()))
                return false;
            mReader.Session.pin = newPin;
            return true;
        }

        /// <summary>Entsperrt die PIN mit der PUK und setzt sie auf pin.</summary>
        public bool ResetRetryCounter(string pin, string puk)
        {
            ClearError();
            if (!NurZiffern("PUK", puk) || !NurZiffern("PIN", pin) || GetCardVersion() == eVersion.Unbekannt)
                return false;
            // PUK block, then new PIN block.
            if (!Senden(0, new byte[] { 0x00, 0x2C, 0x00, 0x81, 0x10 }.Concat(PinBlock(puk)).Concat(PinBlock(pin)).ToArray()))
            {
                if (MibelixError.giErrorcode == 2002)
                    MibelixError.SetError(2002, "Die PUK ist falsch. Verbleibende Versuche: " + (LetzteAntwort.mibelixApdu.SW2 & 0x0F));
                return false;
            }
            mReader.Session.pin = pin;
            return true;
        }

        /// <summary>RDH-/EBICS-Karten: Schlüsselstatus des Benutzers (vorhanden Sign./Chiff., Status Sign./Chiff.).</summary>
        public bool GetKeyStatus(int UserID, ref KeyStatus ks)
        {
            // At least four data bytes are required; shorter answers return false with ks
            // unchanged.
            if (!LeseSatz(SFI_KEY, UserID) || LetzteAntwort.mibelixApdu.Data.Length < 4)
                return false;
            byte[] d = LetzteAntwort.mibelixApdu.Data;
            ks.SignKeyPresent = d[0] != 0;
            ks.CryptKeyPresent = d[1] != 0;
            ks.SignKeyStatus = d[2];
            ks.CryptKeyStatus = d[3];
            return true;
        }

        /// <summary>RDH-Karten: Sequenzzähler (EF_SEQ), -1 wenn nicht lesbar.</summary>
        public long GetSequenz()
        {
            if (!LeseSatz(SFI_SEQ, 1) || LetzteAntwort.mibelixApdu.Data.Length < 2)
                return -1;
            // Two bytes big-endian, e.g. 01 02 gives 258, at most 65535.
            return LetzteAntwort.mibelixApdu.Data[0] * 256 + LetzteAntwort.mibelixApdu.Data[1];
        }
    }
}
