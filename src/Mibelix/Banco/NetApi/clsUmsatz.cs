/*
 * A COM-visible collection of one account's transactions read from the database. Each Read method
 * checks the function mask, the login state and the user's right on the account, in that order. It
 * then opens the database, clears the list, appends each record through AddUms, closes the
 * database and returns true. A missing right is recorded as NoRights; a failed login check returns
 * false without recording an error. Callers read the results by index through Item, GetValue and
 * GetInt, using string field keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;
using Mibelix.Banco.Send;

namespace Mibelix.Banco.NetApi
{

  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("36BF7475-DDB7-476D-9B02-2089524C8D61")]
  public class clsUmsatz : IUmsatzHelper
  {
    /// <summary>
    /// Only AddUms adds to this list, and every Read method clears it first, so it holds the result
    /// of the last successful call.
    /// </summary>
    public List<MibelixUmsatz> mUmsatz = new List<MibelixUmsatz>();

    public int Count
    {
      get { return mUmsatz.Count; }
    }

    /// <summary>
    /// Returns null for an index outside 0..Count-1; GetValue and GetInt use the result directly,
    /// so they need a valid Nr.
    /// </summary>
    public MibelixUmsatz Item(int Index)
    {

      if (Index >= 0 && Index < Count)
      {
        return mUmsatz[Index];
      }
      else return null;

    }

    /// <summary>
    /// Without VonDatum, all of the account's transactions are read. With VonDatum, BisDatum adds
    /// an upper bound only when it has exactly 8 characters. Rows come in BuchungsID order.
    /// </summary>
    public bool Read(int KontoID, string VonDatum = "", string BisDatum = "")
    {

      if (Global.IsAllowed(enFunctions.UmsDB))
      {
        if (Global.User.IsLoggedIn)
        {
          if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Umsaetze, KontoID))
          {
            if (Global.OpenDB())
            {

              mUmsatz.Clear();

              String Sql = "";

              if (VonDatum == "")
              {

                // For KontoID 7 this reads "SELECT * FROM Umsätze WHERE KontoID = 7 ORDER BY
                // BuchungsID".
                Sql = "SELECT * FROM Umsätze " +
                      "WHERE KontoID = " + KontoID + " " +
                      "ORDER BY BuchungsID";

              }
              else
              {

                // A BisDatum that is blank, null or not 8 characters long is ignored, leaving only
                // the lower bound.
                if (String.IsNullOrWhiteSpace(BisDatum) || BisDatum.Length != 8)
                {
                  Sql = "SELECT * FROM Umsätze " +
                        "WHERE KontoID = " + KontoID + " " +
                        "AND Buchungsdatum >= '" + SqlText(VonDatum) + "' " +
                        "ORDER BY BuchungsID";
                }
                else
                {
                  Sql = "SELECT * FROM Umsätze " +
                        "WHERE KontoID = " + KontoID + " " +
                        "AND Buchungsdatum >= '" + SqlText(VonDatum) + "' " +
                        "AND Buchungsdatum <= '" + SqlText(BisDatum) + "' " +
                        "ORDER BY BuchungsID";
                }

              }

              RecordSet rsUms = new RecordSet(Sql, Global.Db);

              // Rows are read only when the record set reports State() 1; otherwise the list stays
              // empty and the method still returns true.
              if (rsUms.State() == 1)
              {

                rsUms.MoveFirst();

                while (!rsUms.EOF)
                {

                  AddUms(rsUms, KontoID);

                  rsUms.MoveNext();

                }

                rsUms.Close();

              }

              // Closing after each read means the next call gets a new connection from OpenDB.
              Global.CloseDB();

              return true;

            }

          } else
          {
            Global.Error.SetLastError(ErrCodes.NoRights, "");
          }
        }
      }

      return false;

    }

    /// <summary>
    /// Doubles each single quote so the value forms one SQL string literal, e.g. O'Neil becomes
    /// O''Neil; null becomes "".
    /// </summary>
    private static string SqlText(string value)
    {
      if (value == null) return "";
      return value.Replace("'", "''");
    }

    /// <summary>
    /// Walks backward from the highest BuchungsID, so the list is ordered newest first. With Number
    /// 3 and ten rows, it adds the last three rows and stops. The count is checked only after
    /// AddUms, so at least one row is added when Number is 0 or less.
    /// </summary>
    public bool ReadLast(int KontoID, int Number, bool Ungelesen = false)
    {

      if (Global.IsAllowed(enFunctions.UmsDB))
      {

        if (Global.User.IsLoggedIn)
        {

          if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Umsaetze, KontoID))
          {

            if (Global.OpenDB())
            {

              mUmsatz.Clear();

              RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze " +
                                              "WHERE KontoID = " + KontoID + " " +
                                              "ORDER BY BuchungsID", Global.Db);

              if (rsUms.State() == 1)
              {

                rsUms.MoveLast();

                while (!rsUms.BOF)
                {

                  AddUms(rsUms, KontoID);

                  if (mUmsatz.Count >= Number) break;

                  rsUms.MovePrevious();

                }

                rsUms.Close();

              }

              Global.CloseDB();

              return true;

            }

          } else
          {
            Global.Error.SetLastError(ErrCodes.NoRights, "");
          }
        }
      }

      return false;

    }

    /// <summary>
    /// Reads OffeneUmsätze rows with Typ 1, newest ID first; the default Number of -1 reads every
    /// row, and any other value limits the count as in ReadLast.
    /// </summary>
    public bool ReadUngebucht(int KontoID, int Number = -1)
    {

      if (Global.IsAllowed(enFunctions.UmsDB))
      {

        if (Global.User.IsLoggedIn)
        {

          if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Umsaetze, KontoID))
          {

            if (Global.OpenDB())
            {

              mUmsatz.Clear();

              RecordSet rsUms = new RecordSet("SELECT * FROM OffeneUmsätze " +
                                              "WHERE KontoID = " + KontoID + " " +
                                              "AND Typ = " + 1 + " " +
                                              "ORDER BY ID", Global.Db);

              if (rsUms.State() == 1)
              {

                rsUms.MoveLast();

                while (!rsUms.BOF)
                {

                  AddUms(rsUms, KontoID);

                  if (Number != -1 && mUmsatz.Count >= Number) break;

                  rsUms.MovePrevious();

                }

                rsUms.Close();

              }

              Global.CloseDB();

              return true;

            }

          } else
          {
            Global.Error.SetLastError(ErrCodes.NoRights, "");
          }
        }
      }

      return false;

    }


    /// <summary>
    /// Copies the current record into a new MibelixUmsatz and appends it. The account's number,
    /// bank code and currency come from Global.Konten, so KontoID must be known there.
    /// </summary>
    private void AddUms(RecordSet rsUms, int KontoID)
    {

      MibelixUmsatz Ums = new MibelixUmsatz();

      // Each of these lines looks the account up again; ItemByKontoID must return an entry for
      // KontoID here.
      Ums.Konto.Nummer = Global.Konten.ItemByKontoID(KontoID).KontoNummer;
      Ums.Konto.BLZ = Global.Konten.ItemByKontoID(KontoID).BLZ_Konto;
      Ums.Konto.Waehrung = Global.Konten.ItemByKontoID(KontoID).KontoWährung;

      // Name and Vwz are stored with tabs between their lines; SetAll gets tab as the separator,
      // and GetValue joins them again with tab.
      Ums.Name.SetAll(rsUms.GetValue("Name"), '\t');

      Ums.BuchungsID = rsUms.GetValue("BuchungsID");
      Ums.Buchungsdatum = rsUms.GetValue("BuchungsDatum");
      Ums.Wertstellungsdatum = rsUms.GetValue("WertstellungsDatum");

      Ums.Buchungstext = rsUms.GetValue("Buchungstext");

      Ums.Betrag.Wert = rsUms.GetValue("Betrag");
      Ums.Betrag.Waehrung = rsUms.GetValue("Währung");

      Ums.VWZ.SetAll(rsUms.GetValue("Vwz"), '\t');

      Ums.Kategorie = rsUms.GetLong("Kategorie");

      Ums.GegenKonto.Nummer = rsUms.GetValue("KontoNummer");
      Ums.GegenKonto.BLZ = rsUms.GetValue("BLZ_Konto");

      Ums.AnfangsSaldo.Wert = rsUms.GetValue("SaldoVor");
      Ums.SchlussSaldo.Wert = rsUms.GetValue("SaldoNach");

      // The statement number is read as a number and stored as text; GetInt("AuszugsNr") turns it
      // back into an int through StringToInt.
      Ums.AuszugNr = rsUms.GetLong("AuszugNummer").ToString();

      Ums.Primanota = rsUms.GetValue("Primanota");
      Ums.Ref = rsUms.GetValue("Referenz");
      Ums.EndToEndID = rsUms.GetValue("EndToEndId");
      Ums.GVCode = rsUms.GetValue("GVCode");

      mUmsatz.Add(Ums);

      Ums = null;

    }

    public string MT940
    {
      get
      {
        return "";
      }
      set
      {

      }
    }

    /// <summary>
    /// Returns one text field of transaction Nr for an exact, case-sensitive key, including umlauts
    /// such as "BetragWährung"; an unknown key gives "". The key "Referenz" returns EndToEndID.
    /// </summary>
    public string GetValue(int Nr, string value)
    {
      switch (value)
      {
        case "BetragWert": return Item(Nr).Betrag.Wert;
        case "BetragWährung": return Item(Nr).Betrag.Waehrung;
        case "BetragDatum": return Item(Nr).Betrag.Datum;
        case "AnfSaldoWert": return Item(Nr).AnfangsSaldo.Wert;
        case "AnfSaldoWährung": return Item(Nr).AnfangsSaldo.Waehrung;
        case "AnfSaldoDatum": return Item(Nr).AnfangsSaldo.Datum;
        case "SchSaldoWert": return Item(Nr).SchlussSaldo.Wert;
        case "SchSaldoWährung": return Item(Nr).SchlussSaldo.Waehrung;
        case "SchSaldoDatum": return Item(Nr).SchlussSaldo.Datum;
        case "KontoBIC": return Item(Nr).Konto.BIC;
        case "KontoBLZ": return Item(Nr).Konto.BLZ;
        case "KontoIBAN": return Item(Nr).Konto.IBAN;
        case "KontoNummer": return Item(Nr).Konto.Nummer;
        case "KontoUnterKonto": return Item(Nr).Konto.Unterkonto;
        case "GegenBIC": return Item(Nr).GegenKonto.BIC;
        case "GegenBLZ": return Item(Nr).GegenKonto.BLZ;
        case "GegenIBAN": return Item(Nr).GegenKonto.IBAN;
        case "GegenNummer": return Item(Nr).GegenKonto.Nummer;
        case "GegenUnterKonto": return Item(Nr).GegenKonto.Unterkonto;
        case "Vwz": return Item(Nr).VWZ.GetAll('\t');
        case "Name": return Item(Nr).Name.GetAll('\t');
        case "BuchungsDatum": return Item(Nr).Buchungsdatum;
        case "BuchungsID": return Item(Nr).BuchungsID;
        case "Buchungstext": return Item(Nr).Buchungstext;
        case "GVCode": return Item(Nr).GVCode;
        case "Notiz": return Item(Nr).Notiz;
        case "Primanota": return Item(Nr).Primanota;
        case "WertstellDatum": return Item(Nr).Wertstellungsdatum;
        case "Referenz": return Item(Nr).EndToEndID;
      }

      return "";

    }

    /// <summary>
    /// Returns one numeric field of transaction Nr for an exact key; an unknown key gives 0.
    /// </summary>
    public int GetInt(int Nr, string value)
    {
      switch (value)
      {
        case "AuszugsNr": return MibelixProcs.StringToInt(Item(Nr).AuszugNr);
        case "Kategorie": return Item(Nr).Kategorie;
        case "VwzCount": return Item(Nr).VWZ.Count;
        case "NameCount": return Item(Nr).Name.Count;
      }

      return 0;

    }

  }

}
