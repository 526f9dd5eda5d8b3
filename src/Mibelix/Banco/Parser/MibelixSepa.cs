/*
 * Reads and writes SEPA payment files for two kinds of orders, credit transfers and direct debits.
 * The orders are kept in a two-element array of MibelixAuftrag lists indexed by eGutLast. Parse
 * loads an XML string and picks the kind from the first PmtMtd element. It then walks every
 * element in document order, filling orders and their accounts as matching tags appear.
 * GenerateXML and GenerateXMLSammel set format, version and batch flags; GetXML then uses the
 * transfer list if it has orders, otherwise the debit list, and a per-version builder writes one
 * group header, one PmtInf block built from the first order and one transaction element per order.
 * Builders and helpers share xNS, aktAuftrag and sepaDoc, so each builder sets the namespace and
 * the current order before calling a helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;

using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    public class MibelixSepa
    {
        /// <summary>
        /// Position read by the private getAuftrag property. Auftrag(ind) sets it just before
        /// reading, so it only ever holds the last requested index.
        /// </summary>
        private int mIndex = 0;
        /// <summary>
        /// Slot 0 holds transfer orders and slot 1 direct debit orders. GetXML relies on that
        /// layout, and every other access indexes with (int)eGutLast, so the enum values used with
        /// this array must map to 0 or 1.
        /// </summary>
        private List<MibelixAuftrag>[] m_Auftraege;
        /// <summary>
        /// This is set by GenerateXMLSammel and cleared by GenerateXML, so a later single export on
        /// the same instance writes no batch headers or batch BtchBookg values.
        /// </summary>
        private bool mbSammel = false;
        /// <summary>
        /// Set only by GenerateXMLSammel. When true, AddAuftrageber writes a PmtTpInf carrying the
        /// local instrument INST next to the SEPA service level.
        /// </summary>
        private bool mbIPZ = false;
        /// <summary>
        /// Passed to clsGlobal.GetSEPACoding for every name and remittance text that is written. It
        /// is true when the requested version lies above anlage_3_2_6 in the enum's order.
        /// </summary>
        private bool bUmlaute = false;
        /// <summary>
        /// Running file number stamped on parsed orders as DateiNr. Neither Init nor Parse resets
        /// it, so a second Parse on the same instance continues counting from where the first one
        /// stopped.
        /// </summary>
        private int mDateiNr = 0;
        /// <summary>
        /// Creditor identifier remembered while parsing direct debits. ParseLastschrift clears it,
        /// and both a CdtrSchmeId element and each transaction may replace it. A transaction that
        /// has no identifier of its own inherits the last one found.
        /// </summary>
        private string mGID = "";

        private const string SEPA_XML_SCHEMA        = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Prepended by the 3.3.0 and 3.3.1 builders, so their output starts with lowercase utf-8.
        /// The older transfer builders prepend the XDeclaration's own text instead, and the older
        /// debit builders write no declaration at all.
        /// </summary>
        private const string SEPA_DECLARATION       = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

        /// <summary>
        /// Order currently being written. Builders first point it at the first order, because the
        /// header and PmtInf block take the initiator name, date and account from it. They then
        /// point it at each order in turn while the transaction elements are built.
        /// </summary>
        private MibelixAuftrag aktAuftrag;
        /// <summary>
        /// Namespace used both to create elements and to find them again with Element(). Builders
        /// set it to the message schema; the parsers set it to the namespace of the parsed root.
        /// </summary>
        private XNamespace xNS;
        /// <summary>
        /// Holds the parsed input or the generated output. XDocument.ToString leaves out the
        /// declaration, which is why the builders prepend one themselves.
        /// </summary>
        private XDocument sepaDoc;

        /// <summary>
        /// Selects the list used by Count, Add and Auftrag. Parse and the GetXML dispatchers
        /// overwrite it, so after parsing or generating it points at the kind of order just
        /// handled.
        /// </summary>
        public mibelixGutLastKennung eGutLast { get; set; }
        public mibelixXMLVersion xmlVersion { get; set; }
        public mibelixXMLFormat xmlFormat { get; set; }

        public MibelixSepa()
        {
            Init();
        }

        public MibelixSepa(mibelixGutLastKennung glKennung)
        {
            // Sets the kind before Init, so Count and Add work on the chosen list from the start.
            eGutLast = glKennung;
            Init();
        }

        public MibelixSepa(string sXML)
        {
            Init();
            // The bool result of Parse is dropped here. A failed parse leaves an object whose
            // lists are empty or hold the orders stored before the failure.
            Parse(sXML);
        }

       /// <summary>
       /// Creates both lists empty and is called by every constructor. Parse appends to the lists
       /// rather than clearing them, so orders from an earlier parse remain until the object or the
       /// Auftraege array is replaced.
       /// </summary>
       private void Init()
        {
            m_Auftraege = new List<MibelixAuftrag>[2];
            m_Auftraege[0] = new List<MibelixAuftrag>();
            m_Auftraege[1] = new List<MibelixAuftrag>();
            sepaDoc = new XDocument();
            Logger.CheckIfLog(false);
        }

        public int Count
        {
            // Counts only the list chosen by eGutLast, not both lists. The same object can
            // therefore report a different count after eGutLast changes.
            get { return m_Auftraege[(int)eGutLast].Count; }
        }

        public MibelixAuftrag Auftrag(int ind)
        {
            // Stores the index first, because getAuftrag takes no argument and reads mIndex. An
            // index outside the list throws ArgumentOutOfRangeException from the list indexer.
            mIndex = ind;
            return getAuftrag;
        }

        private MibelixAuftrag getAuftrag
        {
            get { return m_Auftraege[(int)eGutLast][mIndex]; }
            // The setter appends to the current list; it does not replace the entry at mIndex.
            set { m_Auftraege[(int)eGutLast].Add(value); }
        }

        public List<MibelixAuftrag>[] Auftraege
        {
            get { return m_Auftraege; }
            // Replacing the array swaps the storage used by every other member. The new array
            // needs at least two non-null lists, because GetXML reads slots 0 and 1 directly.
            set { m_Auftraege = value; }
        }

        public void Add(MibelixAuftrag auftrag)
        {
            // Appends to the list selected by eGutLast. Set eGutLast before adding, because GetXML
            // later decides which kind to export by which slot is filled.
            m_Auftraege[(int)eGutLast].Add(auftrag);
        }

        public bool Check(ref string Text, bool Verbose = false, bool PlatzhalterErlaubt = false)
        {
            // Starts as a copy of the input. CheckSepaString receives it by ref and can write a
            // corrected version into it.
            string sNewText = Text;
            string sError = "";

            // Text is also passed by ref, so CheckSepaString can change it even when Verbose is
            // false and nothing is shown.
            if (!clsGlobal.CheckSepaString(ref Text, ref sNewText, ref sError, PlatzhalterErlaubt))
            {
                if (Verbose)
                {
                    // Drops the last two characters of the collected error text before it is shown
                    // in the prompt.
                    sError = sError.Substring(0, sError.Length - 2);

                    if (MessageBox.Show("Der Text enthält folgende(s) ungültige(s) Zeichen: " 
                                        + sError + "\r\nMöchten Sie diese Zeichen aus dem Text entfernen?"
                                        , "SEPA-Text-Prüfung", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Only a Yes answer replaces the caller's text with the corrected version
                        // and reports success. No leaves Text as CheckSepaString left it and
                        // returns false.
                        Text = sNewText;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return true;
        }

        public string GenerateXML(mibelixXMLFormat Format, mibelixXMLVersion Version)
        {
            // Clearing both flags makes the Grpg, PmtInfId and BtchBookg logic treat this call as
            // a single export, even if GenerateXMLSammel ran earlier on the same object.
            mbSammel = false;
            mbIPZ = false;
            xmlFormat = Format;
            xmlVersion = Version;
            // Example: anlage_3_2_6 gives false and anlage_3_2_7 gives true, provided the enum is
            // declared in version order. The < and > tests throughout this class depend on that
            // order.
            bUmlaute = Version > mibelixXMLVersion.anlage_3_2_6;

            return GetXML();
        }

        public string GenerateXMLSammel(mibelixXMLFormat Format, mibelixXMLVersion Version, bool IPZ = false)
        {
            mbSammel = true;
            // IPZ affects transfer output only; the debit path in AddAuftrageberLast never reads
            // mbIPZ.
            mbIPZ = IPZ;
            xmlFormat = Format;
            xmlVersion = Version;
            bUmlaute = Version > mibelixXMLVersion.anlage_3_2_6;

            return GetXML();
        }

        public bool Parse(string sXML)
        {
            IEnumerable<XElement> res;

            try
            {
                // Replaces sepaDoc with the input. The type-specific parsers walk this document,
                // not the string they receive.
                sepaDoc = XDocument.Parse(sXML);

                // Matches by local name, so any schema namespace is accepted. Only the first
                // PmtMtd decides the kind; later payment blocks are not checked.
                res = sepaDoc.Descendants().Where(p => p.Name.LocalName == "PmtMtd");

                if (res.Count() == 0)
                    return false;

                // Setting eGutLast before the parser runs makes the parsed orders land in the
                // matching list, appended to whatever that list already holds.
                if(res.ElementAt(0).Value == "TRF")
                {
                    eGutLast = mibelixGutLastKennung.dorneDexGutschrift;
                    return ParseUeberweisung(sXML);
                }

                if(res.ElementAt(0).Value == "DD")
                {
                    eGutLast = mibelixGutLastKennung.dorneDexLastschrift;
                    return ParseLastschrift(sXML);
                }

                return false;
            }
            catch (Exception exc)
            {
                // Any exception that reaches this handler, including malformed XML, is shown to
                // the user with its full text and reported as false.
                MessageBox.Show(exc.ToString(), "Parser: ParseXML ");

                return false;
            }
        }

        /// <summary>
        /// Walks every element in document order and reacts to known local names at any depth.
        /// Header and PmtInf fields go into the pending auftrag, and account tags build a
        /// MibelixKonto. Each CdtTrfTxInf completes the pending order with its own fields. An order
        /// with a positive amount receives the current account, file number and sequence type and
        /// is appended. A zero NbOfTxs, an unsupported PmtTpInf code or any exception returns
        /// false, and orders already appended stay in the list.
        /// </summary>
        private bool ParseUeberweisung(string sXML)
        {
            MibelixAuftrag auftrag = new MibelixAuftrag();
            MibelixKonto konto = new MibelixKonto();
            // iNbOfTxs only serves as a guard: an NbOfTxs of zero anywhere, in the group header or
            // in a PmtInf, stops the parse.
            Int16 iNbOfTxs = 0;
            double dCtrlSum = 0.0;
            double dOneRec = 0.0;
            string sPmtMtd = "";
            string sSeq = "";
            bool bBIC = false;
            bool bIBAN = false;

            try
            {
                foreach (XElement element in sepaDoc.Descendants())
                {
                    // Read from the root for each element visited; the value stays the same
                    // throughout the walk.
                    xNS = sepaDoc.Root.Name.Namespace;

                    switch (element.Name.LocalName)
                    {
                        case "NbOfTxs":
                            // Convert.ToInt16 throws on text that is not a whole number within
                            // Int16 range, and the surrounding catch turns that into false.
                            iNbOfTxs = Convert.ToInt16(element.Value.ToString());
                            if (iNbOfTxs == 0)
                                return false;
                            break;
                        case "PmtInf":
                            break;
                        case "PmtTpInf":
                            // GetInnerText returns the first Cd below PmtTpInf in document order.
                            // The service level code is therefore the one checked when it comes
                            // before any local instrument. Only SEPA or CORE is accepted.
                            sPmtMtd = GetInnerText(element, "Cd");
                            if (sPmtMtd != "SEPA" && sPmtMtd != "CORE") return false;
                            break;
                        case "SeqTp":
                            sSeq = element.Value;
                            break;
                        case "ReqdExctnDt":
                            // Dates are stored without hyphens, so text of the form YYYY-MM-DD
                            // becomes YYYYMMDD.
                            auftrag.AusfDatum = element.Value.Replace("-", "");
                            break;
                        case "Dbtr":  // AuftragGeber
                            // Value concatenates the text of all descendants, so a debtor with
                            // both a name and an address yields them run together without
                            // separators.
                            auftrag.AuftragGeber = element.Value;
                            break;
                        case "DbtrAcct": // IBAN
                            // Whichever of IBAN or BIC comes first starts a new account, so both
                            // values end up in the same MibelixKonto whatever their order. Once
                            // orders exist, a new account also starts a new file number.
                            if (!bBIC)
                            {
                                konto = new MibelixKonto();
                                if (m_Auftraege[(int)eGutLast].Count > 0) mDateiNr++;
                            }

                            konto.IBAN = GetInnerText(element, "IBAN");
                            bIBAN = true;
                            break;
                        // Mirrors the DbtrAcct case. When the BIC comes first, this case creates
                        // the account, and the following DbtrAcct only fills in the IBAN.
                        case "DbtrAgt": // BIC
                            if (!bIBAN)
                            {
                                konto = new MibelixKonto();
                                if (m_Auftraege[(int)eGutLast].Count > 0) mDateiNr++;
                            }

                            konto.BIC = GetInnerText(element, "BIC");
                            bBIC = true;
                            break;
                        case "PmtInfId": // NTNUMMER
                            auftrag.PmtInfId = element.Value;
                            break;
                        case "MsgId":
                            // Each MsgId starts a fresh pending order and discards any fields
                            // gathered before it.
                            auftrag = new MibelixAuftrag();
                            auftrag.MsgId = element.Value;
                            break;
                        case "CdtrSchmeId":
                            break;
                        case "CdtTrfTxInf":  // Gutschriften
                            // GetAuftragData fills amount, counterparty, purpose and IDs from this
                            // transaction's subtree. Header fields already set on the pending
                            // order are left in place.
                            GetAuftragData(element, auftrag);
                            dOneRec = Convert.ToDouble(auftrag.Betrag.Wert);

                            if (dOneRec > 0.0)
                            {
                                dCtrlSum += dOneRec;
                                // Orders in the same block share one MibelixKonto instance,
                                // because konto is only replaced when a new account tag appears.
                                auftrag.Konto = konto;
                                // Lifts the file number to at least 1. The first account does not
                                // increment it because the list is still empty, so its orders get
                                // file 1.
                                if (mDateiNr < 1) mDateiNr = 1;
                                auftrag.DateiNr = mDateiNr;
                                auftrag.SequenceTyp = sSeq;
                                m_Auftraege[(int)eGutLast].Add(auftrag);

                                // A new pending order starts for the next transaction. The account
                                // flags reset so that the next account tag opens a new
                                // MibelixKonto.
                                auftrag = new MibelixAuftrag();
                                bBIC = false;
                                bIBAN = false;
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
        /// Same walk as the transfer parser, but for direct debit tags. Creditor-side account tags
        /// build the MibelixKonto, and ReqdColltnDt supplies the date. Each DrctDbtTxInf completes
        /// an order, which also receives the block's local instrument code as AuftragTyp. Only SEPA
        /// is accepted as the first Cd under PmtTpInf. Each PmtInf opens a new pending order and
        /// marks that the next PmtTpInf starts a new file number.
        /// </summary>
        private bool ParseLastschrift(string sXML)
        {
            MibelixAuftrag auftrag = new MibelixAuftrag();
            MibelixKonto konto = new MibelixKonto();
            Int16 iNbOfTxs = 0;
            double dCtrlSum = 0.0;
            double dOneRec = 0.0;
            string sPmtMtd = "";
            string sInstrm = "";
            string sSeq = "";
            bool bBIC = false;
            bool bIBAN = false;
            bool bInfo = false;

            try
            {
                // Cleared so that a creditor identifier from an earlier parse does not carry over
                // into this one.
                mGID = "";
                eGutLast = mibelixGutLastKennung.dorneDexLastschrift;
                xNS = sepaDoc.Root.Name.Namespace;

                foreach (XElement element in sepaDoc.Descendants())
                {
                    switch (element.Name.LocalName)
                    {
                        case "NbOfTxs":
                            iNbOfTxs = Convert.ToInt16(element.Value.ToString());
                            if (iNbOfTxs == 0)
                                return false;
                            break;
                        case "PmtInf":
                            auftrag = new MibelixAuftrag();
                            bInfo = true;
                            break;
                        case "PmtTpInf":
                            if (bInfo)
                            {
                                // Trace from a fresh object: the first block's PmtTpInf raises
                                // mDateiNr from 0 to 1, and its CdtrAcct does not increment
                                // because the list is empty, so its orders get 1. In a second
                                // block, PmtTpInf gives 2 and CdtrAcct, now with orders present,
                                // gives 3, so those orders get 3.
                                mDateiNr++;
                            }

                            bInfo = false;
                            sPmtMtd = GetInnerText(element, "Cd");
                            if (sPmtMtd != "SEPA") return false;

                            // Only direct LclInstrm children are checked, and the first match
                            // wins. Its first Cd becomes the AuftragTyp of every following order
                            // until another PmtTpInf replaces it.
                            foreach (var child in element.Elements())
                            {
                                if (child.Name.LocalName == "LclInstrm")
                                {
                                    sInstrm = GetInnerText(child, "Cd");
                                    break;
                                }
                            }

                            break;
                        case "SeqTp":
                            sSeq = element.Value;
                            break;
                        case "ReqdColltnDt":
                            auftrag.AusfDatum = element.Value.Replace("-", "");
                            break;
                        case "Cdtr":
                            auftrag.AuftragGeber = element.Value;
                            break;
                        case "CdtrAcct": // IBAN
                            if (!bBIC)
                            {
                                konto = new MibelixKonto();
                                if (m_Auftraege[(int)eGutLast].Count > 0) mDateiNr++;
                            }

                            konto.IBAN = GetInnerText(element, "IBAN");
                            bIBAN = true;
                            break;
                        case "CdtrAgt": // BIC
                            if (!bIBAN)
                            {
                                konto = new MibelixKonto();
                                if (m_Auftraege[(int)eGutLast].Count > 0) mDateiNr++;
                            }

                            konto.BIC = GetInnerText(element, "BIC");
                            bBIC = true;
                            break;
                        case "PmtInfId": // NTNUMMER
                            auftrag.PmtInfId = element.Value;
                            break;
                        case "MsgId":
                            auftrag.MsgId = element.Value;
                            break;
                        case "CdtrSchmeId":
                            // GetGlaubigeID receives the CdtrSchmeId element itself here. The
                            // identifier it finds becomes the default for all following
                            // transactions.
                            mGID = GetGlaubigeID(element);
                            break;
                        case "DrctDbtTxInf":
                            GetAuftragData(element, auftrag);
                            dOneRec = Convert.ToDouble(auftrag.Betrag.Wert);

                            if (dOneRec > 0.0)
                            {
                                dCtrlSum += dOneRec;
                                auftrag.Konto = konto;
                                if (mDateiNr < 1)
                                {
                                    bInfo = false;
                                    mDateiNr = 1;
                                }
                                auftrag.DateiNr = mDateiNr;
                                auftrag.SequenceTyp = sSeq;
                                // AuftragTyp holds the local instrument read from the block, for
                                // example CORE or B2B.
                                auftrag.AuftragTyp = sInstrm;
                                m_Auftraege[(int)eGutLast].Add(auftrag);

                                auftrag = new MibelixAuftrag();
                                bBIC = false;
                                bIBAN = false;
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
        /// Searches all descendants in document order and returns the value of the first one whose
        /// local name matches, ignoring namespaces; it returns an empty string when none matches.
        /// Because the search is deep, a tag such as Nm or BIC yields its first occurrence anywhere
        /// in the subtree, whichever party that occurrence belongs to.
        /// </summary>
        private string GetInnerText(XElement element, string sTag)
        {
            string sText = "";

            foreach (XElement sub in element.Descendants())
            {
                if (sub.Name.LocalName == sTag)
                {
                    sText = sub.Value;
                    return sText;
                }
            }

            return sText;
        }

        /// <summary>
        /// Finds a creditor identifier below the given element. The first pass checks each Id
        /// descendant in order. A value is accepted, with every SEPA removed, if it starts with DE
        /// and its fifth to seventh characters pass clsGlobal.isAlpha, or if it contains SEPA after
        /// its first character; other Ids are discarded. If none is accepted, the method follows
        /// DrctDbtTx/CdtrSchmeId/Id/PrvtId directly below the element, using xNS from the parsed
        /// root, and returns the first nested Id. Any exception leaves the current text, normally
        /// empty.
        /// </summary>
        private string GetGlaubigeID(XElement element)
        {
            string sText = "";
            string sId = "";

            try
            {
                // 1. Vorkommen 
                foreach (XElement sub in element.Descendants())
                {
                    if (sub.Name.LocalName == "Id")
                    {
                        sText = sub.Value;
                        // sId is only refreshed for values longer than seven characters. A shorter
                        // Id is tested with the previous Id's three characters, or with an empty
                        // string if it is the first.
                        if(sText.Length > 7) sId = sText.Substring(4, 3);
                        if (sText.IndexOf("DE") == 0 && clsGlobal.isAlpha(sId))
                        {
                            sText = sText.Replace("SEPA", "");
                            break;
                        }
                        else if (sText.IndexOf("SEPA") > 0)
                        {
                            sText = sText.Replace("SEPA", "");
                            break;
                        }
                        else
                            sText = "";
                    }
                }

                if (sText == "")
                {
                    // Reached with a DrctDbtTxInf element when called from GetAuftragData. If
                    // DrctDbtTx is missing, the chained Element call throws and the empty catch
                    // returns the empty text.
                    XElement xE = element.Element(xNS + "DrctDbtTx")
                                         .Element(xNS + "CdtrSchmeId");

                    if (xE != null)
                    {
                        xE = xE.Element(xNS + "Id")
                               .Element(xNS + "PrvtId");
                    }

                    if (xE != null)
                    {
                        foreach (XElement sub in xE.Descendants())
                        {
                            if (sub.Name.LocalName == "Id")
                            {
                                sText = sub.Value;
                                return sText;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return sText;
        }

        private void GetAuftragData(XElement element, MibelixAuftrag auftrag)
        {
            // The amount keeps its text but switches to a decimal comma, e.g. 12.50 becomes 12,50.
            // The currency is always recorded as EUR, whatever the Ccy attribute says.
            auftrag.Betrag.Wert = GetInnerText(element, "InstdAmt").Replace(".", ",");
            auftrag.Betrag.Waehrung = "EUR";

            if (eGutLast == mibelixGutLastKennung.dorneDexLastschrift)
            {
                auftrag.Mandatsref = GetInnerText(element, "MndtId");
                auftrag.DtOfSgntr = GetInnerText(element, "DtOfSgntr").Replace("-", "");
                // A transaction-level identifier overrides the remembered one and becomes the new
                // default for later transactions.
                string sText = GetGlaubigeID(element);
                if (sText != "") mGID = sText;
                auftrag.GläubigerID = mGID;
            }

            auftrag.GegenKonto.BIC = GetInnerText(element, "BIC");
            // Takes the first Nm anywhere in the transaction subtree, so a named party placed
            // earlier than the counterparty would be taken instead.
            auftrag.Empfaenger = GetInnerText(element, "Nm");
            auftrag.GegenKonto.IBAN = GetInnerText(element, "IBAN");
            auftrag.Verwendungszweck = GetInnerText(element, "Ustrd");
            // Purp's Value includes the text of its Cd child, so PurposeCode holds the code
            // itself.
            auftrag.PurposeCode = GetInnerText(element, "Purp");
            auftrag.EndToEndID = GetInnerText(element, "EndToEndId");
        }

        private string GetXML()
        {
            // Transfers take precedence: if both lists hold orders, only the transfer list is
            // exported in this call. With both lists empty the result is an empty string.
            if (m_Auftraege[0].Count > 0)
                return getXMLGut();
            else if (m_Auftraege[1].Count > 0)
                return GetXMLLast();
            else
                return "";
        }

        private string getXMLGut()
        {
            // Fixes eGutLast so that the builder, GetSEPAHeader and AddAuftrageber all read the
            // transfer list.
            eGutLast = mibelixGutLastKennung.dorneDexGutschrift;

            switch (xmlFormat)
            {
                case mibelixXMLFormat.standard:
                    switch (xmlVersion)
                    {
                        case mibelixXMLVersion.anlage_3_2_3: return getXMLGut_Standard_323();
                        case mibelixXMLVersion.anlage_3_2_4: return getXMLGut_Standard_324();
                        case mibelixXMLVersion.anlage_3_2_5: return getXMLGut_Standard_325();
                        case mibelixXMLVersion.anlage_3_2_6:
                        case mibelixXMLVersion.anlage_3_2_7:
                        case mibelixXMLVersion.anlage_3_2_8:
                        case mibelixXMLVersion.anlage_3_2_9:
                            return getXMLGut_Standard_326();
                        case mibelixXMLVersion.anlage_3_3_0: return getXMLGut_Standard_330();
                        case mibelixXMLVersion.anlage_3_3_1: return getXMLGut_Standard_331();
                    }
                    // Any other format or version falls through to an empty string, the same value
                    // a failed build returns.
                    break;
            }

            return "";
        }

        /// <summary>
        /// Builds a transfer document with a single PmtInf in the pain.001.001.02 namespace. The
        /// control sum is the sum of all amounts rounded to two places; e.g. 12,50 and 7,25 give
        /// 19.75. The group header is added first and the PmtInf second. Every order is then
        /// appended as a CdtTrfTxInf inside that one PmtInf, so all transactions share the first
        /// order's account, date and initiator name.
        /// </summary>
        private string getXMLGut_Standard_323()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                // The header and PmtInf read aktAuftrag, so it must point at an order before they
                // are built. An empty list throws here, and the catch returns an empty string.
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:sepade:xsd:pain.001.001.02");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:sepade:xsd:pain.001.001.02 pain.001.001.02.xsd")));

                string sMSGID = GetSEPAMessageID();
                
                XElement xE = new XElement(xNS + "pain.001.001.02");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageber(sMSGID, dCtrlSum));

                sepaDoc.Root.Add(xE);
                // Finds the PmtInf just added, so the transactions go inside it rather than next
                // to it.
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            // XDocument.ToString omits the declaration, so its text is joined back in front.
            // clsGlobal.RemoveWhitespace is applied to the body only.
            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Same structure as the 3.2.3 builder, with the pain.001.002.02 namespace and schema
        /// location. The version-dependent differences come from GetSEPAHeader and AddAuftrageber,
        /// which read xmlVersion to decide Grpg and PmtInfId.
        /// </summary>
        private string getXMLGut_Standard_324()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:swift:xsd:$pain.001.002.02");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:swift:xsd:$pain.001.002.02 pain.001.002.02.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "pain.001.002.02");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageber(sMSGID, dCtrlSum));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// From this version on the message element is CstmrCdtTrfInitn. AddAuftrageber gets
        /// bNbOfTxs true, so the PmtInf repeats the transaction count and control sum.
        /// GetSEPAHeader writes no Grpg, and BtchBookg appears.
        /// </summary>
        private string getXMLGut_Standard_325()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];
                
                for (int i=0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.002.03");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.002.03 pain.001.002.03.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageber(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());

        }

        /// <summary>
        /// Shared by anlage_3_2_6 through anlage_3_2_9, and identical to the 3.2.5 builder except
        /// for the pain.001.003.03 namespace. bUmlaute is true for the later three of these
        /// versions, so the same builder can encode text differently.
        /// </summary>
        private string getXMLGut_Standard_326()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.003.03");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03 pain.001.003.03.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageber(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Uses the pain.001.001.03 namespace and prepends SEPA_DECLARATION instead of the
        /// XDeclaration text. Otherwise it follows the 3.2.5 layout.
        /// </summary>
        private string getXMLGut_Standard_330()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageber(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Produces the same output as the 3.3.0 builder: both use the pain.001.001.03 namespace
        /// and the same helpers.
        /// </summary>
        private string getXMLGut_Standard_331()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageber(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        private string GetXMLLast()
        {
            // Fixes eGutLast on the debit list for the builder and its helpers.
            eGutLast = mibelixGutLastKennung.dorneDexLastschrift;

            switch (xmlFormat)
            {
                case mibelixXMLFormat.standard:
                    switch (xmlVersion)
                    {
                        case mibelixXMLVersion.anlage_3_2_3: return GetXMLLast_Standard_323();
                        case mibelixXMLVersion.anlage_3_2_4: return GetXMLLast_Standard_324();
                        case mibelixXMLVersion.anlage_3_2_5: return GetXMLLast_Standard_325();
                        case mibelixXMLVersion.anlage_3_2_6:
                        case mibelixXMLVersion.anlage_3_2_7:
                        case mibelixXMLVersion.anlage_3_2_8:
                        case mibelixXMLVersion.anlage_3_2_9:
                            return GetXMLLast_Standard_326();
                        case mibelixXMLVersion.anlage_3_3_0: return GetXMLLast_Standard_330();
                        case mibelixXMLVersion.anlage_3_3_1: return GetXMLLast_Standard_331();
                    }
                    break;
            }

            return "";
        }

        /// <summary>
        /// Builds a direct debit document for pain.008.001.01. The message element is created
        /// inside the root and then found again to attach the header and PmtInf. Unlike the
        /// transfer builders, it returns null on failure. On success it returns sepaDoc.ToString()
        /// as is, without a declaration and without passing through RemoveWhitespace.
        /// </summary>
        private string GetXMLLast_Standard_323()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:sepade:xsd:pain.008.001.01");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:sepade:xsd:pain.008.001.01 pain.008.001.01.xsd"),
                                  new XElement(xNS + "pain.008.001.01")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = sepaDoc.Root.Element(xNS + "pain.008.001.01");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageberLast(sMSGID, dCtrlSum));
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }
            }
            catch
            {
                return null;
            }

            return sepaDoc.ToString();
        }

        /// <summary>
        /// Same as the 3.2.3 debit builder except for the pain.008.002.01 namespace.
        /// AddAuftrageberLast and AddPaymentLast add LclInstrm and the older CdtrSchmeId layout
        /// based on xmlVersion.
        /// </summary>
        private string GetXMLLast_Standard_324()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:swift:xsd:$pain.008.002.01");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:swift:xsd:$pain.008.002.01 pain.008.002.01.xsd"),
                                  new XElement(xNS + "pain.008.002.01")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = sepaDoc.Root.Element(xNS + "pain.008.002.01");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageberLast(sMSGID, dCtrlSum));
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }
            }
            catch
            {
                return null;
            }

            return sepaDoc.ToString();
        }

        /// <summary>
        /// Switches to the CstmrDrctDbtInitn message element and passes bNbOfTxs true, so the
        /// PmtInf carries its own count and control sum. AddPaymentLast now writes the CdtrSchmeId
        /// with Othr and SchmeNm.
        /// </summary>
        private string GetXMLLast_Standard_325()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.002.02");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.002.02 pain.008.002.02.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageberLast(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }
            }
            catch
            {
                return null;
            }

            return sepaDoc.ToString();
        }

        /// <summary>
        /// Covers anlage_3_2_6 through anlage_3_2_9 with the pain.008.003.02 namespace. On failure
        /// it first enables logging, then writes the exception to the log and returns null.
        /// </summary>
        private string GetXMLLast_Standard_326()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.003.02");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.003.02 pain.008.003.02.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageberLast(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }
            }
            catch(Exception exc)
            {
                Logger.CheckIfLog(true);
                Logger.WriteLog("GetXMLLast_Standard_326\r\n" + exc.ToString(), false);
                return null;
            }

            return sepaDoc.ToString();
        }

        /// <summary>
        /// Uses the pain.008.001.02 namespace with the 3.2.5 layout, but the result starts with
        /// SEPA_DECLARATION and its body goes through RemoveWhitespace.
        /// </summary>
        private string GetXMLLast_Standard_330()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02 pain.008.001.02.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageberLast(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }
            }
            catch (Exception exc)
            {
                Logger.CheckIfLog(true);
                Logger.WriteLog("GetXMLLast_Standard_330\r\n" + exc.ToString(), false);
                return null;
            }

            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Like the 3.3.0 builder, but each transaction comes from AddPaymentLast3_1, which leaves
        /// out Purp. The standalone value in its XDeclaration never reaches the output, because
        /// SEPA_DECLARATION is prepended instead.
        /// </summary>
        private string GetXMLLast_Standard_331()
        {
            int iCount = m_Auftraege[(int)eGutLast].Count();
            double dCtrlSum = 0;

            try
            {
                aktAuftrag = m_Auftraege[(int)eGutLast][0];

                for (int i = 0; i < iCount; i++)
                {
                    dCtrlSum += MibelixProcs.BetragWert(m_Auftraege[(int)eGutLast][i].Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");
                XNamespace xNSSchema = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "true"),
                              new XElement(xNS + "Document",
                                  new XAttribute("xmlns", xNS),
                                  new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                  new XAttribute(xNSSchema + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02 pain.008.001.02.xsd")));

                string sMSGID = GetSEPAMessageID();

                XElement xE = new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dCtrlSum);
                xE.Add(AddAuftrageberLast(sMSGID, dCtrlSum, true));

                sepaDoc.Root.Add(xE);
                xE = xE.Element(xNS + "PmtInf");

                for (int i = 0; i < iCount; i++)
                {
                    aktAuftrag = m_Auftraege[(int)eGutLast][i];
                    xE.Add(AddPaymentLast3_1(sMSGID));
                }
            }
            catch(Exception exc)
            {
                Logger.CheckIfLog(true);
                Logger.WriteLog("GetXMLLast_Standard_331\r\n" + exc.ToString(), false);
                return null;
            }

            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Builds MSGID followed by today's date, the current long time string and the next value
        /// of clsGlobal.SEPAMessageSequence. The counter is incremented before use, so two IDs
        /// created within the same second still differ. ToLongTimeString follows the current
        /// culture, so the time text does too.
        /// </summary>
        private string GetSEPAMessageID()
        {
            string sResult = "MSGID";

            string sDate = clsGlobal.FormatDateOut(DateTime.Now.ToShortDateString(), "YYYY-MM-DD");
            string sTime = DateTime.Now.ToLongTimeString();
            int iSeqNr = ++clsGlobal.SEPAMessageSequence;

            return sResult + sDate + sTime + iSeqNr.ToString();
        }

        /// <summary>
        /// Appends a GrpHdr to xE and fills it with the message ID, creation time, transaction
        /// count and control sum of the current list, an optional Grpg and the initiator name of
        /// aktAuftrag. The control sum is formatted to two decimals and any comma becomes a dot, so
        /// 19.75 is written with a dot whatever the culture. Every call in this class keeps bGrpg
        /// at its default of true.
        /// </summary>
        private XElement GetSEPAHeader(XElement xE, string sMSGID, double dCtrlSum, bool bGrpg = true)
        {
            xE.Add(new XElement(xNS + "GrpHdr"));
            XElement xGrpHdr = xE.Element(xNS + "GrpHdr");

            if (xGrpHdr != null)
            {
                xGrpHdr.Add(clsGlobal.CreateElement(xNS, "MsgId", sMSGID));
                // CreDtTm joins the current date and time with T and adds a fixed .000Z suffix, so
                // the milliseconds are always written as zero.
                xGrpHdr.Add(clsGlobal.CreateElement(xNS, "CreDtTm", clsGlobal.GetSEPADate(DateTime.Now) + "T" + clsGlobal.GetSEPATime(DateTime.Now) + ".000Z"));
                xGrpHdr.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", m_Auftraege[(int)eGutLast].Count().ToString()));
                xGrpHdr.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));

                if(xmlVersion < mibelixXMLVersion.anlage_3_2_5)
                {
                    // The condition reduces to mbSammel or a version other than 3.2.3. So a 3.2.3
                    // single export gives GRPD, a 3.2.3 batch gives MIXD, and 3.2.4 always gives
                    // MIXD.
                    if (mbSammel || (xmlVersion != mibelixXMLVersion.anlage_3_2_3 && !mbSammel))
                    {
                        if (bGrpg) xGrpHdr.Add(clsGlobal.CreateElement(xNS, "Grpg", "MIXD"));
                    }
                    else
                    {
                        if (bGrpg) xGrpHdr.Add(clsGlobal.CreateElement(xNS, "Grpg", "GRPD"));
                    }
                }

                // The initiator name comes from the first ordering-party line of aktAuftrag, which
                // is the first order when called from the builders.
                xGrpHdr.Add(clsGlobal.CreateElement(xNS, "InitgPty", "Nm"
                                                        , clsGlobal.GetSEPACoding(aktAuftrag.getAuftragGeber(0), bUmlaute, 70).Trim()));
            }

            return xGrpHdr;
        }

        /// <summary>
        /// Builds the transfer PmtInf block from aktAuftrag. It holds the identification, method
        /// TRF, the batch booking flag, an optional count and sum, the payment type and the
        /// execution date. It also holds the debtor's name, account and agent, and charge bearer
        /// SLEV. The builder attaches the transactions to this block afterwards.
        /// </summary>
        private XElement AddAuftrageber(string sMSGID, double dCtrlSum, bool bNbOfTxs = false)
        {
            XElement xE = new XElement(xNS + "PmtInf");

            // PmtInfId is left out only for a 3.2.3 batch export. Every other combination reuses
            // the message ID as the payment information ID.
            if (xmlVersion != mibelixXMLVersion.anlage_3_2_3 || !mbSammel)
                xE.Add(clsGlobal.CreateElement(xNS, "PmtInfId", sMSGID));

            xE.Add(clsGlobal.CreateElement(xNS, "PmtMtd", "TRF"));

            if(xmlVersion > mibelixXMLVersion.anlage_3_2_4)
            {
                if (mbSammel)
                {
                    // For batch exports the option decides the value: with the SammelEinzelbuchung
                    // flag set, BtchBookg is false, otherwise true. Single exports always write
                    // false.
                    if (Option.MibelixOption.GetFlag(Option.MibelixOption.mibelixFlags.mibelixOptSammelEinzelbuchung))
                        xE.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "false"));
                    else
                        xE.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "true"));
                }
                else
                    xE.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "false"));
            }

            if (bNbOfTxs)
            {
                xE.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", m_Auftraege[(int)eGutLast].Count().ToString()));
                xE.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));
            }

            // Instant mode puts LclInstrm INST next to the SEPA service level inside one PmtTpInf
            // element.
            if (mbIPZ)
            {
                XElement xE2 = new XElement(xNS + "PmtTpInf");
                xE2.Add(clsGlobal.CreateElement(xNS, "SvcLvl", "Cd", "SEPA"));
                xE2.Add(clsGlobal.CreateElement(xNS, "LclInstrm", "Cd", "INST"));
                xE.Add(xE2);
            }
            else
                xE.Add(clsGlobal.CreateElement(xNS, "PmtTpInf", "SvcLvl", "Cd", "SEPA"));

            // An order without an execution date gets the fixed literal date. Otherwise the stored
            // text is reformatted by FormatDateOut into the hyphenated form.
            if (String.IsNullOrEmpty(aktAuftrag.AusfDatum))
                xE.Add(clsGlobal.CreateElement(xNS, "ReqdExctnDt", "1999-01-01"));
            else
                xE.Add(clsGlobal.CreateElement(xNS, "ReqdExctnDt"
                                                    , clsGlobal.FormatDateOut(aktAuftrag.AusfDatum, "YYYY-MM-DD")));

            xE.Add(clsGlobal.CreateElement(xNS, "Dbtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getAuftragGeber(0)
                                                                                        , bUmlaute, 70).Trim()));
            // Account data comes from aktAuftrag.Konto, which parsed orders receive from the
            // account tags. Orders added through Add need Konto set; otherwise the builder's catch
            // turns the failure into an empty result.
            xE.Add(clsGlobal.CreateElement(xNS, "DbtrAcct", "Id", "IBAN", aktAuftrag.Konto.IBAN));
            xE.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.Konto.BIC));
            xE.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "SLEV"));

            return xE;
        }

        /// <summary>
        /// Debit counterpart of AddAuftrageber, built from aktAuftrag. It writes method DD,
        /// BtchBookg on every version, and a PmtTpInf with service level, local instrument and
        /// sequence type. It also writes the collection date and the creditor's name, account and
        /// agent.
        /// </summary>
        private XElement AddAuftrageberLast(string sMSGID, double dCtrlSum, bool bNbOfTxs = false)
        {
            XElement xE = new XElement(xNS + "PmtInf");

            if (xmlVersion != mibelixXMLVersion.anlage_3_2_3 || !mbSammel)
                xE.Add(clsGlobal.CreateElement(xNS, "PmtInfId", sMSGID));

            xE.Add(clsGlobal.CreateElement(xNS, "PmtMtd", "DD"));

            if (mbSammel)
            {
                // Reads the single booking flag through Serializer.CurUser rather than GetFlag. A
                // set flag means BtchBookg false; an unset flag means true.
                if (Option.MibelixOption.Serializer.CurUser.Option.Flag.SammelEinzelbuchung)
                    xE.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "false"));
                else
                    xE.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "true"));
            }
            else
                xE.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "false"));

            if (bNbOfTxs)
            {
                xE.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", m_Auftraege[(int)eGutLast].Count().ToString()));
                xE.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));
            }

            XElement xE2 = new XElement(xNS + "PmtTpInf");
            xE2.Add(clsGlobal.CreateElement(xNS, "SvcLvl", "Cd", "SEPA"));

            string lclInstr = "CORE";

            // Kennung HKBME or HKBSE selects B2B. Every other value, including null, keeps CORE.
            switch (aktAuftrag.Kennung)
            {
                case "HKBME":
                case "HKBSE":
                    lclInstr = "B2B";
                    break;
                default:
                    break;
            }

            // 3.2.3 writes no LclInstrm; later versions always write it.
            if (xmlVersion != mibelixXMLVersion.anlage_3_2_3)
                xE2.Add(clsGlobal.CreateElement(xNS, "LclInstrm", "Cd", lclInstr));

            // A sequence type that is null or not exactly four characters is replaced by RCUR on
            // the stored order itself, so the change remains after export. FRST is kept; an empty
            // string becomes RCUR.
            if (aktAuftrag.SequenceTyp == null || aktAuftrag.SequenceTyp.Length != 4)
                aktAuftrag.SequenceTyp = "RCUR";

            xE2.Add(clsGlobal.CreateElement(xNS, "SeqTp", aktAuftrag.SequenceTyp));
            xE.Add(xE2);
            // AusfDatum is expected in the compact form that ConvHbci2Date reads, which is the
            // form the parsers store after removing the hyphens.
            xE.Add(clsGlobal.CreateElement(xNS, "ReqdColltnDt", 
                        clsGlobal.GetSEPADate(MibelixProcs.ConvHbci2Date(aktAuftrag.AusfDatum)))); 
            xE.Add(clsGlobal.CreateElement(xNS, "Cdtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getAuftragGeber(0)
                                                                                                        , bUmlaute, 70).Trim()));
            xE.Add(clsGlobal.CreateElement(xNS, "CdtrAcct", "Id", "IBAN", aktAuftrag.Konto.IBAN));
            xE.Add(clsGlobal.CreateElement(xNS, "CdtrAgt", "FinInstnId", "BIC", aktAuftrag.Konto.BIC));
            xE.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "SLEV"));

            return xE;
        }

        /// <summary>
        /// Builds one CdtTrfTxInf for aktAuftrag. It contains the end-to-end ID, the amount, an
        /// optional creditor agent, the creditor name and IBAN, and an optional purpose code and
        /// remittance text.
        /// </summary>
        private XElement AddPayment(string sMSGID)
        {
            XElement xE = new XElement(xNS + "CdtTrfTxInf");
            // A missing end-to-end ID is written as NOTPROVIDED, so the element is always present.
            if(String.IsNullOrEmpty(aktAuftrag.EndToEndID))
                xE.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", "NOTPROVIDED"));
            else
                xE.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", aktAuftrag.EndToEndID));

            xE.Add(CreateCurrencyElement(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2)));
            // The creditor agent is written only when a BIC is known; an empty BIC omits the whole
            // CdtrAgt element.
            if (aktAuftrag.GegenKonto.BIC.Length > 0)
                xE.Add(clsGlobal.CreateElement(xNS, "CdtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BIC));
            xE.Add(clsGlobal.CreateElement(xNS, "Cdtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70)));
            xE.Add(clsGlobal.CreateElement(xNS, "CdtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN));
            if (!String.IsNullOrEmpty(aktAuftrag.PurposeCode))
            {
                xE.Add(clsGlobal.CreateElement(xNS, "Purp", "Cd", aktAuftrag.PurposeCode));
            }

            // Remittance lines are joined and cut to 147 characters. The element is omitted when
            // the joined text is blank. Otherwise it is built from a second, untrimmed call,
            // passed to GetSEPACoding with a limit of 140.
            string sVWZ = GetVWZAsString(147).Trim();
            if(sVWZ.Length > 0)
                xE.Add(clsGlobal.CreateElement(xNS, "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(GetVWZAsString(147), bUmlaute, 140)));

            return xE;
        }

        /// <summary>
        /// Builds one DrctDbtTxInf. It contains the end-to-end ID, an InstdAmt without an Amt
        /// wrapper, and mandate data with AmdmntInd false. It adds the creditor scheme ID in the
        /// version-dependent layout, the debtor's agent, name and IBAN, and an optional purpose and
        /// remittance text.
        /// </summary>
        private XElement AddPaymentLast(string sMSGID)
        {
            XElement xE = new XElement(xNS + "DrctDbtTxInf");
            if (String.IsNullOrEmpty(aktAuftrag.EndToEndID))
                xE.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", "NOTPROVIDED"));
            else
                xE.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", aktAuftrag.EndToEndID));

            xE.Add(CreateCurrencyElementLast(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2)));

            XElement xE2 = new XElement(xNS + "DrctDbtTx");
            XElement xE3 = new XElement(xNS + "MndtRltdInf");
            xE3.Add(clsGlobal.CreateElement(xNS, "MndtId", aktAuftrag.Mandatsref));
            xE3.Add(clsGlobal.CreateElement(xNS, "DtOfSgntr"
                                                ,clsGlobal.GetSEPADate(MibelixProcs.ConvHbci2Date(aktAuftrag.DtOfSgntr))));
            xE3.Add(clsGlobal.CreateElement(xNS, "AmdmntInd", "false"));
            xE2.Add(xE3);
            XElement xE4;

            // Versions before 3.2.5 use the OthrId layout with IdTp SEPA. From 3.2.5 on, the Othr
            // layout with SchmeNm/Prtry SEPA is used.
            if (xmlVersion < mibelixXMLVersion.anlage_3_2_5)
            {
                xE4 = new XElement(clsGlobal.CreateElement(xNS, "CdtrSchmeId"
                                                        , "Id"
                                                        , "PrvtId"
                                                        , "OthrId"
                                                        , "Id"
                                                        , aktAuftrag.GläubigerID));

                // With descendants Id, PrvtId, OthrId and Id, Count() - 2 is 2 and selects OthrId,
                // so IdTp is appended after the inner Id.
                XElement xSchmeNm = xE4.Descendants()
                            .ElementAt(xE4.Descendants().Count() - 2);
                xSchmeNm.Add(clsGlobal.CreateElement(xNS, "IdTp", "SEPA"));
            }
            else
            {
                xE4 = new XElement(clsGlobal.CreateElement(xNS, "CdtrSchmeId"
                                                        , "Id"
                                                        , "PrvtId"
                                                        , "Othr"
                                                        , "Id"
                                                        , aktAuftrag.GläubigerID));

                XElement xSchmeNm = xE4.Descendants()
                            .ElementAt(xE4.Descendants().Count() - 2);
                xSchmeNm.Add(clsGlobal.CreateElement(xNS, "SchmeNm", "Prtry", "SEPA"));
            }
            
            xE2.Add(xE4);
            xE.Add(xE2);

            // Without a debtor BIC the agent is written as Othr/Id NOTPROVIDED, so every
            // transaction has a DbtrAgt.
            if (aktAuftrag.GegenKonto.BIC.Length > 0)
                xE.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BIC));
            else
                xE.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED"));

            xE.Add(clsGlobal.CreateElement(xNS, "Dbtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70)));
            xE.Add(clsGlobal.CreateElement(xNS, "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN));

            if (!String.IsNullOrEmpty(aktAuftrag.PurposeCode))
            {
                xE.Add(clsGlobal.CreateElement(xNS, "Purp", "Cd", aktAuftrag.PurposeCode));
            }

            // Unlike AddPayment, this writes the trimmed text into Ustrd.
            string sVWZ = GetVWZAsString(147).Trim();
            if (sVWZ.Length > 0)
                xE.Add(clsGlobal.CreateElement(xNS, "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sVWZ, bUmlaute, 140)));

            return xE;
        }

        /// <summary>
        /// Used only by the 3.3.1 builder. It writes the same elements as AddPaymentLast, with the
        /// Othr/SchmeNm creditor ID from SetGlauebigerID, but adds no Purp element even when
        /// PurposeCode is set.
        /// </summary>
        private XElement AddPaymentLast3_1(string sMSGID)
        {
            XElement xE = new XElement(xNS + "DrctDbtTxInf");
            if (String.IsNullOrEmpty(aktAuftrag.EndToEndID))
                xE.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", "NOTPROVIDED"));
            else
                xE.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", aktAuftrag.EndToEndID));

            xE.Add(CreateCurrencyElementLast(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2)));

            XElement xE2 = new XElement(xNS + "DrctDbtTx");
            XElement xE3 = new XElement(xNS + "MndtRltdInf");
            xE3.Add(clsGlobal.CreateElement(xNS, "MndtId", aktAuftrag.Mandatsref));
            xE3.Add(clsGlobal.CreateElement(xNS, "DtOfSgntr"
                                                , clsGlobal.GetSEPADate(MibelixProcs.ConvHbci2Date(aktAuftrag.DtOfSgntr))));
            xE3.Add(clsGlobal.CreateElement(xNS, "AmdmntInd", "false"));
            xE2.Add(xE3);
            xE2.Add(SetGlauebigerID());
            xE.Add(xE2);

            if (aktAuftrag.GegenKonto.BIC.Length > 0)
                xE.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BIC));
            else
                xE.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED"));

            xE.Add(clsGlobal.CreateElement(xNS, "Dbtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70)));
            xE.Add(clsGlobal.CreateElement(xNS, "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN));

            string sVWZ = GetVWZAsString(147).Trim();
            if (sVWZ.Length > 0)
                xE.Add(clsGlobal.CreateElement(xNS, "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sVWZ, bUmlaute, 140)));

            return xE;
        }

        /// <summary>
        /// Returns a CdtrSchmeId for aktAuftrag.GläubigerID in the Othr layout. With descendants
        /// Id, PrvtId, Othr and Id, Count() - 2 is 2 and points at Othr, which then receives
        /// SchmeNm/Prtry SEPA after its Id.
        /// </summary>
        private XElement SetGlauebigerID()
        {
            XElement xE4 = new XElement(clsGlobal.CreateElement(xNS, "CdtrSchmeId"
                                                        , "Id"
                                                        , "PrvtId"
                                                        , "Othr"
                                                        , "Id"
                                                        , aktAuftrag.GläubigerID));

            XElement xSchmeNm = xE4.Descendants()
                        .ElementAt(xE4.Descendants().Count() - 2);
            xSchmeNm.Add(clsGlobal.CreateElement(xNS, "SchmeNm", "Prtry", "SEPA"));

            return xE4;
        }



        /// <summary>
        /// Transfers wrap InstdAmt in Amt with Ccy EUR. The already formatted text only has its
        /// comma turned into a dot, e.g. 12,50 becomes 12.50.
        /// </summary>
        private XElement CreateCurrencyElement(string sText)
        {
            XElement xE = null;
            xE = new XElement(xNS + "Amt"
                                  , new XElement(xNS + "InstdAmt"
                                                   , new XAttribute("Ccy", "EUR"), sText.Replace(",", ".")));

            return xE;
        }

        private XElement CreateCurrencyElementLast(string sText)
        {
            XElement xE = null;
            // A whole amount gets a trailing dot before BetragWert, e.g. 25 becomes 25. with a dot
            // appended. The value is then formatted again by Betrag2String and written with a dot
            // as the decimal separator.
            if (sText.IndexOf('.') < 0 && sText.IndexOf(',') < 0)
                sText = sText + ".";

            xE = new XElement(xNS + "InstdAmt"
                                    , new XAttribute("Ccy", "EUR")
                                    , MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sText)).Replace(",", "."));

            return xE;
        }

        /// <summary>
        /// Joins all remittance lines of aktAuftrag with single spaces and cuts the result to
        /// iMaxLength. For example, lines of 100 and 60 characters join to 161 and are cut to 147.
        /// </summary>
        private string GetVWZAsString(int iMaxLength)
        {
            string sReturn = aktAuftrag.getVerwendungszweck(0);
            int iCount = aktAuftrag.getVWZCount();

            for (int i = 1; i < iCount; i++)
            {
                sReturn = sReturn + " " + aktAuftrag.getVerwendungszweck(i);
            }

            if(sReturn.Length > iMaxLength)
                sReturn = sReturn.Substring(0, iMaxLength);

            return sReturn;
        }

    }
}
