/*
 * Gathers the pending orders of the Aufträge table, decides for each one whether the user may send
 * it, and groups the sendable ones into clsBank entries in Global.BankSend before driving the send
 * run over those groups. DoSend reads the orders sorted by KontoID and checks each account with
 * KontoNotAllowed and each order with AuftragCanSend. It then routes the order through IsSscKonto
 * to AddSscKonto, AddDkbSscKonto or AddBankToSend; DoSend_old builds comparable groups by walking
 * Global.Konten and totalling each account with CountRequests. Both then show frmSendeListe and
 * call SendBanken, which hands each group to clsSendHbci or clsSsc, send the remaining EBICS and
 * PayPal work through clsEbics, and finish with SendOver. State is shared through Global fields
 * such as BankSend, AbortSend, SendFinished, LastErrorCode, Connected and frmConn, so grouping
 * must be complete before SendBanken reads the list.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Comm;

namespace Mibelix.Banco.Send 
{
    /// <summary>
    /// Static holder with no fields of its own; every method works on Global and the other static
    /// helpers, so two runs at the same time would share one BankSend list.
    /// </summary>
    static class clsSend
    {
        /// <summary>
        /// Sends all orders with Typ 0 and the given Status. The result is the success of
        /// SendBanken combined with clsEbics.SendEbics when that runs; every early exit (no
        /// accounts, a disallowed account, nothing to send, an exception) returns false. bNurAbruf
        /// comes back true only if no accepted order clears its retrieval flag, e.g. a run of HKSAL
        /// orders only. With bDelete and status 5, clsDb.LöscheNeueAufträge runs at the very end.
        /// </summary>
        public static bool DoSend(int status, out bool bNurAbruf, bool bDelete = false, bool bAskIfSend = true)
        {

            RecordSet rs;
            // Starts at -1 so that the first record, whose KontoID differs from -1, triggers the
            // account lookup at the account change test.
            int lKontoID = -1;
            // Kept across all records of one account; for an inactive account it stays null and
            // every record of that account is skipped.
            KontoDaten konto = null;
            int kid;
            double dZahl = 0.0;
            double dLast = 0.0;
            int iAnzAuftr;
            clsBank sendBank = null;
            bool bCheckAgain;
            // Marker of the current phase; the catch block prints it after "Pos=", so an error
            // dialog shows how far the run got.
            string sErr = "";

            bool bMultiMedium = false;
            bool bSSC = false;
            bool bSscDkb = false;
            bool bSscNoEbics = false;

            // An out parameter must be assigned before any return, including the one in the catch
            // block, so it is set ahead of the try.
            bNurAbruf = true;
            try
            {
                Log.Add("DoSend: Start");
                // Clears the abort and EBICS flags left by an earlier run; SendBanken and the
                // EBICS step after the send loop read them.
                Global.AbortSend = false;
                clsEbics.DoSendEbicsOrPayPal = false;

                sErr = "Start";

                clsDb.HbAuftraegeFlagsOK();
                if (Global.Konten.Count == 0)
                {
                    MessageBox.Show("Keine aktiven Konten vorhanden!", "HbSend: DoSend");
                    return false;
                }
                // Every Add helper searches this list for an existing group, so it must start
                // empty or orders would be merged into groups from an earlier run.
                Global.BankSend.Clear();
                bNurAbruf = true;
                // Set again only by AddBankToSend, when it creates an EBICS group for an order
                // that is not a retrieval.
                Global.EbicsOrderSent = false;

                sErr = "BeFor";                       
                Log.Add("DoSend: Konten " + Global.Konten.Count);
                // Sorting by KontoID keeps all orders of one account together, which the account
                // change test relies on: KontoIDs 3, 3, 7 give one lookup for 3, reuse for the
                // second record and a new lookup for 7.
                rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + 0 + " AND Status = " + status + " ORDER BY KontoID", Global.Db);
                Log.Add("DoSend: Aufträge zu senden: " + rs.RecordCount);
                while (!rs.EOF)
                {
                    kid = rs.GetLong("KontoID");
                    // Reset for every record: each record is one order, so the count handed to the
                    // Add helpers is 0 or 1 and groups grow one order at a time.
                    iAnzAuftr = 0;

                    if (lKontoID != kid) //alle Aufträge eines Kontos
                    {
                        lKontoID = kid;

                        // ItemByID gives null for an account not in Global.Konten, which the log
                        // reports as inactive.
                        konto = Global.Konten.ItemByID(kid);
                        if (konto == null)
                        {
                            Log.Add("Konto mit ID " + kid + " inaktiv");
                        }
                        else if(KontoNotAllowed(kid, konto)) 
                        {
                            // A disallowed account ends the whole run with false, not just that
                            // account; groups built from earlier records stay in Global.BankSend
                            // until the next Clear.
                            Log.Add("DoSend: KontoNotAllowed");
                            return false;
                        }
                    }

                    bool bNurAbrufe = true;
                    if (konto != null)
                    {
                        Log.Add("Auftrag für Konto " + konto.KontoName + " " + rs.GetValue("Kennung"));
                        // AuftragCanSend resets its outs, so dZahl and dLast hold only this
                        // record's amount and go straight to the Add helper for this one order.
                        // Once any accepted order clears bNurAbrufe, the AND keeps bNurAbruf false
                        // for the rest of the run.
                        if (AuftragCanSend(rs, kid, out dZahl, out dLast, out bNurAbrufe))
                        {
                            bNurAbruf = bNurAbruf & bNurAbrufe;
                            ++iAnzAuftr;
                        }
                    }

                    // IsSscKonto only ever sets these flags to true, so they are cleared for every
                    // record; otherwise one screen-scraping account would route the next account's
                    // orders the same way.
                    bSscNoEbics = false;
                    bSscDkb = false;
                    // The count test runs first, which keeps IsSscKonto away from a null konto.
                    // IsSscKonto may set iAnzAuftr to 0 when the matching route is not licensed,
                    // which drops this record.
                    if (iAnzAuftr > 0 && IsSscKonto(konto, ref iAnzAuftr, ref bSscDkb, ref bSscNoEbics))  //SSC-Konto
                    { //SSC-Konto
                        Log.Add("DoSend: IsSscKonto");
                    }
                    
                    // Tested again because IsSscKonto can have zeroed the count. IsSscKonto
                    // returns right after setting one flag, so at most one screen-scraping branch
                    // applies; every other order goes to the HBCI/EBICS grouping.
                    if (iAnzAuftr > 0)
                    {
                        if(bSscNoEbics)
                        {
                            sendBank = AddSscKonto(konto, iAnzAuftr, dZahl, dLast);
                        }
                        else if(bSscDkb)
                        { // DKB - Screenscraping Kreditkartenkonto
                            sendBank = AddDkbSscKonto(konto, iAnzAuftr, dZahl, dLast);
                        }
                        else
                        { //HBCI/EBICS-Konto           
                            // bMultiMedium collects the result of every call. It becomes true once
                            // any group created has more than one security medium.
                            bool bMultiMed;
                            AddBankToSend(konto, iAnzAuftr, dZahl, dLast, out bMultiMed, bNurAbrufe);
                            bMultiMedium |= bMultiMed;
                        }
                        if (sendBank != null)
                        {
                            Log.Add("DoSend: BankID="+ sendBank.BankID + " " + sendBank.BankName
                                + " Konten " + sendBank.Konten.Count);
                        }
                    }
                    rs.MoveNext();
                }

                Log.Add("BanksToSend = " + Global.BankSend.Count);
                // BankSend.Count also includes groups that AddBankToSend created with Modus
                // SEC_NONE and AnzAuftr 0; those pass this test and are skipped later by
                // SendBanken.
                if (Global.BankSend.Count == 0)
                {
                    MessageBox.Show("Es gibt keine Aufträge, die gesendet werden können.", "Send.DoSend");
                    return false;
                }

                Log.Add("DoSend: Sort");
                // Uses clsBank's own ordering; SendBanken then walks the list by index in this
                // sorted order.
                Global.BankSend.Sort();

                // Cleared here and set to true by SendOver or by a cancelled send list; the wait
                // loop near the end depends on it.
                Global.SendFinished = false;
                // The log title describes the whole run: only when every accepted order is a
                // retrieval is it titled as account retrieval.
                if (bNurAbruf)
                {
                    Log.Titel = "Konten abrufen";
                }
                else
                {
                    Log.Titel = "Aufträge senden";
                }

                sErr = "Before Do";
                // One pass per attempt. LastErrorCode is cleared at the start of each pass, so
                // only an error from this pass can ask for a retry, and the progress counters
                // restart so a retry does not add to earlier totals.
                do
                {
                    Global.LastErrorCode = 0;
                    bCheckAgain = false;
 
                    Log.Aktion("Aufträge senden");

                    sErr = "SendeListe";
                    Log.Add("DoSend - vor SendeListe.zeige");
                    Global.GesamtAuftr = 0;
                    Global.GesamtSuccess = 0;
                    Global.ResetProgress();

                    // The send list learns whether any group has several security media. When it
                    // returns false the run counts as aborted: SendFinished and AbortSend are set,
                    // SendBanken is not called, and the EBICS step below is skipped too.
                    if (frmSendeListe.zeige(bMultiMedium))
                    {

                        sErr = "ShowConnWin";
                        // The connection window opens when the option flag asks for it, and for
                        // every run that sends more than retrievals whatever the flag says.
                        if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.showCommWindow) || !bNurAbruf)
                        {
                            Log.Add("DoSend - ShowNewConnWin");
                            Global.ShowNewConnWin(Global.eSendModus.Normal, bNurAbruf);
                        }

                        Log.Add("DoSend - StartOnline");
                        Log.Add("DoSend - SendBanken");
                        // With axSend false SendBanken shows the overall result message itself;
                        // its return value becomes the run result.
                        bSSC = SendBanken(status, false);
                    }
                    else
                    {
                        Log.Add("DoSend: SendFinished (SendeListe)");
                        Global.SendFinished = true;
                        Global.AbortSend = true;
                    }

                    // The whole pass, send list included, repeats only when CheckAndAskConnRetry
                    // sees code 990 and the user agrees.
                    bCheckAgain = CheckAndAskConnRetry();

                }
                while (bCheckAgain);

                // SendBanken dispatches only groups whose Modus is below SEC_EBICS or at least
                // SEC_SSCDKB; the work for the modes in between is done here, after the loop and
                // only if the run was not aborted. CountEbicsAndPayPal runs before
                // DoSendEbicsOrPayPal is read, and the &= makes the run succeed only if both parts
                // do.
                if (!Global.AbortSend)
                {
                    clsEbics.CountEbicsAndPayPal();
                    if (clsEbics.DoSendEbicsOrPayPal)
                    {
                        bSSC &= clsEbics.SendEbics(status);
                    }

                    // The communication check runs only when IsFreischaltung is false.
                    if (!clsFreischalt.IsFreischaltung)
                    {
                        clsFreischalt.CommCheckNew();
                    }
                }

                // SendOver sets SendFinished to true itself, so on this path the following loop
                // ends as soon as the flag is read; while the flag is false it spins without
                // yielding.
                SendOver(bSSC);
                while (!Global.SendFinished)
                {
                }

                // The reference is cleared after Close, so later checks such as the one in
                // SendOver find no open window.
                if (Global.frmConn != null)
                {
                    Global.frmConn.Close();
                    Global.frmConn = null;
                }
                // `&` on two bools evaluates both sides and gives the same result as &&; the
                // orders are deleted only for status 5 with bDelete set, after the window is
                // closed.
                if (status == 5 & bDelete) clsDb.LöscheNeueAufträge();

                return bSSC;
            }
            catch (Exception ex)
            {
                // Any exception during grouping or sending ends here. The dialog shows the message
                // and the sErr phase, e.g. "Pos=SendeListe" for a failure while the send list was
                // open, and the method returns false with bNurAbruf as far as it had been
                // computed.
                MessageBox.Show("DoSend: Abbruch des Sendevorgangs!" + Environment.NewLine
                    + "Fehler: " + ex.Message + Environment.NewLine + "Pos=" + sErr, "HbSend: DoSend", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Returns true at the first rule the account breaks, after showing that rule's message. In
        /// the gardaRiaFreischalt state only an account that CheckKontoInactive accepts may send;
        /// mibelixKontoPayPal accounts need PayPalUse; SEC_EBICS accounts need EbicsUse. An account
        /// that passes all three gets false, and DoSend treats true as a reason to stop the whole
        /// run.
        /// </summary>
        private static bool KontoNotAllowed(int KontoID, KontoDaten konto)
        {
            if (Global.Comm.User.State == gardaRiaState.gardaRiaFreischalt)
            { //Stufe 1
                if (clsFreischalt.CheckKontoInactive(KontoID))
                {
                    Log.Add("  Konto nicht Basis-Konto");
                    // The log and the message both look up the account at Global.AktivKontoId to
                    // name the account the message says may send in this state.
                    Log.Add("  Aufträge für Konto " + konto.KontoNummer
                        + " Basis-Konto " + Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer);
                    MibelixOption.MsgBox("Sie versuchen Aufträge für das Konto " + konto.KontoNummer + " zu senden."
                        + Environment.NewLine
                        + "Mit der Basis-Version können Sie aber nur Aufträge für das Konto "
                        + Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer + " senden.");
                    return true;
                }
            }
            if (konto.KontoTyp == mibelixKontoTyp.mibelixKontoPayPal)
            {
                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.PayPalUse))
                {
                    Log.Add("  PayPal nicht erlaubt");
                    MibelixOption.MsgBox("Sie versuchen Aufträge für ein PayPal-Konto zu senden."
                        + Environment.NewLine
                        + "Mit der Basis-Version können Sie aber nur Aufträge für das Konto "
                        + Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer + " senden.");
                    return true;
                }
            }
            if (konto.SecModus == HbSecModus.SEC_EBICS)
            {
                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.EbicsUse))
                {
                    Log.Add("  EBICS nicht erlaubt");
                    MessageBox.Show("Sie möchten EBICS-Aufträge versenden, aber das EBICS-Modul ist nicht freigeschaltet.", "EBICS");
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Picks a screen-scraping route for an account, testing in this order: bank code 12030000
        /// with an account number longer than 10 characters and GVErlaubt("DKKKU") sets SscDkb;
        /// OnlineModus 99 sets Ssc; bank code 50010517 with Flag.SSCUseIng sets Ssc. The first
        /// licensed match returns true. A match without a licence sets anz to 0 but lets the later
        /// tests run, so the method can return true with anz 0; DoSend then adds nothing because it
        /// tests the count again.
        /// </summary>
        private static bool IsSscKonto(KontoDaten konto, ref int anz, ref bool SscDkb, ref bool Ssc)
        {
            if (konto.BLZ_Bank == "12030000")
            {
                if (konto.KontoNummer.Length > 10 && konto.GVErlaubt("DKKKU"))
                {
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SSCDkbKK))
                    {
                        SscDkb = true;
                        return true;
                    }
                    else
                    {
                        Log.Add("DoSend - DKB-Screenscraping - nicht erlaubt");
                        anz = 0;
                    }
                }
            }
            if (konto.OnlineModus == 99)
            {
                Log.Add("  Screenscraping");
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SSCUse))
                {
                    Ssc = true;
                    return true;
                }
                else
                {
                    Log.Add("DoSend - Screenscraping - nicht erlaubt");
                    anz = 0;
                }
            }
            //если ing
            if (konto.BLZ_Bank == "50010517" && MibelixOption.Flag.SSCUseIng)
            {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SSCUse))
                {
                    Log.Add("DoSend - ING SSC");
                    Ssc = true;
                    return true;
                }
                else
                {
                    Log.Add("DoSend - ING-Screenscraping - nicht erlaubt");
                    anz = 0;
                }
            }
            return false;
        }
        /// <summary>
        /// One group per account: the key is a BankID equal to the negated KontoID together with
        /// Modus SEC_SSC. For KontoID 42 the group has BankID -42; a second order of account 42
        /// finds that group, calls AddKonto again and raises AnzAuftr by anz.
        /// </summary>
        private static clsBank AddSscKonto(KontoDaten konto, int anz, double dZahl, double dLast)
        {
            bool bFound = false;
            
            Log.Add("DoSend - SSC Konto");
            clsBank sendBank = null;
            // When nothing matches, the loop leaves sendBank on the last item; Add below replaces
            // it, so only a matching group is reused.
            for (int j = 0; j < Global.BankSend.Count; j++)
            {
                sendBank = Global.BankSend.Items[j];
                if (sendBank.BankID == -konto.KontoID  &&  sendBank.Modus == HbSecModus.SEC_SSC)
                {
                    bFound = true;
                    break;
                }
            }
            Log.Add("DoSend - Found=" + bFound.ToString());
            if (!bFound)
            {
                sendBank = Global.BankSend.Add();
                sendBank.BankName = konto.BankName;
                sendBank.Modus = HbSecModus.SEC_SSC;
                sendBank.BankID = -konto.KontoID;
            }
            // Runs for a found or a new group alike, with this order's amounts.
            sendBank.AddKonto(konto, dZahl, dLast);
            sendBank.AnzAuftr = sendBank.AnzAuftr + anz;
            return sendBank;
        }
        /// <summary>
        /// Unlike AddSscKonto, the key is the account's real BankID with Modus SEC_SSCDKB, so all
        /// accounts of one bank on this route share a single group and their order counts add up.
        /// </summary>
        private static clsBank AddDkbSscKonto(KontoDaten konto, int anz, double dZahl, double dLast)
        {
            bool bFound = false;
            
            Log.Add("DoSend - DKB Kreditkartenkonto");
            clsBank sendBank = null;
            for (int j = 0; j < Global.BankSend.Count; j++)
            {
                sendBank = Global.BankSend.Items[j];
                if (sendBank.BankID == konto.BankID && sendBank.Modus == HbSecModus.SEC_SSCDKB)
                {
                    bFound = true;
                    break;
                }
            }
            Log.Add("DoSend - Found=" + bFound.ToString());
            if (!bFound)
            {
                sendBank = Global.BankSend.Add();
                sendBank.BankID = konto.BankID;
                sendBank.BankName = konto.BankName;
                sendBank.Modus = HbSecModus.SEC_SSCDKB;
            }
            sendBank.AddKonto(konto, dZahl, dLast);
            sendBank.AnzAuftr = sendBank.AnzAuftr + anz;
            return sendBank;
        }
        /// <summary>
        /// Finds or creates the HBCI/EBICS group for one order of konto and returns it. bMultiMed
        /// reports whether a newly created group ended up with more than one security medium in its
        /// tab-separated Medien; it stays false when an existing group is reused.
        /// </summary>
        private static clsBank AddBankToSend(KontoDaten konto, int anz, double dZahl, double dLast, out bool bMultiMed, bool bNurAbruf)
        {
            bool bFound = false;
             string kkID;
            clsBank sendBank = null;
            bMultiMed = false;

            // kkID is the customer ID the group must carry; it starts as the account's own.
            kkID = konto.KundenID;
            for (int j = 0; j < Global.BankSend.Count; j++)
            {
                clsBank bank = Global.BankSend.Items[j];
                // For an EBICS account kkID is overwritten with each candidate's KundenID, so the
                // KundenID test always matches and the first group with the same BankID is taken.
                // If none matches, the new group gets the KundenID of the last group examined, or
                // the account's own when the list is empty.
                if (konto.SecModus == HbSecModus.SEC_EBICS)
                {
                    kkID = bank.KundenID;
                }
                // A group whose bank has the UserAsKundenID flag is matched on BankID alone,
                // because its KundenID was replaced by the user ID when the group was created.
                if ((bank.Flags & Globals.mibelixBankFlags.UserAsKundenID) != 0)
                {
                    Log.Add("  Bank-Flag: Benutzer = Kunden-ID, KID nicht vergleichen");
                    if (bank.BankID == konto.BankID  )
                    {
                        bFound = true;
                        sendBank = bank;
                        break;
                    }
                }
                else
                {
                    // Without the flag an account joins only a group of the same bank and the same
                    // customer ID, so two customer IDs at one bank become two groups.
                    if (bank.BankID == konto.BankID && bank.KundenID == kkID)
                    {
                        bFound = true;
                        sendBank = bank;
                        break;
                    }
                }
            }
            // A reused group gets the order count, the account entry and an ANDed NurAbruf that
            // stays true only while every added order is a retrieval; its bank settings were
            // loaded when it was created.
            if (bFound)
            {
                sendBank.AnzAuftr = sendBank.AnzAuftr + anz;
                sendBank.AddKonto(konto, dZahl, dLast);
                sendBank.NurAbruf = sendBank.NurAbruf & bNurAbruf;
            }
            else
            {
                // A new group takes its first values from the account and this order; the bank
                // settings come from the bank record found by BankID.
                sendBank = Global.BankSend.Add();
                sendBank.BankID = konto.BankID;
                sendBank.KundenID = kkID;
                sendBank.BankName = konto.BankName;
                sendBank.AddKonto(konto, dZahl, dLast);
                sendBank.AnzAuftr = anz;
                sendBank.Zahl = dZahl;
                sendBank.Last = dLast;
                sendBank.NurAbruf = bNurAbruf;
                RecordSet bankrs = new RecordSet();

                // SucheBankByID fills bankrs and tells whether the bank exists. Its
                // Sicherheitsmodus becomes the group's Modus, which SendBanken later uses to pick
                // the sender.
                if (clsDb.SucheBankByID(sendBank.BankID, bankrs))
                {
                    sendBank.Flags = bankrs.GetLong("Flags");
                    sendBank.Modus = (HbSecModus)bankrs.GetLong("Sicherheitsmodus");
                    // With this flag the group's KundenID becomes the bank record's
                    // Benutzerkennung, which is why the search above ignores KundenID for such
                    // groups.
                    if ((sendBank.Flags & Globals.mibelixBankFlags.UserAsKundenID) != 0)
                    {
                        Log.Add("  Bank-Flag: Benutzer = Kunden-ID");
                        sendBank.KundenID = bankrs.GetValue("Benutzerkennung");
                    }
                    if (sendBank.Modus == HbSecModus.SEC_EBICS)
                    {
                        // EbicsOrderSent becomes true only through an EBICS group that carries an
                        // order which is not a retrieval; retrieval-only EBICS groups leave it
                        // unchanged.
                        if (!bNurAbruf) Global.EbicsOrderSent = true;
                    }
                    sendBank.URL = bankrs.GetValue("Kommunikationsadresse");
                    sendBank.Medium = (HbMedium)bankrs.GetLong("Sicherheitsmedium");
                    sendBank.MediumName = bankrs.GetValue("MediumName");
                    sendBank.TANVerf = bankrs.GetValue("TANVerfahren");
                    sendBank.TANVerfErl = bankrs.GetValue("TANVerfErlaubt");
                    sendBank.TANMedBez = bankrs.GetValue("TANMediumBez");
                    sendBank.TANMedien = bankrs.GetValue("TANMedien");
                    sendBank.BLZ = bankrs.GetValue("Bankleitzahl");
                    sendBank.HBCIVersion = bankrs.GetLong("HBCIVersion");
                    // A group without Medien takes the account's list; otherwise a differing list
                    // is cut by CheckMedien to the media both share, or to "-" when they share
                    // none. A tab left in the result means several media, e.g. "A\tB" sets
                    // bMultiMed.
                    if (string.IsNullOrEmpty(sendBank.Medien)) sendBank.Medien = konto.Medien;
                    else if(sendBank.Medien != konto.Medien) CheckMedien(ref sendBank.Medien, konto.Medien);
                    if (sendBank.Medien.Contains('\t')) bMultiMed = true;
                    bankrs.Close();
                }
                else if (konto.KontoTyp == mibelixKontoTyp.mibelixKontoPayPal)
                {
                    sendBank.Modus = HbSecModus.SEC_PAYPAL;
                    sendBank.Medium = HbMedium.mibelixMedPayPal;
                }
                else
                {
                    // Any other account without a bank record gets this error message and Modus
                    // SEC_NONE.
                    MibelixOption.MsgBox("Zu Konto " + konto.KontoName + " wurde das zugehörige Institut nicht gefunden!" + Environment.NewLine + "Bitte überprüfen Sie die Konto-Daten in der Kontenverwaltung", "HbSend.DoSend",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    sendBank.Modus = HbSecModus.SEC_NONE;
                }

                bankrs = null;
                // A SEC_NONE group stays in Global.BankSend but with AnzAuftr 0, so SendBanken
                // skips it.
                if (sendBank.Modus == HbSecModus.SEC_NONE) sendBank.AnzAuftr = 0;
            }
            return sendBank;
        }

        //Send() - alt
        public static bool DoSend_old(int status, out bool bNurAbruf, bool bDelete = false, bool bAskIfSend = true)
        {

            int anz;
            clsBank bank = null;
            bool bFound;
            KontoDaten konto = null;
            int kid;
            double dZahl = 0.0;
            double dLast = 0.0;
            int iAnzAuftr = 0;
            // Only ever set to true, so it ends true if any group created in the run has several
            // media.
            bool bMultiMed = false;
            string kkID;
            bool bSSC = false;
            bool bSscDkb = false;
            bool bSscNoEbics = false;
            bool bCheckAgain;

            string sErr = "";

            bNurAbruf = true;
            try
            {
                Global.AbortSend = false;
                clsEbics.DoSendEbicsOrPayPal = false;

                sErr = "Start";

                clsDb.HbAuftraegeFlagsOK();
                if (Global.Konten.Count == 0)
                {
                    MessageBox.Show("Keine aktiven Konten vorhanden!", "HbSend: DoSend");
                    return false;
                }


                // Counts groups created with something to send; the test after the loop uses it
                // instead of BankSend.Count.
                anz = 0;
                Global.BankSend.Clear();
                bNurAbruf = true;
                Global.EbicsOrderSent = false;

                sErr = "BeFor";
	            Log.Add("DoSend: Konten " + Global.Konten.Count);

                for (int i = 0; i < Global.Konten.Count; i++)
                {
                    konto = Global.Konten.Items[i];
                    kid = konto.KontoID;

                    bool bNurAbrufe = true;
                    // Accounts that are not online accounts are skipped before counting; the
                    // continue keeps a count left over from an earlier account from being used for
                    // them.
                    if (konto.IsOnlineKonto)
                    {
                        // Totals all orders of this account with the given status, so dZahl and
                        // dLast hold the account's sums and bNurAbrufe is false if any counted
                        // order is not a retrieval.
                        iAnzAuftr = CountRequests(kid, status, out dZahl, out dLast, out bNurAbrufe);
                        bNurAbruf = bNurAbruf & bNurAbrufe;
                    }
                    else
                    {
                        continue;
                    }

                    if (iAnzAuftr > 0)
                    {
                        // These checks mirror KontoNotAllowed, but only the EBICS check stops the
                        // run; the basic-stage and PayPal checks just drop this account's orders.
                        if (Global.Comm.User.State == gardaRiaState.gardaRiaFreischalt)
                        { //Stufe 1
                            if (clsFreischalt.CheckKontoInactive(kid))
                            {
                                Log.Add("  Konto nicht Basis-Konto");
                                Log.Add("  Aufträge für Konto " + konto.KontoNummer
                                    + " Basis-Konto " + Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer);
                                MibelixOption.MsgBox("Sie versuchen Aufträge für das Konto " + konto.KontoNummer + " zu senden."
                                    + Environment.NewLine
                                    + "Mit der Basis-Version können Sie aber nur Aufträge für das Konto "
                                    + Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer + " senden.");
                                iAnzAuftr = 0;
                            }
                        }
                        if (konto.KontoTyp == mibelixKontoTyp.mibelixKontoPayPal)
                        {
                            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.PayPalUse))
                            {
                                Log.Add("  PayPal nicht erlaubt");
                                iAnzAuftr = 0;
                            }
                        }
                        if (konto.SecModus == HbSecModus.SEC_EBICS)
                        {
                            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.EbicsUse))
                            {
                                Log.Add("  EBICS nicht erlaubt");
                                iAnzAuftr = 0;
                                MessageBox.Show("Sie möchten EBICS-Aufträge versenden, aber das EBICS-Modul ist nicht freigeschaltet.", "EBICS");
                                return false;
                            }
                        }

                        // Same route tests as IsSscKonto, written inline and run only when orders
                        // were counted; they set flags instead of returning, so a later test can
                        // still zero the count after an earlier one set a flag.
                        bSscDkb = false;
                        if (konto.BLZ_Bank == "12030000")
                        {
                            if (konto.KontoNummer.Length > 10 && konto.GVErlaubt("DKKKU"))
                            {
                                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SSCDkbKK))
                                { 
                                    bSscDkb = true;
                                }
                                else 
                                {
                                    Log.Add("DoSend - DKB-Screenscraping - nicht erlaubt");
                                    iAnzAuftr = 0;
                                }
                            }
                        }
                        bSscNoEbics = false;
                        if (konto.OnlineModus == 99)
                        {
                            Log.Add("  Screenscraping");
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SSCUse))
                            {
                                bSscNoEbics = true;
                            }
                            else
                            {
                                Log.Add("DoSend - Screenscraping - nicht erlaubt");
                                iAnzAuftr = 0;
                            }
                        }
                    }
                    //если ing
                    if (konto.BLZ_Bank == "50010517" && MibelixOption.Flag.SSCUseIng)
                    {
                        // Runs whether or not orders were counted; for an account with a count of
                        // 0 the count test below still keeps it from being grouped.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SSCUse))
                        {
                            bSscNoEbics = true;
                            Log.Add("DoSend - ING SSC");
                        }
                        else
                        {
                            Log.Add("DoSend - ING-Screenscraping - nicht erlaubt");
                            iAnzAuftr = 0;
                        }
                    }

                    if (iAnzAuftr > 0)
                    {
                        kkID = konto.KundenID;
                        bFound = false;

                        // Each account is visited once here, so a screen-scraping account always
                        // gets a new SEC_SSC group keyed by its negated KontoID, without a search,
                        // and anz rises by one.
                        if (bSscNoEbics)
                        {
                            //z.B. ING (nicht DKB)
                            bank = Global.BankSend.Add();
                            bank.BankName = konto.BankName;
                            bank.AddKonto(konto, dZahl, dLast);
                            bank.AnzAuftr = iAnzAuftr;
                            bank.Modus = HbSecModus.SEC_SSC;
                            bank.BankID = -konto.KontoID;
                            anz++;
                        }
                        else if (bSscDkb)
                        {
                            //DKB - Kreditkartenkonto
                            Log.Add("DoSend - DKB Kreditkartenkonto");
                            // Accounts of the same bank on this route share one SEC_SSCDKB group,
                            // as in AddDkbSscKonto; anz rises only when the group is new.
                            for (int j = 0; j < Global.BankSend.Count; j++)
                            {
                                bank = Global.BankSend.Items[j];
                                if (bank.BankID == konto.BankID && bank.Modus == HbSecModus.SEC_SSCDKB)
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                            Log.Add("DoSend - Found=" + bFound.ToString());
                            if (!bFound)
                            {
                                bank = Global.BankSend.Add();
                                bank.BankID = konto.BankID;
                                bank.BankName = konto.BankName;
                                bank.Modus = HbSecModus.SEC_SSCDKB;
                                anz++;
                            }
                            bank.AddKonto(konto, dZahl, dLast);
                            bank.AnzAuftr = bank.AnzAuftr + iAnzAuftr;
                        }
                        else
                        {
                            //HBCI/EBICS-Konto           
                            for (int j = 0; j < Global.BankSend.Count; j++)
                            {
                                // Same matching as AddBankToSend: an EBICS account copies each
                                // candidate's KundenID into kkID, and a group with the
                                // UserAsKundenID flag is matched on BankID alone.
                                clsBank candidate = Global.BankSend.Items[j];
                                if (konto.SecModus == HbSecModus.SEC_EBICS)
                                {
                                    kkID = candidate.KundenID;
                                }
                                if ((candidate.Flags & Globals.mibelixBankFlags.UserAsKundenID) != 0)
                                {
                                    Log.Add("  Bank-Flag: Benutzer = Kunden-ID, KID nicht vergleichen");
                                    if (candidate.BankID == konto.BankID)
                                    {
                                        bFound = true;
                                        bank = candidate;
                                        break;
                                    }
                                }
                                else if (candidate.BankID == konto.BankID && candidate.KundenID == kkID)
                                {
                                    bFound = true;
                                    bank = candidate;
                                    break;
                                }
                            }
                            if (bFound)
                            {
                                bank.AnzAuftr = bank.AnzAuftr + iAnzAuftr;
                                bank.AddKonto(konto, dZahl, dLast);
                                bank.NurAbruf = bank.NurAbruf & bNurAbrufe;
                            }
                            else
                            {
                                bank = Global.BankSend.Add();
                                bank.BankID = konto.BankID;
                                bank.KundenID = kkID;
                                bank.BankName = konto.BankName;
                                bank.AddKonto(konto, dZahl, dLast);
                                bank.AnzAuftr = iAnzAuftr;
                                bank.Zahl = dZahl;
                                bank.Last = dLast;
                                bank.NurAbruf = bNurAbrufe;
                                RecordSet bankrs = new RecordSet();

                                if (clsDb.SucheBankByID(bank.BankID, bankrs))
                                {
                                    bank.Flags = bankrs.GetLong("Flags");
                                    bank.Modus = (HbSecModus)bankrs.GetLong("Sicherheitsmodus");
                                    if ((bank.Flags & Globals.mibelixBankFlags.UserAsKundenID) != 0)
                                    {
                                        Log.Add("  Bank-Flag: Benutzer = Kunden-ID");
                                        bank.KundenID = bankrs.GetValue("Benutzerkennung");
                                    }
                                    if (bank.Modus == HbSecModus.SEC_EBICS)
                                    {
                                        if (!bNurAbrufe) Global.EbicsOrderSent = true;
                                    }
                                    bank.URL = bankrs.GetValue("Kommunikationsadresse");
                                    bank.Medium = (HbMedium)bankrs.GetLong("Sicherheitsmedium");
                                    bank.MediumName = bankrs.GetValue("MediumName");
                                    bank.TANVerf = bankrs.GetValue("TANVerfahren");
                                    bank.TANVerfErl = bankrs.GetValue("TANVerfErlaubt");
                                    bank.TANMedBez = bankrs.GetValue("TANMediumBez");
                                    bank.TANMedien = bankrs.GetValue("TANMedien");
                                    bank.BLZ = bankrs.GetValue("Bankleitzahl");
                                    bank.HBCIVersion = bankrs.GetLong("HBCIVersion");
                                    if (string.IsNullOrEmpty(bank.Medien)) bank.Medien = konto.Medien;
                                    else if (bank.Medien != konto.Medien) CheckMedien(ref bank.Medien, konto.Medien);
                                    // bMultiMed is never reset, so one multi-media group is enough
                                    // to make the send list receive true.
                                    if (bank.Medien.Contains('\t')) bMultiMed = true;
                                    bankrs.Close();
                                }
                                else if (konto.KontoTyp == mibelixKontoTyp.mibelixKontoPayPal)
                                {
                                    bank.Modus = HbSecModus.SEC_PAYPAL;
                                    bank.Medium = HbMedium.mibelixMedPayPal;
                                }
                                else
                                {
                                    MibelixOption.MsgBox("Zu Konto " + konto.KontoName + " wurde das zugehörige Institut nicht gefunden!" + Environment.NewLine + "Bitte überprüfen Sie die Konto-Daten in der Kontenverwaltung", "HbSend.DoSend",
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                                    bank.Modus = HbSecModus.SEC_NONE;
                                }

                                bankrs = null;
                                if (bank.Modus == HbSecModus.SEC_NONE) bank.AnzAuftr = 0;
                                // A group counts toward anz only if it still has orders after the
                                // SEC_NONE check, so a run whose only group had no bank record
                                // ends with the "no orders" message.
                                if (bank.AnzAuftr > 0)
                                {
                                    anz++;
                                }
                            } //if (bFound)
                        }//else SSC
                        if (bank != null)
                        {
                            Log.Add("DoSend: BankID="+ bank.BankID + " " + bank.BankName
                                + " Konten " + bank.Konten.Count);
                        }
                    }
                }

                Log.Add("BanksToSend = " + anz);
                // The decision rests on anz, not on the number of entries in Global.BankSend.
                if (anz == 0)
                {
                    MibelixOption.MsgBox("Es gibt keine Aufträge, die gesendet werden können.");
                    return false;
                }

                Global.SendFinished = false;
                if (bNurAbruf)
                {
                    Log.Titel = "Konten abrufen";
                }
                else
                {
                    Log.Titel = "Aufträge senden";
                }

                sErr = "Before Do";
                do
                {
                    Global.LastErrorCode = 0;
                    bCheckAgain = false;
 
                    Log.Aktion("Aufträge senden");

                    sErr = "SendeListe";
                    Log.Add("DoSend - vor SendeListe.zeige");
                    Global.GesamtAuftr = 0;
                    Global.GesamtSuccess = 0;
                    Global.ResetProgress();

                    if (frmSendeListe.zeige(bMultiMed))
                    {

                        sErr = "ShowConnWin";
                        if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.showCommWindow) || !bNurAbruf)
                        {
                            Log.Add("DoSend - ShowNewConnWin");
                            Global.ShowNewConnWin(Global.eSendModus.Normal, bNurAbruf);
                        }

                        Log.Add("DoSend - StartOnline");
                        Log.Add("DoSend - SendBanken");
                        bSSC = SendBanken(status, false);
                    }
                    else
                    {
                        Global.SendFinished = true;
                        Global.AbortSend = true;
                    }

                    bCheckAgain = CheckAndAskConnRetry();

                }
                while (bCheckAgain);

                if (!Global.AbortSend)
                {
                    clsEbics.CountEbicsAndPayPal();
                    if (clsEbics.DoSendEbicsOrPayPal)
                    {
                        bSSC &= clsEbics.SendEbics(status);
                    }

                    if (!clsFreischalt.IsFreischaltung)
                    {
                        clsFreischalt.CommCheckNew();
                    }
                }

                SendOver(bSSC);
                while (!Global.SendFinished)
                {
                }
                if (Global.frmConn != null)
                {
                    Global.frmConn.Close();
                    Global.frmConn = null;
                }
                if (status == 5 & bDelete) clsDb.LöscheNeueAufträge();

                return bSSC;
            }
            catch (Exception ex)
            {
                MessageBox.Show("DoSend: Abbruch des Sendevorgangs!" + Environment.NewLine
                    + "Fehler: " + ex.Message + Environment.NewLine + "Pos=" + sErr, "HbSend: DoSend", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

        }

        /// <summary>
        /// Prepares a one-group run for the Freischaltung: clears the log, adds a group for BankID
        /// with the account's customer ID and bank name and an order count of 1, and reads the
        /// security mode from the bank record. It sends nothing itself; it ends by opening the
        /// connection window in eSendModus.Freischalt with SendFinished false. Errors go to a
        /// message box, and nothing is returned.
        /// </summary>
        public static void DoSendFreischalt(int BankID, int KontoID)
        {
            try
            {
                Log.Clear();
                Log.Titel = "Freischaltung";
                Log.Add("Freischaltung" + Environment.NewLine);
                Global.AbortSend = false;

                clsBank bank;
                RecordSet rs;

                bank = Global.BankSend.Add();
                if (Global.Konten.Count == 0)
                {
                    MibelixOption.MsgBox("Keine Konten vorhanden!", "HbSend:DoSendFreischalt");
                    return;
                }

                KontoDaten konto = Global.Konten.ItemByID(KontoID);
                bank.BankID = BankID;
                bank.KundenID = konto.KundenID;
                bank.BankName = konto.BankName;
                bank.AnzAuftr = 1;

                rs = new RecordSet();
                if (clsDb.SucheBankByID(BankID, rs)) bank.Modus = (HbSecModus)rs.GetLong("Sicherheitsmodus");
                else
                {
                    MibelixOption.MsgBox("Bank nicht gefunden: " + BankID.ToString(), "HbSend:DoSendFreischalt");
                    return;
                }
                rs.Close();
                rs = null;

                Global.SendFinished = false;
                Global.ShowNewConnWin(Global.eSendModus.Freischalt, false);

                // Only the local reference is dropped; the group stays in Global.BankSend.
                bank = null;
            }
            catch (Exception ex)
            {
                MibelixOption.MsgBox("DoSendFreischalt: Abbruch des Sendevorgangs!" + Environment.NewLine
                    + "Fehler: " + ex.Message, "HbSend: DoSend", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Sends the groups in Global.BankSend in list order and returns true only if no dispatched
        /// send reported a failure. Groups with AnzAuftr 0 are skipped, and groups whose Modus lies
        /// from SEC_EBICS up to below SEC_SSCDKB are left to the EBICS step in DoSend. With axSend
        /// true the overall result message is not shown; an exception shows a message and returns
        /// false.
        /// </summary>
        public static bool SendBanken(int Status, bool axSend = false)
        {
            try
            {
                clsBank sendBank;
                bool bErr = false;

                Log.Add("SendBanken: " + Global.BankSend.Count);
                for (int i = 0; i < Global.BankSend.Count; i++)
                {
                    // Progress restarts at 0 for each group, and Active and Log.NextBank are set
                    // before the order count test, so they run for skipped groups too.
                    Global.SetProgress(0);
                    Global.BankSend.Active = i;
                    sendBank = Global.BankSend.Items[i];
                    Log.NextBank(sendBank);
                    if (sendBank.AnzAuftr > 0)
                    {
                        Log.zeigeBankAktion(sendBank.BankName);
                        Log.Add("DoSend - SendBank " + sendBank.BankName);
                        // The comparisons rely on the declared order of HbSecModus: modes below
                        // SEC_EBICS go to clsSendHbci, SEC_SSCDKB and above to clsSsc.
                        if (sendBank.Modus < HbSecModus.SEC_EBICS)
                        {
                            if (!clsSendHbci.Send(Status, sendBank))
                                bErr = true;
                        }
                        else if (sendBank.Modus >= HbSecModus.SEC_SSCDKB)
                        {
                            if (!clsSsc.SSCSend(Status, sendBank))
                            {
                                bErr = true;
                            }
                        }
                    }
                    // Checked after every group, so once AbortSend is set no further group is
                    // sent.
                    if (Global.AbortSend)
                    {
                        break;
                    }
                }

                if (!axSend)
                {
                    clsResult.ZeigeGesamtMessage();
                }
                return !bErr;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Abbruch des Sendevorgangs!" + Environment.NewLine + "Fehler: " + ex.Message, "HbSend: SendBanken");
                return false;
            }
        }

        /// <summary>
        /// Decides for one order record whether it may be sent for account KontoID. Retrieval codes
        /// need the read right; order codes need the write right and, for most, a licensed function
        /// and UserSave.CanSendAuftrag. An accepted transfer adds its Betrag to Zahl, an accepted
        /// debit adds it to Last, and either clears bNurAbruf. The outs are reset first, so a
        /// domestic HKCCS whose Betrag reads as 100 returns true with Zahl 100, Last 0 and
        /// bNurAbruf false.
        /// </summary>
        private static bool AuftragCanSend(RecordSet rs,int KontoID, out double Zahl, out double Last, out bool bNurAbruf) {
            Zahl = 0;
            Last = 0;
            bNurAbruf = true;
            
            try
            {
                double betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));

                string sKennung = rs.GetValue("Kennung");

                switch (sKennung)
                {
                    // Pure retrievals: only the read right decides, and bNurAbruf stays true.
                    case "HKSAL":
                    case "HKKAZ":
                    case "HKKAN":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID) )
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    // A recipient account starting with "DE" counts as domestic; any other needs
                    // SEPAForeignTrans, and without it a message is shown for that order and it is
                    // refused. A missing write right or a refusal by CanSendAuftrag falls to the
                    // break and the final false.
                    case "HKCCS":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                        { //SEPA-Überweisung
                            if (UserSave.CanSendAuftrag(rs, true))
                            {
                                string EmpfKonto = rs.GetValue("EmpfKonto");
                                if (EmpfKonto.StartsWith("DE"))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                                else
                                {
                                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPAForeignTrans, false))
                                    {
                                        Zahl += betrag;
                                        bNurAbruf = false;
                                        return true;
                                    }
                                    else
                                    {
                                        Log.Add("NotAllowed: SEPA-Überweisung an " + EmpfKonto);
                                        MessageBox.Show("Sie möchten eine Überweisung ins Ausland durchführen. Dies wird von Ihrer Version nicht unterstützt.");
                                        return false;
                                    }
                                }
                            }
                        }
                        break;


                    // Needs the licence and the write right only; no amount is added, but the
                    // order no longer counts as a retrieval.
                    case "HKKDM":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllTerminU))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                bNurAbruf = false;
                                return true;
                            }
                        }
                        break;

                    case "HKIPZ":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.FutureTransfer))
                        { //Terminierte Überweisung
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;
                    case "HKCSE":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer))
                        { //Terminierte Überweisung
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;

                    case "HKDSE":
                    case "HKBSE":
                    case "HKDSC":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPASingleDebit))
                        { //SEPA-Lastschriften
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Last += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;

                    // Of these five codes only HKCCM and HKCME add to Zahl; the other three add to
                    // Last.
                    case "HKCCM":
                    case "HKCME":
                    case "HKDME":
                    case "HKBME":
                    case "HKDMC":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllMSEPAU))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    if (sKennung == "HKCCM" || sKennung == "HKCME") Zahl += betrag;
                                    else Last += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;

                    case "HKAOM":
                    case "HKAUB":
                    case "HKAUP":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllTransA))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;

                    case "HKWPD":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.WPDepotAbfr, false))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID))
                            {
                                return true;
                            }
                        }
                        break;

                    // All six need AllDepOrders and the write right; only HKWPO and HKWPS clear
                    // bNurAbruf, so the other four still count as retrievals.
                    case "HKWPK":
                    case "HKWPO":
                    case "HKWPR":
                    case "HKWPS":
                    case "HKOAN":
                    case "HKWSO":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllDepOrders, false))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (sKennung == "HKWPO" || sKennung == "HKWPS") bNurAbruf = false;
                                return true;
                            }
                        }
                        break;
                    
                    case "HKUMB":
                    case "HKCUM":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        break;

                    // These four pass without any licence or rights check; the F codes add their
                    // Betrag to Zahl, the L codes add nothing.
                    case "HKZDF":
                    case "HKZDL":
                    case "DKZDF":
                    case "DKZDL":
                        bNurAbruf = false;
                        if (sKennung == "HKZDF" || sKennung == "DKZDF")
                        {
                            Zahl += betrag;
                        }
                        return true;

                    case "HKKAU":
                    case "HKEKA":
                    case "HKEKP":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SCCardOrders))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID))
                            {
                                return true;
                            }
                        }
                        break;


                    // Needs only the write right, with no licence check.
                    case "HKPPD":
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                Zahl += betrag;
                                bNurAbruf = false;
                                return true;
                            }
                        break;


                    // Read right plus AllMSEPAU; accepted as a retrieval with no amount.
                    case "HKDBS":
                    case "HKDMB":
                    case "HKBMB":
                    case "HKCMB":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllMSEPAU))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID))
                            {
                                return true;
                            }
                        }
                        break;


                    case "HKCSB":
                    case "HKCDB":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID))
                            {
                                return true;
                            }
                        }
                        break;

                    // Only the read right decides for this code.
                    case "DKKKU":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID))
                        {
                            return true;
                        }
                        break;

                    // Explicit cases win over these prefix tests, so HKCSE and HKCSB never reach
                    // the HKCS branch. The exact test for HKDSW and HKLSW must stay ahead of the
                    // HKDS prefix test, since "HKDSW" also starts with "HKDS" and would otherwise
                    // need SEPASingleDebit and add to Last. A code matching no case and no prefix
                    // is accepted with bNurAbruf still true.
                    default:
                        if (sKennung.StartsWith("HKCD"))
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer, false))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else if (sKennung.StartsWith("HKCS"))
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer, false))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else if (sKennung == "HKDSW" || sKennung == "HKLSW")
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllLSAuf))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else if (sKennung.StartsWith("HKDS"))
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPASingleDebit))
                            { //SEPA-Lastschriften
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    Last += betrag;
                                    bNurAbruf = false;
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            //Für Kennungen, die nicht behandelt wurden
                            return true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // ex.ToString includes the stack trace; it is both logged and shown, and the
                // record is then refused by the final false.
                Log.Add("AuftragCanSend : " + ex.ToString());
                MessageBox.Show(ex.ToString(), "Send.AuftragCanSend");
            }
            return false;
        }

        /// <summary>
        /// Counts the orders of one account with Typ 0 and the given Status that pass the same
        /// rules as AuftragCanSend, and sums their amounts: Zahl for transfers, Last for debits,
        /// bNurAbruf false once any counted order is not a retrieval. Domestic HKCCS orders of 100
        /// and 50 plus one HKSAL, with all rights, give 3, Zahl 150, Last 0 and bNurAbruf false. A
        /// refused foreign transfer only shows its message and is not counted; the loop goes on.
        /// </summary>
        private static int CountRequests(int KontoID, int Status, out double Zahl, out double Last, out bool bNurAbruf)
        {
            int AnzAuftr = 0;
            Zahl = 0.0;
            Last = 0.0;
            bNurAbruf = true;

            RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + KontoID.ToString()
                + " AND Typ = " + 0 + " AND Status = " + Status.ToString(), Global.Db);
            rs.MoveFirst();
            double betrag;
            while (!rs.EOF)
            {
                betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                string sKennung = rs.GetValue("Kennung");
                switch (sKennung)
                {
                    case "HKSAL":
                    case "HKKAZ":
                    case "HKKAN":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID)) AnzAuftr++;
                        break;
                    case "HKCCS":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID)) 
                        {
                            if (UserSave.CanSendAuftrag(rs, true)) 
                            {
                                string EmpfKonto = rs.GetValue("EmpfKonto");
                                if (EmpfKonto.StartsWith("DE"))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                                else
                                {
                                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPAForeignTrans, false))
                                    {
                                        AnzAuftr++;
                                        Zahl += betrag;
                                        bNurAbruf = false;
                                    }
                                    else
                                    {
                                        Log.Add("NotAllowed: SEPA-Überweisung an " + EmpfKonto);
                                        MessageBox.Show("Sie möchten eine Überweisung ins Ausland durchführen. Dies wird von Ihrer Version nicht unterstützt.");
                                    }
                                }
                            }
                        }
                        break;

                    case "HKKDM":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllTerminU))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                AnzAuftr++;
                                bNurAbruf = false;
                            }
                        }
                        break;

                    case "HKIPZ":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.FutureTransfer))
                        { //Terminierte Überweisung
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKCSE":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer))
                        { //Terminierte Überweisung
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;

                    case "HKDSE":
                    case "HKBSE":
                    case "HKDSC":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPASingleDebit))
                        { //SEPA-Lastschriften
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    AnzAuftr++;
                                    Last += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;
                    case "HKCCM":
                    case "HKCME":
                    case "HKDME":
                    case "HKBME":
                    case "HKDMC":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllMSEPAU))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    AnzAuftr++;
                                    if (sKennung == "HKCCM" || sKennung == "HKCME") Zahl += betrag;
                                    else Last += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;

                    case "HKAOM":
                    case "HKAUB":
                    case "HKAUP":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllTransA))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;

                    case "HKWPD":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.WPDepotAbfr, false))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID)) AnzAuftr++;
                        }
                        break;

                    case "HKWPK":
                    case "HKWPO":
                    case "HKWPR":
                    case "HKWPS":
                    case "HKOAN":
                    case "HKWSO":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllDepOrders, false))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                AnzAuftr++;
                                if (sKennung == "HKWPO" || sKennung == "HKWPS") bNurAbruf = false;
                            }
                        }
                        break;

                     
                    case "HKUMB":
                    case "HKCUM":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                            {
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        break;

                    case "HKZDF":
                    case "HKZDL":
                    case "DKZDF":
                    case "DKZDL":
                        AnzAuftr++;
                        bNurAbruf = false;
                        if (sKennung == "HKZDF" || sKennung == "DKZDF")
                        {
                            Zahl += betrag;
                        }
                        break;

                    case "HKKAU":
                    case "HKEKA":
                    case "HKEKP":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SCCardOrders))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID)) AnzAuftr++;
                        }
                        break;


                    case "HKPPD":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                        {
                            AnzAuftr++;
                            Zahl += betrag;
                            bNurAbruf = false;
                        }
                        break;


                    case "HKDBS":
                    case "HKDMB":
                    case "HKBMB":
                    case "HKCMB":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllMSEPAU))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID)) AnzAuftr++;
                        }
                        break;


                    case "HKCSB":
                    case "HKCDB":
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer))
                        {
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID)) AnzAuftr++;
                        }
                        break;

                    case "DKKKU":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recRead, KontoID)) AnzAuftr++;
                        break;

                    default:
                        if (sKennung.StartsWith("HKCD"))
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer, false))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else if (sKennung.StartsWith("HKCS"))
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegularTransfer, false))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    AnzAuftr++;
                                    Zahl += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else if (sKennung == "HKDSW" || sKennung == "HKLSW")
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllLSAuf))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    AnzAuftr++;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else if (sKennung.StartsWith("HKDS"))
                        {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPASingleDebit))
                            { //SEPA-Lastschriften
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.recWrite, KontoID))
                                {
                                    AnzAuftr++;
                                    Last += betrag;
                                    bNurAbruf = false;
                                }
                            }
                        }
                        else
                        {
                            //Für Kennungen, die nicht behandelt wurden
                            AnzAuftr++;
                        }
                        break;
                }
                // Advances one row per pass whatever case matched; the switch only breaks, so
                // every row is visited.
                rs.MoveNext();
            }
            rs.Close();
            return AnzAuftr;
        }

        /// <summary>
        /// Writes a separator line to the log output; with a non-empty Text it also writes the text
        /// and makes it the current action. With the default "" only the separator appears.
        /// </summary>
        private static void zeigeCommAktion(string Text = "")
        {
            Log.Out("_______________________________________________________");
            if (Text != "")
            {
                Log.Out(Text);
                Log.Aktion(Text);
            }
        }

        /// <summary>
        /// Returns true only after code 990, which the first dialog reports as a connection
        /// problem, and a Yes to the second dialog. Any other code returns false without a dialog,
        /// and No returns false too. DoSend repeats its send pass while this returns true.
        /// </summary>
        public static bool CheckAndAskConnRetry()
        {
            Log.Add("CheckAndAskConnRetry: LastCode=" + Global.LastErrorCode);
            if (Global.LastErrorCode == 990)
            {
                MessageBox.Show("Es gab Probleme mit dem Verbindungsaufbau. Bitte überprüfen Sie Ihre Internet-Verbindung.", "Sendevorgang");
                if (MessageBox.Show("Möchten Sie jetzt nochmal versuchen, die Aufträge zu senden?", "Sendevorgang",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) return true;
            }
            return false;
        }
        /// <summary>
        /// Ends a send run: tells the connection window, if any, that sending is finished, clears
        /// Connected, writes the closing action and an empty status, and sets SendFinished last,
        /// which lets DoSend's wait loop exit.
        /// </summary>
        public static void SendOver(bool NoErrors)
        {
            if (Global.frmConn != null)
            {
                Global.frmConn.Finished();
            }
            Global.Connected = false;
            Log.Aktion("Sendevorgang beendet");
            Log.Status("");
            Global.SendFinished = true;
        }
        /// <summary>
        /// Joins the names of the group's accounts, looked up in Global.Konten by KontoID. With
        /// Klammer the list is wrapped by count: accounts "Giro" and "Spar" give "(Konten: Giro,
        /// Spar)", one account gives "(Konto: Giro)", and none gives "(Konto: )"; without Klammer
        /// only "Giro, Spar" is returned.
        /// </summary>
        public static string ListeSendeKonten(clsBank Bank, bool Klammer= true) {
            string s = "";
            for (int i = 0; i < Bank.Konten.Count; i++)
            {
                if (s != "") s += ", ";
                s += Global.Konten.ItemByID(Bank.Konten[i].KontoID).KontoName;

            }
            if (Klammer)
            {
                return ((Bank.Konten.Count > 1) ? "(Konten: " : "(Konto: " ) + s + ")";
            }
            else return s;
        }

        /// <summary>
        /// Runs DoSend with status 256 and no deletion, passing bAskIfSend on; DoSend's result and
        /// bNurAbruf are discarded and the method always returns true.
        /// </summary>
        public static bool DoSendX(bool bAskIfSend, bool bAutoClose)
        {
            bool bNurAbruf;
            DoSend(256, out bNurAbruf, false, bAskIfSend); //256 = Senden
            return true;
        }

        /// <summary>
        /// Runs Global.Comm.Send with clsFreischalt.CommConnect and Global.Connected true for its
        /// duration, then clears both flags and closes the connection window.
        /// </summary>
        public static void ContinueSendComm() 
        {
            clsFreischalt.CommConnect = true;
            Global.Connected = true;
            Global.Comm.Send();
            Global.Connected = false;
            clsFreischalt.CommConnect = false;
            Global.frmConn.Close();

        }
        /// <summary>
        /// Cuts sBank down to those media of the tab-separated sKonto list that occur in it and
        /// returns whether any remained. The test is a substring search in the whole sBank string.
        /// sBank "A\tB\tC" with sKonto "B\tD" gives "B" and true; no overlap leaves "-" and false.
        /// AddBankToSend ignores the return value and reads the new sBank.
        /// </summary>
        private static bool CheckMedien(ref string sBank, string sKonto)
        {
            string sUse = "";
            string[] medien = sKonto.Split('\t');
            for (int i = 0; i<medien.Length; i++)
            { 
                if(sBank.Contains(medien[i]))
                {
                        if (sUse == "") sUse = medien[i]; else sUse = sUse + "\t" + medien[i];
                }
            }
            if (sUse!="")
            {
                sBank = sUse;
                return true;
            }
            else
            {
                sBank = "-";
                return false;
            }

        }

    }
}
