using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send {
    static partial class clsResult {
        /// <summary>Orders that move money once: after sending they stand as pending transactions until booked.</summary>
        static readonly System.Collections.Generic.List<string> Zahlungen = new System.Collections.Generic.List<string> {
            "HKCCS", "HKCSE", "HKCUM", "HKUEB", "HKUMB", "HKAOM", "HKAUB", "HKAUP", "HKDSE", "HKBSE", "HKDSC", "DKURK" };

        /// <summary>
        /// Evaluates one request of the last send: marks its row in Aufträge (status, error text, sent) and
        /// hands the answer to the writer of its order type. RequestId &gt; 0 is the Aufträge ID, a negative
        /// ID the account of an automatic fetch, -99 the licence payment. Returns true when the bank answered.
        /// </summary>
        private static bool RequestAntwortAuswerten(int ReqNr, RecordSet rsAufträge) {
            DrateNia.clsRequestDaten req = Global.Hb.Request[ReqNr];
            EvviDex.HbStatus status = req.Status;
            int id = req.RequestId;
            string kennung = req.Kennung;
            bool ok = status == EvviDex.HbStatus.HbSuccess || status == EvviDex.HbStatus.HbWarning;
            Log.Add("RequestAntwortAuswerten " + ReqNr + ": " + kennung + " ID=" + id + " Status=" + status + " " + req.Rueckmeldung);
            if (status == EvviDex.HbStatus.HbUnsend) return false;
            if (id == -99) {
                clsFreischalt.Success = ok;
                clsFreischalt.ReturnMsg = ok ? "" : req.Rueckmeldung;
                return ok;
            }
            int kontoID = -id;
            bool found = false;
            if (id > 0) {
                rsAufträge.MoveFirst();
                while (!rsAufträge.EOF && rsAufträge.GetLong("ID") != id) rsAufträge.MoveNext();
                found = !rsAufträge.EOF;
                if (!found) return false;
                kontoID = rsAufträge.GetLong("KontoID");
                rsAufträge.SetLong("Status", (int)status);
                rsAufträge.SetValue("ErrText", req.Rueckmeldung);
                if (ok) clsDb.SetAuftragAsSent(rsAufträge);
                else rsAufträge.SetLong("Flags", rsAufträge.GetLong("Flags") | 1);
            }
            switch (kennung) {
                case "HKSAL": ResultSAL(ReqNr, kontoID, status); break;
                case "HKKAZ":
                case "HKKAN": ResultKAZ(ReqNr, kontoID, status, id); break;
                case "HKCAZ": ResultCAZ(ReqNr, kontoID, status); break;
                case "DKKKU":
                case "HKKDM": ResultKKU(ReqNr, kontoID, status); break;
                case "DKBUM": ResultBUM(ReqNr, kontoID, status); break;
                case "HKWPD": if (ok) ResultWPD(ReqNr, kontoID); break;
                case "HKWPO": if (ok && found) ResultWPO(ReqNr, kontoID, rsAufträge.GetValue("Memo")); break;
                case "HKWPK": if (ok) ResultWPK(ReqNr, kontoID); break;
                case "HKWSD": if (ok) ResultWSD(ReqNr, kontoID); break;
                case "HKWPR": if (ok) ResultWPR(ReqNr, kontoID); break;
                case "HKOAN": if (ok) ResultOAN(ReqNr, kontoID); break;
                case "HKWSO": if (ok) ResultWSO(ReqNr, kontoID); break;
                case "HKBAZ":
                case "DKBAZ": ResultBAZ(ReqNr, kontoID, status); break;
                case "HKCDB": ResultCDB(ReqNr, kontoID, status); break;
                case "HKCSB": ResultCSB(ReqNr, kontoID, status); break;
                case "HKDBS": ResultDBS(ReqNr, kontoID, status); break;
                case "HKSLB": ResultSLB(ReqNr, kontoID, status); break;
                case "HKTSB": ResultTSB(ReqNr, kontoID, status); break;
                case "HKCMB":
                case "HKDMB":
                case "HKBMB": ResultSepaSammelBestand(kennung, ReqNr, kontoID, status); break;
                case "HKKAU":
                case "HKEKA":
                case "HKEKP":
                    if (ok) { if (kennung == "HKKAU") ResultKAU(ReqNr, kontoID); else ResultEKA(ReqNr, kontoID); }
                    if (ok && found) AuszugSetNext(rsAufträge, kontoID);
                    break;
                default:
                    if (ok && found) {
                        ResultBestand(kennung, rsAufträge);
                        if (Zahlungen.Contains(kennung)) AddToOffen(kontoID, kennung, rsAufträge);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Writes the statements of the answer (HIEKA: number, year, period, format and the statement itself) into Auszüge,
        /// into the entry the bank's list made for it or a new one, kept in the database (InDb 1) and marked unread (Flags 1).
        /// </summary>
        private static void ResultEKA(int ReqNr, int KontoID) {
            for (int i = 1; i <= Global.Hb.Request[ReqNr].AntwortCount; i++) {
                DrateNia.clsSegment seg = Global.Hb.Request[ReqNr].get_Antwort(i);
                RecordSet rs = AuszugEintrag(seg, KontoID);
                rs.SetValue("DatumVon", seg.get_Value("Zeitraum", "Von"));
                rs.SetValue("DatumBis", seg.get_Value("Zeitraum", "Bis"));
                rs.SetLong("InDb", 1);
                rs.SetValue("Auszug", seg.get_ValueBinary("Kontoauszug"));
                rs.SetValue("AuszugName", "Auszug_" + rs.GetValue("Jahr") + "_" + rs.GetLong("AuszugsNummer") + (rs.GetLong("Format") == 3 ? ".pdf" : ".sta"));
                rs.SetLong("Abholung", 1);
                rs.SetLong("Flags", 1);
                rs.Update();
                rs.Close();
            }
        }

        /// <summary>Writes the bank's list of statements (HIKAU) into Auszüge: an entry, not yet fetched, for each one not there.</summary>
        private static void ResultKAU(int ReqNr, int KontoID) {
            for (int i = 1; i <= Global.Hb.Request[ReqNr].AntwortCount; i++) {
                DrateNia.clsSegment seg = Global.Hb.Request[ReqNr].get_Antwort(i);
                if (FindAuszug(seg.get_Value("Jahr"), MibelixProcs.StringToInt(seg.get_Value("Kontoauszugsnummer")), KontoID) == 0) {
                    RecordSet rs = AuszugEintrag(seg, KontoID);
                    rs.SetLong("InDb", 0);
                    rs.SetLong("Abholung", seg.get_Value("Abgeholt") == "J" ? 1 : 0);
                    rs.Update();
                    rs.Close();
                }
            }
        }

        /// <summary>The Auszüge entry of the segment's statement (number and year): the one there, else a new one.</summary>
        private static RecordSet AuszugEintrag(DrateNia.clsSegment seg, int KontoID) {
            string jahr = seg.get_Value("Jahr");
            int nr = MibelixProcs.StringToInt(seg.get_Value("Kontoauszugsnummer"));
            int id = FindAuszug(jahr, nr, KontoID);
            RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE ID = @p0", Global.Db, id);
            if (id == 0) {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Auszüge") + 1);
                rs.SetLong("KontoID", KontoID);
                rs.SetValue("Jahr", jahr);
                rs.SetLong("AuszugsNummer", nr);
                rs.SetLong("Quittung", 0);
                rs.SetLong("Flags", 0);
                rs.SetValue("Erstellart", "HBCI/FinTS");
                rs.SetValue("AuszugName", "");
            }
            rs.SetLong("Format", MibelixProcs.StringToInt(seg.get_Value("Format")));
            rs.SetValue("Datum", seg.get_Value("Erstellungsdatum"));
            return rs;
        }

        /// <summary>
        /// Writes the transactions the engine read from the last answer (Hb.Umsatz, e.g. credit-card statements)
        /// through the parser's writer; Saldo, when given, is the closing balance the balances are derived from.
        /// </summary>
        private static void pWriteUmsToDb(int KontoID, string Saldo) {
            var liste = new System.Collections.Generic.List<Parser.MibelixUmsatz>();
            for (int i = 1; i <= Global.Hb.Umsatz.Count; i++) {
                RenneDor.clsUmsatzDaten d = Global.Hb.Umsatz[i];
                var u = new Parser.MibelixUmsatz();
                u.Buchungsdatum = d.BuchungsDatum;
                u.Wertstellungsdatum = d.AusfDatum == "" ? d.BuchungsDatum : d.AusfDatum;
                u.Betrag.Wert = d.Betrag.Wert;
                u.Betrag.Waehrung = d.Betrag.Währung;
                u.GegenKonto.Nummer = d.GegenKonto.Nummer;
                u.GegenKonto.BLZ = d.GegenKonto.BLZ;
                u.GegenKonto.IBAN = d.GegenKonto.IBAN;
                u.GegenKonto.BIC = d.GegenKonto.BIC;
                u.Name.SetAll(d.GegenName.GetAll('\t'));
                u.VWZ.SetAll(d.Vwz.GetAll('\t'));
                u.SchlussSaldo.Wert = d.SchlussSaldo.Wert;
                liste.Add(u);
            }
            if (liste.Count > 0) Parser.MibelixWriteToDB.WriteToDatabase(KontoID, liste, Global.Db, ParserCallback, Saldo);
        }

        /// <summary>Logs the bank's messages to the dialog start of the bank with this number in the send list.</summary>
        private static void CheckDlgInitRueckmeldungen(int BankNr) {
            foreach (string meldung in Global.Hb.Meldungen) Log.Out(meldung);
        }

        /// <summary>After a refused TAN (9941/9942) the user is told that the order is still in the order list.</summary>
        private static void CheckTANSync(int BankNr) {
            int code = Global.Hb.Fehler.Code;
            if (code == 9941 || code == 9942) Log.Out("Die TAN wurde nicht angenommen; der Auftrag bleibt in der Auftragsliste.");
        }

        /// <summary>Bank messages (KIM) of this dialog go into the send log.</summary>
        private static void HbCheckKIM(int BankID) {
            if (Global.Hb.Meldungen.Count > 0) Log.Add("Kreditinstitutsmeldungen für Bank " + BankID + ": " + Global.Hb.Meldungen.Count);
        }
    }
}
