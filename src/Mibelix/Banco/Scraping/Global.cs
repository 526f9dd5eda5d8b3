/*
 * Static state shared by the scraping code: the configured form steps and their labels, collected
 * transactions, the balance, the date range in display and HBCI form, the access data and the
 * error collector, plus two small helpers. Scrapers walk formElements and schrittListe by the same
 * index and write Umsaetze, Saldo and isFailed.
 */
using Mibelix.Banco.Scraping;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Stores global data
    /// </summary>
    internal static class Global
    {
        public static List<object> formElements = new List<object>();
        public static List<XmlNodeList> parserElements = new List<XmlNodeList>();
        public static List<string> schrittListe = new List<string>();
        public static List<MibelixUmsatz> Umsaetze { get; set; }
        public static int  maxProgress = 0;
        public static int  percentProgress = 1;
        public static bool ExtendedLog { get; set; }

        public static MibelixZugang Zugang = new MibelixZugang();
        public static MibelixError  Error = new MibelixError();
        /// <summary>
        /// Saldo starts as null, so it must be assigned before Procs.GetSaldoFromNode writes to it.
        /// </summary>
        public static MibelixSaldo  Saldo;

        public static string  VonDatum;
        public static string  BisDatum;
        public static string  VonDatumHbci;
        public static string  BisDatumHbci;

        public static bool isFailed { get; set; }

        // Utility für FocusElement input und keyboard type
        public static void DoSendKeys(string keys)
        {
            // Wraps each SendKeys control character in braces so it is typed literally, e.g.
            // "a+b(1)" becomes "a{+}b{(}1{)}".
            string toSend = Regex.Replace(keys, "[+^%~(){}\\[\\]]", "{$0}");
            if (Control.IsKeyLocked(Keys.CapsLock))
            {
                // A leading {CAPSLOCK} toggles Caps Lock off first, so the typed letters keep
                // their case.
                SendKeys.SendWait("{CAPSLOCK}" + toSend);
            }
            else
            {
                SendKeys.Send(toSend);
            }
        }


        public static string ConvertHbciFormatToDate(string dateHbciFormat)
        {
            // Turns yyyyMMdd into dd.MM.yyyy; null, empty or any length other than 8 gives an
            // empty string.
            string dateToReturn = "";
            if (!string.IsNullOrEmpty(dateHbciFormat))
            {
                if (dateHbciFormat.Length == 8)
                {
                    string year = dateHbciFormat.Substring(0, 4);
                    string month = dateHbciFormat.Substring(4, 2);
                    string day = dateHbciFormat.Substring(6, 2);
                    dateToReturn = day + "." + month + "." + year;
                }
            }
            return dateToReturn;
        }
    }
}
