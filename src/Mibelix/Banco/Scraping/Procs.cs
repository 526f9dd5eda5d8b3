/*
 * Helpers that turn text scraped from bank pages into amounts and dates, and test a booking date
 * against the global range. GetSaldoFromNode writes straight into Global.Saldo, while GetAmount,
 * GetBuchung and GetWertstellung fill a transaction passed by ref and always return true. Dates
 * found on the page are converted to the 8-character HBCI form through MibelixProcs, and
 * IsBuchungInZeitraum later compares that form with Global.VonDatumHbci and Global.BisDatumHbci. A
 * failed date conversion is recorded in Global.Error with code 9010 instead of being thrown.
 */
using Mibelix.Banco;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Scraping
{
    internal static class Procs
    {
        public static void GetSaldoFromNode(string nodeInnerText)
        {
            // Strips line breaks, currency markers, spaces and label text. The label texts are
            // matched without spaces because the spaces are already removed by the time they are
            // replaced.
            nodeInnerText = nodeInnerText.Replace("\r\n", "");
            nodeInnerText = nodeInnerText.Replace("€", "");
            nodeInnerText = nodeInnerText.Replace("EUR", "");
            nodeInnerText = nodeInnerText.Replace(" ", "");
            nodeInnerText = nodeInnerText.Replace("\n", "");
            nodeInnerText = nodeInnerText.Replace("?", "");
            nodeInnerText = nodeInnerText.Replace("</form>", "");
            nodeInnerText = nodeInnerText.Replace("  ", "");
            nodeInnerText = nodeInnerText.Replace("AktuellerSaldo", "");
            nodeInnerText = nodeInnerText.Replace("KontodetailsAktuellerKontostand", "");

            // The balance date is always today's date, whatever the input, and Global.Saldo must
            // not be null here.
            Global.Saldo.Datum = MibelixProcs.ConvDate2Hbci(DateTime.Now);

            if (!string.IsNullOrEmpty(nodeInnerText))
            {
                // A minus sign anywhere is moved to the front, e.g. "12,50-" becomes "-12,50",
                // which FilteredAmount's negative pattern then matches.
                if (nodeInnerText.Contains("-"))
                {

                    string dummy = "-" + (nodeInnerText.Replace("-", ""));
                    nodeInnerText = dummy;
                }
                if (nodeInnerText.Contains("+"))
                {
                    string dummy = nodeInnerText.Replace("+", "");
                    nodeInnerText = dummy;
                }
            }

            // An S is read as a debit marker: "12,50S" becomes "-12,50".
            if (nodeInnerText.Contains("S"))
            {
                string dummy = "-" + (nodeInnerText.Replace("S", ""));
                nodeInnerText = dummy;
            }
            Global.Saldo.Wert = nodeInnerText;

            // Text that cleans down to nothing becomes a zero balance.
            if (String.IsNullOrEmpty(Global.Saldo.Wert))
            {
                Global.Saldo.Wert = "0,00";
            }
            if (!String.IsNullOrEmpty(Global.Saldo.Wert))
            {

                // FilteredAmount removes the thousands dots, e.g. "-1.234,56" becomes "-1234,56".
                Global.Saldo.Wert = FilteredAmount(Global.Saldo.Wert);
                Global.Saldo.Wert = Regex.Replace(Global.Saldo.Wert, " ", "");
                Global.Saldo.Wert = Regex.Replace(Global.Saldo.Wert, "\t","");
                Global.Saldo.Wert = Global.Saldo.Wert.Replace("\n", "");
            }
        }

        public static bool GetWertstellung(string nodeInnerText, ref MibelixUmsatz ums)
        {
            string wert = nodeInnerText;
            wert = wert.Replace(" ", "");
            // The unescaped dot matches any character, so separators other than dots match too.
            // The four-digit-year form is tried before the two-digit one.
            Regex regexWert = new Regex(@"[0-9]{2}.[0-9]{2}.[0-9]{4}", RegexOptions.IgnoreCase);
            if (regexWert.Match(wert).Success)
            {
                try
                {
                    wert = regexWert.Match(wert).Value;
                    wert = MibelixProcs.ConvDateString2Hbci(wert);
                }
                catch
                {
                    // On failure, wert keeps the matched text, which is then stored unconverted.
                    Global.Error.AddError("WertstellungConvertToDateTime1 Value: " + wert, 9010);
                }
            }
            else
            {
                Regex regexWert2 = new Regex(@"[0-9]{2}.[0-9]{2}.[0-9]{2}", RegexOptions.IgnoreCase);
                if (regexWert2.Match(wert).Success)
                {
                    try
                    {
                        wert = regexWert2.Match(wert).Value;
                        wert = MibelixProcs.ConvDateString2Hbci(wert);
                    }
                    catch
                    {
                        Global.Error.AddError("WertstellungConvertToDateTime2 Value: " + wert, 9010);
                    }
                }
            }
            // If neither pattern matched, the space-stripped input is stored as it is.
            ums.Wertstellungsdatum = wert;

            return true;
        }

        /// <summary>
        /// Removes dots and spaces, keeps only digits, commas and minus signs, then takes the first
        /// number, with a leading minus when the text has any minus. Example: "- 1.234,56 EUR"
        /// becomes "-1234,56EUR", then "-1234,56", which the negative pattern returns whole.
        /// </summary>
        public static string FilteredAmount(string amount)
        {
            const string pStr_R = @"([\d.,]+)";
            const string pStrNeg_R = @"[-]([\d.,]+)";
            string defPattern = pStr_R;

            if (amount.Contains("-"))
            {
                // The negative pattern needs the minus directly before the digits, so "12,50-"
                // does not match and is returned unchanged after cleaning.
                defPattern = pStrNeg_R;
            }
            amount = amount.Replace(".", "");
            amount = amount.Replace(" ", "");

            //Replace
            amount = Regex.Replace(amount, "[^0-9.,-]", ""); //supprime les caractères non numériques

            //Match
            Regex match = new Regex(defPattern, RegexOptions.ExplicitCapture);
            Match matchvalue = match.Match(amount);
            if (matchvalue.Success)
            {
                return matchvalue.Value;
            }
            else { return amount; }
        }

        public static bool GetAmount(string nodeInnerText, ref MibelixUmsatz ums)
        {
            // Only an empty Betrag is filled, so the first amount seen for a transaction is kept.
            if (String.IsNullOrEmpty(ums.Betrag))
            {
                // S is checked first, so "12,50 S" becomes "-12,50 " and the minus step then
                // leaves it as it is.
                if (nodeInnerText.Contains("S"))
                {
                    string dummy = "-" + (nodeInnerText.Replace("S", ""));
                    nodeInnerText = dummy;
                }
                if (nodeInnerText.Contains("-"))
                {
                    string dummy = "-" + (nodeInnerText.Replace("-", ""));
                    nodeInnerText = dummy;
                }
                if (nodeInnerText.Contains("+"))
                {
                    string dummy = nodeInnerText.Replace("+", "");
                    nodeInnerText = dummy;
                }
                if (!String.IsNullOrEmpty(nodeInnerText))
                {
                    // Thousands dots stay in place here; ParseUmsaetze passes the result through
                    // FilteredAmount later.
                    nodeInnerText = nodeInnerText.Replace(" ", "");
                    nodeInnerText = nodeInnerText.Replace("EUR", "");
                    nodeInnerText = nodeInnerText.Replace("€", "");
                }
                nodeInnerText = nodeInnerText.Replace("\n", "");
                nodeInnerText = nodeInnerText.Replace("\t", "");
                ums.Betrag = nodeInnerText;
            }
            return true;
        }

        public static bool GetBuchung(string nodeInnerText, ref MibelixUmsatz ums)
        {
            string buchung = nodeInnerText;
            buchung = buchung.Replace(" ", "");
            // Uses the same matching as GetWertstellung: four-digit year first, then two-digit.
            // The unconverted text is stored when conversion fails or nothing matches.
            Regex regexBuchung = new Regex(@"[0-9]{2}.[0-9]{2}.[0-9]{4}", RegexOptions.IgnoreCase);
            if (regexBuchung.Match(buchung).Success)
            {
                try
                {
                    buchung = regexBuchung.Match(buchung).Value;
                    buchung = MibelixProcs.ConvDateString2Hbci(buchung);
                }
                catch
                {
                    Global.Error.AddError("BuchungConvertToDateTime1 Value: " + buchung, 9010);
                }
            }
            else
            {
                try
                {
                    Regex regexBuchung2 = new Regex(@"[0-9]{2}.[0-9]{2}.[0-9]{2}", RegexOptions.IgnoreCase);
                    if (regexBuchung2.Match(buchung).Success)
                    {
                        buchung = regexBuchung2.Match(buchung).Value;
                        buchung = MibelixProcs.ConvDateString2Hbci(buchung);
                    }
                }
                catch
                {
                    Global.Error.AddError("BuchungConvertToDateTime2 Value: " + buchung, 9010);
                }
            }
            // A value that is not 8 characters long is later treated as inside the date range by
            // IsBuchungInZeitraum.
            ums.Buchungsdatum = buchung;

            return true;
        }

        /// <summary>
        /// Both bounds are inclusive, so a booking on the Von or Bis day is kept. A bound that is
        /// null or not 8 characters long is ignored, and a booking date that is not 8 characters
        /// long always passes.
        /// </summary>
        public static bool IsBuchungInZeitraum(MibelixUmsatz ums)
        {
            //From
            if (ums.Buchungsdatum.Length == 8)
            {
                DateTime buchungsDatum = MibelixProcs.ConvHbci2Date(ums.Buchungsdatum);
                if (Global.VonDatumHbci != null)
                {
                    if (Global.VonDatumHbci.Length == 8)
                    {
                        DateTime vonDatum = MibelixProcs.ConvHbci2Date(Global.VonDatumHbci);

                        if (buchungsDatum < vonDatum)
                        {
                            Log.Write("Datum < von: " + ums.Buchungsdatum);
                            return false;
                        }
                    }
                }

                //To
                if (Global.BisDatumHbci != null)
                {
                    if (Global.BisDatumHbci.Length == 8)
                    {
                        DateTime bisDatum = MibelixProcs.ConvHbci2Date(Global.BisDatumHbci);

                        if (buchungsDatum > bisDatum)
                        {
                            Log.Write("Datum > bis: " + ums.Buchungsdatum);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
