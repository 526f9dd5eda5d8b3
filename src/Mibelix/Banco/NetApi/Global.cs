/*
 * Keeps the API's shared static state: the database connection, the helper objects and the
 * database path. It also opens and closes that connection, checks functions against the key's bit
 * mask, and queues orders in the Aufträge table. Each Add method writes one new row with the
 * status AufStatusOffen and the current HBCI date and time, and returns the row's ID. That ID is
 * the table's highest ID plus one, taken from FindLastID. The Add methods use Db directly, so
 * OpenDB must have succeeded first. DeleteOffenAuftr removes every row that still has that status.
 */
using System;
using System.Windows.Forms;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;
using Mibelix.Banco.Send;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Login;

namespace Mibelix.Banco.NetApi
{
  internal static class Global
  {

    /// <summary>
    /// Every new order row gets this status, and DeleteOffenAuftr matches on it, so changing it
    /// changes which rows that method deletes.
    /// </summary>
    private const int AufStatusOffen = 256;

    /// <summary>
    /// One connection shared by all callers; OpenDB keeps it while State() reports 1, and CloseDB
    /// sets it back to null.
    /// </summary>
    public static Connection Db;

    /// <summary>
    /// OpenDB and IsAllowed write to Error without checking it, so it must be set before they are
    /// called.
    /// </summary>
    public static clsError Error;
    public static clsKonten Konten;
    public static clsOnline Online;
    public static clsUmsatz Umsatz;
    public static clsUser User;

    /// <summary>
    /// Path handed to clsSecure.OpenConnection; clsUser.Login fills it through the ref argument it
    /// passes to LoginX.
    /// </summary>
    public static string DbPfad;

    /// <summary>
    /// A new connection is opened only when none exists or its State() is not 1, so repeated calls
    /// reuse an open one. If even the new connection does not report 1, OpenDatabase is recorded
    /// and false returned.
    /// </summary>
    public static bool OpenDB()
    {
      if (Db == null || Db.State() != 1)
      {
        Db = clsSecure.OpenConnection(DbPfad);
      }

      if (Db.State() == 1) return true;
      else
      {
        Error.SetLastError(ErrCodes.OpenDatabase, "");
        return false;
      }
    }

    /// <summary>
    /// Does nothing when Db is null; afterwards Db is null, so the next OpenDB opens a new
    /// connection.
    /// </summary>
    public static void CloseDB()
    {
      if (Db != null)
      {
        Db.Close();
        Db = null;
      }
    }

    /// <summary>
    /// Passes only when every bit of Funktion is set in the mask that clsCheckSum.CheckKey read
    /// from the key; otherwise FunctionInvalid is recorded.
    /// </summary>
    public static bool IsAllowed(enFunctions Funktion)
    {
      bool iRes = clsCheckSum.IsAllowed(Funktion);

      if (iRes == false) Error.SetLastError(ErrCodes.FunctionInvalid, "");

      return iRes;

    }

    /// <summary>
    /// Queues an HKKAZ request for KontoID; empty dates are stored as given, and the Typ column is
    /// 0.
    /// </summary>
    public static int AddHKKAZ(int KontoID, string DatumVon = "", string DatumBis = "")
    {

      // With 41 as the current highest ID, this order gets ID 42.
      int OrderID = FindLastID("Aufträge") + 1;

      // The WHERE ID = 0 query only opens an updatable record set on Aufträge for AddNew; the
      // method then fills in and writes just the new row.
      RecordSet rsOrders = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
      rsOrders.AddNew();
      rsOrders.SetLong("ID", OrderID);
      rsOrders.SetLong("Typ", 0);
      rsOrders.SetValue("Kennung", "HKKAZ");
      rsOrders.SetLong("Status", AufStatusOffen);
      rsOrders.SetLong("KontoID", KontoID);
      rsOrders.SetValue("DatumVon", DatumVon);
      rsOrders.SetValue("DatumBis", DatumBis);
      rsOrders.SetValue("Datum", MibelixProcs.TodayHbci());
      rsOrders.SetValue("Zeit", MibelixProcs.NowHbci());

      rsOrders.Update();
      rsOrders.Close();

      return OrderID;

    }

