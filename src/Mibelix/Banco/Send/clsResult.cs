/*
 * Evaluates the bank's answers after a batch of requests has been sent, and stores what they carry
 * in the database. HbAntwortAuswerten walks every request in Global.Hb, counts the successes, and
 * passes each request to RequestAntwortAuswerten along with one shared Aufträge recordset. It then
 * adds the counts to the running totals in Global, which ZeigeGesamtMessage reports later, shows a
 * summary and runs the follow-up checks. The private Result methods each take one request number
 * and an account ID, read the matching reply from Global.Hb and write balances, turnover, unbooked
 * items, depot holdings, orders, stock or payment files to Global.Db. Many of them act only when
 * the status is success or warning. Shared helpers cover balance updates, statement paths and
 * lookups.
 */
using Mibelix.Banco.Parser;using System;using System.Collections.Generic;using System.Data;using System.Linq;using System.Text;using System.Threading.Tasks;using System.Windows;using System.IO;using Mibelix.Banco.Db;using Mibelix.Banco.Option;using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send {
    static partial class clsResult {
        /// <summary>
        /// Reports the totals that HbAntwortAuswerten adds to Global.GesamtAuftr and
        /// Global.GesamtSuccess over any number of runs, and prints nothing while no order has been
        /// counted. For example, totals of 3 and 3 print the "all 3" line, 3 and 0 print the "none
        /// of 3" line, and 3 and 1 print "only 1 of 3".
        /// </summary>
        public static void ZeigeGesamtMessage() {
            if (Global.GesamtAuftr > 0) {
                Log.Out("_______________________________________________________");
                string txt;
                // Equality is tested first, so under the outer guard a zero success count can only
                // reach the second branch, never this one.
                if (Global.GesamtAuftr == Global.GesamtSuccess) {
                    if (Global.GesamtAuftr == 1) {
                        txt = "Der Auftrag wurde erfolgreich ausgeführt!";
                    } else {
                        txt = "Alle " + Global.GesamtAuftr.ToString() + " Aufträge wurden erfolgreich ausgeführt!";
                    }
                } else if (Global.GesamtSuccess == 0) {
                    if (Global.GesamtAuftr == 1) {
                        txt = "Der Auftrag konnte nicht ausgeführt werden!";
                    } else {
                        txt = "Alle " + Global.GesamtAuftr.ToString() + " Aufträge konnten nicht ausgeführt werden!";
                    }
                } else {
                    // Every pair that is neither equal nor has zero successes ends up here,
                    // including a success count larger than the order count.
                    txt = "Es wurden nur " + Global.GesamtSuccess.ToString() + " von " + Global.GesamtAuftr.ToString() + " Aufträgen erfolgreich ausgeführt.";
                }
                Log.Out(txt);
            }
        }

        /// <summary>
        /// Returns true when any RequestAntwortAuswerten call returned true, and false on the 9390
        /// path or after an exception. bErrors becomes true when fewer answers succeeded than were
        /// counted, or when a release run failed. BankID goes to HbSync and HbCheckKIM, BankNr to
        /// the two dialogue checks at the end.
        /// </summary>
        public static bool HbAntwortAuswerten(out bool bErrors, bool bShowMsg, int BankID, int BankNr = 1) {
            bErrors = false;
            try {
                int i;
                int cntSuccess = 0;
                int Antworten;
                string txt;
                bool blnFreischaltung;

                bool blnUpdate = false;

                Log.Add("___________________");
                Log.Add("Antworten auswerten");
                blnFreischaltung = false;

                // With session error code 9390 no answer is evaluated and the global totals stay
                // unchanged. Only HbSync runs, and the method returns false because
                // blnFreischaltung is never set on this path.
                if (Global.Hb.Fehler.Code == 9390) {
                    Global.HbSync(2, true, BankID);
                } else {
                    // Requests are indexed from 1 up to and including RequestCount.
                    Antworten = Global.Hb.RequestCount();
                    // One recordset over all Aufträge rows with Typ 0 is opened once and shared by
                    // every RequestAntwortAuswerten call in the loop. It is written back with a
                    // single Update and closed only after the last request.
                    RecordSet rsAufträge1 = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + 0, Global.Db);

                    for (i = 1; i <= Antworten; i++) {
                        Log.Status("Antworten auswerten - " + i.ToString() + " von " + Antworten.ToString());
                        Log.Add("Antworten auswerten - " + i.ToString() + " von " + Antworten.ToString());
                        // Only requests with a positive RequestId count. A warning counts as a
                        // success just like a clean success, while sent and every other status add
                        // nothing.
                        if ((Global.Hb.Request[i].RequestId > 0)) {
                            switch (Global.Hb.Request[i].Status) {
                                case EvviDex.HbStatus.HbWarning:
                                case EvviDex.HbStatus.HbSuccess:
                                    cntSuccess += 1;
                                    break;
                                case EvviDex.HbStatus.HbSent:
                                    break;
                            }
                        }

                        // This call runs for every request, including those with RequestId 0. The
                        // compound |= evaluates its right side every time, so later requests are
                        // still evaluated after one of them returned true.
                        blnUpdate |= RequestAntwortAuswerten(i, rsAufträge1);
                    }
                    rsAufträge1.Update();
                    rsAufträge1.Close();
                    rsAufträge1 = null;

                    // In a release run the whole batch counts as exactly one order. On success
                    // cntSuccess is forced to 1. On failure cntSuccess keeps its loop count and
                    // bErrors is already set here, before the message logic below.
                    if (clsFreischalt.IsFreischaltung) {
                        Antworten = 1;
                        if (clsFreischalt.Success) {
                            cntSuccess = 1;
                        } else {
                            bErrors = true;
                        }
                    } else {
                        // Outside a release run the total leaves out the requests AutoAufträge
                        // reports, e.g. 5 requests with 2 automatic ones give 3. cntSuccess was
                        // still counted over every request with a positive RequestId.
                        Antworten = Global.Hb.RequestCount() - Global.Hb.AutoAufträge();
                    }

                    // The Global totals only grow here and are never reset by this method. Whoever
                    // starts a new overall run has to reset them before ZeigeGesamtMessage is
                    // meaningful again.
                    Global.GesamtAuftr += Antworten;
                    Global.GesamtSuccess += cntSuccess;

                    blnFreischaltung = blnUpdate;
                    // With no counted answers no text is built and no box is shown, but the three
                    // follow-up checks below still run.
                    if (Antworten > 0) {
                        if (Antworten == cntSuccess) {
                            if (Antworten == 1) {
                                txt = "Der Auftrag wurde erfolgreich ausgeführt!";
                            } else {
                                txt = "Alle " + Antworten.ToString() + " Aufträge wurden erfolgreich ausgeführt!";
                            }
                        } else {
                            bErrors = true;
                            if (cntSuccess == 0) {
                                if (Antworten == 1) {
                                    txt = "Der Auftrag konnte nicht ausgeführt werden!";
                                } else {
                                    txt = "Alle " + Antworten.ToString() + " Aufträge konnten nicht ausgeführt werden!";
                                }
                            } else {
                                txt = "Es wurden nur " + cntSuccess.ToString() + " von " + Antworten.ToString() + " Aufträgen erfolgreich ausgeführt.";
                            }
                        }
                        // The summary and the session error text are always logged, whether or not
                        // a box is shown.
                        Log.Out(txt);
                        Log.Out(Global.Hb.Fehler.Text);
                        // When no request reported an update, the box is a warning that also
                        // carries the session error text. Otherwise only the summary is shown.
                        // Both boxes appear only when bShowMsg is set.
                        if (!blnUpdate) {
                            if (bShowMsg) MibelixOption.MsgBox(txt + Environment.NewLine + Environment.NewLine + Global.Hb.Fehler.Text, MessageBoxButton.OK, MessageBoxImage.Warning);
                        } else if (bShowMsg) MibelixOption.MsgBox(txt);
                    }
                    // These checks run after every evaluated batch, but not on the 9390 path.
                    HbCheckKIM(BankID);
                    CheckDlgInitRueckmeldungen(BankNr);
                    CheckTANSync(BankNr);
                }

                return blnFreischaltung;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "AntwortAuswerten");
                return false;
            }
        }

        /// <summary>
        /// When Depot.ResultWPD accepts the request, the holdings are written through the parser
        /// for the account. If the depot is empty, all Depot rows of the account are deleted
        /// instead, and a depot account's balance is reset. Exceptions are shown and logged, not
        /// rethrown.
        /// </summary>
        private static void ResultWPD(int ReqNr, int KontoID) {
            try {
                if (Global.Hb.Depot.ResultWPD(ReqNr)) {
                    Log.Add("Depot.ResultWPD : True");
                    // The count comes from Global.Hb.Depot, while the write goes through
                    // Global.Hb.Parser.Depot. Both must reflect the same ResultWPD call made just
                    // above.
                    if (Global.Hb.Depot.Count > 0) {
                        Log.Add("Depot.WriteToDatabase");
                        Global.Hb.Parser.Depot.WriteToDatabase(KontoID, Global.Db);
                    } else {
                        Log.Add("Hb.Depot.Count = 0");
                        // The deletion happens before the account lookup, so the holdings are
                        // removed even when no account row is found.
                        Global.Db.Execute("DELETE FROM Depot WHERE KontoID = " + KontoID);
                        RecordSet rsKonten = new RecordSet();
                        if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                            Log.Add("Depot KontoSaldo aktualisieren");
                            // Only KontoTyp 4 gets a zero balance, "0,00" in comma-decimal text,
                            // dated today with an empty time. Any other type is only logged and
                            // left unchanged.
                            if (rsKonten.GetLong("KontoTyp") == 4) {
                                rsKonten.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
                                rsKonten.SetValue("SaldoZeit", "");
                                rsKonten.SetValue("Saldo", "0,00");
                                rsKonten.Update();
                            } else {
                                Log.Add("KontoTyp nicht Depot: " + rsKonten.GetLong("KontoTyp"));
                            }
                            rsKonten.Close();
                        }
                    }
                } else {
                    Log.Add("Depot.ResultWPD : False");
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "ResultWPD");
                Log.Add("ResultWPD: Exception: " + ex);
            }
        }

        /// <summary>
        /// Writes the MT502 order text for the account in EUR. WriteOrderToDatabase hands back the
        /// row ID through OrderID, and that row is read again to add AuftragsID, Ordernummer and
        /// Status from Global.Hb.Depot. Nothing is written when ResultWPO rejects the request, and
        /// exceptions are not caught here.
        /// </summary>
        private static void ResultWPO(int ReqNr, int KontoID, string MT502) {
            int OrderID = 0;
            if (Global.Hb.Depot.ResultWPO(ReqNr)) {
                Global.Hb.Parser.Depot.WriteOrderToDatabase(KontoID, "EUR", ref OrderID, false, MT502, Global.Db);
                RecordSet rs = new RecordSet("SELECT * FROM DepotOrder where ID = " + Convert.ToString(OrderID), Global.Db);
                // The extra fields are written only when State() returns 1. Otherwise the row
                // stays as WriteOrderToDatabase left it.
                if (rs.State() == 1) {
                    rs.SetValue("AuftragsID", Global.Hb.Depot.AuftragsID);
                    rs.SetValue("Ordernummer", Global.Hb.Depot.Ordernummer);
                    rs.SetLong("Status", Global.Hb.Depot.Status);
                    rs.Update();
                }
            }
        }

        private static void ResultWPK(int ReqNr, int KontoID) {
            // Each answer segment becomes one line of the form name : exchange : last price, shown
            // under the title by ZeigeAntworten.
            ZeigeAntworten(ReqNr, "Wertpapier-Kurse:", Seg => Seg.get_Value(Elements.EL_WPBezeichnung) + " : " + Seg.get_Value(Elements.EL_Boersenplatz) + " : "
                + Seg.get_Value(Elements.EL_Letzterkurs, Elements.SE_Kurs) + Environment.NewLine);
        }

        private static void ResultWSD(int ReqNr, int KontoID) {
            // Each answer segment becomes three lines: the security name, its type text and its
            // additional information.
            ZeigeAntworten(ReqNr, "Wertpapier-Stammdaten:", Seg => Seg.get_Value(Elements.EL_WPBezeichnung) + Environment.NewLine
                + Seg.get_Value(Elements.EL_WPArttext) + Environment.NewLine + Seg.get_Value(Elements.EL_Weitereinfo) + Environment.NewLine);
        }

        private static void ResultWPR(int ReqNr, int KontoID) {
            // Each answer segment becomes one line pairing the security name with its reference
            // number.
            ZeigeAntworten(ReqNr, "Wertpapier-Referenznummern:", Seg => Seg.get_Value(Elements.EL_WPBezeichnung) + " : " + Seg.get_Value(Elements.EL_WPReferenz) + Environment.NewLine);
        }

        /// <summary>Shows the answer segments of the request in a box under the title, each as zeile writes it.</summary>
        private static void ZeigeAntworten(int ReqNr, string titel, Func<DrateNia.clsSegment, string> zeile) {
            // ResultRequestID loads the answers of the request before AntwortCount is read.
            // Answers are numbered from 1, and when there are none, no box appears at all.
            Global.Hb.ResultRequestID(ReqNr);
            if (Global.Hb.Request[ReqNr].AntwortCount > 0) {
                string txt = titel + Environment.NewLine;
                for (int i = 1; i <= Global.Hb.Request[ReqNr].AntwortCount; i++)
                    txt += zeile(Global.Hb.Request[ReqNr].get_Antwort(i));
                MibelixOption.MsgBox(txt);
            }
        }

        /// <summary>
        /// For each answer segment, the binary ORDER element is written as an order in EUR, and the
        /// new row then gets AuftragsID and Ordernummer from the same segment. The one OrderId
        /// variable is passed by ref for every segment, so each call starts from the ID the
        /// previous call left.
        /// </summary>
        private static void ResultOAN(int ReqNr, int KontoID) {
            string txt;
            int OrderId = 0;

            Global.Hb.ResultRequestID(ReqNr);
            if (Global.Hb.Request[ReqNr].AntwortCount > 0) {
                txt = "Wertpapier-Orderanzeige:" + Environment.NewLine;
                RecordSet rs;
                for (int i = 1; i <= Global.Hb.Request[ReqNr].AntwortCount; i++) {
                    DrateNia.clsSegment Seg = Global.Hb.Request[ReqNr].get_Antwort(i);
                    Global.Hb.Parser.Depot.WriteOrderToDatabase(KontoID, "EUR", ref OrderId, false, Seg.get_ValueBinary("ORDER"), Global.Db);
                    rs = new RecordSet("SELECT * FROM DepotOrder where ID = " + OrderId, Global.Db);
                    if (rs.State() == 1) {
                        rs.SetValue("AuftragsID", Seg.get_Value(Elements.EL_Auftragsid));
                        rs.SetValue("Ordernummer", Seg.get_Value(Elements.EL_Ordernummer));
                        rs.Update();
                        rs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// All DepotOrder rows of the account are loaded once. For each answer segment, the rows
        /// are scanned from the first until AuftragsID or Ordernummer matches, and the matching
        /// row's Status is set from the segment. Empty values never match, so a segment with an
        /// empty AuftragsID and Ordernummer "123" takes the first row whose Ordernummer is "123".
        /// </summary>
        private static void ResultWSO(int ReqNr, int KontoID) {
            string AuftragsID, Ordernummer;
            Global.Hb.ResultRequestID(ReqNr);
            if (Global.Hb.Request[ReqNr].AntwortCount > 0) {
                RecordSet rs = new RecordSet("SELECT * FROM DepotOrder where KontoID = " + KontoID, Global.Db);
                if (rs.State() == 1) {
                    for (int i = 1; i <= Global.Hb.Request[ReqNr].AntwortCount; i++) {
                        DrateNia.clsSegment Seg = Global.Hb.Request[ReqNr].get_Antwort(i);
                        AuftragsID = Seg.get_Value(Elements.EL_Auftragsid);
                        Ordernummer = Seg.get_Value(Elements.EL_Ordernummer);
                        // The scan restarts for every segment, so one row can be matched and
                        // updated by several segments, with the last one winning.
                        rs.MoveFirst();
                        while (!rs.EOF) {
                            if (AuftragsID != "") {
                                if (AuftragsID == rs.GetValue("AuftragsID")) {
                                    break;
                                }
                            }
                            if (Ordernummer != "") {
                                if (Ordernummer == rs.GetValue("Ordernummer")) {
                                    break;
                                }
                            }
                            rs.MoveNext();
                        }
                        // When neither key matched, the scan stops at EOF and this segment changes
                        // nothing.
                        if (!rs.EOF) {
                            rs.SetLong("Status", MibelixProcs.StringToInt(Seg.get_Value(Elements.EL_Status)));
                            rs.Update();
                        }
                    }
                    rs.Close();
                }
                rs = null;
            }
        }

        /// <summary>
        /// Handles MT940 turnover. An empty MT940 on success or warning only stamps today as
        /// UmsStand. Otherwise the text is kept in Global.MT940Results under the order ID and
        /// written as booked turnover. Afterwards the MT942 part is loaded and passed to
        /// WriteUngebuchteUms in both cases.
        /// </summary>
        private static void ResultKAZ(int ReqNr, int KontoID, EvviDex.HbStatus Status, int AuftragsID) {
            Log.Add("ResultKAZ");
            RecordSet rsKonten = new RecordSet();

            Global.Hb.Umsatz.Result(ReqNr);
            if (String.IsNullOrEmpty(Global.Hb.Umsatz.MT940())) {
                Log.Add("MT940 leer");
                // The non-short-circuit | is used here, so both comparisons are always evaluated.
                // The result is the same as with ||.
                if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                    if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                        rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
                        rsKonten.Update();
                        rsKonten.Close();
                    } else {
                        MessageBox.Show("Umsätze: Konto nicht gefunden: ID = " + KontoID, "ResultKAZ");
                    }
                }
            } else {
                //Results speichern
                if (AuftragsID > 0) {
                    try {
                        Global.MT940Results.Add(AuftragsID, Global.Hb.Umsatz.MT940());
                    } catch (Exception ex) { }
                }

                Log.Out("Umsätze auswerten");
                Log.Add("Parser.WritoToDB");
                // false selects MT940 parsing; ResultCAZ passes true for the same parameter.
                // ParserCallback overwrites the last log row with the parser's progress text.
                MibelixWriteToDB.WriteToDatabase(KontoID, Global.Hb.Umsatz.MT940(), false, Global.Db, ParserCallback);
                Log.AddParserLog();
            }

            // Result942 must run before WriteUngebuchteUms, because that method parses whatever
            // MT940() returns at that point as MT942.
            Global.Hb.Umsatz.Result942(ReqNr);
            WriteUngebuchteUms(Status, KontoID);
            Log.AddParserLog();
        }

        /// <summary>
        /// Ignores Status and percent. Each call replaces the text of the last log row, so progress
        /// shows as one changing line instead of many.
        /// </summary>
        public static void ParserCallback(int Status, double percent, string text) {
            Log.SetTextLastRow(text);
        }


        /// <summary>
        /// The CAMT counterpart of ResultKAZ. ResultCamt with true loads the booked part, and the
        /// later call with false loads the unbooked part. Both parts are then read through MT940().
        /// Any exception is logged and shown, and the remaining steps are skipped.
        /// </summary>
        private static void ResultCAZ(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            try {
                Log.Add("ResultCAZ");
                RecordSet rsKonten;

                Global.Hb.Umsatz.ResultCamt(ReqNr, true);

                if (String.IsNullOrEmpty(Global.Hb.Umsatz.MT940())) {
                    Log.Add("CAMT leer");
                    if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                        rsKonten = new RecordSet();
                        if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                            rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
                            // CheckUmsSaldo only sets fields. It runs before Update so that its
                            // balance changes are saved together with UmsStand.
                            CheckUmsSaldo(rsKonten);
                            rsKonten.Update();
                            rsKonten.Close();
                        } else {
                            MessageBox.Show("Umsätze: Konto nicht gefunden: ID = " + KontoID, "ResultCAZ");
                        }
                    }
                } else {
                    Log.Out("Umsätze auswerten");

                    Log.Add("Parser.WritoToDB");
                    // true makes WriteToDatabase treat the buffer as CAMT instead of MT940.
                    MibelixWriteToDB.WriteToDatabase(KontoID, Global.Hb.Umsatz.MT940(), true, Global.Db, ParserCallback);
                    Log.AddParserLog();
                }

                //Ungebuchte Umsätze
                Log.Add("Hb.Umsatz.ResultCamt ungebucht");
                // The reload with false replaces the buffer that WriteUngebuchteUms reads next, so
                // it must come after the booked part has been written.
                Global.Hb.Umsatz.ResultCamt(ReqNr, false);
                Log.Add("WriteUngebuchteUms");
                WriteUngebuchteUms(Status, KontoID, true);
                Log.AddParserLog();
            } catch (Exception ex) {
                Log.Add("ResultCAZ: Exception = " + ex.ToString());
                MessageBox.Show(ex.ToString(), "ResultCAZ");
            }
        }

        /// <summary>
        /// Takes the last turnover entry, at index Count. When the account already has a Saldo, it
        /// is replaced only if the entry has a closing balance and the account's SaldoDatum sorts
        /// before the entry's BuchungsDatum with String.Compare as text. An account without a Saldo
        /// takes the entry's value and date unconditionally, even an empty value. No Update is done
        /// here, so the caller must save. Exceptions are shown, not rethrown.
        /// </summary>
        private static void CheckUmsSaldo(RecordSet rsKonten) {
            try {
                RenneDor.clsUmsatzDaten umsatz = Global.Hb.Umsatz[Global.Hb.Umsatz.Count];
                if (umsatz != null) {
                    if (rsKonten.GetValue("Saldo").Length > 0) {
                        if (umsatz.SchlussSaldo.get_Wert() != "") {
                            if (String.Compare(rsKonten.GetValue("SaldoDatum"), umsatz.BuchungsDatum) < 0) {
                                rsKonten.SetValue("Saldo", umsatz.SchlussSaldo.get_Wert());
                                rsKonten.SetValue("SaldoDatum", umsatz.BuchungsDatum);
                            }
                        }
                    } else {
                        rsKonten.SetValue("Saldo", umsatz.SchlussSaldo.get_Wert());
                        rsKonten.SetValue("SaldoDatum", umsatz.BuchungsDatum);
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "Send.CheckUmsSaldo");
            }
        }

        /// <summary>
        /// HBAntwortID holds the request status. On success or warning, all Typ 1 OffeneUmsätze
        /// rows of the account are deleted first. With any other status, nothing is deleted and the
        /// new rows are added next to the old ones. The buffer is then parsed as CAMT or MT942
        /// according to isCamt.
        /// </summary>
        private static void WriteUngebuchteUms(EvviDex.HbStatus HBAntwortID, int KontoID, bool isCamt = false) {
            try {
                string buf = Global.Hb.Umsatz.MT940();
                Log.Add("WriteUngebuchteUms: " + MibelixProcs.Left(buf, 40));
                List<MibelixUmsatz> u;
                if (HBAntwortID == EvviDex.HbStatus.HbSuccess | HBAntwortID == EvviDex.HbStatus.HbWarning) {
                    Log.Add("  Alte Einträge löschen");
                    Global.Db.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + KontoID + " AND Typ = " + 1);
                }

                if (isCamt) {
                    MibelixCAMT tmp = new MibelixCAMT(buf);
                    u = tmp.Umsaetze;
                } else {
                    MibelixMT942 tmp = new MibelixMT942(buf);
                    u = tmp.Umsaetze;
                }
                Log.Add("  Count = " + u.Count);

                if (u.Count > 0) {
                    RecordSet rs = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KontoID, Global.Db);
                    // IDs continue from the last existing one. For example, with a last ID of 40
                    // and three entries that have amounts, the new rows get 41, 42 and 43. Entries
                    // without an amount are skipped and use up no ID.
                    int Id = clsDb.FindLastID("OffeneUmsätze");
                    for (int i = 0; i < u.Count; i++) {
                        MibelixUmsatz um = u[i];
                        if (!String.IsNullOrEmpty(um.Betrag.Wert)) {
                            Log.Add(i + ": " + um.GegenKonto.Nummer + " / " + um.Betrag.Wert + " / " + um.Name.GetAll());
                            rs.AddNew();
                            Id += 1;
                            rs.SetLong("ID", Id);
                            rs.SetLong("Typ", 1);
                            rs.SetLong("Status", 0);
                            rs.SetLong("KontoID", KontoID);
                            // CAMT entries carry IBAN and BIC, which go into the same two columns
                            // that hold the account number and bank code for MT942.
                            if (isCamt) {
                                rs.SetValue("KontoNummer", um.GegenKonto.IBAN);
                                rs.SetValue("BLZ_Konto", um.GegenKonto.BIC);
                            } else {
                                rs.SetValue("KontoNummer", um.GegenKonto.Nummer);
                                rs.SetValue("BLZ_Konto", um.GegenKonto.BLZ);
                            }
                            rs.SetValue("Betrag", um.Betrag.Wert);
                            rs.SetValue("Währung", um.Betrag.Waehrung);
                            rs.SetValue("Name", um.Name.GetAll());
                            rs.SetValue("VWZ", um.VWZ.GetAll());
                            rs.SetValue("BuchungsDatum", um.Buchungsdatum);
                            rs.SetValue("Wertstellungsdatum", um.Wertstellungsdatum);
                        }
                    }

                    rs.Update();
                    rs.Close();
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "WriteUngebuchteUms");
            }
        }

        /// <summary>
        /// Loads the credit card turnover, then looks up the account. With no entries, only success
        /// or warning stamps UmsStand. With entries, UmsStand is stamped whatever the status,
        /// CheckUmsSaldo may update the balance, and pWriteUmsToDb gets an empty balance string. A
        /// missing account only shows a message.
        /// </summary>
        private static void ResultKKU(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            RecordSet rsKonten = new RecordSet();

            Global.Hb.Umsatz.ResultKKU(ReqNr);
            if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                if (Global.Hb.Umsatz.Count == 0) {
                    if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                        rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
                        rsKonten.Update();
                    }
                } else {
                    rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    CheckUmsSaldo(rsKonten);
                    rsKonten.Update();
                    rsKonten.Close();
                    pWriteUmsToDb(KontoID, "");
                }
            } else MessageBox.Show("Konto nicht gefunden: ID = " + KontoID, "ResultKKU");
        }

        /// <summary>
        /// Acts only on success or warning. It stamps UmsStand, reads the closing balance and its
        /// date from the parser, and overwrites Saldo and SaldoDatum only when the balance is not
        /// empty. After saving, pWriteUmsToDb receives that balance, which may be empty. Any other
        /// status writes nothing.
        /// </summary>
        private static void ResultBUM(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            string SchlussSaldo, SaldoDatum;
            RecordSet rsKonten = new RecordSet();

            Log.Add(" ResultBUM: Start ");
            Global.Hb.Umsatz.ResultBUM(ReqNr);
            if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                Log.Add(" ResultBUM: Umsatz.Count = " + Global.Hb.Umsatz.Count);
                if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                    rsKonten.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    SchlussSaldo = Global.Hb.Parser.Umsatz.SchlussSaldo.get_Wert();
                    SaldoDatum = Global.Hb.Parser.Umsatz.SchlussSaldo.get_Datum();
                    Log.Add(" ResultBUM: SchlussSaldo = " + SchlussSaldo);
                    Log.Add(" ResultBUM: SaldoDatum   = " + SaldoDatum);
                    if (SchlussSaldo != "") {
                        rsKonten.SetValue("Saldo", SchlussSaldo);
                        rsKonten.SetValue("SaldoDatum", SaldoDatum);
                    }
                    rsKonten.Update();
                    rsKonten.Close();
                    Log.Add(" ResultBUM: WriteToDB ");
                    pWriteUmsToDb(KontoID, SchlussSaldo);
                }
            } else MessageBox.Show("Konto nicht gefunden: ID = " + KontoID, "ResultBUM");
        }

        /// <summary>
        /// Runs only for orders that have neither an AusfTag nor an AusfDatum. It stamps today as
        /// AuszugDatum and computes AuszugNext from AuszugTurnus. A positive value counts days
        /// ahead. Zero or a negative value names a day of the month, clamped to 1 through 28, in
        /// this month if still ahead, otherwise in next month. Examples: 7 gives today plus 7 days;
        /// -15 on the 10th gives the 15th of this month, and on the 20th the 15th of next month.
        /// </summary>
        private static void AuszugSetNext(RecordSet rsAufträge, int KontoID) {
            if ((rsAufträge.GetLong("AusfTag") == 0) && (rsAufträge.GetValue("AusfDatum") == "")) {
                RecordSet rsKonten = new RecordSet();
                if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                    rsKonten.SetValue("AuszugDatum", MibelixProcs.TodayHbci());
                    Log.Add("   AuszugTurnus = " + rsKonten.GetLong("AuszugTurnus"));
                    DateTime dt;
                    int tmp = rsKonten.GetLong("AuszugTurnus");
                    if (tmp > 0) {
                        dt = DateTime.Today.AddDays(tmp);
                    } else {
                        tmp = (int)Math.Abs(tmp);
                        // Clamping to 28 keeps the day valid in every month, so the DateTime
                        // constructor below cannot fail. A turnus of 0 becomes day 1, which always
                        // falls in next month.
                        if (tmp < 1) tmp = 1; else if (tmp > 28) tmp = 28;
                        // A day equal to today's goes to next month, so the next statement date is
                        // never today.
                        if (tmp > DateTime.Today.Day) {
                            dt = DateTime.Today;
                        } else {
                            dt = DateTime.Today.AddMonths(1);
                        }
                        dt = new DateTime(dt.Year, dt.Month, (int)tmp);

                    }
                    Log.Add("   AuszugNext = " + Convert.ToString(dt));
                    rsKonten.SetValue("AuszugNext", MibelixProcs.ConvDate2Hbci(dt));
                    rsKonten.Update();
                    rsKonten.Close();
                }
            }

        }

        /// <summary>
        /// Uses the DirUmsatz setting. If that folder does not exist, a message is shown and
        /// DirAuszug is returned instead, without checking whether that folder exists.
        /// </summary>
        private static string GetAuszugPfadRoot() {
            string AuszugPfadRoot = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirUmsatz);
            Log.Add(" Pfad: " + AuszugPfadRoot);
            if (!Directory.Exists(AuszugPfadRoot)) {
                Log.Add("GetAuszugPfadRoot: Pfad existiert nicht: " + AuszugPfadRoot);
                MibelixOption.MsgBox("Der Pfad \n" + AuszugPfadRoot + "\nfür neue Kontoauszüge existiert nicht!" + Environment.NewLine + "Auszug wird in " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirAuszug) + " geschrieben.", "ResultEKA/P: Kontoauszug schreiben");
                AuszugPfadRoot = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirAuszug);
                Log.Add(" Verwende Pfad: " + AuszugPfadRoot);
            }
            return AuszugPfadRoot;
        }

        /// <summary>
        /// With the AuszugPerKonto flag, a subfolder named after KontoNr is used and created when
        /// missing. If it still does not exist after creation, the root is used. The result always
        /// ends in a backslash; for example, root "Ausz" with KontoNr "123" gives "Ausz\123\", and
        /// without the flag just "Ausz\".
        /// </summary>
        private static string GetAuszugPfad(string PfadRoot, string KontoNr) {
            string AuszugPfad;
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.AuszugPerKonto)) {
                Log.Add("GetAuszugPfad: UseSubDir");
                if (PfadRoot.EndsWith("\\")) {
                    AuszugPfad = PfadRoot + KontoNr + "\\";
                } else {
                    AuszugPfad = PfadRoot + "\\" + KontoNr + "\\";
                }
                Log.Out("GetAuszugPfad: Pfad = " + AuszugPfad);
                if (!Directory.Exists(AuszugPfad)) {
                    Log.Add("GetAuszugPfad: CreateDir");
                    Directory.CreateDirectory(AuszugPfad);
                    if (!Directory.Exists(AuszugPfad)) {
                        Log.Out("### Pfad für Kontoauszug konnte nicht erstellt werden");
                        AuszugPfad = PfadRoot;
                    }
                }
            } else {
                AuszugPfad = PfadRoot;
            }
            if (!AuszugPfad.EndsWith("\\")) {
                AuszugPfad += "\\";
            }
            Log.Add("GetAuszugPfad: Return " + AuszugPfad);
            return AuszugPfad;
        }

        /// <summary>
        /// Scans every statement of the account and returns the ID of the first one whose Jahr text
        /// and Auszugsnummer both match. It returns 0 when nothing matches or when State() is not
        /// 1, so a return of 0 means not found.
        /// </summary>
        private static int FindAuszug(string Jahr, int AuszugNr, int KontoID) {
            int ret = 0;
            RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = " + KontoID, Global.Db);
            if (rs.State() == 1) {
                rs.MoveFirst();
                while (!rs.EOF) {
                    if ((rs.GetValue("Jahr") == Jahr) && (rs.GetLong("Auszugsnummer") == AuszugNr)) {
                        ret = rs.GetLong("ID");
                        Log.Add("  FindAuszug: Auszug gefunden: " + ret);
                        break;
                    }
                    rs.MoveNext();
                }

                rs.Close();
            }
            rs = null;
            return ret;
        }

        /// <summary>
        /// Writes the balance fields of the account from the answer segments, formats the amounts
        /// and stamps the fetch date and time. With a single segment it is written unchecked. With
        /// several, only a segment whose account number equals the account's KontoNummer in
        /// Global.Konten is written.
        /// </summary>
        private static void ResultSAL(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            RecordSet rsKonten = new RecordSet();
            string txt;
            Global.Hb.ResultRequestID(ReqNr);
            Log.Add("ResultSAL: AntwortCount = " + Convert.ToString(Global.Hb.Request[ReqNr].AntwortCount));
            if (Global.Hb.Request[ReqNr].AntwortCount > 0) {
                if (clsDb.SucheKontoByID(KontoID, rsKonten)) {
                    bool bo;
                    for (int i = 1; i <= Global.Hb.Request[ReqNr].AntwortCount; i++) {
                        DrateNia.clsSegment Seg = Global.Hb.Request[ReqNr].get_Antwort(i);

                        txt = Seg.get_Value(Elements.EL_Konto, Elements.SE_Kontonummer);
                        Log.Add("  SegKenn=" + Seg.Kennung + " " + txt);

                        bo = true;
                        if (Global.Hb.Request[ReqNr].AntwortCount > 1) {
                            KontoDaten kto = Global.Konten.ItemByID(KontoID);
                            // When the account is not in Global.Konten, bo stays true and the
                            // segment is written without the number check.
                            if (kto == null) {
                                Log.Add("  kto is nothing " + KontoID);
                            } else if (kto.KontoNummer == txt) {
                                Log.Add("  Konto gefunden ");
                            } else {
                                Log.Add("  Konto nicht gefunden. HbProc.Konto = " + kto.KontoNummer);
                                bo = false;
                            }
                        }
                        if (bo) {
                            Log.Add("  Saldo in DB schreiben ");
                            rsKonten.SetValue("SaldoDatum", Seg.get_Value(Elements.EL_Saldo, Elements.SE_Datum));
                            rsKonten.SetValue("SaldoZeit", Seg.get_Value(Elements.EL_Saldo, Elements.SE_Uhrzeit));
                            // GetSaldoWert applies the debit sign. The pending balance then passes
                            // through FormatBetrag a second time, and the credit line and
                            // available amount are formatted without any sign handling.
                            rsKonten.SetValue("Saldo", GetSaldoWert(Seg.get_Value(Elements.EL_Saldo, Elements.SE_Shkennz), Seg.get_Value(Elements.EL_Saldo, Elements.SE_Wert)));
                            rsKonten.SetValue("SaldoVorgemerkt", MibelixProcs.FormatBetrag(GetSaldoWert(Seg.get_Value(Elements.EL_SaldoVorgemerkt, Elements.SE_Shkennz), Seg.get_Value(Elements.EL_SaldoVorgemerkt, Elements.SE_Wert))));
                            rsKonten.SetValue("Kreditlinie", MibelixProcs.FormatBetrag(Seg.get_Value(Elements.EL_Kreditlinie, Elements.SE_Wert)));
                            rsKonten.SetValue("BetragVerfügbar", MibelixProcs.FormatBetrag(Seg.get_Value(Elements.EL_BetragVerfuegbar, Elements.SE_Wert)));
                            rsKonten.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                            rsKonten.SetValue("SaldoStand", MibelixProcs.NowHbci());
                            rsKonten.Update();
                            rsKonten.Close();
                        }
                    }
                } else MibelixOption.MsgBox("Saldo: Konto nicht gefunden: ID = " + KontoID, "ResultSAL");
            }
        }

        /// <summary>
        /// Only the indicator "D" makes the value negative. For example, "D" with "12,50" formats
        /// "-12,50", while any other indicator, including an empty one, keeps the value as it is.
        /// </summary>
        private static string GetSaldoWert(string shKennz, string Wert) {
            string wr;
            if (shKennz == "D") wr = "-" + Wert; else wr = Wert;
            return MibelixProcs.FormatBetrag(wr);
        }

        /// <summary>
        /// Adds one Typ 0 open turnover row for a sent order. The row is dated today, gets the next
        /// ID after FindLastID, and copies the recipient, name, amount, currency, category and
        /// order ID. The VWZ text passes through AutoText.Get. BankLand is 280 for HKUEB and HKUMB,
        /// and also when the order has no BankLand; otherwise it is the order's value converted
        /// with StringToInt.
        /// </summary>
        private static void AddToOffen(int KontoID, string Kennung, RecordSet rsAufträge) {
            Log.Add("AddToOffen");
            RecordSet rsNew = new RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = 0", Global.Db);
            rsNew.AddNew();
            rsNew.SetLong("Typ", 0);
            rsNew.SetLong("ID", clsDb.FindLastID("OffeneUmsätze") + 1);
            rsNew.SetValue("BuchungsDatum", MibelixProcs.TodayHbci());
            rsNew.SetLong("KontoID", KontoID);
            rsNew.SetValue("KontoNummer", rsAufträge.GetValue("EmpfKonto"));
            rsNew.SetValue("BLZ_Konto", rsAufträge.GetValue("EmpfBLZ"));
            if (Kennung == "HKUEB" | Kennung == "HKUMB") {
                rsNew.SetLong("BankLand", 280);
            } else {
                if (rsAufträge.GetValue("BankLand") == "") {
                    rsNew.SetLong("BankLand", 280);
                } else {
                    rsNew.SetLong("BankLand", MibelixProcs.StringToInt(rsAufträge.GetValue("BankLand")));
                }
            }
            rsNew.SetValue("Name", rsAufträge.GetValue("Name"));
            rsNew.SetValue("VWZ", AutoText.Get(rsAufträge.GetValue("VWZ")));
            rsNew.SetValue("Betrag", rsAufträge.GetValue("Betrag"));
            rsNew.SetValue("Währung", rsAufträge.GetValue("Währung"));
            rsNew.SetLong("Kategorie", rsAufträge.GetLong("KategorieID"));
            rsNew.SetLong("AuftID", rsAufträge.GetLong("ID"));
            rsNew.Update();
            rsNew.Close();
        }

        /// <summary>
        /// The outer switch splits the codes into three groups. The twelve create and change codes
        /// update the existing Bestand row named by BestandID or add a new one, then copy the
        /// shared order fields and the AuftragsID from Global.Hb.Auftrag.Daten. The three delete
        /// codes mark the existing row. Any other code only opens nothing and closes the empty
        /// recordset.
        /// </summary>
        private static void ResultBestand(string Kennung, RecordSet rsAufträge) {
            string ausfall;
            RecordSet rs = new RecordSet();
            switch (Kennung) {
                case "HKCDE":
                case "HKCDN":
                case "HKCSE":
                case "HKCSA":
                case "HKDSE":
                case "HKDSA":
                case "HKBSE":
                case "HKDSC":
                case "HKBME":
                case "HKCME":
                case "HKDME":
                case "HKDMC":
                    switch (Kennung) {
                        case "HKDAN":
                        case "HKCDN":
                            // A changed standing order gets Status 2 and its new schedule. For
                            // ZeitEinheit "M", AusfTag is taken from the seventh and eighth
                            // characters of DatumVon, and for "W" from HbciDayOfWeek. Any other
                            // unit leaves AusfTag untouched.
                            rs.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID"), Global.Db);
                            rs.SetLong("Status", 2);
                            rs.SetValue("Erstmals", rsAufträge.GetValue("DatumVon"));
                            ausfall = rsAufträge.GetValue("ZeitEinheit");
                            switch (ausfall) {
                                case "M":
                                    rs.SetLong("AusfTag", MibelixProcs.StringToInt(rsAufträge.GetValue("DatumVon").Substring(6, 2)));
                                    break;
                                case "W":
                                    rs.SetLong("AusfTag", MibelixProcs.HbciDayOfWeek(rsAufträge.GetValue("DatumVon")));
                                    break;
                            }
                            rs.SetValue("ZeitEinheit", ausfall);
                            rs.SetLong("Turnus", rsAufträge.GetLong("Turnus"));
                            rs.SetValue("Letztmals", rsAufträge.GetValue("DatumBis"));
                            break;
                        case "HKTUA":
                        case "HKCSA":
                        case "HKDSA":
                            // A changed scheduled single order gets Status 2 and its new execution
                            // date.
                            rs.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID"), Global.Db);
                            rs.SetLong("Status", 2);
                            rs.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
                            break;
                        case "HKCDE":
                            // New rows get the next ID after FindLastID and Status 1. Typ and
                            // Kennung depend on the code: HKCDE gives 6 and HICDB with a schedule,
                            // HKCSE gives 4 and HICSB, the three debit codes give 5 and HIDBS, and
                            // the batch codes give 24 and HICMB for HKCME or HIDMB otherwise.
                            rs.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
                            rs.AddNew();
                            rs.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
                            rs.SetLong("Typ", 6);
                            rs.SetLong("Status", 1);
                            rs.SetValue("Kennung", "HICDB");
                            rs.SetValue("Erstmals", rsAufträge.GetValue("DatumVon"));
                            rs.SetValue("ZeitEinheit", rsAufträge.GetValue("ZeitEinheit"));
                            rs.SetLong("Turnus", rsAufträge.GetLong("Turnus"));
                            rs.SetValue("Letztmals", rsAufträge.GetValue("DatumBis"));
                            break;
                        case "HKCSE":
                            rs.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
                            rs.AddNew();
                            rs.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
                            rs.SetLong("Typ", 4);
                            rs.SetLong("Status", 1);
                            rs.SetValue("Kennung", "HICSB");
                            rs.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
                            break;
                        case "HKDSE":
                        case "HKBSE":
                        case "HKDSC":
                            rs.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
                            rs.AddNew();
                            rs.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
                            rs.SetLong("Typ", 5);
                            rs.SetLong("Status", 1);
                            rs.SetValue("Kennung", "HIDBS");
                            rs.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
                            break;
                        case "HKCME":
                        case "HKDME":
                        case "HKBME":
                        case "HKDMC":
                            rs.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
                            rs.AddNew();
                            rs.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
                            rs.SetLong("Typ", 24);
                            rs.SetLong("Status", 1);
                            if (Kennung == "HKCME") rs.SetValue("Kennung", "HICMB"); else rs.SetValue("Kennung", "HIDMB");
                            rs.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
                            break;
                    }
                    // These shared fields are written to both updated and newly added rows,
                    // followed by one Update.
                    rs.SetLong("KontoID", rsAufträge.GetLong("KontoID"));
                    rs.SetValue("EmpfKonto", rsAufträge.GetValue("EmpfKonto"));
                    rs.SetValue("EmpfBLZ", rsAufträge.GetValue("EmpfBLZ"));
                    rs.SetValue("Name", rsAufträge.GetValue("Name"));
                    rs.SetValue("Betrag", rsAufträge.GetValue("Betrag"));
                    rs.SetValue("Währung", rsAufträge.GetValue("Währung"));
                    rs.SetValue("VWZ", rsAufträge.GetValue("VWZ"));
                    rs.SetLong("Kategorie", rsAufträge.GetLong("KategorieID"));
                    rs.SetValue("AuftragsID", Global.Hb.Auftrag.Daten.AuftragsId);
                    rs.Update();
                    break;
                case "HKCDL":
                case "HKCSL":
                case "HKDSL":
                    rs.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID"), Global.Db);
                    // Delete codes keep the row and set its Status to 3, and only when a row with
                    // that BestandID exists.
                    if (!rs.EOF) {
                        rs.SetLong("Status", 3);
                        rs.Update();
                    }
                    break;
            }
            rs.Close();
            rs = null;
        }

        /// <summary>
        /// Acts only on success or warning. The stock code is built from "HI" plus the last three
        /// characters of Kennung, so a code "HKABC" writes under "HIABC".
        /// </summary>
        private static void ResultSepaSammelBestand(string Kennung, int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            Log.Add("ResultSepaSammelBestand: Status = " + Convert.ToString(Status));
            if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                Global.Hb.Bestand.ResultSammelBestand(ReqNr);
                Log.Add("ResultSepaSammelBestand: WriteBestandToDB");
                string kenn = "HI" + MibelixProcs.Right(Kennung, 3);
                clsDb.WriteSammelBestandToDb(kenn, KontoID);
            }
        }

        /// <summary>
        /// On success or warning, all Zahlungsverkehr rows of the account are replaced by the list
        /// from ZahlVerkehr. The deletion comes before the count check, so an empty answer still
        /// clears the account's rows. The Gutschrift flag becomes the text "Gutschrift" or
        /// "Lastschrift", and DateiFormat is stored in the Flags column. Exceptions are logged and
        /// shown.
        /// </summary>
        private static void ResultBAZ(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            try {
                Log.Add("ResultBAZ: Status = " + Status);
                if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                    Log.Add("ResultBAZ: Hb.ResultBestand");
                    Global.Hb.ZahlVerkehr.ResultBestand(ReqNr);
                    Log.Add("ResultBAZ: Delete");
                    Global.Db.Execute("DELETE FROM Zahlungsverkehr WHERE KontoID = " + KontoID);

                    // The last ID is read after the delete, and new rows count up from it one per
                    // entry, with entries indexed from 1.
                    int Id = clsDb.FindLastID("Zahlungsverkehr");
                    Log.Add("ResultBAZ: Count = " + Global.Hb.ZahlVerkehr.Count);
                    if (Global.Hb.ZahlVerkehr.Count > 0) {
                        RecordSet rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = 0", Global.Db);
                        for (int i = 1; i <= Global.Hb.ZahlVerkehr.Count; i++) {
                            rs.AddNew();
                            Id += 1;
                            Log.Add(" " + i + " " + Id + " " + Global.Hb.ZahlVerkehr[i].AusfDatum + " " + Global.Hb.ZahlVerkehr[i].Betragssumme.get_Wert());
                            rs.SetLong("ID", Id);
                            rs.SetLong("KontoID", KontoID);
                            rs.SetValue("AuftragsID", Global.Hb.ZahlVerkehr[i].AuftragsID);
                            if (Global.Hb.ZahlVerkehr[i].Gutschrift) {
                                rs.SetValue("GutLast", "Gutschrift");
                                Log.Add("    Gutschrift");
                            } else {
                                rs.SetValue("GutLast", "Lastschrift");
                                Log.Add("    Lastschrift");
                            }
                            rs.SetLong("Anzahl", Global.Hb.ZahlVerkehr[i].AnzahlSaetze);
                            rs.SetValue("AusführungsDatum", Global.Hb.ZahlVerkehr[i].AusfDatum);
                            rs.SetValue("Betrag", Global.Hb.ZahlVerkehr[i].Betragssumme.get_Wert());
                            rs.SetLong("Flags", Global.Hb.ZahlVerkehr[i].DateiFormat);
                            rs.SetValue("DateiID", Global.Hb.ZahlVerkehr[i].DateiID);
                            rs.SetValue("Einreichername", Global.Hb.ZahlVerkehr[i].Einreichername);
                            rs.SetValue("ErstellDatum", Global.Hb.ZahlVerkehr[i].ErstellDatum);
                            rs.SetValue("ZusatzInfo", Global.Hb.ZahlVerkehr[i].ZusatzInfo);
                            rs.SetValue("HashWert", Global.Hb.ZahlVerkehr[i].Hashwert);
                            Log.Add("    DateiFormat = " + Global.Hb.ZahlVerkehr[i].DateiFormat);
                            Log.Add("    Erstelldatum = " + Global.Hb.ZahlVerkehr[i].ErstellDatum);
                        }

                        rs.Update();
                        rs.Close();
                    }
                }
            } catch (Exception ex) {
                Log.Add("Error: " + ex.ToString());
                MessageBox.Show(ex.Message, "Result BAZ");
            }
        }

        /// <summary>
        /// On success or warning, loads the SEPA stock of the request and writes it under HICDB;
        /// any other status writes nothing.
        /// </summary>
        private static void ResultCDB(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            Log.Add("ResultCDB: Status = " + Convert.ToString(Status));
            if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                Global.Hb.Bestand.ResultSEPABestand(ReqNr);
                Log.Add("ResultCDB: WriteBestandToDB");
                clsDb.WriteBestandToDb("HICDB", KontoID);
            }
        }
        /// <summary>
        /// Same pattern as ResultCDB, writing the loaded SEPA stock under HICSB.
        /// </summary>
        private static void ResultCSB(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            Log.Add("ResultCSB: Status = " + Convert.ToString(Status));
            if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {

                Global.Hb.Bestand.ResultSEPABestand(ReqNr);
                Log.Add("ResultCSB: WriteBestandToDB");
                clsDb.WriteBestandToDb("HICSB", KontoID);
            }
        }

        /// <summary>
        /// Same pattern as ResultCDB, writing the loaded SEPA stock under HIDBS.
        /// </summary>
        private static void ResultDBS(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            Log.Add("ResultDBS: Status = " + Convert.ToString(Status));
            if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                Global.Hb.Bestand.ResultSEPABestand(ReqNr);
                Log.Add("ResultDBS: WriteBestandToDB");
                clsDb.WriteBestandToDb("HIDBS", KontoID);
            }
        }

        /// <summary>
        /// Reads the Daten value of the first row with Typ 11. When there is no row, the value is
        /// empty, or it is the literal text "root", the DirRoot setting is returned. Otherwise the
        /// stored text is returned unchanged.
        /// </summary>
        public static string AuszugRootLesen() {
            string ret = "";
            RecordSet rsSetting = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 11, Global.Db);
            if (!rsSetting.EOF) {
                ret = rsSetting.GetValue("Daten");
                rsSetting.Close();
            }
            Log.Add("AuszugRootLesen: >" + ret + "<");

            if ((ret == "") | (ret == "root")) return MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirRoot);
            else return ret;
        }

        /// <summary>
        /// Unlike ResultSepaSammelBestand, the stock code is fixed here as HKSLA rather than built
        /// from the request code.
        /// </summary>
        private static void ResultSLB(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                Global.Hb.Bestand.ResultSammelBestand(ReqNr);
                clsDb.WriteSammelBestandToDb("HKSLA", KontoID);
            }
        }
        /// <summary>
        /// Same as ResultSLB, with the fixed stock code HKSUB.
        /// </summary>
        private static void ResultTSB(int ReqNr, int KontoID, EvviDex.HbStatus Status) {
            if (Status == EvviDex.HbStatus.HbSuccess | Status == EvviDex.HbStatus.HbWarning) {
                Global.Hb.Bestand.ResultSammelBestand(ReqNr);
                clsDb.WriteSammelBestandToDb("HKSUB", KontoID);
            }
        }
    }
}
