/*
 * Keeps a list of parsed securities holdings and writes them for one account into the Depot table,
 * then puts the account balance into Konten. WriteToDatabase walks the list in order. For each
 * holding, and then for each of its sub-balances, it asks DepotExists for a matching row and then
 * updates that row or inserts a new one. List order matters: a holding's position drives the
 * duplicate check, and a running count of written entries becomes the nr column of inserted rows.
 * WriteOrderToDatabase writes the Order data, parsed from MT502 text or reused when none is given,
 * into DepotOrder, and WriteToDepotverlauf appends a history row. New row IDs are the table's
 * maximum ID plus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Mibelix;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;


namespace Mibelix.Banco.Parser
{
    public class clsDepot
    {
        /// <summary>
        /// Holdings in the order they were added. DepotExists treats positions before the current
        /// one as earlier entries, so changing the order changes which rows are matched or
        /// duplicated.
        /// </summary>
        private List<MibelixDepotdaten> mDepotdatem;
        /// <summary>
        /// Order data for WriteOrderToDatabase. It starts as an empty order, is replaced through
        /// the Order setter, and is replaced again whenever WriteOrderToDatabase gets non-empty
        /// MT502 text.
        /// </summary>
        private MibelixMT502 cMT502;

        /// <summary>
        /// Account balance values. WriteToDatabase copies them unchanged into the Konten row, and
        /// copies Waehrung only when it is not the empty string.
        /// </summary>
        public string Saldo { get; set; }
        public string Waehrung { get; set; }
        public string SaldoDatum { get; set; }
        public string SaldoZeit { get; set; }

        public clsDepot()
        {
            mDepotdatem = new List<MibelixDepotdaten>();
            cMT502 = new MibelixMT502();
        }

        public int Count { get => mDepotdatem.Count; }
        public void Add(MibelixDepotdaten Dep)
        {
            mDepotdatem.Add(Dep);
        }
        /// <summary>
        /// Swaps in a new empty list. Order and the balance properties are left as they are.
        /// </summary>
        public void Clear()
        {
            mDepotdatem = new List<MibelixDepotdaten>();
        }
        /// <summary>
        /// Returns null for an index outside 0..Count-1 instead of throwing, so callers must check
        /// for null.
        /// </summary>
        public MibelixDepotdaten Item(int index)
        {
            if (index < 0 || index >= mDepotdatem.Count) return null;

            return mDepotdatem[index];
        }
        public MibelixMT502 Order { get { return cMT502; } set { cMT502 = value; } }
        /// <summary>
        /// Returns the local id, which this method leaves at 0. Any exception is logged and shown
        /// in a message box, not rethrown, and rows written before the exception are not undone
        /// here.
        /// </summary>
        public int WriteToDatabase(int KontoID, Connection Db)
        {
            int id = 0;
            List<string> _WKNs = new List<string>();
            List<string> _ISINs = new List<string>();
            int depid = 0;
            int Index = 0;

            Logger.WriteLog("Depot: WriteToDatabase - Start");
            Logger.WriteLog("für Konto " + KontoID.ToString());

            try
            {
                // Index counts holdings only, not sub-balances, so all sub-balances of a holding
                // share that holding's position.
                foreach (MibelixDepotdaten cDep in this.mDepotdatem)
                {
                    // Index is the position of the current holding in the list, so each lookup
                    // compares against the earlier list entries only.
                    depid = DepotExists(Index, cDep.WKN, cDep.ISIN, null, KontoID, Db);

                    // _WKNs grows by one for every holding and every sub-balance. Its count minus
                    // one is the running position passed to InsertDepot. Example: holding A with
                    // two sub-balances, then holding B gives positions 0, 1, 2 for A's entries and
                    // 3 for B.
                    _WKNs.Add(cDep.WKN);
                    _ISINs.Add(cDep.ISIN);

                    // Typ 0 marks the row of the holding itself. A depid of 0 means no usable row
                    // was found, so a new one is inserted.
                    if (depid > 0) UpdateDepot(cDep, null, depid, 0, Db);
                    else InsertDepot(cDep, null, KontoID, _WKNs.Count - 1, 0, Db);

                    // Each sub-balance has its own Typ 1 row after the holding's.
                    foreach (MibelixUntersaldo uSaldo in cDep.Items)
                    {
                        // Uses the holding's Index, so the duplicate check for a sub-balance also
                        // counts earlier holdings with the same WKN and ISIN.
                        depid = DepotExists(Index, cDep.WKN, cDep.ISIN, uSaldo, KontoID, Db);
                        _WKNs.Add(cDep.WKN);
                        _ISINs.Add(cDep.ISIN);

                        if (depid > 0) UpdateDepot(cDep, uSaldo, depid, 1, Db);
                        else InsertDepot(cDep, uSaldo, KontoID, _WKNs.Count - 1, 1, Db);
                    }
                    Index++;
                }


                // The account balance is written to the account's row in Konten, and only when its
                // KontoTyp is K_Depot. When the account does not exist, nothing is written.
                using (RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = @p0", Db, KontoID))
                {
                    // When no Konten row has this ID, EOF is true and the balance is skipped
                    // without any log entry.
                    rsKonto.MoveFirst();

                    if (!rsKonto.EOF)
                    {
                        // When the account type does not match, no balance is written and the
                        // account's name and number are logged instead.
                        if (rsKonto.GetLong("KontoTyp") == (int)mibelixKontoTyp.K_Depot)
                        {
                            Logger.WriteLog("Depot: WriteToDatabase, Kontosaldo aktualisieren ");
                            rsKonto.SetValue("SaldoDatum", SaldoDatum);
                            rsKonto.SetValue("SaldoZeit", SaldoZeit);
                            rsKonto.SetValue("Saldo", Saldo);
                            if (Waehrung != "") rsKonto.SetValue("KontoWährung", Waehrung);
                            rsKonto.Update();
                        }
                        else
                        {
                            Logger.WriteLog("Depot: WriteToDatabase, Kontotyp falsch");
                            Logger.WriteLog("Depot: Kontoname, " + rsKonto.GetValue("KontoName"));
                            Logger.WriteLog("Depot: KontoNummer, " + rsKonto.GetValue("KontoNummer"));
                        }

                    }
                }


                Logger.WriteLog("Depot: WriteToDatabase, End " + id.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: WriteToDatabase " + ex.ToString());
                System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Depot: WriteToDatabase ");
            }

            return id;
        }
        /// <summary>
        /// Returns the Depot.ID of the row for this holding in the account, or 0 when a new row
        /// must be inserted. A WKN, when present, is the key, and the ISIN is the key only when the
        /// WKN is empty. The first matching row is returned only while no earlier list entry
        /// (positions 0 to Index-1) has the same WKN and ISIN. Once such an entry exists, every
        /// match, and even an empty table, yields 0. A holding (uSaldo null) is looked for among the
        /// Typ 0 rows, a sub-balance among the Typ 1 rows with its qualifier.
        /// </summary>
        private int DepotExists(int Index, string wkn, string isin, MibelixUntersaldo uSaldo, int KontoID, Connection Db)
        {
            MibelixDepotdaten cDep = null;
            int Existiert = 0;

            // Loads every Depot row of the account on each call, so one WriteToDatabase run reads
            // the table once per holding and once per sub-balance.
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE KontoID = " + KontoID.ToString(), Db))
            {
                // beachtet doppelte aufträge
                if (Index > 0)
                {
                    // Counts earlier holdings with the same WKN and ISIN. Example: for the list X,
                    // Y, X, the second X has Index 2 and gets a count of 1, so it never reuses X's
                    // row and is inserted again.
                    for (int i = 0; i < Index; i++)
                    {
                        cDep = this.Item(i);
                        if (cDep.WKN == wkn && cDep.ISIN == isin)
                            Existiert++;
                    }
                }
                // With no rows for the account there is nothing to match, so 0 is returned and the
                // caller inserts.
                if (rs.RecordCount < 1) return 0;

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Skips rows of the other kind: Typ 0 for holdings and Typ 1 for sub-balances.
                    // A sub-balance also needs an equal Qualifier, where a null qualifier is
                    // compared as "".
                    if (rs.GetLong("Typ") != (uSaldo == null ? 0 : 1) || (uSaldo != null && rs.GetValue("Qualifier") != (uSaldo.Qualifier ?? "")))
                    {
                        rs.MoveNext();
                        continue;
                    }
                    // A non-empty WKN decides alone: when the WKN does not match, the ISIN is not
                    // checked. The stored WKN is trimmed before the comparison but the incoming
                    // value is not.
                    if (wkn.Length > 0)
                    {
                        if (rs.GetValue("WKN").Trim() == wkn)
                        {
                            if (Existiert < 1) return rs.GetLong("ID");
                            Existiert++;
                        }
                    }
                    else if (isin.Length > 0)
                    {
                        if (rs.GetValue("ISIN").Trim() == isin)
                        {
                            if (Existiert < 1) return rs.GetLong("ID");
                            Existiert++;
                        }
                    }
                    rs.MoveNext();
                }
            }

            return 0;
        }

        private void UpdateDepot(MibelixDepotdaten cDep, MibelixUntersaldo uSaldo, int ID, int Typ, Connection Db)
        {
            Logger.WriteLog("Depot: UpdateDepot " + cDep.WPName);
            // The row is loaded by the ID from DepotExists. When it no longer exists, EOF is true
            // and nothing is written.
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE ID = " + ID.ToString(), Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // A holding row takes the holding's own amount, balance and currency. A
                    // sub-balance row takes the values of its sub-balance, and its Code and
                    // Saldo_Code are both set from the sub-balance Code.
                    if (Typ == 0)
                    {
                        rs.SetValue("Anzahl", cDep.strAnzahl);
                        rs.SetValue("Saldo", cDep.Saldo);
                        rs.SetValue("Waehrung", cDep.Waehrung);
                        rs.SetLong("Code", cDep.Depotwert.Code);

                        // The holding row also keeps the qualifier and code of its first
                        // sub-balance, when it has one.
                        if (cDep.Count > 0)
                        {
                            // Item(0) is the first sub-balance.
                            rs.SetValue("Qualifier", cDep.Item(0).Qualifier);
                            rs.SetLong("Saldo_Code", cDep.Item(0).Code);
                        }

                    }
                    else
                    {
                        rs.SetValue("Anzahl", uSaldo.Anzahl);
                        rs.SetValue("Saldo", uSaldo.Betrag);
                        rs.SetValue("Waehrung", uSaldo.Waehrung);
                        rs.SetLong("Code", uSaldo.Code);
                        rs.SetValue("Qualifier", uSaldo.Qualifier);
                        rs.SetLong("Saldo_Code", uSaldo.Code);
                    }
                    // WKN is always overwritten, even when the row was matched by ISIN alone.
                    rs.SetValue("WKN", cDep.WKN);

                    // Most descriptive fields are overwritten only when the new value is non-empty
                    // or the stored value is empty, so a message without a price or name keeps the
                    // stored one. KursBoerse and the three exchange values are always overwritten.
                    if (cDep.ISIN.Length > 0 || String.IsNullOrEmpty(rs.GetValue("ISIN")))
                        rs.SetValue("ISIN", cDep.ISIN);

                    if (cDep.WPName.Length > 0 || String.IsNullOrEmpty(rs.GetValue("WPName")))
                        rs.SetValue("WPName", cDep.WPName.Length < 51 ? cDep.WPName : cDep.WPName.Substring(0, 50));

                    if (cDep.Kurs.Preis.Length > 0 || String.IsNullOrEmpty(rs.GetValue("KursPreis")))
                        rs.SetValue("KursPreis", cDep.Kurs.Preis);

                    if (cDep.Kurs.Waehrung.Length > 0 || String.IsNullOrEmpty(rs.GetValue("KursWaehrung")))
                        rs.SetValue("KursWaehrung", cDep.Kurs.Waehrung);

                    if (cDep.Kurs.Datum.Length > 0 || String.IsNullOrEmpty(rs.GetValue("KursDatum")))
                        rs.SetValue("KursDatum", cDep.Kurs.Datum);

                    if (cDep.Kurs.Zeit.Length > 0 || String.IsNullOrEmpty(rs.GetValue("KursZeit")))
                        rs.SetValue("KursZeit", cDep.Kurs.Zeit);

                    rs.SetValue("KursBoerse", cDep.Kurs.Boerse);

                    if (cDep.Depotbestand.Wertpapierart.Length > 0 || String.IsNullOrEmpty(rs.GetValue("WPArt")))
                        rs.SetValue("WPArt", cDep.Depotbestand.Wertpapierart);

                    if (cDep.Depotbestand.Kaufdatum.Length > 0 || String.IsNullOrEmpty(rs.GetValue("Kaufdatum")))
                        rs.SetValue("Kaufdatum", cDep.Depotbestand.Kaufdatum);

                    if (cDep.Depotbestand.Kaufpreis.Length > 0 || String.IsNullOrEmpty(rs.GetValue("Kaufpreis")))
                        rs.SetValue("Kaufpreis", cDep.Depotbestand.Kaufpreis);

                    // Positions 0, 1 and 2 of cDep.Exchange fill the three xchg columns, with ""
                    // passed as the second argument.
                    rs.SetValue("xchgWaehrung1", cDep.Exchange(0, ""));
                    rs.SetValue("xchgWaehrung2", cDep.Exchange(1, ""));
                    rs.SetValue("xchgKurs", cDep.Exchange(2, ""));
                    rs.Update();
                }
            }
        }

        private void InsertDepot(MibelixDepotdaten cDep, MibelixUntersaldo uSaldo, int KontoID, int Index, int Typ, Connection Db)
        {
            Logger.WriteLog("Depot: InsertDepot, Add " + cDep.WPName);
            // The next ID is read before the insert. It is the highest existing ID plus one, or
            // the value GetMax returns for an empty table plus one.
            int i = Db.GetMax("ID", "Depot") + 1;

            // The ID = 0 query only opens the Depot table for AddNew and is not used to read any
            // data.
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE ID = 0", Db))
            {
                rs.AddNew();
                rs.SetLong("id", i);
                rs.SetLong("typ", Typ);
                // nr stores the running position computed in WriteToDatabase, which counts
                // holdings and sub-balances.
                rs.SetLong("nr", Index);
                rs.SetLong("KontoID", KontoID);

                if (Typ == 0)
                {
                    rs.SetValue("Anzahl", cDep.strAnzahl);
                    rs.SetValue("Saldo", cDep.Saldo);
                    rs.SetValue("Waehrung", cDep.Waehrung);
                    rs.SetLong("Code", cDep.Depotwert.Code);

                    if (cDep.Count > 0)
                    {
                        rs.SetValue("Qualifier", cDep.Item(0).Qualifier);
                        rs.SetLong("Saldo_Code", cDep.Item(0).Code);
                    }
                }
                else
                {
                    rs.SetValue("Anzahl", uSaldo.Anzahl);
                    rs.SetValue("Saldo", uSaldo.Betrag);
                    rs.SetValue("Waehrung", uSaldo.Waehrung);
                    rs.SetLong("Code", uSaldo.Code);
                    rs.SetValue("Qualifier", uSaldo.Qualifier);
                    rs.SetLong("Saldo_Code", uSaldo.Code);
                }

                rs.SetValue("WKN", cDep.WKN);
                rs.SetValue("ISIN", cDep.ISIN);
                // Same 50-character limit as in UpdateDepot. On insert, every field is written as
                // given, even when it is empty.
                rs.SetValue("WPName", (cDep.WPName.Length < 51) ? cDep.WPName : cDep.WPName.Substring(0, 50));

                rs.SetValue("KursPreis", cDep.Kurs.Preis);
                rs.SetValue("KursWaehrung", cDep.Kurs.Waehrung);
                rs.SetValue("KursDatum", cDep.Kurs.Datum);
                rs.SetValue("KursZeit", cDep.Kurs.Zeit);
                rs.SetValue("KursBoerse", cDep.Kurs.Boerse);

                rs.SetValue("WPArt", cDep.Depotbestand.Wertpapierart);
                rs.SetValue("Kaufdatum", cDep.Depotbestand.Kaufdatum);
                rs.SetValue("Kaufpreis", cDep.Depotbestand.Kaufpreis);

                rs.SetValue("xchgWaehrung1", cDep.Exchange(0, ""));
                rs.SetValue("xchgWaehrung2", cDep.Exchange(1, ""));
                rs.SetValue("xchgKurs", cDep.Exchange(2, ""));

                rs.Update();
            }

        }
        /// <summary>
        /// Returns false when the MT502 text cannot be parsed or when an exception occurs, and true
        /// otherwise. With empty mt502, the order currently held in Order is written with flag 1.
        /// </summary>
        public bool WriteOrderToDatabase(int KontoID, string Waehrung, int id, bool edit, string mt502, Connection Db)
        {
            try
            {
                string sql;
                bool add = false;
                int flag = 0;

                if (!string.IsNullOrEmpty(mt502))
                {
                    cMT502 = new MibelixMT502();
                    if (!cMT502.Parse(mt502))
                    {
                        Logger.WriteLog("Depot: WriteOrderToDatabase, Konnte mt502 nicht parsen");
                        System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:\r\nKonnte die mt502 Daten nicht parsen", "Depot: WriteOrderToDatabase ");
                        return false;
                    }
                }
                else flag = 1;


                // An edit with id 0 becomes an insert.
                if (edit && id != 0) sql = "select * from DepotOrder where ID = " + id.ToString();
                else
                {
                    sql = "SELECT * FROM DepotOrder WHERE ID = 0";
                    add = true;
                }

                using (RecordSet rs = new RecordSet(sql, Db))
                {
                    if (add)
                    {
                        // The new ID is assigned to the parameter id, which the caller does not
                        // see because the method returns only a bool.
                        int i = Db.GetMax("ID", "DepotOrder") + 1;

                        rs.AddNew();
                        rs.SetLong("ID", i);
                        id = i;
                    }

                    rs.SetLong("KontoID", KontoID);
                    rs.SetBool("Kauf", cMT502.Buy);
                    rs.SetValue("WKN", cMT502.WKN);
                    rs.SetValue("ISIN", cMT502.ISIN);
                    rs.SetValue("WPName", cMT502.WPName);

                    rs.SetValue("Boerse", cMT502.Boerse);
                    rs.SetValue("Menge", cMT502.Anzahl);
                    rs.SetValue("Kaufpreis", cMT502.Kaufpreis);

                    // Sets the unit from the quantity type: FAMT without Kaufpreis gives "%", FAMT
                    // with Kaufpreis gives "Stk.", UNIT gives "Stk.", and any other type gives "".
                    // The currency written is the Waehrung parameter in every case.
                    if (cMT502.AnzahlTyp == "FAMT")
                    {
                        if (cMT502.Kaufpreis == "")
                        {
                            rs.SetValue("Einheit", "%");
                            rs.SetValue("Waehrung", Waehrung);
                        }
                        else
                        {
                            rs.SetValue("Einheit", "Stk.");
                            rs.SetValue("Waehrung", Waehrung);
                        }
                    }
                    else if (cMT502.AnzahlTyp == "UNIT")
                    {
                        rs.SetValue("Einheit", "Stk.");
                        rs.SetValue("Waehrung", Waehrung);
                    }
                    else
                    {
                        rs.SetValue("Einheit", "");
                        rs.SetValue("Waehrung", Waehrung);
                    }

                    rs.SetValue("LimitArt", cMT502.LimitArt);
                    rs.SetValue("LimitMenge", cMT502.LimitPreis.Wert);
                    rs.SetValue("LimitStatus", cMT502.LimitPreis.Datum);
                    rs.SetValue("Gueltigkeit", cMT502.LimitGuelt);
                    rs.SetValue("GueltDatum", MibelixProcs.ConvDateString2Hbci(cMT502.LimitDatum));
                    rs.SetValue("sonder", cMT502.SonderBed);
                    rs.SetValue("Zusatz", cMT502.KursArt);
                    rs.SetValue("Fon", cMT502.Fon);

                    rs.SetLong("flag", flag);
                    // Sets Status and Datum in only two cases. Without MT502 text, Status is 6 and
                    // Datum comes from LimitDatum. For an edit, Status is -1 and Datum is today. A
                    // newly parsed order that is not an edit has neither column set here. Zeit is
                    // always set to now.
                    if (flag == 1)
                    {
                        rs.SetLong("Status", 6);
                        rs.SetValue("Datum", MibelixProcs.ConvDateString2Hbci(cMT502.LimitDatum));
                    }
                    else if (edit)
                    {
                        rs.SetLong("Status", -1);
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    }
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.Update();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: WriteOrderToDatabase " + ex.ToString());
                System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Depot: WriteOrderToDatabase ");
                return false;
            }

        }

        /// <summary>
        /// Appends one history row. Typ 0 takes the holding's amount and balance, and any other Typ
        /// takes cUSaldo's values, so cUSaldo must not be null then. Datum is always today.
        /// </summary>
        public void WriteToDepotverlauf(MibelixDepotdaten cDep, MibelixUntersaldo cUSaldo, int KontoID, int DepotID, int Typ, Connection Db)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM DepotVerlauf WHERE ID = 0", Db))
            {
                Logger.WriteLog("Depot: WriteToDepotverlauf, Add " + cDep.WPName);

                rs.AddNew();
                int i = Db.GetMax("ID", "DepotVerlauf") + 1;
                rs.AddNew();
                rs.SetLong("ID", i);
                rs.SetLong("Typ", Typ);
                rs.SetLong("KontoID", KontoID);
                rs.SetLong("DepotID", DepotID);

                if (Typ == 0)
                {
                    rs.SetValue("Anzahl", cDep.strAnzahl);
                    rs.SetValue("Saldo", cDep.Saldo);
                }
                else
                {
                    rs.SetValue("Anzahl", cUSaldo.Anzahl);
                    rs.SetValue("Saldo", cUSaldo.Betrag);
                }

                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.Update();
            }

        }

        /// <summary>
        /// Returns the next free ID, the highest ID in Table plus one, using the same rule the
        /// insert methods apply inline.
        /// </summary>
        private int FindLastID(string Table, Connection Db)
        {
            return Db.GetMax("ID", Table) + 1;
        }
    }

}
