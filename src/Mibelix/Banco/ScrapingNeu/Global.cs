/*
 * Holds the state shared by one scraping run. MibelixZugang carries the login data and a list of
 * accounts that is walked with a cursor. The static Global class keeps the current error, balance,
 * transaction list and date range. MibelixBanco fills these before a bank scraper runs, and Procs
 * reads and writes them while parsing pages. Dates travel in two forms: the compact yyyyMMdd form,
 * and the dd.MM.yyyy form that ConvertHbciFormatToDate produces.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.Diagnostics;

namespace Mibelix.Banco.ScrapingNeu
{
    /// <summary>
    /// Balance held as text. A run starts it as Wert "0,00" with Datum in yyyyMMdd form, and
    /// Procs.GetSaldoFromNode overwrites both.
    /// </summary>
    public class MibelixSaldo
    {
        public string Wert     { get; set; }
        public string Datum    { get; set; }

    }
    public class MibelixZugang
  {
    /// <summary>
    /// One account entry, with its date range in both forms, its two ids, and its own transactions
    /// and balance.
    /// </summary>
    public class accountData
    {
      public string AccountNr;
      public string VonDatumHbci;
      public string BisDatumHbci;
      public string VonDatumString;
      public string BisDatumString;
      public int KontoID;
      public int AuftrID;

      public List<MibelixUmsatz> Umsaetze = new List<MibelixUmsatz>();
      public MibelixSaldo Saldo = new MibelixSaldo();
    }

    public List<accountData> AccountList = new List<accountData>();


    public string Username       { get; set; }
    public string Password       { get; set; }
    public string AccountNr      { get; set; }
    public string SubAccountNr   { get; set; }
    public string Branch         { get; set; }
    public string BLZ            { get; set; }
    public string BankName       { get; set; }
    public string Iban           { get; set; }

    /// <summary>
    /// Cursor into AccountList. CurrentAccount is only valid while AccountEOF is false, because an
    /// index equal to Count throws in the list indexer.
    /// </summary>
    int mCurrentAccNr = 0;
    public accountData CurrentAccount
    {
      get
      {
        return AccountList[mCurrentAccNr];
      }
    }
    /// <summary>
    /// Moves the cursor forward by one until it reaches AccountList.Count; at that point AccountEOF
    /// turns true and further calls do nothing.
    /// </summary>
    public void NextAccount()
    {
      if ( mCurrentAccNr < AccountList.Count )
      {
        mCurrentAccNr++;
      }
    }
    public bool AccountEOF
    {
      get { return (mCurrentAccNr >= AccountList.Count); }

    }

    public void AddAccount(string accountNr, int KontoID, int AuftrID, string von, string bis)
    {
      // Adding an account rewinds the cursor, so any walk over the list starts again at the first
      // entry.
      mCurrentAccNr = 0;
      accountData acc = new accountData();
      acc.AccountNr = accountNr;
      try
      {
        acc.VonDatumString = Global.ConvertHbciFormatToDate(von);
        acc.BisDatumString = Global.ConvertHbciFormatToDate(bis);
        // 31.10.2015 Wenn das BisDatum leer ist: Tagesdatum
        if (string.IsNullOrEmpty(bis) && !string.IsNullOrEmpty(von))
        {
          acc.BisDatumString = DateTime.Now.ToString("dd.MM.yyyy");
        }
      }
      catch
      {
      }

      acc.VonDatumHbci = von;
      acc.BisDatumHbci = bis;
      acc.KontoID = KontoID;
      acc.AuftrID = AuftrID;
      AccountList.Add(acc);
    }

  }



    internal static class Global
  {
    public const string BLZ_BARCLAY = "20130600";
    public const string BLZ_DKB = "12030000";
    public const string BLZ_ADAC = "90001002";
    public const string BLZ_AMAZON = "90001003";
    public const string BLZ_ING = "50010517";

    public const string BLZ_LBB = "90001001";

    public const string XML_PRAEFIX = "wv_";
    public const string XML_ENDING = ".xml";

    /// <summary>
    /// The single shared instance that MibelixBanco.Zugang returns to callers.
    /// </summary>
    public static MibelixZugang Zugang = new MibelixZugang();


    public static List<MibelixUmsatz> Umsaetze { get; set; }
    public static MibelixSaldo Saldo;
    public static MibelixError Error = new MibelixError();

    public static string VonDatum;
    public static string BisDatum;

    public static string VonDatumHbci;
    public static string BisDatumHbci;

    public static bool ExtendedLog { get; set; }
    public static bool WriteLogFile { get; set; }


    // Datumskonvertierungsmethoden
    public static string ConvertHbciFormatToDate(string dateHbciFormat)
    {

      string result = "";

      // Any input that is not exactly eight characters long, including null or empty, gives the
      // empty string. The digits are not checked, so "12345678" becomes "78.56.1234".
      if (!String.IsNullOrEmpty(dateHbciFormat))
      {
        if (dateHbciFormat.Length == 8)
        {
          // yyyyMMdd einzeln
          string yyyy = dateHbciFormat.Substring(0, 4);
          string mm = dateHbciFormat.Substring(4, 2);
          string dd = dateHbciFormat.Substring(6, 2);

          // TT.MM.YYYY
          result = dd + "." + mm + "." + yyyy;
        }
      }
      return result;
    }

    public static string DllVersion
    {
      get
      {
        // Reads ProductVersion from the file version resource of the assembly that contains this
        // code.
        Assembly myAssembly = Assembly.GetExecutingAssembly();
        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(myAssembly.Location);

        string myVersion = myFileVersionInfo.ProductVersion;
        return myVersion;
      }
    }

  }
}
