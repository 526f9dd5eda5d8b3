/*
 * Turns the payments picked by a collection run into stored collective orders and works out
 * payment due dates. SaveSamel branches on Global.gGutLas into the transfer path or the
 * direct-debit path. Both paths read the payment IDs that clsLauf left in Global.IDs, create or
 * reuse a Sammelaufträge row through SaveNewSammel, and append one SammelEinzel row per payment
 * found. They then advance the payments' schedule fields and finish with UpdateSammelDetails,
 * which totals the order's rows. GetNextTermin and GetLastTermin decide which schedule date falls
 * in the run month, and clsLauf also uses them to select due payments; GetNextZahlungTermin moves
 * a payment's NextTermin past a reference date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Sammellauf
{
    public static class Berechnung
    {
        //#####################################################################################################################################################
        public static bool SaveSamel(bool bSent)
        {
            // A value of 1 selects credit transfers; any other value, including MOD_LASTSCHRIFT
            // (2), takes the direct-debit path.
            if (Global.gGutLas == 1)
                return SaveSammelGutschrift(bSent);
            else
                return SaveSammelLastschrift(bSent);
        }
        //#####################################################################################################################################################
        private static bool SaveSammelGutschrift(bool bSent)
        {
            // Writes one collective transfer order from Global.IDs[0], the single group filled by
            // DoSammellaufGutschrift. Unlike the direct-debit path, this path starts no
            // transaction of its own. Any exception shows a message and returns false.
            try
            {
                int iSamID = 0;
                // SelectedDate is a nullable DateTime, so this cast throws when no date is picked,
                // which ends in the catch below. The same date becomes Zuletzt on every processed
                // payment and is the reference for moving NextTermin.
                DateTime dZuletzt = (DateTime)Global.gfrm.s.dt.SelectedDate;
                string sZuletzt = dZuletzt.ConvDate2Hbci();

                // In modSammel the rows are appended to the existing order Global.SammelID.
                // Otherwise a new order is inserted, and SaveNewSammel also stores its ID in
                // Global.SammelID.
                if (Global.gModus == Global.eModus.modSammel)
                    iSamID = Global.SammelID;
                else
                    iSamID = SaveNewSammel(bSent);

                // SaveNewSammel returns 0 when it fails, after showing its own message. In that
                // case nothing below runs and the method still returns true.
                if (iSamID > 0)
                {
                    // New row IDs start one above the highest existing SammelEinzel ID and are
                    // counted up locally. For example, a maximum of 41 gives 42, 43 and 44 for
                    // three payments.
                    int iID = new RecordSet().GetMax("ID", "SammelEinzel", Global.gDB) + 1;

                    // Every transfer payment and every recipient is loaded once, so the loop looks
                    // rows up with Find instead of running one query per ID.
                    RecordSet rZahl = new RecordSet("Select * from Zahlungen where Typ = " + ((int)AuftragTyp.AuftragsTyp.Ueberweisung).ToString(), Global.gDB);
                    RecordSet rEmpf = new RecordSet("Select * from Empfänger", Global.gDB);
                    // The filter ID = 0 gives a set that is used here only to append the new
                    // SammelEinzel rows.
                    RecordSet rSam = new RecordSet("Select * from SammelEinzel where ID = 0", Global.gDB);
                    foreach (int iInd in Global.IDs[0])
                    {
                        // Rewinds before each Find so every lookup starts at the first row. An ID
                        // with no matching payment is skipped and gets no row.
                        rZahl.MoveFirst();
                        if (rZahl.Find("ID", iInd.ToString()))
                        {
                            rSam.AddNew();
                            rSam.SetLong("ID", iID++);
                            rSam.SetLong("ZahlID", rZahl.GetLong("ID"));
                            rEmpf.MoveFirst();
                            // If no recipient matches EmpfID, EOF is true and the account, bank
                            // code and name fields of the new row stay unset.
                            rEmpf.Find("ID", rZahl.GetValue("EmpfID"));
                            if (!rEmpf.EOF)
                            {
                                rSam.SetValue("Konto_Empf", rEmpf.GetValue("KontoNummer"));
                                rSam.SetValue("BLZ_Empf", rEmpf.GetValue("Bankleitzahl"));
                                rSam.SetValue("Name", rEmpf.GetValue("Name"));
                            }
                            rSam.SetLong("SammelID", iSamID);
                            rSam.SetValue("Kennung", "HKCCS");
                            rSam.SetValue("Betrag", rZahl.GetValue("Betrag"));
                            rSam.SetValue("Währung", rZahl.GetValue("Währung"));
                            // The order row gets the result of AutoText.Get, while the payment
                            // keeps its stored VWZ unchanged.
                            rSam.SetValue("VWZ", AutoText.Get(rZahl.GetValue("VWZ")));
                            rSam.SetValue("TextSchl", rZahl.GetValue("TextSchl"));
                            rSam.SetLong("Kategorie", rZahl.GetLong("Kategorie"));

                            // The payment is tied to this order and stamped with today's date and
                            // the run date. These three fields are written whether or not IsOnline
                            // is set.
                            rZahl.SetValue("Datum", MibelixProcs.TodayHbci());
                            rZahl.SetLong("SammelID", iSamID);
                            rZahl.SetValue("Zuletzt", sZuletzt);
                            // The schedule is advanced here only when IsOnline is false. When it
                            // is true, this method leaves NextTermin and Flags unchanged.
                            if (!Global.IsOnline)
                            {
                                if (rZahl.GetLong("Turnus") > 0)
                                {
                                    // Moves NextTermin to the first period date strictly after the
                                    // run date; GetNextZahlungTermin does the stepping.
                                    DateTime dNxt = GetNextZahlungTermin(rZahl.GetValue("NextTermin").ConvHbci2Date(), rZahl.GetLong("Turnus"), dZuletzt);

                                    //Last transaction?
                                    DateTime dLetztmalig = new DateTime(2099, 1, 1);
                                    // An empty Letztmals keeps the far-future default, so a
                                    // payment without an end date is not marked finished here.
                                    if (!string.IsNullOrWhiteSpace(rZahl.GetValue("Letztmals")))
                                    {
                                        dLetztmalig = rZahl.GetValue("Letztmals").ConvHbci2Date();
                                    }
                                    // NextTermin is stored before the end check, so a finished
                                    // payment still carries the date that follows its last one.
                                    rZahl.SetValue("NextTermin", dNxt.ConvDate2Hbci());
                                    // Flag 2 marks the payment as finished once its next date
                                    // would fall after the last allowed date; a payment with
                                    // Turnus 0 or below is finished straight away. Both selection runs only
                                    // pick rows with Flags = 0.
                                    if (dNxt > dLetztmalig && dLetztmalig > DateTime.MinValue)
                                        rZahl.SetLong("Flags", 2);
                                }
                                else
                                    rZahl.SetLong("Flags", 2);
                            }
                        }
                    }
                    // The new SammelEinzel rows and the changed payments are written back once,
                    // after the loop. UpdateSammelDetails must come after rSam.Update because it
                    // totals the order from the SammelEinzel rows it queries.
                    rSam.Update();
                    rZahl.Update();
                    // In modSammel the total also includes rows the existing order held before
                    // this call, since every row with this SammelID is summed.
                    UpdateSammelDetails(iSamID);

                    rZahl.Close();
                    rEmpf.Close();
                    rSam.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "Sammelüberweisung erstellen");
                return false;
            }
        }
        //#####################################################################################################################################################
        private static bool SaveSammelLastschrift(bool bSent)
        {
            try
            {
                // iSum counts the IDs in all four groups and is the divisor for the progress
                // percentage. The progress window is opened only when iSum is above zero.
                int     iSum    = Global.IDs[0].Count + Global.IDs[1].Count + Global.IDs[2].Count + Global.IDs[3].Count;
                int     iCnt    = 0;
                int     iSamID  = 0;
                // Mndt holds the mandate parts in the order mandate, date, sequence. This is the
                // same order in which they are joined with tabs back into Mandatsref when a first
                // debit is switched to recurring.
                string[] Mndt = {"","",""};
                string  sVWZ    = "";
                DateTime dZuletzt = (DateTime)Global.gfrm.s.dt.SelectedDate;
                string sZuletzt = dZuletzt.ConvDate2Hbci();
                DateTime dNext = DateTime.Now;
                int     iTyp    = 0;
                int     iDoRow  = 0;

                // IsChecked is a nullable bool, and this cast throws if it is null. When it is
                // true, each debit's purpose text gets a note naming its next date.
                bool    bPre    = (bool)Global.gfrm.s.chkPre.IsChecked;

                string sTyp ="";
                // The combo text sets Kennung for every row, and any text other than the two named
                // ones falls back to HKDMC. SaveNewSammel repeats the same mapping for the order
                // row.
                if(((ComboBox)Global.gfrm.o.cboTyp).Text == "SEPA-Basis Lastschrift")
                    sTyp = "HKDME";
                else if(((ComboBox)Global.gfrm.o.cboTyp).Text == "SEPA-Firmen Lastschrift")
                    sTyp = "HKBME";
                else
                    sTyp = "HKDMC";

                // Commits once per sequence group that saved, then opens the next transaction,
                // which is committed after the loop. If an exception is thrown, the open
                // transaction is rolled back.
                Global.gDB.BeginTrans();
                RecordSet rZahl = new RecordSet("Select * from Zahlungen where Typ = " + ((int)AuftragTyp.AuftragsTyp.Lastschrift).ToString(), Global.gDB);
                RecordSet rEmpf = new RecordSet("Select * from Empfänger", Global.gDB);
                RecordSet rSam = new RecordSet("Select * from SammelEinzel where ID = 0", Global.gDB);
                // The ID is taken once before the loop and counted up across all four groups, so
                // rows of every group get consecutive numbers.
                int iID = new RecordSet().GetMax("ID", "SammelEinzel", Global.gDB) + 1;

                if (iSum > 0)
                    Global.StartProgress("Sammellauf");

                // Groups are processed in index order 0 to 3, which DoSammellaufLastschrift fills
                // as OOFF, FRST, RCUR and FNAL. An empty group creates no order.
                for (iTyp = 0; iTyp < 4; iTyp++)
                {
                    if (Global.IDs[iTyp].Count > 0)
                    {
                        // In modSammel every group goes into the same existing order. Otherwise
                        // each non-empty group gets its own order: iTyp chooses the order's
                        // Sequenz, and iDoRow counts only the orders created so far. That count
                        // matches the order in which DoSammellaufLastschrift adds one preview row
                        // per non-empty group. Example: with groups 0 and 2 filled, the calls get
                        // (0, 0) and (2, 1).
                        if (Global.gModus == Global.eModus.modSammel)
                            iSamID = Global.SammelID;
                        else
                            iSamID = SaveNewSammel(bSent, iTyp, iDoRow++);

                        if (iSamID > 0)
                        {
                            foreach (int iInd in Global.IDs[iTyp])
                            {
                                rZahl.MoveFirst();
                                if(rZahl.Find("ID", iInd.ToString()))
                                {
                                    rSam.AddNew();
                                    rSam.SetLong("ID", iID++);
                                    rSam.SetLong("ZahlID", rZahl.GetLong("ID"));
                                    // Cleared for each payment so that a payment without a
                                    // recipient does not carry the previous payment's mandate into
                                    // the pre-notification text.
                                    Mndt[0] = "";
                                    rEmpf.MoveFirst();
                                    rEmpf.Find("ID", rZahl.GetValue("EmpfID"));
                                    if (!rEmpf.EOF)
                                    {
                                        rSam.SetValue("Konto_Empf", rEmpf.GetValue("KontoNummer"));
                                        rSam.SetValue("BLZ_Empf", rEmpf.GetValue("Bankleitzahl"));
                                        rSam.SetValue("Name", rEmpf.GetValue("Name"));
                                        // The row keeps the recipient's Mandatsref as it was read,
                                        // before any sequence change below.
                                        rSam.SetValue("Mandatsref", rEmpf.GetValue("Mandatsref"));
                                        Mndt[0] = MandatsRef.Mandat(rEmpf.GetValue("Mandatsref"));
                                        Mndt[2] = MandatsRef.Sequenz(rEmpf.GetValue("Mandatsref"));
                                        // A first debit (FRST) is switched to RCUR on the
                                        // recipient and saved at once, so the next run's
                                        // GetSequenzAsInt sorts this recipient into the recurring
                                        // group. This also happens on a repeat run with
                                        // bWiederholen. The update lies inside the open
                                        // transaction, so a later failure in the same group rolls
                                        // it back.
                                        if (Mndt[2] == "FRST")
                                        {
                                            Mndt[2] = "RCUR";
                                            Mndt[0] = MandatsRef.Mandat(rEmpf.GetValue("Mandatsref"));
                                            Mndt[1] = MandatsRef.Datum(rEmpf.GetValue("Mandatsref"));
                                            rEmpf.SetValue("Mandatsref", String.Join("\t", Mndt));
                                            rEmpf.Update();
                                        }
                                    }
                                    rSam.SetLong("SammelID", iSamID);
                                    rSam.SetValue("Kennung", sTyp);
                                    rSam.SetValue("Betrag", rZahl.GetValue("Betrag"));
                                    rSam.SetValue("Währung", rZahl.GetValue("Währung"));
                                    rSam.SetValue("TextSchl", rZahl.GetValue("TextSchl"));
                                    rSam.SetLong("Kategorie", rZahl.GetLong("Kategorie"));
                                    sVWZ = AutoText.Get(rZahl.GetValue("VWZ"));
                                    // The note is added only when GetNextTermin returns a date in
                                    // the run's month that is not after the run date and is not
                                    // MinValue. This is the same test clsLauf uses to call a
                                    // payment due. Letztmals bounds the search, and the far-future
                                    // default applies when it is empty.
                                    if (bPre)
                                    {
                                        DateTime dEnd = new DateTime(2099, 1, 1);
                                        if (!string.IsNullOrWhiteSpace(rZahl.GetValue("Letztmals")))
                                        {
                                            dEnd = rZahl.GetValue("Letztmals").ConvHbci2Date();
                                        }

                                        dNext = GetNextTermin(dZuletzt, rZahl.GetValue("NextTermin").ConvHbci2Date(), dEnd, rZahl.GetLong("Turnus"));
                                        // Example: with a run date on the 20th of month M and
                                        // NextTermin on the 5th of M, the 5th passes. The note
                                        // then names that date in the current culture's short date
                                        // format.
                                        if (dNext.Month == dZuletzt.Month && dNext.Year == dZuletzt.Year && dNext <= dZuletzt && dNext > DateTime.MinValue)
                                            sVWZ += " DIE NÄCHSTE LASTSCHRIFT FÜR MANDAT " + Mndt[0] + " ERFOLGT AM " + dNext.ToShortDateString();
                                    }

                                    rSam.SetValue("VWZ", sVWZ);

                                    // On a repeat run (bWiederholen) the payments themselves are
                                    // left untouched: no new Datum, SammelID, Zuletzt, NextTermin
                                    // or Flags.
                                    if (!Global.bWiederholen)
                                    {
                                        rZahl.SetValue("Datum", MibelixProcs.TodayHbci());
                                        rZahl.SetLong("SammelID", iSamID);
                                        rZahl.SetValue("Zuletzt", sZuletzt);
                                        // The schedule handling matches the transfer path:
                                        // NextTermin is moved past the run date, and Flags is set
                                        // to 2 past Letztmals or when Turnus is 0 or below.
                                        if (!Global.IsOnline)
                                        {
                                            if (rZahl.GetLong("Turnus") > 0)
                                            {
                                                DateTime dNxt = GetNextZahlungTermin(rZahl.GetValue("NextTermin").ConvHbci2Date(), rZahl.GetLong("Turnus"), dZuletzt);

                                                //Last transaction?
                                                DateTime dLetztmalig = new DateTime(2099, 1, 1);
                                                if (!string.IsNullOrWhiteSpace(rZahl.GetValue("Letztmals")))
                                                {
                                                    dLetztmalig = rZahl.GetValue("Letztmals").ConvHbci2Date();
                                                }
                                                rZahl.SetValue("NextTermin", dNxt.ConvDate2Hbci());
                                                if (dNxt > dLetztmalig && dLetztmalig > DateTime.MinValue)
                                                    rZahl.SetLong("Flags", 2);
                                            }
                                            else
                                                rZahl.SetLong("Flags", 2);
                                        }
                                    }
                                }
                                // Update and the progress step sit outside the Find check, so an
                                // ID with no matching payment still advances the progress.
                                // Example: the third of eight IDs gives (3 * 100) / 8 = 37 by
                                // integer division.
                                rSam.Update();
                                Global.SetProgress((++iCnt * 100) / iSum, "Fortschritt: ");
                            }
                            rZahl.Update();
                            Global.gDB.CommitTrans();
                            // This runs after the commit and before the next BeginTrans, so the
                            // total it writes is not undone by the rollback in the catch.
                            UpdateSammelDetails(iSamID);
                            Global.gDB.BeginTrans();
                        }
                    }
                }
                // Commits the transaction opened after the last saved group, or the first
                // transaction if no group was saved.
                Global.gDB.CommitTrans();
                Global.StopProgress();

                rZahl.Close();
                rEmpf.Close();
                rSam.Close();

                return true;
            }
            catch (Exception ex)
            {
                // Only the currently open transaction is rolled back; groups committed earlier in
                // the loop stay saved.
                if (Global.gDB != null) Global.gDB.RollbackTrans();
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "Sammellastschrift erstellen");
                return false;
            }
        }
        //#####################################################################################################################################################
        private static int SaveNewSammel(bool bSent, int iRow = 0, int iDoRow = 0)
        {
            // Inserts one Sammelaufträge header and returns its new ID, or returns 0 after showing
            // an error. For transfers (gGutLas other than 2) the Kennung stays HKCME, and no
            // creditor ID or Sequenz is written.
            try
            {
                string sType = "HKCME";
                // iDoRow is passed on to KontoID to pick the order's account; the transfer path
                // passes the default 0.
                int iKontoID = Global.gfrm.v.KontoID(iDoRow);
                clsGlaeubigerID glgID = new clsGlaeubigerID();

                if (Global.gGutLas == 2)
                {
                    if (((ComboBox)Global.gfrm.o.cboTyp).Text == "SEPA-Basis Lastschrift")
                        sType = "HKDME";
                    else if (((ComboBox)Global.gfrm.o.cboTyp).Text == "SEPA-Firmen Lastschrift")
                        sType = "HKBME";
                    else
                        sType = "HKDMC";
                    
                    // Creditor IDs are loaded only for debits, where GläubigerID is looked up
                    // below by the chosen account.
                    glgID.Load(Global.gDB);
                }
                    
                RecordSet rAuftr = new RecordSet("Select * from Sammelaufträge where ID = 0", Global.gDB);
                // Example: a highest existing ID of 7 gives 8, which is both returned and stored
                // in Global.SammelID.
                int iID = new RecordSet().GetMax("ID", "Sammelaufträge", Global.gDB) + 1;

                rAuftr.AddNew();
                rAuftr.SetLong("ID", iID);
                rAuftr.SetLong("KontoID", iKontoID);
                rAuftr.SetValue("Kennung", sType);
                rAuftr.SetValue("Name", Global.gfrm.s.txtName.Text);
                // Betrag starts at 0 and Anzahl is not set here; UpdateSammelDetails fills both
                // after the single rows are saved.
                rAuftr.SetValue("Betrag", "0");
                rAuftr.SetValue("Währung", "EUR");
                rAuftr.SetValue("Ausfdatum", Global.gfrm.s.dt.SelectedDate.Value.ConvDate2Hbci());
                if (Global.gGutLas == 2)
                {
                    rAuftr.SetValue("GläubigerID", glgID.GetIDByKonto(iKontoID));
                    // iRow is the group index in Global.IDs, so the order's Sequenz matches the
                    // mandate sequence of its payments: 0 gives OOFF, 1 gives FRST, 2 gives RCUR
                    // and any other value gives FNAL.
                    if (iRow == 0)
                        rAuftr.SetValue("Sequenz", "OOFF");
                    else if (iRow == 1)
                        rAuftr.SetValue("Sequenz", "FRST");
                    else if (iRow == 2)
                        rAuftr.SetValue("Sequenz", "RCUR");
                    else
                        rAuftr.SetValue("Sequenz", "FNAL");
                }
                rAuftr.SetLong("Flags", 17);
                rAuftr.SetLong("Turnus", 0);
                rAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
                rAuftr.Update();
                // Overwrites Global.SammelID, so in the debit path with several groups it ends up
                // holding the ID of the last order created.
                Global.SammelID = iID;

                return iID;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "Sammelauftrag erstellen");
                return 0;
            }
        }
        //#####################################################################################################################################################
        public static DateTime GetLastTermin(DateTime dAkt, DateTime dNext, DateTime dFirst, int iTurnus)
        {
            // Used on repeat runs (bWiederholen) to find the schedule date in dAkt's month that
            // was already due, stepping back from NextTermin. For Turnus below 1 the result is
            // dNext, unless dAkt lies before dFirst.
            if(iTurnus < 1)
            {
                if (dAkt < dFirst)
                    return DateTime.MinValue;
                else
                    return dNext;
            }
            else
            {
                bool bFound = true;
                int iCount = 0;
                DateTime dTmp;
                DateTime dRet = DateTime.Now;
                while (bFound)
                {
                    // Turnus 13, 26 and 52 step by 28, 14 and 7 days, from (52 / Turnus) * 7 with
                    // integer division (4, 2 and 1 weeks). Any other value steps by that many
                    // months.
                    if (iTurnus == 13 || iTurnus == 26 || iTurnus == 52)
                        dTmp = dNext.AddDays(-(52 / iTurnus) * 7);
                    else
                        dTmp = dNext.AddMonths(-iTurnus);

                    // The first step comes before any check, so dNext itself is never a candidate.
                    // A step lying in dAkt's month and not before dFirst is the result. Reaching
                    // dFirst or earlier ends with MinValue, and so does a period that jumps over
                    // dAkt's month into an earlier one. Example: with dNext on the 15th of M+2, a
                    // monthly Turnus and dAkt on the 20th of M, the 15th of M+1 matches no branch,
                    // and the 15th of M is returned.
                    if (dTmp.Month == dAkt.Month && dTmp.Year == dAkt.Year && dTmp >= dFirst)
                    {
                        dRet = dTmp;
                        bFound = false;
                    }
                    else if (dTmp <= dFirst)
                    {
                        dRet = DateTime.MinValue;
                        bFound = false;
                    }
                    else if (dTmp < dAkt)
                    {
                        dRet = DateTime.MinValue;
                        bFound = false;
                    }
                    dNext = dTmp;
                    // After 102 passes the search stops and returns MinValue.
                    if (iCount++ > 100)
                    {
                        dRet = DateTime.MinValue;
                        bFound = false;
                        break;
                    }
                }
                return dRet;
            }
        }
        //#####################################################################################################################################################
        public static DateTime GetNextTermin(DateTime dAkt, DateTime dNext, DateTime dLast, int iTurnus)
        {
            // Decides whether a payment falls due in dAkt's month and on which date; clsLauf then
            // accepts the date only if it is not after dAkt. For Turnus below 1 the stored date is
            // returned unless dAkt lies past a set dLast. A dLast of MinValue counts as no end
            // date.
            if(iTurnus < 1)
            {
                if (dAkt > dLast && dLast > DateTime.MinValue)
                    return DateTime.MinValue;
                else
                    return dNext;
            }
            else
            {
                bool bFound = true;
                int iCount = 0;
                // An overdue NextTermin is replaced by dAkt itself, so a payment missed in an
                // earlier month is picked up on the run date. Example: with dAkt on the 20th of M,
                // a NextTermin on the 5th of M-1 gives the 20th of M. A NextTermin on the 25th of
                // M gives the 25th, which clsLauf then rejects as being after dAkt.
                DateTime dTmp = (dNext < dAkt) ? dAkt : dNext;
                DateTime dRet = DateTime.Now;
                while (bFound)
                {
                    // A date in dAkt's month is the result when it is within dLast or no end date
                    // is set. A date past a set dLast, or one in a later month, ends with
                    // MinValue.
                    if (dTmp.Month == dAkt.Month && dTmp.Year == dAkt.Year && (dTmp <= dLast || dLast == DateTime.MinValue))
                    {
                        dRet = dTmp;
                        bFound = false;
                    }
                    else if (dTmp >= dLast && dLast != DateTime.MinValue)
                    {
                        dRet = DateTime.MinValue;
                        bFound = false;
                    }
                    else if (dTmp > dAkt)
                    {
                        dRet = DateTime.MinValue;
                        bFound = false;
                    }
                    // Stepping uses the same 28, 14 and 7 day and month rules as GetLastTermin,
                    // counted forward from dNext.
                    if (iTurnus == 13 || iTurnus == 26 || iTurnus == 52)
                        dTmp = dNext.AddDays((52 / iTurnus) * 7);
                    else
                        dTmp = dNext.AddMonths(iTurnus);

                    dNext = dTmp;
                    // Same 102-pass cap as in GetLastTermin.
                    if (iCount++ > 100)
                    {
                        dRet = DateTime.MinValue;
                        bFound = false;
                        break;
                    }
                }
                return dRet;
            }
        }
        //#####################################################################################################################################################
        public static DateTime GetNextZahlungTermin(DateTime dAkt, int iTurnus, DateTime dVon)
        {
            // Returns the first schedule date strictly after dVon, stepping forward from dAkt, the
            // stored NextTermin. A dAkt already after dVon is returned unchanged.
            bool bFound = true;
            DateTime dNext = dAkt;
            if (dNext > dVon)
            {
                return dNext;
            }
            else
            {
                DateTime dRet = DateTime.Now;
                while (bFound)
                {
                    switch (iTurnus)
                    {
                        // For -1 and 0 no step is made and the loop ends at once, so the result is
                        // dRet, the current time. A Turnus not listed here also returns the
                        // current time, through default.
                        case -1: //Einmalig
                            break;
                        case 0: //Manuell
                            break;
                        case 1: //Monatlich
                        case 2: //Zweimonatlich
                        case 3: //Quartalsweise
                        case 4: //Viermonatlich
                        case 5: //Fünfmonatlich
                        case 6: //Halbjährlich
                        case 9: //Dreiviertel jährlich
                        case 12://Jährlich
                            // Each step adds to the previous result, so a day clipped by AddMonths
                            // stays clipped. The 31st plus one month gives the last day of a
                            // shorter month, and later steps keep that day.
                            dNext = dNext.AddMonths(iTurnus);
                            break;
                        case 13://Vierwöchentlich
                            dNext = dNext.AddDays(28);
                            break;
                        case 26://Zweiwöchentlich
                            dNext = dNext.AddDays(14);
                            break;
                        case 52://Wöchentlich
                            dNext = dNext.AddDays(7);
                            break;
                        default:
                            dNext = dVon;
                            return dRet;
                    }
                    // Stepping continues while the date is on or before dVon. Example: with dAkt
                    // on the 10th of a 30-day month M, Turnus 26 and dVon on the 30th of M, the
                    // 24th is still on or before dVon, so the 8th of M+1 is returned.
                    if (iTurnus > 0)
                    {
                        if (dNext <= dVon)
                            bFound = true;
                        else
                        {
                            bFound = false;
                            dRet = dNext;
                        }
                    }
                    else
                        bFound = false;
                }
                return dRet;
            }
        }
        //#####################################################################################################################################################
        private static void UpdateSammelDetails(int ID)
        {
            // Rewrites the order header's Betrag and Anzahl from its SammelEinzel rows. Nothing
            // changes if the header is not found or State() is not above 0.
            RecordSet rSam = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + ID.ToString(), Global.gDB);
            if (rSam.State() > 0 && !rSam.EOF)
            {
                int iAnz = 0;
                rSam.MoveFirst();
                // GetSammelBetrag fills iAnz through ref, so it must run before Anzahl is set on
                // the next line. The sum is stored with double.ToString, so it uses the current
                // culture's format.
                rSam.SetValue("Betrag", GetSammelBetrag(ID, ref iAnz).ToString());
                rSam.SetLong("Anzahl", iAnz);
                rSam.Update();
            }
        }
        //#####################################################################################################################################################
        private static double GetSammelBetrag(int ID, ref int iAnz)
        {
            // Adds BetragWert of every SammelEinzel row with this SammelID and counts the rows.
            // Example: rows worth 10 and 5.5 give 15.5 and an iAnz of 2. On any exception the sum
            // is 0, and iAnz keeps the rows counted up to that point.
            try
            {
                double dBetrag = 0;
                iAnz = 0;

                RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + ID.ToString(), Global.gDB);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    dBetrag += rs.GetValue("Betrag").BetragWert();
                    iAnz++;
                    rs.MoveNext();
                }
                rs.Close();
                return dBetrag;
            }
            catch
            {
                return 0.0;
            }
        }
        //#####################################################################################################################################################
        private static void MultiPayNachSend(int SammelID)
        {
            // Releases every payment of an order from it (SammelID 0) and advances its schedule.
            // The reference date is the first row's Zuletzt and is used for all rows. Unlike the
            // save paths, only Turnus 0 is marked finished here; every other value, including -1,
            // goes to GetNextZahlungTermin.
            using (RecordSet rSam = new RecordSet("Select * from Zahlungen where SammelID = " + SammelID.ToString(), Global.gDB))
            {
                DateTime dZuletzt = DateTime.Now;
                rSam.MoveFirst();
                if (!rSam.EOF) dZuletzt = rSam.GetValue("Zuletzt").ConvHbci2Date();
                while (!rSam.EOF)
                {
                    rSam.SetLong("SammelID", 0);
                    if (rSam.GetLong("Turnus") != 0)
                    {
                        DateTime dNxt = GetNextZahlungTermin(rSam.GetValue("NextTermin").ConvHbci2Date(), rSam.GetLong("Turnus"), dZuletzt);

                        //Last transaction?
                        DateTime dLetztmalig = new DateTime(2099, 1, 1);
                        if (!string.IsNullOrWhiteSpace(rSam.GetValue("Letztmals")))
                        {
                            dLetztmalig = rSam.GetValue("Letztmals").ConvHbci2Date();
                        }
                        rSam.SetValue("NextTermin", dNxt.ConvDate2Hbci());
                        if (dNxt > dLetztmalig && dLetztmalig > DateTime.MinValue)
                            rSam.SetLong("Flags", 2);
                    }
                    else
                        rSam.SetLong("Flags", 2);
                    rSam.MoveNext();
                }
                rSam.Update();
            }
        }
        //#####################################################################################################################################################
    }
}
