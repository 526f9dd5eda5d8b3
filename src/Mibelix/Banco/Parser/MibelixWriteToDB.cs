/*
 * Stores a batch of parsed bank bookings for one account in the Umsätze table, carrying over user
 * edits, matching planned and open items and applying rules along the way. Each list-based entry
 * point puts the account ID, the batch and the connection into static fields. It then runs one
 * pipeline in a fixed order: sort by booking date, fill or check the running balances, number the
 * bookings per day, and then, inside a transaction, match against stored data, apply rules, delete
 * the stored bookings of every day in the batch and insert the batch. After the commit, correction
 * bookings may be added and the account's balance and fetch date are updated. Every step reads the
 * shared static list and connection left by the steps before it, so two calls running at the same
 * time would work on the same fields.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Mibelix.Banco.Parser
{
  public static class MibelixWriteToDB
  {
    /// <summary>
    /// Account being processed. Each entry point sets it, and GetLastUmsBuchID, SucheUms,
    /// CheckKtoFlagLas, SucheUmsInUms1822 and CheckKorrekturBuchung read it, because they take no
    /// account parameter.
    /// </summary>
    private static int mKontoID = 0;
    /// <summary>
    /// Number of correction bookings created in the current run, by GetKorrekturBuchung and
    /// CheckKorrekturBuchung. Each entry point resets it to zero, and ShowMsgKorrekturbuchung
    /// reports it when it is above zero.
    /// </summary>
    private static int mKorrekturbuchungen = 0;
    /// <summary>
    /// The batch being processed. Entry points point it at the caller's list, CheckOrder and
    /// SortSSCUms replace it with a sorted copy, and CheckSaldo inserts correction items into it,
    /// so later steps see the changed list.
    /// </summary>
    private static List<MibelixUmsatz> m_Umsaetze = null;
    /// <summary>
    /// Connection used by every step once an entry point has stored it; the transactions the
    /// pipeline begins and commits are on this connection.
    /// </summary>
    private static Mibelix.Banco.Db.Connection m_DB;
    /// <summary>
    /// Gates matching (SucheUms) and rule application (SetRegeln), but only in the list-based
    /// WriteToDatabase. It stays true unless the bool overload sets it for one call.
    /// </summary>
    private static bool mRegelAbgleich = true;
    /// <summary>
    /// Set only by the bool overload for one call and then put back to false.
    /// While it is true, matching keeps the incoming Status, and the 1822 balance rebuild is
    /// skipped.
    /// </summary>
    private static bool mIsImport = false;
    /// <summary>
    /// Bank codes compared with the account's BLZ, or with the eight characters after the first
    /// four of a 22-character account number. They decide whether the main path uses the balance
    /// rebuild in WriteSaldo1822 and the content-based match in SucheUmsInUms1822.
    /// </summary>
    private static string BLZ_1822 = "50050222";
    private static string BLZ_1882_2 = "50050201";
    /// <summary>
    /// Write Umsaetze in Database
    /// </summary>
    /// <param name="KontoID"></param>
    /// <param name="m_UmsIn"></param>
    /// <param name="db"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    public static bool WriteToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Mibelix.Banco.Db.Connection db, CallbackDelegate callback, bool Regelabgleich,bool IsImport)
    {
      // Both flags must be set before the call because the shared pipeline reads them from static
      // fields. Both are put back afterwards.
      mRegelAbgleich = Regelabgleich;
      mIsImport = IsImport;
      // An empty Saldo selects the list overload's standard path, so the bank's own balances are
      // checked by CheckSaldo rather than derived by CheckSSCSaldo.
      bool bRet = MibelixWriteToDB.WriteToDatabase(KontoID, m_UmsIn, db, callback, "");
      // Back to the defaults, so the next call through any other entry point runs matching and
      // rules and starts new bookings with Status 1.
      mRegelAbgleich = true;
      mIsImport = false;
      return bRet;
    }

    /// <summary>
    /// Save EBICS Umsaetze in Database
    /// Auch Saldo
    /// </summary>
    /// <param name="KontoID"></param>
    /// <param name="m_UmsIn"></param>
    /// <param name="db"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    public static bool WriteEBICSToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Mibelix.Banco.Db.Connection db, CallbackDelegate callback, bool SaveSaldo)
    {
      string sID1st = "";
      int iWriteCount = 0;
      bool bRet = false;
      string strAccNumber = "";
      string strBankId = "";
      string strSubKontoId = "";

      // Set before the batch is touched, because later helpers read the account from this field
      // rather than from a parameter.
      mKontoID = KontoID;
      mKorrekturbuchungen = 0;
      try
      {
        Logger.Clear();
        Logger.CheckIfLog();
        Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        Logger.WriteLog("");
        Logger.WriteLog("###### EBICS Umsätze in DB schreiben ###################################");
        Logger.WriteLog(db.DBPath());
        Logger.WriteLog(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.MajorRevision.ToString() + "." + version.MinorRevision);
        Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------");
        Logger.WriteLog(" für KontoID " + KontoID.ToString());
        try
        {
          m_Umsaetze = new List<MibelixUmsatz>();
          // Account details come from the first booking only, with the number preferred over the
          // IBAN for the log and the correction message. An empty list throws here; the empty
          // catch swallows it so the count check below can return.
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) strAccNumber = m_UmsIn[0].Konto.Nummer;
          else if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.IBAN)) strAccNumber = m_UmsIn[0].Konto.IBAN;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) strBankId = m_UmsIn[0].Konto.BLZ;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) strSubKontoId = m_UmsIn[0].Konto.Unterkonto;
        }
        catch
        {

        }
        Logger.WriteLog(" " + strAccNumber + "/" + strBankId + "/" + strSubKontoId);

        // An empty batch counts as success and leaves the database unchanged.
        if (m_UmsIn.Count == 0) return true;

        try
        {
          // The first booking's account object takes the caller's ID; a failure is only logged.
          m_UmsIn[0].Konto.ID = KontoID;
        }
        catch
        {
          Logger.WriteLog("Konto-ID = null");
        }

        m_Umsaetze = m_UmsIn;
        m_DB = db;

        callback(1, 0, "CheckOrder");
        Logger.WriteLog("CheckOrder", false);
        // Sorting must come before CheckSaldo and SetBuchungIDs. Both walk the list in order, and
        // SetBuchungIDs relies on bookings of the same day being next to each other.
        bRet = CheckOrder();
        callback(1, 0, "CheckSaldo");
        Logger.WriteLog("CheckSaldo");
        // Fills missing balances from the running balance and may insert correction items, which
        // then get booking IDs like any other item.
        bRet = CheckSaldo(callback);
        callback(1, 30, "SetBuchungIDs");
        Logger.WriteLog("SetBuchungIDs");
        bRet = SetBuchungIDs();
        // Matching, the deleted days and the write are one transaction, which a failed write rolls back.
        m_DB.BeginTrans();
        Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen");
        // Matching reads the stored rows of the batch's days before DeleteOldUms removes them.
        // That is how categories, notes and split bookings of bookings fetched again are carried
        // into the new rows.
        bRet = SucheUms(callback);
        callback(1, 50, "Regeln auf neue Umsätze anwenden");
        Logger.WriteLog("SetRegeln");
        bRet = SetRegeln(KontoID, callback);
        Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen");
        bRet = DeleteOldUms(KontoID, callback);
        // Read before the insert, so it names the newest stored booking dated before the batch and
        // not one of the new rows. CheckKorrekturBuchung compares the balances on both sides of
        // that boundary.
        string sLastBuchID = GetLastUmsBuchID();
        callback(1, 60, "Umsätze in Datenbank schreiben");
        Logger.WriteLog("Umsätze in Datenbank schreiben");
        // UmsWriteDb returns -1 when the insert failed; the early return then skips the commit.
        iWriteCount = UmsWriteDb(KontoID, ref sID1st, callback);
        if (iWriteCount < 0) return false;
        m_DB.CommitTrans();
        // The correction check runs after the commit, and only when a stored booking exists before
        // the batch and the CheckKorrekturBuchung option flag is set.
        if (!string.IsNullOrEmpty(sLastBuchID))
        {
          if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckKorrekturBuchung))
          {
            bRet = CheckKorrekturBuchung(sLastBuchID);
          }
        }
        // On this path the account balance comes from the last booking's closing balance through
        // SaveEBICSSaldo, and SaveUmsStand is not called.
        if (SaveSaldo)
        {
          Logger.WriteLog("Saldo in Datenbank schreiben");
          bRet = SaveEBICSSaldo(KontoID);
        }
        if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(strAccNumber);
        Logger.WriteLog("###### EBICS Umsätze in DB schreiben fertig ###################################");
      }
      catch (Exception e)
      {
        // An exception not handled inside a step rolls back the open transaction, is logged and
        // shown, and makes the call return false.
        db.RollbackTrans();
        Logger.WriteLog("Parser: WriteEBICSToDatabase " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser: WriteEBICSToDatabase");
        return false;
      }
      // The result is that of the last step that ran, not a combination of all steps.
      return bRet;
    }
    /// <summary>
    /// Write Umsaetze in Database
    /// </summary>
    /// <param name="KontoID"></param>
    /// <param name="m_UmsIn"></param>
    /// <param name="db"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    public static bool WriteToDatabase(int KontoID, string Ums, bool bCAMT, Mibelix.Banco.Db.Connection db, CallbackDelegate callback, string sSaldo = "")
    {
      Logger.Clear();
      Mibelix.Banco.Db.Connection viDB = db;
      mKorrekturbuchungen = 0;
      List<MibelixUmsatz> umsaetze = new List<MibelixUmsatz>();

      // bCAMT selects the CAMT parser; any other text is read as MT940.
      if (bCAMT)
      {
        MibelixCAMT lCAMT = new MibelixCAMT(Ums);
        umsaetze = lCAMT.Umsaetze;
      }
      else
      {
        MibelixMT940 viMT940 = new MibelixMT940(Ums);
        umsaetze = viMT940.Umsaetze;
      }

      // When nothing was parsed, the text length is reported through the callback and the log,
      // nothing is written and false is returned.
      if (umsaetze.Count < 1)
      {
        callback(1, 0, "Parser:WriteToDatabase - Keine Umsätze gefunden.  Länge = " + Ums.Length.ToString());
        Logger.WriteLog("Parser: WriteToDatabase - Keine Umsätze gefunden. Länge = " + Ums.Length.ToString());
        return false;
      }
      else
      {
        mRegelAbgleich = true; //Normal, True
        // An empty sSaldo runs the standard pipeline with the bank's balances. Any other value is
        // taken as the closing balance for WritePayPalToDatabase, which derives every balance from
        // it.
        if (sSaldo == "")  return WriteToDatabase(KontoID, umsaetze, viDB, callback);
        else return WritePayPalToDatabase(KontoID, umsaetze, viDB, callback, sSaldo);
      }
    }
    public static bool WriteSSCToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Mibelix.Banco.Db.Connection db, CallbackDelegate callback, string sSaldo)
    {
      string sID1st = "";
      int WriteCount = 0;
      bool bRet = false;
      string strAccNumber = "";
      string strBankId = "";
      string strSubKontoId = "";

      // Set before the batch is touched, because later helpers read the account from this field.
      mKontoID = KontoID;
      mKorrekturbuchungen = 0;
      try
      {
        Logger.CheckIfLog();
        Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        Logger.WriteLog("");
        Logger.WriteLog("###### Screenscraping Umsätze in DB schreiben ###################################");
        Logger.WriteLog(db.DBPath());
        Logger.WriteLog(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.MajorRevision.ToString() + "." + version.MinorRevision);
        Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------");
        Logger.WriteLog(" für KontoID " + KontoID.ToString());
        try
        {
          m_Umsaetze = new List<MibelixUmsatz>();
          // Only the first booking supplies the account details for the log and the correction
          // message; an empty list throws here and the empty catch lets the count check return.
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) strAccNumber = m_UmsIn[0].Konto.Nummer;
          else if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.IBAN)) strAccNumber = m_UmsIn[0].Konto.IBAN;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) strBankId = m_UmsIn[0].Konto.BLZ;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) strSubKontoId = m_UmsIn[0].Konto.Unterkonto;
        }
        catch
        {
        }
        Logger.WriteLog(" " + strAccNumber + "/" + strBankId + "/" + strSubKontoId);
        if (m_UmsIn.Count == 0) return true;
        try
        {
          m_UmsIn[0].Konto.ID = KontoID;
        }
        catch
        {
          Logger.WriteLog("Konto-ID = null");
        }

        m_Umsaetze = m_UmsIn;
        m_DB = db;
        callback(1, 0, "SortCollection");
        Logger.WriteLog("SortCollection");
        // Sorting by purpose text after the date makes the order within a day, and so the per-day
        // booking IDs, come out the same each time the same scraped data is stored.
        bRet = SortSSCUms();
        Logger.WriteLog("BEGIN UMS");
        foreach (MibelixUmsatz ums in m_Umsaetze)
        {
          // Balances from the scraped data are discarded. CheckSSCSaldo rebuilds them from sSaldo,
          // or they stay empty when sSaldo is empty.
          ums.SchlussSaldo = new MibelixSaldo();
          Logger.WriteLog("      " + ums.Buchungsdatum + " " + ums.VWZ.GetAll('\t'));
        }

        callback(1, 0, "CheckSaldo");
        Logger.WriteLog("CheckSaldo");
        bRet = CheckSSCSaldo(sSaldo);
        callback(1, 30, "Neue Umsätze einlesen");
        Logger.WriteLog("SetBuchungIDs");
        // IDs are set after the balances, so they follow the sorted order from SortSSCUms.
        bRet = SetBuchungIDs();
        // Matching, the deleted days and the write are one transaction, which a failed write rolls back.
        m_DB.BeginTrans();
        Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen");
        // Matching reads the stored rows of the batch's days before DeleteOldUms removes them, so
        // user edits are copied into the batch first.
        bRet = SucheUms(callback);
        callback(1, 50, "Regeln auf neue Umsätze anwenden");
        Logger.WriteLog("SetRegeln");
        bRet = SetRegeln(KontoID, callback);
        Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen");
        bRet = DeleteOldUms(KontoID, callback);
        string sLastBuchID = GetLastUmsBuchID();
        callback(1, 60, "Umsätze in Datenbank schreiben");
        Logger.WriteLog("Umsätze in Datenbank schreiben");
        WriteCount = UmsWriteDb(KontoID, ref sID1st, callback);
        if (WriteCount < 0) return false;
        m_DB.CommitTrans();
        if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckKorrekturBuchung)) bRet = CheckKorrekturBuchung(sLastBuchID);
        // Sets today's fetch date and takes the last booking's closing balance into the account
        // when that booking is newer than the stored balance date.
        bRet = SaveUmsStand(KontoID);
        if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(strAccNumber);
        Logger.WriteLog("###### Screenscraping Umsätze in DB schreiben fertig ###################################");
      }
      catch (Exception e)
      {
        db.RollbackTrans();
        Logger.WriteLog("Parser: WriteSSCToDatabase " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser: WriteSSCToDatabase");
        return false;
      }
      return bRet;
    }
    public static bool WriteToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Mibelix.Banco.Db.Connection db, CallbackDelegate callback, string Saldo = "")
    {
      string sID1st = "";
      int WriteCount = 0;
      bool bRet = false;
      string strAccNumber = "";
      string strBankId = "";
      string strSubKontoId = "";
      // Set from the account details below; it selects the backward balance rebuild and the
      // content-based match against stored bookings.
      bool CheckSaldo1822 = false;

      mKontoID = KontoID;
      mKorrekturbuchungen = 0;
      try
      {
        Logger.CheckIfLog();
        Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        Logger.WriteLog("");
        Logger.WriteLog("###### Umsätze in DB schreiben ###################################");
        Logger.WriteLog(db.DBPath());
        Logger.WriteLog(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.MajorRevision.ToString() + "." + version.MinorRevision);
        Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------");
        Logger.WriteLog(" für KontoID " + KontoID.ToString());
        if (!string.IsNullOrEmpty(Saldo)) Logger.WriteLog(" Saldo = " + Saldo);

        try
        {
          m_Umsaetze = new List<MibelixUmsatz>();
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) strAccNumber = m_UmsIn[0].Konto.Nummer;
          else if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.IBAN)) strAccNumber = m_UmsIn[0].Konto.IBAN;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) strBankId = m_UmsIn[0].Konto.BLZ;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) strSubKontoId = m_UmsIn[0].Konto.Unterkonto;
          // Either the BLZ equals one of the two codes, or a 22-character account number, as a
          // German IBAN has, holds one of them in the bank code position after the country code
          // and check digits.
          if (strBankId == BLZ_1822 || strBankId == BLZ_1882_2) CheckSaldo1822 = true;
          else if (strAccNumber.Length == 22)
          {
            if (strAccNumber.Substring(4, 8) == BLZ_1822 || strAccNumber.Substring(4, 8) == BLZ_1882_2) CheckSaldo1822 = true;
          }
        }
        catch
        {
        }
        Logger.WriteLog(" " + strAccNumber + "/" + strBankId + "/" + strSubKontoId);

        if (m_UmsIn.Count == 0) return true;
        try
        {
          m_UmsIn[0].Konto.ID = KontoID;
        }
        catch
        {
          Logger.WriteLog("Konto-ID = null");
        }

        m_Umsaetze = m_UmsIn;
        m_DB = db;
        callback(1, 0, "CheckOrder");
        Logger.WriteLog("CheckOrder", false);
        bRet = CheckOrder();
        callback(1, 0, "CheckSaldo");
        Logger.WriteLog("CheckSaldo");
        // The balances are rebuilt backwards from the last closing balance, so each opening
        // balance equals the previous closing balance when CheckSaldo runs next. During an import
        // the file's balances are kept.
        if (CheckSaldo1822 && !mIsImport) bRet = WriteSaldo1822(); // Für Frankfurter Sparkasse (1822)
        // With a Saldo argument, the balances are derived backwards from it by CheckSSCSaldo
        // (logged as Bauspar), and no correction items are inserted.
        if (string.IsNullOrEmpty(Saldo)) bRet = CheckSaldo(callback);
        else bRet = CheckSSCSaldo(Saldo, true);
        callback(1, 30, "SetBuchungIDs");
        Logger.WriteLog("SetBuchungIDs");
        bRet = SetBuchungIDs();
        // Matching, the deleted days and the write are one transaction, which a failed write rolls back.
        m_DB.BeginTrans();
        // When mRegelAbgleich is false, neither matching nor rules run and nothing is copied from
        // stored rows. DeleteOldUms below still removes the stored rows of each day, so their
        // edits are not carried over.
        if (mRegelAbgleich)
        {
          Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen");
          // Passing CheckSaldo1822 switches the match against stored bookings from BuchungsID to
          // date, amount and counter account.
          bRet = SucheUms(callback, CheckSaldo1822);
        }
        if (mRegelAbgleich)
        {
          callback(1, 50, "Regeln auf neue Umsätze anwenden");
          Logger.WriteLog("SetRegeln");
          bRet = SetRegeln(KontoID, callback);
        }
        Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen");
        bRet = DeleteOldUms(KontoID, callback);
        string sLastBuchID = GetLastUmsBuchID();
        callback(1, 60, "Umsätze in Datenbank schreiben");
        Logger.WriteLog("Umsätze in Datenbank schreiben");
        WriteCount = UmsWriteDb(KontoID, ref sID1st, callback);
        if (WriteCount < 0) return false;
        m_DB.CommitTrans();
        if (!string.IsNullOrEmpty(sLastBuchID))
        {
          if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckKorrekturBuchung))
          {
            bRet = CheckKorrekturBuchung(sLastBuchID);
          }
        }
        // Sets today's fetch date and the account balance from the last booking when that booking
        // is newer than the stored balance date.
        bRet = SaveUmsStand(KontoID);
        if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(strAccNumber);
        Logger.WriteLog("###### Umsätze in DB schreiben fertig ###################################");
      }
      catch (Exception e)
      {
        db.RollbackTrans();
        Logger.WriteLog("Parser: WriteToDatabase " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser: WriteToDatabase");
        return false;
      }
      return bRet;
    }
    public static bool WritePayPalToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Mibelix.Banco.Db.Connection db, CallbackDelegate callback, string sSaldo)
    {
      string sID1st = "";
      int WriteCount = 0;
      bool bRet = false;
      bool PayPalKonto = (sSaldo != "");
      string strAccNumber = "";
      string strBankId = "";
      string strSubKontoId = "";

      mKontoID = KontoID;
      mKorrekturbuchungen = 0;
      try
      {
        // The callback is tested for null only in these first progress messages; later steps call
        // it directly.
        if(callback != null) callback(1, 0, "###### PayPal Umsätze in DB schreiben ###################################");
        Logger.CheckIfLog();
        if (callback != null) callback(1, 0, Logger.IsLog  ? "Protokoll wird geschrieben" : "Protokoll wird nicht geschrieben");
        Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        Logger.WriteLog("");
        Logger.WriteLog("###### PayPal Umsätze in DB schreiben ###################################");
        Logger.WriteLog(db.DBPath());
        Logger.WriteLog(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.MajorRevision.ToString() + "." + version.MinorRevision);
        Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------");
        Logger.WriteLog(" für KontoID " + KontoID.ToString());
        try
        {
          if (callback != null) callback(1, 0, "Kontodaten aus Umsatz lesen");
          m_Umsaetze = new List<MibelixUmsatz>();
          // Only the account number is read here, with no IBAN fallback, from the first booking.
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) strAccNumber = m_UmsIn[0].Konto.Nummer;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) strBankId = m_UmsIn[0].Konto.BLZ;
          if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) strSubKontoId = m_UmsIn[0].Konto.Unterkonto;
        }
        catch (Exception ex)
        { 
          if (callback != null) callback(1, 0, ex.Message);
        }
        Logger.WriteLog(" " + strAccNumber + "/" + strBankId + "/" + strSubKontoId);

        if (m_UmsIn.Count == 0) return true;
        try
        {
          m_UmsIn[0].Konto.ID = KontoID;
        }
        catch
        {
          if (callback != null) callback(1, 0, "Konto-ID = null");
          Logger.WriteLog("Konto-ID = null");
        }

        m_Umsaetze = m_UmsIn;
        m_DB = db;
        callback(1, 0, "CheckOrder");
        Logger.WriteLog("CheckOrder", false);
        bRet = CheckOrder();
        callback(1, 0, "CheckPayPalSaldo");
        Logger.WriteLog("CheckPayPalSaldo");
        // The given end balance is spread backwards over the sorted list, and no correction items
        // are inserted on this path.
        bRet = CheckPayPalSaldo(sSaldo, callback);
        callback(1, 30, "SetBuchungIDs");
        Logger.WriteLog("SetBuchungIDs");
        bRet = SetBuchungIDs();
        // Matching, the deleted days and the write are one transaction, which a failed write rolls back.
        m_DB.BeginTrans();
        Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen");
        bRet = SucheUms(callback);
        callback(1, 50, "Regeln auf neue Umsätze anwenden");
        Logger.WriteLog("SetRegeln");
        bRet = SetRegeln(KontoID, callback);
        Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen");
        bRet = DeleteOldUms(KontoID, callback);
        callback(1, 60, "Umsätze in Datenbank schreiben");
        Logger.WriteLog("Umsätze in Datenbank schreiben");
        WriteCount = UmsWriteDb(KontoID, ref sID1st, callback);
        if (WriteCount < 0) return false;
        m_DB.CommitTrans();
        // sSaldo is stored as the account balance. CheckUmsSaldo may then replace it with the last
        // booking's closing balance, which CheckPayPalSaldo set to that same value.
        bRet = SaveUmsStand(KontoID, sSaldo);
        if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(strAccNumber);
      }
      catch (Exception e)
      {
        db.RollbackTrans();
        MessageBox.Show(e.ToString(), "Parser: WriteToDatabase");
        Logger.WriteLog("Parser: WriteToDatabase " + e.ToString());
        return false;
      }
      return bRet;
    }
    private static bool CheckOrder()
    {
      // Enumerable.OrderBy is a stable sort, so bookings with the same date keep the parser's
      // order, which is the order SetBuchungIDs numbers them in. Dates are compared as strings.
      List<MibelixUmsatz> order1 = m_Umsaetze.OrderBy(si => si.Buchungsdatum).ToList<MibelixUmsatz>();
      m_Umsaetze = order1;
      return true;
    }
    private static bool SortSSCUms()
    {
      List<MibelixUmsatz> order1;
      try
      {
        order1 = m_Umsaetze.OrderBy(si => si.Buchungsdatum).ThenBy(si => si.VWZ.AsString).ToList<MibelixUmsatz>();
        m_Umsaetze = order1;
      }
      catch { }
      bool bRet = (m_Umsaetze.Count > 0);
      return bRet;
    }
    private static void CheckUmsSaldo(Mibelix.Banco.Db.RecordSet rsKonten)
    {
      try
      {
        Logger.WriteLog("Parser: CheckUmsSaldo: Start");

        // Only the last booking of the sorted batch is used, because it carries the latest closing
        // balance.
        MibelixUmsatz ums = m_Umsaetze[m_Umsaetze.Count - 1];
        if (ums != null)
        {
          // A stored balance is replaced only when the booking has a closing balance and the
          // stored balance date is missing or older than the booking date. An equal date keeps the
          // stored value.
          if (rsKonten.GetValue("Saldo").Length > 0)
          {
            bool bKontoSaldoEmpty = string.IsNullOrEmpty(rsKonten.GetValue("SaldoDatum"));
            DateTime dKontoSaldo = MibelixProcs.ConvHbci2Date(rsKonten.GetValue("SaldoDatum"));
            DateTime dUmsSaldo = MibelixProcs.ConvHbci2Date(ums.Buchungsdatum);
            if (ums.SchlussSaldo.Wert != "")
            {
              Logger.WriteLog("Parser: CheckUmsSaldo: SchlussSaldo nicht leer");
              if ((dKontoSaldo < dUmsSaldo) | bKontoSaldoEmpty)
              {
                Logger.WriteLog("Parser: CheckUmsSaldo: SaldoDatum <  Buchungsdatum: " + dKontoSaldo.ToString() + ", " + dUmsSaldo.ToString() + ", SaldoDatum leer = " + bKontoSaldoEmpty.ToString());
                rsKonten.SetValue("Saldo", ums.SchlussSaldo.Wert);
                rsKonten.SetValue("SaldoDatum", ums.Buchungsdatum);
                rsKonten.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
              }
              else
              {
                Logger.WriteLog("Parser: CheckUmsSaldo: SaldoDatum >  Buchungsdatum: " + dKontoSaldo.ToString() + ", " + dUmsSaldo.ToString() + ", SaldoDatum leer = " + bKontoSaldoEmpty.ToString());
              }
            }
            else Logger.WriteLog("Parser: CheckUmsSaldo: SchlussSaldo leer");
          }
          else
          {
            // With no stored balance, the last closing balance is written even when it is empty.
            Logger.WriteLog("Parser: CheckUmsSaldo: kein Konto Saldo");
            rsKonten.SetValue("Saldo", ums.SchlussSaldo.Wert);
            rsKonten.SetValue("SaldoDatum", ums.Buchungsdatum);
            rsKonten.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
          }
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: CheckUmsSaldo " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser.CheckUmsSaldo");
      }
    }
    private static string SqlText(string Value)
    {
      // Doubles single quotes so a value can sit inside a quoted SQL literal, for example it's
      // becomes it''s. Every quoted date or ID in this file's queries goes through it.
      if (Value == null) return null;
      return Value.Replace("'", "''");
    }
    //Wird für Korrekturbuchung benötigt
    private static string GetLastUmsBuchID()
    {
      string sSQL = "";
      string LastID = "";
      // Dates are compared as text against the batch's first booking date. The query returns up to
      // ten rows ordered by BuchungsID, highest first, and only the first one is read; SQLite uses
      // LIMIT and the other engine TOP.
      string FirstBuchungsDatum = m_Umsaetze[0].Buchungsdatum;
      if (m_DB.IsSQLite()) sSQL = "SELECT * FROM Umsätze WHERE KontoID = " + mKontoID.ToString() + " and Buchungsdatum < '" + SqlText(FirstBuchungsDatum) + "'  ORDER BY BuchungsID DESC Limit 10";
      else sSQL = "SELECT TOP 10 * FROM Umsätze WHERE KontoID = " + mKontoID.ToString() + " and Buchungsdatum < '" + SqlText(FirstBuchungsDatum) + "' ORDER BY BuchungsID DESC";
      using (Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet(sSQL, m_DB))
      {
        rs.MoveFirst();
        // An empty result means no stored booking precedes the batch, and the callers then skip
        // the correction check.
        if (!rs.EOF)
        {
          LastID = rs.GetValue("BuchungsID");
          Logger.WriteLog("Parser: GetLastUmsBuchID : First = " + FirstBuchungsDatum + " , LastID = " + LastID);
        }
      }
      return LastID;
    }
    private static bool CheckSaldo(CallbackDelegate callback)
    {
      MibelixUmsatz ums = new MibelixUmsatz();
      int j = m_Umsaetze.Count;
      double saldo = 0;
      // Correction items are inserted only when the SaldoCheck option is on; the balances are
      // filled in either way.
      bool bSaldoCheck = MibelixOption.Serializer.CurUser.Option.Flag.SaldoCheck;
      try
      {
        string value1 = "";
        string value2 = "";
        string sPrevSaldo = "";
        string old_saldo = "";
        // Walks the sorted batch while keeping the previous closing balance in sPrevSaldo. The
        // first booking with an amount is never checked, since nothing comes before it.
        for (int i = 0; i < m_Umsaetze.Count; i++)
        {
          ums = m_Umsaetze[i];
          if (!string.IsNullOrEmpty(ums.Betrag.Wert))
          {
            value1 = ums.Betrag.Wert;
            value2 = ums.AnfangsSaldo.Wert;
            old_saldo = ums.SchlussSaldo.Wert;
            if (sPrevSaldo != "")
            {
              // Without an opening balance, the previous closing balance takes its place and the
              // gap is closing minus previous minus amount. Example: previous 100.00, closing
              // 150.00 and amount 30.00 give 20.00, so a correction of +20.00 starting at 100.00
              // goes in before this booking.
              if (value2 == "") //Türkiye Finans hat keine Salden +i
              {
                value2 = sPrevSaldo; // den letzten Saldo vom Vor Ums
                if (old_saldo != "") //manche Banken haben auch keine Salden -g
                {
                  saldo = Math.Round(MibelixProcs.BetragWert(old_saldo) - MibelixProcs.BetragWert(value2) - MibelixProcs.BetragWert(value1), 2);
                  if (saldo != 0 && bSaldoCheck)
                  {
                    Logger.WriteLog("Parser: CheckSaldo - Hinzufügen, NextSaldo =  " + old_saldo + ", Saldo = " + value2, true);
                    // Insert shifts the current booking to index i+1. The increment moves i onto
                    // it, so the loop's own increment steps past both the correction and the
                    // booking.
                    m_Umsaetze.Insert(i, GetKorrekturBuchung(ums, MibelixProcs.BetragWert(sPrevSaldo), saldo));
                    i++;
                  }
                }
              }
              else
              {
                // With an opening balance, the gap is opening minus previous closing. Example:
                // previous 100.00 and opening 120.00 give +20.00, and the correction's closing
                // balance then equals this booking's opening.
                saldo = Math.Round(MibelixProcs.BetragWert(value2) - MibelixProcs.BetragWert(sPrevSaldo), 2);
                if (saldo != 0 && bSaldoCheck)
                {
                  Logger.WriteLog("Parser: CheckSaldo - Hinzufügen, LastSaldo =  " + sPrevSaldo + ", Saldo = " + value2, true);
                  m_Umsaetze.Insert(i, GetKorrekturBuchung(ums, MibelixProcs.BetragWert(sPrevSaldo), saldo));
                  i++;
                }
              } 
            }
            // For banks that send only an opening balance, the closing balance is opening plus
            // amount, so the next booking has a previous balance to compare with.
            if (value2 != "" && old_saldo == "") //für jene, die nur AnfangsSaldo und Betrag haben 
            {
              old_saldo =  MibelixProcs.Betrag2String(MibelixProcs.BetragWert(value2) + MibelixProcs.BetragWert(value1));
            }
          }
          // The running balance is written back to every item, including items without an amount,
          // which get the values left over from the last booking that had one.
          sPrevSaldo = old_saldo;
          ums.AnfangsSaldo.Wert = value2;
          ums.SchlussSaldo.Wert = sPrevSaldo;
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: CheckSaldo " + e.ToString());
        MessageBox.Show(e.Message, "Parser: CheckSaldo");
        return false;
      }
      return true;
    }
    private static bool WriteSaldo1822() 
    {
      MibelixUmsatz ums = new MibelixUmsatz();
      double dAmount = 0;
      // Only the last booking's closing balance is kept; every other balance is overwritten.
      // Walking backwards, each booking gets the running value as its closing balance and that
      // value minus its amount as its opening balance. Example: last closing 500.00 with amounts
      // 20.00 then -50.00 gives the last booking 550.00 to 500.00 and the one before it 530.00 to
      // 550.00.
      double SaldoInv = MibelixProcs.BetragWert(m_Umsaetze[m_Umsaetze.Count - 1].SchlussSaldo.Wert);
      Logger.WriteLog("Frankfurter Sparkasse Salden berechnen : Schlusssaldo = " + SaldoInv.ToString());
      for (int i = m_Umsaetze.Count-1; i > -1; i--)
      {
        ums = m_Umsaetze[i];
        ums.SchlussSaldo.Wert = MibelixProcs.Betrag2String(SaldoInv);
        dAmount = MibelixProcs.BetragWert(ums.Betrag.Wert);
        SaldoInv -= dAmount;
        ums.AnfangsSaldo.Wert = MibelixProcs.Betrag2String(SaldoInv);
      }
      Logger.WriteLog("Frankfurter Sparkasse Salden berechnen : Berechnete Anfangssaldo = " + SaldoInv.ToString());
      return true;
    }
    private static bool CheckPayPalSaldo(string sSaldo, CallbackDelegate callback)
    {
      MibelixUmsatz ums = new MibelixUmsatz();
      double dAmount = 0;
      Logger.WriteLog("PayPal Konto-Endsaldo: " + sSaldo);  
      // Same backward walk as WriteSaldo1822, starting from the passed end balance. Example: end
      // 80.00 and a last amount of -20.00 give that booking 100.00 to 80.00, and the running value
      // 100.00 goes on to the booking before it.
      for (int i = m_Umsaetze.Count-1; i > -1; i--)
      {
        ums = m_Umsaetze[i];
        dAmount = MibelixProcs.BetragWert(ums.Betrag.Wert);
        ums.SchlussSaldo.Wert = sSaldo; //SaldoVor
        sSaldo = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sSaldo)- dAmount);
        ums.AnfangsSaldo.Wert = sSaldo; //SaldoNach
        Logger.WriteLog("PayPal Konto-SaldoVor/Nach: " + sSaldo);  
      }
      return true;
    } 
    private static bool CheckSSCSaldo(string sSaldo, bool Bauspar = false)
    {
      MibelixUmsatz ums = new MibelixUmsatz();
      double dAmount = 0;
      if (Bauspar) Logger.WriteLog("Bauspar Salden berechnen");
      else Logger.WriteLog("Screenscraping Salden berechnen");
      Logger.WriteLog(" Schluss-Saldo: " + sSaldo);
      // An empty end balance leaves every opening and closing balance as it was.
      if (!string.IsNullOrEmpty(sSaldo))
      {
        // Walks backwards from the newest booking: each gets the running value as its closing
        // balance, and that value minus its amount as its opening balance.
        for (int i = m_Umsaetze.Count - 1; i > -1; i--)
        {
          ums = m_Umsaetze[i];
          dAmount = MibelixProcs.BetragWert(ums.Betrag.Wert);
          ums.SchlussSaldo.Wert = sSaldo; //SaldoVor
          sSaldo = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sSaldo) - dAmount);
          ums.AnfangsSaldo.Wert = sSaldo; //SaldoNach
          Logger.WriteLog("Betrag /  AnfangsSaldo " + dAmount.ToString() + " / " + sSaldo);
        }
      }
      return true;
    }
    private static MibelixUmsatz GetKorrekturBuchung(MibelixUmsatz ums, double dSaldo, double dBetrag)
    {
      MibelixUmsatz korrBuch = new MibelixUmsatz();
      try
      {
        // Greek culture formats with a comma as the decimal separator, so 20.5 becomes "20,50".
        korrBuch.AnfangsSaldo.Wert = dSaldo.ToString("0.00", System.Globalization.CultureInfo.CreateSpecificCulture("el-GR"));
        korrBuch.Betrag.Wert = dBetrag.ToString("0.00", System.Globalization.CultureInfo.CreateSpecificCulture("el-GR"));
        // The debit/credit mark follows the sign: D for a negative amount, C for zero or more.
        if (dBetrag < 0) korrBuch.Betrag.Kennung = "D";
        else korrBuch.Betrag.Kennung = "C";
        korrBuch.SchlussSaldo.Wert = string.Format("{0:N}", MibelixProcs.Betrag2String(dSaldo + dBetrag));
        korrBuch.VWZ.Add("Automat. Korrekturbuchung");
        korrBuch.VWZ.Add("durch Banco (Umsatz fehlt)");
        korrBuch.VWZ.Add("Bitte holen Sie ab dem ");
        // The purpose text names the booking date of the booking the correction is inserted
        // before, which is the day from which the user is asked to fetch again.
        korrBuch.VWZ.Add(clsGlobal.HBCI2Date(ums.Buchungsdatum) + " Ihre Umsätze erneut");
        // Takes the same dates as that booking, so SetBuchungIDs numbers the correction directly
        // before it within the day.
        korrBuch.Buchungsdatum = ums.Buchungsdatum;
        korrBuch.AuswDatum = ums.Buchungsdatum;
        korrBuch.Wertstellungsdatum = ums.Wertstellungsdatum;
        korrBuch.Betrag.Waehrung = ums.Betrag.Waehrung;
      }
      catch (Exception e)
      {
        Logger.WriteLog("GetKorrekturBuchung: " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser: GetKorrekturBuchung");
      }
      // Counted even when building the item threw, so the final message includes it.
      mKorrekturbuchungen++;
      return korrBuch;
    }
    private static void ShowMsgKorrekturbuchung(string sKtoNummer)
    {
      // The message appears only when the user option is on; the account number shown is the one
      // read from the first booking.
      if (MibelixOption.Serializer.CurUser.Option.Flag.ShowMsgKorrekturbuchung)
      {
        string sMsg = "Für das Konto " + sKtoNummer + " wurde(n) " + mKorrekturbuchungen.ToString() + " Korrekturbuchung(en) angelegt, da der Saldo der übermittelten Umsätze Differenzen aufweist.\r\n" +
            "Bitte prüfen Sie die Umsätze und rufen Sie die Umsätze ggf. ab der Korrekturbuchung nochmal neu ab.\r\nDiese Anzeige kann über Extras > Optionen > Umsätze deaktiviert werden";
        MessageBox.Show(sMsg, "Korrekturbuchung");
      }
    }
    /// <summary>
    /// Numbers the bookings within each day from 0000 and appends the number to the date text.
    /// Example: three bookings on day D and one on day E get D0000, D0001, D0002 and E0000. The
    /// counter resets only when the date differs from the previous item's, so an unsorted list
    /// would restart a day's numbering and produce duplicate IDs.
    /// </summary>
    private static bool SetBuchungIDs()
    {
      long GlobalCount = 0;
      string BID = "";
      foreach (MibelixUmsatz ums in m_Umsaetze)
      {
        if (BID != ums.Buchungsdatum)
        {
          GlobalCount = 0;
          BID = ums.Buchungsdatum;
        }
        ums.BuchungsID = ums.Buchungsdatum + GlobalCount.ToString().PadLeft(4, '0');
        GlobalCount++;
      }
      return true;
    }
    private static bool SetRegeln(int KontoID, CallbackDelegate callback)
    {
      string str;
      int iPos = 0;
      int count2 = 0;

      int iRecordsPCount = m_Umsaetze.Count;

      // Rules are loaded ordered by Stand, then Nr. With no rules, the step succeeds without
      // touching the batch.
      Mibelix.Banco.Db.RecordSet regelRecordset = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Regeln ORDER BY Stand, Nr", m_DB);
      if (regelRecordset.RecordCount == 0) return true;
      int iProz = 0;
      int iLastProz = 0;
      try
      {
        MibelixRegeln Regeln = new MibelixRegeln(regelRecordset, false);
        foreach (MibelixUmsatz ums in m_Umsaetze)
        {
          // Bookings matched to a stored row keep that row's category and edits, get no rules and
          // are left out of the progress count.
          if (ums.IsInUms) continue;
          // Progress example: with 50 bookings, the sixth booking checked against the rules gives
          // iProz 5 * 100 / 50 = 10, which triggers one report of 6 * 100 / 50 = 12 percent.
          iProz = count2++ * 100 / iRecordsPCount;
          if (iProz % 10 == 0 && iProz != iLastProz)
          {
            if (callback != null) callback(1, count2 * 100 / iRecordsPCount, "Regeln anwenden");
            iLastProz = iProz;
          }
          //Gegenkonto aus Verwendungszweck 
          if (ums.GegenKonto.Nummer == "" && ums.GegenKonto.BLZ == "")
          {
            for (int j = 0; j < ums.VWZ.Count; j++)
            {
              str = ums.VWZ.GetNext();
              if (str.Length > 7)
              {
                // The split takes the part between the label and the next "/" as the account and
                // the part after that "/" as the bank code.
                if (str.Substring(0, 7) == "KTO/BLZ") // Bsp: KTO / BLZ 123456 / 50010111
                {
                  // Example: "KTO/BLZ 123/456" finds the slash at index 11, so the account is "
                  // 123" trimmed to "123" and the bank code is "456".
                  iPos = str.IndexOf("/", 7);
                  if (iPos > -1)
                  {
                    ums.GegenKonto.Nummer = str.Substring(7, iPos - 7).Trim();
                    ums.GegenKonto.BLZ = str.Substring(iPos + 1).Trim();
                  }
                }
                else if (str.Substring(0, 7) == "SB-UEB.") //Bsp.: SB-UEB. 520044 50010048
                {
                  // The search starts at index 8 to skip the space after the label. Example:
                  // "SB-UEB. 111 222" finds the space at index 11, giving account "111" and bank
                  // code "222".
                  iPos = str.IndexOf(" ", 8);
                  if (iPos > -1)
                  {
                    ums.GegenKonto.Nummer = str.Substring(7, iPos - 7).Trim();
                    ums.GegenKonto.BLZ = str.Substring(iPos + 1).Trim();
                  }
                }
              }
            }
          }
          // Rules run for every unmatched booking, found counter account or not. When several
          // purpose lines fit, the last one read sets the counter account.
          Regeln.RegelnAnwenden(KontoID, ums, m_DB);
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("SetRegeln: " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser: SetRegeln");
        return false;
      }
      return true;
    }
    private static bool SucheUms(CallbackDelegate callback, bool b1822 = false)
    {
      bool bSucheLas = false;
      bool bChkOffen = false;  //Einzugsermächtigt
      bool bChkBes = false;
      bool bChkUms = false;
      bool bDoChk = false;//ansonsten von Bestand oder Planung überschrieben, ums.Status = 1;
      int ch = 0;
      int cr = 0;
      int iRecordsPCount = m_Umsaetze.Count;
      int P = 0;
      try
      {
        int KontoID = mKontoID;
        RecordSet rsOffen = new RecordSet();
        RecordSet rsBes = new RecordSet();
        RecordSet rsUms = new RecordSet();
        Logger.WriteLog("---Suche in Umsätze/Offen/Bestand---");
        // Direct debits are flagged only when the function is licensed, the global option is on
        // and the account has not set its own FlagCheckLas bit.
        if (Mibelix.Banco.Option.MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.As_CheckLas))
        {
          if (Mibelix.Banco.Option.MibelixOption.Flag.UmsCheckLas)
          {
            if (CheckKtoFlagLas() )
            {
              Logger.WriteLog(" Lastschriften für dieses Konto markieren");
              bSucheLas = true;
            }
          }
          else
          {
            Logger.WriteLog(" Lastschriften für dieses Konto NICHT markieren");
          }
        }
        // Only open items of Typ 0 for this account are candidates.
        rsOffen.Open("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString() + " AND Typ = " + 0.ToString(), m_DB);
        bChkOffen = (rsOffen.RecordCount > 0);
        Logger.WriteLog(" OffeneUmsätze vorhanden: " + bChkOffen.ToString());
        rsBes.Open("SELECT * FROM Bestand WHERE KontoID = " + KontoID.ToString(), m_DB);
        bChkBes = (rsBes.RecordCount > 0);
        Logger.WriteLog(" Bestand vorhanden: " + bChkBes.ToString() + "(" + rsBes.RecordCount.ToString() + ")");

        // Stored bookings are loaded only for the batch's date range, from the first to the last
        // booking date of the sorted list.
        rsUms.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " AND BuchungsDatum >= '" + SqlText(m_Umsaetze[0].Buchungsdatum) + "' AND BuchungsDatum <= '" + SqlText(m_Umsaetze[m_Umsaetze.Count - 1].Buchungsdatum) + "' ORDER BY BuchungsID", m_DB);
        rsUms.MoveFirst();
        bChkUms = (rsUms.RecordCount > 0);
        Logger.WriteLog(" Umsätze vorhanden: Recordcount = " + rsUms.RecordCount.ToString());
        Logger.WriteLog("Suche Ums");
        bool bFound = false;

        //Suchen (ältere Ums jeweils an erster Stelle)
        foreach (MibelixUmsatz ums in m_Umsaetze)
        {
          bFound = false;
          ch++;
          P = cr++ * 100 / iRecordsPCount;
          // Progress is reported on every tenth booking.
          if (cr%10 == 0)
          {
            callback(1, P, "Umsätze abgleichen - " + cr.ToString() + " von " + iRecordsPCount.ToString());
          }
          Logger.WriteLog(" " + ch.ToString() + ":" + ums.Buchungsdatum + ", " + ums.Name.GetFirst() + " / " + ums.VWZ.GetFirst() + " / " + ums.Betrag.Wert.ToString());
          // New bookings start with Status 1 unless importing; a match below may replace it with
          // the stored row's status.
          if (!mIsImport) ums.Status = 1;
          // LeseStatus 2 is kept, and any other value becomes 1 before matching.
          if (ums.LeseStatus != 2) ums.LeseStatus = 1;
          if (bChkUms)
          {
            if (b1822) bFound = SucheUmsInUms1822(rsUms, ums);
            else bFound = SucheUmsInUms(rsUms, ums);            
          }
          // Lookup order is stored bookings, then open items, then Bestand; each later source is
          // tried only when no earlier one matched.
          if (!bFound)
          {
            if (bChkOffen)
            {
              bFound = SucheUmsOffen(KontoID, rsOffen, ums);
              Logger.WriteLog("   Offen: Found=" + bFound.ToString());
            }
          }
          if (!bFound)
          {
            // Without Bestand rows, bDoChk is set so the direct debit check runs; with them,
            // SucheUmsBestand sets it only when nothing matched.
            if (bChkBes) bFound = SucheUmsBestand(KontoID, rsBes, ums, ref bDoChk);
            else bDoChk = true;

            //"TBLastriG", weil auch Abbuchungsauftrag, muss aber als Lastschrift
            //gebucht werden , Lastschriften < 0 
            //geänderter Abbuchungsauftrag oder Einzelabbuchungsauftrag?
            //alle Kategorien sind wohl schon zugeordnet, also muss Status =1
            //gvCode = TBLastriG
            Logger.WriteLog("Check Lastschrift : Last: " + bSucheLas.ToString() + ", Check: " + bDoChk.ToString() + ", Status:" + ums.Status.ToString() + ", GVCode: " + ums.GVCode.ToString() + ", Flag: " + ums.Flags.ToString());
            // A booking is flagged as a direct debit (Flags 1 plus a "Las+" entry in Regeln) only
            // if its status is still 1, its GV code is one of the three listed and it has no flag
            // yet.
            if (bSucheLas & bDoChk)
            {
              if (ums.Status == 1)
              {
                if (ums.GVCode == "004" || ums.GVCode == "005" || ums.GVCode == "105")
                {
                  if (ums.Flags == 0)
                  {
                    ums.Flags = 1;
                    Logger.WriteLog("  Lastschrift markiert");
                    ums.Regeln += "Las+";
                  }
                }
              }
            }
          }    
        }
        rsOffen.Close();
        rsBes.Close();
        rsUms.Close();
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SucheUms " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SucheUms ");
        return false;
      }
      return true;
    }
    private static bool CheckKtoFlagLas()
    {
       // Returns true when the account's FlagCheckLas bit is clear, and false when the bit is set
       // or the account row is missing.
       using (RecordSet RS = new RecordSet("select * from Konten where ID = " + mKontoID.ToString(), m_DB))
       {
         RS.MoveFirst();
         if (!RS.EOF)
         {
           int iFlag = RS.GetLong("Flags");
           if ( (iFlag & (int)mibelixKonto.FlagCheckLas) == 0) return true;
         }
       }
      return false;
    }
    private static bool SucheUmsInUms(RecordSet rs, MibelixUmsatz ums)
    {
      bool bRet = false;
      try
      {
        rs.MoveFirst();
        // Matches by BuchungsID, the per-day number from SetBuchungIDs, so a booking is recognised
        // only at the same position within its day as before.
        rs.Find("BuchungsID", ums.BuchungsID);
        if (!rs.EOF)
        {
          Logger.WriteLog("  in Umsätze gefunden");
          // An equal ID with a different amount counts as a new booking. The stored row is still
          // deleted later by DeleteOldUms, and its edits are not carried over.
          if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) == MibelixProcs.BetragWert(ums.Betrag.Wert))
          {
            // The user-editable fields are copied from the stored row so the re-inserted booking
            // keeps them. IsInUms then keeps SetRegeln from overriding them.
            ums.Kategorie = rs.GetLong("Kategorie");
            ums.Kostenstelle = rs.GetLong("Kostenstelle");
            ums.Status = rs.GetLong("Status");
            if (rs.GetLong("LeseStatus") != 2) ums.LeseStatus = rs.GetLong("LeseStatus");
            ums.EditStatus = rs.GetLong("EditStatus");
            ums.Flags = rs.GetLong("Flags");
            ums.Notiz = rs.GetValue("Notiz");
            ums.Steuer = rs.GetLong("Steuer");
            ums.Datei = rs.GetValue("Datei");
            ums.UmbID = rs.GetLong("UmbID");
            ums.Name = new MibelixHbciText(rs.GetValue("Name"));
            ums.Name_Original = new MibelixHbciText(rs.GetValue("Name_Original"));
            ums.VWZ = new MibelixHbciText(rs.GetValue("Vwz"));
            ums.Vwz_Original = new MibelixHbciText(rs.GetValue("Vwz_Original"));
            ums.IsInUms = true;
            bRet = true;
            Logger.WriteLog("  Flags: = " + ums.Flags.ToString() + " : Status =  " + ums.Status.ToString());
          }
          else Logger.WriteLog("  !Betrag nicht identisch!");
        }
        else
        {
          Logger.WriteLog("  in Umsätze nicht gefunden: " + ums.BuchungsID);
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SucheUmsInUms " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SucheUmsInUms ");
        return false;
      }
      return bRet;
    }
    private static bool SucheUmsInUms1822(RecordSet rs, MibelixUmsatz ums)
    {
      bool bRet = false;
      try
      {
        rs.MoveFirst();
        // Scans every stored row in the batch's date range and returns on the first one with the
        // same date, the same amount text and the same counter account (the booking's IBAN,
        // otherwise its number). Amounts are compared as text, not as numbers.
        while (!rs.EOF)
        {
          string bd = rs.GetValue("Buchungsdatum");
          string b = rs.GetValue("Betrag");
          string kn = rs.GetValue("KontoNummer");
          string bk = !string.IsNullOrEmpty(ums.GegenKonto.IBAN) ? ums.GegenKonto.IBAN : ums.GegenKonto.Nummer;
          if (bd == ums.Buchungsdatum && b == ums.Betrag.Wert && kn == bk)
          {
            Logger.WriteLog("  in 1822 Umsätze gefunden");
            string oBID = rs.GetValue("BuchungsID");
            // This tests the stored row's EditStatus, so split bookings saved earlier are found.
            bool isSplitted = (rs.GetLong("EditStatus") & (long)mibelixUmsatz.eEditStatus.HatSplittBuchungen) == (long)mibelixUmsatz.eEditStatus.HatSplittBuchungen;
            if (ums.BuchungsID != oBID & isSplitted) //geänderter Code muss auch für Splittbuchungen aktualisiert werden
            {
              // The split rows in UmsZusatz are moved from the stored row's old ID to the new one,
              // so they stay attached once the old row is deleted and the booking is re-inserted.
              // This runs inside the pipeline's transaction.
              m_DB.Execute("Update UmsZusatz set BuchungsID = '" + SqlText(ums.BuchungsID) + "' where BuchungsID = '" + SqlText(oBID) + "' and KontoID = " + mKontoID.ToString());
              Logger.WriteLog("   Umsätze gesplittet");
            }
            ums.Kategorie = rs.GetLong("Kategorie");
            ums.Kostenstelle = rs.GetLong("Kostenstelle");
            ums.Status = rs.GetLong("Status");
            if (rs.GetLong("LeseStatus") != 2) ums.LeseStatus = rs.GetLong("LeseStatus");
            ums.EditStatus = rs.GetLong("EditStatus");
            ums.Flags = rs.GetLong("Flags");
            ums.Notiz = rs.GetValue("Notiz");
            ums.Steuer = rs.GetLong("Steuer");
            ums.Datei = rs.GetValue("Datei");
            ums.Name = new MibelixHbciText(rs.GetValue("Name"));
            ums.Name_Original = new MibelixHbciText(rs.GetValue("Name_Original"));
            ums.VWZ = new MibelixHbciText(rs.GetValue("Vwz"));
            ums.Vwz_Original = new MibelixHbciText(rs.GetValue("Vwz_Original"));
            ums.IsInUms = true;
            bRet = true;
            Logger.WriteLog("  Flags: = " + ums.Flags.ToString() + " : Status =  " + ums.Status.ToString());
            Logger.WriteLog("  Datum: = " + bd + " : Betrag =  " + b + " :Konto = " + kn);
            return bRet;
          }
          rs.MoveNext();
        }
        {
          Logger.WriteLog("  in 1822 Umsätze nicht gefunden: " + ums.BuchungsID + ", " + ums.Betrag + ", " + ums.GegenKonto.IBAN);
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SucheUmsInUms1822 " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SucheUmsInUms1822 ");
        return false;
      }
      return bRet;
    }

    private static bool SucheUmsOffen(int KontoID, RecordSet rs, MibelixUmsatz ums)
    {
      bool bRet = false;
      long noKat = 0;
      double TestBet = 0;
      // Open items are compared by absolute amount, so a stored 50.00 matches a booking of -50.00,
      // and the other way round.
      double TestBetragnichtsigniert = Math.Abs(MibelixProcs.BetragWert(ums.Betrag.Wert));
      try
      {
        rs.MoveFirst();
        Logger.WriteLog("Parser: SucheUmsOffen ");
        while (!rs.EOF)
        {
          TestBet = Math.Abs(MibelixProcs.BetragWert(rs.GetValue("Betrag")));
          Logger.WriteLog("Parser: SucheUmsOffen Vergleich  " + TestBet.ToString() + " und " + TestBetragnichtsigniert.ToString());
          if (TestBet == TestBetragnichtsigniert)
          {
            Logger.WriteLog("Parser: SucheUmsOffen Vergleich OK  ");
            // A booking without any counter account field never matches an open item.
            if ((ums.GegenKonto.IBAN != "") || (ums.GegenKonto.BIC != "") || (ums.GegenKonto.Nummer != "") || ums.GegenKonto.BLZ != "")
            {
              if (CompareKontoBLZ(rs, ums))
              {
                Logger.WriteLog("Parser: SucheUmsOffen CompareKontoBLZ OK  ");
                noKat = rs.GetLong("Kategorie");
                // The open item's category is used only when the booking has none yet, and the
                // Regeln text records the item's id.
                if (noKat > 0 && ums.Kategorie == 0)
                {
                  ums.Kategorie = (int)noKat;
                  ums.Regeln += "Off:" + rs.GetLong("id").ToString() + ":Kat:" + noKat.ToString() + "+";
                }
                rs.Delete(true); //muss vor Update in mdb
                bRet = true;
              }
              else
              {
                Logger.WriteLog("Parser: SucheUmsOffen CompareKontoBLZ Not OK  ");
                // An amount match with a different counter account is not a match; the item is kept.
              }
            }
            else Logger.WriteLog("Parser: SucheUmsOffen IBAN/BIC leer ");
          }
          // The scan goes on after a match, so every open item with the same amount and account is
          // deleted.
          rs.MoveNext();
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SucheUmsOffen " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SucheUmsOffen ");
        return false;
      }
      return bRet;
    }
    private static bool SucheUmsBestand(int KontoID, RecordSet rs, MibelixUmsatz ums, ref bool bDoChk)
    {
      bool bRet = false;
      bool bCheck = false;
      long iKatID = 0;
      long iTyp = 0;
      try
      {
        rs.MoveFirst();
        while (!rs.EOF)
        {
          // Rows with Status 8 are skipped.
          if (rs.GetLong("Status") != 8)
          {
            iKatID = rs.GetLong("Kategorie");
            iTyp = rs.GetLong("Typ");
            // Typ 32 to 47 are plan entries and Typ 48 legitimate recipients; any other type is
            // compared by amount and account.
            if (iTyp >= 32 && iTyp < 48) bCheck = PlanAbgleich(rs, ums);
            else if (iTyp == 48) bCheck = LegitimierteEmpfaenger(rs, ums);
            else bCheck = BestandAbgleich(rs, ums);
            // The scan goes on after a match, so several entries can match one booking and each is
            // updated by its own check. The category comes from the first match that finds the
            // booking still uncategorised.
            if (bCheck)
            {
              if (rs.GetLong("Kategorie") > 0 && ums.Kategorie == 0)
              {
                ums.Kategorie = (int)iKatID;
                MibelixKategorien Kategorien = new MibelixKategorien(m_DB);
                if (Kategorien.ItemById((int)iKatID) != null) Logger.WriteLog("  Kat zuweisen: " + ums.Kategorie.ToString() + " / " + Kategorien.ItemById((int)iKatID).Name);
                else Logger.WriteLog("  Kat zuweisen: " + ums.Kategorie.ToString() + " / KatID = " + iKatID.ToString());
                ums.Regeln += "Bes:" + rs.GetLong("id").ToString() + ":Kat:" + iKatID.ToString() + "+";
              }
              bRet = true;
            }
          }
          rs.MoveNext();
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SucheUmsBestand " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SucheUmsBestand ");
        return false;
      }
      // Tells SucheUms whether the direct debit check should still run: only when no Bestand entry
      // matched.
      bDoChk = !bRet;
      return bRet;
    }
    private static bool DeleteOldUms(int KontoID, CallbackDelegate callback)
    {
      string strBuchungsDatum = "";
      try
      {
        int j = 0;
        int k = m_Umsaetze.Count;
        using (Mibelix.Banco.Db.RecordSet rsTempOld = new Mibelix.Banco.Db.RecordSet("Select count(*) from Umsätze where KontoID = " + KontoID.ToString(), m_DB))
        {
          rsTempOld.MoveFirst();
          int recordcount = MibelixProcs.StringToInt(rsTempOld.GetField(0));
          // An account without stored bookings has nothing to delete.
          if (recordcount < 1) return true;
          Logger.WriteLog("Parser: DeleteOldUms : " + recordcount.ToString() + " Umsätze vorhanden");
        }
        foreach (MibelixUmsatz ums in m_Umsaetze)
        {
          // Each day is deleted once, at its first booking with an amount in the sorted list, and
          // only after matching has copied the stored edits into the batch. Because whole days are
          // replaced, stored bookings of those days that the batch does not contain are removed as
          // well.
          if (strBuchungsDatum != ums.Buchungsdatum && ums.Betrag.Wert != "")
          {
            strBuchungsDatum = ums.Buchungsdatum;
            m_DB.Execute("DELETE FROM [Umsätze] WHERE KontoID = " + KontoID.ToString() + " AND BuchungsDatum = '" + SqlText(strBuchungsDatum) + "'");
            callback(1, j * 100 / k, "Prüfe alte Umsätze : " + MibelixProcs.ConvHbci2DateString(strBuchungsDatum));
          }
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: DeleteOldUms " + e.ToString());
        MessageBox.Show(e.Message, "Parser: DeleteOldUms ");
        return false;
      }
      return true;
    }
    /// <summary>
    /// Inserts the batch and its split bookings in one transaction, with IDs from max+1. Pre-booked
    /// items and items without an amount are skipped, and the number of rows written is returned;
    /// a failed write rolls back the caller's transaction too and returns -1.
    /// </summary>
    private static int UmsWriteDb(int KontoID, ref string FirstID, CallbackDelegate callback)
    {
      int count = 0;
      // The ID = 0 filter opens each table for adding rows.
      Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("Select * from Umsätze where ID = 0", m_DB);
      Mibelix.Banco.Db.RecordSet rsZsatz = new Mibelix.Banco.Db.RecordSet("Select * from UmsZusatz where ID = 0", m_DB);
      MibelixKategorie Kat = new MibelixKategorie();
      int _ums = 0;
      int _umszusatz = 0;
      int iRecordsPCount = m_Umsaetze.Count;
      int P = 0;
      int LastP = 0;
      try
      {
        long auftID = 0;
        bool bPositiv = false;
        // New IDs continue from the current maximum plus one in both tables.
        _ums = GetMax("ID", "Umsätze", true);
        _umszusatz = GetMax("ID", "UmsZusatz", true);
        Mibelix.Banco.Db.RecordSet rsKategorien = new Mibelix.Banco.Db.RecordSet("Select * from Kategorien", m_DB);
        m_DB.BeginTrans();
        FirstID = m_Umsaetze[0].BuchungsID;

        foreach (MibelixUmsatz ums in m_Umsaetze)
        {
          P = count * 100 / iRecordsPCount;
          if (P % 10 == 0 && P != LastP)
          {
            callback(1, P, "Umsätze in Datenbank schreiben - " + count.ToString() + " von " + iRecordsPCount.ToString());
            LastP = P;
          }
          // Pending (Vorgemerkt) bookings are neither written nor counted.
          if (ums.Vorgemerkt) continue;
          if (string.IsNullOrEmpty(ums.Betrag.Wert))
          {
            Logger.WriteLog("Parser:UmsWriteDb: Umsatz Betrag = 0 ");
            continue;
          }
          rs.AddNew();
          rs.SetLong("ID", _ums++);
          rs.SetLong("KontoID", KontoID);
          // The counter account is stored as IBAN and BIC when present, otherwise as account
          // number and bank code.
          if (ums.GegenKonto.IBAN != "" && ums.GegenKonto.IBAN != null)
            rs.SetValue("KontoNummer", ums.GegenKonto.IBAN);
          else
            rs.SetValue("KontoNummer", ums.GegenKonto.Nummer);
          if (ums.GegenKonto.BIC != "" && ums.GegenKonto.BIC != null)
            rs.SetValue("BLZ_Konto", ums.GegenKonto.BIC);
          else
            rs.SetValue("BLZ_Konto", ums.GegenKonto.BLZ);
          rs.SetValue("Betrag", ums.Betrag.Wert);
          rs.SetValue("Währung", ums.Betrag.Waehrung);
          // Einnahme is 1 whenever the amount text has no minus sign, so an amount of 0 counts as
          // income.
          bPositiv = (ums.Betrag.Wert.IndexOf("-") < 0);
          rs.SetLong("Einnahme", bPositiv ? 1 : 0);
          rs.SetValue("Name", ums.Name.GetAll('\t'));
          rs.SetValue("Name_Original", ums.Name_Original.GetAll('\t'));
          rs.SetValue("VWZ", ums.VWZ.GetAll('\t'));
          rs.SetValue("Vwz_Original", ums.Vwz_Original.GetAll('\t'));
          rs.SetValue("BuchungsID", ums.BuchungsID);
          rs.SetValue("BuchungsDatum", ums.Buchungsdatum);
          rs.SetValue("WertstellungsDatum", ums.Wertstellungsdatum);
          if (ums.AuswDatum == "" || ums.AuswDatum == null)
            rs.SetValue("AuswDatum", ums.Buchungsdatum);
          else
            rs.SetValue("AuswDatum", ums.AuswDatum);
          rs.SetValue("Buchungstext", ums.Buchungstext);
          rs.SetValue("SaldoVor", ums.AnfangsSaldo.Wert);
          rs.SetValue("SaldoNach", ums.SchlussSaldo.Wert);
          rs.SetValue("Primanota", ums.Primanota);
          rs.SetLong("AuszugNummer", ums.Auszug);
          rs.SetLong("SeitenNummer", ums.Seite);
          rs.SetValue("Referenz", ums.Ref);
          rs.SetValue("BankReferenz", ums.BankRef);
          rs.SetValue("BuchungsSchlüssel", ums.Buchungskey);
          rs.SetValue("EndToEndId", ums.EndToEndID);
          rs.SetValue("MandatsRef", ums.MandatsRef);
          rs.SetValue("GläubigerID", ums.GlaubigerID);
          rs.SetValue("SEPA", ums.SEPADaten);
          rs.SetValue("gvCode", ums.GVCode);
          rs.SetValue("Netto", ums.Netto.Wert);
          rs.SetValue("Gebuehr", ums.Gebuehr.Wert);
          rs.SetValue("Datei", ums.Datei);
          rs.SetLong("Status", ums.Status);
          // A category name, when set, is resolved to an ID by GetKatID against the loaded
          // categories. Otherwise an uncategorised expense is stored with -1, and uncategorised
          // income stays 0.
          if (ums.KategorieString != "" && ums.KategorieString != null)
          {
            rs.SetLong("Kategorie", Kat.GetKatID(ums.KategorieString, bPositiv, rsKategorien, m_DB, true));
          }
          else
          {
            if (ums.Kategorie == 0)  if(!bPositiv) ums.Kategorie = -1;
            rs.SetLong("Kategorie", ums.Kategorie);
          }
          rs.SetLong("Kostenstelle", ums.Kostenstelle);
          rs.SetValue("Notiz", ums.Notiz);
          rs.SetValue("Regeln", ums.Regeln);
          rs.SetLong("Status", ums.Status);
          rs.SetLong("LeseStatus", ums.LeseStatus);
          rs.SetLong("EditStatus", ums.EditStatus);
          rs.SetLong("Steuer", ums.Steuer);
          rs.SetLong("Flags", ums.Flags);
          // A booking with a negative AuftID is linked to the last booking written with a
          // non-negative one, through that row's ID negated. Example: after a row written with ID
          // 120, the next row with AuftID -1 gets -120; before any such row it gets 0.
          if (ums.AuftID < 0) ums.AuftID = (int)(-auftID);
          else auftID = rs.GetLong("ID");
          rs.SetLong("AuftID", ums.AuftID);
          rs.SetLong("UmbID", ums.UmbID);
          if (ums.Count() > 0)
          {
            // EditStatus is replaced by the split flag alone, and each split row is keyed by the
            // parent's BuchungsID and account, with the parent's booking date.
            rs.SetLong("EditStatus", (int)mibelixUmsatz.eEditStatus.HatSplittBuchungen);
            foreach (MibelixUmsatzSplit splitt in ums.SplittBuchungen())
            {
              rsZsatz.AddNew();
              rsZsatz.SetLong("ID", _umszusatz++);
              rsZsatz.SetLong("KontoID", KontoID);
              rsZsatz.SetValue("BuchungsID", ums.BuchungsID);
              rsZsatz.SetLong("Typ", (int)mibelixUmsatz.eTyp.Splittbuchung);
              rsZsatz.SetValue("Betrag", splitt.Betrag.Wert);
              rsZsatz.SetValue("Name", splitt.Name.GetAll('\t'));
              rsZsatz.SetValue("VWZ", splitt.VWZ.GetAll('\t'));
              rsZsatz.SetLong("Kategorie", (int)splitt.KatID);
              rsZsatz.SetValue("BuchungsDatum", ums.Buchungsdatum);
              rsZsatz.SetValue("AuswDatum", ums.Buchungsdatum);
              _umszusatz++;
            }
          }
          count++;
        }
        // Update is called once after the loop, for all added rows of both tables.
        rs.Update();
        rsZsatz.Update();
        m_DB.CommitTrans();
      }
      catch (Exception e)
      {
        m_DB.RollbackTrans();
        count = -1;
        Logger.WriteLog("Parser: UmsWriteDb " + e.ToString());
        MessageBox.Show(e.ToString(), "Parser: UmsWriteDb ");
      }
      rs.Close();
      rsZsatz.Close();
      return count;
    }
    private static bool SaveUmsStand(int KontoID, string sSaldo = "")
    {
      try
      {
        using (RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), m_DB))
        {
          rsKonten.MoveFirst();
          if (!rsKonten.EOF)
          {
            Logger.WriteLog("Parser: UmsStand für Kontonummer " + rsKonten.GetValue("Kontonummer") + ", Saldo: " + sSaldo + ", Datum: " + MibelixProcs.TodayHbci());
            // UmsStand records today as the fetch date, in HBCI form.
            rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
            if (sSaldo != "") rsKonten.SetValue("Saldo", sSaldo);
            // Runs before Update, so its balance change is saved with the fetch date and may
            // replace the sSaldo set just above.
            CheckUmsSaldo(rsKonten);
            rsKonten.Update();
          }
          else Logger.WriteLog("Parser: UmsStand für Kontonummer: Konto nicht gefunden ");
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SaveUmsStand " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SaveUmsStand ");
        return false;
      }
      return true;
    }
    /// <summary>
    /// Saldo aus dem EBICS-Bericht (C53)
    /// ist der Endsaldo zum selektierten Zeitpunkt.
    /// </summary>
    /// <param name="KontoID"></param>
    /// <returns></returns>
    private static bool SaveEBICSSaldo(int KontoID)
    {
      try
      {
        using (RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), m_DB))
        {
          // Balance, balance date, fetch date and UmsStand all come from the last booking,
          // overwriting the account's values with no date comparison.
          MibelixUmsatz ums = m_Umsaetze[m_Umsaetze.Count - 1];
          if (ums != null)
          {
            rsKonten.MoveFirst();
            Logger.WriteLog("Parser: EBICS Saldo für Kontonummer " + rsKonten.GetValue("Kontonummer") + ", Saldo: " + ums.SchlussSaldo.Wert + ", Buchungsdatum: " + ums.Buchungsdatum);
            rsKonten.SetValue("Saldo", ums.SchlussSaldo.Wert);
            rsKonten.SetValue("SaldoDatum", ums.Buchungsdatum); //EndSaldoDate
            rsKonten.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
            rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
            rsKonten.Update();
          }
          else Logger.WriteLog("Parser: SaveEBICSSaldo : nicht gespeichert");
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: SaveEBICSSaldo " + e.ToString());
        MessageBox.Show(e.Message, "Parser: SaveEBICSSaldo ");
        return false;
      }
      return true;
    }
    private static bool CheckKorrekturBuchung(string LastBuchID)
    {
      string KontoID = mKontoID.ToString();
      string FirstID = m_Umsaetze[0].BuchungsID;
      Logger.WriteLog("Parser: CheckKorrekturBuchung : KontoID = " + KontoID + " : LastBuchID = " + LastBuchID + " : FirstID = " + FirstID, true);
      // Loads the stored row named LastBuchID and every row after it in BuchungsID text order,
      // which now includes the batch just written.
      using (Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + KontoID + " AND BuchungsID >= '" + SqlText(LastBuchID) + "' ORDER BY BuchungsID", m_DB))
      {
        try
        {
          if (rs.RecordCount < 1) //Banken wie Cashpol scarten die Umsätze ohne Merkmal für die aktuelle Abfrage
          {
            Logger.WriteLog("Parser: CheckKorrekturBuchung - Kein Eintrag gefunden", true);
            return true; // das hier soll keine Rolle spielen, es geht nur um eine eventuelle Korrekturbuchung 
          }
          rs.MoveFirst(); // die LastBuchID ist immer die letzte vom vorhandenen Datum, daher soll Datum selbst nicht verglichen werden
          // The first row is LastBuchID itself, so the search for the batch's first ID starts
          // after it.
          rs.MoveNext();
          rs.Find("BuchungsID", FirstID);
          if (!rs.EOF)
          {
            double dBetrag = 0;
            // The gap lies between the first new row's opening balance and the closing balance of
            // the row just before it.
            double dSaldo = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
            long lLastId = 0;
            long.TryParse(LastBuchID, out lLastId);
            lLastId++;
            // With no stored opening balance, it is derived as closing minus amount. Example:
            // closing 130.00 and amount 30.00 give 100.00.
            if (dSaldo == 0)
            {
              dSaldo = MibelixProcs.BetragWert(rs.GetValue("SaldoNach"));
              if (dSaldo != 0) dSaldo -= MibelixProcs.BetragWert(rs.GetValue("Betrag")); //von 1822 Rest Wohnungswirtschaft
            }
            
            Logger.WriteLog("Parser: CheckKorrekturBuchung - SaldoVor = " + dSaldo.ToString(), true);
            if (dSaldo != 0)
            {
              rs.MovePrevious(); //letztes Element in Db
              if (!rs.BOF)
              { 
                dBetrag = MibelixProcs.BetragWert(rs.GetValue("SaldoNach"));
                Logger.WriteLog("Parser: CheckKorrekturBuchung - SaldoNach = " + dBetrag.ToString(), true);
                if (dBetrag != 0 && dBetrag != dSaldo) //nur wenn Wert ungleich wie SaldoVor fr 1. Element in Json und nicht Null
                {
                  Logger.WriteLog("Parser: CheckKorrekturBuchung - Hinzufügen, Saldo1 =  " + dBetrag.ToString() + ", Saldo2 = " + dSaldo.ToString(), true);
                  string strBuchungsDatum = rs.GetValue("BuchungsDatum");
                  rs.AddNew();
                  // Example: a prior closing balance of 100.00 and a new opening balance of 130.00
                  // add a row of +30.00 from 100.00 to 130.00, dated like the prior row and with
                  // LeseStatus 2.
                  rs.SetLong("ID", GetMax("ID", "Umsätze", true));
                  // The ID is LastBuchID parsed as a long plus one; if it does not parse, the
                  // value is 1.
                  rs.SetValue("BuchungsID", lLastId.ToString());
                  rs.SetValue("KontoID", KontoID);
                  rs.SetValue("BuchungsDatum", strBuchungsDatum);
                  rs.SetValue("AuswDatum", strBuchungsDatum);
                  rs.SetValue("Betrag", MibelixProcs.Betrag2String(dSaldo - dBetrag));
                  rs.SetValue("SaldoVor", dBetrag.ToString());
                  rs.SetValue("SaldoNach", dSaldo.ToString());
                  rs.SetValue("VWZ", "Automat. Korrekturbuchung durch BanCo (Umsatz fehlt) Bitte holen Sie ab dem " + MibelixProcs.ConvHbci2Date(strBuchungsDatum).ToString() + " erneut Umsätze");
                  rs.SetLong("LeseStatus", 2);
                  rs.Update();
                  mKorrekturbuchungen++;
                }
              }
            }
          }
          else
          {
            Logger.WriteLog("Parser: CheckKorrekturBuchung - BuchungsID nicht gefunden ", true);
            //In diesem Falle, dass Salden angegeben sind aber die ID nicht gefunden, muss es nicht an der Abgleichroutine liegen. 
            //Wenn der älteste Buchungsstand von Banco vom berechneten Saldo abweicht, funktioniert das nicht
          }
        }
        catch (Exception e)
        {
          Logger.WriteLog("Parser: CheckKorrekturBuchung - " + rs.GetValue("BuchungsID") + Environment.NewLine + e.ToString());
          MessageBox.Show(e.Message, "Parser: CheckKorrekturBuchung ");
        }
      }
      return true;
    }
    private static bool PlanAbgleich(RecordSet rs, MibelixUmsatz ums)
    {
      try
      {
        // Abgleich holds colon-prefixed tokens such as :KTO, :BLZ, :NAM, :VWZ, :BET_GEN, :BET_MAX
        // and :BET_MIN, each adding one test.
        string sAbgl = rs.GetValue("Abgleich");
        int iTyp = rs.GetLong("typ");
        double dBet = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
        Logger.WriteLog("  PlanAbgleich : Abgleich = " + sAbgl + "         Typ = " + iTyp.ToString() + " / Bet = " + dBet.ToString());
        // Typ 40 and 41 entries with a positive amount, and Typ 32 entries with a negative amount,
        // are never matched.
        if ((iTyp == 40 || iTyp == 41) && dBet > 0)
        {
          Logger.WriteLog("  PlanAbgleich : Ausgang: Betrag positiv");
          return false;
        }
        if (iTyp == 32 && dBet < 0)
        {
          Logger.WriteLog("  PlanAbgleich : Eingang: Betrag negativ");
          return false;
        }
        if (sAbgl.Trim() == ":")
        {
          Logger.WriteLog("    Abgleich = " + sAbgl + "    diesen Eintrag nicht prüfen: ");
          return false;
        }
        // An empty Abgleich defaults by AusfTag: 0 means exact amount and 1 maximum amount, each
        // plus account and bank code. Any other AusfTag checks only account and bank code.
        if (sAbgl.Length == 0)
        {
          if (rs.GetLong("AusfTag") == 0) sAbgl = ":BET_GEN";
          if (rs.GetLong("AusfTag") == 1) sAbgl = ":BET_MAX";
          sAbgl += ":KTO:BLZ";
        }
        if (sAbgl.IndexOf(":KTO") > -1)
        {
          if (!CompareKonto(rs, ums)) return false;
          Logger.WriteLog("  PlanAbgleich: Konto: Found");
        }
        if (sAbgl.IndexOf(":BLZ") > -1)
        {
          string temp = rs.GetValue("EmpfBLZ");
          Logger.WriteLog("  PlanAbgleich: BLZ: " + ums.GegenKonto.BLZ + "/" + ums.GegenKonto.BIC + "/" + temp);
          // EmpfBLZ may hold a bank code or a BIC; equality with either one passes.
          if (ums.GegenKonto.BLZ != temp && ums.GegenKonto.BIC != temp) return false;
          Logger.WriteLog("  PlanAbgleich: BLZ: Found");
        }
        if (sAbgl.IndexOf(":NAM") > -1)
        {
          string empfname = rs.GetValue("Name").ToUpper();
          string umsname = ums.Name.GetAll("").ToUpper();
          Logger.WriteLog("  PlanAbgleich: Name: " + umsname + "/" + empfname);
          // Name and purpose are case-insensitive substring tests; the purpose is retried with
          // spaces removed from the booking's text only.
          if (umsname.IndexOf(empfname) < 0) return false;
          Logger.WriteLog("  PlanAbgleich: Name: Found");
        }
        if (sAbgl.IndexOf(":VWZ") > -1)
        {
          string umsvwz = ums.VWZ.GetAll("").ToUpper();
          string temp = rs.GetValue("VWZ").ToUpper();
          Logger.WriteLog("  PlanAbgleich: VWZ: " + umsvwz + "/" + temp);
          if (umsvwz.IndexOf(temp) < 0)
          {
            umsvwz = umsvwz.Replace(" ", "");
            if (umsvwz.IndexOf(temp) < 0) return false;
          }
          Logger.WriteLog("  PlanAbgleich: VWZ: Found");
        }
        double planbetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
        double umsbetrag = MibelixProcs.BetragWert(ums.Betrag.Wert);
        // Two negative amounts are compared by size. Example: plan -100.00 and booking -80.00
        // become 100.00 and 80.00, which pass BET_MAX and fail BET_GEN.
        if (planbetrag < 0 && umsbetrag < 0)
        {
          planbetrag = Math.Abs(planbetrag);
          umsbetrag = Math.Abs(umsbetrag);
        }
        if (sAbgl.IndexOf(":BET_GEN") > -1)
        {
          Logger.WriteLog("  PlanAbgleich: Betrag-Genau");
          if (planbetrag != umsbetrag)
          {
            return false;
          }
          Logger.WriteLog("  PlanAbgleich: Betrag: Found");
        }
        if (sAbgl.IndexOf(":BET_MAX") > -1)
        {
          Logger.WriteLog("  PlanAbgleich: Betrag-Max : " + planbetrag.ToString() + ", " + umsbetrag.ToString());
          if (planbetrag < umsbetrag)
          {
            return false;
          }
          Logger.WriteLog("  PlanAbgleich: Betrag: Found");
        }
        if (sAbgl.IndexOf(":BET_MIN") > -1)
        {
          Logger.WriteLog("  PlanAbgleich: Betrag-Min : " + planbetrag.ToString() + ", " + umsbetrag.ToString());
          if (planbetrag > umsbetrag)
          {
            return false;
          }
          Logger.WriteLog("  PlanAbgleich: Betrag: Found");
        }
        DateTime umsdat = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(ums.Buchungsdatum));
        DateTime ausfdat = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetValue("AusfDatum")));
        long abgltage = rs.GetLong("AbgleichTage");
        // Date rules apply only when the due date is later than the fixed cutoff in the code. A
        // positive AbgleichTage allows that many days either side (with 3, a booking 5 days after
        // the due date fails), -1 rejects bookings after the due date, and any other value sets no
        // limit.
        if (ausfdat > Convert.ToDateTime("01.01.2000"))
        {
          if (abgltage > 0)
          {
            if (Math.Abs(umsdat.Subtract(ausfdat).Days) > abgltage)
            {
              Logger.WriteLog("  Planung: außerhalb Zeitrahmen " + ums.Betrag.Wert.ToString() + "/" + ums.GegenKonto.Nummer + "/" + ums.GegenKonto.BLZ);
              return false;
            }
          }
          else if (abgltage == -1)
          {
            if (umsdat > ausfdat)
            {
              Logger.WriteLog("  Planung: zu spät " + ums.Betrag.Wert.ToString() + "/" + ums.GegenKonto.Nummer + "/" + ums.GegenKonto.BLZ);
              return false;
            }
          }
        }
        Logger.WriteLog("  Planung: Found " + ums.Betrag.Wert.ToString() + "/" + ums.GegenKonto.Nummer + "/" + ums.GegenKonto.BLZ);
        // A one-off plan is deleted or marked done (Status 4, with the booking's ID), depending on
        // the user option.
        if (rs.GetLong("Turnus") == 0)
        {
          if (MibelixOption.Serializer.CurUser.Option.Flag.PlanungEinmaligDelete)
          {
            Logger.WriteLog("Turnus = 0: Eintrag aus Bestand entfernen: Delete from Bestand where ID = " + rs.GetLong("ID").ToString());
            m_DB.Execute("Delete from Bestand where ID = " + rs.GetLong("ID").ToString());
          }
          else
          {
            Logger.WriteLog("  Planung als erledigt markieren");
            rs.SetLong("Status", 4);
            // Typ 32 plans also get Flags 1 when they are matched.
            if (iTyp == 32) rs.SetLong("Flags", 1);
            rs.SetValue("BuchungsID", ums.BuchungsID);
            rs.Update();
          }
        }
        else
        {
          bool bDeleted = false;
          // A recurring plan moves to its next due date unless NextTermin deleted it because that
          // date is past Letztmals.
          ausfdat = NextTermin(rs, ref bDeleted);
          Logger.WriteLog("  Datum auf nächsten Termin: " + ausfdat.ToShortDateString());
          if (!bDeleted)
          {
            rs.SetValue("AusfDatum", MibelixProcs.ConvDateString2Hbci(ausfdat.ToShortDateString()));
            if (iTyp == 32) rs.SetLong("Flags", 1);
            rs.SetValue("BuchungsID", ums.BuchungsID);
            rs.Update();
          }
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: PlanAbgleich " + e.ToString());
        MessageBox.Show(e.Message, "Parser: PlanAbgleich ");
      }
      return true;
    }
    private static bool LegitimierteEmpfaenger(Mibelix.Banco.Db.RecordSet rs, MibelixUmsatz ums)
    {
      try
      {
        // The same token checks as PlanAbgleich, without the sign rules, date window or status
        // handling; nothing in the entry changes on a match.
        string sAbgl = rs.GetValue("Abgleich").Trim();
        Logger.WriteLog("  LegitimierteEmpfaenger : Abgleich = " + sAbgl + "         Typ = " + rs.GetLong("typ").ToString() + " / Bet = " + rs.GetValue("Betrag"));

        if (sAbgl.Length == 0)
        {
          if (rs.GetLong("AusfTag") == 0) sAbgl = ":BET_GEN";
          if (rs.GetLong("AusfTag") == 1) sAbgl = ":BET_MAX";
          sAbgl += ":KTO:BLZ";
          Logger.WriteLog("  LegitimierteEmpfaenger : Abgleich = " + sAbgl);
          //Bei leerem Kontonummer und BLZ nicht suchen, sonst wird irgendeine Ums zugeordnet
          if (string.IsNullOrEmpty(rs.GetValue("EmpfKonto")) && string.IsNullOrEmpty(rs.GetValue("EmpfBLZ")))
          {
            Logger.WriteLog("  LegitimierteEmpfaenger : :KTO:BLZ = leer ");
            return false;
          }
        }
        if (sAbgl.IndexOf(":KTO") > -1)
        {
          if (!CompareKonto(rs, ums)) return false;
          Logger.WriteLog("  LegitimierteEmpfaenger: Konto: Found");
        }
        if (sAbgl.IndexOf(":BLZ") > -1)
        {
          string temp = rs.GetValue("EmpfBLZ");
          Logger.WriteLog("  LegitimierteEmpfaenger: BLZ: " + ums.GegenKonto.BLZ + "/" + ums.GegenKonto.BIC + "/" + temp);
          if (ums.GegenKonto.BLZ != temp && ums.GegenKonto.BIC != temp) return false;
          Logger.WriteLog("  LegitimierteEmpfaenger: BLZ: Found");
        }
        if (sAbgl.IndexOf(":NAM") > -1)
        {
          string empfname = rs.GetValue("Name").ToUpper();
          string umsname = ums.Name.GetAll("").ToUpper();
          Logger.WriteLog("  LegitimierteEmpfaenger: Name: " + umsname + "/" + empfname);
          if (umsname.IndexOf(empfname) < 0) return false;
          Logger.WriteLog("  LegitimierteEmpfaenger: Name: Found");
        }
        if (sAbgl.IndexOf(":VWZ") > -1)
        {
          string umsvwz = ums.VWZ.GetAll("").ToUpper();
          string temp = rs.GetValue("VWZ").ToUpper();
          Logger.WriteLog("  LegitimierteEmpfaenger: VWZ: " + umsvwz + "/" + temp);
          if (umsvwz.IndexOf(temp) < 0)
          {
            umsvwz = umsvwz.Replace(" ", "");
            if (umsvwz.IndexOf(temp) < 0) return false;
          }
          Logger.WriteLog("  LegitimierteEmpfaenger: VWZ: Found");
        }
        double planbetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
        double umsbetrag = MibelixProcs.BetragWert(ums.Betrag.Wert);
        if (planbetrag < 0 && umsbetrag < 0)
        {
          planbetrag = Math.Abs(planbetrag);
          umsbetrag = Math.Abs(umsbetrag);
        }
        if (sAbgl.IndexOf(":BET_GEN") > -1)
        {
          Logger.WriteLog("  LegitimierteEmpfaenger: Betrag-Genau");
          if (planbetrag != umsbetrag)
          {
            return false;
          }
          Logger.WriteLog("  LegitimierteEmpfaenger: Betrag: Found");
        }
        if (sAbgl.IndexOf(":BET_MAX") > -1)
        {
          Logger.WriteLog("  LegitimierteEmpfaenger: Betrag-Max : " + planbetrag.ToString() + ", " + umsbetrag.ToString());
          if (planbetrag < umsbetrag)
          {
            return false;
          }
          Logger.WriteLog("  LegitimierteEmpfaenger: Betrag: Found");
        }
        if (sAbgl.IndexOf(":BET_MIN") > -1)
        {
          Logger.WriteLog("  LegitimierteEmpfaenger: Betrag-Min : " + planbetrag.ToString() + ", " + umsbetrag.ToString());
          if (planbetrag > umsbetrag)
          {
            return false;
          }
          Logger.WriteLog("  LegitimierteEmpfaenger: Betrag: Found");
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: LegitimierteEmpfaenger " + e.ToString());
        MessageBox.Show(e.Message, "Parser: LegitimierteEmpfaenger ");
      }
      return true;
    }
    private static bool BestandAbgleich(RecordSet rs, MibelixUmsatz ums)
    {
      string item;
      double Amount;

      try
      {
        item = rs.GetValue("Betrag");
        Amount = MibelixProcs.BetragWert(item);
        long typ = rs.GetLong("Typ");
        Logger.WriteLog("  BestandAbgleich:  Betrag: " + item + "/ Typ: " + typ.ToString());
        // Bestand rows below Typ 16 hold outgoing amounts as positive numbers, so the sign is
        // flipped before the exact comparison. Example: a stored 50.00 with Typ 2 matches a
        // booking of -50.00.
        if (typ < 16L)
        {
          Amount = -Amount;
        }
        double Amount2 = MibelixProcs.BetragWert(ums.Betrag.Wert);
        if (Amount == Amount2)
        {
          if (CompareKontoBLZ(rs, ums))
          {
            Logger.WriteLog("  Bestand: Found! " + ums.Betrag.Wert + "/" + ums.GegenKonto.Nummer + "/" + ums.GegenKonto.BLZ);
            // Typ 2 and 4 entries are marked with Status 4 on a match; other types are left as
            // they are.
            if (typ == 2L || typ == 4L)
            {
              rs.SetLong("Status", 4);
              rs.Update();
            }
            return true;
          }
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: BestandAbgleich " + e.ToString());
        MessageBox.Show(e.Message, "Parser: BestandAbgleich ");
      }
      return false;
    }
    private static bool CompareKontoBLZ(RecordSet rs, MibelixUmsatz ums, bool bMustCheck = false)
    {
      bool bRet = false;
      string sKontoUms;
      string sKonto;
      string sBLZ;
      string sBLZUms;
      try
      {
        // The booking side prefers the IBAN and BIC, and falls back to account number and bank
        // code.
        sKontoUms = (!string.IsNullOrEmpty(ums.GegenKonto.IBAN)) ? ums.GegenKonto.IBAN : ums.GegenKonto.Nummer;
        sBLZUms = (!string.IsNullOrEmpty(ums.GegenKonto.BIC)) ? ums.GegenKonto.BIC : ums.GegenKonto.BLZ;
        sKonto = rs.GetValue("Kontonummer");
        sBLZ = rs.GetValue("BLZ_Konto");
        if (sKontoUms == null) return false;
        // Numeric account numbers are padded to ten digits, and values starting with DE are split
        // into account number and bank code by SepaCheck.GetKontoNrFromIBAN. So 12345 and
        // 0000012345 compare equal.
        if (sKontoUms.Length > 1)
        {
          if (SepaCheck.IsNumeric(sKontoUms)) sKontoUms = sKontoUms.PadLeft(10, '0');
          else if (sKontoUms.Substring(0, 2) == "DE") SepaCheck.GetKontoNrFromIBAN(sKontoUms, ref sKontoUms, ref sBLZUms);
        }
        if (sKonto == null) return false;
        if (sKonto.Length > 1)
        {
          if (SepaCheck.IsNumeric(sKonto)) sKonto = sKonto.PadLeft(10, '0');
          else if (sKonto.Substring(0, 2) == "DE") SepaCheck.GetKontoNrFromIBAN(sKonto, ref sKonto, ref sBLZ);
        }
        // An empty value on either side matches anything for that part; a stored row with no bank
        // code matches any bank code on the booking.
        if (sKontoUms == "" || sKonto == "") sKontoUms = sKonto = "";
        if (sBLZUms == "" || sBLZ == "") sBLZUms = sBLZ = "";
        if (sKontoUms == sKonto && sBLZUms == sBLZ)
        {
          // Every call in this file uses the default bMustCheck false, so two empty accounts also
          // count as a match.
          if (bMustCheck) bRet = sKontoUms != ""; //Bankgebühren haben Konto und BLZ leer, sonst Regel lassen
          else bRet = true;
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: CompareKontoBLZ " + e.ToString());
        MessageBox.Show(e.Message, "Parser: CompareKontoBLZ ");
      }
      return bRet;
    }
    private static bool CompareKonto(RecordSet rs, MibelixUmsatz ums, bool bMustCheck = false)
    {
      bool bRet = false;
      // Account-only form of CompareKontoBLZ, compared against the plan's EmpfKonto; the bank code
      // split from an IBAN goes into s and is not used.
      string item = (!string.IsNullOrEmpty(ums.GegenKonto.IBAN)) ? ums.GegenKonto.IBAN : ums.GegenKonto.Nummer;
      string item2 = rs.GetValue("EmpfKonto");
      string s = "";
      Logger.WriteLog("  CompareKonten: " + item + ", " + item2);
      try
      {
        if (item == null) return false;
        if (item.Length > 1)
        {
          if (SepaCheck.IsNumeric(item)) item = item.PadLeft(10, '0');
          else if (item.Substring(0, 2) == "DE") SepaCheck.GetKontoNrFromIBAN(item, ref item, ref s);
        }
        if (item2 == null) return false;
        if (item2.Length > 1)
        {
          if (SepaCheck.IsNumeric(item2)) item2 = item2.PadLeft(10, '0');
          else if (item2.Substring(0, 2) == "DE") SepaCheck.GetKontoNrFromIBAN(item2, ref item2, ref s);
        }
        if (item == "" || item2 == "")
        {
          item = item2 = "";
          Logger.WriteLog("Parser: CompareKonto : Konten leer");
        }
        if (item == item2)
        {
          if (bMustCheck) bRet = item != ""; //Bankgebühren haben Konto und BLZ leer, sonst Regel lassen
          else bRet = true;
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: CompareKonto " + e.ToString());
        MessageBox.Show(e.Message, "Parser: CompareKonto ");
      }
      return bRet;
    }
    private static DateTime NextTermin(RecordSet rs, ref bool bDeleted)
    {
      bDeleted = false;
      DateTime now = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetValue("AusfDatum")));
      DateTime temp = now;
      try
      {
        string unit = rs.GetValue("ZeitEinheit");
        long turnus = rs.GetLong("Turnus");
        if (turnus == 0L)
        {
          // A Turnus of 0 keeps the current due date.
          return now;
        }
        // M adds Turnus months and W adds Turnus weeks; Turnus 2 with W moves the date by 14 days.
        // Any other unit shows a message and returns the unchanged date.
        if (unit == "M")
        {
          temp = now.AddMonths((int)turnus);
        }
        else if (unit == "W")
        {
          temp = now.AddDays((double)((int)turnus * 7));
        }
        else
        {
          MessageBox.Show("Ungültige Zeiteinheit: " + unit, "Parser.NextTermin");
          Logger.WriteLog("Parser.NextTermin: Ungültige Zeiteinheit: " + unit);
          return now;
        }
        // If the new date lies past Letztmals, the plan row is deleted and bDeleted tells the
        // caller not to update it.
        if (rs.GetValue("Letztmals") != "")
        {
          DateTime last = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals")));
          if (temp > last)
          {
            rs.Delete(true);
            bDeleted = true;
          }
        }
      }
      catch (Exception e)
      {
        Logger.WriteLog("Parser: NextTermin " + e.ToString());
        MessageBox.Show(e.Message, "Parser.NextTermin.Catch");
      }
      return temp;
    }
    public static int GetMax(string sKey, string sTabelle, bool bPlus)
    {
      RecordSet rs = new RecordSet();
      // Highest value of sKey in sTabelle, plus one when bPlus is set, used as the next free ID.
      int iMax = rs.GetMax(sKey, sTabelle, m_DB);
      if (bPlus) iMax++;
      return iMax;
    }
    /// <summary>
    /// Status is 1 in every call in this file; pcnt is a percentage from 0 to 100 and Text is the
    /// progress message.
    /// </summary>
    public delegate void CallbackDelegate(int Status, double pcnt, string Text);
  }
}
