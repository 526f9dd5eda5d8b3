/*
 * Static helpers over the banking database in User.Db. Lookup methods reopen a RecordSet that the
 * caller passes in, leave it positioned on the row they found and return whether one was found. On
 * an error they show a message box and return false instead of throwing. New IDs come from a
 * column maximum plus one. Cleanup routines delete old fetch orders and handle expired SEPA
 * entries. ReadEmpfFavFromUms and ScanForEmpf build payee rows in Empfänger from rows in Umsätze,
 * and each new payee gets a Typ 0 template row in Zahlungen. ScanForEmpf also uses the static
 * progress and mbCancel fields.
 */
using System;
using System.Windows;
using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe {

  /// <summary>
  /// Holds no instance state apart from the progress window and the cancel flag used while
  /// ScanForEmpf runs. Each query goes to User.Db, except FindLastIDByDB, which takes its own
  /// connection.
  /// </summary>
  public static class clsDb {
    /// <summary>Bits in Konten.Abruf: was beim automatischen Abruf geholt wird (wie KontoEditAbfrage sie setzt).</summary>
    public enum kontoAbrufMask { Umsatz = 1, Saldo = 2, DAUSO = 4, TANTU = 8, Wertpapiere = 16, Kontoauszug = 32, DKBUMMonat = 64, DKBUMQuartal = 128 }

    /// <summary>
    /// Typed as object and cast back by the progress property. It is only set and read in
    /// ScanForEmpf, and only while bAlle is true.
    /// </summary>
    static object mProgress;
    static MibelixProgress progress { get { return (MibelixProgress)mProgress; } set { mProgress = value; } }

    /// <summary>
    /// Such Bank nach Id
    /// </summary>
    /// <param name="BankID"></param>
    /// <param name="rsBank"></param>
    /// <returns></returns>
    public static bool SucheBankByID(int BankID, RecordSet rsBank) {

      try {
        // Closing an open recordset first lets callers reuse one RecordSet instance across several
        // lookups.
        if(rsBank.State() == 1) rsBank.Close();
        rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + Convert.ToString(BankID), User.Db);
        rsBank.MoveFirst();
        // Stops on the first row whose ID equals BankID, so rsBank stays on that row for the
        // caller. Reaching EOF means no bank and returns false.
        while (!rsBank.EOF) {
          if (rsBank.GetLong("ID") == BankID) {
            return true;
          }
          rsBank.MoveNext();
        }
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheBankByID");
      }
      return false;
    }

    /// <summary>
    /// Konto in Datenbank suchen BLZ_Konto + KontoNr + Währung
    /// </summary>
    /// <param name="rs"></param>
    /// <param name="BLZ"></param>
    /// <param name="Konto"></param>
    /// <param name="Währung"></param>
    /// <returns></returns>
    public static bool SucheKonto(RecordSet rs, string BLZ, string Konto, string Währung = "") {

      try {
        // On success rs stays on the matching row, so callers can read the account's columns
        // straight away.
        if(rs.State() == 1) rs.Close();
        // With an empty BLZ, every account is scanned and only the account number and currency
        // decide the match.
        if(BLZ != "") rs.Open("SELECT * FROM Konten WHERE BLZ_Konto = '" + SqlText(BLZ) + "'", User.Db);
        else rs.Open("SELECT * FROM Konten", User.Db);
        // Both sides are left-padded with zeros to ten characters, so "12345" matches a stored
        // "0000012345". Numbers that are already ten characters or longer are compared unchanged.
        string s, ss = Konto.PadLeft(10, '0');
        if(!rs.EOF) {
          rs.MoveFirst();
          while(!rs.EOF) {
            s = rs.GetValue("KontoNummer").PadLeft(10, '0');
            if (s == ss) {
              // An empty currency accepts the first number match. Otherwise a row in another
              // currency is skipped, which separates accounts that share a number.
              if(Währung == "") {
                return true;
              }
              if(rs.GetValue("KontoWährung") == Währung) {
                return true;
              }
            }
            rs.MoveNext();
          }
        }
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheKonto");
      }
      return false;
    }


    /// <summary>
    /// Such nach MibelixKontoID
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="rs"></param>
    /// <returns></returns>
    public static bool SucheKontoByID(int ID, RecordSet rs) {

      try {
        if(rs.State() == 1) rs.Close();
        rs.Open("SELECT * FROM Konten WHERE ID = " + ID.ToString(), User.Db);
        // An ID that does not exist leaves the freshly opened set at EOF, which gives false.
        rs.MoveFirst();
        if(!rs.EOF) {
          return true;
        }
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheKonto");
      }
      return false;
    }

    public static bool KontoExists(int ID) {
      bool ret = false;

      // Uses its own recordset and closes it, so no caller state is touched. An error shows a
      // message and gives false.
      try {
        RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + ID, User.Db);
        rs.MoveFirst();
        if(!rs.EOF) {
          ret = true;
        }
        rs.Close();
      }
      catch(Exception ex ) {
        MessageBox.Show(ex.Message, "KontoExist");
      }
      return ret;
    }

    /// <summary>
    /// Konto nach IBAN suchen
    /// </summary>
    /// <param name="Iban"></param>
    /// <param name="rs"></param>
    /// <returns></returns>
    public static bool SucheKontoByIban(string Iban, RecordSet rs) {

      try {
        if(rs.State() == 1) rs.Close();
        // The IBAN is compared exactly as stored, with no padding or case handling, unlike the
        // account number match in SucheKonto.
        rs.Open("SELECT * FROM Konten WHERE Iban = '" + SqlText(Iban) + "'", User.Db);
        rs.MoveFirst();
        if(!rs.EOF) {
          return true;
        }
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheKontoByIban");
      }
      return false;
    }

    /// <summary>
    /// Auftrag  suchen
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="rs"></param>
    /// <returns></returns>
    public static bool sucheAuftrag(int ID, RecordSet rs) {

      try {
        if(rs.State() == 1) rs.Close();
        rs.Open("SELECT * FROM Aufträge WHERE ID = " + Convert.ToString(ID), User.Db);
        // Tests EOF straight after opening, without MoveFirst.
        return !rs.EOF;
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheAuftrag");
      }
      return false;
    }


    /// <summary>
    /// Suche nach gegebener ID in Bestand
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="rs"></param>
    /// <returns></returns>
    public static bool sucheBestand(long ID, RecordSet rs) {

      try {
        if(rs.State() == 1) rs.Close();
        rs.Open("SELECT * FROM Bestand WHERE ID = " + ID.ToString(), User.Db);
        rs.MoveFirst();
        if(!rs.EOF) {
          return true;
        }
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheBestand");
      }
      return false;
    }

    /// <summary>
    /// Suche nach ID in Empfänger
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="rs"></param>
    /// <returns></returns>
    public static bool SucheEmpfById(long ID, RecordSet rs) {

      try {
        if(rs.State() == 1) rs.Close();
        rs.Open("SELECT * FROM Empfänger WHERE ID = " + ID.ToString(), User.Db);
        // Decides by RecordCount rather than EOF. Any row counts as found.
        if(rs.RecordCount > 0) return true;
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "SucheEmpfById");
      }
      return false;
    }

    public static int FindLastID(string sTable) {
      RecordSet rs = new RecordSet();
      // Returns the table's largest ID. Callers increment it before they assign a new ID, as in
      // DatenLetzterAbrufSave and the two payee scans.
      int i = rs.GetMax("ID", sTable, User.Db);
      return i;
    }

    public static int FindLastIDByDB(Connection db, string sTable) {
      RecordSet rs = new RecordSet();
      int i = rs.GetMax("ID", sTable, db);
      return i;
    }

    /// <summary>
    /// Nächste Telefon-Buchungs-ID mit KontoID und Buchungsdatum ermitteln
    /// </summary>
    /// <param name="KontoID"></param>
    /// <param name="BuDatum"></param>
    /// <returns></returns>
    public static string GetNextBuchungsID(int KontoID, string BuDatum) {

      try {
        int i = 0;
        // Sorting by BuchungsID puts the highest existing counter for this account and date last,
        // where MoveLast picks it up.
        RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoId = " + KontoID.ToString() + " AND Buchungsdatum = '" + SqlText(BuDatum) + "' ORDER BY BuchungsID", User.Db);
        if (rs.State() == 1) {
          if (!rs.BOF && !rs.EOF)  rs.MoveLast();
          if (! rs.EOF) {
            string sB = rs.GetValue("BuchungsID");
            // Only IDs longer than eight characters carry a counter in their last four digits. If
            // the last ID is the date followed by "0007", the counter becomes 8 and the result is
            // the date plus "0008". With no rows the counter stays 0 and the result ends in
            // "0000".
            if (sB.Length > 8) {
              sB = sB.Substring(sB.Length - 4, 4);
              i = Convert.ToInt32(sB);
              i++;
            }
          }
        }
        rs.Close();
        return BuDatum + i.ToString().PadLeft(4, '0');
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "GetNextBuchungsID");
        // A failure, such as a suffix that is not numeric, returns the bare date with no counter.
        return BuDatum;
      }
    }


    /// <summary>
    /// Max Nr in ein Table suchen
    /// </summary>
    /// <param name="sTable">Tabellen-Name</param>
    /// <returns></returns>
    public static int DbGetNextNr(string sTable) {
      RecordSet rs = new RecordSet();
      // Returns the largest Nr plus one, so the result can be used directly as the next number.
      int i = rs.GetMax("Nr", sTable, User.Db);
      return i + 1;
    }

    /// <summary>
    /// Wert aus einer Liste lesen
    /// </summary>
    /// <param name="s">mit 09 getrennte Liste</param>
    /// <param name="pos">Position, Start bei 1</param>
    /// <returns></returns>
    public static string DbSplitWert(string s, int pos = 1) {
      // pos counts from 1 and must be at least 1. For "a\tb\tc", pos 2 gives "b" and pos 4 gives
      // "".
      string[] list = s.Split('\t');
      if(pos > list.Length) return "";
      return list[pos - 1];
    }

    /// <summary>
    /// Löscht alle Abruf-Aufträge,
    /// die älter als 7 Tage sind
    /// </summary>
    public static void DeleteOldAuftraege() {
      // Demo data is never changed.
      if (User.IsDemoDaten) return;

      DateTime dt = DateTime.Today.AddDays(-7);

      // Compares the date strings as text, which orders correctly because the HBCI dates in this
      // file are year-first YYYYMMDD. Only orders dated more than seven days before today match.
      string sDateWhere = " AND Datum < '" + MibelixProcs.ConvDate2Hbci(dt) + "'";
      // Limited to Typ 1 orders with one of the listed Kennung values. Other orders are kept
      // whatever their age.
      string sSql = "DELETE FROM Aufträge WHERE Typ = 1 AND " +
                    "(Kennung = 'HKSAL' OR Kennung = 'HKKAZ' OR Kennung = '" +
                    "HKCAZ' OR Kennung = 'HKDAB' OR Kennung = 'HKWPD' OR " +
                    "Kennung = 'HKTUB' OR Kennung = 'HKEKA' OR Kennung = 'HKKAU' OR " +
                    "Kennung = 'DKKKU' OR Kennung = 'DKKKS' OR Kennung = 'HKCSB' OR Kennung = 'HKCDB'  OR Kennung = 'HKDBS')" + sDateWhere;
      User.Db.Execute(sSql);
    }

    /// <summary>
    /// Abgelaufene SEPA-Sammelaufträge bereinigen:
    /// Typ 5 wird gelöscht, bei Typ 4 wird der Status auf 4 gesetzt
    /// </summary>
    public static void DeleteOldSEPATermin() {
      if (User.IsDemoDaten) return;
      bool b = false;

      RecordSet rs = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + 5.ToString() + " OR Typ = " + 4.ToString(), User.Db);

      if (rs.State() == 1) {
        Log.Add("InitUser: DeleteSEPATermin Count = " + rs.RecordCount.ToString());
        rs.MoveFirst();
        while (!rs.EOF) {
          // b decides whether the cursor is advanced. After Delete(true) MoveNext is skipped, so
          // the loop relies on the delete leaving the cursor on the following row.
          b = true;
          string sD = rs.GetValue("AusfDatum");
          // YYYYMMDD
          if (sD.Length == 8) {
            DateTime dt = MibelixProcs.ConvHbci2Date(sD);
            // Only execution dates strictly before today count as expired. An entry due today is
            // kept.
            if (dt < DateTime.Today) {
              if (rs.GetLong("Typ") == 5) {
                rs.Delete(true);
                b = false;
              }
              else if (rs.GetLong("Typ") == 4) {
                rs.SetLong("Status", 4);
                rs.Update();
              }
            }
          }
          if (b) rs.MoveNext();
        }
        rs.Close();
      }
    }

    /// <summary>
    /// In-memory copy of one payee during ReadEmpfFavFromUms. Neu marks entries whose Anzahl may
    /// still be counted, Changed marks counts that must be written back, and ID stays 0 for payees
    /// not yet stored.
    /// </summary>
    class clsEmpfDaten {
      public string Name;
      public string Konto;
      public string BLZ;
      public string Betrag = "";
      public string Währung = "";
      public string Vwz = "";
      public int Anzahl = 0;
      public bool Neu = false;
      public bool Changed = false;
      public int ID = 0;
    }

    /// <summary>
    /// Empfänger-Favoriten aus den Umsätzen der letzten zwei Jahre ermitteln
    /// </summary>
    /// <param name="bAuto"></param>
    public static void ReadEmpfFavFromUms(bool bAuto) {

      try {
        // iMax holds the highest Anzahl reached by counting and sets where the favourites loop
        // starts. Zähler counts every transaction read, for the final message.
        int iCount = 0, iErg = 0, iMax = 0;
        bool bAddNew = false;
        int Zähler = 0;
        Log.Add("ReadEmpfFav: Start");

        clsEmpfDaten ed = null;
        System.Collections.Generic.List<clsEmpfDaten> colEmpf = new System.Collections.Generic.List<clsEmpfDaten>();

        MibelixProgress frmPrg = new MibelixProgress();

        RecordSet rsZa = new RecordSet("SELECT * FROM Zahlungen WHERE ID = 0", User.Db);
        RecordSet rsEmpf = new RecordSet("SELECT * FROM Empfänger", User.Db);
        string sOldest = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddYears(-2));
        // Only transactions from the last two years are read, newest BuchungsID first, so the caps
        // further down keep the most recent ones.
        RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + sOldest + "' ORDER BY BuchungsID DESC", User.Db);

        frmPrg.Show("Empfänger-Favoriten ermitteln", "Vorhandene Empfänger lesen", false);

        Log.Add("ReadEmpfFav: Alle vorhandenen einlesen");
        rsEmpf.MoveFirst();
        while (!rsEmpf.EOF) {
          iCount++;
          // Existing payees enter the list with their stored count. Only those stored with Anzahl
          // 0 get Neu and can be counted further.
          ed = AddEmpf(colEmpf, rsEmpf.GetLong("ID"), rsEmpf.GetValue("KontoNummer"), rsEmpf.GetValue("Bankleitzahl"), rsEmpf.GetLong("Anzahl"), false);
          ed.Betrag = rsEmpf.GetValue("Betrag");
          ed.Vwz = rsEmpf.GetValue("Vwz");
          if (ed.Betrag == "" & ed.Vwz == "") {  // vorhandene leere Beträge u. VWZ beschicken
            RecordSet s = new RecordSet("SELECT * FROM Zahlungen WHERE Typ = 0 AND EmpfID = " + ed.ID.ToString(), User.Db);
            if (s.State() == 1) {
              // MoveLast takes the last Typ 0 payment row for this payee, and that amount and
              // purpose are written back to the payee at once.
              s.MoveLast();
              if (!s.EOF) {
                ed.Betrag = s.GetValue("Betrag");
                ed.Vwz = s.GetValue("Vwz");
                rsEmpf.SetValue("Betrag", ed.Betrag);
                rsEmpf.SetValue("Vwz", ed.Vwz);
                rsEmpf.Update();
              }
              s.Close();
            }
          }
          if(iCount % 10 == 0) frmPrg.Text = "Vorhandene Empfänger lesen: " + iCount.ToString();
          rsEmpf.MoveNext();
        }
        Log.Add("ReadEmpfFav: Empf.Count = " + colEmpf.Count);

        // An empty Empfänger table switches to seeding mode. New payees are then collected and
        // written, instead of only updating counts.
        if (colEmpf.Count == 0) bAddNew = true;

        iCount = 0;
        // The scan stops after 10000 transactions or once 2000 payees are in the list.
        while (!rsUms.EOF && iCount < 10000 && colEmpf.Count < 2000) {
          bool bExists = false, bIBAN = false;
          // The default is PayPal, so a transaction whose account cannot be resolved, or whose
          // lookup throws, is skipped by the test below.
          mibelixKontoTyp kt = mibelixKontoTyp.PayPal;
          Zähler++;
          string sKonto = rsUms.GetValue("KontoNummer");
          string sBlz = rsUms.GetValue("BLZ_Konto");
          try {
            // The account number and BLZ are passed by reference, so the comparison below uses the
            // values this call leaves in them.
            clsSepa.GetIBANAndBIC(ref sKonto, ref sBlz);

            KontoDaten kd = User.Konten.ItemByID(rsUms.GetLong("KontoID"));
            if (kd != null) {
              kt = kd.KontoTyp;
            }
          }
          catch (Exception ex) {
            Log.Add("ReadEmpfFav: GetIBAN: " + ex.ToString());
          }

          string GVCode = rsUms.GetValue("GVCode");


          // PayPal accounts are always skipped. In seeding mode only transactions whose GVCode
          // passes IsZahlungGVCode are used. Otherwise every transaction counts.
          if (kt != mibelixKontoTyp.PayPal & (!bAddNew | (bAddNew & IsZahlungGVCode(GVCode)))) {
            bExists = false;
            // bExists ends true only for a transaction that has account data and matches no
            // collected payee on both account and BLZ. A match instead sets bIBAN and points ed at
            // that payee.
            if (sKonto == "" && sBlz == "") {
              bExists = false;
            }
            else {
              bExists = true;
              foreach (clsEmpfDaten eded in colEmpf) {
                if (sKonto == eded.Konto && sBlz == eded.BLZ) {
                  bExists = false;
                  bIBAN = true;
                  ed = eded;
                  break;
                }
              }
            }

            // Neuen Empfänger hinzfügen
            if (bExists && bAddNew) {
              // A new payee starts with Anzahl 1 and Neu set. Without seeding mode, unknown payees
              // are ignored.
              ed = AddEmpf(colEmpf, 0, sKonto, sBlz, 1, bExists);
              ed.Name = rsUms.GetValue("Name");
              ed.Betrag = MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(rsUms.GetValue("Betrag"))));
              ed.Währung = rsUms.GetValue("Währung");
              ed.Vwz = rsUms.GetValue("Vwz");
            }
            // Anzahl erhöhen
            else if (bIBAN) {
              // Only entries marked Neu are counted. Stored payees with a non-zero Anzahl keep
              // their value.
              if (ed.Neu) {
                ed.Anzahl++;
                ed.Changed = true;
                if (ed.Anzahl > iMax) iMax = ed.Anzahl;
              }
            }
          }


          iCount++;
          if (iCount % 100 == 0) {
            // Progress is measured against the 10000-row cap, so a shorter scan never reaches 100.
            frmPrg.Progress = (double)iCount / 10000 * 100;
            frmPrg.Text = "Durchsuche Umsätze: " + iCount.ToString();
          }
          rsUms.MoveNext();
        }

        Log.Add("ReadEmpfFav: Übernehmen: " + bAddNew.ToString());
        Log.Add("ReadEmpfFav: Empf.Count = " + colEmpf.Count);

        frmPrg.Progress = 0;
        frmPrg.Text = "Favoriten übernehmen";


        if (bAddNew) {
          int iID = FindLastID("Empfänger");
          int iUltID = FindLastID("Zahlungen");
          // Payees are written in order of count, highest first. With iMax 5, all payees with
          // count 5 come first, then those with 4, down to 2. A payee seen only once is never
          // written, and the loop stops after 50.
          for (int j = iMax; j >= 2; j--) {
            for (int i = 0; i < colEmpf.Count; i++) {
              ed = colEmpf[i];
              if (ed.Anzahl == j) {
                rsEmpf.AddNew();
                iID++;
                rsEmpf.SetLong("ID", iID);
                // Typ is 2 for account values starting with "DE" and 10 for other IBANs. Otherwise
                // the column is left unset.
                if (ed.Konto.StartsWith("DE")) rsEmpf.SetLong("Typ", 2);
                else if (clsSepa.IsIBAN(ed.Konto)) rsEmpf.SetLong("Typ", 10);
                rsEmpf.SetValue("Name", ed.Name);
                rsEmpf.SetValue("KontoNummer", ed.Konto);
                rsEmpf.SetValue("Bankleitzahl", ed.BLZ);
                rsEmpf.SetValue("Betrag", ed.Betrag);
                rsEmpf.SetValue("Vwz", ed.Vwz);
                rsEmpf.SetLong("Anzahl", ed.Anzahl);
                // Each written payee gets a Typ 0 template row in Zahlungen, linked by EmpfID and
                // carrying the amount, currency and purpose.
                rsZa.AddNew();
                rsZa.SetLong("Typ", 0);
                iUltID++;
                rsZa.SetLong("ID", iUltID);
                rsZa.SetLong("EmpfID", iID);
                rsZa.SetValue("Betrag", ed.Betrag);
                rsZa.SetValue("Währung", ed.Währung);
                rsZa.SetValue("Vwz", ed.Vwz);
                iErg++;
                frmPrg.Progress = iErg / 50d * 100;
                frmPrg.Text = "Favoriten übernehmen: " + iErg.ToString();
                if (iErg >= 50) {
                  break;
                }
              }
            }
            if (iErg >= 50) {
              break;
            }
          }
          rsEmpf.Update();
          rsZa.Update();
        }
        else {

          foreach (clsEmpfDaten e in colEmpf) {
            if (e.Changed) {
              rsEmpf.MoveFirst(); // Find() funkt. nur richtig nach MoveFirst() bzw. MoveLast().
              // Only counts that changed are written, and only when the stored row is still found
              // by its ID.
              rsEmpf.Find("ID", e.ID.ToString());
              if (!rsEmpf.EOF) {
                iErg++;
                rsEmpf.SetLong("Anzahl", e.Anzahl);
                rsEmpf.Update();
              }
            }
          }
        }

        Log.Add("ReadEmpfFav: Close");
        rsEmpf.Close();
        frmPrg.Close();
        frmPrg = null;
        if (bAddNew) {
          // An automatic run that takes over nothing shows no message. Every other case reports
          // the result.
          if (bAuto && iErg == 0) {
          }
          else {
            MibelixOption.MsgBox("Die aktuellsten " + Zähler.ToString() + " Umsätze wurden durchsucht und daraus wurden " + Convert.ToString(iErg) + " Empfänger als Favoriten übernommen.");
          }
        }
        else MibelixOption.MsgBox("Die aktuellsten " + Zähler.ToString() + " Umsätze wurden durchsucht und für die vorhandenen " + Convert.ToString(colEmpf.Count) + " Empfänger wurden " + Convert.ToString(iErg) + " Favoriten ermittelt.");
        Log.Add("ReadEmpfFav: Finished ");
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "ReadEmpfFavFromUms");
        Log.Add("ReadEmpfFav: " + ex.ToString());
      }

    }

    /// <summary>
    /// Stored payees pass their own Anzahl and bNeu false, so only a stored count of 0 makes them
    /// countable.
    /// </summary>
    private static clsEmpfDaten AddEmpf(System.Collections.Generic.List<clsEmpfDaten> colEmpf, int ID, string Konto, string BLZ, int Anzahl, bool bNeu) {
      clsEmpfDaten ed = new clsEmpfDaten() { Konto = Konto, BLZ = BLZ, Anzahl = Anzahl, ID = ID };
      if (Anzahl == 0 | bNeu == true) ed.Neu = true;
      colEmpf.Add(ed);
      return ed;
    }

    private static bool IsZahlungGVCode(string GVCode) {
      // Returns true for a fixed set of ten three-character codes. Every other value, including an
      // empty string, returns false.
      switch (GVCode) {
        case ("013"): return true;
        case ("020"): return true;
        case ("077"): return true;
        case ("116"): return true;
        case ("119"): return true;
        case ("152"): return true;
        case ("166"): return true;
        case ("177"): return true;
        case ("206"): return true;
        case ("835"): return true;
        default: return false;
      }
    }

    /// <summary>
    /// Datum letztes Abrufen speichern
    /// </summary>
    /// <param name="sText"></param>
    public static void DatenLetzterAbrufSave(string sText) {
      // Only one Daten row of type LetzterAbruf is used. It is created with the next ID when it is
      // missing and overwritten later on.
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)mibelixDaten.LetzterAbruf).ToString(), User.Db);
      if (rs.EOF) {
        rs.AddNew();
        rs.SetLong("ID", FindLastID("Daten") + 1);
        rs.SetLong("Typ", (int)mibelixDaten.LetzterAbruf);
      }
      rs.SetValue("Datum", MibelixProcs.TodayHbci());
      rs.SetValue("Zeit", MibelixProcs.NowHbci());
      rs.SetValue("Daten", sText);
      rs.Update();
      rs.Close();
      // Reloading right away refreshes the fetch fields on User with the values just saved.
      DatenLetzterAbrufLoad();
    }

    /// <summary>
    /// Datum letztes Abrufen laden
    /// </summary>
    public static void DatenLetzterAbrufLoad() {
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)mibelixDaten.LetzterAbruf).ToString(), User.Db);
      if (!rs.EOF) {
        // A fetch from today is shown as a time followed by " Uhr", and an older one as a date.
        if (rs.GetValue("Datum") == MibelixProcs.TodayHbci()) User.LetzterAbrufDatum = MibelixProcs.ConvTime2String(rs.GetValue("Zeit")) + " Uhr";
        else User.LetzterAbrufDatum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum"));
        User.LetzterAbrufText = rs.GetValue("Daten");
      }
      else User.LetzterAbrufDatum = "---";
      rs.Close();
    }

    /// <summary>
    /// Bank in Medienliste eines Kontos mit sicherer Banken-ID eintragen
    /// </summary>
    /// <param name="rsKonto"></param>
    /// <param name="BankID"></param>
    /// <param name="oldBankID"></param>
    /// <returns>True, wenn es eine Änderung gab</returns>
    public static bool AddMedium(RecordSet rsKonto, int BankID, int oldBankID) {
      string s;
      long i;
      string[] list;
      bool c = false;
      // Medien is a tab-separated list of bank IDs. The account's own BankID is always placed
      // first in the rebuilt list.
      int KontoBankID = rsKonto.GetLong("BankID");


      // A BankID of 0 or less changes nothing and returns false. Any positive BankID writes and
      // updates Medien, even when the result is false.
      if (BankID > 0) {
        s = rsKonto.GetValue("Medien");
        if (s == "") {
          if (KontoBankID == BankID) {
            s = BankID.ToString();
          }
          else {
            // The account's own bank is included only if it still exists in BankDaten.
            if (BankExists(KontoBankID)) s = KontoBankID.ToString() + '\t' + BankID.ToString();
            else s = BankID.ToString();
          }
          c = true;
        }
        else {
          list = s.Split('\t');
          s = "";
          for (i = 0; i < list.Length; i++) {
            int j = MibelixProcs.StringToInt(list[i]);
            // BankID and the account's bank are skipped here because they are added again at fixed
            // places below. Banks that no longer exist are dropped.
            if (j == BankID || j == KontoBankID) {
              // nichts
            }
            else {
              if (BankExists(j)) {
                // With oldBankID 0, existing entries are kept without counting as a change.
                // Otherwise oldBankID is removed, and each kept entry sets the result to true.
                if (oldBankID == 0) s = s + '\t' + list[i];
                else if (oldBankID != j) {
                  s = s + '\t' + list[i];
                  c = true;
                }
              }
            }
          }
          // With account bank 3, BankID 7, Medien "3\t5\t9" and oldBankID 5, only 9 is kept from
          // the old list. The new value is "3\t9\t7" and the method returns true.
          if (KontoBankID == BankID) s = BankID.ToString() + s;
          else s = KontoBankID.ToString() + s + '\t' + BankID.ToString();
        }
        rsKonto.SetValue("Medien", s);
        rsKonto.Update();
      }
      return c;
    }

    public static bool BankExists(int BankID) {
      bool r = false;
      RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), User.Db);
      if (rs.State() == 1) {
        if (!rs.EOF) r = true;
        rs.Close();
      }
      return r;
    }



    public static string DatenbankName(int x) {
      // Account number 999 selects the demo database under the application data path. Otherwise
      // the archive path is used when User.Archiv is set, and the normal path when it is not.
      if (x == 999) return Global.PathAppData + @"HbDatDemo.alfdb8";
      else if (User.Archiv) return User.ArchivPfad;
      else return User.DbPath;
    }

    // Empf&auml;nger über alle Umsätze oder nur über rsUms.
    public static int ScanForEmpf(RecordSet rsUms, RecordSet rsEmpf, bool bAsk, bool bAlle) {
      // j counts the payees added. iAll is one hundredth of the transaction count and turns iCount
      // into a progress value.
      int j = 0, iCount = 0, iAll = 0;
      System.Collections.Generic.List<string> IBANs = new System.Collections.Generic.List<string>();
      bool bAdd;
      RecordSet rsZa;
      string sIBAN, sBLZ, sKt, sBIC = "";
      // Reset at the start, so an earlier cancel does not stop this run.
      mbCancel = false;

      // With bAsk and bAlle set, the user must confirm first. The answer No returns 0 without
      // changes.
      if (bAsk & bAlle) if (MibelixOption.MsgBox("Sollen jetzt alle Umsätze nach neuen Empfängern durchsucht und diese automatisch der Empfängerliste hinzugefügt werden?" + Environment.NewLine +
                                             "Dieser Vorgang kann einige Minuten dauern.", "Empfänger übernehmen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return 0;

      rsZa = new RecordSet("SELECT * FROM Zahlungen WHERE ID = 0", User.Db);

      // Array IBANs mit vorhandenen IBANs füllen
      rsEmpf.MoveFirst();
      int iUlt, iUltID;
      string sKonto;

      if (bAlle) {
        rsUms.MoveFirst();
        // With 5000 transactions iAll is 50, so iCount 2500 gives a progress of 50. Fewer than 100
        // rows give iAll 1.
        iAll = rsUms.RecordCount / 100;
        if (iAll == 0) iAll = 1;
        progress = new MibelixProgress();
        progress.Show("Empfänger übernehmen", "Durchsuchen...", false);
      }
      // Collects every known payee as an IBAN. Stored payees that are not IBANs are converted from
      // their bank code and account number, so both sides compare in the same form.
      while (!rsEmpf.EOF) {
        sIBAN = rsEmpf.GetValue("KontoNummer");
        sKonto = rsEmpf.GetValue("Bankleitzahl");

        if (clsSepa.IsIBAN(sIBAN)) IBANs.Add(sIBAN);
        else IBANs.Add(clsSepa.GetIBANandBICFromKonto(sKonto, sIBAN, ref sBIC, ""));
        rsEmpf.MoveNext();
        if (bAlle) {
          if (IBANs.Count % 100 == 0) {
            progress.Text = "Empfänger einlesen: " + IBANs.Count;
          }
        }
      }

      // vorhandene und neue IBANs vergleichen
      iUlt = FindLastID("Empfänger");
      iUltID = FindLastID("Zahlungen");

      // With bAlle set, only transactions that have both a BLZ and an account number are
      // processed. Otherwise the single current row is always processed.
      while (!rsUms.EOF) {  // Umsätze die nur eine BLZ haben brauchen nicht IBAN berechnet werden
        sIBAN = rsUms.GetValue("KontoNummer");
        sBLZ = rsUms.GetValue("BLZ_Konto");
        if (!(string.IsNullOrWhiteSpace(sBLZ) || string.IsNullOrWhiteSpace(sIBAN)) || !bAlle) {
          bAdd = true;
          if (clsSepa.IsIBAN(sIBAN)) sKt = sIBAN;
          else {
            // A BLZ and account number are converted to an IBAN, and the BIC returned replaces
            // sBLZ, so a new payee stores the BIC in Bankleitzahl.
            sKt = clsSepa.GetIBANandBICFromKonto(sBLZ, sIBAN, ref sBIC, "");
            sBLZ = sBIC;
          }

          for (int i = 0; i < IBANs.Count; i++) {
            if (IBANs[i] == sKt) {
              bAdd = false;
              break;
            }
          }

          if (bAdd) {
            rsEmpf.AddNew();
            iUlt++;
            rsEmpf.SetLong("ID", iUlt);
            rsEmpf.SetValue("Name", rsUms.GetValue("Name"));
            rsEmpf.SetValue("KontoNummer", sKt);
            rsEmpf.SetValue("Bankleitzahl", sBLZ);
            if (sKt.StartsWith("DE")) rsEmpf.SetLong("Typ", 2);
            else rsEmpf.SetLong("Typ", 3);
            rsZa.AddNew();
            iUltID++;
            rsZa.SetLong("ID", iUltID);
            rsZa.SetLong("Typ", 0);
            rsZa.SetLong("EmpfID", iUlt);
            rsZa.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(rsUms.GetValue("Betrag")))));
            rsZa.SetValue("Währung", rsUms.GetValue("Währung"));
            rsZa.SetValue("Vwz", rsUms.GetValue("Vwz"));
            j++;
            // The new IBAN goes into the known list, so the same payee appearing later in this
            // scan is not added twice.
            IBANs.Add(sKt); // neu hinzugefügte Empfänger merken
          }
        }
        iCount++;
        // Without bAlle only the current transaction is handled. The loop ends before the progress
        // window, which was never created, is touched.
        if (!bAlle) {
          break;
        }

        // mbCancel is checked once for each transaction, after that transaction has been handled.
        if (mbCancel) {
          break;
        }
        if (iCount % 20 == 0) {
          progress.Progress = (double)(iCount / iAll);
          progress.Text = "Durchsuchen: " + iCount + " Neu: " + j;
        }
        rsUms.MoveNext();
      }
      // Both recordsets are updated once the scan ends, including when it is cancelled.
      rsEmpf.Update();
      rsZa.Update();
      rsZa.Close();
      rsZa = null;
      if (bAlle) {
        progress.Close();
        progress = null;
      }
      // Without bAlle a message appears only when a payee was actually added.
      if (bAsk) {
        if (bAlle) {
          if (j > 0) MibelixOption.MsgBox("Es wurden " + j + " neue Empfänger gefunden und der Empfänger-Liste hinzugefügt.", "Empfänger");
          else MibelixOption.MsgBox("Es wurden keine neuen Empfänger gefunden.", "Empfänger");
        }
        else if (j > 0) MibelixOption.MsgBox("Der Empfänger wurde der Empfänger-Liste hinzugefügt.", "Empfänger");
      }
      return j;
    }

    /// <summary>
    /// letztes Abrufdatum einer Konto speichern
    /// </summary>
    /// <param name="KontoID"></param>
    public static void SetAuszugAbrufDatum(int KontoID) {
      // Writes today's HBCI date into AuszugDatum on the account row selected by ID.
      RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID, User.Db);
      if (rs != null) {
        rs.SetValue("AuszugDatum", MibelixProcs.TodayHbci());
        rs.Update();
        rs.Close();
      }
    }

    private static string SqlText(string s) {
      // Doubles each single quote so the value can sit inside a quoted SQL literal, for example
      // it's becomes it''s. Null becomes "".
      return s == null ? "" : s.Replace("'", "''");
    }


    /// <summary>
    /// Checked by the loop in ScanForEmpf and reset at the start of each call to it.
    /// </summary>
    private static bool mbCancel = false;


  }

}