    /// <summary>
    /// Same as AddHKKAZ except that Kennung is HKCAZ.
    /// </summary>
    public static int AddHKCAZ(int KontoID, string DatumVon = "", string DatumBis = "")
    {

      int OrderID = FindLastID("Aufträge") + 1;

      RecordSet rsOrders = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
      rsOrders.AddNew();
      rsOrders.SetLong("ID", OrderID);
      rsOrders.SetLong("Typ", 0);
      rsOrders.SetValue("Kennung", "HKCAZ");
      rsOrders.SetLong("Status", AufStatusOffen);
      rsOrders.SetLong("KontoID", KontoID);
      rsOrders.SetValue("DatumVon", DatumVon);
      rsOrders.SetValue("DatumBis", DatumBis);
      rsOrders.SetValue("Datum", MibelixProcs.TodayHbci());
      rsOrders.SetValue("Zeit", MibelixProcs.NowHbci());

      rsOrders.Update();
      rsOrders.Close();

      return OrderID;

    }

    /// <summary>
    /// Queues an HKSAL request; unlike the two methods above, it stores no date range.
    /// </summary>
    public static int AddHKSAL(int KontoID)
    {

      int OrderID = FindLastID("Aufträge") + 1;

      RecordSet rsOrders = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
      rsOrders.AddNew();
      rsOrders.SetLong("ID", OrderID);
      rsOrders.SetLong("KontoID", KontoID);
      rsOrders.SetLong("Typ", 0);
      rsOrders.SetValue("Kennung", "HKSAL");
      rsOrders.SetLong("Status", AufStatusOffen);
      rsOrders.SetLong("KontoID", KontoID);
      rsOrders.SetValue("Datum", MibelixProcs.TodayHbci());
      rsOrders.SetValue("Zeit", MibelixProcs.NowHbci());

      rsOrders.Update();
      rsOrders.Close();

      return OrderID;

    }

