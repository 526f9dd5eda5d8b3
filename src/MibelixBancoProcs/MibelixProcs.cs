using System;
using System.Globalization;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Shared helpers of all parts: amounts, HBCI dates ("yyyyMMdd") and times ("HHmmss"), strings,
    /// and the running balance of the bookings (Umsätze).
    /// Amounts are stored as German text without thousands separators ("1234,56", see Betrag2String)
    /// and shown with them ("1.234,56", see FormatBetragOut).
    /// </summary>
    public static class MibelixProcs
    {
        static readonly CultureInfo De = new CultureInfo("de-DE");

        #region Beträge

        /// <summary>
        /// Value of an amount text: "1.234,56" and "1234,56" give 1234.56, "-12,5" gives -12.5.
        /// Without a comma a single point with other than three digits after it is the decimal point
        /// ("12.50" = 12.5), otherwise points separate thousands ("1.234" = 1234). Empty or invalid
        /// text gives 0.
        /// </summary>
        public static double BetragWert(string Betrag)
        {
            if (string.IsNullOrEmpty(Betrag)) return 0;
            string s = Betrag.Replace(" ", "").Replace("\u00A0", "").Replace("€", "").Replace("EUR", "").Trim();
            if (s.Contains(","))
                s = s.Replace(".", "").Replace(",", ".");
            else
            {
                int p = s.IndexOf('.');
                if (p >= 0 && (s.IndexOf('.', p + 1) >= 0 || s.Length - p - 1 == 3)) s = s.Replace(".", "");
            }
            double d;
            if (double.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d))
                return d;
            return 0;
        }

        /// <summary>Amount as stored text with two decimals and no thousands separators: -1234.5 gives "-1234,50".</summary>
        public static string Betrag2String(double Betrag)
        {
            return Math.Round(Betrag, 2).ToString("0.00", De);
        }

        /// <summary>Amount text brought into the stored form: "1.234,5" gives "1234,50".</summary>
        public static string FormatBetrag(string Betrag)
        {
            return Betrag2String(BetragWert(Betrag));
        }

        public static string FormatBetrag(double Betrag)
        {
            return Betrag2String(Betrag);
        }

        /// <summary>
        /// Amount for display, with thousands separators and Nachkomma decimals (shares and prices
        /// use 3): "-1234,5" gives "-1.234,50".
        /// </summary>
        public static string FormatBetragOut(string Betrag, int Nachkomma = 2)
        {
            return FormatBetragOut(BetragWert(Betrag), Nachkomma);
        }

        public static string FormatBetragOut(double Betrag, int Nachkomma = 2)
        {
            return Math.Round(Betrag, Nachkomma).ToString("#,##0." + new string('0', Nachkomma), De);
        }

        public static double StringToDouble(string Wert)
        {
            return BetragWert(Wert);
        }

        /// <summary>
        /// Leading whole number of a text, like VB's Val: "0815" gives 815, "12 Monate" gives 12,
        /// "-3" gives -3; text without a leading number gives 0.
        /// </summary>
        public static int StringToInt(string Wert)
        {
            if (string.IsNullOrEmpty(Wert)) return 0;
            string s = Wert.Trim();
            int i = 0;
            if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            int n;
            int.TryParse(s.Substring(0, i), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n);
            return n;
        }

        /// <summary>True when the text is a number (German form, e.g. "12", "-1.234,5").</summary>
        public static bool IsNumeric(string Wert)
        {
            double d;
            return !string.IsNullOrEmpty(Wert) && double.TryParse(Wert.Trim(), NumberStyles.Number, De, out d);
        }

        #endregion

        #region Datum / Zeit

        public static string TodayHbci()
        {
            return ConvDate2Hbci(DateTime.Today);
        }

        public static string NowHbci()
        {
            return DateTime.Now.ToString("HHmmss", CultureInfo.InvariantCulture);
        }

        public static string ConvDate2Hbci(DateTime Datum)
        {
            return Datum.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date of an HBCI date text (the first 8 characters "yyyyMMdd" count); a date in German form
        /// "dd.MM.yyyy" is read too. Invalid text gives DateTime.MinValue.
        /// </summary>
        public static DateTime ConvHbci2Date(string Datum)
        {
            string s = ConvDateString2Hbci(Datum);
            DateTime d;
            if (s.Length == 8 && DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            return DateTime.MinValue;
        }

        /// <summary>
        /// HBCI date text for display: "20240131" gives "31.01.2024". Text that does not start with
        /// such a date is returned unchanged (e.g. "" or an already formatted date).
        /// </summary>
        public static string ConvHbci2DateString(string Datum)
        {
            DateTime d;
            if (Datum != null && Datum.Length >= 8 &&
                DateTime.TryParseExact(Datum.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return ConvDate2String(d);
            return Datum ?? "";
        }

        /// <summary>
        /// Date text in German form ("31.01.2024", "31.1.24") as HBCI date "20240131". A text that is
        /// already an HBCI date is returned as is; invalid text gives "".
        /// </summary>
        public static string ConvDateString2Hbci(string Datum)
        {
            if (string.IsNullOrEmpty(Datum)) return "";
            string s = Datum.Trim();
            DateTime d;
            if (s.Length >= 8 && DateTime.TryParseExact(s.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return s.Substring(0, 8);
            if (DateTime.TryParse(s, De, DateTimeStyles.None, out d) || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                return ConvDate2Hbci(d);
            return "";
        }

        public static string ConvDate2String(DateTime Datum)
        {
            return Datum.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>Time of an HBCI time text "HHmmss" (or "HHmm", "HH:mm"), on today's date; invalid text gives midnight.</summary>
        public static DateTime ConvHbci2Time(string Zeit)
        {
            string s = (Zeit ?? "").Replace(":", "").Trim();
            DateTime t;
            if (s.Length >= 6 && DateTime.TryParseExact(s.Substring(0, 6), "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                return DateTime.Today.Add(t.TimeOfDay);
            if (s.Length >= 4 && DateTime.TryParseExact(s.Substring(0, 4), "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                return DateTime.Today.Add(t.TimeOfDay);
            return DateTime.Today;
        }

        /// <summary>HBCI time text for display: "143005" gives "14:30"; "" stays "".</summary>
        public static string ConvTime2String(string Zeit)
        {
            if (string.IsNullOrEmpty(Zeit)) return "";
            return ConvHbci2Time(Zeit).ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>HBCI day of the week of an HBCI date: 1 = Monday … 7 = Sunday; 0 for an invalid date.</summary>
        public static int HbciDayOfWeek(string Datum)
        {
            DateTime d = ConvHbci2Date(Datum);
            if (d == DateTime.MinValue) return 0;
            return HbciDayOfWeek(d);
        }

        public static int HbciDayOfWeek(DateTime Datum)
        {
            return Datum.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)Datum.DayOfWeek;
        }

        #endregion

        #region Strings

        public static string Left(string Text, int Anzahl)
        {
            if (string.IsNullOrEmpty(Text) || Anzahl <= 0) return "";
            return Anzahl >= Text.Length ? Text : Text.Substring(0, Anzahl);
        }

        public static string Right(string Text, int Anzahl)
        {
            if (string.IsNullOrEmpty(Text) || Anzahl <= 0) return "";
            return Anzahl >= Text.Length ? Text : Text.Substring(Text.Length - Anzahl);
        }

        public static int CountChar(string Text, char Zeichen)
        {
            if (string.IsNullOrEmpty(Text)) return 0;
            int n = 0;
            foreach (char c in Text) if (c == Zeichen) n++;
            return n;
        }

        #endregion

        #region Umsätze

        /// <summary>
        /// Date (yyyyMMdd) of the latest booking of the account, "" when it has none.
        /// </summary>
        public static string GetLastUmsDatum(long KontoID, Connection Db, bool IsSqlServer)
        {
            string sql = IsSqlServer
                ? "SELECT TOP 1 Buchungsdatum FROM Umsätze WHERE KontoID = @p0 ORDER BY Buchungsdatum DESC"
                : "SELECT Buchungsdatum FROM Umsätze WHERE KontoID = @p0 ORDER BY Buchungsdatum DESC LIMIT 1";
            using (RecordSet rs = new RecordSet(sql, Db, KontoID))
            {
                if (rs.EOF) return "";
                return rs.GetValue("Buchungsdatum");
            }
        }

        /// <summary>
        /// Date (yyyyMMdd) from which the bookings of the account are fetched: a fetch repeats the
        /// last UMS_NACHLAUF_TAGE days before the latest stored booking, because the bank may still
        /// add bookings to those days. With no stored bookings "" (all the bank keeps).
        /// The time stamp (CAMT) does not change the date.
        /// </summary>
        public static string GetUmsAbfrageAbDatum(long KontoID, string TimeStamp, Connection Db, bool IsSqlServer)
        {
            string last = GetLastUmsDatum(KontoID, Db, IsSqlServer);
            DateTime d = ConvHbci2Date(last);
            if (d == DateTime.MinValue) return "";
            return ConvDate2Hbci(d.AddDays(-UMS_NACHLAUF_TAGE));
        }

        public const int UMS_NACHLAUF_TAGE = 10;

        /// <summary>
        /// Recomputes the running balance (SaldoVor/SaldoNach) of the account's bookings in BuchungsID
        /// order, from the first booking on or after Datum ("" = all). It starts from the SaldoNach of
        /// the booking before, else from the SaldoVor of the first booking (0 if empty). An offline
        /// account (KontoTyp Offline) keeps its balance locally: it gets the last SaldoNach as its Saldo.
        /// </summary>
        public static void UmsBerechneSaldoAb(long KontoID, Connection Db, string Datum)
        {
            double saldo = 0;
            bool begonnen = false;
            Datum = ConvDateString2Hbci(Datum);
            string vorher = "";
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = @p0 ORDER BY BuchungsID", Db, KontoID))
            {
                while (!rs.EOF)
                {
                    if (!begonnen && string.CompareOrdinal(rs.GetValue("Buchungsdatum"), Datum) >= 0)
                    {
                        begonnen = true;
                        saldo = BetragWert(vorher != "" ? vorher : rs.GetValue("SaldoVor"));
                    }
                    if (begonnen)
                    {
                        rs.SetValue("SaldoVor", Betrag2String(saldo));
                        saldo += BetragWert(rs.GetValue("Betrag"));
                        rs.SetValue("SaldoNach", Betrag2String(saldo));
                        rs.Update();
                    }
                    else vorher = rs.GetValue("SaldoNach");
                    rs.MoveNext();
                }
            }
            if (!begonnen) return;
            using (RecordSet rsKto = new RecordSet("SELECT * FROM Konten WHERE ID = @p0", Db, KontoID))
            {
                if (!rsKto.EOF && rsKto.GetLong("KontoTyp") == (int)mibelixKontoTyp.Offline)
                {
                    rsKto.SetValue("Saldo", Betrag2String(saldo));
                    rsKto.SetValue("SaldoDatum", TodayHbci());
                    rsKto.Update();
                }
            }
        }

        /// <summary>
        /// Before a booking is deleted. The first booking of an offline account holds its start balance (SaldoVor), from which
        /// UmsBerechneSaldoAb computes: it passes to the next booking, or to the account when no booking is left.
        /// </summary>
        public static void UmsVorLoeschen(long ID, Connection Db)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = (SELECT KontoID FROM Umsätze WHERE ID = @p0)"
                + " AND KontoID IN (SELECT ID FROM Konten WHERE KontoTyp = @p1) ORDER BY BuchungsID", Db, ID, (int)mibelixKontoTyp.Offline))
            {
                if (rs.EOF || rs.GetLong("ID") != ID) return;
                string vor = rs.GetValue("SaldoVor");
                long konto = rs.GetLong("KontoID");
                rs.MoveNext();
                if (rs.EOF) Db.Execute("UPDATE Konten SET Saldo = @p0 WHERE ID = @p1", vor, konto);
                else { rs.SetValue("SaldoVor", vor); rs.Update(); }
            }
        }

        #endregion

        #region Oberfläche

        /// <summary>Puts the text on the clipboard; a clipboard held by another program is left alone.</summary>
        public static void SetClipboardText(string Text)
        {
            try { System.Windows.Clipboard.SetText(Text ?? ""); }
            catch (System.Runtime.InteropServices.ExternalException) { }
        }

        /// <summary>Brush of a colour number as the colour table stores it (BGR: 0x3030FF is red).</summary>
        public static System.Windows.Media.SolidColorBrush ColorToBrush(int Farbe)
        {
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(
                (byte)(Farbe & 0xFF), (byte)((Farbe >> 8) & 0xFF), (byte)((Farbe >> 16) & 0xFF)));
        }

        #endregion

        /// <summary>
        /// Online look-up of the HBCI server address and version of a bank (BLZ) at the vendor. No
        /// such service is reachable from this program, so it finds nothing and the callers read
        /// their local HbciData.ini.
        /// </summary>
        public static bool SucheHbciDataOnline(Enum Modus, string Blz, out string Url, out string Version)
        {
            Url = "";
            Version = "";
            return false;
        }
    }

    /// <summary>
    /// The helpers that are also called on a value (s.BetragWert(), d.FormatBetragOut()). They stand
    /// apart because "using static MibelixProcs" brings no extension method in as a plain name.
    /// </summary>
    public static class MibelixProcsExt
    {
        public static double BetragWert(this string Betrag) { return MibelixProcs.BetragWert(Betrag); }
        public static string FormatBetragOut(this string Betrag, int Nachkomma = 2) { return MibelixProcs.FormatBetragOut(Betrag, Nachkomma); }
        public static string FormatBetragOut(this double Betrag, int Nachkomma = 2) { return MibelixProcs.FormatBetragOut(Betrag, Nachkomma); }
        public static string ConvHbci2DateString(this string Datum) { return MibelixProcs.ConvHbci2DateString(Datum); }
        public static DateTime ConvHbci2Date(this string Datum) { return MibelixProcs.ConvHbci2Date(Datum); }
        public static string ConvDate2Hbci(this DateTime Datum) { return MibelixProcs.ConvDate2Hbci(Datum); }
        public static int StringToInt(this string Wert) { return MibelixProcs.StringToInt(Wert); }
        public static string Left(this string Text, int Anzahl) { return MibelixProcs.Left(Text, Anzahl); }
    }
}
