/*
 * Keeps the parsed holdings of one securities account and writes them, along with order data, into
 * the database. A MibelixDepot holds a list of MibelixDepotdaten, and each of those carries its
 * own MibelixUntersaldo sub-balances, a MibelixKurs price and a MibelixDepotbestand with stock
 * details. WriteToDatabase walks that tree and uses DepotExists to find a matching Depot row. It
 * then calls UpdateDepot or InsertDepot, and afterwards updates the balance on the Konten row.
 * WriteOrderToDatabase fills a DepotOrder row from MT502 text it parses, or from the MibelixMT502
 * already set through Order, while WriteToDepotverlauf adds a single history row. New row IDs are
 * taken as the table's highest ID plus one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{    
    public class MibelixDepot
    {
        /// <summary>
        /// Holdings in the order they were added. WriteToDatabase writes them in this order, and
        /// DepotExists reads them back by position through Item.
        /// </summary>
        private List<MibelixDepotdaten> mDepotdatem;
        /// <summary>
        /// Order data used by WriteOrderToDatabase. It is replaced there by a freshly parsed object
        /// when MT502 text is passed, and otherwise used as set through Order.
        /// </summary>
        private MibelixMT502 cMT502;
        /// <summary>
        /// Account-level balance fields. WriteToDatabase copies them as they are onto the Konten
        /// row, but only when that account is a depot account.
        /// </summary>
        public string Saldo { get; set; }
        public string Waehrung { get; set; }
        public string SaldoDatum { get; set; }
        public string SaldoZeit { get; set; }

        public MibelixDepot()
        {
            mDepotdatem = new List<MibelixDepotdaten>();
            cMT502 = new MibelixMT502();
        }
        /// <summary>
        /// Returns the number of depot entries
        /// </summary>
        public int Count
        {
            get
            {
                return mDepotdatem.Count;
            }
        }
        /// <summary>
        /// Adds an depot entrie to the list
        /// </summary>
        public void Add(MibelixDepotdaten Dep)
        {
            mDepotdatem.Add(Dep);
        }
        /// <summary>
        /// Clears the Depot entries
        /// </summary>
        public void Clear()
        {
            mDepotdatem = new List<MibelixDepotdaten>();
        }
        /// <summary>
        /// Returns the object for the requested index
        /// </summary>
        public MibelixDepotdaten Item(int index)
        {
            if (index > mDepotdatem.Count)
                return null;
            else
                return mDepotdatem[index];
        }

        public MibelixMT502 Order
        {
            get { return cMT502; }
            set { cMT502 = value; }
        }


        /// <summary>
        /// Inserts or updates one Depot row per holding (Typ 0) and one per sub-balance (Typ 1),
        /// then writes the balance to the account only if it is a depot account.
        /// Errors are logged and shown, not thrown. Always returns 0, since i is never changed.
        /// </summary>
        public int WriteToDatabase(int KontoID, Db.Connection Db)
        {
            int i = 0;
            // Wkn gets one entry per row handled, whether updated or inserted, so Wkn.Count - 1 is
            // the running row number passed to InsertDepot as nr. A first holding with two
            // sub-balances gives 0, 1 and 2, and the next holding gives 3.
            List<string> Wkn = new List<string>();
            List<string> Isin = new List<string>();
            int ID = 0;
            // index is only increased after the loop, so every DepotExists call receives 1 and the
            // Index > 1 branch there does not run.
            int index = 1;

            Logger.WriteLog("Depot: WriteToDatabase - Start", false);
            Logger.WriteLog("für Konto " + KontoID.ToString(), false );
            try
            {


                foreach (MibelixDepotdaten cDep in mDepotdatem)
                {
                    // Passing null selects the Typ 0 search. An ID above 0 means a matching row
                    // exists and is overwritten in place.
                    ID = DepotExists(index, cDep.WKN, cDep.ISIN, null, KontoID, Db);
                    Wkn.Add(cDep.WKN);
                    Isin.Add(cDep.ISIN);                    
                    if (ID > 0)
                        UpdateDepot(cDep, null, ID, 0, Db);
                    else
                        InsertDepot(cDep, null, KontoID, Wkn.Count - 1, 0, Db);

                    // Each sub-balance has its own Typ 1 row after the holding's.
                    foreach (MibelixUntersaldo uSaldo in cDep.Items)
                    {
                        ID = DepotExists(index, cDep.WKN, cDep.ISIN, uSaldo, KontoID, Db);
                        Wkn.Add(cDep.WKN);
                        Isin.Add(cDep.ISIN);
                        if (ID > 0)
                            UpdateDepot(cDep, uSaldo, ID, 1, Db);
                        else
                            InsertDepot(cDep, uSaldo, KontoID, Wkn.Count - 1, 1, Db);
                    }
                }


                index++;
                // Kontosaldo aktualisieren
                using (Db.RecordSet rsKto = new Db.RecordSet("SELECT * FROM Konten WHERE ID = @p0", Db, KontoID))
                {
                    rsKto.MoveFirst();
                    if (!rsKto.EOF)
                    {
                        if (rsKto.GetLong("KontoTyp") == (int)mibelixKontoTyp.Depot)
                        {
                            Logger.WriteLog("Depot: WriteToDatabase, Kontosaldo aktualisieren ", false);

                            rsKto.SetValue("SaldoDatum", SaldoDatum);
                            rsKto.SetValue("SaldoZeit", SaldoZeit);
                            rsKto.SetValue("Saldo", Saldo);
                            // An empty currency keeps the currency already stored on the account.
                            if (Waehrung != "")
                                rsKto.SetValue("KontoWährung", Waehrung);
                            rsKto.Update();
                        }
                        else
                        {
                            Logger.WriteLog("Depot: WriteToDatabase, Kontotyp falsch", false);
                            Logger.WriteLog("Depot: Kontoname, " + rsKto.GetValue("KontoName"), false);
                            Logger.WriteLog("Depot: KontoNummer, " + rsKto.GetValue("KontoNummer"), false);
                        }
                    }
                }
                Logger.WriteLog("Depot: WriteToDatabase, End " + i.ToString(), false);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: WriteToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Depot: WriteToDatabase ");

            }
            return i;

        }
        /// <summary>
        /// Checks for same depot values if exists in table; else returns 0. A holding (uSaldo null)
        /// is looked for among the Typ 0 rows, a sub-balance among the Typ 1 rows with its qualifier.
        /// </summary>
        private int DepotExists(int Index, string wkn, string isin, MibelixUntersaldo uSaldo, int KontoID, Db.Connection Db)
        {
            MibelixDepotdaten cDep = null;
            int c = 0; // weil WKN und ISIN gleiche Bezeichnung haben können

            // All Depot rows of the account are loaded and scanned on each call, so
            // WriteToDatabase reads them once per holding and once per sub-balance.
            using (Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Depot WHERE KontoID = " + KontoID.ToString(), Db))
            {
                if (Index > 1)
                {
                    for (int i = 0; i < Index; i++)
                    {
                        cDep = Item(i);
                        if (cDep.WKN == wkn && cDep.ISIN == isin)
                            c++;
                    }
                }

                // An account with no Depot rows yet returns 0 at once, so every holding and
                // sub-balance gets inserted.
                if (rs.RecordCount < 1)
                    return 0;

                rs.MoveFirst();

                while (!rs.EOF)
                {
                    // A row is passed over unless its Typ is 0 for a holding or 1 for a
                    // sub-balance. For sub-balances the stored Qualifier must also equal the
                    // sub-balance's own, with a null qualifier compared as the empty string.
                    if (rs.GetLong("Typ") != (uSaldo == null ? 0 : 1) || (uSaldo != null && rs.GetValue("Qualifier") != (uSaldo.Qualifier ?? "")))
                    {
                        rs.MoveNext();
                        continue;
                    }
                    // WKN decides the match when present, and ISIN is compared only when WKN is
                    // null or empty. A holding with neither never matches. Stored values are
                    // trimmed before the comparison, but incoming ones are not.
                    if (!string.IsNullOrEmpty(wkn))
                    {
                        if (rs.GetValue("WKN").Trim() == wkn)
                        {
                            if (c < 1)
                                return rs.GetLong("ID");
                            else
                                c++;
                        }
                    }
                    else if (!string.IsNullOrEmpty(isin))
                    {
                        if (rs.GetValue("ISIN").Trim() == isin)
                        {
                            if (c < 1)
                                return rs.GetLong("ID");
                            else
                                c++;
                        }
                    }
                    rs.MoveNext();
                }
            }
            return 0;
        }

        /// <param name="Typ">0  = MibelixDepotdaten
        /// 1 = MibelixUntersaldo</param>
        private void UpdateDepot(MibelixDepotdaten cDep, MibelixUntersaldo uSaldo, int ID, int Typ, Db.Connection Db)
        {
            Logger.WriteLog("Depot: UpdateDepot " + cDep.WPName, false);
            // Rewrites the Depot row with this ID. If that ID is not found, the method changes
            // nothing.
            using (Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Depot WHERE ID = " + ID.ToString(), Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // Typ 0 takes quantity, balance and currency from the holding itself. Any
                    // other Typ takes them from uSaldo, which therefore must be set.
                    if (Typ == 0)
                    {
                        rs.SetValue("Anzahl", cDep.strAnzahl);
                        rs.SetValue("Saldo", cDep.Saldo);
                        rs.SetValue("Waehrung", cDep.Waehrung);
                        // A holding row also records the qualifier and code of its first
                        // sub-balance, when it has one. Otherwise those columns keep their stored
                        // values.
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
                    // Each descriptive field is overwritten only when the incoming value is
                    // non-empty or the stored one is empty, so a sparse import does not blank data
                    // from an earlier one. KursBoerse and the three exchange columns are always
                    // overwritten.
                    if(!string.IsNullOrEmpty(cDep.WKN) || string.IsNullOrEmpty(rs.GetValue("WKN")))
                        rs.SetValue("WKN", cDep.WKN);
                    if (!string.IsNullOrEmpty(cDep.ISIN) || string.IsNullOrEmpty(rs.GetValue("ISIN")))
                        rs.SetValue("ISIN", cDep.ISIN);
                    // Names longer than 50 characters are cut to their first 50, so a 60-character
                    // name keeps characters 0 to 49.
                    if (!string.IsNullOrEmpty(cDep.WPName) || string.IsNullOrEmpty(rs.GetValue("WPName")))
                        rs.SetValue("WPName", cDep.WPName.Length < 51 ? cDep.WPName : cDep.WPName.Substring(0, 50));
                    if (!string.IsNullOrEmpty(cDep.Kurs.Preis) || string.IsNullOrEmpty(rs.GetValue("KursPreis")))
                        rs.SetValue("KursPreis", cDep.Kurs.Preis);
                    if (!string.IsNullOrEmpty(cDep.Kurs.Waehrung) || string.IsNullOrEmpty(rs.GetValue("KursWaehrung")))
                        rs.SetValue("KursWaehrung", cDep.Kurs.Waehrung);
                    if (!string.IsNullOrEmpty(cDep.Kurs.Datum) || string.IsNullOrEmpty(rs.GetValue("KursDatum")))
                        rs.SetValue("KursDatum", cDep.Kurs.Datum);
                    if (!string.IsNullOrEmpty(cDep.Kurs.Zeit) || string.IsNullOrEmpty(rs.GetValue("KursZeit")))
                        rs.SetValue("KursZeit", cDep.Kurs.Zeit);
                    rs.SetValue("KursBoerse", cDep.Kurs.Boerse);
                    if (!string.IsNullOrEmpty(cDep.Depotbestand.Wertpapierart) || string.IsNullOrEmpty(rs.GetValue("WPArt")))
                        rs.SetValue("WPArt", cDep.Depotbestand.Wertpapierart);
                    if (!string.IsNullOrEmpty(cDep.Depotbestand.Kaufdatum) || string.IsNullOrEmpty(rs.GetValue("Kaufdatum")))
                        rs.SetValue("Kaufdatum", cDep.Depotbestand.Kaufdatum);
                    if (!string.IsNullOrEmpty(cDep.Depotbestand.Kaufpreis) || string.IsNullOrEmpty(rs.GetValue("Kaufpreis")))
                        rs.SetValue("Kaufpreis", cDep.Depotbestand.Kaufpreis);
                    // Exchange with empty text reads the entry at that position and gives "" when
                    // fewer entries exist. With two stored texts, for example, xchgKurs becomes
                    // "".
                    rs.SetValue("xchgWaehrung1", cDep.Exchange(0, ""));
                    rs.SetValue("xchgWaehrung2", cDep.Exchange(1, ""));
                    rs.SetValue("xchgKurs", cDep.Exchange(2, ""));
                    rs.Update();
                }
            }
            return;
        }

        private void InsertDepot(MibelixDepotdaten cDep, MibelixUntersaldo uSaldo, int KontoID, int Index, int Typ, Db.Connection Db)
        {
            Logger.WriteLog("Depot: InsertDepot, Add " + cDep.WPName, false);
            // The new ID is the current highest ID in Depot plus one, read before the row is
            // added.
            int ID = Db.GetMax("ID", "Depot") + 1;
            using (Db.RecordSet rsDepot = new Db.RecordSet("SELECT * FROM Depot WHERE ID = 0", Db))
            {
                rsDepot.AddNew();
                rsDepot.SetLong("id", ID);
                rsDepot.SetLong("typ", Typ);
                // nr holds the running row number handed in by WriteToDatabase, counted across
                // holdings and sub-balances together.
                rsDepot.SetLong("nr", Index);
                rsDepot.SetLong("KontoID", KontoID);
                if (Typ == 0)
                {
                    rsDepot.SetValue("Anzahl", cDep.strAnzahl);
                    rsDepot.SetValue("Saldo", cDep.Saldo);
                    rsDepot.SetValue("Waehrung", cDep.Waehrung);
                    // Same rule as in UpdateDepot: a holding row carries the qualifier and code of
                    // its first sub-balance, if any.
                    if (cDep.Count > 0)
                    {
                        rsDepot.SetValue("Qualifier", cDep.Item(0).Qualifier);
                        rsDepot.SetLong("Saldo_Code", cDep.Item(0).Code);
                    }
                }
                else
                {
                    rsDepot.SetValue("Anzahl", uSaldo.Anzahl);
                    rsDepot.SetValue("Saldo", uSaldo.Betrag);
                    rsDepot.SetValue("Waehrung", uSaldo.Waehrung);
                    rsDepot.SetLong("Code", uSaldo.Code);
                    rsDepot.SetValue("Qualifier", uSaldo.Qualifier);
                    rsDepot.SetLong("Saldo_Code", uSaldo.Code);

                }
                // Unlike UpdateDepot, every descriptive field is written unconditionally here,
                // including empty values.
                rsDepot.SetValue("WKN", cDep.WKN);
                rsDepot.SetValue("ISIN", cDep.ISIN);
                rsDepot.SetValue("WPName", cDep.WPName.Length < 51 ? cDep.WPName : cDep.WPName.Substring(0, 50));
                rsDepot.SetValue("KursPreis", cDep.Kurs.Preis);
                rsDepot.SetValue("KursWaehrung", cDep.Kurs.Waehrung);
                rsDepot.SetValue("KursDatum", cDep.Kurs.Datum);
                rsDepot.SetValue("KursZeit", cDep.Kurs.Zeit);
                rsDepot.SetValue("KursBoerse", cDep.Kurs.Boerse);
                rsDepot.SetValue("WPArt", cDep.Depotbestand.Wertpapierart);
                rsDepot.SetValue("Kaufdatum", cDep.Depotbestand.Kaufdatum);
                rsDepot.SetValue("Kaufpreis", cDep.Depotbestand.Kaufpreis);
                rsDepot.SetValue("xchgWaehrung1", cDep.Exchange(0, ""));
                rsDepot.SetValue("xchgWaehrung2", cDep.Exchange(1, ""));
                rsDepot.SetValue("xchgKurs", cDep.Exchange(2, ""));
                rsDepot.Update();
            }
            return;
        }

        /// <summary>
        /// Overload for callers that do not need the new ID. The value assigned to id is dropped.
        /// </summary>
        public bool WriteOrderToDatabase(int KontoID, string Waehrung, int id, bool edit, string mt502, Db.Connection Db)
        {
            return WriteOrderToDatabase(KontoID, Waehrung, ref id, edit, mt502, Db);
        }

        /// <summary>
        /// As above; id returns the ID of the written row.
        /// </summary>
        public bool WriteOrderToDatabase(int KontoID, string Waehrung, ref int id, bool edit, string mt502, Db.Connection Db)
        {
            string sSQL;
            bool New = false;
            int flag = 0;

            try
            {
                // With MT502 text, a new MibelixMT502 replaces Order before parsing, so after a
                // failed parse Order holds that new object. The method then logs, shows a message
                // and returns false without writing. Without text, flag becomes 1 and the order
                // already set through Order is written.
                if (!string.IsNullOrEmpty(mt502))
                {
                    cMT502 = new MibelixMT502();
                    if (!cMT502.Parse(mt502))
                    {
                        Logger.WriteLog("Depot: WriteOrderToDatabase, Konnte mt502 nicht parsen", false);
                        MessageBox.Show("Ein Fehler ist aufgetreten:\r\nKonnte die mt502 Daten nicht parsen", "Depot: WriteOrderToDatabase ");
                        return false;
                    }
                }
                else
                    flag = 1;


                // Only edit with a non-zero id reopens an existing DepotOrder row. Edit with id 0
                // falls through to creating a new row.
                if (edit && id != 0)
                    sSQL = "select * from DepotOrder where ID = " + id.ToString();
                else
                {
                    sSQL = "SELECT * FROM DepotOrder WHERE ID = 0";
                    New = true;
                }
                using (Db.RecordSet rs = new Db.RecordSet(sSQL, Db))
                {
                    if (New)
                    {
                        // A new row gets the table's highest ID plus one, and that ID is passed
                        // back to the caller through id.
                        int ID = Db.GetMax("ID", "DepotOrder") + 1;
                        rs.AddNew();
                        rs.SetLong("ID", ID);
                        id = ID;
                    }
                    rs.SetLong("KontoID", KontoID);
                    rs.SetBool("Kauf", cMT502.Buy);
                    rs.SetValue("WKN", cMT502.WKN);
                    rs.SetValue("ISIN", cMT502.ISIN);
                    rs.SetValue("WPName", cMT502.WPName);
                    rs.SetValue("Boerse", cMT502.Boerse);

                    rs.SetValue("Menge", cMT502.Anzahl);
                    rs.SetValue("Kaufpreis", cMT502.Kaufpreis);
                    // Einheit follows the quantity type. FAMT gives "%" when Kaufpreis is empty
                    // and "Stk." otherwise, UNIT gives "Stk.", and any other type gives an empty
                    // unit. Waehrung is always the currency passed in.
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
                    // Orders without MT502 text get status 6 and the limit date as date. Edited
                    // orders get -1 and today. New parsed orders get today and leave the status
                    // to the caller.
                    if(flag == 1)
                    {
                        rs.SetLong("Status", 6);
                        rs.SetValue("Datum", MibelixProcs.ConvDateString2Hbci(cMT502.LimitDatum));
                    }
                    else
                    {
                        if (edit) rs.SetLong("Status", -1);
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    }
                    // Zeit is always the current time, even when Datum is taken from the limit
                    // date.
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());


                    rs.Update();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, shown in a message box and reported to the caller as
                // false.
                Logger.WriteLog("Depot: WriteOrderToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Depot: WriteOrderToDatabase ");
                return false;
            }
            return true;

        }

        /// <summary>
        /// Adds one DepotVerlauf history row for the given account and Depot row ID, dated today.
        /// Quantity and balance come from the holding when Typ is 0 and from cUSaldo otherwise, so
        /// cUSaldo must be set in that case.
        /// </summary>
        public void WriteToDepotverlauf(MibelixDepotdaten cDep, MibelixUntersaldo cUSaldo, int KontoID, int DepotID, int Typ, Db.Connection Db)
        {
            using (Db.RecordSet rsNew = new Db.RecordSet("SELECT * FROM DepotVerlauf WHERE ID = 0", Db))
            {
                Logger.WriteLog("Depot: WriteToDepotverlauf, Add " + cDep.WPName, false);
                rsNew.AddNew();

                int ID = Db.GetMax("ID", "DepotVerlauf") + 1;
                rsNew.AddNew();
                rsNew.SetLong("ID", ID);
                rsNew.SetLong("Typ", Typ);
                rsNew.SetLong("KontoID", KontoID);
                rsNew.SetLong("DepotID", DepotID);
                if (Typ == 0)
                {
                    rsNew.SetValue("Anzahl", cDep.strAnzahl);
                    rsNew.SetValue("Saldo", cDep.Saldo);
                }
                else
                {
                    rsNew.SetValue("Anzahl", cUSaldo.Anzahl);
                    rsNew.SetValue("Saldo", cUSaldo.Betrag);
                }
                rsNew.SetValue("Datum", MibelixProcs.TodayHbci());

                rsNew.Update();
            }
        }

        /// <summary>
        /// Returns the highest ID in Table plus one, the same next-ID rule the insert methods apply
        /// inline. A table whose highest ID is 41 gives 42.
        /// </summary>
        private int FindLastID(string Table, Db.Connection Db)
        {
            int id = Db.GetMax("ID", Table) + 1;
            return id;

        }

    }
    
    /// <summary>
    /// Stock details of one holding, kept as text. UpdateDepot and InsertDepot copy Wertpapierart,
    /// Kaufdatum and Kaufpreis from here into the Depot row.
    /// </summary>
    public class MibelixDepotbestand
    {
        //Tag 236       Nummer       FinTS Typ
        //Angaben Verwahrart Wertpapieren Währung        an
        public string Waehrung { get; set; }

        //Tag 237       Nummer       FinTS Typ
        //Angaben Verwahrart Wertpapieren Wertpapierart          an
        public string Wertpapierart { get; set; }
        //Tag 238       Datum        FinTS Typ
        //Angaben Verwahrart Wertpapieren Kaufdatum              an

        public string Kaufdatum { get; set; }
        //Tag 239       Betrag       FinTS Typ
        //Angaben Verwahrart Wertpapieren Kaufpreis              an

        public string Kaufpreis { get; set; }
        //Tag 241       Datum        FinTS Typ
        //Angaben Verwahrart Wertpapieren Fälligkeitsdatum       an

        public string Faelligdatum { get; set; }

        public MibelixDepotbestand()
        {
        }
    }
    /*
261 Depotdaten
K 
M



enthält

262 Konto    1


263 Depotwert    0 – N


264 Depotbestand    1


265 Kurs    1


266 Historischer Kurs    0 – N


267 Exchange Rate    0 – N
    */
    public class MibelixDepotdaten
    {
        /// <summary>
        /// One holding, with its sub-balances in mUnterSaldo and exchange-rate texts in mExchange,
        /// both read by position through Item and Exchange.
        /// </summary>
        private MibelixDepotbestand mDepotbestand;
        private MibelixKurs mKurs;
        private List<MibelixUntersaldo> mUnterSaldo;
        private List<string> mExchange;
        public MibelixKonto Konto { get; set; }
        /// <summary>
        /// Depotwert is not created by the constructor and stays null until assigned.
        /// </summary>
        public MibelixUntersaldo Depotwert { get; set; }

        public MibelixKurs Kurs
        {
            get { return mKurs; }
            set { mKurs = value; }
        }


        public MibelixDepotbestand Depotbestand
        {
            get { return mDepotbestand; }
            set { mDepotbestand = value; }
        }

        /// <summary>
        /// Anzahl and strAnzahl are independent of each other. The database methods in MibelixDepot
        /// read only strAnzahl.
        /// </summary>
        public int Anzahl { get; set; }

        public string strAnzahl { get; set; }

        public string AnzahlTyp { get; set; }

        public string Saldo { get; set; }

        public string Waehrung { get; set; }

        public string WKN { get; set; }
        public string ISIN { get; set; }

        public string WPName { get; set; }



        /// <summary>
        /// Creates every nested object except Depotwert, so the database code can reach Kurs and
        /// Depotbestand fields without checking those objects for null.
        /// </summary>
        public MibelixDepotdaten()
        {
            mUnterSaldo = new List<MibelixUntersaldo>();
            mExchange = new List<string>();
            mKurs = new MibelixKurs();
            mDepotbestand = new MibelixDepotbestand();
            Konto = new MibelixKonto();
            }
        /// <summary>
        /// Returns the number of MibelixDepotdaten entries
        /// </summary>
        public int Count
        {
            get
            {
                return mUnterSaldo.Count;
            }
        }
        /// <summary>
        /// Adds an depot entrie to the list
        /// </summary>
        public void Add(MibelixUntersaldo Dep)
        {
            mUnterSaldo.Add(Dep);
        }

        /// <summary>
        /// Returns the object for the requested index
        /// </summary>
        public MibelixUntersaldo Item(int index)
        {
            if (index > mUnterSaldo.Count)
                return null;
            else
                return mUnterSaldo[index];
        }

        /// <summary>
        /// Returns the list itself, not a copy, so adding through it changes Count and what Item
        /// returns. WriteToDatabase iterates this list.
        /// </summary>
        public List<MibelixUntersaldo> Items
        {
            get
            {
                return mUnterSaldo;
            }
        }

        /// <summary>
        /// Works both ways. Non-empty Text is appended, ind is ignored and "" is returned. Null or
        /// empty Text reads the entry at ind, or "" past the end. After Exchange(0, "EUR") and
        /// Exchange(0, "USD"), Exchange(1, "") gives "USD" and Exchange(2, "") gives "".
        /// </summary>
        public string Exchange(int ind, string Text)
        {
            if(string.IsNullOrEmpty(Text))
            { 
                if (ind < mExchange.Count)
                    return mExchange[ind];
                else
                    return "";
            }
            else
            {
                mExchange.Add(Text);
                return "";
            }
        }

        public int ExchangeCount
        {
            get { return mExchange.Count; }
        }
    }

    /// <summary>
    /// Price quote of a holding, kept as plain strings. UpdateDepot and InsertDepot copy each field
    /// into the matching Kurs column of the Depot row.
    /// </summary>
    public class MibelixKurs
    {
        public string Preis { get; set; }
        public string Waehrung { get; set; }
        public string Boerse { get; set; }
        public string Datum { get; set; }
        public string Zeit { get; set; }
        public MibelixKurs()
        {

        }
    }
}
