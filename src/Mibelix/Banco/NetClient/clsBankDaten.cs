/*
 * Holds the data loaded for banks and their accounts. clsBankDaten carries one bank's settings and
 * owns a clsKonten list. clsKonten either starts empty or fills itself from the Konten and
 * BankDaten tables in its constructor. Loading walks every Konten row in Nr order. For each row it
 * either builds a PayPal entry directly or looks up the row's BankID among the BankDaten rows to
 * decide whether to add it. Once built, the list is a plain mutable collection that forwards every
 * ICollection call to an inner List and adds lookup by index and by KontoID.
 */
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using System;

namespace Mibelix.Banco.NetClient {
    /// <summary>
    /// Beinhaltet alle Daten, die zur Bank gehören und aus der Datenbank stammen.
    /// Konten kommen aus der tKonten-Tabelle, die Bankdaten aus tBankDaten
    /// Aufträge kommen aus der EBU-Datenbank
    /// </summary>
    public class clsBankDaten {
        public clsBankDaten() {
            // The account list is created here and Konten has no setter, so callers fill it
            // through Konten.Add and cannot replace it.
            mKonten = new clsKonten();
        }
        public enum eMedium {
            Chip,
            Disk,
            None
        }
        private int mBankID = 0;
        public int BankID {
            get { return mBankID; }
            set { mBankID = value; }
        }
        private int mAnzAuftr = 0;
        public int AnzAuftr {
            get { return this.mAnzAuftr; }
            set { this.mAnzAuftr = value; }
        }
        private eMedium mMedium = eMedium.None;
        public eMedium Medium {
            get { return mMedium; }
            set { mMedium = value; }
        }
        private string mBankName = "";
        public string BankName {
            get { return mBankName; }
            set { mBankName = value; }
        }
        private string mDatei = "";
        public string Datei {
            get { return mDatei; }
            set { mDatei = value; }
        }
        private string mPIN = "";
        public string PIN {
            get { return mPIN; }
            set { mPIN = value; }
        }
        #region Konten
        private clsKonten mKonten = null;
        /// <summary>
        /// Menge der Konten, die im gesendeten Auftrag stecken
        /// </summary>
        public clsKonten Konten {
            get { return mKonten; }
        }
        #endregion
        public HbSecModus Modus { get; set; }
    }

