/*
 * Loads bulk payment orders from the Sammelaufträge and SammelEinzel tables into the shared
 * Global.Hb.Auftrag state, sends them, and updates the tables afterwards. HbGVSammelauftrag,
 * SammelSepaSendDirekt and SepaEinzelSammelLast fill Global.Hb.Auftrag.Daten for one entry at a
 * time and call Sammel.Add after each. They fill the Sammel.Auftrag header last and then call
 * Sammel.SetIt or Sammel.SendDirekt. After sending, SammelSetStatus or SammelNachSend sets the
 * header to Status 1 with today's date, and SammelNachSend may also create the next recurring
 * copy. doNewSammelAuftrag moves selected entries to a new header, and UpdateSammelDetails
 * recomputes its count and total. MultiPayNachSend detaches Zahlungen rows from a bulk order and
 * moves their due dates forward.
 */
namespace Mibelix.Banco.Send
{
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Parser;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Send;
    using EvviDex;
    using RenneDor;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Every member is static and works on Global.Db and the single Global.Hb.Auftrag object, so
    /// calls that build an order overwrite each other's state and must not be interleaved.
    /// </summary>
    internal static class clsSammel
    {
        /// <summary>
        /// Written to the Flags column of Zahlungen rows by MultiPayNachSend when a payment has no
        /// further run.
        /// </summary>
        public const int FLAG_MP_OLD = 2;
        public const int FLAG_MP_DEL = 3;

