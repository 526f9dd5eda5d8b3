/*
 * Reads and builds pain.001.001.09 credit-transfer XML for one foreign payment order held in a
 * MibelixDTAZVDaten object, and defines the MibelixKonto account type it fills. Parsing loads the
 * text into sepaDoc and goes on only when the first PmtMtd is TRF. It then walks every descendant
 * element in document order, filling the debtor, date and account, and hands each transaction
 * block to GetAuftragData. Generation runs GenerateXML, GetXML and getXMLHKAUP, which sets xNS and
 * IsTRF, writes the group header, lets AddAuftrageber build PmtInf and appends one CdtTrfTxInf
 * from AddPayment. The builders read xNS, IsTRF and mAuftrag as shared fields, so they only work
 * after getXMLHKAUP has set them.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// MIBELIX-Klasse, die das Einlesen und Erzeugen einer SEPA-XML-Datei (pain.001.001.09) für DTAZV-Anweisungen ermöglicht 
    /// </summary>
    public class MibelixHKAUP
    {
        /// <summary>
        /// Namespace bound to the xsi prefix in the generated root, so the schemaLocation attribute
        /// can be written as xsi:schemaLocation.
        /// </summary>
        private const string SEPA_XML_SCHEMA = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Prepended by hand in getXMLHKAUP because XDocument.ToString() leaves out the
        /// XDeclaration.
        /// </summary>
        private const string SEPA_DECLARATION = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        /// <summary>
        /// The one order that parsing fills and generation reads; Init replaces it with an empty
        /// order, and the data constructor or the Auftrag setter swaps in a caller's object.
        /// </summary>
        private MibelixDTAZVDaten mAuftrag;
        /// <summary>
        /// Namespace used for every element the builders create or look up. getXMLHKAUP sets it to
        /// the pain.001.001.09 URN; ParseUeberweisung sets it to the parsed root's namespace.
        /// </summary>
        private XNamespace xNS;
        /// <summary>
        /// Replaced on each Parse and each generation, so it only holds the most recent document.
        /// </summary>
        private XDocument sepaDoc;
        /// <summary>
        /// Set in getXMLHKAUP from the numeric Zahlungsart and read by AddAuftrageber and
        /// AddPayment to choose between transfer (TRF) and cheque (CHK) output.
        /// </summary>
        private bool IsTRF = false;


        public MibelixHKAUP()
        {
            Init();
        }
        /// <summary>
        /// Keeps a reference to the caller's order rather than a copy, so later changes made
        /// through either reference show up in generated XML.
        /// </summary>
        public MibelixHKAUP(MibelixDTAZVDaten daten)
        {
            Init();
            mAuftrag = daten;
        }
        /// <summary>
        /// The bool from Parse is dropped; a caller finds out whether parsing worked only by
        /// inspecting Auftrag afterwards.
        /// </summary>
        public MibelixHKAUP(string sXML)
        {
            Init();
            Parse(sXML);
        }

        private void Init()
        {
            mAuftrag = new MibelixDTAZVDaten();
            sepaDoc = new XDocument();
            Logger.CheckIfLog(false);
        }

        /// <summary>
        /// vollständiger Auftrag (Überweisung/Lastschrift/Scheck/...), kann auch geparsed eingelesen oder zu exportieren werden
        /// </summary>
        public MibelixDTAZVDaten Auftrag { get => mAuftrag; set => mAuftrag = value; }

        /// <summary>
        /// prüfen, ob der Text Sepa-konforme Zeichen enthält, d.h. nur alphanumerische Zeichen und /-?:().,‘+ und Leerzeichen
        /// </summary>
        /// <param name="Text">der zu prüfende Text</param>
        /// <returns>true, falls er so oder mit Reparaturen prüfen lässt</returns>
        public bool Check(ref string Text, bool Verbose = false, bool PlatzhalterErlaubt = false)
        {
            // sCleared starts as the input text and sChars as empty; CheckSepaString fills them
            // with the repaired text and the offending characters.
            string sCleared = Text, sChars = "";

            if (clsGlobal.CheckSepaString(ref Text, ref sCleared, ref sChars, PlatzhalterErlaubt))
            {
                return true;
            }
            else
            {
                if (Verbose)
                {
                    // Drops the last two characters of the collected character list before it is
                    // shown in the dialog.
                    sChars = sChars.Substring(0, sChars.Length - 2);
                    if (MessageBox.Show("Der Text enthält folgende(s) ungültige(s) Zeichen: " + sChars + "\r\n" +
                        "Möchten Sie diese Zeichen aus dem Text entfernen?", "SEPA-Text-Prüfung", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The repaired text goes back to the caller through the ref parameter only
                        // when the user answers Yes; on No the method returns false.
                        Text = sCleared;
                        return true;
                    }
                    else return false;
                }
                else return false;
            }

        }

        /// <summary>
        /// Public entry point for export; fill Auftrag first, because everything written comes from
        /// it. It returns "" when building fails.
        /// </summary>
        public string GenerateXML()
        {
            return GetXML();
        }
        /// <summary>
        /// einen SEPA-XML-String beliebigen Typs parsen und die Elemente extrahieren
        /// </summary>
        /// <param name="sXML">der zu parsende XML-String</param>
        /// <returns>true bei Erfolg und Wert für Auftrag ist auswertbar</returns>
        public bool Parse(string sXML)
        {
            try
            {
                // A malformed string throws here and ends in the catch below, which shows the
                // exception text and returns false.
                sepaDoc = XDocument.Parse(sXML);

                //nach erster Zeile, d.h. nach Transaktionstyp suchen
                var elements = from p in sepaDoc.Descendants()
                           where p.Name.LocalName == "PmtMtd"
                           select p;
                // The query is lazy, so Count() and ElementAt(0) each run it again over the
                // descendants; only the first PmtMtd in document order decides the branch.
                if (elements.Count() == 0) return false;

                // Any other payment method, CHK included, gives false even though getXMLHKAUP can
                // write CHK documents, so cheque orders cannot be read back here.
                if (elements.ElementAt(0).Value == "TRF")
                {
                    return ParseUeberweisung(sXML);
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Parser: HKAUP: ParseXML ");
                return false;
            }
        }

        /// <summary>
        /// Walks every descendant of sepaDoc in document order, so nested elements are visited
        /// after their parent. An early false leaves mAuftrag partly filled.
        /// </summary>
        private bool ParseUeberweisung(string sXML)
        {
            MibelixKonto aKto = new MibelixKonto();
            string sType = "";

            try
            {
                // Because the walk is flat, an element name matches wherever it sits. For example,
                // the Ccy inside DbtrAcct is seen a second time under the Ccy case after GetKonto
                // has read it.
                foreach (XElement element in sepaDoc.Descendants())
                {
                    // The namespace is taken from the parsed root, not fixed to pain.001.001.09,
                    // so documents with another namespace URN still parse.
                    xNS = sepaDoc.Root.Name.Namespace;
                    switch (element.Name.LocalName)
                    {
                        case "NbOfTxs":
                            // NbOfTxs appears in both GrpHdr and PmtInf, and each one is checked.
                            // A value that is not a number or falls outside the Int16 range throws
                            // and makes the method return false.
                            int Anzahl = Convert.ToInt16(element.Value.ToString());
                            if (Anzahl == 0) return false;
                            break;
                        case "PmtInf":
                            break;
                        case "PmtTpInf":
                            sType = this.GetInnerText(element, "Cd");
                            // The first Cd under PmtTpInf must be NURG, URGP or SDVA; any other
                            // code, or a missing one (""), rejects the whole document.
                            if (sType != "NURG" && sType != "URGP" && sType != "SDVA") return false;
                            break;
                        case "ReqdExctnDt":
                            sType = this.GetInnerText(element, "Dt");
                            // Dt arrives as YYYY-MM-DD; dropping the dashes gives the YYYYMMDD
                            // form passed to ConvHbci2Date.
                            mAuftrag.AusfDatum = MibelixProcs.ConvHbci2Date(sType.Replace("-", ""));
                            break;
                        case "Dbtr":
                            mAuftrag.Auftraggeber.Name = GetInnerText(element, "Nm");
                            mAuftrag.Auftraggeber.Strasse = GetInnerText(element, "StrtNm");
                            mAuftrag.Auftraggeber.Ort = GetInnerText(element, "TwnNm");
                            mAuftrag.Auftraggeber.Land = GetInnerText(element, "Ctry");
                            break;
                        case "DbtrAcct":
                            // GetKonto returns a new account, which replaces aKto. BIC and Ccy set
                            // before this point would be lost, so they must come after DbtrAcct in
                            // the document.
                            aKto = this.GetKonto(element);
                            break;
                        case "DbtrAgt":
                            // Writes into the account that GetKonto built, which relies on DbtrAgt
                            // following DbtrAcct as it does in pain.001.
                            aKto.BIC = GetInnerText(element, "BICFI");
                            break;
                        case "PmtInfId":
                            break;
                        case "MsgId":
                            break;
                        case "Ccy":
                            aKto.Waehrung = element.Value.ToString();
                            break;
                        case "CdtTrfTxInf":
                            // Each CdtTrfTxInf writes into the same order. With several
                            // transactions the scalar fields keep the last one, while remittance
                            // texts pile up in VWZ.
                            GetAuftragData(element, mAuftrag);
                            break;
                    }
                }
                // The account is only stored after the walk ends without an exception or early
                // return.
                mAuftrag.Konto = aKto;
            }
            catch
            {
                // Any exception while reading, such as a missing Ccy attribute on InstdAmt, turns
                // into a plain false with no message, unlike the catch in Parse.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the value of the first descendant in document order whose local name matches,
        /// ignoring namespace, or "" when there is none. The element itself is never matched, only
        /// its descendants.
        /// </summary>
        private string GetInnerText(XElement element, string sTag)
        {
            string sText = "";

            foreach (XElement el in element.Descendants())
            {
                if (el.Name.LocalName == sTag)
                {
                    sText = el.Value;
                    return sText;
                }
            }
            return sText;
        }

        /// <summary>
        /// Fills recipient, recipient bank, amount, charges, instruction keys and remittance text
        /// from one CdtTrfTxInf. Charges and instruction keys are written to the field mAuftrag
        /// rather than the parameter; its only call passes mAuftrag, so both are the same object.
        /// </summary>
        private void GetAuftragData(XElement element, MibelixDTAZVDaten auftrag)
        {
            bool bFirstAttr = false;
            foreach (XElement el in element.Descendants())
            {
                switch (el.Name.LocalName)
                {
                    case "InstdAmt":
                        // The XML decimal point becomes a comma for the order's amount; "1234.56"
                        // is stored as "1234,56", the reverse of CreateCurrencyElement.
                        auftrag.Betrag.Wert = el.Value.Replace(".", ",");
                        // Currency comes from the Ccy attribute of InstdAmt; if it is missing the
                        // null dereference throws and ParseUeberweisung returns false.
                        auftrag.Betrag.Waehrung = el.Attribute("Ccy").Value.ToString();
                        break;
                    case "ChrgBr":
                        // Maps the charge bearer back to the Entgelt codes AddPayment writes (SHAR
                        // 00, DEBT 01, CRED 02); any other value leaves Entgelt unchanged.
                        string sMode = el.Value.ToString();
                        switch (sMode)
                        {
                            case "SHAR":
                                mAuftrag.Entgelt = "00";
                                break;
                            case "DEBT":
                                mAuftrag.Entgelt = "01";
                                break;
                            case "CRED":
                                mAuftrag.Entgelt = "02";
                                break;
                        }
                        break;
                    case "Cdtr":
                        auftrag.Empfaenger.Name = GetInnerText(el, "Nm");
                        auftrag.Empfaenger.Strasse = GetInnerText(el, "StrtNm");
                        auftrag.Empfaenger.Ort = GetInnerText(el, "TwnNm");
                        auftrag.Empfaenger.Land = GetInnerText(el, "Ctry");
                        break;
                    case "CdtrAgt":
                        auftrag.GegenKonto.BIC = GetInnerText(el, "BICFI");
                        auftrag.GegenBank.Name = GetInnerText(el, "Nm");
                        auftrag.GegenBank.Strasse = GetInnerText(el, "StrtNm");
                        auftrag.GegenBank.Ort = GetInnerText(el, "TwnNm");
                        auftrag.GegenBank.Land = GetInnerText(el, "Ctry");
                        break;
                    case "CdtrAcct":
                        auftrag.GegenKonto.IBAN = GetInnerText(el, "IBAN");
                        break;
                    case "RmtInf":
                        // Only the first Ustrd under each RmtInf is added, as one VWZ entry.
                        auftrag.VWZ.Add(GetInnerText(el, "Ustrd"));
                        break;
                    case "InstrForCdtrAgt":
                        string sValue = GetInnerText(el, "Cd");
                        // The code decides the meaning. A CHQB or HOLD InstrForCdtrAgt fills
                        // Weisungsschluessel1 (CHQB → 02, HOLD → 04). Every other one fills
                        // Weisungsschluessel2 (PHOB → 09, TELB → 10) plus Zusatz. This mirrors
                        // SetWeisungsschluessel, which writes the CHQB/HOLD element first.
                        if (sValue == "CHQB" || sValue == "HOLD")
                        {
                            if (sValue == "CHQB")
                                mAuftrag.ZahlungsartCls.Weisungsschluessel1 = "02";
                            else if (sValue == "HOLD")
                                mAuftrag.ZahlungsartCls.Weisungsschluessel1 = "04";
                        }
                        else
                        {
                            if (sValue == "PHOB")
                                mAuftrag.ZahlungsartCls.Weisungsschluessel2 = "09";
                            else if (sValue == "TELB")
                                mAuftrag.ZahlungsartCls.Weisungsschluessel2 = "10";
                            // Zusatz is read for every code that is not CHQB or HOLD, including
                            // unknown codes that set no key; a later such element overwrites an
                            // earlier Zusatz.
                            sValue = GetInnerText(el, "InstrInf");
                            mAuftrag.ZahlungsartCls.Zusatz = sValue;
                        }
                        bFirstAttr = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads IBAN, Id and Ccy from any depth under the account element. The outer Id is visited
        /// before its children, so its whole text is stored first. With an IBAN account, Nummer
        /// therefore also ends up holding the IBAN; with Othr, the inner Id comes later and
        /// overwrites it with the plain number.
        /// </summary>
        private MibelixKonto GetKonto(XElement element)
        {
            MibelixKonto aKto = new MibelixKonto();
            foreach (XElement el in element.Descendants())
            {
                switch (el.Name.LocalName)
                {
                    case "IBAN":
                        aKto.IBAN = el.Value.ToString();
                        break;
                    case "Id":
                        aKto.Nummer = el.Value.ToString();
                        break;
                    case "Ccy":
                        aKto.Waehrung = el.Value.ToString();
                        break;
                }
            }
            return aKto;
        }


        /// <summary>
        /// den aktuellen XML-String zurückgeben, der ggf. aus mehreren Aufträgen besteht
        /// </summary>
        /// <returns>der gültige SEPA-XML-String oder "", wenn nicht alle Pflichtfelder gefüllt sind</returns>
        private string GetXML()
        {
            return getXMLHKAUP();
        }

        /// <summary>
        /// den aktuellen String nach SEPA-XML (pain.001.001.09) konvertieren und bereitstellen (Auftraggeber-spezifisch)
        /// </summary>
        /// <returns>gültiges SEPA-XML oder ""</returns>
        private string getXMLHKAUP()
        {
            // Fixed at one order; the loops below run once, so the control sum is just this
            // order's amount.
            int iAnzAuftraege = 1;
            double dCtrlSum = 0;

            try
            {
                //Hauptsumme berechnen
                for (int i = 0; i < iAnzAuftraege; i++)
                {
                    dCtrlSum = dCtrlSum + MibelixProcs.BetragWert(mAuftrag.Betrag.Wert);
                }
                dCtrlSum = Math.Round(dCtrlSum, 2);  //2 Stellen hinter dem Komma

                // Payment types below 20 are transfers; for example "11" gives TRF, while "21"
                // gives a cheque written with delivery method RGCD by GetDeliveryMethod.
                IsTRF = MibelixProcs.StringToInt(mAuftrag.Zahlungsart) < 20;

                //Sepa-Kopf
                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.09");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                // Root Document element with the default namespace, the xsi prefix and
                // schemaLocation pointing at pain.001.001.09.xsd.
                sepaDoc = new XDocument(
                  new XDeclaration("1.0", "utf-8", null),
                  new XElement(xNS + "Document"
                      , new XAttribute("xmlns", xNS)
                     , new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA)
                     , new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09" + " " + "pain.001.001.09.xsd")
                     ));

                //MsgID generieren
                string sMSGID = GetSEPAMessageID();
                //nur SEPA-Auftraggeber-Daten generieren
                XElement xNew = new XElement(xNS + "CstmrCdtTrfInitn");
                // Appends GrpHdr to CstmrCdtTrfInitn; it has to come first, because the PmtInf
                // added next must follow the group header in the output.
                XElement grpHeader = this.GetSEPAHeader(xNew, sMSGID, dCtrlSum);
                xNew.Add(this.AddAuftrageber(sMSGID, dCtrlSum));
                sepaDoc.Root.Add(xNew);
                //..jeden Überweisungsauftrag hinzufügen
                xNew = xNew.Element(xNS + "PmtInf");
                for (int ia = 0; ia < iAnzAuftraege; ia++)
                {
                    xNew.Add(this.AddPayment(sMSGID));
                }
            }
            catch
            {
                return "";
            }

            // Any exception while building gives "" instead of a partial document. On success, the
            // manual declaration and a newline come before the whitespace-stripped XML.
            return SEPA_DECLARATION + Environment.NewLine
                + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// eine global eindeutige Nachrichten-ID für den XML-String generieren (max. 35 Stellen)
        /// </summary>
        /// <returns>eindeutige ID als String</returns>
        private string GetSEPAMessageID()
        {
            // The ID joins the literal prefix, the formatted date, the local long-time string and
            // a counter. Its length and characters depend on the current culture's time format.
            string sMsgId = "MSGID";
            string sDate = clsGlobal.FormatDateOut(DateTime.Now.ToShortDateString(), "YYYY-MM-DD");
            string sTime = DateTime.Now.ToLongTimeString();
            // Increments the shared sequence before use, so two IDs built within the same second
            // still differ.
            int iNo = ++clsGlobal.SEPAMessageSequence;

            return sMsgId + sDate + sTime + iNo;
        }

        /// <summary>
        /// SEPA-Auftraggeber-Kopfteil in XML-String generieren (inklusive Gruppenkopf)
        /// </summary>
        /// <param name="xE">das XML-anzuhängenden Element</param>
        /// <param name="sMSGID">die aktuelle MessageID</param>
        /// <param name="dCtrlSum">Gesamtsumme aller Überweisungen mit 2 Stellen hinter dem Komma</param>
        /// <param name="bGrpg">gibt an, ob nur Auftraggeber-Daten oder auch das Element(e) des Auftragsgruppierung generiert werden sollen</param>
        /// <returns>vollständigen SEPA-Kopf als XML-String zurück</returns>
        private XElement GetSEPAHeader(XElement xE, string sMSGID, double dCtrlSum, bool bGrpg = true)
        {
            // Adds a new GrpHdr and then fetches the first GrpHdr under xE; this returns the new
            // one only while xE has no earlier GrpHdr.
            xE.Add(new XElement(xNS + "GrpHdr"));
            XElement xNew = xE.Element(xNS + "GrpHdr");
            if (xNew != null)
            {
                xNew.Add(clsGlobal.CreateElement(xNS, "MsgId", sMSGID));
                xNew.Add(clsGlobal.CreateElement(xNS, "CreDtTm", clsGlobal.GetSEPADate(DateTime.Now) + "T" + clsGlobal.GetSEPATime(DateTime.Now) + ".000Z"));
                // Transaction count is fixed at 1, matching the single payment that getXMLHKAUP
                // appends.
                xNew.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", "1"));
                // The sum is formatted with two decimals, and any decimal comma is turned into the
                // dot that the XML amount needs.
                xNew.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));
                xNew.Add(clsGlobal.CreateElement(xNS, "InitgPty", "Nm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Name, false, 70).Trim()));
            }
            return xNew;
        }

        /// <summary>
        /// SEPA-Auftraggeber-Kopfteil mit globalen Daten für den XML-String generieren
        /// </summary>
        /// <param name="MsgID">die aktuelle MessageID</param>
        /// <param name="dCtrlSum">Gesamtsumme aller Überweisungen mit 2 Stellen hinter dem Komma</param>
        /// <returns>vollständigen SEPA-Kopf als XML-String zurück</returns>
        private XElement AddAuftrageber(string MsgID, double dCtrlSum)
        {
            // Builds the PmtInf block, reusing the message ID as PmtInfId. The same element later
            // receives the transaction from AddPayment.
            XElement xNew = new XElement(xNS + "PmtInf");
            xNew.Add(clsGlobal.CreateElement(xNS, "PmtInfId", MsgID));
            // PmtMtd is the element Parse looks for first, so only documents built with IsTRF true
            // can be read back.
            if (IsTRF)
                xNew.Add(clsGlobal.CreateElement(xNS, "PmtMtd", "TRF"));
            else
                xNew.Add(clsGlobal.CreateElement(xNS, "PmtMtd", "CHK"));
            xNew.Add(clsGlobal.CreateElement(xNS, "BtchBookg", "false"));
            xNew.Add(clsGlobal.CreateElement(xNS, "NbOfTxs", "1"));
            xNew.Add(clsGlobal.CreateElement(xNS, "CtrlSum", clsGlobal.FormatOut(dCtrlSum.ToString(), 2).Replace(",", ".")));
            // When the execution date is today, the fixed date literal is written in place of the
            // real date. Any other date goes through ConvDate2Hbci and FormatDateOut into
            // YYYY-MM-DD.
            if (mAuftrag.AusfDatum == DateTime.Today)
                xNew.Add(clsGlobal.CreateElement(xNS, "ReqdExctnDt", "Dt", "1999-01-01"));      //Date=today
            else
                xNew.Add(clsGlobal.CreateElement(xNS, "ReqdExctnDt", "Dt",
                    clsGlobal.FormatDateOut(MibelixProcs.ConvDate2Hbci(mAuftrag.AusfDatum), "YYYY-MM-DD")));

            XElement xInn = new XElement(xNS + "Dbtr");
            XElement xInn2 = new XElement(xNS + "PstlAdr");
            xInn.Add(clsGlobal.CreateElement(xNS, "Nm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Name, false, 70).Trim()));
            // Debtor street is optional and left out when empty; town and country are always
            // written, even when empty.
            if (!string.IsNullOrEmpty(mAuftrag.Auftraggeber.Strasse))
                xInn2.Add(clsGlobal.CreateElement(xNS, "StrtNm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Strasse, false, 70).Trim()));
            xInn2.Add(clsGlobal.CreateElement(xNS, "TwnNm", clsGlobal.GetSEPACoding(mAuftrag.Auftraggeber.Ort, false, 35).Trim()));
            xInn2.Add(clsGlobal.CreateElement(xNS, "Ctry", mAuftrag.Auftraggeber.Land));
            xInn.Add(xInn2);
            xNew.Add(xInn);

            XElement xInn3 = new XElement(xNS + "DbtrAcct");
            // IBAN wins; without it the plain account number goes under Othr/Id, and the parser's
            // GetKonto reads either form.
            if (!string.IsNullOrEmpty(mAuftrag.Konto.IBAN))
                xInn3.Add(clsGlobal.CreateElement(xNS, "Id", "IBAN", mAuftrag.Konto.IBAN));
            else
                xInn3.Add(clsGlobal.CreateElement(xNS, "Id", "Othr", "Id", mAuftrag.Konto.Nummer));
            xInn3.Add(clsGlobal.CreateElement(xNS, "Ccy", mAuftrag.Konto.Waehrung));
            xNew.Add(xInn3);

            // Without a BIC the debtor agent carries NOTPROVIDED under Othr/Id in place of a bank
            // identifier.
            if (!string.IsNullOrEmpty(mAuftrag.Konto.BIC))
                xNew.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "BICFI", mAuftrag.Konto.BIC));
            else
                xNew.Add(clsGlobal.CreateElement(xNS, "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED"));

            return xNew;
        }

        /// <summary>
        /// SEPA-Auftraggeber-Zahlungsnachricht(en) mit Nachrichten-ID für den XML-String generieren
        /// </summary>
        /// <param name="sMSGID">die aktuelle Message-ID</param>
        /// <returns>vollständigen SEPA-Auftraggeber als XML-String zurück</returns>
        private XElement AddPayment(string sMSGID)
        {
            // Builds one CdtTrfTxInf. Elements appear in the order they are added here, so keep
            // that order when inserting new elements.
            XElement xNew = new XElement(xNS + "CdtTrfTxInf");
            XElement xInn = new XElement(xNS + "PstlAdr");

            // An empty EndToEndID is written as NOTPROVIDED rather than leaving the element out.
            if (string.IsNullOrEmpty(mAuftrag.EndToEndID))
                xNew.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", "NOTPROVIDED"));
            else
                xNew.Add(clsGlobal.CreateElement(xNS, "PmtId", "EndToEndId", mAuftrag.EndToEndID));
            // Service level is always NURG, although the parser also accepts URGP and SDVA.
            xNew.Add(clsGlobal.CreateElement(xNS, "PmtTpInf", "SvcLvl", "Cd", "NURG"));
            // FormatOut gives the amount two decimals; CreateCurrencyElement then swaps the
            // decimal comma for a dot and adds the Ccy attribute.
            xNew.Add(this.CreateCurrencyElement(clsGlobal.FormatOut(mAuftrag.Betrag.Wert, 2), mAuftrag.Betrag.Waehrung));
            // For transfers the charge bearer comes from Entgelt; any code other than 00, 01 or 02
            // leaves ChrgBr out.
            if (IsTRF)
            {
                switch (mAuftrag.Entgelt)
                {
                    case "00":
                        xNew.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "SHAR"));
                        break;
                    case "01":
                        xNew.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "DEBT"));
                        break;
                    case "02":
                        xNew.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "CRED"));
                        break;
                }
            }
            else
            {
                // Cheques always use SHAR plus a ChqInstr of type BCHQ whose delivery method is
                // taken from Zahlungsart.
                xNew.Add(clsGlobal.CreateElement(xNS, "ChrgBr", "SHAR"));
                XElement xInn2 = new XElement(xNS + "ChqInstr");
                xInn2.Add(clsGlobal.CreateElement(xNS, "ChqTp", "BCHQ"));
                xInn2.Add(clsGlobal.CreateElement(xNS, "DlvryMtd", "Cd", this.GetDeliveryMethod()));
                xNew.Add(xInn2);
            }
            if (IsTRF)
            {
                // A transfer with a BIC names the recipient bank only by it; without one, the bank
                // name and address are written, with the street again optional.
                if (mAuftrag.GegenKonto.BIC.Length > 0)
                    xNew.Add(clsGlobal.CreateElement(xNS, "CdtrAgt", "FinInstnId", "BICFI", mAuftrag.GegenKonto.BIC));
                else
                {
                    XElement xInn3 = new XElement(xNS + "CdtrAgt");
                    XElement xInn4 = new XElement(xNS + "FinInstnId");
                    xInn4.Add(clsGlobal.CreateElement(xNS, "Nm", clsGlobal.GetSEPACoding(mAuftrag.GegenBank.Name, false, 140)));
                    xInn = new XElement(xNS + "PstlAdr");
                    if (!string.IsNullOrEmpty(mAuftrag.GegenBank.Strasse))
                        xInn.Add(clsGlobal.CreateElement(xNS, "StrtNm", clsGlobal.GetSEPACoding(mAuftrag.GegenBank.Strasse, false, 70)));
                    xInn.Add(clsGlobal.CreateElement(xNS, "TwnNm", clsGlobal.GetSEPACoding(mAuftrag.GegenBank.Ort, false, 35)));
                    xInn.Add(clsGlobal.CreateElement(xNS, "Ctry", mAuftrag.GegenBank.Land));
                    xInn4.Add(xInn);
                    xInn3.Add(xInn4);
                    xNew.Add(xInn3);
                }
            }
            // The recipient block is written for transfers and cheques alike. Unlike the debtor,
            // the recipient street is always present, even when empty.
            XElement xInn5 = new XElement(xNS + "Cdtr");
            xInn5.Add(clsGlobal.CreateElement(xNS, "Nm", clsGlobal.GetSEPACoding(mAuftrag.Empfaenger.Name, false, 140)));
            xInn = new XElement(xNS + "PstlAdr");
            xInn.Add(clsGlobal.CreateElement(xNS, "StrtNm", clsGlobal.GetSEPACoding(mAuftrag.Empfaenger.Strasse, false, 70)));
            xInn.Add(clsGlobal.CreateElement(xNS, "TwnNm", clsGlobal.GetSEPACoding(mAuftrag.Empfaenger.Ort, false, 35)));
            xInn.Add(clsGlobal.CreateElement(xNS, "Ctry", mAuftrag.Empfaenger.Land));
            xInn5.Add(xInn);
            xNew.Add(xInn5);
            if (IsTRF)
            {
                // The creditor account exists only for transfers: IBAN if set, otherwise the
                // account number under Othr/Id.
                if (!string.IsNullOrEmpty(mAuftrag.GegenKonto.IBAN))
                    xNew.Add(clsGlobal.CreateElement(xNS, "CdtrAcct", "Id", "IBAN", mAuftrag.GegenKonto.IBAN));
                else
                    xNew.Add(clsGlobal.CreateElement(xNS, "CdtrAcct", "Id", "Othr", "Id", mAuftrag.GegenKonto.Nummer));
            }
            // Instruction keys come after the creditor account and before the remittance text.
            this.SetWeisungsschluessel(ref xNew);

            // Remittance text is capped at 140 characters and trimmed; when nothing remains,
            // RmtInf is left out.
            string sValue = this.GetVWZAsString(140).Trim();
            if (sValue.Length > 0)
                xNew.Add(clsGlobal.CreateElement(xNS, "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sValue, false, 140)));

            return xNew;
        }

        private XElement CreateCurrencyElement(string Betrag, string Waehrung)
        {
            // Builds Amt/InstdAmt with a Ccy attribute and the amount text using a dot, for
            // example "1234,50" becomes "1234.50".
            XElement xElem = new XElement(xNS + "Amt", new XElement(xNS + "InstdAmt"
                , new XAttribute("Ccy", Waehrung), Betrag.Replace(",", ".")));
            return xElem;
        }

        /// <summary>
        /// Writes up to two InstrForCdtrAgt elements: first a cheque handling code, then a phone or
        /// telephone advice code with Zusatz as InstrInf. For example, key 1 set to 02 and key 2
        /// set to 10 give CHQB, then TELB.
        /// </summary>
        private void SetWeisungsschluessel(ref XElement xNew)
        {
            // Only keys 1 and 2 are searched for 02 and 04, and 02 wins when both are present.
            if (this.HasKey(2, "02"))
                xNew.Add(clsGlobal.CreateElement(xNS, "InstrForCdtrAgt", "Cd", "CHQB"));            //Scheck per Post zum Kunden schicken
            else if (this.HasKey(2, "04"))
                xNew.Add(clsGlobal.CreateElement(xNS, "InstrForCdtrAgt", "Cd", "HOLD"));            //Scheck bei Bank-Abteilung hinterlegen

            // All four keys are searched for 09 and 10, and 09 wins when both occur.
            if (this.HasKey(4, "09"))
            {
                XElement xInn = new XElement(xNS + "InstrForCdtrAgt");
                xInn.Add(clsGlobal.CreateElement(xNS, "Cd", "PHOB"));
                xInn.Add(clsGlobal.CreateElement(xNS, "InstrInf", mAuftrag.ZahlungsartCls.Zusatz));
                xNew.Add(xInn);
            }
            else if (this.HasKey(4, "10"))
            {
                XElement xInn = new XElement(xNS + "InstrForCdtrAgt");

                xInn.Add(clsGlobal.CreateElement(xNS, "Cd", "TELB"));
                xInn.Add(clsGlobal.CreateElement(xNS, "InstrInf", mAuftrag.ZahlungsartCls.Zusatz));
                xNew.Add(xInn);
            }
        }

        /// <summary>
        /// Maps cheque payment types 20–22 and 30–32 to delivery-method codes; any other value
        /// gives "", which is still written as an empty Cd.
        /// </summary>
        private string GetDeliveryMethod()
        {
            switch (mAuftrag.Zahlungsart)
            {
                case "20":
                    return "MLCD";
                case "21":
                    return "RGCD";
                case "22":
                    return "CRCD";
                case "30":
                    return "MLDB";
                case "31":
                    return "RGDB";
                case "32":
                    return "CRDB";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns true when any of the first bis instruction keys equals key; bis 2 checks keys 1
        /// and 2, bis 4 checks all four, and values above 4 add nothing.
        /// </summary>
        private bool HasKey(int bis, string key)
        {
            for (int i = 0; i < bis; i++)
            {
                switch (i)
                {
                    case 0:
                        if (mAuftrag.ZahlungsartCls.Weisungsschluessel1 == key) return true;
                        break;
                    case 1:
                        if (mAuftrag.ZahlungsartCls.Weisungsschluessel2 == key) return true;
                        break;
                    case 2:
                        if (mAuftrag.ZahlungsartCls.Weisungsschluessel3 == key) return true;
                        break;
                    case 3:
                        if (mAuftrag.ZahlungsartCls.Weisungsschluessel4 == key) return true;
                        break;
                    default:
                        break;
                }
            }
            return false;
        }

        private string GetVWZAsString(int iMaxLength)
        {
            // AsString merges all VWZ lines into one string; anything past iMaxLength is cut, so a
            // 150-character text keeps its first 140.
            string sValue = mAuftrag.VWZ.AsString;

            if (sValue.Length > iMaxLength)
                sValue = sValue.Substring(0, iMaxLength);

            return sValue;
        }


    }

    /// <summary>
    /// MIBELIX-Hilfsklasse, die eine Bankverbindung (Konto) abbildet
    /// </summary>
    public class MibelixKonto
    {
        /// <summary>Konten.Flags: EBICS-Aufträge nur mit Transportunterschrift (Kontoeinstellung, Bit 2048)</summary>
        public enum KtoFlag { UploadOnly = 2048 }
        /// <summary>Aufträge.Flags: die Bank hat den Auftrag abgelehnt (Bit 1)</summary>
        public enum AuftrFlag { Fehler = 1 }

        /// <summary>
        /// Every string starts as "" rather than null, so checks such as BIC.Length in AddPayment
        /// work on freshly created accounts.
        /// </summary>
        public MibelixKonto()
        {
            ID = 0;
            Nummer = "";
            BLZ = "";
            IBAN = "";
            BIC = "";
            Waehrung = "";
            Unterkonto = "";
        }
        public int ID { get; set; }            //dbms-intern
        public string Nummer { get; set; }     //Kontonummer
        public string BLZ { get; set; }        //Bankleitzahl
        public string IBAN { get; set; }       //international Standard für Bankkontonummer (nur SEPA)
        public string BIC { get; set; }        //international Standard für Bankleitzahlen (nur SEPA)
        public string Waehrung { get; set; }   // dreistelliger Währungscode nach ISO4217
        public string Unterkonto { get; set; } //nur eRechnung: angehängtes Unterkonto
    }

}
