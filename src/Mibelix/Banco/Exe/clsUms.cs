/*
 * Static helpers for the transactions page: they turn a transaction into a planned entry or a
 * legitimized direct-debit recipient in the Bestand table, match plans against booked
 * transactions, open the split, rule, receipt-file and offline-balance dialogs, create
 * counter-bookings, mark transactions as read, and fill the split grid. The planning path runs
 * UmsZahlungErstellen → NeuePlanung or PlanEmpfLegitim → PlanCheckUms, which uses NextTermin to
 * move the stored execution date. Dates are kept as HBCI strings and converted with ConvHbci2Date
 * and ConvDate2Hbci around every calculation. The static UmsRootPath is shared state:
 * UmsBelegRootLesen or UmsBelegRootSave must set it before UmsDateiZuordnen resolves relative
 * receipt paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Import;
using Mibelix.Banco.Exe.Forms;
using System.IO;

namespace Mibelix.Banco.Exe
{
    /// <summary>Alle Prozeduren für das Page "Umsätze"</summary>
    internal static class clsUms
    {
        public static List<string> LastSuche = new List<string>();
        /// <summary>
        /// Root directory for receipt files, cached from the Daten row with Typ 10; a relative
        /// Datei value of a transaction is resolved against it.
        /// </summary>
        public static string UmsRootPath;

    /// <summary>
    /// Inserts a Bestand row with time unit "M", the given interval, and first and next execution
    /// both set to Datum. It then reopens the row by its new ID and hands it to PlanCheckUms. The
    /// return value is PlanCheckUms' result, which is false for income and expense plans even when
    /// the row was stored.
    /// </summary>
    public static bool NeuePlanung(int KontoID, string EmpfKonto, string EmpfBLZ, string Name, string Betrag, string Vwz, string Datum, int Typ, int Turnus, int KatID)
    {
      try
      {
        string sText;
        int Id;
        
        // ID = 0 yields an empty set that serves only as an insert cursor.
        RecordSet rs = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", User.Db);

        rs.AddNew();
        // The new ID is the highest existing ID plus one; the same value is reused below to reopen
        // the stored row.
        Id = clsDb.FindLastID("Bestand") + 1;
        rs.SetLong("ID", Id);
        rs.SetLong("Typ", Typ);
        rs.SetLong("KontoID", KontoID);
        rs.SetValue("EmpfKonto", EmpfKonto);
        rs.SetValue("EmpfBLZ", EmpfBLZ);
        rs.SetValue("Name", Name);
        rs.SetValue("Betrag", Betrag);
        rs.SetValue("Währung", "EUR");
        rs.SetValue("Vwz", Vwz);
        rs.SetLong("Kategorie", KatID);
        // Fixed to monthly; NextTermin accepts only "M" or "W" and rejects any other unit.
        rs.SetValue("ZeitEinheit", "M");
        rs.SetLong("Turnus", Turnus);
        rs.SetValue("Erstmals", Datum);
        rs.SetValue("AusfDatum", Datum);
        rs.SetValue("Letztmals", "");
        rs.Update();
        rs.Close();

        // Reopening gives PlanCheckUms a record set positioned on the stored row, so its Update of
        // AusfDatum changes this row.
        rs.Open("SELECT * FROM Bestand WHERE ID = " + Id.ToString(), User.Db);
        // Typ 41 shows "regelmäßige Lastschrift" and 32 "geplante Einnahme"; any other type, such
        // as 40 from UmsZahlungErstellen for a negative amount, shows "geplante Ausgabe".
        if (Typ == 41) sText = "regelmäßige Lastschrift";
        else if (Typ == 32) sText = "geplante Einnahme";
        else sText = "geplante Ausgabe";
        MibelixOption.MsgBox("Die " + sText + " wurde angelegt. Sie können diese jederzeit im Bereich 'Planung' bearbeiten.");

        bool bSave = PlanCheckUms(rs);
        rs.Close();
        return bSave;
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "modUms.NeuePlanung");
        return false;
      }
    }

    /// <summary>
    /// Same insert as NeuePlanung but with Typ 48, no time unit, interval 0 and AusfTag 2. Matching
    /// runs only when an account is given, so the result is false for a recipient without IBAN or
    /// account. Otherwise it is true only when PlanCheckUms clears marks.
    /// </summary>
    public static bool PlanEmpfLegitim(int KontoID, string EmpfKonto, string EmpfBLZ, string Name, string Betrag, string Vwz, string Datum, int KatID)
    {
      try
      {
        bool bSave = false;
        RecordSet rs = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", User.Db);

        rs.AddNew();
        int Id = clsDb.FindLastID("Bestand") + 1;
        rs.SetLong("ID", Id);
        rs.SetLong("Typ", 48);
        rs.SetLong("KontoID", KontoID);
        rs.SetValue("EmpfKonto", EmpfKonto);
        rs.SetValue("EmpfBLZ", EmpfBLZ);
        rs.SetValue("Name", Name);
        rs.SetValue("Betrag", Betrag);
        rs.SetValue("Währung", "EUR");
        rs.SetValue("Vwz", Vwz);
        rs.SetLong("Kategorie", KatID);
        // Empty unit and interval 0 are harmless here because PlanCheckUms never calls NextTermin
        // for Typ 48.
        rs.SetValue("ZeitEinheit", "");
        rs.SetLong("Turnus", 0);
        rs.SetValue("Erstmals", Datum);
        rs.SetValue("AusfDatum", Datum);
        rs.SetValue("Letztmals", "");
        rs.SetLong("AusfTag", 2);
        rs.Update();
        if (string.IsNullOrEmpty(EmpfKonto))
          MibelixOption.MsgBox("Dieser Empfänger hat keine IBAN. Deshalb ist ein automatischer Abgleich leider nicht möglich.\nEr wurde als legitimierter Empfänger angelegt.\nSie können diesen unter 'Planung' bearbeiten, um Bedingungen für eine automatische Erkennung hinzuzufügen.");
        else
        {
          MibelixOption.MsgBox("Der Empfänger wurde für Lastschriften von Ihrem Konto legitimiert. Sie können diesen unter 'Planung' bearbeiten, um z. B. einen maximalen Betrag hinzuzufügen.");
          // Unlike NeuePlanung, the record set is not reopened; PlanCheckUms reads the fields
          // straight from the row just written.
          bSave = PlanCheckUms(rs);
        }
        rs.Close();
        return bSave;
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "modUms.PlanEmpfLegitim");
        return false;
      }
    }

    /// <summary>
    /// Walks the active account's transactions and compares each with the plan's amount, account
    /// number and bank code. For Typ 48 it only collects matching IDs. For other types it moves
    /// AusfDatum forward past each matched booking and saves it. For Typ 41 and 48 it then offers
    /// to clear the direct-debit mark (Flags 1) on the matches and returns true only if that was
    /// done.
    /// </summary>
    public static bool PlanCheckUms(RecordSet rsBestand)
    {
      try
      {
        DateTime dBestand;
        DateTime dUms;
        bool bFirst;
        string sZeit;
        int turnus;
        List<int> idList = new List<int>();
        double Betrag;
        double uBet;
        string uKtoNr;
        string uBlz;
        string sStep = "Open";
        bool bIBAN = false;
        int typ = rsBestand.GetLong("Typ");

        dBestand = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("AusfDatum"));

        RecordSet rsUms;
        // Direct-debit types search every transaction marked Flags 1 regardless of date. Others
        // take bookings from five days before the planned date, e.g. AusfDatum 10 March gives
        // Buchungsdatum >= 5 March.
        if (typ == 41 | typ == 48)
          rsUms = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + User.AktivKontoId.ToString() + " AND Flags = " + 1.ToString() + " ORDER BY BuchungsID", User.Db);
        else
        {
          dUms = dBestand.AddDays(-5);
          rsUms = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + User.AktivKontoId.ToString() + " AND Buchungsdatum >= '" + MibelixProcs.ConvDate2Hbci(dUms) + "' ORDER BY BuchungsID", User.Db);
        }

        sStep = "StateOpen";
        // If the query did not open, the loop is skipped and only the message block runs.
        if (rsUms.State() == 1)
        {
          bFirst = true;


          sStep = "ZeitEinheit";
          sZeit = rsBestand.GetValue("ZeitEinheit");
          sStep = "Turnus";
          turnus = rsBestand.GetLong("Turnus");

          if (typ == 48)  
            Betrag = 0;             // Wenn ein legitimierter Empfänger ausgewählt wird, soll der Betrag nicht verglichen werden
          else
            Betrag = MibelixProcs.BetragWert(rsBestand.GetValue("Betrag"));

          string sKtoNr = rsBestand.GetValue("EmpfKonto");
          string sBLZ = rsBestand.GetValue("EmpfBLZ");
          // Normalization: an IBAN switches to IBAN comparison, while classic numbers are
          // left-padded so that "12345" equals "0000012345" and bank codes compare as eight
          // digits.
          if (sKtoNr != "")
          {
            if (clsSepa.IsIBAN(sKtoNr)) bIBAN = true;
            else sKtoNr = sKtoNr.PadLeft(10, '0');
          }
          if (sBLZ != "") sBLZ = sBLZ.PadLeft(8, '0');

          while (!rsUms.EOF)
          {
            sStep = "Do Start";
            uBet = 0;
            // With Betrag 0 (legitimized recipient), uBet stays 0 too, so any transaction amount
            // passes the comparison.
            if (Betrag != 0) uBet = MibelixProcs.BetragWert(rsUms.GetValue("Betrag"));
            uKtoNr = "";
            uBlz = "";
            // In IBAN mode, a transaction IBAN is compared directly and uBlz is set to sBLZ so the
            // bank code test always passes. A classic transaction account is first converted with
            // GetIBANAndBIC and uBlz is emptied, so it matches only when the plan's bank code is
            // empty.
            if (bIBAN)
            {
              uKtoNr = rsUms.GetValue("KontoNummer");
              if (clsSepa.IsIBAN(uKtoNr)) uBlz = sBLZ;
              else
              {
                uBlz = rsUms.GetValue("BLZ_Konto");
                clsSepa.GetIBANAndBIC(ref uKtoNr, ref uBlz);
                uBlz = "";
              }
            }
            else
            {
              // An empty plan field leaves the transaction value empty as well, so that field
              // matches anything; e.g. a plan without bank code matches on account number alone.
              if (sKtoNr != "")
              {
                uKtoNr = rsUms.GetValue("KontoNummer").PadLeft(10, '0');
              }
              if (sBLZ != "")
              {
                uBlz = rsUms.GetValue("BLZ_Konto").PadLeft(8, '0');
              }
            }
            sStep = "IF";
            // All three values must be equal, and the amounts are compared as exact doubles.
            if (uBet == Betrag & sKtoNr == uKtoNr & sBLZ == uBlz)
            {
              if (typ == 48)
              {
                idList.Add(rsUms.GetLong("ID"));
              }
              else
              {
                dUms = MibelixProcs.ConvHbci2Date(rsUms.GetValue("Buchungsdatum"));
                if (typ == 41)
                {
                  sStep = "Typ Las";
                  // For the first match of a regular debit, a planned date after the booking is
                  // stepped back by whole intervals until it is within five days or no longer
                  // later. E.g. 15 Jun monthly against a booking on 14 Mar steps to 15 May, 15
                  // Apr, then 15 Mar and stops on the one-day gap.
                  if (bFirst)
                  {
                    bFirst = false;
                    if (dUms < dBestand && turnus > 0)
                    {
                      do
                      {
                        DateTime? temp = NextTermin(dBestand, sZeit, turnus, true);
                        if (!temp.HasValue) break;
                        dBestand = temp.Value;
                        if (System.Math.Abs(dBestand.Subtract(dUms).Days) < 5)
                          break;
                      }
                      while (dBestand > dUms);
                    }
                  }
                }

                sStep = "Next";
                // A planned date within five days of the booking counts as paid and moves one
                // interval on. One that lies before the booking is stepped forward and retried,
                // and one that lies later stays. E.g. planned 1 Apr and booked 3 Apr gives a gap
                // of 2, so the new date is 1 May.
                while (true)
                {
                  if (System.Math.Abs(dBestand.Subtract(dUms).Days) < 5)
                  {
                    // Abbuchung lt. Umsatzliste vorhanden
                    if (rsUms.GetLong("Flags") == 1)
                    {
                      // Only marked bookings are collected; for non-debit types the query does not
                      // filter on Flags, so unmarked matches still move the date.
                      idList.Add(rsUms.GetLong("ID"));
                    }

                    // Moving one interval past the matched booking means the next booking in ID
                    // order is compared with the following due date.
                    dBestand = NextTermin(dBestand, sZeit, turnus, false).Value;
                    break;
                  }
                  else if (dBestand < dUms && turnus > 0)
                  {
                    DateTime? temp = NextTermin(dBestand, sZeit, turnus);
                    if (!temp.HasValue) break;
                    dBestand = temp.Value;
                  }
                  else
                  {
                    break;
                  }
                }

                sStep = "Update";
                // Written after every match, so the row finally holds the due date after the last
                // matched booking.
                rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dBestand));
                rsBestand.Update();
              }
            }
            rsUms.MoveNext();
          }
        }

        sStep = "Meldung";
        // Only the debit types report; other types end with false.
        if (typ == 41 || typ == 48)
        {
          if (idList.Count > 0)
          {
            if (MibelixOption.MsgBox("Es wurden " + idList.Count.ToString() + " passende markierte Lastschriften in den vorhandenen Umsätzen gefunden.\nSoll die Markierung dieser Lastschriften entfernt werden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
              // A second pass rewinds the same record set and resets Flags on each row whose ID
              // was collected; one Update after the loop writes the changes.
              rsUms.MoveFirst();
              while (!rsUms.EOF)
              {
                for (int j = 0; j < idList.Count; j++)
                {
                  if (idList[j] == rsUms.GetLong("ID"))
                  {
                    // remove last bot flag
                    rsUms.SetLong("Flags", 0);
                  }
                }
                rsUms.MoveNext();
              }
              rsUms.Update();
              rsUms.Close();
              return true;
            }
          }

          rsUms.Close();
        }
        return false;
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "modUms.PlanCheckUms");
        return false;
      }
    }

    /// <summary>
    /// Adds Turnus months for "M" or Turnus weeks for "W"; bBack negates the interval to step
    /// backwards. Any other unit shows a message and returns null, which the callers' HasValue
    /// checks treat as a stop. AddMonths clamps the day, e.g. 31 Jan plus one month gives the last
    /// day of February.
    /// </summary>
    private static DateTime? NextTermin(DateTime Datum, string Zeit, int Turnus, bool bBack = false)
    {
      if (bBack) Turnus = -Turnus;
      if (Zeit == "M") return Datum.AddMonths(Turnus);
      else if (Zeit == "W") return Datum.AddDays(Turnus * 7);
      else
      {
        MibelixOption.MsgBox("Ungültige Zeiteinheit: " + Zeit, "NextTermin");
        return null;
      }
    }

    /// <summary>
    /// Moves AusfDatum forward by one interval and saves it only when the new date is later; an
    /// interval of 0 does nothing, and a negative one gives an earlier date that is not stored.
    /// </summary>
    public static void PlanNextTermin(RecordSet rsBestand)
    {
      try
      {
        DateTime dOld;
        DateTime dNew;

        string sZeit = rsBestand.GetValue("ZeitEinheit");
        int turnus = rsBestand.GetLong("Turnus");

        if (turnus != 0)
        {
          dOld = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("AusfDatum"));
          dNew = NextTermin(dOld, sZeit, turnus).Value;
          if (dNew > dOld)
          {
            rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dNew));
            rsBestand.Update();
          }
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "modUms.PlanNextTermin");
      }
    }

    /// <summary>
    /// Hands the record set, its amount, booking ID and account to the split dialog and detaches
    /// the record set after the dialog closes; the dialog's Result is returned.
    /// </summary>
    public static bool UmsSplitEdit(RecordSet rsUms)
    {
      try
      {
        frmSplitbuchung dlg = new frmSplitbuchung();
        dlg.rsUms = rsUms;
        dlg.Betrag = MibelixProcs.BetragWert(rsUms.GetValue("Betrag"));
        dlg.BuchungsID = rsUms.GetValue("BuchungsID");
        dlg.KontoID = rsUms.GetLong("KontoID");

        dlg.ShowDialog();
        dlg.rsUms = null;

        return dlg.Result;
      }
      catch (Exception e)
      {
        System.Windows.MessageBox.Show(e.ToString(), "UmsSplitEdit");
        return false;
      }

    }

    /// <summary>
    /// Opens the rule editor for this transaction's ID and returns whether it was confirmed.
    /// </summary>
    public static bool UmsSplitRegel(RecordSet rsUms)
    {
      frmRegelEdit dlg = new frmRegelEdit(4, rsUms.GetLong("ID"));
      dlg.ShowDialog();
      return dlg.DialogResult.Value;
    }

    /// <summary>
    /// Runs only when the receipt-assignment function is allowed. It shows the stored path
    /// (relative paths resolved against UmsRootPath) in the dialog and stores the chosen path,
    /// relative to the root when the user asks for that. It returns true only when the dialog was
    /// confirmed and the value saved.
    /// </summary>
    public static bool UmsDateiZuordnen(RecordSet rsUms)
    {
      string sFile;

      if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.MaskenBelegZuordnen, true))
      {
        sFile = rsUms.GetValue("Datei");
        bool bRelRoot;
        // bRelRoot is true whenever some file is already stored, rooted or not, and false for a
        // transaction without a file.
        if (sFile == "")
        {
          bRelRoot = false;
        }
        else
        {
          if (!Path.IsPathRooted(sFile)) sFile = MibelixOption.GetFullPath(UmsRootPath, sFile);
          bRelRoot = true;
        }

        frmUmsBelegPfad dlg = new frmUmsBelegPfad(bRelRoot, sFile);
        dlg.RootPath = UmsRootPath;
        dlg.Pfad = sFile;
        dlg.ShowDialog();
        if (dlg.Result)
        {
          sFile = dlg.Pfad;
          if (dlg.Relativ && sFile != "")
          {
            // The root is saved first because UmsBelegRootSave updates UmsRootPath, which
            // GetRelativePath uses next.
            UmsBelegRootSave(dlg.RootPath);
            sFile = MibelixOption.GetRelativePath(dlg.Pfad, UmsRootPath);
          }
          rsUms.SetValue("Datei", sFile);
          rsUms.Update();
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Loads the Daten column of the Typ 10 row into UmsRootPath, from the row the new record set
    /// is on.
    /// </summary>
    public static void UmsBelegRootLesen()
    {
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 10.ToString(), User.Db);

      UmsRootPath = rs.GetValue("Daten");
      rs.Close();
      rs = null;
    }

    /// <summary>
    /// Adds a Typ 10 row with a fresh ID when the cached root is empty or no row exists; otherwise
    /// it overwrites the found row. Either way, the cache is set to the new path.
    /// </summary>
    public static void UmsBelegRootSave(string Pfad)
    {
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 10.ToString(), User.Db);

      if (UmsRootPath == "" || rs.EOF)
      {
        rs.AddNew();
        rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
        rs.SetLong("Typ", 10);
      }
      rs.SetValue("Daten", Pfad);
      UmsRootPath = Pfad;
      rs.Update();
      rs.Close();
      rs = null;
    }

    /// <summary>
    /// Dispatches by flags: bLegitim creates a legitimized recipient. bEdit with bPlanung opens the
    /// planning form prefilled, and bEdit alone opens the payment form. Without bEdit a plan is
    /// created directly via NeuePlanung. Only the legitimization and NeuePlanung paths can return
    /// true.
    /// </summary>
    public static bool UmsZahlungErstellen(RecordSet rsUms, bool bPlanung, bool bEdit, int Turnus = 0, bool bLegitim = false)
    {
      string sKtoNr, sBLZ;
      string sBet = "";
      string sVwz;
      double Betrag;
      string sTyp;
      bool bLast = false;

      sKtoNr = rsUms.GetValue("KontoNummer");
      sBLZ = rsUms.GetValue("BLZ_Konto");
      string sName = rsUms.GetValue("Name");
      // The amount is copied only for planning or when ZahlEmpfBetrag is set; otherwise sBet stays
      // empty.
      if (MibelixOption.Flag.ZahlEmpfBetrag | bPlanung)
      {
        sBet = rsUms.GetValue("Betrag");
      }

      Betrag = MibelixProcs.BetragWert(sBet);
      sVwz = rsUms.GetValue("Vwz");

      // The legitimization path returns here, whichever other flags were passed.
      if (bLegitim)
      {
        // Legitimierten Empfänger erstellen
        if (PlanEmpfLegitim(User.AktivKontoId, sKtoNr, sBLZ, sName, sBet, sVwz, rsUms.GetValue("Buchungsdatum"), rsUms.GetLong("Kategorie")))
          return true;
        else
        {
          // Wenn das Häkchen bei Lastschrift war, soll es entfernt werden
          if (rsUms.GetLong("Flags") == 1)
          {
            // PlanEmpfLegitim returned false because nothing was cleared, so this transaction's
            // own debit mark is removed instead.
            rsUms.SetLong("Flags", 0);
            rsUms.Update();
            return true;
          }
          else return false;
        }
      }

      if (bPlanung)
      {
        sTyp = rsUms.GetValue("GVCode");
        // A transaction counts as a direct debit when its GV code is 004, 005 or 105 or it carries
        // Flags 1. This is checked only with bPlanung, so otherwise the type below follows the
        // amount sign alone.
        if (sTyp == "004" | sTyp == "005" | sTyp == "105" || rsUms.GetLong("Flags") == 1) bLast = true;
      }
      if (bEdit)
      {
        if (bPlanung)
        {
          clsPages.PlanungAusDaten(User.AktivKontoId, sKtoNr, sBLZ, sName, sBet, sVwz, rsUms.GetValue("Buchungsdatum"), bLast);
        }
        else
        {
          CheckEditZahlung(ref sVwz, ref sBet);
          // The IBAN form is used only when the account number is an IBAN; empty or classic
          // numbers go to the classic form.
          if (sKtoNr == "" || !clsSepa.IsIBAN(sKtoNr)) clsPages.ZahlungAusDaten(User.AktivKontoId, sKtoNr, sBLZ, sName, sBet, sVwz, rsUms.GetLong("Kategorie"), false);
          else clsPages.ZahlungAusIBAN(User.AktivKontoId, sKtoNr, sBLZ, sName, sBet, sVwz, rsUms.GetLong("Kategorie"));
        }
      }
      else
      {
        int typ;
        // A debit gives 41, an amount below zero gives 40, and zero or positive gives 32.
        if (bLast) typ = 41;
        else if (Betrag < 0) typ = 40;
        else typ = 32;
        return NeuePlanung(User.AktivKontoId, sKtoNr, sBLZ, sName, sBet, sVwz, rsUms.GetValue("Buchungsdatum"), typ, Turnus, rsUms.GetLong("Kategorie"));
      }
      return false;
    }

    /// <summary>
    /// Splits the purpose text at tabs, trims each part and drops "VERWENDETE TAN" parts of 16 to
    /// 25 characters. E.g. "Verwendete TAN 123456" has 21 characters and is removed. It then
    /// optionally appends a configured text and subtracts a configured amount.
    /// </summary>
    private static void CheckEditZahlung(ref string sVwz, ref string sBet)
    {
      // Suche nach der Zeichenfolge "Verwendete TAN" in Vwz
      double betrag;
      double bet;
      string[] vwz;
      bool bChange = false;
      StringBuilder sb = new StringBuilder();

      vwz = sVwz.Split('\t');
      if (vwz.Length > 0)
      {
        for (int j = 0; j < vwz.Length; j++)
        {
          vwz[j] = vwz[j].Trim();
          if (vwz[j].Length > 15)
          {
            if (vwz[j].ToUpper().StartsWith("VERWENDETE TAN"))
            {
              if (vwz[j].Length < 26)
              {
                vwz[j] = "";
                bChange = true;
              }
            }
          }
          if (vwz[j] != "")
          {
            if (sb.Length > 0) sb.Append('\t');
            sb.Append(vwz[j]);
          }
        }
      }
      // The rebuilt text (trimmed, empty parts removed) replaces the original only when a TAN part
      // was dropped; otherwise the purpose stays exactly as it was.
      if (bChange) sVwz = sb.ToString();

      if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmsZahlVWZHinzufuegen))
      {
        // Appended with a tab separator even when the purpose is empty, which then starts with a
        // tab.
        sVwz += "\t" + MibelixOption.Setting.UmsZahlVWZHinzu;
      }
      if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ZahlMwStAbziehen))
      {
        // The configured amount is taken off the absolute amount when it lies between 0 and 10000.
        // E.g. -119.00 with a setting of 19 becomes 100.00, so the sign is not kept.
        betrag = System.Math.Abs(MibelixProcs.BetragWert(sBet));
        bet = MibelixProcs.BetragWert(MibelixOption.Setting.UmsZahlBetragAb);
        if (bet > 0 & bet < 10000)
        {
          betrag -= bet;
          sBet = MibelixProcs.Betrag2String(betrag);
        }
      }
    }

    /// <summary>
    /// Creates a counter-booking on KontoID with the negated amount and the source's dates and
    /// purpose, and links both rows through UmbID. With bZusatz the link points to rsOrig and the
    /// currency is EUR; otherwise to rsUms with its currency. Balances are then recalculated and
    /// the account list is refreshed.
    /// </summary>
    public static void DoUmbuchung(int KontoID, RecordSet rsUms, bool bZusatz, RecordSet rsOrig = null)
    {
      try
      {
        int Id;
        // bZusatz always creates a new row; otherwise a non-zero UmbID means a counter-booking
        // already exists and only a message is shown.
        if (bZusatz) Id = 0; else Id = rsUms.GetLong("UmbID");

        if (Id == 0)
        {
          RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", User.Db);
          rs.AddNew();
          rs.SetLong("ID", clsDb.FindLastID("Umsätze") + 1);
          rs.SetLong("KontoID", KontoID);
          rs.SetValue("Vwz", rsUms.GetValue("Vwz"));
          rs.SetValue("Buchungsdatum", rsUms.GetValue("Buchungsdatum"));
          rs.SetValue("WertstellungsDatum", rsUms.GetValue("WertstellungsDatum"));
          rs.SetValue("AuswDatum", rsUms.GetValue("Buchungsdatum"));
          // The amount is negated, e.g. 25.00 on the source becomes -25.00 on the counter-booking.
          rs.SetValue("Betrag", MibelixProcs.Betrag2String(-MibelixProcs.BetragWert(rsUms.GetValue("Betrag"))));
          // The booking ID is derived from the target account and booking date so the new row
          // sorts among that day's bookings.
          rs.SetValue("BuchungsID", clsDb.GetNextBuchungsID(KontoID, rsUms.GetValue("Buchungsdatum")));
          rs.SetValue("Name", "");
          rs.SetValue("Buchungstext", "");
          if (bZusatz)
          {
            rs.SetLong("UmbID", rsOrig.GetLong("ID"));
            rs.SetValue("Währung", "EUR");
          }
          else
          {
            rs.SetLong("UmbID", rsUms.GetLong("ID"));
            rs.SetValue("Währung", rsUms.GetValue("Währung"));
          }
          rs.SetValue("BLZ_Konto", "");
          rs.SetValue("KontoNummer", "");
          rs.SetValue("MandatsRef", "");
          rs.SetValue("EndToEndId", "");
          rs.SetValue("KontoWährung", "");
          rs.SetValue("Referenz", "");
          rs.SetValue("BankReferenz", "");
          rs.SetValue("Primanota", "");
          rs.SetValue("Zusatz", "");
          rs.SetValue("GläubigerID", "");
          rs.SetValue("SEPA", "");
          rs.Update();

          if (bZusatz)
          {
            // The back-link is set after rs.Update, so rs holds the new row's ID.
            rsOrig.SetLong("UmbID", rs.GetLong("ID"));
            rsOrig.Update();
          }
          else
          {
            rsUms.SetLong("UmbID", rs.GetLong("ID"));
            rsUms.Update();
          }
          rs.Close();

          // Balances of the target account are recalculated from the source's booking date onward.
          MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, rsUms.GetValue("Buchungsdatum"));
          User.FillKonten();
          MibelixOption.MsgBox("Die Gegenbuchung wurde angelegt");
        }
        else MibelixOption.MsgBox("Zu dieser Buchung existiert bereits eine Gegenbuchung!");
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "DoUmbuchung");
      }
    }

    /// <summary>
    /// After confirmation, every unread row (LeseStatus 1) of all accounts goes through ReadRS and
    /// the current page is refreshed.
    /// </summary>
    public static void AllRead()
    {
      try
      {
        MessageBoxResult res;

        res = MessageBox.Show("Möchten Sie alle Umsätze aller Konten als gelesen markieren?", "Umsätze gelesen", MessageBoxButton.YesNo);
        if (res == MessageBoxResult.Yes)
        {
          RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE LeseStatus = " + 1.ToString(), User.Db);
          ReadRS(rs);
          Global.CurrentPage.Aktualisiere();
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "clsUms.AllRead");
      }
    }

    public static void KontoAllRead(int KontoID)
    {
      try
      {
        if (MibelixOption.MsgBox("Möchten Sie alle Umsätze des Kontos " + User.Konten.ItemByID(KontoID).KontoName + " als gelesen markieren?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + KontoID + " AND LeseStatus = " + 1.ToString(), User.Db);
          ReadRS(rs);
          Global.CurrentPage.Aktualisiere();
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "clsUms.KontoAllRead");
      }
    }

    /// <summary>
    /// Marks one transaction by ID; unlike the two bulk methods it does not refresh the current
    /// page.
    /// </summary>
    public static void MarkAsRead(int UmsID)
    {
      try
      {
        RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + UmsID, User.Db);
        ReadRS(rs);
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "clsUms.KontoAllRead");
      }
    }
    
    /// <summary>
    /// Sets LeseStatus 0 on every row and writes all changes with one Update after the loop. A
    /// progress window appears only for more than 50 rows. It then refreshes the new-transaction
    /// count and the account list.
    /// </summary>
    private static void ReadRS(RecordSet rs)
    {
      MibelixProgress pBar = new MibelixProgress();
      int l = rs.RecordCount;
      if (l > 50)
      {
        pBar.Show("Umsätze", "als gelesen markieren", true);
      }
      while (!rs.EOF)
      {
        rs.SetLong("LeseStatus", 0);
        if (l > 50)
        {
          if (rs.Position % 10 == 0)
          {
            // Integer arithmetic before the cast, e.g. position 10 of 60 rows gives 900 / 60 = 15;
            // updates occur at every tenth position and reach at most 90 until the final write.
            pBar.Progress = (double)(90 * rs.Position / l);
          }
        }
        rs.MoveNext();
      }
      if (l > 50)
      {
        pBar.Text = "Datenbank aktualisieren. Bitte warten ...";
        pBar.Progress = 90;
      }
      rs.Update();
      pBar.Progress = 100;
      rs.Close();
      clsAnzeige.ZeigeAnzahlNeueUmsätze();
      Global.MainWin.RefreshKonten(true);
      pBar.Close();
      pBar = null;
    }

    /// <summary>
    /// Edits the starting balance of an offline account. Without transactions the account's own
    /// Saldo is changed in the table and in KontoDaten. Otherwise SaldoVor of the first booking by
    /// BuchungsID is changed and the running balances are recalculated. It returns true for a
    /// stored or unchanged non-empty value, and false for an empty entry, a missing account or a
    /// non-offline account.
    /// </summary>
    public static bool UmsOfflineSaldo(int KontoID, bool bFirst = false)
    {
      KontoDaten kto;

      string s;
      string Saldo;
      RecordSet rsUms = null;

      kto = User.Konten.ItemByID(KontoID);

      if (kto == null)
      {
        MibelixOption.MsgBox("Offline-Konto nicht vorhanden oder nicht aktiv.");
        return false;
      }
      else if (kto.KontoTyp == mibelixKontoTyp.Offline)
      {
        s = MibelixProcs.GetLastUmsDatum(KontoID, User.Db, User.IsSqlServer);
        // No last transaction date means the account has no bookings, so the account balance
        // itself is edited.
        if (s == "") Saldo = kto.Saldo;
        else
        {
          rsUms = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID", User.Db);
          if (rsUms.State() == 1)
          {
            rsUms.MoveFirst();
            Saldo = rsUms.GetValue("SaldoVor");
          }
          else
          {
            MibelixOption.MsgBox("Umsatz nicht gefunden");
            return false;
          }
        }
        // Dialog
        frmOfflineSaldo dlg = new frmOfflineSaldo();
        dlg.Saldo = Saldo;
        dlg.First = bFirst;
        dlg.ShowDialog();

        // An empty or unchanged entry stores nothing; the record set is closed only on the path
        // that opened it.
        if (dlg.Saldo == "" || Saldo == dlg.Saldo)
        {
          if (s != "")
          {
            rsUms.Close();
          }
          if (dlg.Saldo != "") return true;
          else return false;
        }
        else
        {
          Saldo = dlg.Saldo;
          if (s == "")
          {
            RecordSet rsKto = new RecordSet();
            if (clsDb.SucheKontoByID(KontoID, rsKto))
            {
              rsKto.SetValue("Saldo", Saldo);
              rsKto.Update();
              rsKto.Close();
            }
            kto.Saldo = Saldo;
          }
          else
          {
            // SaldoVor of the first booking is overwritten, and UmsBerechneSaldoAb then
            // recalculates the following balances.
            rsUms.SetValue("SaldoVor", Saldo);
            rsUms.Update();
            rsUms.Close();
            MibelixProcs.UmsBerechneSaldoAb(KontoID, User.Db, "");
          }
          return true;
        }
      }
      else
      {
        MibelixOption.MsgBox("Dieses Konto ist kein Offline-Konto.");
        return false;
      }
    }

    /// <summary>
    /// Fills the grid with the split entries (UmsZusatz Typ 1) for this booking ID and account, and
    /// keeps bit 2 of EditStatus in step with whether any exist. It returns the sum of their
    /// amounts, e.g. splits of 10.00 and 15.50 give 25.50; it returns 0 when there are none or an
    /// error occurs.
    /// </summary>
    public static double zeigeSplitBuchung(MibelixDataGrid grd, RecordSet rsUms)
    {
      double sum = 0;
      try
      {
        grd.Init(MibelixGridBase.eModus.Splitbuchung);

        string s;
        int gridIndex = 0;

        // A null booking ID becomes empty and apostrophes are doubled so the value stays inside
        // the SQL string literal.
        RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + (rsUms.GetValue("BuchungsID") ?? "").Replace("'", "''") + "' AND Typ = " + 1.ToString() + " AND KontoID = " + rsUms.GetLong("KontoID"), User.Db);
        if (rs.State() == 1)
        {
          rs.MoveFirst();
          if (rs.EOF)
          {
            // No split entries: bit 2 is cleared with the mask 0xFFFD, e.g. EditStatus 6 becomes
            // 4.
            rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") & 0xFFFD);
            rsUms.Update();
          }
          else
          {
            // The flag is written only when bit 2 is not yet set, so repeated display causes no
            // extra update.
            if ((rsUms.GetLong("EditStatus") & 2) == 0)
            {
              rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") | 2);
              rsUms.Update();
            }
            while (!rs.EOF)
            {
              // The grid grows one row per entry, and RowData stores the UmsZusatz ID for that
              // row.
              grd.Rows = gridIndex + 1;
              grd.SetText(gridIndex, 0, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
              grd.SetText(gridIndex, 1, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
              grd.SetText(gridIndex, 2, clsDb.DbSplitWert(rs.GetValue("Notiz"), 1));
              grd.SetText(gridIndex, 3, User.Kategorien.NameByID(rs.GetLong("Kategorie")));
              s = rs.GetValue("Betrag");
              grd.SetText(gridIndex, 4, s);
              sum += MibelixProcs.BetragWert(s);
              grd.SetRowData(gridIndex, rs.GetLong("ID"));
              gridIndex += 1;
              rs.MoveNext();
            }
          }
          rs.Close();
        }
        // Called even when the query returned nothing, so the grid is bound with whatever rows
        // were set.
        grd.SetItemSource();
        return sum;
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "zeigeSplitbuchung");
        return 0;
      }
    }
  }
}