        /// <summary>
        /// Loads one bulk order into Global.Hb.Auftrag.Sammel. With MakeHBCISegment true, rs is an
        /// order row whose SammelID names the header, and the header is looked up and then sent
        /// through SetIt. With it false, rs is the header row itself; Sammel is filled and 0 is
        /// returned. A non-empty AuftrKennung replaces the header's Kennung for the per-entry Daten
        /// and the segment header. On any failure 0 is returned after a message.
        /// </summary>
        public static int HbGVSammelauftrag(RecordSet rs, bool MakeHBCISegment, string AuftrKennung = "")
        {
            RecordSet setEinzel = new RecordSet();
            RecordSet set;
            // Entry IDs are collected first, and the loop below looks each one up again by ID.
            List<int> list = new List<int>();
            int anzahl = 0;
            int auftragID = 0;
            // Stays empty unless the Kennung is one of the four checked below and the stored date
            // has exactly 8 characters.
            string ausfDatum = "";
            // Running sum of the recipient account numbers read as numbers. It becomes the control
            // value in the header's ZeitEinheit.
            double kontoSumme = 0.0;
            if (MakeHBCISegment)
            {
                auftragID = rs.GetLong("ID");
                set = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + rs.GetLong("SammelID"), Global.Db);
                set.MoveFirst();
                if (set.EOF)
                {
                    MibelixOption.MsgBox("Sammelauftrag nicht gefunden!", "HbSend:Sammelauftrag");
                }
            }
            else
            {
                set = rs;
            }
            string kennung = "";
            // The default "" means the header's own Kennung is used.
            if (AuftrKennung != "")
            {
                kennung = AuftrKennung;
                Log.Add("HbGVSammelAuftrag: AuftrKennung = " + kennung);
            }
            else
            {
                kennung = set.GetValue("Kennung");
            }
            // Ordering by ID makes the entries reach Sammel in ascending ID order.
            setEinzel.Open("SELECT * FROM SammelEinzel where SammelID = " + set.GetLong("ID") + " ORDER BY ID", Global.Db);
            // If this check fails, list stays empty, Sammel.Count stays 0, and the method ends
            // with the "Keine Aufträge" message and returns 0.
            if (setEinzel.State() == 1)
            {
                setEinzel.MoveFirst();
                while (!setEinzel.EOF)
                {
                    list.Add(setEinzel.GetLong("ID"));
                    setEinzel.MoveNext();
                }
            }
            int kontoID = set.GetLong("KontoID");
            // One reference number is set for the whole bulk order, before any entry is added.
            Global.Hb.Auftrag.Daten.RefNr = set.GetValue("RefNr");
            // Only these four Kennungen carry an execution date. Any value that is not 8
            // characters long is dropped, so the header gets "" as its AusfDatum.
            if ((((kennung == "HKBME") || (kennung == "HKDME")) || (kennung == "HKCME")) || (kennung == "HKDMC"))
            {
                ausfDatum = set.GetValue("AusfDatum");
                if (ausfDatum.Length == 8)
                {
                    Global.Hb.Auftrag.Daten.AusfDatum = ausfDatum;
                }
                else
                {
                    ausfDatum = "";
                }
            }
            // Clearing first keeps entries from an earlier call from being counted in the
            // Sammel.Count check against anzahl.
            Global.Hb.Auftrag.Sammel.Clear();
            RecordSet set2 = new RecordSet();
            // anzahl counts every listed ID, including rows that Find misses or whose account lookup
            // fails. The count check after the loop rejects the whole bulk order if any entry was
            // not added.
            for (int i = 0; i < list.Count; i++)
            {
                setEinzel.MoveFirst();
                // The recordset is rewound before each Find so every lookup starts at the first
                // row.
                setEinzel.Find("ID", list[i].ToString());
                anzahl++;
                if (!setEinzel.EOF)
                {
                    // The same account is looked up again for each entry. set2 is closed after
                    // each successful pass, so the next lookup can reuse it.
                    if (clsDb.SucheKontoByID(kontoID, set2))
                    {
                        // Only the first part of the stored account name, as split by DbSplitWert,
                        // becomes the ordering party's name.
                        Global.Hb.Auftrag.Daten.Name[1] = clsDb.DbSplitWert(set2.GetValue("Name"), 1);
                        clsSendHbci.FillAuftragsKonto(kontoID, Global.Hb.Auftrag.Daten.Konto);
                        Global.Hb.Auftrag.Daten.GegenKonto.Nummer = setEinzel.GetValue("Konto_Empf");
                        Global.Hb.Auftrag.Daten.GegenKonto.BLZ = setEinzel.GetValue("BLZ_Empf");
                        Global.Hb.Auftrag.Daten.Betrag.Wert = setEinzel.GetValue("Betrag");
                        Global.Hb.Auftrag.Daten.Betrag.Währung = setEinzel.GetValue("Währung");
                        Global.Hb.Auftrag.Daten.GegenName[1] = setEinzel.GetValue("Name");
                        // Clears a second name line so text from a previous entry does not carry
                        // over.
                        Global.Hb.Auftrag.Daten.GegenName[2] = "";
                        string vwz = setEinzel.GetValue("VWZ");
                        // AutoText gets the purpose text by ref, and its return value becomes the
                        // first purpose line.
                        Global.Hb.Auftrag.Daten.Vwz[0] = Global.Hb.Parser.AutoText(ref vwz);
                        // The same TextSchl column fills the numeric key, its string form and the
                        // purpose code.
                        Global.Hb.Auftrag.Daten.TextSchl = setEinzel.GetLong("TextSchl");
                        Global.Hb.Auftrag.Daten.TextSchlStr = setEinzel.GetValue("TextSchl");
                        Global.Hb.Auftrag.Daten.PurposeCode = setEinzel.GetValue("TextSchl");
                        clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Daten, setEinzel.GetValue("MandatsRef"));
                        // The sequence type and creditor ID come from the header, so every entry
                        // of one bulk order shares them.
                        Global.Hb.Auftrag.Daten.SequenceTyp = set.GetValue("Sequenz");
                        Global.Hb.Auftrag.Daten.GläubigerID = set.GetValue("GläubigerID");
                        Global.Hb.Auftrag.Daten.EndToEndId = setEinzel.GetValue("EndToEndId");
                        // Each entry carries the possibly overridden kennung, while Sammel.Add
                        // below receives the header's stored Kennung.
                        Global.Hb.Auftrag.Daten.Kennung = kennung;
                        // Example: recipient accounts "1234" and "5678" give kontoSumme 6912.
                        kontoSumme += MibelixProcs.StringToDouble(Global.Hb.Auftrag.Daten.GegenKonto.Nummer);
                        string gespeicherteKennung = set.GetValue("Kennung");
                        Global.Hb.Auftrag.Sammel.Add(ref gespeicherteKennung);
                        set2.Close();
                    }
                }
            }
            set2 = null;
            if (Global.Hb.Auftrag.Sammel.Count > 0)
            {
                // Example: with 3 listed IDs and one failed account lookup, Count is 2 and anzahl
                // is 3. The message then reads "Es wurden nur 2 Aufträge von 3 Aufträgen angelegt"
                // and nothing is sent.
                if (Global.Hb.Auftrag.Sammel.Count != anzahl)
                {
                    MibelixOption.MsgBox((((("Es wurden nur " + Global.Hb.Auftrag.Sammel.Count) + " Aufträge von ") + anzahl) + " Aufträgen angelegt"), "HbSend:Sammelauftrag");
                    return 0;
                }
                if (MakeHBCISegment)
                {
                    // The header record is filled from the Sammelaufträge row only after all
                    // entries have been added.
                    clsAuftragsDaten auftrag = Global.Hb.Auftrag.Sammel.Auftrag;
                    clsSendHbci.FillAuftragsKonto(kontoID, auftrag.Konto);
                    auftrag.Betrag.Währung = set.GetValue("Währung");
                    auftrag.Betrag.Wert = set.GetValue("Betrag");
                    auftrag.Name[1] = set.GetValue("Name");
                    // Turnus carries the stored entry count from column Anzahl as a string, not a
                    // repeat interval.
                    auftrag.Turnus = set.GetLong("Anzahl").ToString();
                    auftrag.Kennung = kennung;
                    // At most 10 characters of the sum's string form are kept. For example, 6912
                    // becomes "6912".
                    auftrag.ZeitEinheit = MibelixProcs.Left(kontoSumme.ToString(), 10);
                    auftrag.AusfDatum = ausfDatum;
                    auftrag.Sammel = true;
                    Log.Add(string.Concat(new string[] { "HbGVSammelAuftrag: ", kennung, "/", auftrag.Turnus, "/", auftrag.Name[1] }));
                    string gespeicherteKennung = set.GetValue("Kennung");
                    // The row ID from rs (auftragID) is passed, not the bulk order ID. The Kennung
                    // passed here is the stored one, even when AuftrKennung overrode kennung.
                    return Global.Hb.Auftrag.Sammel.SetIt(auftragID, ref gespeicherteKennung);
                }
                // Reached when entries were loaded but MakeHBCISegment is false, so success and
                // failure both return 0 here.
                return 0;
            }
            MibelixOption.MsgBox("Keine Aufträge im Sammelauftrag vorhanden!", "HbSend:Sammelauftrag");
            return 0;
        }

        /// <summary>
        /// Sends a bulk order whose payload already exists as XML in rs column Memo, with the
        /// descriptor taken from column AuftragsID. Only the Sammel.Auftrag header is filled here;
        /// no entries are added through Daten. Returns the result of Sammel.SendDirekt.
        /// </summary>
        public static int SammelSepaSendDirekt(RecordSet rs)
        {
            Log.Add("SammelSendDirekt : Start");

            string kennung = rs.GetValue("Kennung");
            int KontoID = rs.GetLong("KontoID");
            int lID = rs.GetLong("ID");
            string xml = rs.GetValue("Memo");
            string painDesc = rs.GetValue("AuftragsID");
            clsAuftragsDaten dati = Global.Hb.Auftrag.Sammel.Auftrag;
            clsSendHbci.FillAuftragsKonto(KontoID, dati.Konto);
            dati.Betrag.Währung = rs.GetValue("Währung");
            dati.Betrag.Wert = rs.GetValue("Betrag");
            dati.Name[1] = rs.GetValue("Name");
            // Here Turnus is read from column Turnus, unlike HbGVSammelauftrag, which takes it
            // from Anzahl.
            dati.Turnus = rs.GetLong("Turnus").ToString();
            dati.Kennung = kennung;
            dati.Sammel = true;
            string[] textArray1 = new string[6];
            textArray1[0] = "SammelSendDirekt : ";
            textArray1[1] = kennung;
            textArray1[2] = "/";
            textArray1[3] = dati.Turnus;
            textArray1[4] = "/";
            textArray1[5] = dati.Name[1];
            Log.Add(string.Concat(textArray1));
            textArray1 = new string[] { "     PainDesc = ", painDesc };
            Log.Add(string.Concat(textArray1));
            // Only the first 60 characters of the XML are logged.
            textArray1 = new string[] { "     XML = ", MibelixProcs.Left(xml, 60), "..." };
            Log.Add(string.Concat(textArray1));
            // The row ID and three values are passed by ref. The locals are not read after this
            // call.
            return Global.Hb.Auftrag.Sammel.SendDirekt(lID, ref kennung, ref painDesc, ref xml);
        }

        /// <summary>
        /// Sends a single SEPA order as a bulk order with exactly one entry. The entry is built in
        /// Daten from rsAufträge and then mirrored into the Sammel.Auftrag header. The single-order
        /// Kennung is mapped to a bulk Kennung, and SetIt is called with the row's ID. Returns 0 if
        /// the entry could not be added.
        /// </summary>
        public static int SepaEinzelSammelLast(int BankID, int KontoID, RecordSet rsAufträge)
        {
            Log.Add("SepaEinzelSammelLast");
            Global.Hb.Auftrag.Sammel.Clear();
            string kennung = rsAufträge.GetValue("Kennung");
            Log.Add("SepaEinzelSammelLast: Kennung = " + kennung);
            Global.Hb.Auftrag.Daten.Kennung = kennung;
            // The ordering party's name is the holder of the account in Global.Konten, not a
            // stored name.
            Global.Hb.Auftrag.Daten.Name[1] = Global.Konten.ItemByID(KontoID).Inhaber;
            clsSendHbci.FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
            Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
            Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
            Global.Hb.Auftrag.Daten.GegenKonto.Land = rsAufträge.GetValue("BankLand");
            Global.Hb.Auftrag.Daten.Betrag.Wert = rsAufträge.GetValue("betrag");
            Global.Hb.Auftrag.Daten.Betrag.Währung = rsAufträge.GetValue("Währung");
            // Here the recipient name goes to GegenName[0], while HbGVSammelauftrag uses
            // GegenName[1].
            Global.Hb.Auftrag.Daten.GegenName[0] = rsAufträge.GetValue("Name");
            string vwz = rsAufträge.GetValue("VWZ");
            Global.Hb.Auftrag.Daten.Vwz[0] = Global.Hb.Parser.AutoText(ref vwz);
            Global.Hb.Auftrag.Daten.TextSchl = MibelixProcs.StringToInt(rsAufträge.GetValue("TextSchl"));
            Global.Hb.Auftrag.Daten.TextSchlStr = rsAufträge.GetValue("TextSchl");
            Global.Hb.Auftrag.Daten.GläubigerID = rsAufträge.GetValue("GläubigerID");
            clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Daten, rsAufträge.GetValue("MandatsRef"));
            Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
            // The header repeats the entry's Kennung, amount, purpose, accounts, TAN, date and
            // creditor data, because the bulk order holds only this one entry.
            Global.Hb.Auftrag.Sammel.Auftrag.Kennung = kennung;
            Global.Hb.Auftrag.Sammel.Auftrag.Betrag.Wert = Global.Hb.Auftrag.Daten.Betrag.Wert;
            Global.Hb.Auftrag.Sammel.Auftrag.Betrag.Währung = Global.Hb.Auftrag.Daten.Betrag.Währung;
            Global.Hb.Auftrag.Sammel.Auftrag.Vwz[0] = Global.Hb.Auftrag.Daten.Vwz[0];
            Global.Hb.Auftrag.Sammel.Auftrag.GegenName[0] = Global.Hb.Auftrag.Daten.GegenName[0];
            Global.Hb.Auftrag.Sammel.Auftrag.Konto.Nummer = Global.Hb.Auftrag.Daten.Konto.Nummer;
            Global.Hb.Auftrag.Sammel.Auftrag.Konto.BLZ = Global.Hb.Auftrag.Daten.Konto.BLZ;
            Global.Hb.Auftrag.Sammel.Auftrag.GegenKonto.Nummer = Global.Hb.Auftrag.Daten.GegenKonto.Nummer;
            Global.Hb.Auftrag.Sammel.Auftrag.GegenKonto.BLZ = Global.Hb.Auftrag.Daten.GegenKonto.BLZ;
            Global.Hb.Auftrag.Sammel.Auftrag.Konto.KontoName = Global.Hb.Auftrag.Daten.Konto.KontoName;
            Global.Hb.Auftrag.Sammel.Auftrag.TAN = Global.Hb.Auftrag.Daten.TAN;
            // "1" is the entry count, just as HbGVSammelauftrag puts the count into Turnus.
            Global.Hb.Auftrag.Sammel.Auftrag.Turnus = "1";
            // With one entry, the control value is the recipient account number itself, the same
            // value kontoSumme would give for a single entry.
            Global.Hb.Auftrag.Sammel.Auftrag.ZeitEinheit = Global.Hb.Auftrag.Daten.GegenKonto.Nummer;
            Global.Hb.Auftrag.Sammel.Auftrag.AusfDatum = Global.Hb.Auftrag.Daten.AusfDatum;
            Global.Hb.Auftrag.Sammel.Auftrag.GläubigerID = Global.Hb.Auftrag.Daten.GläubigerID;
            clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Sammel.Auftrag, rsAufträge.GetValue("MandatsRef"));
            // A copy goes to Add by ref, so any change Add makes cannot affect kennung, which the
            // mapping below uses.
            string kennungKopie = kennung;
            Global.Hb.Auftrag.Sammel.Add(ref kennungKopie);
            // The message reports the failure as the institution not supporting single direct
            // debits.
            if (Global.Hb.Auftrag.Sammel.Count != 1)
            {
                MibelixOption.MsgBox("Auftrag konnte nicht angelegt werden - Institut unterstützt keine Einzel-Lastschrift!", "HbSend:SepaEinzelSammelLast");
                return 0;
            }
            // HKBSE becomes HKBME, HKDSC becomes HKDMC, and any other Kennung becomes HKDME.
            if (kennung == "HKBSE")
            {
                kennung = "HKBME";
            }
            else if (kennung == "HKDSC")
            {
                kennung = "HKDMC";
            }
            else
            {
                kennung = "HKDME";
            }
            return Global.Hb.Auftrag.Sammel.SetIt(rsAufträge.GetLong("ID"), ref kennung);
        }

        /// <summary>
        /// Sets a header to Status 1 with today's date in HBCI format. A missing header only
        /// produces a message.
        /// </summary>
        public static void SammelSetStatus(int SammelID)
        {
            RecordSet set = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID, Global.Db);
            set.MoveFirst();
            if (set.EOF)
            {
                MibelixOption.MsgBox("Sammelauftrag nicht gefunden!", "RequestAntwortAuswerten:Sammelauftrag SetStatus");
            }
            else
            {
                set.SetLong("Status", 1);
                set.SetValue("Datum", MibelixProcs.TodayHbci());
                set.Update();
            }
            set.Close();
            set = null;
        }

        /// <summary>
        /// Does the same status update as SammelSetStatus, but first copies the order if it
        /// repeats, then rewrites its entry texts. A copy is made only when Turnus &gt; 0 and the
        /// Kennung is HKSUB, HKSLA or one of the SEPA bulk Kennungen.
        /// </summary>
        public static void SammelNachSend(int SammelID)
        {
            Log.Add("SammelNachSend");
            RecordSet set = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID, Global.Db);
            set.MoveFirst();
            if (set.EOF)
            {
                MibelixOption.MsgBox("Sammelauftrag nicht gefunden!", "HbSend.clsSammel.SammelNachSend");
            }
            else
            {
                string kennung = set.GetValue("Kennung");
                if ((set.GetLong("Turnus") > 0) && ((kennung == "HKSUB") || (kennung == "HKSLA") || KennungIsSEPASammel(kennung)))
                {
                    // The copy is taken before the status update, so it starts at Status 0 while
                    // the original gets 1.
                    SammelCopyAuftrag(SammelID);
                }
                set.SetLong("Status", 1);
                set.SetValue("Datum", MibelixProcs.TodayHbci());
                set.Update();
                // AutoText runs after the copy, so the copy keeps the unprocessed VWZ text for its
                // own later run.
                SammelAutoText(SammelID);
            }
            set.Close();
        }

        /// <summary>
        /// Creates the next run of a recurring bulk order. The new header gets the next free ID,
        /// Status 0 and an AusfDatum moved forward by Turnus months, then every entry is copied
        /// under it. Returns the new ID, or -1 if the source header is missing.
        /// </summary>
        private static int SammelCopyAuftrag(int SammelID)
        {
            RecordSet set = new RecordSet();
            RecordSet set2 = new RecordSet();
            Log.Add("SammelCopyAuftrag " + Convert.ToString(SammelID));
            set.Open("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID, Global.Db);
            int neueSammelID;
            if ((set.State() == 1) & !set.EOF)
            {
                set.MoveFirst();
                set2.Open("SELECT * FROM Sammelaufträge", Global.Db);
                set2.AddNew();
                // The new ID is the highest existing ID plus one.
                neueSammelID = clsDb.FindLastID("Sammelaufträge") + 1;
                set2.SetLong("ID", neueSammelID);
                set2.SetLong("KontoID", set.GetLong("KontoID"));
                set2.SetLong("Status", 0);
                set2.SetValue("Kennung", set.GetValue("Kennung"));
                // Example: with Turnus 3, the stored execution date moves forward three months. A
                // Turnus outside 1 to 24 gives an empty date.
                set2.SetValue("AusfDatum", GetNextTermin(set.GetValue("AusfDatum"), set.GetLong("Turnus")));
                set2.SetLong("Turnus", set.GetLong("Turnus"));
                set2.SetValue("Name", set.GetValue("Name"));
                set2.SetLong("Anzahl", set.GetLong("Anzahl"));
                set2.SetValue("Währung", set.GetValue("Währung"));
                set2.SetValue("Betrag", set.GetValue("Betrag"));
                set2.SetValue("RefNr", set.GetValue("RefNr"));
                set2.SetValue("Sequenz", set.GetValue("Sequenz"));
                set2.SetValue("XML", set.GetValue("XML"));
                set2.SetValue("GläubigerID", set.GetValue("GläubigerID"));
                set2.SetValue("Datum", MibelixProcs.TodayHbci());
                set2.Update();
                set2.Close();
                set.Close();
            }
            else
            {
                MibelixOption.MsgBox("Sammelauftrag nicht gefunden!", "Send_clsSammel:SammelCopyAuftrag");
                return -1;
            }
            Log.Add("SammelCopyAuftrag Einzelaufträge kopieren");
            // set was already closed in the success branch. The State check avoids closing it a
            // second time.
            if (set.State() == 1)
            {
                set.Close();
            }
            set.Open("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID, Global.Db);
            // Entry IDs continue from the highest existing SammelEinzel ID and go up by one for
            // each copied row.
            int einzelID = clsDb.FindLastID("SammelEinzel");
            if (!set.EOF)
            {
                set.MoveFirst();
                if (set2.State() == 1)
                {
                    set2.Close();
                }
                // Opened only as the target for AddNew; the source rows are read from set.
                set2.Open("SELECT * FROM SammelEinzel WHERE ID = 0", Global.Db);
                while (!set.EOF)
                {
                    set2.AddNew();
                    einzelID++;
                    set2.SetLong("ID", einzelID);
                    set2.SetValue("Konto_Empf", set.GetValue("Konto_Empf"));
                    // Points the copied entry at the new bulk order (neueSammelID), not at the source.
                    set2.SetLong("SammelID", neueSammelID);
                    set2.SetValue("Kennung", set.GetValue("Kennung"));
                    set2.SetValue("BLZ_Empf", set.GetValue("BLZ_Empf"));
                    set2.SetValue("Name", set.GetValue("Name"));
                    set2.SetValue("Betrag", set.GetValue("Betrag"));
                    set2.SetValue("Währung", set.GetValue("Währung"));
                    set2.SetValue("TextSchl", set.GetValue("TextSchl"));
                    set2.SetValue("VWZ", set.GetValue("VWZ"));
                    set2.SetValue("MandatsRef", set.GetValue("MandatsRef"));
                    set2.SetValue("EndToEndId", set.GetValue("EndToEndId"));
                    set2.SetLong("Kategorie", set.GetLong("Kategorie"));
                    set2.Update();
                    set.MoveNext();
                }
                set2.Close();
                set.Close();
            }
            // If the source has no entries, the new header still exists and its ID is returned.
            return neueSammelID;
        }

        /// <summary>
        /// Adds turnus months to an HBCI date string and returns it in HBCI form, or "" for a
        /// turnus outside 1 to 24. DateTime.AddMonths clamps the day, so day 31 plus one month
        /// becomes the last day of a shorter month.
        /// </summary>
        private static string GetNextTermin(string dat, int turnus)
        {
            string termin;
            if (((turnus < 1) || (turnus > 24)))
            {
                termin = "";
            }
            else
            {
                DateTime time = MibelixProcs.ConvHbci2Date(dat);
                time = time.AddMonths(turnus);
                termin = MibelixProcs.ConvDate2Hbci(time);
            }
            return termin;
        }

        /// <summary>
        /// Replaces each entry's VWZ with the output of AutoText.Get. Any exception is only logged,
        /// so the caller carries on.
        /// </summary>
        private static void SammelAutoText(int SammelID)
        {
            Log.Add("SammelAutoText  SammelID = " + SammelID);
            try
            {
                RecordSet set = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID, Global.Db);
                if (!set.EOF)
                {
                    set.MoveFirst();
                    while (!set.EOF)
                    {
                        set.SetValue("VWZ", AutoText.Get(set.GetValue("VWZ")));
                        set.MoveNext();
                    }
                    set.Update();
                    set.Close();
                }
            }
            catch (Exception exception)
            {
                Log.Add("SammelAutoText: Exception = " + exception);
            }
        }

        /// <summary>
        /// Moves the entries listed in EinzelIDs out of bulk order SammelID into a new header. The
        /// new header copies the original, with "_Fehler" added to its name and Status 0.
        /// Afterwards, both headers have their count and total recomputed. Returns the new ID, or
        /// -1 if the original header is missing.
        /// </summary>
        public static int doNewSammelAuftrag(int SammelID, string EinzelIDs)
        {
            RecordSet set = new RecordSet();
            RecordSet set2 = new RecordSet();
            bool gefunden;
            int neueSammelID = 0;
            set.Open("select * from Sammelaufträge where ID = " + SammelID, Global.Db);
            if ((set.State() == 1) & !set.EOF)
            {
                set.MoveFirst();
                set2.Open("select * from Sammelaufträge where ID = 0", Global.Db);
                set2.AddNew();
                // As in SammelCopyAuftrag, the new ID is the highest existing ID plus one.
                neueSammelID = clsDb.FindLastID("Sammelaufträge") + 1;
                set2.SetLong("ID", neueSammelID);
                set2.SetLong("KontoID", set.GetLong("KontoID"));
                set2.SetLong("Status", 0);
                set2.SetValue("Kennung", set.GetValue("Kennung"));
                set2.SetValue("NextTermin", set.GetValue("NextTermin"));
                set2.SetLong("Turnus", set.GetLong("turnus"));
                set2.SetValue("Name", set.GetValue("Name") + "_Fehler");
                set2.SetLong("Anzahl", set.GetLong("Anzahl"));
                set2.SetValue("Währung", set.GetValue("Währung"));
                set2.SetValue("Betrag", set.GetValue("Betrag"));
                set2.SetValue("AusfDatum", set.GetValue("AusfDatum"));
                set2.SetValue("RefNr", set.GetValue("RefNr"));
                set2.SetValue("Datum", MibelixProcs.TodayHbci());
                set2.SetLong("Flags", set.GetLong("Flags"));
                set2.Update();
                set2.Close();
                set.Close();
                gefunden = true;
            }
            else
            {
                gefunden = false;
            }
            if (!gefunden)
            {
                MibelixOption.MsgBox("Der Sammelauftrag konnte nicht gefunden werden", "Send_clsSammel doNewSammelAuftrag");
                return -1;
            }
            // Expects tab-separated entry IDs, as GetErrorIDs produces. "11\t13\t" splits into
            // "11", "13" and a trailing "", and the empty part is skipped below.
            string[] strArray = EinzelIDs.Split(new char[] { '\t' });
            if (set.State() == 1)
            {
                set.Close();
            }
            for (int i = 0; i < strArray.Length; i++)
            {
                if (strArray[i] != "")
                {
                    set.Open("select * from SammelEinzel where ID = " + MibelixProcs.StringToInt(strArray[i]), Global.Db);
                    if (!set.EOF)
                    {
                        // Only the SammelID is changed, so the entry keeps its ID and moves rather
                        // than being copied.
                        set.SetLong("SammelID", neueSammelID);
                        set.Update();
                    }
                    set.Close();
                }
            }
            // Both headers are recomputed because their stored Anzahl and Betrag no longer match
            // their entries.
            UpdateSammelDetails(SammelID);
            UpdateSammelDetails(neueSammelID);
            return neueSammelID;
        }

        /// <summary>
        /// Maps 1-based positions, separated by colons in EinzelNr, to entry IDs of the bulk order
        /// taken in ID order. Returns the IDs, each followed by a tab, and outputs how many matched
        /// and their summed amount. Example: "2:4" with entry IDs 10, 11, 12, 13 gives "11\t13\t",
        /// Anzahl 2. Positions past the last row match nothing.
        /// </summary>
        private static string GetErrorIDs(int SammelID, string EinzelNr, out int Anzahl, out double betrag)
        {
            int i;
            int position = 1;
            string einzelIDs = "";
            Anzahl = 0;
            betrag = 0.0;
            string[] strArray = EinzelNr.Split(new char[] { ':' });
            RecordSet set = new RecordSet("select * from SammelEinzel where SammelID = " + SammelID + " ORDER BY ID", Global.Db);
            if ((set.State() == 1) && !set.EOF)
            {
                set.MoveFirst();
                while (!set.EOF)
                {
                    for (i = 0; i < strArray.Length; i++)
                    {
                        if (position == MibelixProcs.StringToInt(strArray[i]))
                        {
                            einzelIDs = einzelIDs + set.GetLong("ID").ToString() + "\t";
                            Anzahl++;
                            betrag += MibelixProcs.BetragWert(set.GetValue("Betrag"));
                            // The break stops a position listed twice, such as "2:2", from
                            // counting the same row twice.
                            break;
                        }
                    }
                    position++;
                    set.MoveNext();
                }
            }
            set.Close();
            return einzelIDs;
        }

        /// <summary>
        /// Rewrites a header's Anzahl and Betrag from its current entries. If the header is
        /// missing, nothing is written.
        /// </summary>
        public static void UpdateSammelDetails(int ID)
        {
            RecordSet set = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID =" + ID.ToString(), Global.Db);
            if ((set.State() == 1) && !set.EOF)
            {
                set.MoveFirst();
                int anzahl;
                double sammelBetrag = GetSammelBetrag(ID, out anzahl);
                set.SetLong("Anzahl", anzahl);
                // The total is converted to a string and then formatted before it is stored in the
                // text column Betrag.
                set.SetValue("Betrag", MibelixProcs.FormatBetrag(MibelixProcs.Betrag2String(sammelBetrag)));
                set.Update();
            }
            set.Close();
            set = null;
        }

        /// <summary>
        /// Sums the parsed Betrag of every entry of bulk order ID and returns the entry count
        /// through Anzahl. With no entries, both are 0.
        /// </summary>
        public static double GetSammelBetrag(int ID, out int Anzahl)
        {
            double summe = 0.0;
            Anzahl = 0;
            RecordSet set = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID =" + ID, Global.Db);
            while (!set.EOF)
            {
                summe += MibelixProcs.BetragWert(set.GetValue("Betrag"));
                Anzahl++;
                set.MoveNext();
            }
            set.Close();
            set = null;
            return summe;
        }

        /// <summary>
        /// Inserts an Aufträge row that points at bulk order SammelID and carries its account,
        /// amount, Kennung and name. It gets the given Status and the current date and time. The
        /// new row ID is the highest existing ID plus one.
        /// </summary>
        public static void AuftragEinfügen(int SammelID, int Status)
        {
            RecordSet set = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID, Global.Db);
            set.MoveFirst();
            RecordSet set2 = new RecordSet("select * from Aufträge where ID = 0", Global.Db);
            set2.AddNew();
            set2.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
            set2.SetLong("Status", Status);
            set2.SetLong("KontoID", set.GetLong("KontoID"));
            set2.SetValue("Betrag", set.GetValue("Betrag"));
            set2.SetValue("Währung", set.GetValue("Währung"));
            set2.SetValue("Kennung", set.GetValue("Kennung"));
            set2.SetValue("Name", set.GetValue("Name"));
            // The order row's Turnus holds the entry count, the same field HbGVSammelauftrag later
            // reads as Anzahl from the header.
            set2.SetLong("Turnus", set.GetLong("Anzahl"));
            set2.SetLong("SammelID", set.GetLong("ID"));
            set2.SetValue("Datum", MibelixProcs.TodayHbci());
            set2.SetValue("Zeit", MibelixProcs.NowHbci());
            set2.Update();
            set2.Close();
            set.Close();
        }

        /// <summary>
        /// Copies the header's current Betrag and entry count back into the Aufträge row, for
        /// example after UpdateSammelDetails has changed them.
        /// </summary>
        public static void AuftragAktualisieren(RecordSet rsAuftr)
        {
            RecordSet set = new RecordSet("SELECT * FROM SammelAufträge WHERE id = " + rsAuftr.GetLong("SammelID"), Global.Db);
            if (!set.EOF)
            {
                set.MoveFirst();
                if (!rsAuftr.EOF)
                {
                    rsAuftr.SetValue("Betrag", set.GetValue("Betrag"));
                    rsAuftr.SetLong("Turnus", set.GetLong("Anzahl"));
                    rsAuftr.Update();
                }
            }
            set.Close();
        }

        /// <summary>
        /// Returns true for exactly HKCCM, HKCME, HKDME, HKBME and HKDMC, compared
        /// case-sensitively, and false for anything else.
        /// </summary>
        public static bool KennungIsSEPASammel(string Kennung)
        {
            if (((((!(Kennung == "HKCCM") && !(Kennung == "HKCME")) && (!(Kennung == "HKDME") && !(Kennung == "HKBME"))) && !(Kennung == "HKDMC"))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs for each Zahlungen row of bulk order SammelID. It sets the row's SammelID to 0,
        /// moves NextTermin forward for recurring rows, and sets FLAG_MP_OLD when a row has no
        /// Turnus or its next date passes Letztmals.
        /// </summary>
        public static void MultiPayNachSend(int SammelID)
        {
            Log.Add("MultiPayNachSend für SammelID " + SammelID);
            using (RecordSet set = new RecordSet("Select * from Zahlungen where SammelID = " + SammelID, Global.Db))
            {
                // The first row's Zuletzt date is the reference for every row. DateTime.Now is
                // only a default for when there are no rows.
                DateTime zuletzt = DateTime.Now;
                set.MoveFirst();
                if (!set.EOF)
                {
                    zuletzt = MibelixProcs.ConvHbci2Date(set.GetValue("Zuletzt"));
                }
                while (!set.EOF)
                {
                    set.SetLong("SammelID", 0);
                    if (set.GetLong("Turnus") != 0)
                    {
                        DateTime nextTermin = GetNextZahlungTermin(MibelixProcs.ConvHbci2Date(set.GetValue("NextTermin")), set.GetLong("Turnus"), zuletzt);
                        Log.Add("NextZahlungTermin: " + nextTermin.ToShortDateString() + " für " + MibelixProcs.Left(set.GetValue("VWZ"), 30));
                        // This far-future default means a row without Letztmals never passes its
                        // end date.
                        DateTime letztmals = new DateTime(2099, 1, 1);
                        if (!string.IsNullOrEmpty(set.GetValue("Letztmals")))
                        {
                            letztmals = MibelixProcs.ConvHbci2Date(set.GetValue("Letztmals"));
                        }
                        set.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(nextTermin));
                        // Example: if Letztmals is in March and the next date falls in April, the
                        // row is marked FLAG_MP_OLD, but its NextTermin is still updated.
                        if ((nextTermin > letztmals) && (letztmals > DateTime.MinValue))
                        {
                            set.SetLong("Flags", FLAG_MP_OLD);
                        }
                    }
                    else
                    {
                        set.SetLong("Flags", FLAG_MP_OLD);
                    }
                    set.MoveNext();
                }
                set.Update();
            }
        }

        /// <summary>
        /// Returns dAkt unchanged if it is already after dVon. Otherwise it steps forward until the
        /// date is after dVon. Turnus 1 to 12 adds that many months, 13 adds 28 days, 26 adds 14
        /// days and 52 adds 7 days. Example: dAkt on the 1st, Turnus 1, dVon on the 15th of the
        /// same month gives the 1st of the next month. For Turnus -1 or 0, the loop ends after one
        /// pass and the current time is returned.
        /// </summary>
        private static DateTime GetNextZahlungTermin(DateTime dAkt, int iTurnus, DateTime dVon)
        {
            bool weiter = true;
            DateTime termin = dAkt;
            if (termin > dVon)
            {
                return termin;
            }
            DateTime now = DateTime.Now;
            while (weiter)
            {
                switch (iTurnus)
                {
                    case -1:
                    case 0:
                        break;

                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                        termin = termin.AddMonths(iTurnus);
                        break;

                    case 13:
                        termin = termin.AddDays(28.0);
                        break;

                    case 26:
                        termin = termin.AddDays(14.0);
                        break;

                    case 52:
                        termin = termin.AddDays(7.0);
                        break;

                    default:
                        termin = dVon;
                        break;
                }
                if (iTurnus > 0)
                {
                    // A date still on or before dVon takes another step. The first date after it
                    // is stored in now, which is the value returned.
                    if (termin <= dVon)
                    {
                        weiter = true;
                        continue;
                    }
                    weiter = false;
                    now = termin;
                    continue;
                }
                weiter = false;
            }
            return now;
        }
    }
}