    /// <summary>
    /// Typ only chooses the Kennung and whether AusfDatum or Memo is stored; the Typ column always
    /// stays 0. On an unhandled payment type, or when no DTAZV text could be built, a message box
    /// is shown and 0 is returned before Update runs.
    /// </summary>
    public static int AddZahlung(eZahlTyp Typ, int KontoID, AuftragsDaten Daten)
    {

      int OrderID = FindLastID("Aufträge") + 1;

      RecordSet rsOrders = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
      rsOrders.AddNew();
      rsOrders.SetLong("ID", OrderID);
      rsOrders.SetLong("Typ", 0);
      rsOrders.SetLong("Status", AufStatusOffen);
      rsOrders.SetLong("KontoID", KontoID);
      rsOrders.SetValue("Datum", MibelixProcs.TodayHbci());
      rsOrders.SetValue("Zeit", MibelixProcs.NowHbci());

      // IBAN replaces Nummer and BIC replaces BLZ whenever they differ from "", so EmpfKonto and
      // EmpfBLZ hold whichever identification was given.
      string sKonto = Daten.GegenKonto.Nummer;
      string sBLZ = Daten.GegenKonto.BLZ;

      if (Daten.GegenKonto.IBAN != "") sKonto = Daten.GegenKonto.IBAN;
      if (Daten.GegenKonto.BIC != "") sBLZ = Daten.GegenKonto.BIC;

      rsOrders.SetValue("EmpfKonto", sKonto);
      rsOrders.SetValue("EmpfBLZ", sBLZ);
      rsOrders.SetValue("Name", Daten.Empfaenger.Name);
      rsOrders.SetValue("Betrag", Daten.Betrag.Wert);
      rsOrders.SetValue("Währung", Daten.Betrag.Waehrung);

      rsOrders.SetValue("Vwz", Daten.Verwendungszweck);
      rsOrders.SetLong("KategorieID", 0);
      rsOrders.SetValue("TextSchl", Daten.TextSchl);
      // The mandate reference, issue date and sequence are joined with tabs into one column, e.g.
      // "A", "B", "C" become "A\tB\tC", so readers must split on tab in this order.
      rsOrders.SetValue("Mandatsref", Daten.Mandatsref + "\t" + Daten.AusstellDatum + "\t" + Daten.Sequenz);
      rsOrders.SetValue("GläubigerID", Daten.GläubigerID);
      rsOrders.SetValue("EndToEndID", Daten.EndToEndID);

      // --------------------------------------------------
      // Nach Zahlungs-Art unterscheiden
      // --------------------------------------------------

      switch (Typ)
      {
        case eZahlTyp.Ueberweisung:
          {
            rsOrders.SetValue("Kennung", "HKCCS");
            break;
          }
        case eZahlTyp.BasisLastschrift:
          {
            rsOrders.SetValue("Kennung", "HKDSE");
            rsOrders.SetValue("AusfDatum", Daten.AusfDatum);
            break;
          }
        case eZahlTyp.FirmenLastschrift:
          {
            rsOrders.SetValue("Kennung", "HKBSE");
            rsOrders.SetValue("AusfDatum", Daten.AusfDatum);
            break;
          }
        case eZahlTyp.Cor1Lastschrift:
          {
            rsOrders.SetValue("Kennung", "HKDSC");
            rsOrders.SetValue("AusfDatum", Daten.AusfDatum);
            break;
          }
        case eZahlTyp.TerminUeberweisung:
          {
            rsOrders.SetValue("Kennung", "HKCSE");
            rsOrders.SetValue("AusfDatum", Daten.AusfDatum);
            break;
          }
        // Foreign transfers store the generated DTAZV text in Memo; when pGetAuslandsDaten returns
        // "", it has already shown its own message, and a second message follows here.
        case eZahlTyp.Auslandsueberweisung:
          {
            rsOrders.SetValue("Kennung", "HKAUB");
            string sMemo = pGetAuslandsDaten(Daten, KontoID);
            if (sMemo == "")
            {
              MessageBox.Show("DTAZV konnte nicht generiert werden");
              return 0;
            }
            rsOrders.SetValue("Memo", sMemo);
            break;
          }

        default:
          {
            MessageBox.Show("Diese Zahlungs-Art wird nicht unterstützt: " + Typ);
            return 0;
          }
      }

      rsOrders.Update();
      rsOrders.Close();

      return OrderID;

    }

