/*
 * Holds one banking order and what the bank sent back for it: the request and response messages,
 * the order code, TAN, overall status, collected status and response segments, parsed transaction
 * lists, and raw mt940, mt942 and camt strings. MibelixResponse fills in the response side while
 * parsing. It appends to StatusSegmente and AntwortSegmente and sets Status, DoAufsetzPunkt, the
 * transaction lists and camt. The parameterless constructor leaves Zugang null and GVCode at its
 * default value, and the one that takes only access data also leaves GVCode at its default.
 */
using System;
using System.Collections.Generic;

using Mibelix.Banco.Hbci;
using Mibelix.Banco.Hbci.Network;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace Mibelix.Banco.Hbci
{
    public class MibelixAuftrag
    {
        private MibelixZugang Zugang;
        #region Eigenschaften
        
        public MibelixNachricht AntwortNachricht { get; set; }
        public MibelixNachricht AuftragsNachricht { get; set; }
        public List<Mibelix.Banco.Parser.MibelixUmsatz> UmsaetzeSparkonto { get; set; }
        public List<Mibelix.Banco.Parser.MibelixUmsatz> UmsaetzeKreditkartenKonto { get; set; }
        public GVCodes GVCode { get; set; }
        public String Text { get; set; }
        public string TAN { get; set; }
        public MibelixAuftragsStatus Status { get; set; }
        public string mt940 { get; set; }
        public string mt942 { get; set; }
        public string camt { get; set; }
        public bool DoAufsetzPunkt
        {
            get;
            set;
        }
        public bool HasTanSCA { get; set; } = false;
        /// <summary>
        /// The two segment lists are readonly and exposed only through getters, so parsing code
        /// adds to these same instances rather than replacing them.
        /// </summary>
        private readonly List<MibelixStatusSegment> m_StatusSegmente = new List<MibelixStatusSegment>();
        private readonly List<MibelixSegment> m_AntwortSegmente = new List<MibelixSegment>();
        /// <summary>
        /// Starts as an empty order-data object, so AuftragsDaten stays non-null unless a
        /// constructor or the setter passes in null.
        /// </summary>
        private MibelixAuftragsDaten m_AuftragsDaten= new MibelixAuftragsDaten();
       
        #endregion
       
        #region Konstruktoren

        public MibelixAuftrag() { }

        public MibelixAuftrag(MibelixZugang ZugangsDaten)
        {
            this.Zugang = ZugangsDaten;
        }

        public MibelixAuftrag(GVCodes gv, MibelixZugang ZugangsDaten)
        {
            this.GVCode = gv;
            this.Zugang = ZugangsDaten;
        }

        public MibelixAuftrag(GVCodes gv, MibelixZugang ZugangsDaten,MibelixAuftragsDaten Auftrag, MibelixBPD bpd)
        {
            this.GVCode = gv;
            this.Zugang = ZugangsDaten;
            this.m_AuftragsDaten = Auftrag;
            // Copies the SEPA pain descriptor from the bank parameters into the access data; both
            // ZugangsDaten and bpd must be non-null or this line throws.
            this.Zugang.SepaPainDescriptor = bpd.SepaPainDescriptor;
        }
        #endregion

        #region 
        public MibelixAuftragsDaten AuftragsDaten
        {
            get { return m_AuftragsDaten; }
            set { m_AuftragsDaten = value; }
        }
       
        public List<MibelixStatusSegment> StatusSegmente {
            get
            {
                return this.m_StatusSegmente;
            }
        }
        public List<MibelixSegment> AntwortSegmente
        {
            get
            {
                return this.m_AntwortSegmente;
            }
        }
        #endregion
        #region Auftrag generieren
        public bool generiereAuftrag = true;
        internal void GeneriereAuftrag(MibelixSendData SendData)
        {

        }

        #endregion

        #region Generierung verschiedener Transaktionen

        /// <summary>
        /// Nur intern
        /// </summary>
        private MibelixSegment GetSepaSegmente(GVCodes GVCode)
        {
            MibelixSegment retVal = null;
          
            return retVal;

        }
        #endregion
    }
}
