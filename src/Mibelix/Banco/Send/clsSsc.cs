/*
 * Sends the pending screen-scraping orders of one bank from the Aufträge table and stores the
 * fetched balances and transactions in the account rows. SSCSend routes RDH-medium banks to
 * SendDKB, which batches all accounts' transaction orders into one SendDkb call on the older
 * client, unless SSCSingleStep is set. Every other case uses SSCSendNeu, which sends the first
 * account's orders one at a time. SSCResultNeu and DkbResult write the results through
 * MibelixWriteToDB.WriteSSCToDatabase, and pSetAuftragStatus marks each order row with status 4 on
 * success or 3 on failure. The PIN and progress handlers are attached only around the send calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.ScrapingNeu;
using System.Windows;

namespace Mibelix.Banco.Send
{
    static class clsSsc
    {

        /****************************************************************************
         * SSC-Send - neue Vorgehensweise
         ****************************************************************************/
        public static bool SSCSend(int Status, clsBank Bank)
        {
            Log.Add("SSCSend: Start");
            Log.Out("Screenscaping-Verfahren");
            Log.Aktion(Bank.BankName);

            // RDH-medium banks keep the batched SendDKB path unless SSCSingleStep is set.
            // SSCSendNeu logs its own start lines again, so on that path the three start messages
            // appear twice.
            if (Bank.Modus == HbSecModus.hbSecRdhMedium)
            {
                // DKB
                if (MibelixOption.Flag.SSCSingleStep)
                {
                    Log.Add("SSC DKB: Neues Scraping (Edge)");
                    return SSCSendNeu(Status, Bank);

                }
                else return SendDKB(Status, Bank);
            }
            else
            {
                return SSCSendNeu(Status, Bank);
            }
        }


        /****************************************************************************
         * SSC-Send-Neu
         ****************************************************************************/
        public static bool SSCSendNeu(int Status, clsBank Bank)
        {
            // Set through the ref parameter of SSCResultNeu once a non-empty balance has been
            // stored. After that, any further balance order in this run is deleted instead of
            // sent.
            bool bSaldo = false;
            // Counts visited order rows, deleted ones included. It is compared with Bank.AnzAuftr
            // to tell whether the current balance order is the last pending one.
            int satz = 0;
            bool bSend;
            bool bDelete = false;
            bool bsent = false;
            string DatumVon = "";
            string DatumBis = "";

            Log.Add("SSCSend: Start");
            Log.Out("Screenscaping-Verfahren");
            Log.Aktion(Bank.BankName);

            MibelixBanco ssc = new MibelixBanco();
            // Only the first account listed for the bank is handled here. If it isn't among the
            // loaded accounts, the method returns false before touching the database or the
            // network.
            KontoDaten Konto = Global.Konten.ItemByID(Bank.Konten[0].KontoID);
            if (Konto == null)
            {
                Log.Add("SSCSend: Konto = null : " + Bank.Konten[0].KontoID);
                return false;
            }
            RecordSet rs = new RecordSet();
            // Access data comes from the loaded account, with the PIN read from its database row;
            // in RDH-medium mode the bank row's PIN replaces it. If the account row isn't found,
            // these fields keep their defaults and the run continues with only the account number
            // set.
            if (clsDb.SucheKontoByID(Bank.Konten[0].KontoID, rs))
            {
                ssc.Zugang.Username = Konto.Benutzer;
                ssc.Zugang.Password = rs.GetValue("PIN");
                ssc.Zugang.BLZ = Konto.BLZ_Bank;
                ssc.Zugang.BankName = Konto.BankName;
                ssc.Zugang.Branch = Konto.Medien;
                ssc.Zugang.SubAccountNr = Konto.UnterKonto;
                ssc.Zugang.Iban = Konto.IBAN;
                rs.Close();
                if (Bank.Modus == HbSecModus.hbSecRdhMedium) // DKB
                {
                    RecordSet rsb = new RecordSet();
                    if (clsDb.SucheBankByID(Bank.BankID, rsb))
                    {
                        ssc.Zugang.Password = rsb.GetValue("PIN");
                        rsb.Close();
                    }
                }
            }
            Global.BankId = Bank.BankID; // für Ssc-PinDlg
            ssc.Zugang.AccountNr = Konto.KontoNummer;
            // Depot accounts are refused with a message box after the credentials are loaded, so
            // no order rows are touched.
            if (Konto.KontoTyp == mibelixKontoTyp.mibelixDepot)
            {
                MessageBox.Show("Depot-Konten können über Screenscraping leider nicht abgerufen werden." + Environment.NewLine
                                + Konto.KontoName, "Screenscraping");
                Log.Add("SSCSend: Depot-Konto");
                return false;
            }
            // Credentials are masked with HideString before logging. The user name keeps its first
            // five characters, and a password becomes one asterisk fewer than its length, for
            // example six characters give five asterisks.
            Log.Add("SSCSend: Benutzer = " + HideString(ssc.Zugang.Username, 6));
            Log.Add("SSCSend: Passwort = " + HideString(ssc.Zugang.Password));
            Log.Add("SSCSend: KontoNr  = " + ssc.Zugang.AccountNr);
            Log.Add("SSCSend: IBAN     = " + ssc.Zugang.Iban);
            // Selects this account's rows with Typ 0 and the requested status. pSetAuftragStatus
            // sets Typ to 1 on success, so orders that were sent no longer match this query.
            var rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID +
                                                            " AND Typ = 0" +
                                                           " AND Status = " + Status, Global.Db);
            if (rsAuftr.State() == 1) //MibelixDbROpened
            {
                // The method reports true as soon as the order set opens, even if the set is empty
                // or no order succeeds.
                bsent = true;
                ssc.GetPin += Ssc_GetPin;
                ssc.Progress += Ssc_Progress;

                while (!rsAuftr.EOF)
                {
                    bSend = true;
                    bDelete = false;
                    satz++;
                    string sKennung = rsAuftr.GetValue("Kennung");
                    // Transaction orders set the date range. DatumVon and DatumBis keep the values
                    // of the last such order, so a balance order that follows is sent with the
                    // same range.
                    if (sKennung == "DKKKU" || sKennung == "HKKAZ")
                    {
                        Log.Add("SSCSend: " + sKennung + " send");
                        DatumVon = rsAuftr.GetValue("DatumVon");
                        DatumBis = rsAuftr.GetValue("DatumBis");
                    }
                    else if (sKennung == "DKKKS" || sKennung == "HKSAL")
                    {
                        // A balance order is sent only if no balance was stored yet and it is the
                        // last pending order. With AnzAuftr = 2 and the balance order read first
                        // (satz = 1), 1 < 2 drops it, and the row is deleted.
                        if (bSaldo)
                        {
                            Log.Add("SSCSend: Saldo schon geholt");
                            bSend = false;
                        }
                        if (satz<Bank.AnzAuftr)
                        {
                            Log.Add("SSCSend: Weiterer Auftrag vorhanden");
                            bSend = false;
                        }
                        if (bSend)
                        {
                            Log.Add("SSCSendDKB: DKKKS send");
                        }
                        else
                        {
                            Log.Add("SSCSend: DKKKS/HKSAL löschen");
                            rsAuftr.Delete(true);
                            // After Delete the cursor is not advanced; bDelete is reset for each
                            // record, so MoveNext is skipped only for this one.
                            bDelete = true;
                        }
                    }
                    // Order codes other than the four handled above are sent too, with whatever
                    // date range the variables still hold, or empty strings if none came before.
                    if (bSend)
                    {
                        Log.Add("SSCSend: DatumVon = " + MibelixProcs.ConvHbci2DateString(DatumVon));
                        Log.Add("SSCSend: DatumBis = " + MibelixProcs.ConvHbci2DateString(DatumBis));
                        bool erg = ssc.Send(DatumVon, DatumBis);
                        if (erg)
                        {
                            Log.Out("______________________");
                            Log.Out("erfolgreich");
                            Log.Out("Anzahl Umsätze = " + ssc.Umsaetze.Count);
                            // SSCResultNeu stores the balance and transactions before the row is
                            // marked. It may set bSaldo, which suppresses later balance orders.
                            SSCResultNeu(ssc, Konto.KontoID, ref bSaldo, DatumBis);
                            pSetAuftragStatus(rsAuftr, true, 4, "" /* Erfolgreich*/);
                            bsent = true;
                        }
                        else
                        {
                            Log.Add("SSCSend: .Send = False");
                            Log.Add("SSCSend: SetAuftragsStatus");
                            // On failure the row gets status 3 and the client's error text but
                            // keeps its Typ. The break skips the remaining orders; the handlers
                            // are still detached and the set is closed after the loop.
                            pSetAuftragStatus(rsAuftr, false, 3,  ssc.Error.Text /* Fehlgeschlagen */);
                            Log.Add("---- SSC-Protokoll bei Fehler: ----");
                            Log.Add(ssc.GetLog);
                            break; // bei Fehler abbrechen
                        }
                    }
                    Log.Add(ssc.GetLog);
                    Global.SetProgress(100);
                    if (!bDelete) rsAuftr.MoveNext();
                }
                ssc.GetPin -= Ssc_GetPin;
                ssc.Progress -= Ssc_Progress;
                rsAuftr.Close();
            }
            Log.Add("SSCSend: End");
            return bsent;
        }


        /// <summary>
        /// Older DKB path: gathers the transaction orders of every account of the bank into the
        /// client's account list and sends them in one SendDkb call. DkbResult then stores the
        /// results and marks each listed order with the same overall status.
        /// </summary>
        private static bool SendDKB(int Status, clsBank Bank)
        {
            int satz = 0;
            bool bSend; bool bSent = false;
            string DatumVon = ""; string DatumBis = "";

            Log.Add("SSCSend: SendDKB Start");
            Mibelix.Banco.Scraping.MibelixBanco ssc = new Mibelix.Banco.Scraping.MibelixBanco();

            RecordSet rs = new RecordSet();
            // Unlike SSCSendNeu, the user name, PIN and bank code come from the bank row. If that
            // row isn't found, they stay at the client's defaults.
            if (clsDb.SucheBankByID(Bank.BankID, rs))
            {
                ssc.Zugang.Username = rs.GetValue("Benutzerkennung");
                ssc.Zugang.Password = rs.GetValue("PIN");
                ssc.Zugang.BLZ = rs.GetValue("Bankleitzahl");
                ssc.Zugang.BankName = rs.GetValue("BankName");
                rs.Close();
            }
            Log.Add("SSCSend: Benutzer = " + HideString(ssc.Zugang.Username, 6));
            Log.Add("SSCSend: Passwort = " + HideString(ssc.Zugang.Password));
            Global.BankId = Bank.BankID;
            Log.Add("SSCSend: AccountList.Clear");
            // Cleared so that only the accounts added in the loop below are sent.
            ssc.Zugang.AccountList.Clear();

            foreach (clsSendKonto send in Bank.Konten)
            {
                KontoDaten Konto = Global.Konten.ItemByID(send.KontoID);
                ssc.Zugang.AccountNr = Konto.KontoNummer;
                Log.Add("SSCSend: KontoNr  = " + HideString(ssc.Zugang.AccountNr, 5, 10));
                var rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID +
                                                                " AND Typ = 0" +
                                                               " AND Status = " + Status, Global.Db);
                // bSent becomes true once any account's order set opens, so a failed SendDkb can
                // still return true.
                if (rsAuftr.State() == 1) //MibelixDbROpened
                {
                    //SSC-Auftrag vorhanden
                    bSent = true;
                    while (!rsAuftr.EOF)
                    {
                        bSend = true;
                        satz++;
                        string sKennung = rsAuftr.GetValue("Kennung");
                        if (sKennung == "DKKKU" || sKennung == "HKKAZ")
                        {
                            Log.Add("SSCSend: " + sKennung + " send");
                            DatumVon = rsAuftr.GetValue("DatumVon");
                            DatumBis = rsAuftr.GetValue("DatumBis");
                        }
                        else if (sKennung == "DKKKS" || sKennung == "HKSAL")
                        {
                            // Balance orders are always deleted on this path and never added to
                            // the account list.
                            Log.Add("SSCSend: DKKKS/HKSAL löschen");
                            rsAuftr.Delete(true);
                            bSend = false;
                        }
                        if (bSend)
                        {
                            Log.Add("SSCSend: DatumVon = " + MibelixProcs.ConvHbci2DateString(DatumVon));
                            Log.Add("SSCSend: DatumBis = " + MibelixProcs.ConvHbci2DateString(DatumBis));
                            // The order ID is stored with the account so that DkbResult can find
                            // and mark the matching Aufträge row. An account with several
                            // transaction orders is added once per order.
                            ssc.Zugang.AddAccount(Konto.KontoNummer, Konto.KontoID, rsAuftr.GetLong("ID"), DatumVon, DatumBis);
                        }
                        rsAuftr.MoveNext();
                    }
                    rsAuftr.Close();
                }
            }
            // Handlers are attached only after the account list is built, right before the send.
            ssc.GetPin += Ssc_GetPin;
            ssc.Progress += Ssc_Progress;

            /****************************************************************************
             * SSC Absenden
             ****************************************************************************/
            if (ssc.SendDkb())
            {
                Log.Out("______________________");
                Log.Out("erfolgreich");
                // Every account in the list is marked with status 4 here, or with 3 and the
                // client's error text in the else branch.
                DkbResult(ssc, 4 /* Erfolgreich */);
                bSent = true;
            }
            else
            {
                Log.Add("SSCSend: .Send = False");
                DkbResult(ssc, 3 /* Fehlgeschlagen */);
            }

            Log.Add(ssc.GetLog);
            ssc.GetPin -= Ssc_GetPin;
            Global.SetProgress(100);
            Log.Add("SendDKB finished");
            return bSent;
        }



        /// <summary>
        /// Forwards the client's progress percentage to the global progress display and its text to
        /// the action log.
        /// </summary>
        private static void Ssc_Progress(int percent, string text)
        {
            Global.SetProgress(percent);
            Log.Aktion(text);
        }

        /// <summary>
        /// Passes prompt text and header as one tab-joined string into Global.GetPIN, which returns
        /// the entered PIN in the same variable. A cancelled dialog gives the client an empty
        /// string.
        /// </summary>
        private static string Ssc_GetPin(string text, string header)
        {
            string sPin = text + "\t" + header;
            if (Global.GetPIN(ref sPin))
            {
                return sPin;
            }
            else return ""; // abgebrochen
        }


        /****************************************************************************
         * SSC-Result
         ****************************************************************************/
        private static void SSCResult(Mibelix.Banco.Scraping.MibelixBanco ssc, int KontoID, ref bool bSaldo, string DatumBis)
        {
            // Handles the older client's single result. It sets Global.Sent, stores a non-empty
            // balance, sets UmsStand to today's HBCI date, and passes any transactions to
            // WriteSSCToDatabase together with the scraped balance.
            RecordSet rsKonto = new RecordSet();

            Log.Add(" Result: Start ");
            Log.Add(" Result: Saldo = " + ssc.Saldo.Wert);
            Log.Add(" Result: Datum = " + ssc.Saldo.Datum);
            Global.Sent = true;

            if (clsDb.SucheKontoByID(KontoID, rsKonto))
            {
                if (ssc.Saldo.Wert != "")
                {
                    bSaldo = true;
                    rsKonto.SetValue("Saldo", ssc.Saldo.Wert);
                    rsKonto.SetValue("SaldoDatum", ssc.Saldo.Datum);
                    rsKonto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                }
                Log.Add(" Result: Umsatz.Count = " + ssc.Umsatz.Count);
                if (ssc.Umsatz.Count == 0)
                {
                    rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    rsKonto.Update();
                }
                else
                {
                    rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    Mibelix.Banco.Parser.MibelixUmsatz last = ssc.Umsatz[ssc.Umsatz.Count - 1];
                    if (bSaldo)
                    {
                        // bSaldo only affects logging here. With DatumBis empty or equal to today,
                        // the closing balance is logged; otherwise a note says balances aren't
                        // calculated.
                        if (string.IsNullOrEmpty(DatumBis) || DatumBis == MibelixProcs.TodayHbci())
                        {
                            Log.Add(" Result: SchlussSaldo = " + ssc.Saldo.Wert);
                        }
                        else
                        {
                            Log.Add(" Result: Nicht bis heute, Salden werden nicht berechnet: DatumBis=" + DatumBis);
                        }
                    }
                    rsKonto.Update();

                    Log.Add(" Result: WriteToDB ");
                    Log.Out("Umsätze auswerten");
                    MibelixWriteToDB.WriteSSCToDatabase(KontoID, ssc.Umsatz, Global.Db, clsResult.ParserCallback, ssc.Saldo.Wert);
                    if (MibelixOption.Flag.ParserLog)
                    {
                        Log.Add("________Parser-Log_______");
                        Log.Add(Logger.Log + Environment.NewLine);
                        Log.Add("________Parser-Log-Ende_______");
                    }
                }
                rsKonto.Close();
            }
            else MibelixOption.MsgBox("Konto nicht gefunden: ID = " + KontoID, "Result SSC");
        }

        /****************************************************************************
         * SSC-Result Neu
         ****************************************************************************/
        private static void SSCResultNeu(MibelixBanco ssc, int KontoID, ref bool bSaldo, string DatumBis)
        {
            // Stores the new client's result for one account. A non-empty balance goes into Saldo,
            // SaldoDatum and SaldoAbruf, UmsStand is set to today in both branches, and the row is
            // updated before any transactions are written.
            RecordSet rsKonto = new RecordSet();
            string Saldo = ssc.Saldo.Wert;
            Log.Add(" Result: Start ");
            Log.Add(" Result: Saldo = " + Saldo);
            Log.Add(" Result: Datum = " + ssc.Saldo.Datum);
            Global.Sent = true;

            if (clsDb.SucheKontoByID(KontoID, rsKonto))
            {
                if (ssc.Saldo.Wert != "")
                {
                    bSaldo = true;
                    rsKonto.SetValue("Saldo", Saldo);
                    rsKonto.SetValue("SaldoDatum", ssc.Saldo.Datum);
                    rsKonto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                }
                Log.Add(" Result: Umsatz.Count = " + ssc.Umsaetze.Count);
                if (ssc.Umsaetze.Count == 0)
                {
                    rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    rsKonto.Update();
                }
                else
                {
                    rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    rsKonto.Update();

                    Log.Add(" Result: WriteToDB ");
                    Log.Out("Umsätze auswerten");
                    var Umsaetze = ssc.Umsaetze;
                    // For this bank code the balance passed to WriteSSCToDatabase is the first
                    // transaction's SchlussSaldo. The account row already holds the scraped
                    // balance written above, and Umsaetze is non-empty in this branch, so index 0
                    // exists.
                    if (ssc.Zugang.BLZ == "50010517") Saldo = Umsaetze[0].SchlussSaldo.Wert;
                    MibelixWriteToDB.WriteSSCToDatabase(KontoID, Umsaetze, Global.Db, clsResult.ParserCallback, Saldo);
                    if (MibelixOption.Flag.ParserLog)
                    {
                        Log.Add("________Parser-Log_______");
                        Log.Add(Logger.Log + Environment.NewLine);
                        Log.Add("________Parser-Log-Ende_______");
                    }
                }
                rsKonto.Close();
            }
            else MibelixOption.MsgBox("Konto nicht gefunden: ID = " + KontoID, "Result SSC");
        }


        /****************************************************************************
         * SSC-Result DKB
         ****************************************************************************/
        private static void DkbResult(Mibelix.Banco.Scraping.MibelixBanco ssc, int Status)
        {
            // Walks the account list filled by SendDKB. Each account's balance and transactions
            // are stored and its order row is marked, even when the account row is missing.
            RecordSet rs = new RecordSet();

            Log.Add(" DKBResult: Start ");
            foreach (var acc in ssc.Zugang.AccountList)
            {
                Global.Sent = true;

                Log.Add(" ----------------------------");
                Log.Add(" Result: Konto = " + HideString(acc.AccountNr, 5, 10));
                Log.Add(" Result: Saldo = " + acc.Saldo.Wert);
                Log.Add(" Result: Datum = " + acc.Saldo.Datum);

                if(clsDb.SucheKontoByID(acc.KontoID, rs))
                {
                    // Balances of two characters or fewer, or whitespace only, are ignored: '0' or
                    // '--' keep the stored balance, while '0,00' replaces it.
                    if (!String.IsNullOrWhiteSpace(acc.Saldo.Wert) && acc.Saldo.Wert.Length>2)
                    {
                        Log.Add(" Result: Saldo + Datum in Konto aktualisieren");
                        rs.SetValue("Saldo", acc.Saldo.Wert);
                        rs.SetValue("SaldoDatum", acc.Saldo.Datum);
                        rs.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                    }
                    Log.Add(" Result: Umsatz.Count = " + acc.Umsaetze.Count);
                    if (acc.Umsaetze.Count == 0)
                    {
                        rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
                        rs.Update();
                    }
                    else
                    {
                        rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
                        rs.Update();

                        Log.Add(" Result: WriteToDB ");
                        List<Mibelix.Banco.Parser.MibelixUmsatz> Umsaetze = new List<Mibelix.Banco.Parser.MibelixUmsatz>();
                        // Converts the older client's transactions into the parser type that
                        // WriteSSCToDatabase takes. Payee and purpose are handed to SetAll with
                        // tab as the separator.
                        for (int i = 0; i < acc.Umsaetze.Count; i++)
                        {
                            Mibelix.Banco.Scraping.MibelixUmsatz x = acc.Umsaetze[i];
                            Log.Add(i + ": " + x.Empf + " " + x.Betrag);
                            Mibelix.Banco.Parser.MibelixUmsatz s = new Mibelix.Banco.Parser.MibelixUmsatz();
                            s.Name.SetAll(x.Empf, '\t');
                            s.Betrag.Wert = x.Betrag;
                            s.Buchungsdatum = x.Buchungsdatum;
                            s.VWZ.SetAll(x.VWZ, '\t');
                            s.Wertstellungsdatum = x.Wertstellungsdatum;
                            Umsaetze.Add(s);
                        }
                        Log.Out("Umsätze auswerten");
                        MibelixWriteToDB.WriteSSCToDatabase(acc.KontoID, Umsaetze, Global.Db, clsResult.ParserCallback, acc.Saldo.Wert);
                        if (MibelixOption.Flag.ParserLog)
                        {
                            Log.Add("________Parser-Log_______");
                            Log.Add(Logger.Log + Environment.NewLine);
                            Log.Add("________Parser-Log-Ende_______");
                        }
                    }
                    rs.Close();
                }
                else
                {
                    MibelixOption.MsgBox("Konto nicht gefunden: ID = " + acc.KontoID, "Result SSC");
                }
                // bSent is true in both branches, so Typ is set to 1 even for failed orders. Only
                // the failure case copies the client's error text.
                if(Status==3)
                {
                    pSetAuftragStatus(acc.AuftrID, true, Status, ssc.Error.Text /* Fehlgeschlagen */);
                }
                else
                {
                    pSetAuftragStatus(acc.AuftrID, true, Status, "" /* Erfolgreich */);
                }
                Log.Add(" Result: Ende Schleife Konto = " + HideString(acc.AccountNr, 5, 10));
            }
            Log.Add(" Result: Ende");
        }


        /****************************************************************************
         * SSC-Status setzen für übergebene Rekordmenge
         ****************************************************************************/
        private static void pSetAuftragStatus(RecordSet rsAuftr, bool bSent, int Status, string ErrText)
        {
            // Writes into the row the cursor currently points at, so the caller must call this
            // before MoveNext. Datum and Zeit get today's HBCI date and the current time.
            rsAuftr.SetLong("Status", Status);
            if (bSent) rsAuftr.SetLong("Typ", 1);
            rsAuftr.SetValue("ErrText", ErrText);
            rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
            rsAuftr.Update();
        }

        /****************************************************************************
         * SSC-Status setzen 
         ****************************************************************************/
        private static void pSetAuftragStatus(int AuftrID, bool bSent, int Status, string ErrText)
        {
            // Reloads the order by ID; if no row matches, nothing is written.
            RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + AuftrID, Global.Db);
            if (!rsAuftr.EOF)
            {
                rsAuftr.SetLong("Status", Status);
                if (bSent) rsAuftr.SetLong("Typ", 1);
                rsAuftr.SetValue("ErrText", ErrText);
                rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
                rsAuftr.Update();
            }
            rsAuftr.Close();
            rsAuftr = null;
        }




        /// <summary>
        /// Keeps the first Start-1 characters, writes Ende-Start asterisks and appends everything
        /// from index Ende. Start defaults to 1, and Ende defaults to the length and is capped at
        /// it. Example: '1234567890' with 5 and 10 gives '1234' followed by five asterisks.
        /// </summary>
        private static string HideString(string sIn, int Start = 0, int Ende = 0)
        {
            string sOut;
            if (Start <= 0) Start = 1;
            if (Ende <= 0) Ende = sIn.Length;
            if (Ende > sIn.Length) Ende = sIn.Length;
            // Strings not longer than Start come back unchanged, as do empty strings. With Start
            // 6, a user name of six characters or fewer is logged as is.
            if (Start > 0 && Start < sIn.Length)
                sOut = sIn.Substring(0, Start - 1)
                     + new string('*', Ende - Start)
                     + sIn.Substring(Ende);
            else
                sOut = sIn;
            return sOut;
        }




    } // class
}
