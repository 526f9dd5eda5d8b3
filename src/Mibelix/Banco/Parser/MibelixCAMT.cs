/*
 * Converts ISO 20022 camt bank messages into MibelixUmsatz records and exports booked records as
 * camt.053 XML. Reading cuts the decoded text into Document blocks with GetNextXMLBlock and
 * detects camt.052, 053 or 054 by root element names. It passes the elements to ParseCAMT052, 053
 * or 054, which fill records through the GetUmsatzDaten helpers and append them to the shared
 * m_Umsaetze list; GetCAMTUms also groups each block's records and raises GetAuftraege. Export
 * writes one statement for a whole RecordSet and ExportBuchungstag one per booking day. Both first
 * set xNSCamt, sepaDoc and m_DB, then build through GetCAMTHeader, GetAccount, a balance builder
 * and GetTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using System.IO;
using System.Windows.Forms;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Keeps the read position, the parsed records and the export document in fields, so calls on
    /// one instance share them; a second parse on the same instance, for example, continues from
    /// mPos where the first one stopped.
    /// </summary>
    public class MibelixCAMT
    {
        /// <summary>
        /// Records appended by every parser in document order; GetCAMTUms groups are index ranges
        /// into this list, and Close empties it.
        /// </summary>
        List<MibelixUmsatz> m_Umsaetze;
        /// <summary>
        /// Account filter from the two-argument constructor. When it is non-empty, ParseCAMT052 and
        /// ParseCAMT054 stop at the first Acct with another IBAN, and ParseCAMT053 skips elements
        /// until the next Acct.
        /// </summary>
        string _IBAN = "";
        /// <summary>
        /// Last non-opening balance text seen by ParseCAMT052, which clears it at its start;
        /// doParseCAMTUms uses it as SaldoNach when the group's first record has no closing
        /// balance.
        /// </summary>
        string sSaldoEnd = "";
        /// <summary>
        /// Group built for the current block in doParseCAMTUms and handed to GetAuftraege; every
        /// block gets a new object.
        /// </summary>
        MibelixCAMTUms camtUms = new MibelixCAMTUms();
        /// <summary>
        /// Character offset into the decoded text where GetNextXMLBlock starts searching. It only
        /// moves forward and is never reset, so a later parse on the same instance begins behind
        /// the last block already read.
        /// </summary>
        int mPos = 0;
        /// <summary>
        /// Number of files written by the most recent ExportBuchungstag call, reported through
        /// AnzahlBuchungstage.
        /// </summary>
        int mAnzFiles = 0;

        /// <summary>
        /// Namespace of the xsi prefix declared on the exported Document root; the same value names
        /// the schemaLocation attribute.
        /// </summary>
        const string SEPA_XML_SCHEMA  = "http://www.w3.org/2001/XMLSchema-instance";
	    const string SEPA_DECLARATION = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
	
	    /// <summary>
	    /// camt.053 namespace of every exported element. Export and ExportBuchungstag set it before
	    /// GetCAMTHeader, GetAccount, the balance builders and GetTransaction run, because all of
	    /// them build element names from it.
	    /// </summary>
	    XNamespace	xNSCamt;
        /// <summary>
        /// Document being exported; ExportBuchungstag writes it out and replaces it for each new
        /// booking day.
        /// </summary>
        XDocument sepaDoc;
        XNamespace xNS;

        // Abweichende Bankleitzahl der 18XX

        private const string BLZ_1822 = "50050222";
        private const string BLZ_1882_2 = "50050201";
        /// <summary>
        /// Bank code that switches ParseCAMT052 to GetUmsatzDatenDKB for the entries of that
        /// account.
        /// </summary>
        private const string BLZ_DKB = "12030000";

        /// <summary>
        /// Database for the lookups in GetAccount and GetKontoInfo; the export methods assign it
        /// before any lookup.
        /// </summary>
        Connection m_DB;
        /// <summary>
        /// True only while ExportBuchungstag runs; GetBalanceBuchungstag then adds the CLBD type
        /// even when no later booking day follows.
        /// </summary>
        bool bExportBuchungstag = false;

        public MibelixCAMT()
        {
            Init();
        }

        /// <summary>
        /// Parses at once. The bool result of doParseCAMT is discarded, so the outcome shows only
        /// in Count and Umsaetze, and records parsed before a failing block remain.
        /// </summary>
        public MibelixCAMT(string sCAMT)
        {
            Init();
            doParseCAMT(sCAMT);
        }

        /// <summary>
        /// _IBAN is assigned before parsing so that the account filter applies to every block of
        /// sCAMT.
        /// </summary>
        public MibelixCAMT(string sCAMT, string IBAN)
        {
            Init();
            _IBAN = IBAN;
            doParseCAMT(sCAMT);
        }

        /// <summary>
        /// Shared by all constructors so that the record list exists before any parse adds to it.
        /// </summary>
        private void Init()
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            Logger.CheckIfLog(false);
        }

        /// <summary>
        /// Only empties the record list; mPos and the export fields keep their values.
        /// </summary>
        public void Close()
        {
            m_Umsaetze.Clear();
        }

        public int Count
        {
            get { return m_Umsaetze.Count; }
        }

        /// <summary>
        /// Index into the parsed records in document order; an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public MibelixUmsatz Umsatz(int iUms)
        {
            return m_Umsaetze[iUms];
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so changes made through it also change
        /// Count and Umsatz.
        /// </summary>
        public List<MibelixUmsatz> Umsaetze
        {
            get
            {
                return m_Umsaetze;
            }
        }

        /// <summary>
        /// One file is written per booking-day group, so this is the day count of the last
        /// ExportBuchungstag; that method resets it to zero at its start.
        /// </summary>
        public int AnzahlBuchungstage
        {
            get
            {
                return mAnzFiles;
            }
        }

        /// <summary>
        /// Subscribe to GetAuftraege before calling, because groups are announced during parsing.
        /// The records also stay in Umsaetze afterwards, and the success flag of doParseCAMTUms is
        /// not passed back.
        /// </summary>
        public void GetCAMTUms(string sCAMT)
        {
            doParseCAMTUms(sCAMT);
        }

        /// <summary>
        /// Parses each message block in the text, groups its new records into an MibelixCAMTUms
        /// with name, account and balances, and raises GetAuftraege once per block. Any exception
        /// returns false, and records parsed before it stay in the list.
        /// </summary>
        private bool doParseCAMTUms(string sCAMT)
        {
            bool bCAMT053 = false;
            string CAMT = "";

            XDocument xd;
            MibelixUmsatz ums = new MibelixUmsatz();

            int anbegin;

            // The whole input is decoded once; GetNextXMLBlock then cuts the Document blocks out
            // of the decoded text.
            sCAMT = clsGlobal.DecodeText(sCAMT);

            IEnumerable<XElement> xE;

            try
            {

                CAMT = GetNextXMLBlock(sCAMT);

                while (CAMT != "")
                {
                    // Marks where this block's records will start in the shared list, so the group
                    // below takes only the records that this block adds.
                    anbegin = m_Umsaetze.Count();

                    camtUms = new MibelixCAMTUms();
                    // Keeps the raw block text with the group, so event handlers receive the XML
                    // along with the parsed records.
                    camtUms.XML = CAMT;

                    // Malformed XML throws here, and the catch turns that into false; groups
                    // raised for earlier blocks stay announced.
                    xd = XDocument.Parse(CAMT);
                    xNS = xd.Root.Name.Namespace;
                    // camt.052 reports are tried first. If neither a report nor a statement root
                    // exists, the whole call ends with false after the groups of earlier blocks
                    // were already raised.
                    xE = xd.Descendants().Where(p => p.Name.LocalName == "BkToCstmrAcctRpt");
                    if (xE.Count() == 0)
                    {
                        xE = xd.Descendants().Where(p => p.Name.LocalName == "BkToCstmrStmt");
                        if (xE.Count() == 0) return false;
                        bCAMT053 = true;
                    }

                    // The statement flag can also be set here when only Stmt elements exist; the
                    // elements passed on are all Rpt or all Stmt elements of the block.
                    xE = xd.Descendants().Where(p => p.Name.LocalName == "Rpt");
                    if (xE.Count() == 0)
                    {
                        xE = xd.Descendants().Where(p => p.Name.LocalName == "Stmt");
                        if (xE.Count() == 0) return false;
                        bCAMT053 = true;
                    }
                    // The parser receives a fresh record and fills it with the opening balance and
                    // the first entry, so the balances end up on the block's first record.
                    ums = new MibelixUmsatz();
                    if (bCAMT053)
                        ParseCAMT053(xE, ums);
                    else
                        ParseCAMT052(xE, ums);

                    // Reads the first record this block added; a block that added none is
                    // skipped and the next block is read.
                    if (m_Umsaetze.Count <= anbegin)
                    {
                        CAMT = GetNextXMLBlock(sCAMT);
                        continue;
                    }
                    // Name, account and balances of the group come from the block's first record.
                    // The parsers attach the opening balance only to that record, because each
                    // stored record is replaced by a new object.
                    camtUms.Name = m_Umsaetze[anbegin].Name.GetAll('\t');
                    camtUms.IBAN = m_Umsaetze[anbegin].Konto.IBAN;
                    camtUms.BIC = m_Umsaetze[anbegin].Konto.BIC;

                    camtUms.SaldoVor = m_Umsaetze[anbegin].AnfangsSaldo.Wert;
                    // Without a closing balance on that record, the sSaldoEnd field is used.
                    // ParseCAMT053 keeps its closing balance in a local variable of the same name,
                    // so only ParseCAMT052 refreshes the field.
                    if (string.IsNullOrEmpty(m_Umsaetze[anbegin].SchlussSaldo.Wert))
                        camtUms.SaldoNach = sSaldoEnd;
                    else
                        camtUms.SaldoNach = m_Umsaetze[anbegin].SchlussSaldo.Wert;

                    // Every record from anbegin to the end of the list belongs to this block.
                    for (int i = anbegin; i < m_Umsaetze.Count; i++)
                    {
                        camtUms.Umsaetze.Add(m_Umsaetze[i]);
                    }

                    camtUms.Count = camtUms.Umsaetze.Count;

                    // Without subscribers the group is built and dropped; its records still remain
                    // in the shared list.
                    if (GetAuftraege != null)
                    {
                        GetAuftraege(camtUms);
                    }

                    CAMT = GetNextXMLBlock(sCAMT);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Receives one group for each Document block that produced at least one record.
        /// </summary>
        public delegate void GetAuftraegeEventHandler(MibelixCAMTUms ums);

        public event GetAuftraegeEventHandler GetAuftraege;

        /// <summary>
        /// Sends each Document block to ParseCAMT054, ParseCAMT053 or ParseCAMT052 depending on its
        /// root elements. It returns false when a block has none of the known roots or when parsing
        /// throws; records from earlier blocks stay in m_Umsaetze. The bool results of the parsers
        /// are not checked.
        /// </summary>
        private bool doParseCAMT(string sCAMT)
        {
            bool bCAMT053 = false;
            bool bBenachrichtigung = false;
            string CAMT = "";

            XDocument xd;
            MibelixUmsatz ums = new MibelixUmsatz();

            sCAMT = clsGlobal.DecodeText(sCAMT);

            IEnumerable<XElement> xE;

            try
            {
                CAMT = GetNextXMLBlock(sCAMT);

                while (CAMT != "")
                {
                    // Malformed XML throws and ends the whole call with false through the catch.
                    xd = XDocument.Parse(CAMT);
                    xNS = xd.Root.Name.Namespace;

                    // A notification root selects camt.054. Its elements are passed on unchanged,
                    // and ParseCAMT054 walks all their descendants; the other two parsers receive
                    // Rpt or Stmt elements instead.
                    xE = xd.Descendants().Where(p => p.Name.LocalName == "BkToCstmrDbtCdtNtfctn");
                    if (xE.Count() > 0)
                    {
                        bBenachrichtigung = true;
                    }

                    else
                    {
                        xE = xd.Descendants().Where(p => p.Name.LocalName == "BkToCstmrAcctRpt");
                        if (xE.Count() == 0)
                        {
                            xE = xd.Descendants().Where(p => p.Name.LocalName == "BkToCstmrStmt");
                            if (xE.Count() == 0) return false;
                            bCAMT053 = true;
                        }

                        // Same root tests as in doParseCAMTUms; a block with neither Rpt nor Stmt
                        // ends the call with false.
                        xE = xd.Descendants().Where(p => p.Name.LocalName == "Rpt");
                        if (xE.Count() == 0)
                        {
                            xE = xd.Descendants().Where(p => p.Name.LocalName == "Stmt");
                            if (xE.Count() == 0) return false;
                            bCAMT053 = true;
                        }
                    }
                    ums = new MibelixUmsatz();
                    if (bBenachrichtigung)
                        ParseCAMT054(xE, ums);
                    else if (bCAMT053)
                        ParseCAMT053(xE, ums);
                    else
                        ParseCAMT052(xE, ums);

                    // Through mPos, the next search starts behind the closing tag of this block.
                    CAMT = GetNextXMLBlock(sCAMT);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the direct children of each report in document order. Acct sets the account
        /// context, Bal fills the opening or closing balance, and each Ntry is read into the
        /// current record, which is stored once it has an amount. It also returns true when the
        /// account filter stops the walk early; any exception returns false and keeps the records
        /// already added.
        /// </summary>
        private bool ParseCAMT052(IEnumerable<XElement> xE, MibelixUmsatz ums)
        {
            string IBAN = "";
            string BIC = "";
            string sWaehrung = "";
            string BBalance = "";
            string BBalanceDatum = "";

            bool bSaldoFinal = false;
            bool bDKB = false;

            // Cleared on every call, so a closing balance from an earlier block is not reused.
            sSaldoEnd = "";
            // NONREF is the starting reference of every record this method creates.
            ums.Ref = "NONREF";
            try
            {
                foreach (XElement element in xE.Elements())
                {
                    switch (element.Name.LocalName)
                    {
                        case "Acct":
                            GetKonto(element, ref IBAN, ref BIC, ref sWaehrung);
                            // A report for another account ends the whole walk, including all
                            // later reports passed in the same call.
                            if (!string.IsNullOrEmpty(_IBAN))
                            {
                                if (_IBAN != IBAN)
                                {
                                    return true;
                                }
                            }
                            // Characters 4 to 11 of a 22-character IBAN are its bank code part,
                            // the eight digits after the country code and the two check digits.
                            // Any other length clears both flags.
                            if (IBAN.Length == 22)
                            {
                                if (IBAN.Substring(4,8) == BLZ_1822 || IBAN.Substring(4, 8) == BLZ_1882_2)
                                {
                                    // For the BLZ_1822 and BLZ_1882_2 codes, a balance is copied
                                    // onto every record stored afterwards.
                                    bSaldoFinal = true;
                                    sSaldoEnd = "";
                                }
                                else
                                    bSaldoFinal = false;

                                // Entries of the BLZ_DKB account are read by GetUmsatzDatenDKB
                                // instead of GetUmsatzDaten.
                                if (IBAN.Substring(4, 8) == BLZ_DKB)
                                    bDKB = true;
                                else
                                    bDKB = false;
                            }
                            else
                            {
                                bSaldoFinal = false;
                                bDKB = false;
                            }
                            break;

                        case "Bal":
                            // A Bal is read only while the current record lacks an opening balance
                            // or no closing balance has been seen yet.
                            if (ums.AnfangsSaldo.Wert == "" || sSaldoEnd == "")
                            {
                                // The amount gets comma decimals and is normalised by
                                // FormatBetrag. Only a non-zero amount gets a minus for DBIT, so a
                                // zero balance stays unsigned; for example 120.50 becomes 120,50
                                // before FormatBetrag, and with DBIT a minus is put in front of
                                // the formatted value.
                                BBalance = clsGlobal.GetInnerText(element, "Amt").Replace('.', ',');
                                BBalance = MibelixProcs.FormatBetrag(BBalance);
                                if (MibelixProcs.BetragWert(BBalance) != 0)
                                {
                                    if (clsGlobal.GetInnerText(element, "CdtDbtInd") == "DBIT")
                                        BBalance = "-" + BBalance;
                                }
                                // Removing the dashes turns a yyyy-MM-dd date into yyyyMMdd.
                                BBalanceDatum = clsGlobal.GetInnerText(element, "Dt").Replace("-", "");
                                // PRCD and OPBD both count as the opening balance; every other
                                // code is taken as closing.
                                if (clsGlobal.GetInnerText(element, "Cd") == "PRCD")
                                {
                                    ums.AnfangsSaldo.Wert = BBalance;
                                    ums.AnfangsSaldo.Datum = BBalanceDatum;
                                }
                                else if (clsGlobal.GetInnerText(element, "Cd") == "OPBD")
                                {
                                    ums.AnfangsSaldo.Wert = BBalance;
                                    ums.AnfangsSaldo.Datum = BBalanceDatum;
                                }
                                else
                                {
                                    // Stored in the field even without bSaldoFinal, for the
                                    // fallback in doParseCAMTUms.
                                    sSaldoEnd = BBalance;

                                    if (bSaldoFinal)
                                    {
                                        ums.SchlussSaldo.Wert = BBalance;
                                        ums.SchlussSaldo.Datum = BBalanceDatum;
                                    }
                                }
                            }


                            break;

                        case "AcctSvcrRef":
                            ums.BankRef = element.Value;
                            break;

                        case "Ntry":
                            // Entry fields are read into the current record. A record is stored
                            // only once it has an amount; otherwise the same object keeps
                            // collecting fields from the next Ntry.
                            if (bDKB)
                                GetUmsatzDatenDKB(element, ums);
                            else
                                GetUmsatzDaten(element, ums);
                            ums.Konto.IBAN = IBAN;
                            ums.Konto.BIC = BIC;
                            ums.Konto.Waehrung = sWaehrung;
                            if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                            {
                                // A record without purpose text carries its booking text as
                                // purpose instead.
                                if (string.IsNullOrEmpty(ums.VWZ.AsString))
                                    ums.VWZ.Add(ums.Buchungstext);
                                // When bSaldoFinal is set, the last balance read is copied,
                                // whichever code it had.
                                if (bSaldoFinal)
                                {
                                    ums.SchlussSaldo.Wert = BBalance;
                                    ums.SchlussSaldo.Datum = BBalanceDatum;
                                }
                                // A new object replaces the stored one, so later fields never
                                // change a record already in the list; only the first record keeps
                                // the opening balance.
                                m_Umsaetze.Add(ums);
                                ums = new MibelixUmsatz();
                                ums.Ref = "NONREF";
                            }
                            break;
                        // Handled like Ntry, for a TxDtls element that is a direct child of the
                        // report.
                        case "TxDtls":
                            if (bDKB)
                                GetUmsatzDatenDKB(element, ums);
                            else
                                GetUmsatzDaten(element, ums);
                            ums.Konto.IBAN = IBAN;
                            ums.Konto.BIC = BIC;
                            ums.Konto.Waehrung = sWaehrung;
                            if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                            {
                                if (string.IsNullOrEmpty(ums.VWZ.AsString))
                                    ums.VWZ.Add(ums.Buchungstext);
                                if (bSaldoFinal)
                                {
                                    ums.SchlussSaldo.Wert = BBalance;
                                    ums.SchlussSaldo.Datum = BBalanceDatum;
                                }
                                m_Umsaetze.Add(ums);
                                ums = new MibelixUmsatz();
                                ums.Ref = "NONREF";
                            }
                            break;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks every descendant of the statements in document order. Acct sets the account and
        /// the filter flag, LglSeqNb the statement number and Bal the opening balance. Each Ntry
        /// yields one record per TxDtls inside it, filled by GetUmsatzDaten053 and completed with
        /// the account, dates and amount of the entry. An exception returns false and keeps the
        /// records already added.
        /// </summary>
        private bool ParseCAMT053(IEnumerable<XElement> xE, MibelixUmsatz ums)
        {
            string IBAN = "";
            string BIC = "";
            string sWaehrung = "";
            string sBetrag = "";
            string sbuchungsdatum = "";
            string swertstellungsdatum = "";
            bool bAndererKonto = false;
            string sSaldoEnd = "";
            string sSaldoDat = "";
            string sAuszugNr = "";
            bool bCredit = false;
            string sDebit = "";


            ums.Ref = "NONREF";
            try
            {
                foreach (XElement element in xE.Descendants())
                {
                    sDebit = element.Name.LocalName;
                    // While the filter flag is set, everything up to the next Acct is skipped.
                    // Statements of other accounts add no records, but later matching statements
                    // in the same call still do.
                    if (bAndererKonto && element.Name.LocalName != "Acct")
                        continue;
                    switch (element.Name.LocalName)
                    {
                        case "Acct":
                            GetKonto(element, ref IBAN, ref BIC, ref sWaehrung);
                            bAndererKonto = false;
                            if (!string.IsNullOrEmpty(_IBAN))
                            {
                                if (_IBAN != IBAN)
                                {
                                    bAndererKonto = true;
                                }
                            }
                            break;

                        case "LglSeqNb":
                            // The number is put on the record being built, so only the next record
                            // stored carries it.
                            sAuszugNr = element.Value;
                            // Numbers longer than nine characters are shortened: one starting with
                            // 20 loses its first four characters, any other keeps its last nine.
                            // For example 2000000015 gives 000015 and 1234567890AB gives
                            // 4567890AB; shorter values stay as they are.
                            if (sAuszugNr.Length > 9)
                            {
                                if (sAuszugNr.Substring(0, 2) == "20")
                                    ums.AuszugNr = sAuszugNr.Substring(4);
                                else
                                    ums.AuszugNr = sAuszugNr.Substring(sAuszugNr.Length - 9, 9);
                            }
                            else
                                ums.AuszugNr = sAuszugNr;
                            break;

                        case "Bal":
                            // Only PRCD becomes the opening balance here. Unlike ParseCAMT052,
                            // OPBD is not checked, and other codes go to local variables.
                            if (ums.AnfangsSaldo.Wert == "" || sSaldoEnd == "")
                            {
                                sBetrag = clsGlobal.GetInnerText(element, "Amt").Replace('.', ',');
                                sBetrag = MibelixProcs.FormatBetrag(sBetrag);
                                if (MibelixProcs.BetragWert(sBetrag) != 0)
                                {
                                    if (clsGlobal.GetInnerText(element, "CdtDbtInd") == "DBIT")
                                        sBetrag = "-" + sBetrag;
                                }
                                sbuchungsdatum = clsGlobal.GetInnerText(element, "Dt").Replace("-", "");
                                if (clsGlobal.GetInnerText(element, "Cd") == "PRCD")
                                {
                                    ums.AnfangsSaldo.Wert = sBetrag;
                                    ums.AnfangsSaldo.Datum = sbuchungsdatum;
                                }
                                else
                                {
                                    sSaldoEnd = sBetrag;
                                    sSaldoDat = sbuchungsdatum;
                                }
                            }


                            break;

                        case "Ntry":
                            // NtryDtls comes before its own descendants in this walk, so the
                            // records for its TxDtls are built from the amount, sign and dates of
                            // the entry read so far. Child elements visited afterwards no longer
                            // change those records.
                            foreach (XElement kind in element.Descendants())
                            {
                                if (kind.Name.LocalName == "Amt")
                                {
                                    // The currency comes from the Ccy attribute; an Amt without
                                    // that attribute throws and ends the parse with false. The
                                    // amount text is taken from the entry through GetInnerText.
                                    sWaehrung = kind.Attribute("Ccy").Value;
                                    sBetrag = clsGlobal.GetInnerText(element, "Amt").Replace('.', ',');
                                    sBetrag = MibelixProcs.FormatBetrag(sBetrag);
                                }
                                else if (kind.Name.LocalName == "CdtDbtInd")
                                {
                                    if (kind.Name.LocalName == "CdtDbtInd")
                                    {
                                        // Any value other than CRDT counts as debit and puts a
                                        // minus in front of the entry amount.
                                        if (kind.Value == "CRDT")
                                            bCredit = true;
                                        else
                                        {
                                            bCredit = false;
                                            sBetrag = "-" + sBetrag;
                                        }
                                    }
                                }
                                else if (kind.Name.LocalName == "BookgDt")
                                    sbuchungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                                else if (kind.Name.LocalName == "ValDt")
                                    swertstellungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                                else if (kind.Name.LocalName == "NtryDtls")
                                {
                                    foreach (XElement tx in kind.Descendants())
                                    {
                                        if (tx.Name.LocalName == "TxDtls")
                                        {
                                            // bCredit carries the direction of the entry into
                                            // GetUmsatzDaten053, which uses it when the
                                            // transaction has no indicator of its own.
                                            GetUmsatzDaten053(tx, ums, bCredit);

                                            ums.Konto.IBAN = IBAN;
                                            ums.Konto.BIC = BIC;
                                            ums.Konto.Waehrung = sWaehrung;
                                            ums.Buchungsdatum = sbuchungsdatum;
                                            ums.Wertstellungsdatum = swertstellungsdatum;
                                            // The entry amount is used when the transaction
                                            // brought none, a blank one or only a minus.
                                            // GetUmsatzDaten053 leaves that lone minus when it
                                            // signs an empty amount for a debit. Example: a debit
                                            // entry of 12,50 whose TxDtls has no AmtDtls ends up
                                            // with -12,50 here.
                                            if (ums.Betrag.Wert == null)
                                                ums.Betrag.Wert = sBetrag;
                                            else if (ums.Betrag.Wert.Trim().Length < 1)
                                                ums.Betrag.Wert = sBetrag;
                                            else if (ums.Betrag.Wert.Trim() == "-")
                                                ums.Betrag.Wert = sBetrag;

                                            if (string.IsNullOrEmpty(ums.VWZ.AsString))
                                                ums.VWZ.Add(ums.Buchungstext);

                                            // Each TxDtls gives its own record; an entry without
                                            // NtryDtls or TxDtls adds none.
                                            m_Umsaetze.Add(ums);
                                            ums = new MibelixUmsatz();
                                            ums.Ref = "NONREF";
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch     
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads camt.054 notifications the same way ParseCAMT053 reads statements, walking all
        /// descendants of the notification elements. The account filter differs: an Acct whose IBAN
        /// is not _IBAN ends the whole walk with true instead of skipping to the next account.
        /// </summary>
        private bool ParseCAMT054(IEnumerable<XElement> xE, MibelixUmsatz ums)
        {
            string IBAN = "";
            string BIC = "";
            string sWaehrung = "";
            string sBetrag = "";
            string sbuchungsdatum = "";
            string swertstellungsdatum = "";
            string sSaldoEnd = "";
            string sSaldoDat = "";
            string sAuszugNr = "";
            bool bCredit = false;
            string sDebit = "";


            ums.Ref = "NONREF";
            try
            {
                foreach (XElement element in xE.Descendants())
                {
                    sDebit = element.Name.LocalName;
                    switch (element.Name.LocalName)
                    {
                        case "Acct":
                            GetKonto(element, ref IBAN, ref BIC, ref sWaehrung);
                            if (!string.IsNullOrEmpty(_IBAN))
                            {
                                if (_IBAN != IBAN)
                                {
                                    return true;
                                }
                            }
                            break;

                        case "LglSeqNb":
                            // The statement number goes onto the record being built and is
                            // shortened by the same rule as in ParseCAMT053.
                            sAuszugNr = element.Value;
                            if (sAuszugNr.Length > 9)
                            {
                                if (sAuszugNr.Substring(0, 2) == "20")
                                    ums.AuszugNr = sAuszugNr.Substring(4);
                                else
                                    ums.AuszugNr = sAuszugNr.Substring(sAuszugNr.Length - 9, 9);
                            }
                            else
                                ums.AuszugNr = sAuszugNr;
                            break;

                        case "Bal":
                            // Only a PRCD balance is stored on the record; other codes stay in
                            // local variables.
                            if (ums.AnfangsSaldo.Wert == "" || sSaldoEnd == "")
                            {
                                sBetrag = clsGlobal.GetInnerText(element, "Amt").Replace('.', ',');
                                sBetrag = MibelixProcs.FormatBetrag(sBetrag);
                                if (MibelixProcs.BetragWert(sBetrag) != 0)
                                {
                                    if (clsGlobal.GetInnerText(element, "CdtDbtInd") == "DBIT")
                                        sBetrag = "-" + sBetrag;
                                }
                                sbuchungsdatum = clsGlobal.GetInnerText(element, "Dt").Replace("-", "");
                                if (clsGlobal.GetInnerText(element, "Cd") == "PRCD")
                                {
                                    ums.AnfangsSaldo.Wert = sBetrag;
                                    ums.AnfangsSaldo.Datum = sbuchungsdatum;
                                }
                                else
                                {
                                    sSaldoEnd = sBetrag;
                                    sSaldoDat = sbuchungsdatum;
                                }
                            }


                            break;

                        case "Ntry":
                            // Entry values are collected before NtryDtls is reached, and each
                            // TxDtls inside it becomes one record that uses those values as
                            // fallback.
                            foreach (XElement kind in element.Descendants())
                            {
                                if (kind.Name.LocalName == "Amt")
                                {
                                    sWaehrung = kind.Attribute("Ccy").Value;
                                    sBetrag = clsGlobal.GetInnerText(element, "Amt").Replace('.', ',');
                                    sBetrag = MibelixProcs.FormatBetrag(sBetrag);
                                }
                                else if (kind.Name.LocalName == "CdtDbtInd")
                                {
                                    if (kind.Name.LocalName == "CdtDbtInd")
                                    {
                                        if (kind.Value == "CRDT")
                                            bCredit = true;
                                        else
                                        {
                                            bCredit = false;
                                            sBetrag = "-" + sBetrag;
                                        }
                                    }
                                }
                                else if (kind.Name.LocalName == "BookgDt")
                                    sbuchungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                                else if (kind.Name.LocalName == "ValDt")
                                    swertstellungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                                else if (kind.Name.LocalName == "NtryDtls")
                                {
                                    foreach (XElement tx in kind.Descendants())
                                    {
                                        if (tx.Name.LocalName == "TxDtls")
                                        {
                                            GetUmsatzDaten053(tx, ums, bCredit);

                                            ums.Konto.IBAN = IBAN;
                                            ums.Konto.BIC = BIC;
                                            ums.Konto.Waehrung = sWaehrung;
                                            ums.Buchungsdatum = sbuchungsdatum;
                                            ums.Wertstellungsdatum = swertstellungsdatum;
                                            // Same amount fallback as in ParseCAMT053: a null
                                            // amount, a blank one or a lone minus is replaced by
                                            // the signed entry amount.
                                            if (ums.Betrag.Wert == null)
                                                ums.Betrag.Wert = sBetrag;
                                            else if (ums.Betrag.Wert.Trim().Length < 1)
                                                ums.Betrag.Wert = sBetrag;
                                            else if (ums.Betrag.Wert.Trim() == "-")
                                                ums.Betrag.Wert = sBetrag;

                                            if (string.IsNullOrEmpty(ums.VWZ.AsString))
                                                ums.VWZ.Add(ums.Buchungstext);

                                            m_Umsaetze.Add(ums);
                                            ums = new MibelixUmsatz();
                                            ums.Ref = "NONREF";
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the next text from &lt;Document up to and including &lt;/Document&gt; at or
        /// after mPos, compared case-insensitively, and moves mPos behind the closing tag. It
        /// returns an empty string when no further pair is found, which ends the loops of the
        /// callers.
        /// </summary>
        private string GetNextXMLBlock(string sCAMT)
        {
            string CAMT = "";
            int abeg = 0;
            int aend = 0;

            try
            {
                abeg = sCAMT.IndexOf("<Document", mPos, StringComparison.CurrentCultureIgnoreCase);
                aend = sCAMT.IndexOf("</Document>", mPos, StringComparison.CurrentCultureIgnoreCase);
                // A closing tag found before the next opening tag yields no block, which also ends
                // the loops of the callers.
                if (abeg >= 0 && (aend > 0 && aend > abeg))
                {
                    // 11 is the length of </Document>, so the block includes its closing tag.
                    // Example: for xx<Document>a</Document> the block starts at 2 and the closing
                    // tag at 13, so 13 - 2 + 11 = 22 characters are taken and mPos becomes 24.
                    CAMT = sCAMT.Substring(abeg, aend - abeg + 11);
                    mPos = aend + 11;
                }
            }
            catch
            {
                CAMT = "";
            }
           
            
            return CAMT;
        }


        /// <summary>
        /// Fills one record from all descendants of a camt.052 entry in document order, then picks
        /// the counterparty. Amount and currency come from the first Amt and the sign from the
        /// debit indicators. The purpose text comes from NtryDtls, otherwise from RmtInf, and the
        /// booking codes come from the proprietary BkTxCd.
        /// </summary>
        private void GetUmsatzDaten(XElement element, MibelixUmsatz ums)
        {
            bool credit = false;
            string sNameDebit = "";
            string sNameDebitUltim = "";
            string sIBANDebit = "";
            string sBICDebit = "";
            string sNameCredit = "";
            string sNameCreditUltim = "";
            string sIBANCredit = "";
            string sBICCredit = "";
            bool bRetoure = false;
            string sGlaubiger = "";
            string sBuchungsmerkmal = "";

            string[] sBKTXCode = new string[4];
            bool bChargesFound = false;


            foreach (XElement kind in element.Descendants())
            {
                switch (kind.Name.LocalName)
                {

                    case "Amt":
                        // Only the first Amt in document order counts; later Amt elements in the
                        // transaction details are ignored once it is set. An Amt without a Ccy
                        // attribute throws.
                        if (string.IsNullOrEmpty(ums.Betrag.Wert))
                        {
                            ums.Betrag.Wert = kind.Value.Replace('.', ',');
                            ums.Betrag.Wert = MibelixProcs.FormatBetrag(ums.Betrag.Wert);
                            ums.Betrag.Waehrung = kind.Attribute("Ccy").Value;
                        }
                        break;
                    case "CdtDbtInd":
                        // Any indicator after a Chrgs element is ignored, so indicators in the
                        // charge details cannot flip the sign.
                        if (bChargesFound) break;
                        if (kind.Value == "CRDT")
                            credit = true;
                        else
                        {
                            // A minus is added only when the amount is non-empty and unsigned, so
                            // repeated DBIT indicators do not stack signs; credit stays true once
                            // any CRDT was seen.
                            if (ums.Betrag.Wert.Trim().Length > 0 && ums.Betrag.Wert.IndexOf("-") < 0)
                                ums.Betrag.Wert = "-" + ums.Betrag.Wert;
                        }
                        break;
                    case "BookgDt":
                        ums.Buchungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                        break;
                    case "ValDt":
                        ums.Wertstellungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                        break;

                    case "AcctSvcrRef":
                        ums.BankRef = kind.Value;
                        break;

                    case "Chrgs":
                        bChargesFound = true;
                        break;

                    case "RmtInf":
                        // RmtInf only fills an empty purpose, using the value of its last
                        // descendant.
                        if (ums.VWZ.GetAll('\t').Trim().Length < 1)
                        {
                            sBuchungsmerkmal = "";
                            foreach (XElement child in kind.Descendants())
                            {
                                sBuchungsmerkmal = child.Value;
                            }
                            ums.VWZ.Add(sBuchungsmerkmal);
                        }
                        break;

                    case "NtryDtls":
                        // Both parties are read in full here, and which side becomes the
                        // counterparty is decided after the loop; BICFI is tried when no BIC is
                        // found.
                        sNameDebit = clsGlobal.GetInnerText(kind, "Dbtr", "Nm");
                        sNameDebitUltim = clsGlobal.GetInnerText(kind, "UltmtDbtr", "Nm");
                        sIBANDebit = clsGlobal.GetInnerText(kind, "DbtrAcct", "Id", "IBAN");
                        sBICDebit = clsGlobal.GetInnerText(kind, "DbtrAgt", "FinInstnId", "BIC");
                        if (string.IsNullOrEmpty(sBICDebit)) sBICDebit = clsGlobal.GetInnerText(kind, "DbtrAgt", "FinInstnId", "BICFI");
             
                        sNameCredit = clsGlobal.GetInnerText(kind, "Cdtr", "Nm");
                        sNameCreditUltim = clsGlobal.GetInnerText(kind, "UltmtCdtr", "Nm");
                        sIBANCredit = clsGlobal.GetInnerText(kind, "CdtrAcct", "Id", "IBAN");
                        sBICCredit = clsGlobal.GetInnerText(kind, "CdtrAgt", "FinInstnId", "BIC");
                        if (string.IsNullOrEmpty(sBICCredit)) sBICCredit = clsGlobal.GetInnerText(kind, "CdtrAgt", "FinInstnId", "BICFI");
                        // The creditor's private Othr Id is preferred, and the debtor's is used
                        // when it is empty.
                        sGlaubiger = clsGlobal.GetInnerText(kind, "Cdtr", "Id", "PrvtId", "Othr", "Id");
                        if (sGlaubiger == "")
                            sGlaubiger = clsGlobal.GetInnerText(kind, "Dbtr", "Id", "PrvtId", "Othr", "Id");

                        string sTemp = clsGlobal.GetInnerVWZ(kind, "TxDtls", "RmtInf", "Ustrd");
                        // Replaces any purpose text collected before; a later RmtInf then adds
                        // nothing when this text is non-empty.
                        ums.VWZ = new MibelixHbciText(sTemp);
                        break;

                    case "Refs":
                        ums.MandatsRef = clsGlobal.GetInnerText(kind, "MndtId");
                        ums.EndToEndID = clsGlobal.GetInnerText(kind, "EndToEndId");
                        break;
                    case "BkTxCd":
                        // The proprietary code is split on '+'. NTRF+166+9310 gives Buchungskey
                        // NTRF, GVCode 166 and Primanota 9310, the form GetBankTransactionCode
                        // writes, while NTRF++9310 leaves GVCode empty.
                        sBuchungsmerkmal = clsGlobal.GetInnerText(kind, "Prtry", "Cd");
                        sBKTXCode = sBuchungsmerkmal.Split('+');
                        if (sBKTXCode.Count() > 0)
                            ums.Buchungskey = sBKTXCode[0];
                        if (sBKTXCode.Count() > 1)
                            ums.GVCode = sBKTXCode[1];
                        if (sBKTXCode.Count() > 2)
                            ums.Primanota = sBKTXCode[2];
                        break;

                    case "AddtlNtryInf":
                        ums.Buchungstext = kind.Value;
                        break;
                    case "RtrInf":
                        // A return swaps the counterparty side chosen after the loop.
                        bRetoure = true;
                        break;
                }
            }
            ums.GlaubigerID = sGlaubiger;
            // CheckName is applied only to the creditor name.
            sNameCredit = clsGlobal.CheckName(sNameCredit);
            // Without a return, a credit's counterparty is the debtor, the payer, and a debit's is
            // the creditor; a return swaps the sides. An ultimate party name becomes a second name
            // line only when it is present and differs from the main name.
            if (bRetoure)
            {
                if (credit)
                {
                    ums.Name.Add(sNameCredit);
                    if (sNameCreditUltim.Length > 0)
                        if (sNameCredit != sNameCreditUltim) ums.Name.Add(sNameCreditUltim);
                    ums.GegenKonto.IBAN = sIBANCredit;
                    ums.GegenKonto.BIC = sBICCredit;
                }
                else
                {
                    ums.Name.Add(sNameDebit);
                    if (sNameDebitUltim.Length > 0)
                        if (sNameDebit != sNameDebitUltim) ums.Name.Add(sNameDebitUltim);
                    ums.GegenKonto.IBAN = sIBANDebit;
                    ums.GegenKonto.BIC = sBICDebit;
                }
            }
            else if (credit)
                {
                    ums.Name.Add(sNameDebit);
                    if (sNameDebitUltim.Length > 0)
                        if (sNameDebit != sNameDebitUltim) ums.Name.Add(sNameDebitUltim);
                    ums.GegenKonto.IBAN = sIBANDebit;
                    ums.GegenKonto.BIC = sBICDebit;
                }
            else
            {
                ums.Name.Add(sNameCredit);
                if (sNameCreditUltim.Length > 0)
                    if (sNameCredit != sNameCreditUltim) ums.Name.Add(sNameCreditUltim);
                ums.GegenKonto.IBAN = sIBANCredit;
                ums.GegenKonto.BIC = sBICCredit;
            }
        }

        /// <summary>
        /// Variant of GetUmsatzDaten for the BLZ_DKB account. Names go through GetDbtrCdtrDKB, and
        /// charges and RmtInf are not handled. Only BIC is read, with no BICFI fallback, and
        /// CheckName is not applied.
        /// </summary>
        private void GetUmsatzDatenDKB(XElement element, MibelixUmsatz ums)
        {
            bool credit = false;
            string sNameDebit = "";
            string sNameDebitUltim = "";
            string sIBANDebit = "";
            string sBICDebit = "";
            string sNameCredit = "";
            string sNameCreditUltim = "";
            string sIBANCredit = "";
            string sBICCredit = "";
            string sGlaubiger = "";
            string sBuchungsmerkmal = "";

            string[] sBKTXCode = new string[4];
            bool bChargesFound = false;


            foreach (XElement kind in element.Descendants())
            {
                switch (kind.Name.LocalName)
                {

                    case "Amt":
                        if (string.IsNullOrEmpty(ums.Betrag.Wert))
                        {
                            ums.Betrag.Wert = kind.Value.Replace('.', ',');
                            ums.Betrag.Wert = MibelixProcs.FormatBetrag(ums.Betrag.Wert);
                            ums.Betrag.Waehrung = kind.Attribute("Ccy").Value;
                        }
                        break;
                    case "CdtDbtInd":
                        // There is no Chrgs guard here, so every indicator in the entry is
                        // applied.
                        if (kind.Value == "CRDT")
                            credit = true;
                        else
                        {
                            if (ums.Betrag.Wert.Trim().Length > 0 && ums.Betrag.Wert.IndexOf("-") < 0)
                                ums.Betrag.Wert = "-" + ums.Betrag.Wert;
                        }
                        break;
                    case "BookgDt":
                        ums.Buchungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                        break;
                    case "ValDt":
                        ums.Wertstellungsdatum = clsGlobal.GetInnerText(kind, "Dt").Replace("-", "");
                        break;

                    case "AcctSvcrRef":
                        ums.BankRef = kind.Value;
                        break;

                    case "NtryDtls":
                        sNameDebit = clsGlobal.GetInnerText(kind, "Dbtr", "Nm");
                        sNameDebitUltim = clsGlobal.GetInnerText(kind, "UltmtDbtr", "Nm");
                        sIBANDebit = clsGlobal.GetInnerText(kind, "DbtrAcct", "Id", "IBAN");
                        sBICDebit = clsGlobal.GetInnerText(kind, "DbtrAgt", "FinInstnId", "BIC");

                        sNameCredit = clsGlobal.GetInnerText(kind, "Cdtr", "Nm");
                        sNameCreditUltim = clsGlobal.GetInnerText(kind, "UltmtCdtr", "Nm");
                        sIBANCredit = clsGlobal.GetInnerText(kind, "CdtrAcct", "Id", "IBAN");
                        sBICCredit = clsGlobal.GetInnerText(kind, "CdtrAgt", "FinInstnId", "BIC");

                        sGlaubiger = clsGlobal.GetInnerText(kind, "Cdtr", "Id", "PrvtId", "Othr", "Id");
                        if (sGlaubiger == "")
                            sGlaubiger = clsGlobal.GetInnerText(kind, "Dbtr", "Id", "PrvtId", "Othr", "Id");

                        string sTemp = clsGlobal.GetInnerVWZ(kind, "TxDtls", "RmtInf", "Ustrd");
                        ums.VWZ = new MibelixHbciText(sTemp);
                        break;

                    case "Refs":
                        ums.MandatsRef = clsGlobal.GetInnerText(kind, "MndtId");
                        ums.EndToEndID = clsGlobal.GetInnerText(kind, "EndToEndId");
                        break;
                    case "BkTxCd":
                        sBuchungsmerkmal = clsGlobal.GetInnerText(kind, "Prtry", "Cd");
                        sBKTXCode = sBuchungsmerkmal.Split('+');
                        if (sBKTXCode.Count() > 0)
                            ums.Buchungskey = sBKTXCode[0];
                        if (sBKTXCode.Count() > 1)
                            ums.GVCode = sBKTXCode[1];
                        if (sBKTXCode.Count() > 2)
                            ums.Primanota = sBKTXCode[2];
                        break;

                    case "AddtlNtryInf":
                        ums.Buchungstext = kind.Value;
                        break;

                    case "RtrInf":
                        // RtrInf sets this flag, which swaps the counterparty side below in the
                        // same way as the return case in GetUmsatzDaten.
                        bChargesFound = true;
                        break;
                }
            }
            ums.GlaubigerID = sGlaubiger;
            // The name lines are replaced as a whole by the result of GetDbtrCdtrDKB rather than
            // appended.
            if (bChargesFound)
            {
                if (credit)
                {
                    ums.Name = GetDbtrCdtrDKB(sNameCredit, sNameCreditUltim);
                    ums.GegenKonto.IBAN = sIBANCredit;
                    ums.GegenKonto.BIC = sBICCredit;
                }
                else
                {
                    ums.Name = GetDbtrCdtrDKB(sNameDebit, sNameDebitUltim);
                    ums.GegenKonto.IBAN = sIBANDebit;
                    ums.GegenKonto.BIC = sBICDebit;
                }
            }
            else if (credit)
            {
                ums.Name = GetDbtrCdtrDKB(sNameDebit, sNameDebitUltim);
                ums.GegenKonto.IBAN = sIBANDebit;
                ums.GegenKonto.BIC = sBICDebit;
            }
            else
            {
                ums.Name = GetDbtrCdtrDKB(sNameCredit, sNameCreditUltim);
                ums.GegenKonto.IBAN = sIBANCredit;
                ums.GegenKonto.BIC = sBICCredit;
            }
        }

        /// <summary>
        /// Fills one record from the direct children of a TxDtls element; an amount and an
        /// indicator at transaction level override those of the entry. bCredit is a copy, so
        /// changes to it stay local. After the loop it signs the amount of a debit entry that has
        /// no indicator and picks the counterparty. It then makes sure the purpose contains an SVWZ
        /// marker before CheckSEPAVWZ runs.
        /// </summary>
        private void GetUmsatzDaten053(XElement element, MibelixUmsatz ums, bool bCredit)
        {
            string buchungsmerkmal = "";
            bool bCreditMark = false;
            string[] sBKTXCode = new string[4];
            string sNameDebitor = "";
            string sNameDebitorUltim = "";
            string sIBANDebitor = "";
            string sBICDebitor = "";
            string sNameKreditor = "";
            string sNameKreditorUltim = "";
            string sIBANKreditor = "";
            string sBICKreditor = "";
            string sVerwendungszweck = "";
            string sGlaubiger = "";
            bool bRetoure = false;

            foreach (XElement kind in element.Elements())
            {
                switch (kind.Name.LocalName)
                {

                    case "AmtDtls":
                        // Only a TxAmt amount replaces the record's amount; without it the caller
                        // falls back to the entry amount.
                        if (clsGlobal.HasNodes(kind, "TxAmt", "Amt"))
                        {
                            ums.Betrag.Wert = clsGlobal.GetInnerText(kind, "TxAmt", "Amt").Replace('.', ',');
                            ums.Betrag.Wert = MibelixProcs.FormatBetrag(ums.Betrag.Wert);
                        }
                        break;
                    case "CdtDbtInd":
                        bCreditMark = true;
                        if (kind.Value == "CRDT")
                            bCredit = true;
                        else
                        {
                            // A debit indicator puts a minus in front of a non-empty amount; an
                            // empty amount stays unsigned here.
                            if (ums.Betrag.Wert.Trim().Length > 0)
                                ums.Betrag.Wert = "-" + ums.Betrag.Wert;
                        }
                        break;
                    case "RmtInf":
                        buchungsmerkmal = "";
                        // Only the value of the last descendant of RmtInf is appended as a purpose
                        // line.
                        foreach (XElement child in kind.Descendants())
                        {
                            buchungsmerkmal = child.Value;
                        }
                        ums.VWZ.Add(buchungsmerkmal);
                        break;

                    case "AcctSvcrRef":
                        ums.BankRef = kind.Value;
                        break;

                    case "RltdPties":
                        sNameDebitor = clsGlobal.GetInnerText(kind, "Dbtr", "Nm");
                        sNameDebitorUltim = clsGlobal.GetInnerText(kind, "UltmtDbtr", "Nm");
                        sIBANDebitor = clsGlobal.GetInnerText(kind, "DbtrAcct", "Id", "IBAN");
                        sBICDebitor = clsGlobal.GetInnerText(kind, "DbtrAgtFinInstnId", "BIC");

                        sNameKreditor = clsGlobal.GetInnerText(kind, "Cdtr", "Nm");
                        sNameKreditorUltim = clsGlobal.GetInnerText(kind, "UltmtCdtr", "Nm");
                        sIBANKreditor = clsGlobal.GetInnerText(kind, "CdtrAcct", "Id", "IBAN");
                        sBICKreditor = clsGlobal.GetInnerText(kind, "CdtrAgtFinInstnId", "BIC");

                        sGlaubiger = clsGlobal.GetInnerText(kind, "Cdtr", "Id", "PrvtId", "Othr", "Id");
                        if (sGlaubiger == "")
                            sGlaubiger = clsGlobal.GetInnerText(kind, "Dbtr", "Id", "PrvtId", "Othr", "Id");
                        break;

                    case "RltdAgts":
                        // BICs from RltdAgts overwrite those read in RltdPties when the agents
                        // element comes later.
                        sBICDebitor = clsGlobal.GetInnerText(kind, "DbtrAgt", "FinInstnId", "BIC");
                        sBICKreditor = clsGlobal.GetInnerText(kind, "CdtrAgt", "FinInstnId", "BIC");
                        break;

                    case "Refs":
                        ums.MandatsRef = clsGlobal.GetInnerText(kind, "MndtId");
                        ums.EndToEndID = clsGlobal.GetInnerText(kind, "EndToEndId");
                        break;

                    case "BkTxCd":
                        buchungsmerkmal = clsGlobal.GetInnerText(kind, "Cd");
                        sBKTXCode = buchungsmerkmal.Split('+');
                        if (sBKTXCode.Count() > 0)
                            ums.Buchungskey = sBKTXCode[0];
                        if (sBKTXCode.Count() > 1)
                            ums.GVCode = sBKTXCode[1];
                        if (sBKTXCode.Count() > 2)
                            ums.Primanota = sBKTXCode[2];
                        break;

                    case "AddtlNtryInf":
                        ums.Buchungstext = kind.Value;
                        break;
                    case "RtrInf":
                        bRetoure = true;
                        break;
                    }
            }
            ums.GlaubigerID = sGlaubiger;
            // Without an indicator on the transaction and with a debit entry, a minus is put in
            // front. For an empty amount this gives a lone minus, which ParseCAMT053 and
            // ParseCAMT054 replace with the signed entry amount.
            if (!bCreditMark && !bCredit)
                ums.Betrag.Wert = "-" + ums.Betrag.Wert;

            // Same counterparty rule as in GetUmsatzDaten, with CheckName applied only to the
            // creditor name.
            if (bRetoure)
            {
                if (bCredit)
                {
                    sNameKreditor = clsGlobal.CheckName(sNameKreditor);
                    ums.Name.Add(sNameKreditor);
                    if (sNameKreditorUltim.Length > 0)
                        if (sNameKreditor != sNameKreditorUltim) ums.Name.Add(sNameKreditorUltim);
                    ums.GegenKonto.IBAN = sIBANKreditor;
                    ums.GegenKonto.BIC = sBICKreditor;
                }
                else
                {
                    ums.Name.Add(sNameDebitor);
                    if (sNameDebitorUltim.Length > 0)
                        if (sNameDebitor != sNameDebitorUltim) ums.Name.Add(sNameDebitorUltim);
                    ums.GegenKonto.IBAN = sIBANDebitor;
                    ums.GegenKonto.BIC = sBICDebitor;
                }
            }
            else if (bCredit)
            {
                ums.Name.Add(sNameDebitor);
                if (sNameDebitorUltim.Length > 0)
                    if (sNameDebitor != sNameDebitorUltim) ums.Name.Add(sNameDebitorUltim);
                ums.GegenKonto.IBAN = sIBANDebitor;
                ums.GegenKonto.BIC = sBICDebitor;
            }
            else
            {
                sNameKreditor = clsGlobal.CheckName(sNameKreditor);
                ums.Name.Add(sNameKreditor);
                if (sNameKreditorUltim.Length > 0)
                    if (sNameKreditor != sNameKreditorUltim) ums.Name.Add(sNameKreditorUltim);
                ums.GegenKonto.IBAN = sIBANKreditor;
                ums.GegenKonto.BIC = sBICKreditor;
            }


            // The purpose lines are joined with spaces. If SVWZ appears nowhere, the joined text
            // is rebuilt as one SVWZ: line, so Rent June becomes SVWZ:Rent June; text that already
            // contains SVWZ keeps its lines.
            sVerwendungszweck = ums.VWZ.GetAll(' ');
            if (sVerwendungszweck.IndexOf("SVWZ") < 0)
            {
                sVerwendungszweck = "SVWZ:" + sVerwendungszweck;
                ums.VWZ = new MibelixHbciText(sVerwendungszweck);
            }
            clsGlobal.CheckSEPAVWZ(ums);
        }

        /// <summary>
        /// Variant of GetUmsatzDaten053 that takes its names from GetDbtrCdtrDKB. RmtInf
        /// concatenates the values of all descendants instead of keeping the last one, and RltdAgts
        /// is not read, so BICs come only from RltdPties.
        /// </summary>
        private void GetUmsatzDaten053DKB(XElement element, MibelixUmsatz ums, bool bCredit)
        {
            string buchungsmerkmal = "";
            bool bCreditMark = false;
            string[] sBKTXCode = new string[4];
            string sNameDebitor = "";
            string sNameDebitorUltim = "";
            string sIBANDebitor = "";
            string sBICDebitor = "";
            string sNameKreditor = "";
            string sNameKreditorUltim = "";
            string sIBANKreditor = "";
            string sBICKreditor = "";
            string sVerwendungszweck = "";
            string sGlaubiger = "";
            bool bRetoure = false;

            foreach (XElement kind in element.Elements())
            {
                switch (kind.Name.LocalName)
                {

                    case "AmtDtls":
                        if (clsGlobal.HasNodes(kind, "TxAmt", "Amt"))
                        {
                            ums.Betrag.Wert = clsGlobal.GetInnerText(kind, "TxAmt", "Amt").Replace('.', ',');
                            ums.Betrag.Wert = MibelixProcs.FormatBetrag(ums.Betrag.Wert);
                        }
                        break;
                    case "CdtDbtInd":
                        bCreditMark = true;
                        if (kind.Value == "CRDT")
                            bCredit = true;
                        else
                        {
                            if (ums.Betrag.Wert.Trim().Length > 0)
                                ums.Betrag.Wert = "-" + ums.Betrag.Wert;
                        }
                        break;
                    case "RmtInf":
                        buchungsmerkmal = "";
                        foreach (XElement child in kind.Descendants())
                        {
                            // The texts of all descendants are joined without a separator.
                            buchungsmerkmal += child.Value;
                        }
                        ums.VWZ.Add(buchungsmerkmal);
                        break;

                    case "AcctSvcrRef":
                        ums.BankRef = kind.Value;
                        break;

                    case "RltdPties":
                        sNameDebitor = clsGlobal.GetInnerText(kind, "Dbtr", "Nm");
                        sNameDebitorUltim = clsGlobal.GetInnerText(kind, "UltmtDbtr", "Nm");
                        sIBANDebitor = clsGlobal.GetInnerText(kind, "DbtrAcct", "Id", "IBAN");
                        sBICDebitor = clsGlobal.GetInnerText(kind, "DbtrAgtFinInstnId", "BIC");

                        sNameKreditor = clsGlobal.GetInnerText(kind, "Cdtr", "Nm");
                        sNameKreditorUltim = clsGlobal.GetInnerText(kind, "UltmtCdtr", "Nm");
                        sIBANKreditor = clsGlobal.GetInnerText(kind, "CdtrAcct", "Id", "IBAN");
                        sBICKreditor = clsGlobal.GetInnerText(kind, "CdtrAgtFinInstnId", "BIC");

                        sGlaubiger = clsGlobal.GetInnerText(kind, "Cdtr", "Id", "PrvtId", "Othr", "Id");
                        if (sGlaubiger == "")
                            sGlaubiger = clsGlobal.GetInnerText(kind, "Dbtr", "Id", "PrvtId", "Othr", "Id");
                        break;

                    case "Refs":
                        ums.MandatsRef = clsGlobal.GetInnerText(kind, "MndtId");
                        ums.EndToEndID = clsGlobal.GetInnerText(kind, "EndToEndId");
                        break;

                    case "BkTxCd":
                        buchungsmerkmal = clsGlobal.GetInnerText(kind, "Cd");
                        sBKTXCode = buchungsmerkmal.Split('+');
                        if (sBKTXCode.Count() > 0)
                            ums.Buchungskey = sBKTXCode[0];
                        if (sBKTXCode.Count() > 1)
                            ums.GVCode = sBKTXCode[1];
                        if (sBKTXCode.Count() > 2)
                            ums.Primanota = sBKTXCode[2];
                        break;

                    case "AddtlNtryInf":
                        ums.Buchungstext = kind.Value;
                        break;
                    case "RtrInf":
                        bRetoure = true;
                        break;
                }
            }
            ums.GlaubigerID = sGlaubiger;
            if (!bCreditMark && !bCredit)
                ums.Betrag.Wert = "-" + ums.Betrag.Wert;

            if (bRetoure)
            {
                if (bCredit)
                {
                    sNameKreditor = clsGlobal.CheckName(sNameKreditor);
                    ums.Name = GetDbtrCdtrDKB(sNameKreditor, sNameKreditorUltim);
                    ums.GegenKonto.IBAN = sIBANKreditor;
                    ums.GegenKonto.BIC = sBICKreditor;
                }
                else
                {
                    ums.Name = GetDbtrCdtrDKB(sNameDebitor, sNameDebitorUltim);
                    ums.GegenKonto.IBAN = sIBANDebitor;
                    ums.GegenKonto.BIC = sBICDebitor;
                }
            }
            else if (bCredit)
            {
                ums.Name = GetDbtrCdtrDKB(sNameDebitor, sNameDebitorUltim);
                ums.GegenKonto.IBAN = sIBANDebitor;
                ums.GegenKonto.BIC = sBICDebitor;
            }
            else
            {
                sNameKreditor = clsGlobal.CheckName(sNameKreditor);
                ums.Name = GetDbtrCdtrDKB(sNameKreditor, sNameKreditorUltim);
                ums.GegenKonto.IBAN = sIBANKreditor;
                ums.GegenKonto.BIC = sBICKreditor;
            }


            sVerwendungszweck = ums.VWZ.GetAll(' ');
            if (sVerwendungszweck.IndexOf("SVWZ") < 0)
            {
                sVerwendungszweck = "SVWZ:" + sVerwendungszweck;
                ums.VWZ = new MibelixHbciText(sVerwendungszweck);
            }
            clsGlobal.CheckSEPAVWZ(ums);
        }
        /// <summary>
        /// Builds the name lines from a main name and an ultimate name. When the main name equals a
        /// fixed holder name, the ultimate name, cut by ParseAbwDKB, replaces it if it differs.
        /// Otherwise the cut main name comes first, and the cut ultimate name follows unless it
        /// equals the uncut main name, ignoring case and surrounding blanks.
        /// </summary>
        private MibelixHbciText GetDbtrCdtrDKB(string name1, string name2)
        {
            MibelixHbciText n = new MibelixHbciText();
            // DKB Inhaberidentifikation
            if (name1 == "DEUTSCHE KREDITBANK AG")
            {
                if (string.IsNullOrEmpty(name2))
                {
                    n.Add(name1);
                }
                else
                {
                    if (name2 != name1) n.Add(ParseAbwDKB(name2));
                    else n.Add(name1);
                }
            }

            // sonstiger Inhaber
            else
            {
                n.Add(ParseAbwDKB(name1));
                if (!string.IsNullOrEmpty(name2))
                {
                    string sTemp = ParseAbwDKB(name2);
                    // The cut ultimate name is compared with name1 as given, not with its cut
                    // form.
                    if (sTemp.Trim().ToUpper() != name1.Trim().ToUpper())
                        n.Add(ParseAbwDKB(name2));
                }
            }
            return n;
        }
        /// <summary>
        /// Cuts a name before a trailing // suffix and, if present, before the single slash
        /// preceding it. Example: Shop A/Ref1//X1 has // at 11 and / at 6, giving Shop A, and Shop
        /// A//X1 also gives Shop A. Text without //, or with // at index 0, is returned unchanged.
        /// </summary>
        private string ParseAbwDKB(string abw)
        {
            string name = abw;
            int pos = abw.LastIndexOf("//");
            if (pos > 0)
            {
                // LastIndexOf with a start index searches backwards from pos - 1; a slash at index
                // 0 is not used as a cut point.
                int posDKB = abw.LastIndexOf("/", pos - 1);
                if (posDKB > 0)
                    name = abw.Substring(0, posDKB);
                else
                    name = abw.Substring(0, pos);
            }

            return name;
        }

        /// <summary>
        /// Writes all rows of rs as one camt.053.001.02 statement and returns the number of entries
        /// added. The first row supplies the statement number and the account, GetBalance adds the
        /// opening and closing balances, and each row adds one Ntry. An error while building is
        /// shown in a message box, and the partly built document is still written; an empty record
        /// set returns 0 and writes nothing.
        /// </summary>
        public int Export(string sFile, RecordSet rs, string sKonto, string sBLZ, bool bMultiFile, Connection DB)
        {
            int iRec = 0;
            string XMLStart = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

            if (rs.RecordCount < 1)
                return 0;

            // Must be set before GetAccount, which queries through m_DB.
            m_DB = DB;

            try
            {
                xNSCamt = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                XElement xE;
                string MessageID = GetCAMTMessageID();
                string CreDtTmID = GetCAMTCrdDtTmID();

                // The root declares the camt.053 namespace as default namespace, plus the xsi
                // prefix with its schemaLocation.
                sepaDoc = new XDocument(
                   new XDeclaration("1.0", "UTF-8", "true"),
                     new XElement(xNSCamt + "Document",
                          new XAttribute("xmlns", xNSCamt),
                          new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                          new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02 camt.053.001.02.xsd")
                     )
                );

                xE = new XElement(xNSCamt + "BkToCstmrStmt");
                // The group header is added to BkToCstmrStmt before Stmt, so it comes first in the
                // output.
                GetCAMTHeader(xE, MessageID, CreDtTmID);

                // The statement number and the account are read from the first row.
                rs.MoveFirst();

                xE.Add(new XElement(xNSCamt + "Stmt"));
                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNSCamt + "Stmt");

                xE.Add(clsGlobal.CreateElement(xNSCamt, "Id", "camt053_ONLINEALF"));
                xE.Add(clsGlobal.CreateElement(xNSCamt, "LglSeqNb", rs.GetValue("AuszugNummer")));
                xE.Add(clsGlobal.CreateElement(xNSCamt, "CreDtTm", CreDtTmID));
                // GetAccount returns null when no account is found; XElement.Add ignores null, so
                // Acct is then left out.
                xE.Add(GetAccount(rs.GetLong("KontoID")));
                GetBalance(xE, rs);

                // GetBalance leaves the cursor on the last row, so it must be moved back to the
                // first row before the entries are written.
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    xE.Add(GetTransaction(rs));
                    iRec++;
                    rs.MoveNext();
                }

            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message, "CAMT Export");
            }

            // UTF-8 without a byte order mark.
            Encoding ec = new UTF8Encoding(false);

            // The append flag is the inverse of bMultiFile: with bMultiFile false the output is
            // appended to an existing file, and with true the file is overwritten.
            StreamWriter sw = new StreamWriter(sFile, !bMultiFile, ec);
            // XDocument.ToString does not emit the XML declaration, so the utf-8 declaration line
            // is written first.
            if (sepaDoc.ToString().IndexOf(XMLStart) < 0)
                sw.Write(XMLStart + Environment.NewLine);
            sw.Write(clsGlobal.RemoveWhitespace(sepaDoc.ToString()));
            sw.Close();


            return iRec;
        }

        /// <summary>
        /// Writes rs as one camt.053 file per booking day: whenever Buchungsdatum changes from one
        /// row to the next, the finished document is written and a new one is started. Each row
        /// adds one Ntry. Grouping relies on consecutive rows, so a date that appears again later
        /// starts another document under the same file name. Returns the number of entries and
        /// stores the file count in mAnzFiles.
        /// </summary>
        public int ExportBuchungstag(string sFile, RecordSet rs, string sKonto, string sBLZ, bool bMultiFile, Connection DB)
        {
            int iRec = 0;

            StreamWriter sw;
            XElement xE = new XElement(XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:camt.053.001.02") + "BkToCstmrStmt");
            string XMLStart = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

            Encoding ec = new UTF8Encoding(false);
            // Reset before the empty check, so AnzahlBuchungstage reads zero after an empty
            // export.
            mAnzFiles = 0;
            if (rs.RecordCount < 1)
                return 0;

            // Read by GetBalanceBuchungstag and set back to false before the method returns.
            bExportBuchungstag = true;
            string sExt = Path.GetExtension(sFile);
            string sFileName = Path.GetFileNameWithoutExtension(sFile);
            // Only the part after the last underscore of the file name is kept as the prefix.
            // Example: C:\out\export_daily.xml gives the prefix daily, and each output file in
            // C:\out is named daily_ followed by the booking date and .xml.
            int pos = sFileName.LastIndexOf("_");
                if (pos > -1) sFileName = sFileName.Substring(pos+1);
            string sPath = Path.GetDirectoryName(sFile);
            string sBuchungstag = "";
            string sNewBuchungstag;
            string sOutFile = "";
            // When DB.Columns("Konten") lists AuszugsNr, statements are numbered from that counter
            // instead of from the rows' AuszugNummer.
            bool bAuszugsNr = DB.Columns("Konten").IndexOf("AuszugsNr") > -1;
            
            // Read from the row the cursor is on at entry; the account ID is used both to read the
            // counter and to write it back.
            string sAuszugNr = rs.GetValue("AuszugNummer");
            int iKontoID = rs.GetLong("KontoID");
            int iNewAuszugsNr = 0;

            // The first file gets the stored counter plus one. Example: a stored 7 and three
            // booking days give files numbered 8, 9 and 10, and 10 is written back at the end.
            if (bAuszugsNr)
            {
                using (RecordSet rs1 = new RecordSet("Select * from Konten where ID = " + iKontoID.ToString(), DB))
                {
                    rs1.MoveFirst();
                    if (!rs1.EOF)
                        iNewAuszugsNr = rs1.GetLong("AuszugsNr") + 1;
                }
            }


            m_DB = DB;

            try
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    sNewBuchungstag = rs.GetValue("Buchungsdatum");

                    // A changed date first writes the previous day's document, if there is one,
                    // and then starts a new document from this row.
                    if (sNewBuchungstag != sBuchungstag)
                    {
                        if (!string.IsNullOrEmpty(sBuchungstag))
                        {
                            // sBuchungstag still holds the previous date here, so the file is
                            // named after the day it contains.
                            sOutFile = sPath + "\\" + sFileName + "_" + sBuchungstag.ToString() + sExt;
                            sw = new StreamWriter(sOutFile, !bMultiFile, ec);
                            if (sepaDoc.ToString().IndexOf(XMLStart) < 0)
                                sw.Write(XMLStart + Environment.NewLine);
                            sw.Write(clsGlobal.RemoveWhitespace(sepaDoc.ToString()));
                            sw.Close();
                            // The counter advances only after a file is written, so the document
                            // started next uses the next number.
                            iNewAuszugsNr++;
                            mAnzFiles++;
                        }

                        sBuchungstag = sNewBuchungstag;

                        // Same root, header and statement layout as in Export, rebuilt for every
                        // booking day.
                        xNSCamt = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:camt.053.001.02");
                        XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                        string MessageID = GetCAMTMessageID();
                        string CreDtTmID = GetCAMTCrdDtTmID();

                        sepaDoc = new XDocument(
                           new XDeclaration("1.0", "UTF-8", "true"),
                             new XElement(xNSCamt + "Document",
                                  new XAttribute("xmlns", xNSCamt),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02 camt.053.001.02.xsd")
                             )
                        );

                        xE = new XElement(xNSCamt + "BkToCstmrStmt");
                        GetCAMTHeader(xE, MessageID, CreDtTmID);

                        xE.Add(new XElement(xNSCamt + "Stmt"));
                        sepaDoc.Root.Add(xE);
                        xE = xE.Element(xNSCamt + "Stmt");

                        xE.Add(clsGlobal.CreateElement(xNSCamt, "Id", "camt053_ONLINEALF"));
                        // ElctrncSeqNb carries the counter; without the column, the row's
                        // AuszugNummer goes into LglSeqNb.
                        if (bAuszugsNr)
                            xE.Add(clsGlobal.CreateElement(xNSCamt, "ElctrncSeqNb", iNewAuszugsNr.ToString()));
                        else
                            xE.Add(clsGlobal.CreateElement(xNSCamt, "LglSeqNb", rs.GetValue("AuszugNummer")));
                        xE.Add(clsGlobal.CreateElement(xNSCamt, "CreDtTm", CreDtTmID));
                        xE.Add(GetAccount(rs.GetLong("KontoID")));
                        // GetBalanceBuchungstag reads ahead to the last row of the day and then
                        // restores rs.Position, so the entry below is still taken from the first
                        // row of this day.
                        GetBalanceBuchungstag(xE, rs);

                    }

                    xE.Add(GetTransaction(rs));

                    iRec++;
                    rs.MoveNext();
                }

            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message, "CAMT Export");
            }

            // The last day's document is written after the loop, also when the loop ended through
            // an exception.
            sOutFile = sPath + "\\" + sFileName + "_" + sBuchungstag.ToString() + sExt;

            sw = new StreamWriter(sOutFile, !bMultiFile, ec);
            if (sepaDoc.ToString().IndexOf(XMLStart) < 0)
                sw.Write(XMLStart + Environment.NewLine);
            sw.Write(clsGlobal.RemoveWhitespace(sepaDoc.ToString()));
            sw.Close();
            mAnzFiles++;

            // The counter written back is the number used by the last file.
            if (bAuszugsNr)
            {
                using (RecordSet rs1 = new RecordSet("Select * from Konten where ID = " + iKontoID.ToString(), DB))
                {
                    rs1.MoveFirst();
                    if (!rs1.EOF)
                    {
                        rs1.SetLong("AuszugsNr", iNewAuszugsNr);
                        rs1.Update();
                    }
                }

            }
            bExportBuchungstag = false;
            return iRec;
        }

        /// <summary>
        /// Builds a message ID from the fixed prefix CAMT52_, the local date and time as
        /// yyyyMMddHHmmss and a fixed suffix; IDs made within the same second are equal.
        /// </summary>
        string GetCAMTMessageID()
        {
            string MessageID;
            string datum;
            string zeit;

            datum = DateTime.Now.ToString("yyyyMMdd");
            zeit = DateTime.Now.ToString("HHmmss");

            MessageID = "CAMT52_" + datum + zeit + "__ALFAG";

            return MessageID;
        }

        /// <summary>
        /// Formats the local time as date, T and time, and appends the fixed offset text +01:00
        /// whatever the machine's time zone.
        /// </summary>
        string GetCAMTCrdDtTmID()
        {
            string CreDtTmID;
            string datum;
            string zeit;

            datum = DateTime.Now.ToString("yyyy-MM-dd");
            zeit = DateTime.Now.ToString("HH:mm:ss");

            CreDtTmID = datum + "T"  + zeit + "+01:00";

            return CreDtTmID;
        }

        /// <summary>
        /// Adds a GrpHdr with message ID, creation time and a pagination that marks page 1 as the
        /// last page, then returns that header element. xNSCamt must already be set.
        /// </summary>
        XElement GetCAMTHeader(XElement xE, string  sMSGID, string sCreDtTm)
        {
            xE.Add(new XElement(xNSCamt + "GrpHdr"));
            XElement grpHdr = xE.Element(xNSCamt + "GrpHdr");

            if (grpHdr != null)
            {
                grpHdr.Add(clsGlobal.CreateElement(xNSCamt, "MsgId", sMSGID));
                grpHdr.Add(clsGlobal.CreateElement(xNSCamt, "CreDtTm", sCreDtTm));


                grpHdr.Add(new XElement(xNSCamt + "MsgPgntn"));
                XElement msgPgntn = grpHdr.Element(xNSCamt + "MsgPgntn");
                msgPgntn.Add(clsGlobal.CreateElement(xNSCamt, "PgNb", "1"));
                msgPgntn.Add(clsGlobal.CreateElement(xNSCamt, "LastPgInd", "true"));
            }
            return grpHdr;

        }

        /// <summary>
        /// Builds Acct from the Konten row joined with its BankDaten row: the IBAN, the account
        /// currency, the owner name if it is not blank, and the servicer's BIC and bank name.
        /// Returns null when no joined row exists.
        /// </summary>
        XElement GetAccount(int KontoID)
        {
            using (RecordSet rs = new RecordSet("Select * from Konten, BankDaten where Konten.BankID = Bankdaten.ID and Konten.ID = " + KontoID.ToString(), m_DB))
            {
                rs.MoveFirst();
                if (rs.EOF)
                    return null;
                XElement xE = new XElement(xNSCamt + "Acct");
                xE.Add(clsGlobal.CreateElement(xNSCamt, "Id", "IBAN", rs.GetValue("IBAN")));
                xE.Add(clsGlobal.CreateElement(xNSCamt, "Ccy", rs.GetValue("Kontowährung")));
                string name = rs.GetValue("Name").Trim();
                if (name != "")
                    xE.Add(clsGlobal.CreateElement(xNSCamt, "Ownr", "Nm", name));

                xE.Add(new XElement(xNSCamt + "Svcr"));
                XElement svcr = xE.Element(xNSCamt + "Svcr");

                svcr.Add(new XElement(xNSCamt + "FinInstnId"));
                svcr = svcr.Element(xNSCamt + "FinInstnId");

                svcr.Add(clsGlobal.CreateElement(xNSCamt, "BIC", rs.GetValue("BIC")));
                svcr.Add(clsGlobal.CreateElement(xNSCamt, "Nm", rs.GetValue("BankName").Trim()));

                rs.Close();
                return xE;
            }
        }

        /// <summary>
        /// Adds two Bal elements: PRCD from the first row's SaldoVor and CLBD from the last row's
        /// SaldoNach, each dated with the Buchungsdatum of that row. Only CdtDbtInd carries the
        /// sign, and a value containing a minus gives DBIT. The cursor is left on the last row.
        /// </summary>
        void GetBalance(XElement xE, RecordSet rs)
        {
            int i = 0;
            string sBetrag = "";
            string sSoHa = "";

            while (i < 2)
            {
                XElement Bal = new XElement(xNSCamt + "Bal");
                if (i == 0)
                {
                    rs.MoveFirst();
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "Tp", "CdOrPrtry", "Cd", "PRCD"));
                    sBetrag = rs.GetValue("SaldoVor");
                }
                else
                {
                    rs.MoveLast();
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "Tp", "CdOrPrtry", "Cd", "CLBD"));
                    sBetrag = rs.GetValue("SaldoNach");
                }

                Bal.Add(CreateCurrencyElement(sBetrag));

                sSoHa = (sBetrag.IndexOf('-') > -1) ? "DBIT" : "CRDT";
                Bal.Add(clsGlobal.CreateElement(xNSCamt, "CdtDbtInd", sSoHa));
                Bal.Add(clsGlobal.CreateElement(xNSCamt, "Dt", "Dt", MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")).ToString("yyyy-MM-dd")));

                xE.Add(Bal);
                i++;
            }
        }

        /// <summary>
        /// Adds the opening and closing balance of one booking day, starting from the day's first
        /// row. The opening balance is that row's SaldoVor, and the closing balance is the
        /// SaldoNach of the last consecutive row with the same Buchungsdatum. The cursor is
        /// restored at the end.
        /// </summary>
        void GetBalanceBuchungstag(XElement xE, RecordSet rs)
        {
            int i = 0;
            string sBetragVor = "";
            string sBetragNach = "";
            string sSoHa = "";
            string sBuchungstag = "";
            string sNewBuchungstag = "";
            int iPosition = rs.Position;
            bool bStmtLoopFound = false;

            while (i < 2)
            {
                XElement Bal = new XElement(xNSCamt + "Bal");
                if (i == 0)
                {
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "Tp", "CdOrPrtry", "Cd", "PRCD"));
                    sBetragVor = rs.GetValue("SaldoVor");
                    sBetragNach = rs.GetValue("SaldoNach");
                    sBuchungstag = rs.GetValue("Buchungsdatum");
                    sNewBuchungstag = sBuchungstag;
                }
                else
                {
                    // Reads ahead. When the day's row is the last row, MoveNext reaches EOF and
                    // MoveLast returns to the same row, so that row's SaldoNach becomes the
                    // closing balance.
                    rs.MoveNext();
                    if (rs.EOF) rs.MoveLast();
                    while(!rs.EOF)
                    {
                        // The first row of another day stops the scan and marks the balance as
                        // CLBD. Example: for dates A, A, B starting at the first A, the second A
                        // supplies the closing balance and B stops the scan.
                        if (rs.GetValue("Buchungsdatum") != sBuchungstag)
                        {
                            Bal.Add(clsGlobal.CreateElement(xNSCamt, "Tp", "CdOrPrtry", "Cd", "CLBD"));
                            bStmtLoopFound = true;
                            break;
                        }
                        sNewBuchungstag = rs.GetValue("Buchungsdatum");
                        sBetragNach = rs.GetValue("SaldoNach");
                        rs.MoveNext();
                    }
                }

                if (i == 0)
                {
                    Bal.Add(CreateCurrencyElement(sBetragVor));
                    sSoHa = (sBetragVor.IndexOf('-') > -1) ? "DBIT" : "CRDT";
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "CdtDbtInd", sSoHa));
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "Dt", "Dt", MibelixProcs.ConvHbci2Date(sBuchungstag).ToString("yyyy-MM-dd")));
                }
                else
                {
                    // Without a following day the scan ends at EOF, and the CLBD type is added
                    // here; this happens only during ExportBuchungstag.
                    if (bExportBuchungstag && !bStmtLoopFound)
                        Bal.Add(clsGlobal.CreateElement(xNSCamt, "Tp", "CdOrPrtry", "Cd", "CLBD"));

                    Bal.Add(CreateCurrencyElement(sBetragNach));
                    sSoHa = (sBetragNach.IndexOf('-') > -1) ? "DBIT" : "CRDT";
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "CdtDbtInd", sSoHa));
                    Bal.Add(clsGlobal.CreateElement(xNSCamt, "Dt", "Dt", MibelixProcs.ConvHbci2Date(sNewBuchungstag).ToString("yyyy-MM-dd")));
                }

                xE.Add(Bal);
                i++;
            }
            // Restoring the position is required, because the caller adds the entry for the
            // current row right after this call.
            rs.Position = iPosition;
        }


        /// <summary>
        /// Builds one Ntry from the current row. It holds the amount and direction, status BOOK,
        /// the booking and value dates and an empty BkTxCd at entry level. It also holds one TxDtls
        /// with references, bank transaction code, counterparty, purpose and booking text. A row
        /// amount containing a minus makes a debit, any other a credit.
        /// </summary>
        XElement GetTransaction(RecordSet rs)
         {
            string sbetrag = "";
            string sSoHa = "";

            string sname = "";
            string siban = "";
            string sBLZ = "";
            string screditid = "";

            XElement Ntry = new XElement(xNSCamt + "Ntry");
            if (Ntry != null)
            {
                sbetrag = rs.GetValue("Betrag");
                sSoHa = (sbetrag.IndexOf('-') > -1) ? "DBIT" : "CRDT";

                Ntry.Add(CreateCurrencyElement(sbetrag));
                Ntry.Add(clsGlobal.CreateElement(xNSCamt, "CdtDbtInd", sSoHa));
                Ntry.Add(clsGlobal.CreateElement(xNSCamt, "Sts", "BOOK"));
                Ntry.Add(clsGlobal.CreateElement(xNSCamt, "BookgDt", "Dt", MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")).ToString("yyyy-MM-dd")));
                Ntry.Add(clsGlobal.CreateElement(xNSCamt, "ValDt", "Dt", MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToString("yyyy-MM-dd")));

                Ntry.Add(new XElement(xNSCamt + "BkTxCd"));

                Ntry.Add(new XElement(xNSCamt + "NtryDtls"));
                XElement ntryDtls = Ntry.Element(xNSCamt + "NtryDtls");
                ntryDtls.Add(new XElement(xNSCamt + "TxDtls"));
                XElement txDtls = ntryDtls.Element(xNSCamt + "TxDtls");

                // References are written only for debits, and Refs appears only when an end-to-end
                // ID or a mandate reference exists.
                if (sSoHa == "DBIT")
                {
                    string sEndToEndId = rs.GetValue("EndToEndID");
                    string sMandatsref = rs.GetValue("Mandatsref");
                    if (sEndToEndId != "" || sMandatsref != "")
                    {
                        txDtls.Add(new XElement(xNSCamt + "Refs"));
                        XElement refs = txDtls.Element(xNSCamt + "Refs");
                        if (sEndToEndId != "")
                            refs.Add(clsGlobal.CreateElement(xNSCamt, "EndToEndId", sEndToEndId));
                        if (sMandatsref != "")
                            refs.Add(clsGlobal.CreateElement(xNSCamt, "MndtId", sMandatsref));
                    }
                }

                txDtls.Add(GetBankTransactionCode(rs));

                // For a credit the row's counterparty is written as debtor, the payer; for a debit
                // it is written as creditor.
                if (sSoHa == "CRDT")
                {
                    sname = rs.GetValue("Name").Replace('\t', ' ').Trim();
                    // Tabs become spaces, and the name is cut to 140 characters.
                    if (sname.Length > 140) sname = sname.Substring(0, 140);

                    siban = rs.GetValue("KontoNummer").Trim();
                    siban = siban.Trim('\0');
                    sBLZ = rs.GetValue("BLZ_Konto").Trim();
                    sBLZ = sBLZ.Trim('\0');

                    // RltdPties is added when a name, an IBAN or a BLZ exists; with only a BLZ it
                    // stays empty and only RltdAgts gets content.
                    if (!(sname == "" && siban == "") || sBLZ != "")
                    {
                        txDtls.Add(new XElement(xNSCamt + "RltdPties"));
                        XElement rltdPties = txDtls.Element(xNSCamt + "RltdPties");
                        if (sname != "")
                        {
                            rltdPties.Add(clsGlobal.CreateElement(xNSCamt, "Dbtr", "Nm", sname));
                        }
                        if (siban != "")
                        {
                            XElement dbtrAcct = new XElement(xNSCamt + "DbtrAcct");
                            dbtrAcct.Add(clsGlobal.CreateElement(xNSCamt, "Id", "IBAN", siban));
                            rltdPties.Add(dbtrAcct);
                        }
                        if (sBLZ != "")
                        {
                            txDtls.Add(new XElement(xNSCamt + "RltdAgts"));
                            XElement rltdAgts = txDtls.Element(xNSCamt + "RltdAgts");
                            XElement dbtrAgt = new XElement(xNSCamt + "DbtrAgt");
                            // The BLZ_Konto value is written into the BIC element.
                            dbtrAgt.Add(clsGlobal.CreateElement(xNSCamt, "FinInstnId", "BIC", sBLZ));
                            rltdAgts.Add(dbtrAgt);
                        }
                    }
                }
                else
                {
                    sname = rs.GetValue("Name").Replace('\t', ' ').Trim();
                    if (sname.Length > 140) sname = sname.Substring(0, 140);

                    siban = rs.GetValue("KontoNummer").Trim();
                    siban = siban.Trim('\0');
                    sBLZ = rs.GetValue("BLZ_Konto").Trim();
                    sBLZ = sBLZ.Trim('\0');

                    if (!(sname == "" && siban == "") || sBLZ != "")
                    {
                        txDtls.Add(new XElement(xNSCamt + "RltdPties"));
                        XElement rltdPties = txDtls.Element(xNSCamt + "RltdPties");
                        if (sname != "")
                        {
                            rltdPties.Add(clsGlobal.CreateElement(xNSCamt, "Cdtr", "Nm", sname));
                        }

                        // The creditor ID is written under Cdtr along the Id/PrvtId/Othr/Id path,
                        // the path GetUmsatzDaten reads it back from.
                        screditid = rs.GetValue("GläubigerID").Trim();
                        // Looks up the Cdtr element written above; with an ID but no name an
                        // empty one is added.
                        if (screditid != "")
                        {
                            XElement cdtr = rltdPties.Element(xNSCamt + "Cdtr");
                            if (cdtr == null)
                            {
                                cdtr = new XElement(xNSCamt + "Cdtr");
                                rltdPties.Add(cdtr);
                            }
                            cdtr.Add(clsGlobal.CreateElement(xNSCamt, "Id", "PrvtId", "Othr", "Id", screditid));

                        }

                        if (siban != "")
                        {
                            XElement cdtrAcct = new XElement(xNSCamt + "CdtrAcct");
                            cdtrAcct.Add(clsGlobal.CreateElement(xNSCamt, "Id", "IBAN", siban));
                            rltdPties.Add(cdtrAcct);
                        }
                        if (sBLZ != "")
                        {
                            txDtls.Add(new XElement(xNSCamt + "RltdAgts"));
                            XElement rltdAgts = txDtls.Element(xNSCamt + "RltdAgts");
                            XElement cdtrAgt = new XElement(xNSCamt + "CdtrAgt");
                            cdtrAgt.Add(clsGlobal.CreateElement(xNSCamt, "FinInstnId", "BIC", sBLZ));
                            rltdAgts.Add(cdtrAgt);
                        }
                    }
                }
                string svwz = rs.GetValue("VWZ").Trim();

                // Purpose text containing tabs is written as one Ustrd per tab-separated line,
                // with no length limit per line.
                if (svwz.IndexOf('\t') > -1)
                {
                    String[] sArr = svwz.Split('\t');
                    txDtls.Add(new XElement(xNSCamt + "RmtInf"));
                    XElement xRmtInf = txDtls.Element(xNSCamt + "RmtInf");
                    foreach (string s in sArr)
                    {
                        xRmtInf.Add(clsGlobal.CreateElement(xNSCamt, "Ustrd", s));
                    }
                }
                else
                {
                    svwz = svwz.Replace('\t', ' ').Trim();

                    // Longer text is split into Ustrd parts of 140 characters. Example: 300
                    // characters give parts of 140, 140 and 20, because the next length, 300 -
                    // 420, is negative and ends the loop; 280 characters give exactly two parts.
                    if (svwz.Length > 140)
                    {
                        int iLen = 140;
                        int i=0;
                        txDtls.Add(new XElement(xNSCamt + "RmtInf"));
                        XElement xRmtInf = txDtls.Element(xNSCamt + "RmtInf");

                        while (iLen > 0)
                        {
                            xRmtInf.Add(clsGlobal.CreateElement(xNSCamt, "Ustrd", svwz.Substring(i*140, iLen)));
                            i++;
                            iLen = (svwz.Length > 140*(i+1))? 140 : svwz.Length-(i*140);
                        }
                    }
                    else
                    {
                        // Short or empty text becomes a single Ustrd.
                        txDtls.Add(clsGlobal.CreateElement(xNSCamt, "RmtInf", "Ustrd", svwz));
                    }
                }

                // The booking text goes last in the entry, as AddtlNtryInf.
                Ntry.Add(clsGlobal.CreateElement(xNSCamt, "AddtlNtryInf", rs.GetValue("BuchungsText")));
             }

            return Ntry;
        }

        /// <summary>
        /// Builds a proprietary code: NTRF for an amount without a minus and NDDT otherwise,
        /// followed by GVCode and Primanota joined with '+'. Examples: 166 and 9310 give
        /// NTRF+166+9310, an empty GVCode gives NTRF++9310, an empty Primanota gives NTRF+166, and
        /// both empty give NTRF++. GetUmsatzDaten splits this form back into its parts.
        /// </summary>
        XElement GetBankTransactionCode(RecordSet rs)
        {
            XElement bkTxCd = new XElement(xNSCamt + "BkTxCd");
            XElement prtry = new XElement(xNSCamt + "Prtry");

            string cd, gvc, pn;
            cd = (rs.GetValue("Betrag").IndexOf('-') < 0) ? "NTRF" : "NDDT";
            gvc = rs.GetValue("GVCode");
            pn = rs.GetValue("Primanota");

            if (gvc != "" && pn != "")
                cd = cd + "+" + gvc + "+" + pn;
            else if (gvc == "")
                cd = cd + "++" + pn;
            else if (pn == "")
                cd = cd + "+" + gvc;

            prtry.Add(clsGlobal.CreateElement(xNSCamt, "Cd", cd));
            prtry.Add(clsGlobal.CreateElement(xNSCamt, "Issr", "ZKA"));

            bkTxCd.Add(prtry);

            return bkTxCd;
        }

        /// <summary>
        /// Builds an agent element. On the creditor side it uses the row's BLZ_Konto and
        /// KontoNummer; on the debtor side it uses the account's BIC and BLZ_Konto read via
        /// GetKontoInfo. The BIC sits directly under the agent next to an empty FinInstnId, and the
        /// member ID goes under ClrSysMmbId with the clearing system code DEBLZ.
        /// </summary>
        XElement GetAgent(RecordSet rs, bool bCreditor)
        {
            string sAgent = (bCreditor) ? "CdtrAgt" : "DbtrAgt";
            string sBLZ = (bCreditor) ? rs.GetValue("BLZ_Konto") : GetKontoInfo(rs.GetLong("KontoID"), "BIC");
            string sKonto = (bCreditor) ? rs.GetValue("KontoNummer") : GetKontoInfo(rs.GetLong("KontoID"), "BLZ_Konto"); 
            XElement XAgent = new XElement(xNSCamt + sAgent);

            XAgent.Add(new XElement(xNSCamt + "FinInstnId"));

            XAgent.Add(new XElement(xNSCamt + "BIC", sBLZ));

            XAgent.Add(new XElement(xNSCamt + "ClrSysMmbId"));

            XElement dbtrAgtClrSysMmbId = XAgent.Element(xNSCamt + "ClrSysMmbId");

            dbtrAgtClrSysMmbId.Add(clsGlobal.CreateElement(xNSCamt, "ClrSysId", "Cd", "DEBLZ"));
            dbtrAgtClrSysMmbId.Add(clsGlobal.CreateElement(xNSCamt, "MmbId", sKonto));

            return XAgent;
        }

        /// <summary>
        /// Returns one column of the Konten row with that ID, or an empty string when no such row
        /// exists.
        /// </summary>
        string GetKontoInfo(long KontoID, string sInfo)
        {
            using (RecordSet rs = new RecordSet("Select * from Konten where ID = " + KontoID.ToString(), m_DB))
            {
                rs.MoveFirst();
                if (rs.EOF)
                    return "";
                string s = rs.GetValue(sInfo);
                rs.Close();
                return s;
            }
        }

        /// <summary>
        /// Reads IBAN, BIC and currency from an Acct element. Without an IBAN it derives them from
        /// the Othr text: the eight characters before the first slash and the first ten after it go
        /// to SepaCheck.GetIBANandBICFromKonto, and the last three characters become the currency.
        /// Example: 12345678/0123456789EUR gives 12345678, 0123456789 and EUR.
        /// </summary>
        void GetKonto(XElement element, ref string IBAN, ref string BIC, ref string sWaeh)
        {
            IBAN = clsGlobal.GetInnerText(element, "IBAN");
            BIC = clsGlobal.GetInnerText(element, "BIC");
            sWaeh = clsGlobal.GetInnerText(element, "Ccy");

            if (!string.IsNullOrEmpty(IBAN)) return;

            try
            {
                string sOthr = clsGlobal.GetInnerText(element, "Othr");

                int pos = sOthr.IndexOf("/");
                // Also returns when there is no slash at all; the IBAN then stays empty.
                if (pos < 8) return;

                // A failure after this point is swallowed. With fewer than ten characters after
                // the slash, for example, the eight-character BIC is kept and the IBAN stays
                // empty.
                BIC = sOthr.Substring(pos - 8, 8);
                string sTemp = sOthr.Substring(pos + 1);
                IBAN = sTemp.Substring(0, 10);
                sWaeh = sTemp.Substring(sTemp.Length -3,3);

                SepaCheck.GetIBANandBICFromKonto(BIC, IBAN, ref IBAN, ref BIC);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Removes every minus and turns commas into points, with Ccy fixed to EUR, so the sign
        /// must be written separately as CdtDbtInd. Example: -12,50 becomes 12.50.
        /// </summary>
        XElement CreateCurrencyElement(string sText)
        {
            sText = sText.Replace("-", "");
            XElement xCurrency = new XElement(xNSCamt + "Amt",
                 new XAttribute("Ccy", "EUR"),
                 sText.Replace(",", ".")
            );
            return xCurrency;
        }
    }
}
