/*
 * Helpers the bank scrapers call to turn text taken from web pages into values. GetSaldoFromNode
 * writes the cleaned balance into Global.Saldo, while GetAmount, GetBuchung and GetWertstellung
 * fill a MibelixUmsatz. IsBuchungInZeitraum checks a booking against the run's date range held in
 * Global. Amounts keep the German decimal comma, and a trailing minus or an "S" marker is turned
 * into a leading minus. Date problems are reported through Global.Error as Critical, while the
 * parsing methods themselves always return true.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Mail;

using Mibelix.WebScraping;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows;

namespace Mibelix.Banco.ScrapingNeu
{
    internal static class Procs
  {
    /// <summary>
    /// Global.Saldo must already exist, since InitScraping creates it, and nodeInnerText must not
    /// be null. Example with the first sample below: "219,43 - EUR" loses its spaces and "EUR" to
    /// give "219,43-". The minus is then moved to the front as "-219,43", and FilteredAmount keeps
    /// that unchanged. The second sample gives "69.280,86", which FilteredAmount turns into
    /// "69280,86".
    /// </summary>
    public static void GetSaldoFromNode(string nodeInnerText)
    {
      /* 15.01.2015
        <p id="currentBalance">
          <span style="color:Red;" >219,43 -<strong> EUR </strong> </span></p>
        <p id="currentBalance">        
          <span style="color:Black;">69.280,86 </span>
          <strong> EUR </strong> 
        </p>
      */

      nodeInnerText = nodeInnerText.Replace("\r\n", ""); //ersetzt Zeilenumbruch
      nodeInnerText = nodeInnerText.Replace("€", "");
      nodeInnerText = nodeInnerText.Replace("EUR", "");
      nodeInnerText = nodeInnerText.Replace(" ", "");
      nodeInnerText = nodeInnerText.Replace("\n", ""); //ersetzt Zeilenumbruch
      nodeInnerText = nodeInnerText.Replace("?", "");
      nodeInnerText = nodeInnerText.Replace("</form>", "");
      nodeInnerText = nodeInnerText.Replace("  ", ""); 

      // Für Barclay-
      nodeInnerText = nodeInnerText.Replace("AktuellerSaldo", "");
      nodeInnerText = nodeInnerText.Replace("KontodetailsAktuellerKontostand", "");
      // dt. Schreibweise

        Global.Saldo.Datum = MibelixProcs.ConvDate2Hbci(DateTime.Now);

        // Die BArclay hat es geschafft, ein Minus hinter den String zu setzen ....
        if (!string.IsNullOrEmpty(nodeInnerText))
        {
        if (nodeInnerText.Contains("-"))
        {
          // The minus is removed wherever it stands and placed in front, so "12,50-" becomes
          // "-12,50".
          string minuszahl = "-" + nodeInnerText.Replace("-", "");
          nodeInnerText = minuszahl;
        }

        if (nodeInnerText.Contains("+"))
        {
          string pluszahl = nodeInnerText.Replace("+", "");
          nodeInnerText = pluszahl;
        }


        // 02.03.2022 Bei Amazon: "100.00S" statt "S 100.00 EUR"
        if (nodeInnerText.Contains("S"))
          {
            // Any "S" still present at this point marks a debit. An existing "-" is removed first
            // so the result carries a single minus.
            string minuszahl = "-" + nodeInnerText.Replace("S", "").Replace("-", "");
                nodeInnerText = minuszahl;
          }

          Global.Saldo.Wert = nodeInnerText;
        }
        else
        {
          // An empty text after cleaning gives a zero balance rather than an empty string.
          Global.Saldo.Wert = "0,00";
        }
      if (!String.IsNullOrEmpty(Global.Saldo.Wert))
      {
        // FilteredAmount also drops the dots used as thousands separators and any characters other
        // than digits, comma, dot and minus.
        Global.Saldo.Wert = FilteredAmount(Global.Saldo.Wert);

        Global.Saldo.Wert = Regex.Replace(Global.Saldo.Wert, " ", "");
        Global.Saldo.Wert = Regex.Replace(Global.Saldo.Wert, "\t", "");
        Global.Saldo.Wert = Global.Saldo.Wert.Replace("\n", "");
      }
    }

    /// <summary>
    /// Extracts a value date from the text and stores it in ums.Wertstellungsdatum in the form
    /// MibelixProcs.ConvDateString2Hbci returns. The four-digit-year pattern is tried first because
    /// the two-digit pattern would also match the first eight characters of such a date and cut the
    /// year short. When neither pattern matches, the text with its spaces removed is stored as it
    /// is. A failed conversion logs a Critical error and stores the matched text.
    /// </summary>
    public static bool GetWertstellung(string nodeInnerText, ref MibelixUmsatz ums)
        {
            //Datum STRING in HBCI Datum wandeln
            string dString = nodeInnerText;
            dString = dString.Replace(" ", "");
            // The unescaped dots match any character, so separators other than "." are accepted as
            // well.
            Regex reg = new System.Text.RegularExpressions.Regex("[0-9]{2}.[0-9]{2}.[0-9]{4}", RegexOptions.IgnoreCase);
            if (reg.Match(dString).Success)
            {
                try
                {
                    dString = reg.Match(dString).Value;
                    dString = MibelixProcs.ConvDateString2Hbci(dString);
                }
                catch
                {
                    Global.Error.AddError("WertstellungConvertToDateTime1 Value: "+dString, errCodes.Critical);
                }
            }
            else
            {
                //Datum einstellig (TT.MM.JJ)?
                Regex reg2 = new System.Text.RegularExpressions.Regex("[0-9]{2}.[0-9]{2}.[0-9]{2}", RegexOptions.IgnoreCase);
                if (reg2.Match(dString).Success)
                {
                    try
                    {
                        dString = reg2.Match(dString).Value;
                        dString = MibelixProcs.ConvDateString2Hbci(dString);
                    }
                    catch
                    {
                        Global.Error.AddError("WertstellungConvertToDateTime2 Value: "+dString, errCodes.Critical);
                    }

                }

               
            }

            ums.Wertstellungsdatum = dString;

            return true;

        }
    /// <summary>
    /// Reduces an amount string to its number part. Example: "-1.234,56 EUR" selects the pattern
    /// with a leading minus and loses the dot, giving "-1234,56 EUR". It then loses the space and
    /// the letters, and "-1234,56" is matched. If a minus is present but not directly before the
    /// digits, as in "12-", the pattern finds nothing and the filtered string "12-" is returned.
    /// </summary>
    public static string FilteredAmount(string amount)
    {
      string regExp = @"([\d.,]+)";
      //- Zeichen am Anfang behalten
      if (amount.Contains("-"))
      {
        regExp = @"[-]([\d.,]+)";
      }

      //erstmal alle Tausendertrennzeichen löschen
      amount = amount.Replace(".", "");
      amount = amount.Replace(" ", "");
      //alle Zeichen löschen, die nicht am Anfang oder am Ende sind
      amount = Regex.Replace(amount, "[^0-9.,-]", "");

      Regex auszug = new Regex(regExp, RegexOptions.ExplicitCapture);
      Match match = auszug.Match(amount);
      if (match.Success)
      {
        return match.Value;
      }
      else
      {
        return amount;

      }



    }





    /// <summary>
    /// Sets ums.Betrag.Wert only while it is still empty, so the first amount found for a
    /// transaction is kept and later calls leave it alone; ums.Betrag must not be null. Unlike the
    /// balance, the text does not pass through FilteredAmount, so thousands dots stay. Example:
    /// "12,00 S" becomes "-12,00 " after the S step, keeps a single leading minus after the "-"
    /// step, and ends as "-12,00" once spaces are removed.
    /// </summary>
    public static bool GetAmount(string nodeInnerText, ref MibelixUmsatz ums)
        {
            //Betrag
            if (String.IsNullOrEmpty(ums.Betrag.Wert))
            {

                // 02.03.2022 Amazon-KK: hat ein S, wenn Betrag negativ 
                if (nodeInnerText.Contains("S"))
                {
                    string minuszahl = "-" + nodeInnerText.Replace("S", "");
                    nodeInnerText = minuszahl;
                }


                    if (nodeInnerText.Contains("-"))
                {
                    string minuszahl = "-" + nodeInnerText.Replace("-", "");
                    nodeInnerText = minuszahl;
                }


                if (nodeInnerText.Contains("+"))
                {
                    string pluszahl = nodeInnerText.Replace("+", "");
                    nodeInnerText = pluszahl;
                }

                if (!String.IsNullOrEmpty(nodeInnerText))
                {
                    nodeInnerText = nodeInnerText.Replace(" ", "");
                    nodeInnerText = nodeInnerText.Replace("EUR", "");
                    nodeInnerText = nodeInnerText.Replace("€", "");
                }
                
                nodeInnerText = nodeInnerText.Replace("\n", "");
                nodeInnerText = nodeInnerText.Replace("\t", "");
                ums.Betrag.Wert = nodeInnerText;
            }
            return true;
        }


    /// <summary>
    /// Works like GetWertstellung but writes to ums.Buchungsdatum. Here the whole two-digit-year
    /// attempt sits inside the try block.
    /// </summary>
    public static bool GetBuchung(string nodeInnerText, ref MibelixUmsatz ums)
        {
            //Datum STRING in HBCI Datum wandeln
            string dString = nodeInnerText;
            dString = dString.Replace(" ", "");
            Regex reg = new System.Text.RegularExpressions.Regex("[0-9]{2}.[0-9]{2}.[0-9]{4}", RegexOptions.IgnoreCase);
            if (reg.Match(dString).Success)
            {
                try
                {
                    dString = reg.Match(dString).Value;
                    dString = MibelixProcs.ConvDateString2Hbci(dString);
                }
                catch
                {
                    Global.Error.AddError("BuchungConvertToDateTime1 Value: "+dString, errCodes.Critical);
                }
            }
            else
            {
                //Datum einstellig (TT.MM.JJ)?
                try
                {
                    Regex reg2 = new System.Text.RegularExpressions.Regex("[0-9]{2}.[0-9]{2}.[0-9]{2}", RegexOptions.IgnoreCase);
                    if (reg2.Match(dString).Success)
                    {
                        dString = reg2.Match(dString).Value;
                        dString = MibelixProcs.ConvDateString2Hbci(dString);
                    }
                }
                catch
                {
                    Global.Error.AddError("BuchungConvertToDateTime2 Value: "+dString, errCodes.Critical);
                }
            }

            ums.Buchungsdatum = dString;
            return true;
        }

    // Test, ob Umsatz im Zeitraum liegt
    public static bool IsBuchungInZeitraum(MibelixUmsatz ums)
    {


      // Only bookings with an eight-character date are checked; any other date passes. The bounds
      // are inclusive: a booking on the Von or Bis day is kept, because only strictly earlier or
      // later dates return false. A bound that is null or not eight characters long is ignored.
      if (ums.Buchungsdatum.Length == 8)
      {
        DateTime buch = MibelixProcs.ConvHbci2Date(ums.Buchungsdatum);

        if (Global.VonDatumHbci != null && Global.VonDatumHbci.Length == 8)
        {

          DateTime von = MibelixProcs.ConvHbci2Date(Global.VonDatumHbci);

          if (buch < von)
          {
            Log.Add("Datum < von: " + ums.Buchungsdatum);
            return false;
          }
        }

        if (Global.BisDatumHbci != null && Global.BisDatumHbci.Length == 8)
        {
          DateTime bis = MibelixProcs.ConvHbci2Date(Global.BisDatumHbci);
          if (buch > bis)
          {
            Log.Add("Datum > bis: " + ums.Buchungsdatum);
            return false;
          }
        }
      }

      return true;
    }


  }
}
