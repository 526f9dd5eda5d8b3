/*
 * WPF value converters for grid cells. TextConverter turns each incoming value into trimmed text,
 * with null and DBNull becoming "", and passes it to the subclass's Format. ConvertBack returns
 * the value unchanged except in SelectedItemConverter. The amount converters use IstZahl to check
 * whether text looks numeric before parsing it, so other text passes through. The remaining
 * converters map codes, dates, IDs and colours to display text, images, brushes or item lists.
 * Several of them look things up in the static Global state and fall back to the raw text when it
 * is not loaded.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Grids
{
    /// <summary>Basis der Anzeige-Konverter der Tabellen: Zellen halten Text, zurück wird er unverändert gegeben.</summary>
    public abstract class TextConverter : IValueConverter
    {
        protected abstract object Format(string s);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Format(value == null || value == DBNull.Value ? "" : value.ToString().Trim());
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        protected static bool IstZahl(string s)
        {
            // At least one digit is required, so "-" or "," alone is not a number. Only digits,
            // comma, period, sign characters and spaces are allowed: "1.234,56" passes, "12 EUR"
            // does not.
            return s.Length > 0 && s.Any(char.IsDigit) && s.All(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-' || c == '+' || c == ' ');
        }

        /// <summary>Betrag mit Tausenderpunkten und Nachkomma Stellen; anderer Text bleibt.</summary>
        protected static string Betrag(string s, int nachkomma = 2)
        {
            return IstZahl(s) ? MibelixProcs.FormatBetragOut(MibelixProcs.BetragWert(s), nachkomma) : s;
        }
    }

    public class BetragFormatConverter : TextConverter
    {
        protected override object Format(string s) { return Betrag(s); }
    }

    /// <summary>Beträge der Auswertung: 0 bleibt leer.</summary>
    public class AuswertungBetragFormatConverter : TextConverter
    {
        /// <summary>
        /// A numeric zero such as "0,00" is shown blank; everything else goes through Betrag.
        /// </summary>
        protected override object Format(string s) { return IstZahl(s) && MibelixProcs.BetragWert(s) == 0 ? "" : Betrag(s); }
    }

    /// <summary>Spalte Soll: nur Abbuchungen, ohne Vorzeichen.</summary>
    public class SollFormatConverter : TextConverter
    {
        /// <summary>
        /// BetragWert is computed before the IstZahl check, but its result is used only for numeric
        /// text. A negative amount such as "-12,50" is shown as the positive amount, and credits
        /// show blank.
        /// </summary>
        protected override object Format(string s) { double d = MibelixProcs.BetragWert(s); return IstZahl(s) && d < 0 ? MibelixProcs.FormatBetragOut(-d) : ""; }
    }

    /// <summary>Spalte Haben: nur Gutschriften.</summary>
    public class HabenFormatConverter : TextConverter
    {
        protected override object Format(string s) { double d = MibelixProcs.BetragWert(s); return IstZahl(s) && d > 0 ? MibelixProcs.FormatBetragOut(d) : ""; }
    }

    public class PerformanceFormatConverter : TextConverter
    {
        protected override object Format(string s) { return IstZahl(s) ? Betrag(s) + " %" : s; }
    }

    /// <summary>Kurse und Werte im Depot: bis zu vier Nachkommastellen, mindestens zwei.</summary>
    public class DepotBetragFormatConverter : TextConverter
    {
        protected override object Format(string s)
        {
            int p = s.LastIndexOf(',');
            // The number of decimals is the count of digits after the last comma, clamped to
            // between 2 and 4. "1,5" gives 2, "7,123" gives 3, "3,123456" gives 4, and text
            // without a comma gives 2.
            int stellen = p < 0 ? 2 : Math.Min(Math.Max(s.Length - p - 1, 2), 4);
            return Betrag(s, stellen);
        }
    }

    /// <summary>Orderbuch: Limit 0 bedeutet ohne Limit und bleibt leer.</summary>
    public class DepotOrderBetragFormatConverter : DepotBetragFormatConverter
    {
        /// <summary>
        /// A numeric zero is blank; other values use the depot decimal rule of the base class.
        /// </summary>
        protected override object Format(string s) { return IstZahl(s) && MibelixProcs.BetragWert(s) == 0 ? "" : base.Format(s); }
    }

    /// <summary>Datum JJJJMMTT (HBCI) als TT.MM.JJJJ; anderer Text bleibt.</summary>
    public class DateTimeFormatConverter : TextConverter
    {
        protected override object Format(string s)
        {
            // Only exactly eight digits are reordered: characters 6–7 become the day, 4–5 the
            // month and 0–3 the year. Any other text is returned unchanged.
            return s.Length == 8 && s.All(char.IsDigit) ? s.Substring(6, 2) + "." + s.Substring(4, 2) + "." + s.Substring(0, 4) : s;
        }
    }

    /// <summary>BuchungsID (JJJJMMTT und vierstelliger Zähler, clsDb.GetNextBuchungsID) als Datum TT.MM.JJJJ.</summary>
    public class UmsatzDateTimeFormatConverter : DateTimeFormatConverter
    {
        /// <summary>
        /// A twelve-digit ID is cut to its first eight digits, the date part. Anything else goes to
        /// the base class unchanged.
        /// </summary>
        protected override object Format(string s) { return base.Format(s.Length == 12 && s.All(char.IsDigit) ? s.Substring(0, 8) : s); }
    }

    /// <summary>IBAN in Vierergruppen.</summary>
    public class IBANFormatConverter : TextConverter
    {
        protected override object Format(string s)
        {
            string t = s.Replace(" ", "");
            // After spaces are removed, text shorter than 15 characters or not starting with a
            // letter is returned as it was.
            if (t.Length < 15 || !char.IsLetter(t[0])) return s;
            // (length + 3) / 4 groups are built and the last one may be shorter. A 22-character
            // IBAN gives five groups of four and one group of two.
            return string.Join(" ", Enumerable.Range(0, (t.Length + 3) / 4).Select(i => t.Substring(i * 4, Math.Min(4, t.Length - i * 4))));
        }
    }

    /// <summary>Kategorie-ID als Name der Kategorie (Global.gKat).</summary>
    public class KategorieConverter : TextConverter
    {
        protected override object Format(string s)
        {
            int id;
            // Non-numeric text, or categories not yet loaded, leave the text unchanged.
            return int.TryParse(s, out id) && Global.gKat != null ? Global.gKat.NameByID(id) : s;
        }
    }

    /// <summary>KontoID als Kontoname (Global.gKonten).</summary>
    public class KontoIDToNameConverter : TextConverter
    {
        protected override object Format(string s)
        {
            int id;
            KontoDaten k = int.TryParse(s, out id) && Global.gKonten != null ? Global.gKonten.ItemByID(id) : null;
            // An unknown ID, or accounts not loaded, show the original text.
            return k == null ? s : k.KontoName;
        }
    }

    /// <summary>Kennung (Geschäftsvorfall) eines Sammelauftrags als Art.</summary>
    public class SammelKennungToTypConverter : TextConverter
    {
        protected override object Format(string s)
        {
            // The match ignores case. Any other Kennung is shown as it is.
            switch (s.ToUpper())
            {
                case "HKCCM": return MibelixGridBase.SAMMEL_GUT;
                case "HKCME": return MibelixGridBase.SAMMEL_GUT_TERMIN;
                case "HKIPM": return MibelixGridBase.SAMMEL_GUT_ECHTZEIT;
                case "HKDMC": return MibelixGridBase.SAMMEL_CORE1;
                case "HKDME": return MibelixGridBase.SAMMEL_BASIS;
                case "HKBME": return MibelixGridBase.SAMMEL_FIRMEN;
                default: return s;
            }
        }
    }

    /// <summary>Turnus in Monaten als Text.</summary>
    public class TurnusConverter : TextConverter
    {
        protected override object Format(string s)
        {
            switch (s)
            {
                case "0": return "einmalig";
                case "1": return "monatlich";
                case "2": return "zweimonatlich";
                case "3": return "vierteljährlich";
                case "6": return "halbjährlich";
                case "12": return "jährlich";
                // Other numeric values become "alle N Monate", and non-numeric text passes
                // through.
                default: return IstZahl(s) ? "alle " + s + " Monate" : s;
            }
        }
    }

    /// <summary>SEPA-Sequenz einer Lastschrift als Text.</summary>
    public class SequenzConverter : TextConverter
    {
        protected override object Format(string s)
        {
            switch (s.ToUpper())
            {
                case "FRST": return "Erstlastschrift";
                case "RCUR": return "Folgelastschrift";
                case "OOFF": return "Einmallastschrift";
                case "FNAL": return "Letzte Lastschrift";
                default: return s;
            }
        }
    }

    /// <summary>Status einer Zeile als Symbol "status_&lt;Wert&gt;" aus den Bildern der Tabellen.</summary>
    public class StatusToImageConverter : TextConverter
    {
        protected override object Format(string s)
        {
            // Empty status text, or images not yet loaded, give no image at all (null).
            return Global.gImages == null || s.Length == 0 ? null : Global.gImages.IconByName("status_" + s).Image;
        }
    }

    /// <summary>Zelltext "Zeile:Index" einer ComboBox-Spalte: die Auswahlliste dieser Zeile.</summary>
    public class ItemsSourceConverter : TextConverter
    {
        protected override object Format(string s)
        {
            int row;
            string[] t = s.Split(':');
            // The text before the first colon is the row number, matched against Row in
            // Global.CBItems. An unparsable row or a missing entry gives null.
            CBColumnItems c = int.TryParse(t[0], out row) ? Global.CBItems.FirstOrDefault(i => i.Row == row) : null;
            return c == null ? null : c.Items;
        }
    }

    /// <summary>Zelltext "Zeile:Index" einer ComboBox-Spalte: der gewählte Index; zurück wieder "Zeile:Index".</summary>
    public class SelectedItemConverter : TextConverter
    {
        /// <summary>
        /// Holds the row part of the most recent Format call; ConvertBack depends on that call
        /// having happened first.
        /// </summary>
        private string mZeile = "";

        protected override object Format(string s)
        {
            string[] t = s.Split(':');
            mZeile = t[0];
            // A missing index part gives 0. "5:2" gives 2.
            return t.Length > 1 ? MibelixProcs.StringToInt(t[1]) : 0;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Rebuilds the cell text: row "5" and a selected index of 3 give "5:3".
            return mZeile + ":" + value;
        }
    }

    /// <summary>true für einen negativen Betrag (Auszeichnung in den Zellstilen).</summary>
    public class NegativConverter : TextConverter
    {
        /// <summary>
        /// Returns a bool rather than text, so styles can trigger on it.
        /// </summary>
        protected override object Format(string s) { return IstZahl(s) && MibelixProcs.BetragWert(s) < 0; }
    }

    /// <summary>Wert einer Markierungsspalte (Farbe als ARGB-Zahl oder #Farbe) als Pinsel.</summary>
    public class MarkierungConverter : TextConverter
    {
        protected override object Format(string s)
        {
            int argb;
            // A nonzero integer is read as ARGB, and its alpha is dropped, so the brush is always
            // opaque.
            if (int.TryParse(s, out argb) && argb != 0)
            {
                var c = System.Drawing.Color.FromArgb(argb);
                return new SolidColorBrush(Color.FromRgb(c.R, c.G, c.B));
            }
            // "#..." text goes to ColorConverter and an invalid value falls back to transparent.
            // "0" and any other text also end up transparent.
            try { return s.StartsWith("#") ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(s)) : Brushes.Transparent; }
            catch (FormatException) { return Brushes.Transparent; }
        }
    }
}
