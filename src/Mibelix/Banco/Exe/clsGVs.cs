/*
 * Builds the rows of the Aufträge table that queue online banking business transactions for the
 * accounts in User.Konten, with each transaction named by a segment code in the Kennung column.
 * Most Add methods either take a shared RecordSet and an AuftrID counter by ref, or open their own
 * single-row RecordSet. The shared form appends a row and advances the counter, so a whole batch
 * of accounts is saved by one Update from the caller. The single-row form takes the next ID from
 * clsDb.FindLastID and saves at once. Every new row passes through SetAuftrBaseData, and
 * HbGVErlaubt decides per account which codes may be queued. After a batch, CheckNeueAuftraege
 * deletes or questions duplicates, and HbAuftragNeu lets the user send or review the queue, while
 * NeueAuftraegeOK promotes rows still in the NewOpen status.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Params;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe {
    public static class clsGVs {
        /// <summary>
        /// Compared with RecordSet.State(); a recordset is only searched or iterated when its state
        /// equals this value, and CheckNeueAuftraege treats any other state like an empty result.
        /// </summary>
        private const int adStateOpen = 1;

        /// <summary>
        /// Values of the Typ column of a Bestand record. LoescheOnlineBestand and
        /// CheckBestandAktuell pick the deletion or re-retrieval code by them, and type 1 only
        /// selects the message text "Der Dauerauftrag".
        /// </summary>
        private const int BestandTypeBereitsEingereichtDauerauftrag = 1;
        private const int BestandTypeTerminueberw = 4;
        private const int BestandTypeEcheLS = 5;
        private const int BestandTypeFreiDauerauftrag = 6;
        public const string mcCodeHKAUB = "HKAUB";
        public const string mcCodeHKAUP = "HKAUP";
        public const string mcCodeHKBME = "HKBME";
        public const string mcCodeHKCCM = "HKCCM";
        public const string mcCodeHKCCS = "HKCCS";
        public const string mcCodeHKCME = "HKCME";
        public const string mcCodeHKCUM = "HKCUM";
        public const string mcCodeHKDMC = "HKDMC";
        public const string mcCodeHKDME = "HKDME";
        public const string mcCodeHKDSE = "HKDSE";
        public const string mcCodeHKSUB = "HKSUB";

        /// <summary>
        /// Queues retrieval orders for every online account the user may retrieve, optionally
        /// limited to one account group (-1 means all groups), then checks for duplicates and
        /// either shows the new-order dialog or sends at once. Every account shares one pair of
        /// recordsets and one ID counter, so all rows are written by a single Update after the
        /// loop.
        /// </summary>
        public static void AlleAktualisieren(bool bAsk = true, int gruppe = -1) {
            try {
                bool AtLeastOneOnline = false;
                bool bCheck = false;
                MibelixProgress progress = null;
                RecordSet rsKonten, rsAuftr;
                bool bWasSent = false;
                int Progcnt = 0;

                // The whole run is skipped when HasRightOne denies the retrieval right;
                // per-account rights are checked again inside the loop.
                if (MibelixOption.Rechte.HasRightOne(MibelixOption.mibelixRights.Abruf, true)) {
                    // rsKonten holds all account rows so that AktualisiereKonto can Find each
                    // account's retrieval mask and statement settings. rsAuftr selects ID = 0 and
                    // is opened only to append the new order rows of this run.
                    rsKonten = new RecordSet("SELECT * FROM Konten", User.Db);
                    rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    // Next free order ID. Each Add method that appends a row increments it by ref,
                    // so the rows of different accounts get consecutive, distinct IDs within this
                    // batch.
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    //Progressbar nur wenn mehr als 10 Konten vorhanden sind
                    if (User.Konten.Items.Count > 10) {
                        // Progress is only shown for more than 10 accounts, and every later use
                        // checks progress for null.
                        progress = new MibelixProgress();
                        progress.Show("Erzeuge Abruf-Aufträge", "", true);
                    }

                    foreach (KontoDaten konto in User.Konten.Items) {
                        // bCheck holds the per-account retrieval right and is recomputed for every
                        // account, so a denial never carries over to the next one.
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Abruf, konto.KontoID))
                            bCheck = true;
                        else
                            bCheck = false;

                        // An account is processed only if the right is granted, it is an online
                        // account, and either no group filter is set or its Gruppe matches.
                        if ((bCheck) & (konto.IsOnlineKonto) & ((gruppe == -1) || (konto.Gruppe == gruppe))) {
                            AtLeastOneOnline = true;

                            if (progress != null) {
                                Progcnt = Progcnt + 1;
                                // Integer percentage of processed accounts, for example the 5th
                                // qualifying account of 20 gives 100 * 5 / 20 = 25.
                                progress.Progress = 100 * Progcnt / User.Konten.Count;
                                progress.Text = konto.KontoName;
                            }
                            // bShowWarning is false, so an account whose retrieval mask is zero
                            // produces no message and simply adds no orders.
                            AktualisiereKonto(rsKonten, rsAuftr, konto.KontoID, ref AuftrID, false);
                        }
                    }
                    rsKonten.Close();
                    rsKonten = null;
                    // Saves every row appended during the loop in one step; the recordsets are
                    // closed and released only afterwards.
                    rsAuftr.Update();
                    rsAuftr.Close();
                    rsAuftr = null;
                    if (progress != null) {
                        progress.Close();
                        progress = null;
                    }
                    // With no qualifying account nothing was queued, so the duplicate check and
                    // the send step are skipped entirely.
                    if (AtLeastOneOnline) {
                        // Runs before the dialog so that duplicate orders are removed or confirmed
                        // first; its return value is not used here.
                        CheckNeueAuftraege();
                        // With bAsk the user gets the new-order dialog; without it the queue is
                        // sent immediately, and on failure the user is told that the unsent orders
                        // stay in the order list.
                        if (bAsk) {
                            // HbAuftragNeu returns true only when the user chose to go to the
                            // order list, which refreshes that page itself. The current page is
                            // refreshed here only when neither that happened nor a send took
                            // place.
                            if (!HbAuftragNeu(true, out bWasSent)) {
                                if (!bWasSent)
                                    Global.CurrentPage.Aktualisiere();
                            }
                        }
                        else if (!clsSend.HbDoSend(true, false, false))
                            MessageBox.Show("Die Aufträge, die nicht gesendet werden konnten befinden sich in der Auftragsliste.", Global.ProgrammName);
                    }
                }
            } catch (Exception x) {
                // Any exception from the database or the progress window ends the run with a
                // message box; rows appended but not yet updated are not saved.
                MessageBox.Show(x.Message, "AlleAktualisieren");

            }
        }

        /// <summary>
        /// Queues the retrieval orders for a single account with the same steps as
        /// AlleAktualisieren, but with its own recordsets and counter, and returns whether
        /// AktualisiereKonto found and accepted the account.
        /// </summary>
        public static bool AktualisiereKontoById(int KontoID, bool bShowWarning) {
            RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", User.Db);
            RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
            int AuftrID = clsDb.FindLastID("Aufträge") + 1;
            // bShowWarning is passed through, so a missing right or an empty retrieval mask can be
            // reported to the user here.
            bool ret = AktualisiereKonto(rsKonten, rsAuftr, KontoID, ref AuftrID, bShowWarning);
            // Update must come before Close, otherwise the rows appended by AktualisiereKonto are
            // not stored.
            rsAuftr.Update();
            rsKonten.Close();
            rsAuftr.Close();
            //Aufträge in die Anzeige generieren
            if (ret) {
                // The dialog only follows when CheckNeueAuftraege returns true, that is when there
                // were no duplicates or the user chose to keep them; if the user declined, the
                // duplicates were deleted and no dialog is shown.
                if (CheckNeueAuftraege()) {
                    HbAuftragNeu(true);
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends the retrieval orders configured for one account to rsAuftr, based on the bit
        /// mask in the account's Abruf column. Returns true once the account row was found and
        /// passed the checks, even if no bit was set and no order was added. rsKonten must be open,
        /// because its current row also supplies the statement settings.
        /// </summary>
        public static bool AktualisiereKonto(RecordSet rsKonten, RecordSet rsAuftr, int KontoID, ref int AuftrID,
                                    bool bShowWarning) {
            int ia;
            string d;
            // st stays empty and is passed both to the start-date lookup and as the time stamp
            // stored in the order's Memo.
            string st = "";
            //ab Datum entfällt,  immer das letzte Datum von Umsätzen

            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Abruf, KontoID, bShowWarning)) {
                // A closed rsKonten makes the method return false without any message.
                if (rsKonten.State() == adStateOpen) {
                    // Find moves the current row to the account, and every later rsKonten read,
                    // such as AuszugDatum, refers to that row.
                    rsKonten.Find("ID", KontoID.ToString());
                    if (!rsKonten.EOF) {
                        // ia is a bit mask of kontoAbrufMask values; each set bit queues one kind
                        // of order below.
                        ia = rsKonten.GetLong("Abruf");
                        // A zero mask only stops the method when warnings are wanted. Without
                        // warnings it falls through, queues nothing and still returns true.
                        if (ia==0 & bShowWarning) {
                            MibelixOption.MsgBox("Für dieses Konto sind in der Kontenverwaltung keine Abruf-Aufträge definiert.");
                            return false;
                        }
    
                        // An account present in the Konten table but missing from User.Konten
                        // counts as inactive and is refused with a message.
                        KontoDaten kontodat = User.Konten.ItemByID(KontoID);
                        if (kontodat == null) {
                            MessageBox.Show("Konto inaktiv: " + KontoID, "AktualisiereKonto");
                            return false;
                        }
                        // Card accounts only get DKBUM orders, one per set bit, and only if the
                        // cardAbfr function is allowed. For example, with both the Umsatz and the
                        // DKBUMMonat bits set, two orders are queued, with Turnus 1 and 2.
                        if (kontodat.KontoTyp == mibelixKontoTyp.AbbuchungsCard) {
                            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.cardAbfr, true)) {
                                if ((ia & (int)clsDb.kontoAbrufMask.Umsatz) > 0)
                                    AddDKBUMWithRS(rsAuftr, KontoID, 1, ref AuftrID);
                                if ((ia & (int)clsDb.kontoAbrufMask.DKBUMMonat) > 0)
                                    AddDKBUMWithRS(rsAuftr, KontoID, 2, ref AuftrID);
                                if ((ia & (int)clsDb.kontoAbrufMask.DKBUMQuartal) > 0)
                                    AddDKBUMWithRS(rsAuftr, KontoID, 4, ref AuftrID);
                            }
                        }
                        else {
                            // For this account type nothing is queued unless the creditAbfr
                            // function is allowed, and the method returns false.
                            if (kontodat.KontoTyp == mibelixKontoTyp.PayPal) {
                                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.creditAbfr, true)) {
                                    return false;
                                }
                            }
                            // A turnover query starts at the date returned by
                            // GetUmsAbfrageAbDatum; the end date stays empty.
                            if ((ia & (int)clsDb.kontoAbrufMask.Umsatz) > 0) {
                                d = MibelixProcs.GetUmsAbfrageAbDatum(KontoID, st, User.Db,User.IsSqlServer);
                                AddKontoumsaetzeOptional(rsAuftr, KontoID, ref AuftrID, false, false, d, "", st);
                            }
                            // Each Optional helper checks itself whether the bank offers its
                            // segment for this account and otherwise adds nothing, so a set bit
                            // does not guarantee an order.
                            if ((ia & (int)clsDb.kontoAbrufMask.Saldo) > 0)
                                AddSaldenabfrageOptional(rsAuftr, KontoID, ref AuftrID);
                            if ((ia & (int)clsDb.kontoAbrufMask.DAUSO) > 0)
                                AddDAHolenOptional(rsAuftr, KontoID, ref AuftrID);
                            if ((ia & (int)clsDb.kontoAbrufMask.TANTU) > 0)
                                AddTUHolenOptional(rsAuftr, KontoID, ref AuftrID);
                            if ((ia & (int)clsDb.kontoAbrufMask.Wertpapiere) > 0)
                                AddDepotabfrageOptional(rsAuftr, KontoID, ref AuftrID);
                            // The last statement date, the interval in days and the next due date
                            // come from the current rsKonten row and decide in
                            // AddAuszugHolenOptional whether a statement retrieval is due.
                            if ((ia & (int)clsDb.kontoAbrufMask.Kontoauszug) > 0) {
                                d = "";
                                d = rsKonten.GetValue("AuszugDatum");
                                string strAusNext = rsKonten.GetValue("AuszugNext");
                                AddAuszugHolenOptional(rsAuftr, KontoID, ref AuftrID, d, rsKonten.GetLong("AuszugTurnus"), strAusNext);
                            }
                        }
                        return true;
                    }
                }
            }
            // Reached when the right is missing, rsKonten is not open or the account ID is not in
            // it.
            return false;
        }
       
        /// <summary>
        /// Queues a balance query plus either a depot query, for depot accounts, or turnover,
        /// standing-order and scheduled-transfer retrievals for all other accounts. Each step
        /// appends to rsAuftr only when the bank allows its segment.
        /// </summary>
        public static void KontoAbfrage(RecordSet rsAuftr, int KontoID, ref int AuftrID) {
            AddSaldenabfrageOptional(rsAuftr, KontoID, ref AuftrID);
            if (User.Konten.ItemByID(KontoID).KontoTyp == mibelixKontoTyp.Depot) {
                if (HbGVErlaubt("HKWPD", false, KontoID)) {
                    AddDepotAbfrageRS(rsAuftr, KontoID, ref AuftrID);
                }

            }
            else {
                AddKontoumsaetzeOptional(rsAuftr, KontoID, ref AuftrID, false, false, "", "", "");
                AddDAHolenOptional(rsAuftr, KontoID, ref AuftrID);
                AddTUHolenOptional(rsAuftr, KontoID, ref AuftrID);
            }
        }

        /// <summary>
        /// Fills the columns every order needs: the segment code, Typ 0 (online), the account,
        /// Status 5 (not yet sent) and the current date and time in HBCI format. It writes to the
        /// current row, so in Edit mode it also resets an existing order to unsent.
        /// </summary>
        public static void SetAuftrBaseData(RecordSet rs, string Kennung, int KontoID) {
            rs.SetValue("Kennung", Kennung);
            rs.SetLong("Typ", 0); //Online
            rs.SetLong("KontoID", KontoID);
            rs.SetLong("Status", 5); //noch nicht gesendet
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
        }

        /// <summary>
        /// Appends a balance query (HKSAL). With Edit the current row of rs is overwritten instead,
        /// and AuftrID is left unchanged.
        /// </summary>
        public static void AddGV_HKSAL(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false) {
            try {
                // Only a new row takes an ID; the ref counter moves on, so the next order in the
                // same batch gets the following number.
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID= AuftrID + 1;
                }
                SetAuftrBaseData(rs, "HKSAL", KontoID);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "AddSaldenabfrage");
            }
        }
        /// <summary>
        /// Same pattern as AddGV_HKSAL but with the DKKKS code, which serves as the fallback
        /// balance query.
        /// </summary>
        public static void AddGV_DKKKS(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false) {
            try {
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "DKKKS", KontoID);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DKKKS");
            }
        }

        /// <summary>
        /// Prefers HKSAL and falls back to DKKKS. If the bank offers neither for this account, no
        /// row is added and the counter stays the same.
        /// </summary>
        public static void AddSaldenabfrageOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Edit = false) {
            if (HbGVErlaubt("HKSAL", false, KontoID))
                AddGV_HKSAL(rsAuftr, KontoID, ref AuftrID, Edit);
            else if (HbGVErlaubt("DKKKS", false, KontoID))
                AddGV_DKKKS(rsAuftr, KontoID, ref AuftrID, Edit);
        }

        /// <summary>
        /// Appends a depot query only when HKWPD is allowed for the account.
        /// </summary>
        public static void AddDepotabfrageOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID) {
            if (HbGVErlaubt("HKWPD", false, KontoID)) {
                AddDepotAbfrageRS(rsAuftr, KontoID, ref AuftrID);
            }
        }
        /// <summary>
        /// Standalone form of the depot query that opens its own recordset, takes the next ID from
        /// the table and saves immediately.
        /// </summary>
        public static void AddDepotAbfrage(int KontoID, bool Edit = false) {
            try {
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                if (!Edit) {
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                }
                SetAuftrBaseData(rs, "HKWPD", KontoID);
                rs.Update();
                rs.Close();
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DKKKS");
            }
        }
        /// <summary>
        /// Batch form of the depot query, which appends to the caller's recordset and leaves saving
        /// to the caller.
        /// </summary>
        public static void AddDepotAbfrageRS(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false) {
            try {
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }

                SetAuftrBaseData(rs, "HKWPD", KontoID);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DKKKS");
            }
        }

        /// <summary>
        /// Standing-order retrieval (HKCDB); AddGV_HKCDB checks the permission and the IBAN/BIC
        /// again.
        /// </summary>
        public static void AddDAHolenOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Edit = false) {
            if (HbGVErlaubt("HKCDB", false, KontoID))
                AddGV_HKCDB(rsAuftr, KontoID, ref AuftrID, Edit);
        }
        /// <summary>
        /// Copies payee, amount, currency, purpose, validity dates and the bank's AuftragsID from a
        /// Bestand record into a new deletion order, and links the order back through BestandID.
        /// With Dauerauftrag it also carries the interval data.
        /// </summary>
        private static void SetAuftrFromBestand(RecordSet rs, RecordSet rsBestand, bool Dauerauftrag) {
            rs.SetValue("EmpfKonto", rsBestand.GetValue("EmpfKonto"));
            rs.SetValue("EmpfBLZ", rsBestand.GetValue("EmpfBLZ"));
            rs.SetValue("Name", rsBestand.GetValue("Name"));
            rs.SetValue("Betrag", rsBestand.GetValue("Betrag"));
            rs.SetValue("Währung", rsBestand.GetValue("Währung"));
            rs.SetLong("BestandID", rsBestand.GetLong("ID"));
            rs.SetValue("Vwz", rsBestand.GetValue("Vwz"));
            // The first execution date of the Bestand record becomes the order's start date.
            rs.SetValue("DatumVon", rsBestand.GetValue("Erstmals"));
            if (Dauerauftrag) {
                //Sonderfall: Leider bei DKB fehlt AusfTag in der BestListAntwort
                //Daher den AusfTag aufgrund des ersten Datums setzen
                string x = rsBestand.GetValue("Erstmals");
                string s = rsBestand.GetValue("ZeitEinheit");
                if (s == "M") {
                    // For monthly standing orders, characters 6 and 7 of the HBCI date (YYYYMMDD)
                    // are the day of the month, so a day part of "15" gives AusfTag 15. A shorter
                    // date string throws, and the caller's catch reports it.
                    int n = MibelixProcs.StringToInt(x.Substring(6, 2));
                    rs.SetLong("AusfTag", n);

                }
                else if (s == "W") {
                    // For weekly standing orders, AusfTag is the HBCI weekday number of the first
                    // execution date. Any other ZeitEinheit leaves AusfTag unset.
                    DateTime DatumX = MibelixProcs.ConvHbci2Date(x);
                    rs.SetLong("AusfTag", MibelixProcs.HbciDayOfWeek(DatumX));
                }
                rs.SetValue("ZeitEinheit", rsBestand.GetValue("ZeitEinheit"));
                rs.SetLong("Turnus", rsBestand.GetLong("Turnus"));
            }
            rs.SetValue("DatumBis", rsBestand.GetValue("Letztmals"));
            rs.SetValue("AuftragsID", rsBestand.GetValue("AuftragsID"));
        }

        /// <summary>
        /// Appends a turnover query. The code is HKKAN when Neu is set and HKKAZ otherwise, with
        /// the date range and a time stamp stored in the order.
        /// </summary>
        public static void AddGV_HKKAZ(RecordSet rs, int KontoID, ref int AuftrID, bool Neu = false, bool Edit = false, string DatumVon = "", string DatumBis = "",
                                     string TimeStamp = "") {
            try {
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID = AuftrID + 1;
                }
                if (Neu)
                    SetAuftrBaseData(rs, "HKKAN", KontoID);
                else
                    SetAuftrBaseData(rs, "HKKAZ", KontoID);
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
                // The Memo column carries the time stamp for this query type.
                rs.SetValue("Memo", TimeStamp);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add Umsatzabfrage");
            }
        }

        /// <summary>
        /// Appends a turnover query with the HKCAZ code and the given date range.
        /// </summary>
        public static void AddGV_HKCAZ(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false, string DatumVon = "", string DatumBis = "",
                                     string TimeStamp = "") {
            try {
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID= AuftrID + 1;
                }
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
                SetAuftrBaseData(rs, "HKCAZ", KontoID);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add CAZ");
            }
        }
        /// <summary>
        /// Appends the DKKKU turnover query, which takes a date range but no time stamp.
        /// </summary>
        public static void AddGV_DKKKU(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false, string DatumVon = "", string DatumBis = "") {
            try {
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "DKKKU", KontoID);
                rs.SetValue("DatumVon", DatumVon);
                rs.SetValue("DatumBis", DatumBis);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add KKU");
            }
        }

        /// <summary>
        /// Chooses which turnover query to queue for the account. When the CAZ_statt_KAZ bit in the
        /// bank flags is clear and HKCAZ is allowed, HKCAZ is used. Otherwise the order of
        /// preference is HKKAZ, DKKKU and then HKCAZ, and if none is allowed nothing is added.
        /// </summary>
        public static void AddKontoumsaetzeOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Neu = false, bool Edit = false,
                                              string DatumVon = "", string DatumBis = "", string TimeStamp = "") {
            KontoDaten k;
            k = User.Konten.ItemByID(KontoID);
            // An account unknown to User.Konten gets no turnover query and no message.
            if (k == null) {
                return;
            }

            if ((k.BankFlags & (int)ParamBanken.ParamFlags.CAZ_statt_KAZ) == 0) {
                if (HbGVErlaubt("HKCAZ", false, KontoID)) {
                    AddGV_HKCAZ(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis, TimeStamp);
                    return;
                }
            }
            if (HbGVErlaubt("HKKAZ", false, KontoID))
                AddGV_HKKAZ(rsAuftr, KontoID, ref AuftrID, Neu, Edit, DatumVon, DatumBis, TimeStamp);
            else if (HbGVErlaubt("DKKKU", false, KontoID))
                AddGV_DKKKU(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis);
            else if (HbGVErlaubt("HKCAZ", false, KontoID))
                AddGV_HKCAZ(rsAuftr, KontoID, ref AuftrID, Edit, DatumVon, DatumBis, TimeStamp);
        }

        /// <summary>
        /// Standalone form of the DKBUM order with its own recordset, saved at once; art is stored
        /// in Turnus (1, 2 or 4) and the date range is cleared.
        /// </summary>
        public static void AddDKBUM(int KontoID, int art, bool Edit = false) {
            try {
                if (HbGVErlaubt("DKBUM", false, KontoID)) {
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    if (!Edit) {
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rs.AddNew();
                        rs.SetLong("ID", AuftrID);
                    }
                    SetAuftrBaseData(rs, "DKBUM", KontoID);
                    rs.SetLong("Turnus", art); //1=normal 2=Monats-AUS  4=Quartals-AUS
                    rs.SetValue("DatumVon", "");
                    rs.SetValue("DatumBis", "");
                    rs.Update();
                    rs.Close();
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DKBUM");
            }
        }
        /// <summary>
        /// Batch form of the DKBUM order. It appends to the caller's recordset only when DKBUM is
        /// allowed and leaves saving to the caller; unlike most Add methods, it has no try/catch.
        /// </summary>
        public static void AddDKBUMWithRS(RecordSet rs, int KontoID, int art, ref int AuftrID, bool Edit = false) {
            if (HbGVErlaubt("DKBUM", false, KontoID)) {
                if (!Edit) {
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    AuftrID++;
                }
                SetAuftrBaseData(rs, "DKBUM", KontoID);
                rs.SetLong("Turnus", art); //1=normal 2=Monats-AUS  4=Quartals-AUS
                rs.SetValue("DatumVon", "");
                rs.SetValue("DatumBis", "");
            }
        }

        /// <summary>
        /// Queues an HKKAU order for the account in its own recordset and saves it immediately,
        /// with no permission check.
        /// </summary>
        public static void AddGV_HKKAU(int KontoID) {
            try {
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rs.AddNew();
                rs.SetLong("ID", AuftrID);
                SetAuftrBaseData(rs, "HKKAU", KontoID);
                rs.Update();
                rs.Close();
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add KKU");
            }
        }

        /// <summary>
        /// Queues a statement retrieval when the bank allows HKEKA or HKEKP and the account's
        /// schedule says it is due. With a positive AuszTurnus, "due" means at least that many days
        /// since AuszDatum. Otherwise the next due date in AuszugNext decides.
        /// </summary>
        private static void AddAuszugHolenOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, string AuszDatum, long AuszTurnus, string AuszugNext) {
            try {
                bool bEKP = false;
                // bOK tells whether HKEKA is allowed. HKEKP is used instead when it is the only
                // statement segment offered, or when both are offered and the KontoauszugEKP flag
                // is set.
                bool bOK = HbGVErlaubt("HKEKA", false, KontoID);

                Log.Add("AddAuszugHolenOptional: AuszTurnus = " + AuszTurnus + " AuszDatum = " + AuszDatum);

                if (HbGVErlaubt("HKEKP", false, KontoID)) {
                    if (!bOK) {
                        bEKP = true;
                        Log.Add("AddAuszugHolenOptional: Nur noch EKP erlaubt");
                    }
                    else {
                        bEKP = MibelixOption.GetFlag(MibelixOption.mibelixFlags.KontoauszugEKP);
                        Log.Add("AddAuszugHolenOptional: Flag EKP = " + bEKP.ToString());
                    }
                }

                if (bEKP | bOK) {
                    Log.Add("AddAuszugHolenOptional: Allowed");
                    // A positive interval means retrieval by elapsed days since the last statement
                    // date.
                    if (AuszTurnus > 0) {
                        // With no previous date the retrieval is queued at once, and the account's
                        // statement date is recorded through SetAuszugAbrufDatum so that the next
                        // interval counts from now.
                        if (string.IsNullOrEmpty(AuszDatum)) {
                            AddGV_AuszugAbruf(rsAuftr, KontoID, ref AuftrID, 0, "", 0, bEKP);
                            clsDb.SetAuszugAbrufDatum(KontoID);
                        }
                        else {
                            DateTime d = MibelixProcs.ConvHbci2Date(AuszDatum);
                            // Whole days since the last retrieval are compared with the interval;
                            // for example, with an interval of 30, a retrieval 31 days ago gives
                            // 31 >= 30 and queues a new one, while 29 days ago queues nothing.
                            if ((DateTime.Today - d).Days >= AuszTurnus) {
                                Log.Add("AddAuszugHolenOptional: AddGV");
                                AddGV_AuszugAbruf(rsAuftr, KontoID, ref AuftrID, 0, "", 0, bEKP);
                                clsDb.SetAuszugAbrufDatum(KontoID);
                            }
                        }
                    }
                    else {
                        //Kein gültiges Datum für den nächsten Abruf? Dann gilt der heutige Tag.
                        DateTime Next = MibelixProcs.ConvHbci2Date(AuszugNext);
                        // A date before 2010 counts as not a valid next date, so the retrieval is
                        // due today. In this branch SetAuszugAbrufDatum is not called.
                        if (Next < new DateTime(2010,1,1))
                            Next = DateTime.Today;

                        if (AuszugNext == "")
                            AuszugNext = "99999999";
                        // Queues only when today has reached the next due date.
                        if (DateTime.Today >= Next)
                            AddGV_AuszugAbruf(rsAuftr, KontoID, ref AuftrID, 0, "", 0, bEKP);
                    }
                }
                else {
                    Log.Add("AddAuszugHolenOptional: NotAllowed");
                }

            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add AuszugHolen");
            }
        }

        /// <summary>
        /// Erzeugt einen neuen Kontoauszugsabruf
        /// </summary>
        /// <param name="rs">Auftragsrecord</param>
        /// <param name="KontoID">Kontoinformation</param>
        public static void AddGV_AuszugAbruf(RecordSet rs, int KontoID, ref int AuftrID,
                                      int AuszugsNummer, string Jahr, int ReqID, bool bEKP) {
            try {
                // Always appends a new row and advances the counter. It uses HKEKP when bEKP is
                // set, otherwise HKEKA if allowed, then HKEKP if allowed, and HKEKA when neither
                // is allowed.
                rs.AddNew();
                rs.SetLong("ID", AuftrID);
                AuftrID = AuftrID + 1;
                string GV = "HKEKA";

                if (bEKP)
                    GV = "HKEKP";
                else if (HbGVErlaubt("HKEKA", false, KontoID))
                    GV = "HKEKA";
                else if (HbGVErlaubt("HKEKP",false, KontoID))
                    GV = "HKEKP";

                SetAuftrBaseData(rs, GV, KontoID);
                // The statement number, year and request ID are stored in the AusfTag, AusfDatum
                // and BestandID columns, which this order type reuses.
                rs.SetLong("AusfTag", AuszugsNummer);
                rs.SetValue("AusfDatum", Jahr);
                rs.SetLong("BestandID", ReqID);
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add AuszugAbruf");
            }
        }

        /// <summary>
        /// Scheduled-transfer retrieval (HKCSB) is queued only when allowed; AddGV_HKCSB checks it
        /// again together with the IBAN/BIC.
        /// </summary>
        public static void AddTUHolenOptional(RecordSet rsAuftr, int KontoID, ref int AuftrID, bool Edit = false) {
            if (HbGVErlaubt("HKCSB", false, KontoID))
                AddGV_HKCSB(rsAuftr, KontoID, ref AuftrID, Edit);
        }

        /// <summary>
        /// Finds online orders that duplicate other online orders and deletes them or asks the
        /// user. Returns true when there is nothing to compare, or when the user keeps the
        /// duplicates. Returns false when the user declines or when an exception occurs.
        /// </summary>
        public static bool CheckNeueAuftraege(bool Löschen = false) {
            //Gleiche Aufträge löschen
            long ua;
            bool bOK;
            long count;
            string s;
            bool bResult = false;
            try {
                // Online orders that are still unsent (Typ 0, Status 5), which are the rows just
                // queued by the Add methods.
                RecordSet rsOnline = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + Convert.ToString(0) + " AND Status = " + Convert.ToString(5), User.Db);//ungesendet online
                // No unsent orders or a closed recordset means nothing to compare, which counts as
                // success.
                if (rsOnline.State() != adStateOpen || rsOnline.RecordCount == 0) {
                    rsOnline.Close();
                    return true;
                }

                // All online orders of every status, to which each unsent order is compared.
                RecordSet rsOffene = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + Convert.ToString(0), User.Db); ;
                if (rsOffene.State() != adStateOpen || rsOffene.RecordCount == 0) {
                    rsOffene.Close();
                    rsOnline.Close();
                    return true;
                }

                // Stays true unless the user rejects the duplicates below.
                bResult = true;
                count = 0;
                rsOnline.MoveFirst();
                while (!rsOnline.EOF) {
                    rsOffene.MoveFirst();
                    while (!rsOffene.EOF) {
                        // A row is never compared with itself, and rows in the NewOpen status are
                        // not treated as earlier orders.
                        if ((rsOnline.GetLong("ID") != rsOffene.GetLong("ID")) & rsOffene.GetLong("status") != (int)MibelixOption.mibelixStatus.NewOpen) {
                            // Two orders count as equal only if the account, the segment code, the
                            // execution day and all payee, amount, purpose, date, interval and
                            // mandate fields match; the first difference stops the comparison.
                            bOK = true;
                            if (rsOnline.GetLong("KontoID") != rsOffene.GetLong("KontoID"))
                                bOK = false;
                            if (bOK && rsOnline.GetLong("AusfTag") != rsOffene.GetLong("AusfTag"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("Kennung") != rsOffene.GetValue("Kennung"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("EmpfKonto") != rsOffene.GetValue("EmpfKonto"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("EmpfBLZ") != rsOffene.GetValue("EmpfBLZ"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("Betrag") != rsOffene.GetValue("Betrag"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("Name") != rsOffene.GetValue("Name"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("Vwz") != rsOffene.GetValue("Vwz"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("AusfDatum") != rsOffene.GetValue("AusfDatum"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("DatumVon") != rsOffene.GetValue("DatumVon"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("DatumBis") != rsOffene.GetValue("DatumBis"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("Zeiteinheit") != rsOffene.GetValue("Zeiteinheit"))
                                bOK = false;
                            if (bOK && rsOnline.GetValue("Mandatsref") != rsOffene.GetValue("Mandatsref"))
                                bOK = false;
                            if (bOK) {
                                // In the delete pass started after a No answer, every match found
                                // in the full set is deleted and counted.
                                if (Löschen) {
                                    rsOffene.Delete(true);
                                    count++;
                                }
                                else {
                                    // KKU,KAZ nur löschen wenn gesendet
                                    string Kennung = rsOffene.GetValue("Kennung");
                                    // A matching retrieval order that has not reached status OK is
                                    // deleted silently, because queuing the same retrieval twice
                                    // brings nothing. Every other match is counted as a duplicate
                                    // for the question.
                                    if (rsOffene.GetLong("status") != (int)MibelixOption.mibelixStatus.OK && IsAbrufAuftrag(Kennung))
                                        rsOffene.Delete(true);
                                    else
                                        count++;
                                }
                            }
                        }
                        rsOffene.MoveNext();
                    }
                    rsOnline.MoveNext();
                }

                // With no counted duplicates the user is not asked and true is returned.
                if (count > 0) {
                    //Nachfragen
                    if (!Löschen) {
                        if (count == 1)
                            s = "Dieser Auftrag existiert bereits. Soll er trotzdem nochmals hinzugefügt werden?";
                        else
                            s = Convert.ToString(count) + " dieser Aufträge existieren bereits. Sollen sie trotzdem nochmal hinzugefügt werden?";
                        // On No, the method calls itself with Löschen = true to delete the matches
                        // and returns false, so callers skip the new-order dialog.
                        if (MibelixOption.MsgBox(s, "Neue Aufträge", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
                            CheckNeueAuftraege(true);
                            bResult = false;
                        }
                    }
                }

                rsOffene.Close();
                rsOnline.Close();
                return bResult;
            } catch (Exception y) {
                MessageBox.Show(y.Message, "CheckNeueAufträge");
                return false;
            }
        }

        /// <summary>
        /// Decides whether segment code GV may be queued for an account, with KontoID 0 meaning the
        /// active account. An account not found in User.Konten is allowed without a check. EBICS
        /// accounts are decided by clsEbics, and PayPal-type accounts only accept HKKAZ and HKSAL.
        /// All other accounts use their own list through GVErlaubt. With bShow, a refusal is also
        /// shown to the user.
        /// </summary>
        public static bool HbGVErlaubt(string GV, bool bShow = true, int KontoID = 0) {
            if (KontoID == 0)
                KontoID = User.AktivKontoId;
            KontoDaten k;
            k = User.Konten.ItemByID(KontoID);
            if (k == null)
                return true;

            if (k.SecModus == HbSecModus.Ebics) {
                return clsEbics.EbicsGVErlaubt(GV, bShow, KontoID);
            }
            else {
                if (k.KontoTyp == mibelixKontoTyp.PayPal) {
                    switch (GV) {
                        case "HKKAZ":
                        case "HKSAL":
                            return true;
                        default:
                            if (bShow)
                                MibelixOption.MsgBox("Der Geschäftsvorfall \"" + SegmentText(GV) + "\" kann für das PayPal-Konto nicht durchgeführt werden.", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                    }
                }
                else {
                    if (k.GVErlaubt(GV)) {
                        return true;
                    }
                    else {
                        if (bShow) {
                            MibelixOption.MsgBox("Der Geschäftsvorfall \"" + SegmentText(GV) + "\" kann für das aktuell gewählte Konto nicht durchgeführt werden.", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Moves unsent online orders from NewOpen to NewAuftrag; with atStart, orders in TestError
        /// are moved as well.
        /// </summary>
        public static void NeueAuftraegeOK(bool atStart = false) {
            try {
                string condition;
                if (atStart) {
                    //Beim Start auch die fehlerhaften Testaufträge übernehmen
                    condition = "(Status = " + ((int)MibelixOption.mibelixStatus.NewOpen).ToString() + " OR Status = " + ((int)MibelixOption.mibelixStatus.TestError).ToString() + ")";
                }
                else {
                    condition = "Status = " + ((int)MibelixOption.mibelixStatus.NewOpen).ToString();
                }
                // Only online orders (Typ 0) are affected; the status filter is built from the
                // enum values.
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + Convert.ToString(0) + " AND " + condition, User.Db);
                if (rs.State() == adStateOpen) {
                    rs.MoveFirst();
                    while (!rs.EOF) {
                        // Each row's status is changed while iterating, and the single Update
                        // after the loop saves the changes.
                        rs.SetLong("Status", (int)MibelixOption.mibelixStatus.NewAuftrag);
                        rs.MoveNext();
                    }
                    rs.Update();
                    rs.Close();
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "HbNeueAuftraegeOK");
            }
        }

        /// <summary>
        /// Löscht eine abgelaufene Online-Terminüberweisung oder Echtzeit-Lastschrift lokal. Sonst wird
        /// ein neuer Löschauftrag generiert.
        /// </summary>
        public static bool LoescheOnlineBestand(RecordSet rsBestand) {
            // Returns true when the record was deleted locally or a deletion order was queued.
            // Returns false when the record is not current, the segment is not allowed, or the
            // type has no deletion order, such as type 1.
            int typ = rsBestand.GetLong("Typ");
            if (typ == BestandTypeTerminueberw || typ == BestandTypeEcheLS) {
                string strDate = rsBestand.GetValue("AusfDatum");
                // Only an 8-character HBCI date (YYYYMMDD) is checked; a missing or differently
                // formed date goes on to the deletion order.
                if (strDate.Length == 8) {
                    //YYYYMMDD
                    DateTime d = MibelixProcs.ConvHbci2Date(strDate);
                    // A scheduled transfer or instant debit whose execution date is today or
                    // earlier is removed from the local Bestand only, without any order to the
                    // bank.
                    if (d <= DateTime.Today) {
                        //Lokales löschen
                        rsBestand.Delete(true);
                        return true;
                    }
                }
            }

            //Lokales auf jeden Fall holen sodaß die Daten aktuell sind.

            if (CheckBestandAktuell(rsBestand)) {
                // CheckBestandAktuell must succeed first, so that a deletion order is only built
                // from a Bestand record the bank has confirmed. Each type then maps to its own
                // deletion segment, whose permission is checked with a message for the active
                // account.
                if (typ == BestandTypeTerminueberw) {
                    if (HbGVErlaubt("HKCSL", true)) {
                        AddGV_HKCSL(rsBestand);
                        return true;
                    }
                }
                else if (typ == BestandTypeFreiDauerauftrag) {
                    if (HbGVErlaubt("HKCDL", true)) {
                        AddGV_HKCDL(rsBestand);
                        return true;
                    }
                }
                else if (typ == BestandTypeEcheLS) {
                    if (HbGVErlaubt("HKDSL", true)) {
                        AddGV_HKDSL(rsBestand);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Queues a debit return (HKLSW) for a booked transaction. It copies the booking date,
        /// amount, currency, counterpart account and name, and stores Primanota in Memo.
        /// </summary>
        public static void AddGV_HKLSW(RecordSet rsUms) {
            try {
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rs.AddNew();
                rs.SetLong("ID", AuftrID);
                SetAuftrBaseData(rs, "HKLSW", rsUms.GetLong("KontoID"));
                rs.SetValue("AusfDatum", rsUms.GetValue("Buchungsdatum"));
                string b = rsUms.GetValue("Betrag");
                // The amount is stored without its sign, for example "-12,50" becomes "12,50".
                if (b.StartsWith("-"))
                    b = b.Substring(1);
                rs.SetValue("Betrag", b);
                rs.SetValue("Währung", rsUms.GetValue("Währung"));
                rs.SetValue("EmpfKonto", rsUms.GetValue("KontoNummer"));
                rs.SetValue("EmpfBLZ", rsUms.GetValue("BLZ_Konto"));
                rs.SetValue("Name", rsUms.GetValue("Name"));
                rs.SetValue("Memo", rsUms.GetValue("Primanota"));
                rs.Update();
                rs.Close();
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add LSW");
            }
        }
        /// <summary>
        /// Same as AddGV_HKLSW but for the HKDSW segment, with the same sign handling of the
        /// amount.
        /// </summary>
        public static void AddGV_HKDSW(RecordSet rsUms) {
            try {
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rs.AddNew();
                rs.SetLong("ID", AuftrID);
                SetAuftrBaseData(rs, "HKDSW", rsUms.GetLong("KontoID"));
                rs.SetValue("AusfDatum", rsUms.GetValue("Buchungsdatum"));
                string b = rsUms.GetValue("Betrag");
                if (b.StartsWith("-"))
                    b = b.Substring(1);
                rs.SetValue("Betrag", b);
                rs.SetValue("Währung", rsUms.GetValue("Währung"));
                rs.SetValue("EmpfKonto", rsUms.GetValue("KontoNummer"));
                rs.SetValue("EmpfBLZ", rsUms.GetValue("BLZ_Konto"));
                rs.SetValue("Name", rsUms.GetValue("Name"));
                rs.SetValue("Memo", rsUms.GetValue("Primanota"));
                rs.Update();
                rs.Close();
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DSW");
            }
        }

        /// <summary>
        /// A Bestand record is current only if its status is NewAuftrag and it carries the bank's
        /// AuftragsID. Otherwise the user can have it fetched again, which queues and sends a
        /// retrieval order. Only a current record, or one of the exempt types, returns true.
        /// </summary>
        public static bool CheckBestandAktuell(RecordSet rsBestand) {
            //Wenn bereits ein Auftrag vorliegt, der noch nicht von der Bank bearbeitet wurde, kann man den Bestand nicht ändern oder löschen.
            string AuftrID = rsBestand.GetValue("AuftragsID");
            int typ = rsBestand.GetLong("Typ");
            // These Typ values skip the check and always count as current.
            if (typ == 8 || typ == 16 || typ == 17 || typ == 12 || typ == 14)
                return true;
            // The message wording depends on the record type, with both standing-order types
            // sharing one text.
            if (rsBestand.GetLong("status") != (int)MibelixOption.mibelixStatus.NewAuftrag || AuftrID.Length == 0) {
                string bestandstext;
                if (typ == BestandTypeFreiDauerauftrag || typ == BestandTypeBereitsEingereichtDauerauftrag)
                    bestandstext = "Der Dauerauftrag";
                else if (typ == BestandTypeEcheLS)
                    bestandstext = "Die Lastschrift";
                else
                    bestandstext = "Die Terminüberweisung";
                if (MibelixOption.MsgBox(bestandstext + " ist nicht aktuell und kann deshalb nicht geändert oder gelöscht werden.\n" +
                  "Möchten Sie nun den Bestand neu abrufen?", "Bestand nicht aktuell", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    // The retrieval order is built in its own recordset with the next ID, and is
                    // then saved and sent at once.
                    RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    int AuftrID2 = clsDb.FindLastID("Aufträge") + 1;
                    int KontoID = rsBestand.GetLong("KontoID");
                    if (typ == BestandTypeTerminueberw)
                        AddGV_HKCSB(rsAuftr, KontoID, ref AuftrID2);
                    else if (typ == BestandTypeFreiDauerauftrag)
                        AddGV_HKCDB(rsAuftr, KontoID, ref AuftrID2);
                    else if (typ == BestandTypeEcheLS)
                        AddGV_HKDBS(rsAuftr, KontoID, ref AuftrID2, false);
                    else
                        MibelixOption.MsgBox("Typ nicht unterstützt = " + typ.ToString());
                    rsAuftr.Update();
                    rsAuftr.Close();
                    // Even when the refetch is sent, false is returned, because the record at hand
                    // is still the old one.
                    if (!clsSend.HbDoSend(true, false, false)) MibelixOption.MsgBox("Die Aufträge, die nicht gesendet werden konnten befinden sich in der Auftragsliste.", Global.ProgrammName, MessageBoxButton.OK, MessageBoxImage.Information);//Senden? später, wenn Auftrag fertig ist
                }
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Promotes new orders, initialises sending and then runs the HKDSB request directly
        /// through clsHbciAdmin for the bank of the active account; each step is written to the
        /// log.
        /// </summary>
        public static void DoGV_HKDSB() {
            NeueAuftraegeOK();
            Log.Add("Lastschrift-Widerspruch: SendInit");
            if (clsSend.SendInit()) {
                Log.Add("Lastschrift-Widerspruch: HbciAdmin HKDSB");
                if (clsHbciAdmin.HbciAdmin("HKDSB", User.AktivKonto.BankID, false)) {
                }
            }
        }
        /// <summary>
        /// Queues an HKCMB order in its own recordset and saves it at once, with no permission
        /// check.
        /// </summary>
        public static void AddGV_HKCMB(int KontoID, bool Edit = false) {
            try {
                RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                if (!Edit) {
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                }
                SetAuftrBaseData(rs, "HKCMB", KontoID);
                rs.Update();
                rs.Close();
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DSW");
            }
        }
        /// <summary>
        /// Appends a scheduled-transfer retrieval (HKCSB) only if CheckAndGetIbanBic succeeds for
        /// the account and the segment is allowed; otherwise no row is added and the counter stays
        /// the same.
        /// </summary>
        public static void AddGV_HKCSB(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false) {
            try {
                if (clsSepa.CheckAndGetIbanBic(KontoID, true)) {
                    if (HbGVErlaubt("HKCSB", false, KontoID)) {
                        if (!Edit) {
                            rs.AddNew();
                            rs.SetLong("ID", AuftrID);
                            AuftrID++;
                        }
                        SetAuftrBaseData(rs, "HKCSB", KontoID);
                    }
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add CSB");
            }

        }
        /// <summary>
        /// Queues an HKBAZ order for the active account, saved at once. It is queued when either
        /// HKBAZ or DKBAZ is allowed, but the stored code is always HKBAZ.
        /// </summary>
        public static void AddGV_HKBAZ() {
            try {
                int KontoID = User.AktivKontoId;
                if (clsSepa.CheckAndGetIbanBic(KontoID, true)) {
                    if (HbGVErlaubt("HKBAZ", false, KontoID) || HbGVErlaubt("DKBAZ", false, KontoID)) {
                        RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                        rs.AddNew();
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rs.SetLong("ID", AuftrID);
                        SetAuftrBaseData(rs, "HKBAZ", KontoID);
                        rs.Update();
                        rs.Close();
                    }
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add HKBAZ");
            }
        }
        /// <summary>
        /// Appends a standing-order retrieval (HKCDB) under the same IBAN/BIC and permission
        /// conditions as AddGV_HKCSB.
        /// </summary>
        public static void AddGV_HKCDB(RecordSet rs, int KontoID, ref int AuftrID, bool Edit = false) {
            try {
                if (clsSepa.CheckAndGetIbanBic(KontoID, true)) {
                    if (HbGVErlaubt("HKCDB", false, KontoID)) {
                        if (!Edit) {
                            rs.AddNew();
                            rs.SetLong("ID", AuftrID);
                            AuftrID++;
                        }
                        SetAuftrBaseData(rs, "HKCDB", KontoID);
                    }
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add CDB");
            }

        }
        /// <summary>
        /// Queues a deletion order for a scheduled transfer, filled from the Bestand record, in its
        /// own recordset and saved at once. Returns true on success.
        /// </summary>
        public static bool AddGV_HKCSL(RecordSet rsBestand) {
            try {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKCSL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, false);
                rsAuftr.Update();
                rsAuftr.Close();
                return true;
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add CSL");
                return false;
            }
        }
        /// <summary>
        /// Queues a standing-order deletion (HKCDL) filled from the Bestand record, including the
        /// interval data and the derived execution day.
        /// </summary>
        public static bool AddGV_HKCDL(RecordSet rsBestand) {
            try {
                bool bResult = false;
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKCDL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, true);
                rsAuftr.Update();
                rsAuftr.Close();
                return bResult;
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DALoeschen");
                return false;
            }
        }
        /// <summary>
        /// Queues an instant-debit deletion order (HKDSL) filled from the Bestand record.
        /// </summary>
        public static bool AddGV_HKDSL(RecordSet rsBestand) {
            try {
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", AuftrID);
                SetAuftrBaseData(rsAuftr, "HKDSL", rsBestand.GetLong("KontoID"));
                SetAuftrFromBestand(rsAuftr, rsBestand, false);
                rsAuftr.Update();
                rsAuftr.Close();
                return true;
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DSL");
                return false;
            }
        }
        /// <summary>
        /// Appends an HKDBS retrieval only if the segment is allowed; Edit has no default here, so
        /// every caller must choose it.
        /// </summary>
        public static void AddGV_HKDBS(RecordSet rs, int KontoID, ref int AuftrID, bool Edit) {
            try {
                if (HbGVErlaubt("HKDBS", false, KontoID)) {
                    if (!Edit) {
                        rs.AddNew();
                        rs.SetLong("ID", AuftrID);
                        AuftrID= AuftrID + 1;
                    }
                    SetAuftrBaseData(rs, "HKDBS", KontoID);
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DBS");
            }
        }
        /// <summary>
        /// Queues an HKDMB order in its own recordset when the segment is allowed, and saves it at
        /// once.
        /// </summary>
        public static void AddGV_HKDMB(int KontoID) {
            try {
                if (HbGVErlaubt("HKDMB", false, KontoID)) {
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    SetAuftrBaseData(rs, "HKDMB", KontoID);
                    rs.Update();
                    rs.Close();
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add DMB");
            }
        }
        /// <summary>
        /// Queues an HKBMB order in its own recordset when the segment is allowed and saves it at
        /// once.
        /// </summary>
        public static void AddGV_HKBMB(int KontoID, bool Edit = false) {
            try {
                if (HbGVErlaubt("HKBMB", false, KontoID)) {
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                    rs.AddNew();
                    rs.SetLong("ID", AuftrID);
                    SetAuftrBaseData(rs, "HKBMB", KontoID);
                    rs.Update();
                    rs.Close();
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add HKBMB");
            }
        }
        /// <summary>
        /// Queues an HKZDF order for a stored payment file of the active account. It is allowed
        /// when HKZDF or DKZDF is offered, and it links the file through BestandID. Returns true
        /// only when the order was saved.
        /// </summary>
        public static bool AddGV_HKZDF(int ZahlID, string AusfDatum) {
            try {
                int KontoID = User.AktivKontoId;
                if (clsSepa.CheckAndGetIbanBic(KontoID, true)) {
                    if (HbGVErlaubt("HKZDF", false, KontoID) || HbGVErlaubt("DKZDF", false, KontoID)) {

                        // The payment file must exist; otherwise the user is told and nothing is
                        // queued.
                        RecordSet rsZahl = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ZahlID, User.Db);
                        if (rsZahl.EOF) {
                            MessageBox.Show("Zahlungsverkehrsdatei nicht gefunden: " + ZahlID, "AddGV_ZDF");
                            return false;
                        }

                        RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                        rsAuftr.AddNew();
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rsAuftr.SetLong("ID", AuftrID);
                        SetAuftrBaseData(rsAuftr, "HKZDF", KontoID);
                        rsAuftr.SetLong("BestandID", ZahlID);
                        rsAuftr.SetValue("AusfDatum", AusfDatum);
                        // Turnus holds the number of executions from the payment file's Anzahl,
                        // and Betrag its total amount.
                        rsAuftr.SetLong("Turnus", rsZahl.GetLong("Anzahl"));//Anzahl Ausführungen
                        rsAuftr.SetValue("Betrag", rsZahl.GetValue("Betrag"));
                        rsAuftr.Update();
                        rsAuftr.Close();
                        rsZahl.Close();
                        return true;
                    }
                    else //if not allowed, show message
                        HbGVErlaubt("HKZDF");
                }
                return false;
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add ZDF");
                return false;
            }
        }

        /// <summary>
        /// Counterpart of AddGV_HKZDF for the HKZDL segment, without an execution date and without
        /// a return value.
        /// </summary>
        public static void AddGV_HKZDL(int ZahlID) {
            try {
                int KontoID = User.AktivKontoId;
                if (clsSepa.CheckAndGetIbanBic(KontoID, true)) {
                    if (HbGVErlaubt("HKZDL", false, KontoID) || HbGVErlaubt("DKZDL", false, KontoID)) {

                        RecordSet rsZahl = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = " + ZahlID, User.Db);
                        if (rsZahl.EOF) {
                            MessageBox.Show("Zahlungsverkehrsdatei nicht gefunden: " + ZahlID, "AddGV_ZDF");
                            return;
                        }

                        RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                        rsAuftr.AddNew();
                        int AuftrID = clsDb.FindLastID("Aufträge") + 1;
                        rsAuftr.SetLong("ID", AuftrID);
                        SetAuftrBaseData(rsAuftr, "HKZDL", KontoID);
                        rsAuftr.SetLong("BestandID", ZahlID);
                        rsAuftr.SetLong("Turnus", rsZahl.GetLong("Anzahl"));//Anzahl Ausführungen
                        rsAuftr.SetValue("Betrag", rsZahl.GetValue("Betrag"));
                        rsAuftr.Update();
                        rsAuftr.Close();
                        rsZahl.Close();
                    }
                    else //if not allowed, show message
                        HbGVErlaubt("HKZDL");
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "Add ZDL");
            }

        }
        /// <summary>
        /// Queues the deletion order for a bank-held batch order and then, if wanted, runs the
        /// duplicate check and the new-order dialog. Returns false for an unsupported code or when
        /// an exception occurs.
        /// </summary>
        public static bool SammelBestandLoeschen(int KontoID, string Kennung, string AuftragsID, string EinrDatum, string AusfDatum, int Anzahl, string Summe, bool zeigeAuftragsFenster = true) {
            try {
                // The deletion code is built from the third and fourth characters of the batch
                // code, for example "HKCME" gives "HKCML". Codes that do not map to one of the
                // listed deletion segments are refused, and a code shorter than 4 characters ends
                // in the catch.
                string GV = "HK" + Kennung.Substring(2, 2) + "L";

                switch (GV) {
                    case "HKBML":
                    case "HKCML":
                    case "HKDML":
                    case "HKSLL":
                    case "HKTSL":
                        break;
                    default:
                        MibelixOption.MsgBox("Kennung " + Kennung + " wird nicht unterstützt.", "Sammelbestand löschen");
                        return false;
                }

                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                int id = clsDb.FindLastID("Aufträge") + 1;
                rsAuftr.AddNew();
                rsAuftr.SetLong("ID", id);
                SetAuftrBaseData(rsAuftr, GV, KontoID);
                rsAuftr.SetValue("AuftragsID", AuftragsID);
                rsAuftr.SetValue("DatumVon", EinrDatum);
                rsAuftr.SetValue("DatumBis", AusfDatum);
                rsAuftr.SetLong("Turnus", Anzahl);
                rsAuftr.SetValue("Betrag", Summe);
                // The order's currency is the account's currency; an account missing from
                // User.Konten throws, and the catch handles it.
                rsAuftr.SetValue("Währung", User.Konten.ItemByID(KontoID).KontoWährung);
                rsAuftr.Update();
                rsAuftr.Close();
                // With the window, the result is HbAuftragNeu's, which is true only when the user
                // went to the order list.
                if (zeigeAuftragsFenster) {
                    CheckNeueAuftraege();
                    return HbAuftragNeu();
                }
                return true;
            } catch (Exception x) {
                MessageBox.Show(x.Message, "SammelBestandLöschen");
                return false;
            }
        }
        /// <summary>
        /// Opens the editing dialog that matches an order's segment code. It returns true in every
        /// case except the turnover dialog, whose result is passed on. Unknown codes and orders
        /// that are not found do nothing.
        /// </summary>
        public static bool EditAuftrag(int ID) {
            //wählt den richtigen Editierdialog aus
            RecordSet rsBestand = new RecordSet();
            if (clsDb.sucheAuftrag(ID, rsBestand)) {
                int konto = rsBestand.GetLong("KontoID");

                // Orders imported to be sent unchanged as XML are not editable; the message is
                // shown and the method still returns true.
                if (rsBestand.GetLong("SendDirekt") > 0) {
                    MibelixOption.MsgBox("Dieser Auftrag kann nicht geändert werden. Beim Import wurde gewählt, dass die XML-Datei unverändert gesendet werden soll.");
                    return true;
                }
                // Single payments share the payment editor. Batch orders open the batch editor
                // with kind 1 or 2, and balance and turnover queries reopen their retrieval
                // dialogs.
                switch (rsBestand.GetValue("Kennung")) {
                    case "HKAUB":
                    case "HKAUP":
                    case "HKCDE":
                    case "HKBSE":
                    case "HKCCS":
                    case "HKCSE":
                    case "HKIPZ":
                    case "HKUMB":
                    case "HKDSE":
                    case "HKCUM":
                    case "HKDSC":
                    case "HKCDN":
                        clsPages.ZahlungEdit(konto, 0, ID);
                        break;
                    case "HKCCM":
                    case "HKCME":
                        Pages.pageSammelauftraege.SammelEdit(konto, rsBestand.GetLong("SammelID"), 1);
                        break;
                    case "HKBME":
                    case "HKDME":
                    case "HKDMC":
                        Pages.pageSammelauftraege.SammelEdit(konto, rsBestand.GetLong("SammelID"), 2);
                        break;
                    case "HKKDM":
                        Pages.pageKundenmeldung.Edit(ID);
                        break;
                    case "HKPPD":
                        Pages.pageHandy.Edit(ID);
                        break;
                    case "HKSAL":
                        Forms.frmBestandHolen.HoleSaldo(true, ID);
                        return true;
                    case "DKKKU":
                    case "HKKAZ":
                        return (Forms.frmBestandHolen.HoleUmsätze(true, ID));
                }

            }
            return true;
        }

        /// <summary>
        /// Shortcut for HbAuftragNeu(false, out bWasSent) for callers that do not need to know
        /// whether a send took place.
        /// </summary>
        public static bool HbAuftragNeu() {
            bool dummy;
            return HbAuftragNeu(false, out dummy);
        }
        public static bool HbAuftragNeu(bool bNurAbruf) {
            bool dummy;
            return HbAuftragNeu(bNurAbruf, out dummy);
        }
        /// <summary>
        /// Finishes queuing new orders and returns true only when the user chose to go to the order
        /// list. With bNurAbruf and the OnlAbrufSofortSnd flag, the orders are sent without any
        /// dialog. Otherwise the new-order dialog is shown when the ShowAuftragNeu flag is set, and
        /// new orders are promoted in either case.
        /// </summary>
        public static bool HbAuftragNeu(bool bNurAbruf, out bool bWasSent) {
            //bei bNurAbruf=true wurde der Abruf mit den Umsätzen parallel durchgeführt und braucht nur gesendet werden kann
            //sofort gesendet werden
            bWasSent = false;
            bool bShowP = false;
            clsPages.Refresh(MibelixOption.mibelixPages.ODBCSchnittstelle); //muß vor der Nachfrage, ob gesendet wird, neu laden. Sonst können Praktiusaufträge geloescht werden
            // On the immediate-send path NeueAuftraegeOK is not called and false is always
            // returned; bWasSent reports whether HbDoSend succeeded.
            if (MibelixOption.Flag.OnlAbrufSofortSnd & bNurAbruf) {
                if (clsSend.HbDoSend(true, false, false))
                    bWasSent = true;
            }
            else if (MibelixOption.Flag.ShowAuftragNeu) {
                // The modal dialog reports the user's choices through SendNow and GotoAuftraege,
                // which are read after it closes.
                Forms.frmAuftragNeu frm = new Forms.frmAuftragNeu();
                frm.ShowDialog();
                if (frm.SendNow) {
                    if (clsSend.HbDoSend(true, false, false))
                        bWasSent = true;
                    else {
                        //die Aufträge die nicht gesendet werden können, befinden sich jetzt offen
                    }
                }
                // Promotion comes after a possible send, so it also affects the orders that could
                // not be sent.
                NeueAuftraegeOK();
                bShowP = frm.GotoAuftraege;
                if (bShowP) {
                    if (Global.CurrentPage is Pages.pageAuftraege)
                        Global.CurrentPage.Aktualisiere();
                    else
                        Global.MainWin.NavigateToPage(MibelixOption.mibelixPages.TaskSend);
                }
            }
            else
                NeueAuftraegeOK();
            // Marks user data as changed and refreshes the order counter on every path.
            User.DataChanged = true;
            clsAnzeige.ZeigeAnzahlAufträge();
            return bShowP;
        }

        /// <summary>
        /// Like AlleAktualisieren, but limited to the accounts whose KontoFlags have bit 32 clear,
        /// and it tells the user when none qualifies.
        /// </summary>
        public static void MarkierteKontenAktualisieren(bool bAsk = true, int gruppe=-1) {
            try {
                bool AtLeastOneOnline = false;
                MibelixProgress progress = null;
                bool bWasSent = false;

                if (MibelixOption.Rechte.HasRightOne(MibelixOption.mibelixRights.Abruf, true)) {
                    // The progress window only shows the current account name; unlike
                    // AlleAktualisieren, no percentage is set.
                    if (User.Konten.Items.Count > 10) {
                        progress = new MibelixProgress("Erzeuge Abruf-Aufträge", "", true);
                        progress.Show();
                    }

                    RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                    RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", User.Db);
                    int AuftrID = clsDb.FindLastID("Aufträge") + 1;

                    for (int i = 0; i < User.Konten.Items.Count; i++) {
                        KontoDaten k = User.Konten.Items[i];
                        // The flag bit and the group filter are tested before the per-account
                        // right, and only online accounts are queued.
                        if ((k.KontoFlags & 32) == 0 &&
                            (gruppe == -1 || k.Gruppe == gruppe)) {
                            int KontoID = k.KontoID;
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Abruf, KontoID)) {
                                if (k.IsOnlineKonto) {
                                    if (progress != null) {
                                        progress.Text = k.KontoName;
                                    }
                                    AktualisiereKonto(rsKonten, rsAuftr, KontoID, ref AuftrID, false);
                                    AtLeastOneOnline = true;
                                }
                            }
                        }
                    }
                    // One Update saves the orders of all qualifying accounts that were appended
                    // during the loop.
                    rsAuftr.Update();
                    rsAuftr.Close();
                    rsKonten.Close();
                    if (progress != null) {
                        progress.Close();
                    }

                    if (AtLeastOneOnline) {
                        CheckNeueAuftraege();
                        if (bAsk) {
                            if (!HbAuftragNeu(true, out bWasSent)) {
                                if (!bWasSent) Global.CurrentPage.Aktualisiere();
                            }
                        }
                        else if (!clsSend.HbDoSend(true, false, false)) { }
                        clsAnzeige.ZeigeAnzahlAufträge();
                    }
                    else {
                        // Shown also when the filtered accounts exist but none is an online
                        // account or the user has no right for them.
                        MibelixOption.MsgBox("Auf der Übersichtsseite sind keine Konten für den Abruf markiert.");
                    }
                }
            } catch (Exception x) {
                MessageBox.Show(x.Message, "MarkierteKontenAktualisieren");
            }
        }

        /// <summary>
        /// Lists the pure retrieval codes; CheckNeueAuftraege deletes duplicate orders with these
        /// codes silently instead of asking about them.
        /// </summary>
        public static bool IsAbrufAuftrag(string Kennung) {
            return (Kennung == "HKSAL" || Kennung == "HKKAZ" || Kennung == "HKDAB" || Kennung == "HKTUB" ||
                    Kennung == "HKCDB" || Kennung == "HKCSB" || Kennung == "HKWPD" ||
                    Kennung == "DKKKU" || Kennung == "DKKKS" || Kennung == "HKEKA" || Kennung == "HKEKP" || Kennung == "HKKAU" || Kennung=="HKCAZ");
        }

        /// <summary>
        /// Readable name of a segment code, used in the refusal messages of HbGVErlaubt.
        /// </summary>
        public static string SegmentText(string Kennung) {
            return HbciSegmente.GetSegmentText(Kennung);
        }

        /// <summary>
        /// Writes a foreign payment order from the form data, as HKAUP when AuslandAUP is set and
        /// as HKAUB otherwise. With Edit, the existing row with ID is overwritten. Without Edit, a
        /// new row with the next ID is appended and saved.
        /// </summary>
        public static void AuslandAuftragErstellen(MibelixZahlform zahl, bool Edit, int ID) {
            try {
                RecordSet rsAuftr;
                // In edit mode the selected row is changed in place and keeps its ID.
                if (Edit) {
                    rsAuftr = new RecordSet("select * from Aufträge where ID = " + ID.ToString(), User.Db);
                }
                else {
                    rsAuftr = new RecordSet("select * from Aufträge",User.Db);
                    rsAuftr.AddNew();
                    rsAuftr.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                }
                if (zahl.AuslandAUP)
                    SetAuftrBaseData(rsAuftr, "HKAUP", zahl.KontoId);
                else
                    SetAuftrBaseData(rsAuftr, "HKAUB", zahl.KontoId);

                // With the SendDirekt flag, Status is set to 1 and replaces the unsent status
                // written by SetAuftrBaseData.
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.SendDirekt)) rsAuftr.SetLong("Status", 1);
                rsAuftr.SetValue("Memo", zahl.DTAZV);
                rsAuftr.SetValue("Betrag", zahl.Betrag);
                rsAuftr.SetValue("Währung", zahl.Währung);
                rsAuftr.SetValue("Name", zahl.EmpfName);
                rsAuftr.SetValue("BankLand", "");
                rsAuftr.SetValue("EmpfBLZ", zahl.EmpfBLZ);
                rsAuftr.SetValue("EmpfKonto", zahl.EmpfKontoNr);
                rsAuftr.SetValue("Vwz", zahl.Vwz);
                rsAuftr.SetLong("KategorieID", zahl.Kategorie);
                rsAuftr.SetValue("Notiz", zahl.Notiz);
                // When SaveBuch is set, the order is signed with the current user through
                // clsUserSave.
                if (User.SaveBuch) rsAuftr.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                rsAuftr.Update();
                rsAuftr.Close();
            } catch (Exception x) {
                MessageBox.Show(x.Message, "HKAUBAuftragErstellen");
            }
        }
        /// <summary>
        /// Retrieves the building-society account overview (DKBKU) directly through the send
        /// component instead of queuing an order. The permission is checked for the active account,
        /// and success is reported to the user.
        /// </summary>
        public static bool BausparHoleUebersicht(int KontoID, int BankID) {
            if (!HbGVErlaubt("DKBKU", false)) {
                MibelixOption.MsgBox("Übersicht der Bausparkonten abrufen wird für Ihr Konto oder von Ihrem Institut per HBCI/FinTS nicht unterstützt");
                return false;
            }
            if (clsSend.SendInit()) {
                if (clsSend.Send.HbciAdmin("DKBKU", BankID,User.Db,User.Konten,Global.Comm, Global.MainWin)) {
                    MibelixOption.MsgBox("Auftrag erfolgreich durchgeführt");
                    clsSend.SendFinished();
                    return true;
                }
            }
            // SendFinished runs both after a failed request and when SendInit fails, so every exit
            // leaves the send component finished.
            clsSend.SendFinished();
            return false;
        }
    }
}
