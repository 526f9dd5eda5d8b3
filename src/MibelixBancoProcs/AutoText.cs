/*
 * Replaces @...@ placeholders in a text with values taken from today's date in German formatting:
 * dates, month names and numbers, next month, week of year, quarter and half-year. Null, empty and
 * text without '@' are returned unchanged.
 */
using System;
using System.Globalization;

namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Replaces the placeholders of a purpose text (offered by the purpose field's context menu,
    /// 039 MibelixText) with the values of today when the order is made.
    /// </summary>
    public static class AutoText
    {
        public static string Get(string Text)
        {
            if (string.IsNullOrEmpty(Text) || Text.IndexOf('@') < 0) return Text;
            CultureInfo de = new CultureInfo("de-DE");
            DateTime d = DateTime.Today;
            // AddMonths keeps a valid date, so 31 January gives the end of February. In December
            // the next month is January of the next year, and @M+1/JJ@ then shows the next year's
            // two digits.
            DateTime n = d.AddMonths(1);
            // Integer division maps months to quarters; May gives (5 + 2) / 3 = 2. @Q+1@ uses q %
            // 4 + 1, so quarter 4 wraps to 1.
            int q = (d.Month + 2) / 3;
            // The week number follows the week rule and first weekday of the de-DE culture.
            int w = de.Calendar.GetWeekOfYear(d, de.DateTimeFormat.CalendarWeekRule, de.DateTimeFormat.FirstDayOfWeek);
            // @H@ uses (month + 5) / 6, so June gives 1 and July gives 2.
            return Text.Replace("@DATUMLAN@", d.ToString("dd. MMMM yyyy", de))
                .Replace("@DATUMK@", d.ToString("dd.MM.yyyy", de))
                .Replace("@JJ@", d.ToString("yyyy"))
                .Replace("@J@", d.ToString("yy"))
                .Replace("@MONATLA@", d.ToString("MMMM", de))
                .Replace("@M@", d.Month.ToString())
                .Replace("@M/J@", d.Month + "/" + d.ToString("yy"))
                .Replace("@MONAT+1@", n.ToString("MMMM", de))
                .Replace("@M+1@", n.Month.ToString())
                .Replace("@M+1/JJ@", n.Month + "/" + n.ToString("yy"))
                .Replace("@MONAT+1 JJJJ@", n.ToString("MMMM yyyy", de))
                .Replace("@W@", w.ToString())
                .Replace("@Q@", q.ToString())
                .Replace("@Q+1@", (q % 4 + 1).ToString())
                .Replace("@H@", ((d.Month + 5) / 6).ToString());
        }
    }
}
