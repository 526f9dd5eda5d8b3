/*
 * Brings the database in line with the parameter data of the current HBCI dialog.
 * HbCheckParamUpdate is the entry point. Unless an extra medium is being added and the UPD has
 * changed, HbNeueUPD writes new or refreshed account rows, and a dialog lists the new accounts if
 * any were added. Next, BPD version and GVs go to the bank row, and finally CheckTANVerf checks
 * the selected TAN method. HbNeueUPD first makes duplicate UPD accounts distinct (CheckDoubleKto),
 * then classifies each account with CheckKontoNew, whose SucheKonto scans leave the Konten cursor
 * on the matching row. Everything relies on shared state in Global (Hb, BankId, Db, BankFlags).
 */
using System;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
  //=======================================================
  static class clsParams
  //=======================================================
  {
  //-------------------------------------------------------
  public static void HbCheckParamUpdate(int BankID, bool bFirstInit = false)
  //-------------------------------------------------------
  {
    // Account processing is skipped entirely while HbciAddMedium is set.
    if (!Global.HbciAddMedium)  // bzw. "nur UPD"
    {
      if (Global.Hb.Parameter.UPDChanged)
      {
        clsBank bank = Global.BankSend.ItemByid(BankID);
        // A bank missing from BankSend passes flags 0 to the dialog.
        int bankFlags = (bank == null) ? 0 : bank.Flags;

        // The dialog appears only when HbNeueUPD reports at least one added account row.
        if (HbNeueUPD())  //hier werden neue Konten in die DB geschrieben, sofern es welche gibt
        {
          zeigeNeueKonten(bankFlags);
        }
      }
    }

    Mibelix.Banco.Db.RecordSet rsBanken = new Mibelix.Banco.Db.RecordSet();
    // The bank row is looked up by the BankID argument, while HbNeueUPD and CheckTANVerf use
    // Global.BankId.
    if (clsDb.SucheBankByID(BankID, rsBanken))
    {
      //eventuell neue BPD in DB schreiben
      string gvs = rsBanken.GetValue("GVs");
      // Both operands of | are evaluated; BPD is written when it changed or stored GVs are empty,
      // but only with a positive BPDVersion.
      if (Global.Hb.Parameter.BPDChanged | (gvs == ""))
      { if (Global.Hb.User.BPDVersion > 0)
        {
          Log.Add("Neue BPD in DB schreiben: " + Global.Hb.User.BPDVersion);
          rsBanken.SetLong( "BPDVersion", Global.Hb.User.BPDVersion);
          rsBanken.SetValue("GVs", Global.Hb.Parameter.BPD().GetValue(DrateNia.enBPDValues.mibelixBPDGVs));
          rsBanken.Update();
        }
      }

      rsBanken.Close(); 
    }
    else
    {
      Log.Add("CheckParamUpdate: Bank not found! " + BankID);
    }
    // The TAN check runs whether or not the bank row was found.
    CheckTANVerf(bFirstInit); //TAN-Verfahren prüfen bzw. ggf. auswählen
  }

  //-------------------------------------------------------
  public static bool HbNeueUPD()
  //-------------------------------------------------------
  {
    string BLZ; string Konto; string Currency; string UnterKonto;
    bool newAcc;
    string gvs;
    bool OkBank, dbOK;
    bool bOK = false;
    int ri;

    try
    {
      Log.Add("---Neue UPD---");
      // New accounts are allowed during first init or admin mode, or when the value-8 bit of
      // Global.BankFlags is clear; e.g. BankFlags 8 outside init/admin gives false, so new
      // accounts are only logged.
      OkBank = ((clsFirstInit.IsInit | clsHbciAdmin.IsAdmin) | ((Global.BankFlags & 8) == 0));
      Log.Add("  Neue Konten hinzufügen = " + Convert.ToString(OkBank));

      // Runs before the loop so duplicate UPD entries already carry their adjusted UnterKonto when
      // compared with the database.
      CheckDoubleKto();  //identische Konten nur einmal anlegen (z.B. CCB Volksbank)

      // New rows get consecutive IDs after the highest existing one, e.g. last ID 41 yields 42,
      // 43; the same value goes into Nr.
      ri = clsDb.FindLastID("Konten");

      Mibelix.Banco.Db.RecordSet rsBanken = new Mibelix.Banco.Db.RecordSet();
      // The whole Konten table is loaded; SucheKonto moves this cursor, so the SetValue calls
      // below write to the matched row, or to the AddNew row for a new account.
      Mibelix.Banco.Db.RecordSet rsKonten = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Konten", Global.Db);

      //Kontenliste in HBCI durchgehen
      for (int i = 1; i <= Global.Hb.Parameter.Konto.Count; i++)
      {
        EvviDex.EinKonto acc = Global.Hb.Parameter.Konto[i];

        Konto = acc.Nummer;
        BLZ = acc.BLZ;
        Currency = acc.Währung;
        UnterKonto = acc.UnterKonto;
        newAcc = CheckKontoNew(rsKonten, BLZ, Konto, Currency, UnterKonto, out dbOK);

          // A new account without permission is only logged; no row is written for it.
          if (newAcc & !OkBank)
          {
            Log.Add("Konto wäre neu : " + BLZ + "/" + Konto + "/" + UnterKonto + "/" + Currency + " (nicht hinzugefügt)");
          }
          else if (dbOK)
          {
            // The bank row is searched again for each account and closed at the end of each
            // iteration.
            if (clsDb.SucheBankByID(Global.BankId, rsBanken))
            {
              rsBanken.SetLong("UPDVersion", Global.Hb.User.UPDVersion); //zur DB hinzufügen
            }

            if (newAcc)
            {
              bOK = true;

              Log.Add("Konto neu      : Bankleitzahl " + BLZ + " / Konto " + Konto + " / Unterkonto " + UnterKonto +
                      " / Währung " + Currency + " / " + acc.Produktbezeichnung);

              rsKonten.AddNew();
              ri++;
              rsKonten.SetLong("ID", ri);
              rsKonten.SetLong("OnlineKonto", -1);
              rsKonten.SetValue("KontoNummer", Konto);
              rsKonten.SetValue("BLZ_Konto", BLZ);
              rsKonten.SetLong("Nr", ri);
              rsKonten.SetValue("KontoName", "");
              rsKonten.SetValue("UnterKonto", UnterKonto);
              rsKonten.SetValue("IBAN", "");
              rsKonten.SetValue("BIC", "");
              // Gives the in-memory account its new database ID.
              acc.KontoID = ri;

              gvs = "";
              gvs = acc.GVs;
              rsKonten.SetLong("KontoTyp", 1);
              rsKonten.SetLong("Abruf", 3);
              // Classification: HKWPD with HKKAZ or HKCAZ gives type 5/Abruf 19, HKWPD alone gives
              // 4/16, DKBUM gives 128 keeping Abruf 3, otherwise 1/3; e.g. "HKWPD,HKKAZ" yields
              // 5/19.
              if (gvs.Contains("HKWPD"))
              {
                if (gvs.Contains("HKKAZ") || gvs.Contains("HKCAZ")) //Bundesbank
                {
                  rsKonten.SetLong("KontoTyp", 5);
                  rsKonten.SetLong("Abruf", 19);
                }
                else
                {
                  rsKonten.SetLong("KontoTyp", 4);
                  rsKonten.SetLong("Abruf", 16);
                }
              }
              else if (gvs.Contains("DKBUM")) rsKonten.SetLong("KontoTyp", 128);

              rsKonten.SetLong("BankID", rsBanken.GetLong("ID"));
              rsBanken.SetValue("KundenID", acc.KundenId);
            }
            else
            {
              Log.Add("Konto vorhanden: " + rsKonten.GetLong("ID") + " / Bankleitzahl " + BLZ +
                      " / Konto " + Konto + " / " + acc.Produktbezeichnung);
            }

            // The holder name, Name1 and Name2 joined by a tab, is refreshed only when new
            // accounts are permitted.
            if (OkBank)
            {
              rsKonten.SetValue("Name", acc.Name1 + "\t" + acc.Name2);  // auf neuem Stand halten
            }

            // These fields are written for both new and existing rows.
            rsKonten.SetValue("KontoWährung", acc.Währung);
            rsKonten.SetValue("KundenID", acc.KundenId);
            rsKonten.SetValue("Kontoproduktbezeichnung", acc.Produktbezeichnung);
            rsKonten.SetValue("GVs", acc.GVs);
            // GVs longer than 80 characters are logged as the first 80 plus "..".
            if (acc.GVs.Length > 80) Log.Add("   GVs=" + acc.GVs.Substring(0, 80) + "..");
                                                    else Log.Add("   GVs=" + acc.GVs);

            // IBAN and BIC are overwritten only with non-blank values, so stored values survive an
            // empty UPD field.
            if (!string.IsNullOrWhiteSpace(acc.IBAN)) rsKonten.SetValue("IBAN", acc.IBAN);
            if (!string.IsNullOrWhiteSpace(acc.BIC)) rsKonten.SetValue("BIC", acc.BIC);
            rsKonten.SetBool("NurErlaubteGVs", Global.Hb.Parameter.NurErlaubteGVs);
            rsBanken.Update();
            rsBanken.Close();
          }
          else Log.Add("Kontodaten: " + rsKonten.GetLong("ID") + "/BLZ=" + BLZ + "/Kto=" + Konto + "/UKt=" +
                       UnterKonto + "/" + Currency + "/Bez=" + acc.Produktbezeichnung);
      }

      // The Konten recordset is updated once, after all accounts have been handled.
      rsKonten.Update();
      rsKonten.Close();
      return bOK;
    }
    catch (Exception ex)
    {
      // On any exception the user is shown the message and false is returned, so
      // HbCheckParamUpdate shows no new-account dialog.
      MibelixOption.MsgBox("Fehler beim Lesen der Konto-Daten:" + Environment.NewLine +
                     ex.Message, "Send.HbNeueUPD");
      return false;
    }
  }

  //-------------------------------------------------------
  private static bool CheckKontoNew(Mibelix.Banco.Db.RecordSet rsKonten, string BLZ, string Konto, string Währung, string UnterKonto, 
                                    out bool bBankOk)
  //-------------------------------------------------------
  {   //Prüft, ob Konto zum Zugang gehört (bBankOk) bzw. ob das Konto bei einem anderen Zugang existiert
      // bzw. ob das Konto neu ist (Rückgabewert)
    if (SucheKonto(rsKonten, BLZ, Konto, Währung, UnterKonto, Global.BankId))
    {
      // Matching row at this bank: not new, and its row may be updated.
      Log.Add("Konto existiert bei dieser Bank");
      bBankOk = true;
      return false;
    }
    else if (SucheKonto(rsKonten, BLZ, Konto, Währung, UnterKonto, 0))
    {
      // Matching row only at another access: not new, and HbNeueUPD writes nothing for it.
      Log.Add("Konto existiert bei anderem Zugang");
      bBankOk = false;
      return false;
    }
    else
    {
      // No match anywhere: new, and the cursor stands at EOF.
      bBankOk = true;
      return true;
    }
  }

  //-------------------------------------------------------
  private static bool SucheKonto(Mibelix.Banco.Db.RecordSet rsKonten, string BLZ, string Konto, string Währung = "",
                                 string UnterKonto = "", int BankID = 0)
  //-------------------------------------------------------
  {
    string Kto; string wkt; string uKto;
    int rBankId = 0;

    // Account numbers are compared zero-padded to 10 digits, so "12345" matches "0000012345".
    Kto = Konto.PadLeft(10, '0');

    // BOF and EOF both true means an empty set, so MoveFirst is skipped.
    if (!(rsKonten.BOF & rsKonten.EOF))
    {
      // Each search starts at the first row and stops on the first match, leaving the cursor
      // there.
      rsKonten.MoveFirst();
      while (!rsKonten.EOF)
      {
        if (rsKonten.GetValue("BLZ_Konto") == BLZ &
            rsKonten.GetValue("KontoNummer").PadLeft(10, '0') == Kto)
        {
          wkt = "";
          wkt = rsKonten.GetValue("KontoWährung");
          uKto = "";
          uKto = rsKonten.GetValue("UnterKonto");
          // With BankID 0, rBankId stays 0, so the bank comparison matches rows of any bank.
          if (BankID != 0) rBankId = rsKonten.GetLong("BankID");

          // Currency and sub-account must match exactly, without padding.
          if (wkt == Währung & uKto == UnterKonto & rBankId == BankID)
          {
            return true;
          }
        }
        rsKonten.MoveNext();
      }   // while ..
    }

    return false;
  }

  //-------------------------------------------------------
  private static void CheckDoubleKto()
  //-------------------------------------------------------
  {
    // With fewer than two accounts there is no pair to compare.
    if (Global.Hb.Parameter.Konto.Count > 1)
    {
      string BLZ; string Konto; string Currency; string unKonto;

      // Each pair i < j is compared once.
      for (int i = 1; i <= Global.Hb.Parameter.Konto.Count - 1; i++)
      {
        EvviDex.EinKonto acc = Global.Hb.Parameter.Konto[i];

        Konto = acc.Nummer;
        BLZ = acc.BLZ;
        Currency = acc.Währung;
        unKonto = acc.UnterKonto;

        for (int j = i + 1; j <= Global.Hb.Parameter.Konto.Count; j++)
        {
          EvviDex.EinKonto ac2 = Global.Hb.Parameter.Konto[j];

          // Accounts are identical when number, BLZ, currency and sub-account all match.
          if (Konto == ac2.Nummer & BLZ == ac2.BLZ & Currency == ac2.Währung & unKonto == ac2.UnterKonto)
          {
            Log.Add("!Neue UPD : identisches Konto: " + BLZ + "/" + Konto + "/" + unKonto);
            // An entry with HKWPD but neither HKKAZ nor HKCAZ loses its sub-account; unKonto keeps
            // the old value for the remaining comparisons of this i.
            if (acc.GVs.Contains("HKWPD"))
            {
              if (!acc.GVs.Contains("HKKAZ") && !acc.GVs.Contains("HKCAZ"))  //Bundesbank
              {
                acc.UnterKonto = "";
                Log.Add("!Neue UPD : UnterKonto = ''");
              }
            }

            if (ac2.GVs.Contains("HKWPD"))
            {
              if (!ac2.GVs.Contains("HKKAZ") && !ac2.GVs.Contains("HKCAZ"))  //Bundesbank
              {
                ac2.UnterKonto = "";
                Log.Add("!Neue UPD : UnterKonto = ''");
              }
            }
          }
        }
      }
    }
  }

  //-------------------------------------------------------
  public static void zeigeNeueKonten(int bankFlags)
  //-------------------------------------------------------
  {
    frmKontoNeu frKonto = new frmKontoNeu(bankFlags);
    // The dialog is shown modally before the BPD update continues.
    frKonto.ShowDialog();
  }

  //-------------------------------------------------------
  private static void CheckTANVerf(bool bFirstInit)
  //-------------------------------------------------------
  {
  bool OK = false;

    // An empty allowed list returns at once, so nothing is written to the bank row.
    if (Global.Hb.User.TANVerfErlaubt == "") return;  //bei Bank nicht voll HBCI-fähig

    // An allowed list longer than 6 characters makes the user choose in a dialog instead of
    // automatic selection.
    if (Global.Hb.User.TANVerfErlaubt.Length > 6) 
    {
      OK = true;
    }

    string toBeSelected;
    // "999" is preferred wherever it occurs in the list; otherwise the first three characters are
    // taken, e.g. "912942" gives "912".
    if (Global.Hb.User.TANVerfErlaubt.Contains("999")) 
         toBeSelected = "999"; 
    else toBeSelected = Global.Hb.User.TANVerfErlaubt.Substring(0,3);

    // No method stored yet means this is the first selection.
    if (Global.Hb.User.TANVerfahren == "") //erstes Mal
    {
      if (OK) GetTANVerf();
      else
      {
        Global.Hb.User.TANVerfahren = toBeSelected;

        // The notice is suppressed for "999" and during first init.
        if (toBeSelected != "999")
        {
          if (!bFirstInit)
          {
            string bName = Global.Hb.User.BankName;
            //wenn Bankname länger als ca. 68 Zeichen, sprengt es die MsgBox-Breite
            if (bName.Length > 60) bName = bName.Substring(0, 60);

            MibelixOption.MsgBox("Das TAN-Verfahren wurde automatisch umgestellt, da das bisherige " +
                "Verfahren nicht (mehr) zulässig ist." + Environment.NewLine +
                "Sie können die Aufträge nun nochmal mit dem neuen TAN-Verfahren " +
                "versenden, wenn diese wegen des ungültigen TAN-Verfahrens abgelehnt wurden.",
                                                  bName);
          }
        }
      }
      // The resulting method is logged to the user messages in both branches.
      Log.Out("neues TAN-Verfahren: " + Global.Hb.User.TANVerfahren);
    }
    else //prüfen beim späteren Verbindungsaufbau (automatisch im Dialog)
      if (!Global.Hb.User.TANVerfErlaubt.Contains(Global.Hb.User.TANVerfahren))
      {
        // A stored method no longer found as a substring of the allowed list is replaced; here the
        // notice is shown even for "999" and during first init.
        if (OK) GetTANVerf(); else
        {
          Global.Hb.User.TANVerfahren = toBeSelected; 
          string bName = Global.Hb.User.BankName;

          //wenn Bankname länger als ca. 68 Zeichen, sprengt es die MsgBox-Breite
          if (bName.Length > 60) bName = bName.Substring(0, 60);

          MibelixOption.MsgBox("Das TAN-Verfahren wurde automatisch umgestellt, da das bisherige " +
              "Verfahren nicht (mehr) zulässig ist." + Environment.NewLine +
              "Sie können die Aufträge nun nochmal mit dem neuen TAN-Verfahren " +
              "versenden, wenn diese wegen des ungültigen TAN-Verfahrens abgelehnt wurden.",
                                                bName);
        }
        Log.Out("neues TAN-Verfahren: " + Global.Hb.User.TANVerfahren);
      }

    //TAN-Verfahren ggf. in DB schreiben in den Bankparametern
    Mibelix.Banco.Db.RecordSet rsBanken = new Mibelix.Banco.Db.RecordSet();

    // The bank row is written and closed only when the allowed list or the selected method differs
    // from the stored values; TANMediumBez is written along with them.
    if (clsDb.SucheBankByID(Global.BankId, rsBanken))
    {
      if (Global.Hb.User.TANVerfErlaubt != rsBanken.GetValue("TANVerfErlaubt") ||
          Global.Hb.User.TANVerfahren   != rsBanken.GetValue("TANVerfahren"))
      {
        rsBanken.SetValue("TANMediumBez", Global.Hb.User.TANMediumBez);
        rsBanken.SetValue("TANVerfErlaubt", Global.Hb.User.TANVerfErlaubt);
        rsBanken.SetValue("TANVerfahren", Global.Hb.User.TANVerfahren);
        rsBanken.Update();
        rsBanken.Close();
      }
    }
    else Log.Add("CheckParamUpdate: sucheBank NOT found");

  }
  //-------------------------------------------------------
  private static void GetTANVerf()
  //-------------------------------------------------------
  {
    frmTANVerf FrTANv = new frmTANVerf();
    // Modal, so the database comparison above runs only after the dialog is closed.
    FrTANv.ShowDialog();
  }
  }
}
