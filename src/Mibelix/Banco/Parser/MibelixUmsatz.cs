/*
 * Holds one account turnover from the bank parser, with its flags, dates, references, texts,
 * amounts, account, counter-account and a list of split postings. The constructor runs Init, which
 * gives every amount, account and text object a fresh instance and creates an empty split list, so
 * these members are not null after construction. Add, Count and SplittBuchungen all work on that
 * one split list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Parser
{
    public class MibelixUmsatz
    {
        public bool Vorgemerkt { get; set; }                            // Umsatz ist noch nicht verbucht
        public MibelixHbciText Name { get; set; }                           // Name 
        public MibelixHbciText Name_Original { get; set; }                  // Name Original (Name wird u.U. vorbelegt)
        public MibelixHbciText VWZ { get; set; }                            // Verwendungszweck 
        public MibelixHbciText Vwz_Original { get; set; }                   // Vewendungszweck Original (vwz wird u.U. vorbelegt)
        /// <summary>
        /// Reads VWZ on every access, so it follows later changes to VWZ and throws if VWZ has been
        /// set to null.
        /// </summary>
        public string VWZ_Sort { get { return VWZ.AsString; } }        // VWZ für Sortieroperation der Datatable(BankUms)
        public bool RegelAngewendet { get; set; }                       // trifft die Umsatzregel zu?
        public int Status { get; set; }
        public int LeseStatus { get; set; }
        public int EditStatus { get; set; }
        public int Flags { get; set; }
        public int AuftID { get; set; }
        public int UmbID   { get; set; }
        public int Steuer { get; set; }
        public int Auszug { get; set; }
        public string AuszugNr { get; set; }
        public int Seite { get; set; }
        public string Buchungsdatum { get; set; }
        public string Wertstellungsdatum { get; set; }
        public string AuswDatum { get; set; }
        public string Auftragsreferenz { get; set; }
        public string Bezugsreferenz { get; set; }
        public int Kategorie { get; set; }
        public int Kostenstelle { get; set; }
        public string KategorieString { get; set; }
        public string Key { get; set; }
        public string Ref { get; set; }
        public string BankRef { get; set; }
        public string Primanota { get; set; }
        public string Buchungstext { get; set; }
        public string Buchungskey { get; set; }
        public string BuchungsID { get; set; }
        public string Regeln { get; set; }
        public string Notiz { get; set; }
        public string GVCode { get; set; }
        public string Datei { get; set; }
        public string EndToEndID { get; set; }
        public string MandatsRef { get; set; }
        public string GlaubigerID { get; set; }
        public string SEPADaten { get; set; }
        public string LaufNr { get; set; }
        public bool IsInUms { get; set; }                               

        private MibelixSaldo mBetrag;
        private MibelixSaldo mSaldoVor;
        private MibelixSaldo mSaldoNach;
        private MibelixSaldo mSaldoSchluss;
        private MibelixSaldo mSaldoValuta;
        private MibelixSaldo mSaldoValutaZukunft;
        private MibelixSaldo mOCMT;
        private MibelixSaldo mCHGS;
        private MibelixSaldo mNetto;
        private MibelixSaldo mGebuehr;
        private MibelixKonto mKonto;
        private MibelixKonto mGegenKonto;
        /// <summary>
        /// Backing list for split postings; Init creates it and replaces it with a new empty list
        /// each time Init runs.
        /// </summary>
        private List<MibelixUmsatzSplit> mSplitt;

        public MibelixUmsatz()
        {
            // Without Init the amount, account and text members would be null and VWZ_Sort would
            // throw.
            Init();
        }

        public MibelixSaldo Betrag
        {
            get { return mBetrag; }
            set { mBetrag = value; }
        }

        /// <summary>
        /// AnfangsSaldo and SchlussSaldo are backed by mSaldoVor and mSaldoNach; like the other
        /// setters here they store the given reference unchanged, so null is accepted.
        /// </summary>
        public MibelixSaldo AnfangsSaldo
        {
            get { return mSaldoVor; }
            set { mSaldoVor = value; }
        }

        public MibelixSaldo SchlussSaldo
        {
            get { return mSaldoNach; }
            set { mSaldoNach = value; }
        }

        public MibelixSaldo Netto
        {
            get { return mNetto; }
            set { mNetto = value; }
        }
        /// <summary>
        /// Eine Gebühr, die die Bank zusätzlich zum Buchungsbetrag erhebt.
        /// </summary>
        public MibelixSaldo Gebuehr
        {
            get { return mGebuehr; }
            set { mGebuehr = value; }
        }

        public MibelixKonto Konto
        {
            get { return mKonto; }
            set { mKonto = value; }
        }

        public MibelixKonto GegenKonto
        {
            get { return this.mGegenKonto; }
            set { mGegenKonto = value; }
        }
        //--------------------------------------------------------------------------------------------------------
        // Methoden zur Verwaltung der Split-Buchungen
        //--------------------------------------------------------------------------------------------------------   
        public int Count()
        {
            // Counts the entries of the live split list, which is zero right after Init.
            return this.mSplitt.Count();
        }
        public void Add(MibelixUmsatzSplit umsSplit)
        {
            this.mSplitt.Add(umsSplit);
        }
        /// <summary>
        /// Returns the internal list itself rather than a copy, so a caller's Add, Remove or Clear
        /// on it changes what Count reports.
        /// </summary>
        public List<MibelixUmsatzSplit> SplittBuchungen()
        {
            return this.mSplitt;
        }

        /// <summary>
        /// Can be called again to reset the object: every amount, account and text member gets a
        /// new object and existing splits are dropped. Properties such as Key, Status or Vorgemerkt
        /// keep their current values.
        /// </summary>
        public void Init()
        {
            mBetrag = new MibelixSaldo ();
            mOCMT = new MibelixSaldo();
            mCHGS = new MibelixSaldo();

            mSaldoVor  = new MibelixSaldo ();
            mSaldoNach  = new MibelixSaldo ();
            mSaldoSchluss  = new MibelixSaldo ();
            mSaldoValuta  = new MibelixSaldo ();
            mSaldoValutaZukunft = new MibelixSaldo();

            mNetto  = new MibelixSaldo ();
            mGebuehr = new MibelixSaldo ();

            mKonto  = new MibelixKonto ();
            mGegenKonto  = new MibelixKonto ();

            // Name and Name_Original get separate objects, so changing one does not change the
            // other unless a caller assigns the same object to both.
            Name = new MibelixHbciText ();
            VWZ = new MibelixHbciText ();

            Name_Original = new MibelixHbciText ();
            Vwz_Original = new MibelixHbciText ();

            mSplitt = new List<MibelixUmsatzSplit>();
            // Buchungstext and GVCode start as empty strings, while the other string properties
            // stay null after construction.
            Buchungstext = "";
            GVCode = "";
            IsInUms = false;
        }
    }
}
