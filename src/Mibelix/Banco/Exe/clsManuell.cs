/*
 * Turns due manual payments stored in the Bestand table into bank orders or offline bookings, and
 * rebuilds the shared reminder file. CheckManuellAuftraege walks Bestand rows with status 8 and
 * open recurring Sammelaufträge. It compares each execution date with today, moved earlier by the
 * SEPA lead time for direct debits, and hands due Bestand rows to DoManuellAuftrag. That method
 * writes an Aufträge row, or for offline accounts calls DoOfflineBuchung to book a turnover
 * directly. One-off rows are deleted after use, while recurring ones are advanced by DANextTermin
 * and checked again. WriteRemindDatei then runs, so the reminder file sees the updated rows, and
 * the user is offered to send the new orders.
 */
using System;
using System.Windows;
using System.IO;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe
{
    public static class clsManuell
    {

        //--------------------------------------------------------------------

        public static bool DoManuellAuftrag(RecordSet rsBestand, out bool bOffline)
        {
            // Creates the follow-up for one due Bestand row and returns whether it was written.
            // bOffline becomes true whenever the account is offline, even if the offline booking
            // itself failed, so the caller counts it as an offline booking and not as an order to
            // send.
            bOffline = false;
            try
            {
                bool bRet = false;
                // The query matches only rows with ID 0; the set serves as the target for AddNew
                // below and is closed once the branch is done.
                RecordSet rsAufträge = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);

                // An account that User.Konten does not return yields null, so nothing is written
                // and false is returned; the caller then keeps the Bestand row.
                KontoDaten kt = User.Konten.ItemByID(rsBestand.GetLong("KontoID"));
                if (kt != null)
                {
                    // Offline
                    if (kt.KontoTyp == mibelixKontoTyp.Offline)
                    {
                        bRet = DoOfflineBuchung(rsBestand);
                        bOffline = true;
                    }
                    else
                    {
                        string gvCode = "";
                        rsAufträge.AddNew();
                        // The new key is the highest existing ID plus one, read just before the
                        // insert; e.g. a last ID of 41 gives 42.
                        rsAufträge.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);

                        rsAufträge.SetValue("EmpfKonto", rsBestand.GetValue("EmpfKonto"));
                        rsAufträge.SetValue("EmpfBLZ", rsBestand.GetValue("EmpfBLZ"));
                        rsAufträge.SetValue("Name", rsBestand.GetValue("Name"));
                        rsAufträge.SetValue("Betrag", rsBestand.GetValue("Betrag"));
                        rsAufträge.SetValue("Währung", rsBestand.GetValue("Währung"));
                        rsAufträge.SetLong("BestandID", rsBestand.GetLong("ID"));
                        rsAufträge.SetValue("Vwz", rsBestand.GetValue("Vwz"));
                        rsAufträge.SetLong("KategorieID", rsBestand.GetLong("Kategorie"));
                        rsAufträge.SetValue("TextSchl", rsBestand.GetValue("TextSchl"));

                        // The Bestand type picks the business transaction code: the EU-country
                        // types give HKLAS, the two single debit types HKCCS, the SEPA debit types
                        // take their code from Kennung, and any other type falls back to HKCCS.
                        int iBestTyp = rsBestand.GetLong("Typ");
                        if (iBestTyp == (int)mibelixBsTyp.btypEuLaendCredit || iBestTyp == (int)mibelixBsTyp.btypEuLaendDebit)
                            gvCode = "HKLAS";
                        else if (iBestTyp == (int)mibelixBsTyp.btypManSingleDebit || iBestTyp == (int)mibelixBsTyp.btypSingleDebit)
                            gvCode = "HKCCS";
                        else if (iBestTyp == (int)mibelixBsTyp.btypManSepaDebit || iBestTyp == (int)mibelixBsTyp.btypSepaDebit)
                        {
                            gvCode = rsBestand.GetValue("Kennung"); //SEPA-Lastschrift HKDSE, COR1 HKDDE, B2B HKDBE, GBIC HBKDG
                            // A blank Kennung, or one not exactly five characters long such as a
                            // three-letter value, is replaced by mcCodeHKDSE; only five-character
                            // codes like those listed above are kept.
                            if (string.IsNullOrWhiteSpace(gvCode)) gvCode = clsGVs.mcCodeHKDSE;
                            else if (gvCode.Length != 5) gvCode = clsGVs.mcCodeHKDSE;

                            string sGläubigerID = "";
                            string sMemo = "";
                            if (!string.IsNullOrEmpty(rsBestand.GetValue("Memo"))) sMemo = rsBestand.GetValue("Memo");
                            // Memo holds creditor ID and mandate reference separated by a tab;
                            // both are stored on the order and are empty when Memo has no such
                            // tab.
                            rsAufträge.SetValue("MandatsRef", GetMandatFromBestandMemo(sMemo, out sGläubigerID));
                            rsAufträge.SetValue("GläubigerID", sGläubigerID);
                            // Only SEPA debits copy AusfDatum into the order, and it is the stored
                            // date from Bestand, not the lead-time date used for the due check.
                            rsAufträge.SetValue("AusfDatum", rsBestand.GetValue("AusfDatum"));
                        }
                        else
                            gvCode = "HKCCS";

                        // SetAuftrBaseData is called before Update, so whatever it sets from the
                        // code and account is stored together with the copied fields.
                        clsGVs.SetAuftrBaseData(rsAufträge, gvCode, rsBestand.GetLong("KontoID"));
                        rsAufträge.Update();
                        bRet = true;
                    }
                }

                rsAufträge.Close();
                return bRet;
            }
            catch (Exception Ex)
            {
                // Errors are shown and reported as false, so the caller leaves the Bestand row in
                // place and it is tried again on a later call.
                MessageBox.Show(Ex.Message, "DoManuellAuftrag");
                return false;
            }
        }

        //--------------------------------------------------------------------

        public static bool CheckManuellAuftraege()
        {
            //20220918 Manuellaufträge/Abbuchungsaufträge
            string AusfDatum;

            long BestandID;
            // AuftrageSend counts bank orders from both loops; OfflineBuchungen counts only
            // offline bookings, which are already booked and need no sending.
            int AuftrageSend = 0;
            int OfflineBuchungen = 0;
            // Per row: true means move the cursor on after this row, false means skip MoveNext so
            // the row under the cursor is examined next.
            bool ErhebenweisungenManuell;       //manuelle Zahlungsströme
            bool GotoAuftragsliste = false;       //manuelle Zahlungsströme

            // Runs three passes in order: due Bestand rows, due collective orders, then the
            // reminder file and the MultiPay check; finally it reports offline bookings and offers
            // the send dialog for new orders.
            Log.Add("CheckManuellAuftraege Start");

            // find jobs whitch are overdue and create orders to send
            try
            {
                // Only rows with status 8 are scanned; WriteRemindDatei uses the same filter, so
                // both see the same set of rows.
                RecordSet rsBestand = new RecordSet("SELECT * FROM Bestand WHERE Status = 8", User.Db);

                rsBestand.MoveFirst();
                while (!rsBestand.EOF)
                {
                    ErhebenweisungenManuell = true;
                    AusfDatum = rsBestand.GetValue("AusfDatum");
                    DateTime dtMerker = MibelixProcs.ConvHbci2Date(AusfDatum);
                    int iBestTyp = rsBestand.GetLong("Typ");
                    // For SEPA debits the due date is moved earlier by the lead time for their
                    // Kennung and the sequence read from the mandate reference, so the order is
                    // created before the stored execution date.
                    if (iBestTyp == (int)mibelixBsTyp.btypManSepaDebit || iBestTyp == (int)mibelixBsTyp.btypSepaDebit)
                    {
                        string memo = rsBestand.GetValue("Memo");
                        string sSeq = pGetSequenzFromBestandMemo(memo);
                        dtMerker = clsSepa.SEPAGetManuellVorlaufDatum(dtMerker, rsBestand.GetValue("Kennung"), sSeq);
                    }

                    // Rows dated today or earlier are due; later ones are only stepped over with
                    // the flag still true.
                    if (dtMerker <= DateTime.Today)
                    {
                        // Auftrag out für die Datenbuchse
                        BestandID = rsBestand.GetLong("ID");
                        // If creating the order fails, the flag stays true and the row is left
                        // unchanged, so it matches the query again on a later call.
                        if (DoManuellAuftrag(rsBestand, out bool bOffline))
                        {
                            if (bOffline) OfflineBuchungen++;
                            else AuftrageSend++;

                            //DbDauerBestandDelete BlND DaBak !!! (nur für Einzelaufträge)
                            if (iBestTyp == (int)mibelixBsTyp.btypSingleCredit | iBestTyp == (int)mibelixBsTyp.btypEuLaendDebit
                              | iBestTyp == (int)mibelixBsTyp.btypSingleDebit | iBestTyp == (int)mibelixBsTyp.btypSepaDebit)
                            {
                                // These one-off types are removed once their order or booking
                                // exists; the flag is cleared so MoveNext is skipped after the
                                // delete.
                                rsBestand.Delete(true);
                                ErhebenweisungenManuell = false;
                            }
                            else if (iBestTyp == (int)mibelixBsTyp.btypManSingleCredit | iBestTyp == (int)mibelixBsTyp.btypEuLaendCredit
                              | iBestTyp == (int)mibelixBsTyp.btypManSingleDebit | iBestTyp == (int)mibelixBsTyp.btypManSepaDebit)
                            {
                                // Manual types with Turnus 0 run only once and are deleted like
                                // the one-off types; any other Turnus makes them recurring.
                                if (rsBestand.GetLong("Turnus") == 0)
                                {
                                    rsBestand.Delete(true);
                                    ErhebenweisungenManuell = false;
                                }
                                else
                                {
                                    Log.Add("   DANextTermin " + MibelixProcs.ConvDate2String(dtMerker));
                                    // Recurring manual orders move on to their next date and the
                                    // same row is checked again, so each missed date gets its order.
                                    // A deleted order, or one whose date did not move, goes on to
                                    // the next row.
                                    DANextTermin(rsBestand, out ErhebenweisungenManuell);
                                    if (rsBestand.GetValue("AusfDatum") == AusfDatum) ErhebenweisungenManuell = true;
                                }
                            }
                        }
                    }
                    if (ErhebenweisungenManuell) rsBestand.MoveNext();
                }
            }
            catch (Exception Ex)
            {
                // A failure here ends the Bestand pass only; the collective orders, the reminder
                // file and the dialog still run.
                MessageBox.Show(Ex.Message, "CheckManuellAuftraege: Bestand");
            }

            //manuell Sammelaufträge
            Log.Add("CheckManuellAuftraege Sammel");
            try
            {
                // Only unsent collective orders with a nonzero Turnus are considered.
                RecordSet rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE Turnus <> 0 AND Status = " + ((long)mibelixAuftragStatus.NichtGesendet).ToString(), User.Db);
                if (rsSammel.State() == 1)    //sonst MoveNext unzulaessig bei EOF
                {
                    while (!rsSammel.EOF)
                    {
                        DateTime dtMerker = MibelixProcs.ConvHbci2Date(rsSammel.GetValue("AusfDatum"));
                        string kennung = rsSammel.GetValue("Kennung");
                        if (kennung == clsGVs.mcCodeHKDME | kennung == clsGVs.mcCodeHKBME | kennung == clsGVs.mcCodeHKDMC)
                        {
                            // For SEPA collective debits the sequence is read from the Sequenz
                            // column here, as in WriteRemindDatei, so both use the same lead time.
                            string Seq = rsSammel.GetValue("Sequenz");
                            dtMerker = clsSepa.SEPAGetManuellVorlaufDatum(dtMerker, kennung, Seq);
                        }

                        if (dtMerker <= DateTime.Today)
                        {
                            // Each due collective order adds one to AuftrageSend, so it is
                            // included in the send dialog below.
                            AuftrageSend++;
                            clsSammel.AuftragEinfügen(rsSammel, 0);
                            // A negative Turnus is set to 0 after insertion, so the row no longer
                            // matches the Turnus <> 0 filter and is inserted only once; positive
                            // values are left as they are.
                            if (rsSammel.GetLong("Turnus") < 0)
                            {
                                rsSammel.SetLong("Turnus", 0);
                                rsSammel.Update();
                            }
                        }
                        rsSammel.MoveNext();
                    }
                }
                rsSammel.Close();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "CheckManuellAuftraege: Sammel");
            }

            // The reminder file is rebuilt after both passes, so it reflects the deletions and
            // advanced dates made above.
            WriteRemindDatei();

            Log.Add("  CheckMultiPay");
            clsSammel.CheckMultipayFaelligkeit(); //MultiPayAutomatik

            Log.Add("CheckManuellAuftraege Anz=" + Convert.ToString(AuftrageSend));
            // Offline bookings are only reported here; they do not take part in the send dialog.
            if (OfflineBuchungen > 0)
            {
                Option.MibelixOption.MsgBox("Es wurde(n) " + Convert.ToString(OfflineBuchungen) +
                                        " manuelle Buchung(en) auf Offline-Konten automatisch angelegt");
            }
            // The dialog appears only when at least one bank order was created; its flags decide
            // whether to send now and whether to open the order list.
            if (AuftrageSend > 0)
            {
                frmAuftragNeu auftragNeu = new frmAuftragNeu();
                auftragNeu.Anzahl = AuftrageSend;
                auftragNeu.ShowDialog();
                if (auftragNeu.SendNow)
                {
                    //die Manuell-Aufträge an die Bank schicken
                    if (!clsSend.HbDoSend(true, false, false))
                        Option.MibelixOption.MsgBox("Die Aufträge, die nicht gesendet werden konnten befinden sich in der Auftragsliste.");
                }

                // NeueAuftraegeOK(false) is called whether or not the user chose to send.
                clsGVs.NeueAuftraegeOK(false);

                if (auftragNeu.GotoAuftraege)
                {
                    clsPages.NavigateToPage(Option.MibelixOption.mibelixPages.pgAuftragsliste);
                    GotoAuftragsliste = true;
                }
                User.DataChanged = true;
                clsAnzeige.ZeigeAnzahlAufträge();
            }

            // True only when navigation to the order list took place.
            return GotoAuftragsliste;
        }

        //--------------------------------------------------------------------

        public static void DANextTermin(RecordSet rsBestand, out bool Deleted)
        {
            // Advances a recurring Bestand row by Turnus units of ZeitEinheit and saves it. If
            // Letztmals is set and the new date lies after it, the user may delete the row, which
            // sets Deleted. The caller feeds Deleted into its advance flag, so a deleted row moves
            // the loop on while a kept row is checked again.
            Deleted = false;
            try
            {
                DateTime dtVal = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("AusfDatum"));
                int Turnus;

                string ZeitEinheit = rsBestand.GetValue("ZeitEinheit").Trim();
                Turnus = rsBestand.GetLong("Turnus");
                // M adds Turnus months and W adds Turnus weeks; e.g. Turnus 2 with W moves the
                // date 14 days. AddMonths clamps to the target month's length, so day 31 plus one
                // month lands on day 28, 29 or 30.
                switch (ZeitEinheit)
                {
                    case "M":
                        dtVal = dtVal.AddMonths(Turnus);
                        rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtVal));
                        rsBestand.Update();
                        Deleted = false;

                        break;

                    case "W":
                        dtVal = dtVal.AddDays(Turnus * 7);
                        rsBestand.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtVal));
                        rsBestand.Update();
                        Deleted = false;

                        break;

                    default:
                        // An unknown unit only shows a message; the date is neither changed nor
                        // saved, which the caller detects by comparing AusfDatum.
                        Option.MibelixOption.MsgBox("Ungültige Zeiteinheit: " + ZeitEinheit, "DANextTermin");
                        break;
                }

                // An empty Letztmals means no end date. Update has already stored the new date, so
                // answering No keeps the row with a date after Letztmals.
                if (rsBestand.GetValue("Letztmals") != "")
                {
                    // The prompt appears only once the advanced date is strictly after Letztmals;
                    // a date equal to it still counts as a regular execution.
                    if (dtVal > MibelixProcs.ConvHbci2Date(rsBestand.GetValue("Letztmals")))
                    {
                        string KontoName = User.Konten.ItemByID(rsBestand.GetLong("KontoID")).KontoName;
                        if (Option.MibelixOption.MsgBox("Der manuelle Dauerauftrag an " + clsDb.DbSplitWert(rsBestand.GetValue("Name"), 1) +
                                                    ", Betrag " + rsBestand.GetValue("Betrag") + " für das Konto " + KontoName +
                                                    " hat sein letztes Ausführungsdatum erreicht." +
                                                    "\nSoll er nach letztmaliger Ausführung gelöscht werden?",
                                                    "Manueller Auftrag", System.Windows.MessageBoxButton.YesNo,
                                                    System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                        {
                            rsBestand.Delete(true);
                            Deleted = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are only shown; Deleted keeps the value it had reached.
                MessageBox.Show(Ex.Message, "DANextTermin");
            }
        }

        //--------------------------------------------------------------------

        public static void WriteRemindDatei()
        {
            // Rebuilds the reminder file in three steps. The current user's lines are dropped from
            // Remind.dat while other users' lines are copied into Remind.dat.new. Fresh entries
            // for the current user are then written from Bestand and Sammelaufträge. Finally the
            // new file replaces Remind.dat and the previous file is kept as Remind.dat.old.
            try
            {
                string[] splitLines;
                string AusfDatum;
                DateTime dtMerker;
                string sKennung;

                // The default folder comes from Global.PathAppData; the USB variant replaces it
                // below.
                string sPath = Global.PathAppData;

                Log.Add("WriteRemindDatei Start");
                Log.Add("  für User " + User.UserId.ToString() + " " + User.UserName);

                if (Option.MibelixOption.IsUSBVersion)            //für USB/RDS: Remind-Eintrag aus Banco.cfg entfernen, sonst entsteht eine Dopplung
                {
                    Log.Add("  USB-Version");
                    sPath = USBRemindPath;
                    Log.Add("  Path = <" + sPath + ">");
                    // Registry.GetValue returns null when the key is missing and the default ""
                    // when the value is missing; both end the method before any file is opened.
                    if (string.IsNullOrWhiteSpace(sPath))
                    {
                        Log.Add("  lokaler Reminder nicht installiert -> EXIT");
                        return;
                    }
                    sPath += "\\";
                }
                Log.Add("  Remind.dat-Path = " + sPath);
                // Writing goes to Remind.dat.new first, so the existing Remind.dat is left intact
                // until the rename at the end.
                using (StreamWriter wFile = new StreamWriter(sPath + "Remind.dat.new"))
                {
                    // Alte Remind.dat einlesen, nur Einträge von anderen Benutzern schreiben
                    if (!File.Exists(sPath + "Remind.dat"))
                    {
                        Log.Add("  alte Remind.dat nicht vorhanden");
                    } 
                    else
                    {
                        Log.Add("  alte Remind.dat einlesen");
                        using (StreamReader rFile = new StreamReader(sPath + "Remind.dat"))
                        {
                            string strInput = rFile.ReadLine();

                            while (strInput != null)
                            {
                                // Lines have semicolon-separated fields as built by MakeEntry,
                                // with the user ID in field 2. A line with fewer than six fields,
                                // an empty user field or the current user's ID is dropped; e.g.
                                // with UserId 7, "H;d;7;B;12;3;n" is dropped and "H;d;5;B;12;3;n"
                                // kept.
                                splitLines = strInput.Split(';');
                                if (splitLines.Length > 5)
                                {
                                    if (splitLines[2] != "" && splitLines[2] != User.UserId.ToString())
                                    {
                                        wFile.WriteLine(strInput);
                                    }
                                }
                                strInput = rFile.ReadLine();
                            }
                        }
                    }
                    // Eigene Einträge erneut schreiben mit aktuellem Datum
                    // Einzeichen-Aufträge aus Bestand
                    Log.Add("  Bestand-Tabelle");
                    // Same status filter as the due check in CheckManuellAuftraege.
                    RecordSet rsBestand = new RecordSet("SELECT * FROM Bestand WHERE Status = 8", User.Db);

                    rsBestand.MoveFirst();
                    while (!rsBestand.EOF)
                    {
                        AusfDatum = rsBestand.GetValue("AusfDatum");
                        int iKontoID = rsBestand.GetLong("KontoID");
                        // Rows of accounts that User.Konten does not contain get no entry and are
                        // only logged.
                        if (User.Konten.Exists(iKontoID))
                        {
                            Log.Add("  Datum = " + AusfDatum + " / KontoID = " + iKontoID.ToString()
                                     + " / KontoAktiv = " + User.Konten.Exists(iKontoID).ToString());
                            long iBestTyp = rsBestand.GetLong("Typ");
                            // Single and EU-country types are written with their stored date, SEPA
                            // debits below with the lead-time date, and any other type gets no
                            // entry.
                            if (iBestTyp == (int)mibelixBsTyp.btypSingleDebit | iBestTyp == (int)mibelixBsTyp.btypSingleCredit
                              | iBestTyp == (int)mibelixBsTyp.btypManSingleCredit | iBestTyp == (int)mibelixBsTyp.btypManSingleDebit
                              | iBestTyp == (int)mibelixBsTyp.btypEuLaendCredit | iBestTyp == (int)mibelixBsTyp.btypEuLaendDebit)
                                //4.0.8
                                wFile.WriteLine(MakeEntry(AusfDatum, "B", rsBestand.GetLong("ID"), iBestTyp));
                            else if (iBestTyp == (int)mibelixBsTyp.btypManSepaDebit | iBestTyp == (int)mibelixBsTyp.btypSepaDebit)
                            {
                                dtMerker = MibelixProcs.ConvHbci2Date(AusfDatum);
                                string memo = rsBestand.GetValue("Memo");
                                string sSeq = pGetSequenzFromBestandMemo(memo);
                                sKennung = "HKDSE";
                                if (!string.IsNullOrWhiteSpace(rsBestand.GetValue("Kennung"))) sKennung = rsBestand.GetValue("Kennung");
                                // The reminder date is the lead-time date, the same one
                                // CheckManuellAuftraege compares with today.
                                dtMerker = clsSepa.SEPAGetManuellVorlaufDatum(dtMerker, sKennung, sSeq);
                                AusfDatum = MibelixProcs.ConvDate2Hbci(dtMerker);
                                Log.Add("  Datum SEPALasVorlauf = " + AusfDatum);
                                wFile.WriteLine(MakeEntry(AusfDatum, "B", rsBestand.GetLong("ID"), iBestTyp));
                            }
                        }
                        else
                        {
                            Log.Add("  Datum = " + AusfDatum + " / KontoID = " + iKontoID.ToString() + 
                                     " / KontoAktiv = " + User.Konten.Exists(iKontoID).ToString());
                        }
                        rsBestand.MoveNext();
                    }
                    rsBestand.Close();

                    // Sammelaufträge
                    Log.Add("  Sammelaufträge");
                    // Open recurring collective orders; those of accounts not in User.Konten are
                    // skipped below.
                    RecordSet rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE Status = 0 AND Turnus <> 0", User.Db);
                    if (rsSammel.State() == 1)    //sonst MoveNext unzulaessig bei EOF
                    {
                        while (!rsSammel.EOF)
                        {
                            AusfDatum = rsSammel.GetValue("AusfDatum");
                            if (User.Konten.Exists(rsSammel.GetLong("KontoID")))
                            {
                                sKennung = rsSammel.GetValue("Kennung");
                                int iBestTyp = 0;
                                // The three credit transfer codes map to btypSammelCredit; every
                                // other Kennung, including the SEPA debit codes, is typed
                                // btypSammelDebit.
                                if (sKennung == clsGVs.mcCodeHKSUB | sKennung == clsGVs.mcCodeHKCME | sKennung == clsGVs.mcCodeHKCCM)
                                    iBestTyp = (int)mibelixBsTyp.btypSammelCredit;
                                else
                                    iBestTyp = (int)mibelixBsTyp.btypSammelDebit;
                                // Only SEPA collective debits are moved earlier by their lead
                                // time, using the Sequenz column.
                                if (sKennung == clsGVs.mcCodeHKDME | sKennung == clsGVs.mcCodeHKBME | sKennung == clsGVs.mcCodeHKDMC)
                                {
                                    dtMerker = MibelixProcs.ConvHbci2Date(AusfDatum);
                                    string sSeq = rsSammel.GetValue("Sequenz");
                                    dtMerker = clsSepa.SEPAGetManuellVorlaufDatum(dtMerker, sKennung, sSeq);
                                    AusfDatum = MibelixProcs.ConvDate2Hbci(dtMerker);

                                    wFile.WriteLine(MakeEntry(AusfDatum, "S", rsSammel.GetLong("ID"), iBestTyp));
                                }
                                else
                                {
                                    wFile.WriteLine(MakeEntry(AusfDatum, "S", rsSammel.GetLong("ID"), iBestTyp));
                                }
                            }
                            else
                            {
                                Log.Add("  Konto inaktiv : Datum = " + AusfDatum + " / KontoID = " + rsSammel.GetLong("KontoID"));
                            }
                            rsSammel.MoveNext();
                        }
                    }
                }   // using (StreamWriter wFile = new StreamWriter(sPath + "Remind.dat.new"))

                // Datei umbenennen
                Log.Add("  Datei kopieren");
                // Any old backup is removed first because File.Move does not overwrite; then the
                // current file becomes the backup and the new file takes its name.
                if (File.Exists(sPath + "Remind.dat.old")) File.Delete(sPath + "Remind.dat.old");
                if (File.Exists(sPath + "Remind.dat")) File.Move(sPath + "Remind.dat", sPath + "Remind.dat.old");
                if (File.Exists(sPath + "Remind.dat.new"))
                {
                    Log.Add("  Remind.dat.new umbenennen");
                    File.Move(sPath + "Remind.dat.new", sPath + "Remind.dat");
                }

                Log.Add("WriteRemindDatei Ende");
            }
            catch (Exception Ex)
            {
                // The full exception text goes to both the log and the message box.
                Log.Add("WriteRemindDatei : " + Ex.ToString());
                MessageBox.Show(Ex.ToString(), "WriteRemindDatei");
            }
        }

        //--------------------------------------------------------------------

        private static string USBRemindPath
        {
            // Reads the Remind value under the local machine key; the result may be null, empty or
            // a folder path, to which the caller appends a backslash.
            get
            {
                string path = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\Path", "Remind", "");
                return path;
            }
        }

        //--------------------------------------------------------------------

        private static string MakeEntry(string Datum, string art, long ID, long Typ)
        {
            // Builds one line of seven semicolon-separated fields: marker H, date, user ID, kind
            // (B for Bestand, S for Sammelaufträge), record ID, type and user name. E.g. date d,
            // user 7, kind B, ID 12, type 3 and name n give "H;d;7;B;12;3;n"; field 2 is what
            // WriteRemindDatei checks when keeping other users' lines.
            string[] tmp = new string[7];
            tmp[0] = "H";
            tmp[1] = Datum;
            tmp[2] = User.UserId.ToString();
            tmp[3] = art;
            tmp[4] = Convert.ToString(ID);
            tmp[5] = Convert.ToString(Typ);
            tmp[6] = User.UserName;
            Log.Add("  Eintrag geschrieben: Art=" + art + " ID=" + ID.ToString());
            return string.Join(";", tmp);
        }

        //--------------------------------------------------------------------

        public static bool DoOfflineBuchung(RecordSet rsBestand)
        {
            // Books a Bestand row straight into Umsätze instead of creating a bank order. The
            // execution date becomes booking, value and evaluation date, and the status is
            // Offline. Afterwards balances from that date on are recalculated and the account list
            // is reloaded.
            try
            {
                string Datum;

                // Neue Buchung erzeugen
                RecordSet rsUmsatz = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", User.Db);
                rsUmsatz.AddNew();
                // The new key is the highest existing ID plus one, as for orders.
                rsUmsatz.SetLong("ID", clsDb.FindLastID("Umsätze") + 1);
                rsUmsatz.SetLong("LeseStatus", 1);
                int iKontoID = rsBestand.GetLong("KontoID");
                rsUmsatz.SetLong("KontoID", iKontoID);

                rsUmsatz.SetValue("BLZ_Konto", rsBestand.GetValue("EmpfBLZ"));
                rsUmsatz.SetValue("KontoNummer", rsBestand.GetValue("EmpfKonto"));
                rsUmsatz.SetValue("KontoWährung", "");

                rsUmsatz.SetValue("Name", rsBestand.GetValue("Name"));
                rsUmsatz.SetValue("Betrag", rsBestand.GetValue("Betrag"));
                rsUmsatz.SetValue("Währung", rsBestand.GetValue("Währung"));
                rsUmsatz.SetValue("Vwz", rsBestand.GetValue("Vwz"));

                Datum = rsBestand.GetValue("AusfDatum");
                rsUmsatz.SetValue("Buchungsdatum", Datum);
                rsUmsatz.SetValue("WertstellungsDatum", Datum);
                rsUmsatz.SetValue("AuswDatum", Datum);
                rsUmsatz.SetValue("Buchungstext", "Offline-Buchung");
                rsUmsatz.SetValue("BuchungsID", clsDb.GetNextBuchungsID(iKontoID, Datum));

                rsUmsatz.SetLong("Status", (int)mibelixBuchungsStatus.Offline);
                rsUmsatz.SetLong("Kategorie", rsBestand.GetLong("Kategorie"));
                rsUmsatz.SetValue("Notiz", rsBestand.GetValue("Notiz"));

                rsUmsatz.Update();

                // Recalculating from the booking date onward makes all later balances include the
                // new amount; FillKonten then reloads the accounts held by User.
                MibelixProcs.UmsBerechneSaldoAb(iKontoID, User.Db, Datum);
                User.FillKonten();

                return true;
            }
            catch (Exception Ex)
            {
                // Errors are shown and reported as false, leaving the caller's Bestand row
                // unchanged.
                MessageBox.Show(Ex.Message, "modManuell: DoOfflineBuchung");
                return false;
            }
        }

        //--------------------------------------------------------------------
        public static bool SendManuellAuftrag(RecordSet rsBestand, bool bOnlineDA)
        {
            // Builds an order like DoManuellAuftrag but with the standing-order fields, then sends
            // at once and returns the send result. For the manual credit and debit types,
            // bOnlineDA selects HKDAE or HKCDE instead of HKTUE or HKCSE. This method does not
            // check for offline accounts.
            try
            {
                int iBestTyp;
                string gvCode = "";

                // Neuen Auftrag erzeugen
                RecordSet rsAufträge = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                rsAufträge.AddNew();
                // The new key is the highest existing ID plus one.
                rsAufträge.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);

                int iKontoID = rsBestand.GetLong("KontoID");

                rsAufträge.SetValue("EmpfKonto", rsBestand.GetValue("EmpfKonto"));
                rsAufträge.SetValue("EmpfBLZ", rsBestand.GetValue("EmpfBLZ"));
                rsAufträge.SetValue("Name", rsBestand.GetValue("Name"));
                rsAufträge.SetValue("Betrag", rsBestand.GetValue("Betrag"));
                rsAufträge.SetValue("Währung", rsBestand.GetValue("Währung"));
                rsAufträge.SetLong("BestandID", rsBestand.GetLong("ID"));
                rsAufträge.SetValue("Vwz", rsBestand.GetValue("Vwz"));
                rsAufträge.SetLong("KategorieID", rsBestand.GetLong("Kategorie"));
                rsAufträge.SetValue("TextSchl", rsBestand.GetValue("TextSchl"));

                rsAufträge.SetValue("EndToEndId", rsBestand.GetValue("EndToEndId"));

                rsAufträge.SetValue("AusfDatum", rsBestand.GetValue("AusfDatum"));
                rsAufträge.SetValue("ZeitEinheit", rsBestand.GetValue("ZeitEinheit"));
                rsAufträge.SetLong("Turnus", rsBestand.GetLong("Turnus"));

                // An AusfTag outside 1..99 counts as unset; for monthly rows it is replaced by
                // characters 6–7 of AusfDatum, the day in an eight-character year-month-day
                // string, while weekly rows keep the stored value.
                int AusfTag = rsBestand.GetLong("AusfTag");
                rsAufträge.SetLong("AusfTag", AusfTag);
                if (AusfTag < 1 | AusfTag > 99)
                {
                    if (rsBestand.GetValue("ZeitEinheit") == "M")
                        rsAufträge.SetLong("AusfTag", MibelixProcs.StringToInt(rsBestand.GetValue("AusfDatum").Substring(6, 2)));
                }

                // Erstmals and Letztmals become the order's DatumVon and DatumBis.
                rsAufträge.SetValue("DatumVon", rsBestand.GetValue("Erstmals"));
                rsAufträge.SetValue("DatumBis", rsBestand.GetValue("Letztmals"));

                // Types other than the four credit and debit ones are handled as SEPA debits: the
                // code comes from Kennung or defaults to HKDSE, and the mandate data comes from
                // Memo.
                iBestTyp = rsBestand.GetLong("Typ");
                if (iBestTyp == (int)mibelixBsTyp.btypManSingleCredit)
                {
                    if (bOnlineDA) gvCode = "HKDAE";
                    else gvCode = "HKTUE";
                }
                else if (iBestTyp == (int)mibelixBsTyp.btypSingleCredit)
                    gvCode = "HKTUE";
                else if (iBestTyp == (int)mibelixBsTyp.btypManSingleDebit)
                {
                    if (bOnlineDA) gvCode = "HKCDE";
                    else gvCode = "HKCSE";
                }
                else if (iBestTyp == (int)mibelixBsTyp.btypSingleDebit)
                    gvCode = "HKCSE";
                else
                {
                    if (!string.IsNullOrWhiteSpace(rsBestand.GetValue("Kennung"))) gvCode = rsBestand.GetValue("Kennung");
                    else gvCode = "HKDSE";

                    string sGläubigerID;
                    string sMemo = "";
                    if (!string.IsNullOrWhiteSpace(rsBestand.GetValue("Memo"))) sMemo = rsBestand.GetValue("Memo");
                    rsAufträge.SetValue("MandatsRef", GetMandatFromBestandMemo(sMemo, out sGläubigerID));

                    // Without a creditor ID in Memo, the one stored for the account in the
                    // creditor-ID table is used.
                    if (sGläubigerID == "")
                    {
                        Mibelix.Banco.WpfControls.clsGlaeubigerID ClGlaub = new Mibelix.Banco.WpfControls.clsGlaeubigerID();
                        ClGlaub.Load(User.Db);
                        sGläubigerID = ClGlaub.GetIDByKonto(iKontoID);
                    }
                    rsAufträge.SetValue("GläubigerID", sGläubigerID);
                }

                clsGVs.SetAuftrBaseData(rsAufträge, gvCode, iKontoID);
                rsAufträge.Update();

                // Sends with the same arguments as the send in CheckManuellAuftraege and returns
                // its result.
                return clsSend.HbDoSend(true, false, false);

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "SendManuellAuftrag");
                return false;
            }
        }

        //--------------------------------------------------------------------

        public static string GetMandatFromBestandMemo(string sMemo, out string GläubigerID)
        {
            // Splits Memo at the first tab: the text before it is the creditor ID and the text
            // after it is returned as the mandate reference. E.g. "AB1\tM-9" gives "AB1" and
            // "M-9". An empty memo, no tab, or a tab at position 0 yields two empty strings.
            GläubigerID = "";                           //<OUT> Gläubiger ID Anfang
            if (sMemo != "")
            {
                int s1 = sMemo.IndexOf('\t');     //<OUT> Gläubiger ID zurueck liefern
                if (s1 > 0)
                {
                    GläubigerID = sMemo.Substring(0, s1);
                    return sMemo.Substring(s1 + 1);
                }
            }
            return "";
        }

        //--------------------------------------------------------------------

        private static string pGetSequenzFromBestandMemo(string Memo)
        {
            // The sequence is derived from the mandate reference alone; the creditor ID is
            // discarded.
            string dummy;
            string MandatRef = GetMandatFromBestandMemo(Memo, out dummy);
            return clsSepa.GetSequenzFromMandRef(MandatRef);
        }

        //--------------------------------------------------------------------
    }
}