    /// <summary>
    /// Keeps two lists: the loaded accounts, which every collection member works on, and a list of
    /// order numbers that only AddAufträge appends to.
    /// </summary>
    public class clsKonten : IEnumerable<KontoDaten>, ICollection<KontoDaten> {
        List<KontoDaten> mKonten = null;
        List<int> mAufträge = null;
        public clsKonten() {
            mKonten = new List<KontoDaten>();
            mAufträge = new List<int>();
        }
        /// <summary>
        /// Konstruktor erzeugt alle Konten aus der Datenbank
        /// </summary>
        public clsKonten(Connection db) {
            mKonten = new List<KontoDaten>();
            mAufträge = new List<int>();
            // Passing false, false keeps every PayPal account and, of the bank accounts, only
            // those whose bank runs in EBICS mode.
            LeseKonten(db, false,false);
        }
        /// <summary>
        /// Nur die Konten mit EBICS - Zugang
        /// </summary>
        public clsKonten(Connection db, bool bNurEBICS, bool bAlleKonten) {
            mKonten = new List<KontoDaten>();
            mAufträge = new List<int>();
            LeseKonten(db, bNurEBICS, bAlleKonten);
        }
        /// <summary>
        /// Appends each number in order; duplicates are kept, and a null list throws at the
        /// foreach.
        /// </summary>
        public void AddAufträge(List<int> toAdd) {
            foreach (int item in toAdd) {
                mAufträge.Add(item);
            }
        }
        private List<int> Aufträge {
            get { return mAufträge; }
        }
        /// <summary>
        /// liest die Konten und die zugehörigen Bankdaten aus der Datenbank
        /// </summary>
        private void LeseKonten(Connection db, bool bNurEBICS, bool bAlleKonten) {
            // testPos records the last step reached so the error dialog in the catch block can
            // show where loading stopped; for each row it also carries the ID, type and account
            // number.
            string testPos = "Start";
            try {
                // Rows with a negative Nr are skipped, and the ORDER BY makes the resulting list
                // follow Nr.
                RecordSet recKonten = new RecordSet("SELECT * FROM Konten WHERE Nr >= 0 ORDER BY Nr", db);
                testPos = "LeseBanken";
                // All bank rows are read once and then rescanned from the start for each account,
                // so each account costs one pass over BankDaten.
                RecordSet recBanken = new RecordSet("SELECT * FROM BankDaten", db);
                testPos = "Schleife";
                recKonten.MoveFirst();
                while (!recKonten.EOF) {
                    testPos = "LeseKonto";
                    mibelixKontoTyp Typ = (mibelixKontoTyp)recKonten.GetLong("Kontotyp");
                    string konto = recKonten.GetValue("Kontonummer");
                    string kontoname = recKonten.GetValue("Kontoname");
                    int kontoID = recKonten.GetLong("ID");
                    testPos = "ID = " + kontoID.ToString() + " Typ = " + Typ.ToString() + konto;
                    // bNurEBICS only affects PayPal accounts here. With it set, a PayPal row falls
                    // to the else branch and is kept only if it has a BankID matching a bank that
                    // passes the mode check below.
                    if (!bNurEBICS && Typ == mibelixKontoTyp.PayPal) {
                        testPos += " PayPal";
                        KontoDaten kd = new KontoDaten(konto, kontoname, kontoID);
                        kd.KontoTyp = mibelixKontoTyp.PayPal;
                        kd.Inhaber = recKonten.GetValue("Name");
                        // The PayPal credentials reuse bank columns: the password comes from
                        // Unterkonto, which also fills UnterKonto below, and the key comes from
                        // Medien.
                        kd.ApiPassword = recKonten.GetValue("Unterkonto");
                        kd.ApiKey = recKonten.GetValue("Medien");
                        kd.BLZ_Konto = recKonten.GetValue("BLZ_Konto");
                        kd.UnterKonto = recKonten.GetValue("Unterkonto");
                        mKonten.Add(kd);
                    } else {
                        int BankID = 0;
                        // wenn die bevollmaechtigtenKonten geladen werden sollen, dann muss 
                        // bNurEBICS && bAlleKonten beides true sein
                        if (recKonten.GetLong("BankID") != 0) {
                            BankID = recKonten.GetLong("BankID");
                            recBanken.MoveFirst();
                            while (!recBanken.EOF) {
                                // An account is added once for each BankDaten row whose ID
                                // matches; with no matching row it is not added at all.
                                if (BankID == recBanken.GetLong("ID")) {
                                    int modus = recBanken.GetLong("Sicherheitsmodus");
                                    // Example: a bank row whose Sicherheitsmodus equals
                                    // HbSecModus.EBICS lets its accounts through in every call,
                                    // while a bank in any other mode only does so when bAlleKonten
                                    // is true.
                                    if (bAlleKonten || modus == (int)HbSecModus.EBICS) {
                                        testPos += " EBICS";
                                        KontoDaten kd = new KontoDaten(konto, kontoname, kontoID);
                                        kd.BankID = BankID;
                                        kd.Inhaber = recKonten.GetValue("Name");
                                        kd.BLZ_Konto = recKonten.GetValue("BLZ_Konto");
                                        kd.IBAN = recKonten.GetValue("IBAN");
                                        kd.BIC = recKonten.GetValue("BIC");
                                        kd.UnterKonto = recKonten.GetValue("Unterkonto");
                                        kd.KontoFlags = recKonten.GetLong("Flags");

                                        kd.Saldo = recKonten.GetValue("Saldo");
                                        try {
                                            string s = recKonten.GetValue("SaldoDatum");
                                            if (s.Length != 8)
                                                kd.SaldoStand = recKonten.GetValue("SaldoDatum");
                                        } catch {
                                        }
                                        kd.KontoWährung = recKonten.GetValue("Kontowährung");
                                        kd.Medien = recKonten.GetValue("Medien");

                                        mKonten.Add(kd);
                                    }
                                }
                                recBanken.MoveNext();
                            }
                        }
                    }
                    recKonten.MoveNext();
                }
            } catch (Exception ex) {
                // Any failure ends loading at that point. Accounts added before it stay in the
                // list, and the constructor still returns after showing the position and the
                // exception.
                System.Windows.Forms.MessageBox.Show("Pos = " + testPos + "\r\n" + ex.ToString(), "LeseKonten");
            }
        }
        /// <summary>
        /// gibt das Konto per Index der Liste zurück
        /// </summary>

        public KontoDaten Item(int Index) {
            // The index follows load order; an index outside 0 to Count-1 makes the List indexer
            // throw ArgumentOutOfRangeException.
            return mKonten[Index];
        }

        /// <summary>
        /// gibt das Konto per KontoID zurück
        /// </summary>
        public KontoDaten ItemById(int KontoID) {
            // Linear search that returns the first account with this KontoID, or null when none
            // matches.
            foreach (KontoDaten item in this.mKonten) {
                if (item.KontoID == KontoID)
                    return item;
            }
            return null;
        }

        #region netter IEnumerator
        public IEnumerator<KontoDaten> GetEnumerator() {
            return this.mKonten.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.mKonten.GetEnumerator();
        }

        public void Add(KontoDaten item) {
            this.mKonten.Add(item);
        }

        public void Clear() {
            this.mKonten.Clear();
        }

        public bool Contains(KontoDaten item) {
            return this.mKonten.Contains(item);
        }

        public void CopyTo(KontoDaten[] array, int arrayIndex) {
            this.mKonten.CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return this.mKonten.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public bool Remove(KontoDaten item) {
            return this.mKonten.Remove(item);
        }

        #endregion
    }
}