    /// <summary>
    /// Builds DTAZV text for a foreign transfer. AusfDatum must have exactly 8 characters and
    /// Bankdaten.Land 2 or 3, or a message is shown and "" returned. The ordering account's IBAN,
    /// BIC, bank code, number, currency and holder are copied only when Konten is set and knows
    /// KontoID.
    /// </summary>
    private static string pGetAuslandsDaten(AuftragsDaten AufDaten, int KontoID)
    {

      // --------------------------------------------------
      // Transfer in DTAZV-Daten übertragen
      // --------------------------------------------------

      if (AufDaten.AusfDatum.Length != 8)
      {
        MessageBox.Show("Kein gültiges Ausführungsdatum");
        return "";
      }

      if (AufDaten.Bankdaten.Land.Length < 2 || AufDaten.Bankdaten.Land.Length > 3)
      {
        MessageBox.Show("Kein gültige Länderkennnung in Bankdaten.Land");
        return "";
      }

      MibelixDTAZVDaten DTAZVDaten = new MibelixDTAZVDaten();

      DTAZVDaten.Betrag.Wert = AufDaten.Betrag.Wert;
      DTAZVDaten.Betrag.Waehrung = AufDaten.Betrag.Waehrung;

      DTAZVDaten.GegenKonto.IBAN = AufDaten.GegenKonto.IBAN;
      DTAZVDaten.GegenKonto.BIC = AufDaten.GegenKonto.BIC;

      // The purpose text is passed to VWZ.SetAll with tab as the separator.
      DTAZVDaten.VWZ.SetAll(AufDaten.Verwendungszweck, '\t');

      if (Konten != null)
      {
        MibelixKontoDaten KtoDaten = Konten.ItemByKontoID(KontoID);
        if (KtoDaten != null)
        {
          DTAZVDaten.Konto.IBAN = KtoDaten.IBAN;
          DTAZVDaten.Konto.BIC = KtoDaten.BIC;
          DTAZVDaten.Konto.BLZ = KtoDaten.BLZ_Konto;
          DTAZVDaten.Konto.Nummer = KtoDaten.KontoNummer;
          DTAZVDaten.Konto.Waehrung = KtoDaten.KontoWährung;
          // Tabs are removed from the holder name before it is used as the ordering party's name.
          DTAZVDaten.Auftraggeber.Name = KtoDaten.Inhaber.Replace("\t", "");
        }
      }

      DTAZVDaten.AusfDatum = MibelixProcs.ConvHbci2Date(AufDaten.AusfDatum);
      DTAZVDaten.Empfaenger.Name = AufDaten.Empfaenger.Name;
      DTAZVDaten.Empfaenger.Strasse = AufDaten.Empfaenger.Strasse;
      DTAZVDaten.Empfaenger.Ort = AufDaten.Empfaenger.Ort;
      DTAZVDaten.Empfaenger.Land = AufDaten.Empfaenger.Land;

      DTAZVDaten.GegenBank.Name = AufDaten.Bankdaten.Name;
      DTAZVDaten.GegenBank.Strasse = AufDaten.Bankdaten.Strasse;
      DTAZVDaten.GegenBank.Ort = AufDaten.Bankdaten.Ort;
      DTAZVDaten.GegenBank.Land = AufDaten.Bankdaten.Land;

      DTAZVDaten.Auftraggeber.Strasse = AufDaten.Auftraggeber.Strasse;
      DTAZVDaten.Auftraggeber.Ort = AufDaten.Auftraggeber.Ort;
      // The ordering party's country is always "DE", whatever Auftraggeber.Land holds.
      DTAZVDaten.Auftraggeber.Land = "DE";

      // Only the first two characters are kept, e.g. "ABC" gives "AB"; a value with fewer than two
      // characters gives "". The same rule applies to Zahlungsart below.
      if (AufDaten.Entgeltregel.Length > 1)
        DTAZVDaten.Entgelt = AufDaten.Entgeltregel.Substring(0, 2);
      else
        DTAZVDaten.Entgelt = "";

      if (AufDaten.Zahlungsart.Length > 1)
        DTAZVDaten.Zahlungsart = AufDaten.Zahlungsart.Substring(0, 2);
      else
        DTAZVDaten.Zahlungsart = "";

      MibelixDTAZV DTAZV = new MibelixDTAZV(DTAZVDaten);

      return DTAZV.DTAZV;

    }

    /// <summary>
    /// Returns RecordSet.GetMax over the ID column of sTable on the shared connection; the Add
    /// methods add one to it to get the next ID.
    /// </summary>
    public static int FindLastID(string sTable)
    {

      RecordSet rsSaldo = new RecordSet();
      int iRes = rsSaldo.GetMax("ID", sTable, Db);
      rsSaldo = null;

      return iRes;

    }

    /// <summary>
    /// Deletes every Aufträge row with status AufStatusOffen, including orders just queued by the
    /// Add methods; Db must be open.
    /// </summary>
    public static void DeleteOffenAuftr()
    {
      Db.Execute("DELETE FROM Aufträge WHERE Status = " + AufStatusOffen);
    }

  }

}
