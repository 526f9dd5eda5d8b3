/*
 * Builds MT502 securities order messages as CRLF-separated text and reads such text back into the
 * same properties. GenerateMT502 picks one of five layouts; each writes a GENL block and an
 * ORDRDET block, taking the price block and the TRADPRTY block from SetB1Folge_* and SetB2Folge_*
 * helpers. Parse picks one of two readers by checking whether another ":22F" field follows the
 * TRTR field. Both readers cut the text into blocks with the Read*Folge helpers, which pass a
 * start offset by ref, then fill the properties field by field. Init creates the price and account
 * objects they write into.
 */
using System;
using System.Text;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Kapselt einen MT502 Auftrag an eine deutsche Bank
    /// </summary>
    public class MibelixMT502
    {
        #region feld deklarations
        /// <summary>
        /// Stop price. Only the standard layout writes it, as a second line inside the price block,
        /// and only Parse tries to read it back.
        /// </summary>
        private MibelixSaldo mStopPreis;
        /// <summary>
        /// Limit price. Its Waehrung picks the line form: "%" gives a 90A PRCT line, and any other
        /// value gives a 90B ACTU line with the currency placed in front of the value.
        /// </summary>
        private MibelixSaldo mLimitPreis;
        /// <summary>
        /// Securities account. Its BLZ and Nummer form the SAFE line as BLZ/Nummer, and in every
        /// layout except Version 1 the BLZ also follows "INVE/DEBL/" on the investor line.
        /// </summary>
        private MibelixKonto mDepotKonto;
        /// <summary>
        /// Cash account. A CASH line is written only when its BLZ is not empty, and only
        /// Parse_Version_2 reads one back.
        /// </summary>
        private MibelixKonto mGeldzahlung;
        /// <summary>
        /// Line separator. The builders put it before every line after the first and once more at
        /// the end, and the parsers find where each value ends by searching for it.
        /// </summary>
        private const string MT502_TRENN = "\r\n";
        #endregion
        #region Getter/Setter

        /// <summary>
        /// True writes BUSE//BUYI and false writes BUSE//SELL. In Version 1 it also picks BUYR or
        /// SELL for the 95Q party line.
        /// </summary>
        public Boolean Buy { get; set; }
        /// <summary>
        /// When true, the standard layout writes ":23G:NEWM/COPY". Parse only ever sets it to true,
        /// so a true value from before survives parsing a message that has no COPY.
        /// </summary>
        public Boolean IsAnzeige_Hist { get; set; }
        /// <summary>
        /// When true, the standard layout writes "TRTR/ZEKR/SUBS" instead of "TRTR//TRAD". Like
        /// IsAnzeige_Hist, it is only ever set to true by Parse.
        /// </summary>
        public Boolean IsNeuEmm { get; set; }
        /// <summary>
        /// Trade place code. The standard layout treats "FREE" and "OTCO" as special cases and
        /// writes any other value after "/EXCH/".
        /// </summary>
        public String Boerse { get; set; }
        public String BoerseName { get; set; }
        /// <summary>
        /// Order type code. "MAKT" leaves out the price block, "MTLO" gets a ZEKR issuer in the
        /// standard TOOR line, and "STLI" suppresses the stop price line. Both parsers set "MAKT"
        /// when they find no price block.
        /// </summary>
        public String LimitArt { get; set; }
        public String KursArt { get; set; }
        /// <summary>
        /// Special condition code, where empty means no second TOOR line. "ICEB" also adds a MAXF
        /// quantity line built from AnzahlTypMax and AnzahlMax.
        /// </summary>
        public String SonderBed { get; set; }
        /// <summary>
        /// Validity code for the TILI line. An empty value writes no TILI line, and "GTHD" adds an
        /// EXPI line that carries LimitDatum.
        /// </summary>
        public String LimitGuelt { get; set; }
        public String LimitDatum { get; set; }
        /// <summary>
        /// Quantity as text with a comma decimal separator. Every builder rewrites this property in
        /// place (",00" becomes ","), and parsing strips trailing commas.
        /// </summary>
        public String Anzahl { get; set; }
        /// <summary>
        /// Four-character quantity type written between "ORDR//" and "/". The parsers read exactly
        /// four characters at this spot.
        /// </summary>
        public String AnzahlTyp { get; set; }
        public String AnzahlMax { get; set; }
        public String AnzahlTypMax { get; set; }
        public String Kaufpreis { get; set; }
        /// <summary>
        /// When not empty, the 35B line uses "ISIN " plus this value. When empty, WKN is written
        /// after "/DE/" instead.
        /// </summary>
        public String ISIN { get; set; }
        public string WKN { get; set; }
        public String WPName { get; set; }
        /// <summary>
        /// Contact text whose tag depends on the layout: 70C PACO in the standard layout, 70E DECL
        /// in Versions 1 and 2, and no contact line in Versions 3 and 4.
        /// </summary>
        public String Fon { get; set; }


        /// <summary>
        /// Creates an empty order whose price and account objects already exist, so the
        /// sub-property setters can be used at once.
        /// </summary>
        public MibelixMT502()
        {
            Init();
        }
        /// <summary>
        /// Creates the order and fills it from message text. The boolean from Parse is not kept, so
        /// after a failure the properties hold whatever was set before the point of failure.
        /// </summary>
        public MibelixMT502(String mt502)
        {
            Init();
            Parse(mt502);
        }


        public MibelixSaldo StopPreis
        {
            get
            {
                return this.mStopPreis;
            }
            set
            {
                this.mStopPreis = value;
            }
        }

        public MibelixSaldo LimitPreis
        {
            get
            {
                return this.mLimitPreis;
            }
            set
            {
                this.mLimitPreis = value;
            }
        }

        public MibelixKonto DepotKonto
        {
            get
            {
                return this.mDepotKonto;
            }
            set
            {
                this.mDepotKonto = value;
            }
        }

        public MibelixKonto Geldzahlung
        {
            get
            {
                return this.mGeldzahlung;
            }
            set
            {
                this.mGeldzahlung = value;
            }
        }
        #endregion

        #region private und public methoden
        // Setzen der Instanzvariablen auf default/null Werten
        public void Init()
        {
            // Replaces all four objects with new instances, so calling Init later discards any
            // prices and accounts set before. The string and boolean properties are left as they
            // are.
            mStopPreis = new MibelixSaldo();
            mLimitPreis = new MibelixSaldo();
            mDepotKonto = new MibelixKonto();
            mGeldzahlung = new MibelixKonto();
        }
        /// <summary>
        /// Dispatches on the layout number. The values 1 to 4 pick the matching builder, and every
        /// other value, including 0 and negatives, gives the standard layout. Every builder returns
        /// "" on failure and does not throw.
        /// </summary>
        public string GenerateMT502(int Version)
        {
            switch (Version)
            {
                case 1:
                    return GenerateMT502_Version1();
                case 2:
                    return GenerateMT502_Version2();
                case 3:
                    return GenerateMT502_Version3();
                case 4:
                    return GenerateMT502_Version4();
                default:
                    return GenerateMT502_Standard();
            }
        }
        //Bauen des MT502 anhand der Parameterliste
        private string GenerateMT502_Standard()
        {
            // Block A (GENL) and block B (ORDRDET) are built separately and joined at the end. An
            // exception in either block, for example from a null Anzahl, is logged and yields ""
            // instead of partial text.
            StringBuilder sbA = new StringBuilder();
            StringBuilder sbB = new StringBuilder();

            try
            {
                //Folge A
                sbA.Append(":16R:GENL");
                sbA.Append(MT502_TRENN + ":20C::SEME//NONREF");
                sbA.Append(MT502_TRENN + ":23G:NEWM");
                // "/COPY" is joined to NEWM on the same line, giving ":23G:NEWM/COPY", which is
                // the exact text Parse looks for.
                if (IsAnzeige_Hist) sbA.Append("/COPY");
                // The TRTR line is built in pieces. With IsNeuEmm it reads ":22F::TRTR/ZEKR/SUBS",
                // and without it ":22F::TRTR//TRAD".
                sbA.Append(MT502_TRENN + ":22F::TRTR/");
                if (IsNeuEmm) sbA.Append("ZEKR");
                sbA.Append("/");
                if (IsNeuEmm) sbA.Append("SUBS"); else sbA.Append("TRAD");
                sbA.Append(MT502_TRENN + ":16S:GENL");

                //Folge B
                sbB.Append(MT502_TRENN + ":16R:ORDRDET");
                sbB.Append(MT502_TRENN + ":94B::TRAD/");
                // Three forms of the trade place line: "FREE" gives ":94B::TRAD/ZEKR/FREE", "OTCO"
                // gives ":94B::TRAD//OTCO", and for example "XYZ" gives ":94B::TRAD//EXCH/XYZ".
                // GetBoerseDetails maps each form back.
                if (Boerse == "FREE") sbB.Append("ZEKR/" + Boerse);
                else if (Boerse == "OTCO") sbB.Append("/OTCO");
                else sbB.Append("/EXCH/" + Boerse);

                // SetB1Folge_Limit opens the PRIC block and writes the limit line but leaves the
                // block open. SetB1Folge_StopPreis must follow it, because only that call writes
                // the closing ":16S:PRIC".
                if (LimitArt != "MAKT")
                    sbB.Append(SetB1Folge_Limit());

                if (LimitArt != "MAKT")
                    sbB.Append(SetB1Folge_StopPreis());

                sbB.Append(MT502_TRENN + ":22H::BUSE//");

                if (Buy)
                    sbB.Append("BUYI");
                else
                    sbB.Append("SELL");

                // KursArt is written without a check, so an empty value still produces a bare
                // ":22F::TRSE//" line.
                sbB.Append(MT502_TRENN + ":22F::TRSE//" + KursArt);
                sbB.Append(MT502_TRENN + ":22F::TOOR/");
                // Example: LimitArt "MTLO" gives ":22F::TOOR/ZEKR/MTLO", and any other code X
                // gives ":22F::TOOR//X". Parse takes the last four characters of this line, so
                // both forms read back as the bare code.
                if (LimitArt == "MTLO") sbB.Append("ZEKR");
                sbB.Append("/" + LimitArt);

                // A second TOOR line carries the special condition. "ICEB" and "XBST" get the ZEKR
                // issuer in the same way as MTLO above.
                if (SonderBed != "")
                {
                    sbB.Append(MT502_TRENN + ":22F::TOOR/");
                    if (SonderBed == "ICEB" || SonderBed == "XBST") sbB.Append("ZEKR");
                    sbB.Append("/" + SonderBed);
                }

                if (LimitGuelt != "")
                {
                    sbB.Append(MT502_TRENN + ":22F::TILI//" + LimitGuelt);
                }

                sbB.Append(MT502_TRENN + ":22H::PAYM//APMT");
                // EXPI is written after the TILI line. Parse depends on this order, because it
                // searches for EXPI only after its TILI match.
                if (LimitGuelt == "GTHD")
                {
                    sbB.Append(MT502_TRENN+":98A::EXPI//" + LimitDatum);
                }

                // The party block goes between the order details and the quantity line. Parse
                // finds it by searching from the start of the price block.
                sbB.Append(SetB2Folge());

                sbB.Append(MT502_TRENN + ":36B::ORDR//");
                sbB.Append(AnzahlTyp + "/");

                // Example: "100,00" becomes "100,", "100" gets a comma appended and becomes
                // "100,", and "12,5" is written as it is. The property keeps the rewritten text
                // afterwards.
                Anzahl = Anzahl.Replace(",00", ",");
                sbB.Append(Anzahl);
                if (Anzahl.IndexOf(",") < 0) sbB.Append(",");

                // Only the ICEB condition gets a MAXF line, which is formatted the same way as the
                // ORDR line.
                if (SonderBed == "ICEB")
                {
                    sbB.Append(MT502_TRENN + ":36B::MAXF//");
                    sbB.Append(AnzahlTypMax + "/");

                    AnzahlMax = AnzahlMax.Replace(",00", ",");
                    sbB.Append(AnzahlMax);
                    if (AnzahlMax.IndexOf(",") < 0) sbB.Append(","); ;
                }

                // Exactly one of ISIN and WKN is written. An empty ISIN selects the form
                // ":35B:/DE/" plus WKN.
                sbB.Append(MT502_TRENN + ":35B:");
                if (ISIN != "")
                    sbB.Append("ISIN " + ISIN);
                else
                    sbB.Append("/DE/" + WKN);

                sbB.Append(MT502_TRENN + ":16S:ORDRDET");
                // The message ends with one separator after ":16S:ORDRDET".
                sbB.Append(MT502_TRENN);

                sbA.Append(sbB.ToString());
                return sbA.ToString();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: GenerateMT502_Standard " + ex.ToString(), false);
                return "";
            }
        }

        /// <summary>
        /// Differs from the standard layout in several ways. SEME and the 98C PREP line carry a
        /// stamp from MibelixProcs.TodayHbci() and NowHbci(). There is no FREE case, no stop price
        /// and no TRSE line. TOOR and TILI use the 22H tag that Parse_Version_2 reads.
        /// </summary>
        private string GenerateMT502_Version1()
        {
            StringBuilder sbA = new StringBuilder();
            StringBuilder sbB = new StringBuilder();

            try
            {
                //Folge A
                sbA.Append(":16R:GENL");
                sbA.Append(MT502_TRENN + ":20C::SEME//" + MibelixProcs.TodayHbci() + MibelixProcs.NowHbci());
                sbA.Append(MT502_TRENN + ":23G:NEWM");
                sbA.Append(MT502_TRENN + ":98C:PREP//" + MibelixProcs.TodayHbci() + MibelixProcs.NowHbci());
                sbA.Append(MT502_TRENN + ":22F::TRTR//TRAD");
                sbA.Append(MT502_TRENN + ":16S:GENL");


                //Folge B
                sbB.Append(MT502_TRENN + ":16R:ORDRDET");
                sbB.Append(MT502_TRENN + ":94B::TRAD/");
                // OTCO is written as "/OTCO/AUSSERBOERSLICH", and GetBoerseDetails still finds
                // "TRAD//OTCO" in that text. Any other Boerse, "FREE" included, goes after
                // "/EXCH/".
                if (Boerse == "OTCO") sbB.Append("/OTCO/AUSSERBOERSLICH");
                else sbB.Append("/EXCH/" + Boerse);

                // The price block is closed right after the limit line, so this layout never
                // writes StopPreis.
                if (LimitArt != "MAKT")
                    sbB.Append(SetB1Folge_Limit() + MT502_TRENN + ":16S:PRIC");

                sbB.Append(MT502_TRENN + ":22H::BUSE//");

                if (Buy)
                    sbB.Append("BUYI");
                else
                    sbB.Append("SELL");
                // LimitArt is written here even when it is empty. Versions 2 to 4 skip an empty
                // LimitArt.
                sbB.Append(MT502_TRENN + ":22H::TOOR//" + LimitArt);
                if (SonderBed != "") sbB.Append(MT502_TRENN + ":22H::TOOR//" + SonderBed);
                if (LimitGuelt != "") sbB.Append(MT502_TRENN + ":22H::TILI//" + LimitGuelt);

                sbB.Append(MT502_TRENN + ":22H::PAYM//APMT");
                if (LimitGuelt == "GTHD")
                    sbB.Append(MT502_TRENN + ":98A::EXPI//" + LimitDatum);

                sbB.Append(SetB2Folge_Version1());

                sbB.Append(MT502_TRENN + ":36B::ORDR//" + AnzahlTyp + "/");

                Anzahl = Anzahl.Replace(",00", ",");
                sbB.Append(Anzahl);
                if (Anzahl.IndexOf(",") < 0) sbB.Append(",");

                sbB.Append(MT502_TRENN + ":35B:");
                if (ISIN != "")
                    sbB.Append("ISIN " + ISIN);
                else
                    sbB.Append("/DE/" + WKN);

                sbB.Append(MT502_TRENN + ":16S:ORDRDET");
                sbB.Append(MT502_TRENN);

                sbA.Append(sbB.ToString());
                return sbA.ToString();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: GenerateMT502_Version1 " + ex.ToString(), false);
                return "";
            }
        }

        /// <summary>
        /// Same as Version 1 except that SEME is NONREF, TOOR and TILI use the 22F tag, an empty
        /// LimitArt is skipped, and the party block comes from SetB2Folge_Version2.
        /// </summary>
        private string GenerateMT502_Version2()
        {
            StringBuilder sbA = new StringBuilder();
            StringBuilder sbB = new StringBuilder();

            try
            {
                //Folge A
                sbA.Append(":16R:GENL");
                sbA.Append(MT502_TRENN + ":20C::SEME//NONREF");
                sbA.Append(MT502_TRENN + ":23G:NEWM");
                sbA.Append(MT502_TRENN + ":98C:PREP//" + MibelixProcs.TodayHbci() + MibelixProcs.NowHbci());
                sbA.Append(MT502_TRENN + ":22F::TRTR//TRAD");
                sbA.Append(MT502_TRENN + ":16S:GENL");

                //Folge B
                sbB.Append(MT502_TRENN + ":16R:ORDRDET");
                sbB.Append(MT502_TRENN + ":94B::TRAD/");
                if (Boerse == "OTCO") sbB.Append("/OTCO/AUSSERBOERSLICH");
                else sbB.Append("/EXCH/" + Boerse);

                if (LimitArt != "MAKT")
                    sbB.Append(SetB1Folge_Limit() + MT502_TRENN + ":16S:PRIC");

                sbB.Append(MT502_TRENN + ":22H::BUSE//");

                if (Buy)
                    sbB.Append("BUYI");
                else
                    sbB.Append("SELL");
                if (LimitArt != "") sbB.Append(MT502_TRENN + ":22F::TOOR//" + LimitArt);
                if (SonderBed != "") sbB.Append(MT502_TRENN + ":22F::TOOR//" + SonderBed);
                if (LimitGuelt != "") sbB.Append(MT502_TRENN + ":22F::TILI//" + LimitGuelt);

                sbB.Append(MT502_TRENN + ":22H::PAYM//APMT");
                if (LimitGuelt == "GTHD")
                    sbB.Append(MT502_TRENN + ":98A::EXPI//" + LimitDatum);

                sbB.Append(SetB2Folge_Version2());

                sbB.Append(MT502_TRENN + ":36B::ORDR//" + AnzahlTyp + "/");

                Anzahl = Anzahl.Replace(",00", ",");
                sbB.Append(Anzahl);
                if (Anzahl.IndexOf(",") < 0) sbB.Append(",");

                sbB.Append(MT502_TRENN + ":35B:");
                if (ISIN != "")
                    sbB.Append("ISIN " + ISIN);
                else
                    sbB.Append("/DE/" + WKN);

                sbB.Append(MT502_TRENN + ":16S:ORDRDET");
                sbB.Append(MT502_TRENN);

                sbA.Append(sbB.ToString());
                return sbA.ToString();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: GenerateMT502_Version2 " + ex.ToString(), false);
                return "";
            }
        }

        /// <summary>
        /// Like Version 2, but without the 98C PREP line, with a TRSE line from KursArt after BUSE,
        /// and with the party block from SetB2Folge_Version3, which has no contact line.
        /// </summary>
        private string GenerateMT502_Version3()
        {
            StringBuilder sbA = new StringBuilder();
            StringBuilder sbB = new StringBuilder();

            try
            {
                //Folge A
                sbA.Append(":16R:GENL");
                sbA.Append(MT502_TRENN + ":20C::SEME//NONREF");
                sbA.Append(MT502_TRENN + ":23G:NEWM");
                sbA.Append(MT502_TRENN + ":22F::TRTR//TRAD");
                sbA.Append(MT502_TRENN + ":16S:GENL");

                //Folge B
                sbB.Append(MT502_TRENN + ":16R:ORDRDET");
                sbB.Append(MT502_TRENN + ":94B::TRAD/");
                if (Boerse == "OTCO") sbB.Append("/OTCO/AUSSERBOERSLICH");
                else sbB.Append("/EXCH/" + Boerse);

                if (LimitArt != "MAKT")
                    sbB.Append(SetB1Folge_Limit() + MT502_TRENN + ":16S:PRIC");

                sbB.Append(MT502_TRENN + ":22H::BUSE//");

                if (Buy)
                    sbB.Append("BUYI");
                else
                    sbB.Append("SELL");
                sbB.Append(MT502_TRENN + ":22F::TRSE//" + KursArt);

                if (LimitArt != "") sbB.Append(MT502_TRENN + ":22F::TOOR//" + LimitArt);
                if (SonderBed != "") sbB.Append(MT502_TRENN + ":22F::TOOR//" + SonderBed);
                if (LimitGuelt != "") sbB.Append(MT502_TRENN + ":22F::TILI//" + LimitGuelt);

                sbB.Append(MT502_TRENN + ":22H::PAYM//APMT");
                if (LimitGuelt == "GTHD")
                    sbB.Append(MT502_TRENN + ":98A::EXPI//" + LimitDatum);

                sbB.Append(SetB2Folge_Version3());

                sbB.Append(MT502_TRENN + ":36B::ORDR//" + AnzahlTyp + "/");

                Anzahl = Anzahl.Replace(",00", ",");
                sbB.Append(Anzahl);
                if (Anzahl.IndexOf(",") < 0) sbB.Append(",");

                sbB.Append(MT502_TRENN + ":35B:");
                if (ISIN != "")
                    sbB.Append("ISIN " + ISIN);
                else
                    sbB.Append("/DE/" + WKN);

                sbB.Append(MT502_TRENN + ":16S:ORDRDET");
                sbB.Append(MT502_TRENN);

                sbA.Append(sbB.ToString());
                return sbA.ToString();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: GenerateMT502_Version3 " + ex.ToString(), false);
                return "";
            }
        }

        /// <summary>
        /// Writes the same text as Version 3, line for line, including the party block from
        /// SetB2Folge_Version3.
        /// </summary>
        private string GenerateMT502_Version4()
        {
            StringBuilder sbA = new StringBuilder();
            StringBuilder sbB = new StringBuilder();

            try
            {
                //Folge A
                sbA.Append(":16R:GENL");
                sbA.Append(MT502_TRENN + ":20C::SEME//NONREF");
                sbA.Append(MT502_TRENN + ":23G:NEWM");
                sbA.Append(MT502_TRENN + ":22F::TRTR//TRAD");
                sbA.Append(MT502_TRENN + ":16S:GENL");

                //Folge B
                sbB.Append(MT502_TRENN + ":16R:ORDRDET");
                sbB.Append(MT502_TRENN + ":94B::TRAD/");
                if (Boerse == "OTCO") sbB.Append("/OTCO/AUSSERBOERSLICH");
                else sbB.Append("/EXCH/" + Boerse);

                if (LimitArt != "MAKT")
                    sbB.Append(SetB1Folge_Limit() + MT502_TRENN + ":16S:PRIC");

                sbB.Append(MT502_TRENN + ":22H::BUSE//");

                if (Buy)
                    sbB.Append("BUYI");
                else
                    sbB.Append("SELL");
                sbB.Append(MT502_TRENN + ":22F::TRSE//" + KursArt);
                if (LimitArt != "") sbB.Append(MT502_TRENN + ":22F::TOOR//" + LimitArt);
                if (SonderBed != "") sbB.Append(MT502_TRENN + ":22F::TOOR//" + SonderBed);
                if (LimitGuelt != "") sbB.Append(MT502_TRENN + ":22F::TILI//" + LimitGuelt);

                sbB.Append(MT502_TRENN + ":22H::PAYM//APMT");
                if (LimitGuelt == "GTHD")
                    sbB.Append(MT502_TRENN + ":98A::EXPI//" + LimitDatum);

                sbB.Append(SetB2Folge_Version3());

                sbB.Append(MT502_TRENN + ":36B::ORDR//" + AnzahlTyp + "/");

                Anzahl = Anzahl.Replace(",00", ",");
                sbB.Append(Anzahl);
                if (Anzahl.IndexOf(",") < 0) sbB.Append(",");

                sbB.Append(MT502_TRENN + ":35B:");
                if (ISIN != "")
                    sbB.Append("ISIN " + ISIN);
                else
                    sbB.Append("/DE/" + WKN);

                sbB.Append(MT502_TRENN + ":16S:ORDRDET");
                sbB.Append(MT502_TRENN);

                sbA.Append(sbB.ToString());
                return sbA.ToString();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: GenerateMT502_Version4 " + ex.ToString(), false);
                return "";
            }
        }

        /// <summary>
        /// Returns "" for "MAKT". Otherwise returns the opening ":16R:PRIC" plus one price line,
        /// without the closing tag. Example: Waehrung "EUR", Datum "ABCD" and Wert "12,5" give
        /// ":90B::ABCD//ACTU/EUR12,5", while Waehrung "%" gives ":90A::ABCD//PRCT/12,5". Datum must
        /// be four characters long for the parsers to read it back.
        /// </summary>
        private string SetB1Folge_Limit()
        {
            StringBuilder sbB1 = new StringBuilder();

            if (LimitArt == "MAKT") return "";
            else
            {
                sbB1.Append(MT502_TRENN + ":16R:PRIC");
                if (LimitPreis.Waehrung == "%")
                {
                    sbB1.Append(MT502_TRENN + ":90A::");
                    sbB1.Append(LimitPreis.Datum);
                    sbB1.Append("//PRCT/");
                    sbB1.Append(LimitPreis.Wert);
                }
                else
                {
                    sbB1.Append(MT502_TRENN + ":90B::");
                    sbB1.Append(LimitPreis.Datum);
                    sbB1.Append("//ACTU/");
                    sbB1.Append(LimitPreis.Waehrung);
                    sbB1.Append(LimitPreis.Wert);
                }
                return sbB1.ToString();
            }
        }

        /// <summary>
        /// Writes the stop line with the fixed qualifier STOP instead of StopPreis.Datum, then the
        /// closing ":16S:PRIC". It must therefore be the last piece of the price block.
        /// </summary>
        private string SetB1Folge_StopPreis()
        {
            StringBuilder sbB1 = new StringBuilder();
            // A stop price is skipped for "STLI"; the closing ":16S:PRIC" is still written.
            if (LimitArt == "STLI") return MT502_TRENN + ":16S:PRIC";
            else if (StopPreis.Waehrung == "%") sbB1.Append(MT502_TRENN + ":90A::STOP//PRCT/" + StopPreis.Wert);
            else sbB1.Append(MT502_TRENN + ":90B::STOP//ACTU/" + StopPreis.Waehrung + StopPreis.Wert);

            sbB1.Append(MT502_TRENN + ":16S:PRIC");
            return sbB1.ToString();
        }

        /// Folge B2 der MT502 Message: hier ist der Teilnehmer-Bereich geregelt
        private string SetB2Folge()
        {
            // Opens TRADPRTY with the investor line ":95R::INVE/DEBL/" plus the BLZ, then writes
            // the SAFE account, for example ":97A::SAFE//12345678/9876". GetB2Details reads that
            // BLZ back as exactly eight characters.
            StringBuilder sbB2 = new StringBuilder();
            sbB2.Append(MT502_TRENN + ":16R:TRADPRTY");
            sbB2.Append(MT502_TRENN + ":95R::INVE/DEBL/");
            sbB2.Append(DepotKonto.BLZ);
            sbB2.Append(MT502_TRENN + ":97A::SAFE//");
            sbB2.Append(DepotKonto.BLZ + "/" + DepotKonto.Nummer);

            // An empty cash BLZ means no CASH line is written. The standard reader ignores CASH in
            // any case.
            if (Geldzahlung.BLZ != "")
            {
                sbB2.Append(MT502_TRENN + ":97A::CASH//");
                sbB2.Append(Geldzahlung.BLZ + "/" + Geldzahlung.Nummer);
            }

            if (Fon != "")   //Trading Participant Contact Details 
            {
                sbB2.Append(MT502_TRENN + ":70C::PACO//" + Fon);
            }
            sbB2.Append(MT502_TRENN + ":16S:TRADPRTY");
            return sbB2.ToString();
        }

        private string SetB2Folge_Version1()
        {
            // Instead of the investor line, this layout names the buyer or seller with 95Q. That
            // line holds "X", followed by three more lines that each hold "X", and then the SAFE
            // account.
            StringBuilder sbB2 = new StringBuilder();
            sbB2.Append(MT502_TRENN + ":16R:TRADPRTY");
            if (Buy)
                sbB2.Append(MT502_TRENN + ":95Q::BUYR//");
            else
                sbB2.Append(MT502_TRENN + ":95Q::SELL//");
            sbB2.Append("X\r\n");
            sbB2.Append("X\r\n");
            sbB2.Append("X\r\n");
            sbB2.Append("X");
            sbB2.Append(MT502_TRENN + ":97A::SAFE//");
            sbB2.Append(DepotKonto.BLZ + "/");
            sbB2.Append(DepotKonto.Nummer);

            if (Geldzahlung.BLZ != "")
            {
                sbB2.Append(MT502_TRENN + ":97A::CASH//");
                sbB2.Append(Geldzahlung.BLZ + "/");
                sbB2.Append(Geldzahlung.Nummer);
            }

            // The contact goes under 70E DECL here, which is the tag GetB2Details_Version1 reads
            // back.
            if (Fon != "") sbB2.Append(MT502_TRENN + ":70E::DECL//" + Fon);
            sbB2.Append(MT502_TRENN + ":16S:TRADPRTY");
            return sbB2.ToString();
        }

        private string SetB2Folge_Version2()
        {
            // Same as the standard party block, except that the investor line uses 95Q and the
            // contact line uses 70E DECL.
            StringBuilder sbB2 = new StringBuilder();
            sbB2.Append(MT502_TRENN + ":16R:TRADPRTY");
            sbB2.Append(MT502_TRENN + ":95Q::INVE/DEBL/" + DepotKonto.BLZ);
            sbB2.Append(MT502_TRENN + ":97A::SAFE//");
            sbB2.Append(DepotKonto.BLZ + "/");
            sbB2.Append(DepotKonto.Nummer);

            if (Geldzahlung.BLZ != "")
            {
                sbB2.Append(MT502_TRENN + ":97A::CASH//");
                sbB2.Append(Geldzahlung.BLZ + "/");
                sbB2.Append(Geldzahlung.Nummer);
            }

            if (Fon != "")
            {
                sbB2.Append(MT502_TRENN + ":70E::DECL//" + Fon);
            }
            sbB2.Append(MT502_TRENN + ":16S:TRADPRTY");
            return sbB2.ToString();
        }

        private string SetB2Folge_Version3()
        {
            // Same as SetB2Folge_Version2 but with no contact line, so Fon is not written.
            StringBuilder sbB2 = new StringBuilder();
            sbB2.Append(MT502_TRENN + ":16R:TRADPRTY");
            sbB2.Append(MT502_TRENN + ":95Q::INVE/DEBL/" + DepotKonto.BLZ);
            sbB2.Append(MT502_TRENN + ":97A::SAFE//");
            sbB2.Append(DepotKonto.BLZ + "/");
            sbB2.Append(DepotKonto.Nummer);

            if (Geldzahlung.BLZ != "")
            {
                sbB2.Append(MT502_TRENN + ":97A::CASH//");
                sbB2.Append(Geldzahlung.BLZ + "/");
                sbB2.Append(Geldzahlung.Nummer);
            }
            sbB2.Append(MT502_TRENN + ":16S:TRADPRTY");
            return sbB2.ToString();
        }

        private string SetB2Folge_Version4()
        {
            // Like SetB2Folge_Version2, but the contact is written under ":70E::PACO//".
            StringBuilder sbB2 = new StringBuilder();
            sbB2.Append(MT502_TRENN + ":16R:TRADPRTY");
            sbB2.Append(MT502_TRENN + ":95Q::INVE/DEBL/" + DepotKonto.BLZ);
            sbB2.Append(MT502_TRENN + ":97A::SAFE//");
            sbB2.Append(DepotKonto.BLZ + "/");
            sbB2.Append(DepotKonto.Nummer);

            if (Geldzahlung.BLZ != "")
            {
                sbB2.Append(MT502_TRENN + ":97A::CASH//");
                sbB2.Append(Geldzahlung.BLZ + "/");
                sbB2.Append(Geldzahlung.Nummer);
            }
            if (Fon != "")
            {
                sbB2.Append(MT502_TRENN + ":70E::PACO//" + Fon);
            }
            sbB2.Append(MT502_TRENN + ":16S:TRADPRTY");
            return sbB2.ToString();
        }

        //Initiales Parsen des mt502, entspricht der 1. Version
        public Boolean Parse(String mt502)
        {
            // Returns false when a block is missing, when the BUSE, ORDR or 35B line is missing,
            // or when an exception occurs. Properties read before the failure keep their new
            // values, because nothing is rolled back. Null or empty input returns false before any
            // property changes.
            String aFolge = "";
            String bFolge = "";
            String b1Folge = "";
            String b2Folge = "";
            int mLen = 0;
            int mPosAnf = 0;
            int mPosEnd = 0;
            int PosBFolgeAnf = 0;
            int PosB1FolgeAnf = 0;

            try
            {

                //Version 2 feststellen
                if (String.IsNullOrEmpty(mt502)) return false;

                // Layout check: find ":22F::TRTR//TRAD", then look for another ":22F" starting 10
                // characters into it. A message whose order fields use 22H, as Version 1 writes
                // them, has none and goes to Parse_Version_2. If TRTR//TRAD is missing, the search
                // starts at index 9, and any ":22F" keeps this path.
                mPosAnf = mt502.IndexOf(":22F::TRTR//TRAD");
                if (mt502.IndexOf(":22F", mPosAnf + 10) < 0)
                    return Parse_Version_2(mt502);

                mLen = mt502.Length;

                mPosAnf = 0;
                //A-Folge parsen----------------------------
                mPosAnf = mt502.IndexOf(":16R:GENL");
                if (mPosAnf < 0) return false;

                // ReadAFolge stores the start of GENL in PosBFolgeAnf, and ReadBFolge searches for
                // ORDRDET from that offset.
                aFolge = ReadAFolge(mt502, ref PosBFolgeAnf);
                if (String.IsNullOrEmpty(aFolge)) return false;

                //Get AnzeigeHist
                mPosAnf = mt502.IndexOf(":23G:NEWM/COPY");
                // These two flags are looked up in the whole message, not only in block A.
                if (mPosAnf > -1) IsAnzeige_Hist = true;

                //Get NeuEmm
                mPosAnf = mt502.IndexOf(":22F::TRTR/ZEKR");
                if (mPosAnf > -1) IsNeuEmm = true;

                //B-Folge parsen----------------------------
                bFolge = ReadBFolge(mt502, ref PosBFolgeAnf);
                // All later lookups run on this order block substring rather than on the whole
                // message.
                if (String.IsNullOrEmpty(bFolge)) return false;

                //Get Boerse
                GetBoerseDetails(bFolge);

                //Get Limit
                b1Folge = ReadB1Folge(bFolge, ref PosB1FolgeAnf);
                // ReadB1Folge stores the price block's start in PosB1FolgeAnf, and both the stop
                // price lookup and ReadB2Folge search from that offset. With no price block the
                // offset stays 0 and LimitArt becomes "MAKT", which a later TOOR line can still
                // overwrite.
                if (String.IsNullOrEmpty(b1Folge))
                    LimitArt = "MAKT"; //Instant Mkt Order
                else GetLimitDetails(b1Folge);

                //Get StopPreis-------------------------
                b1Folge = ReadB1Folge(bFolge, ref PosB1FolgeAnf);
                // Reads the price block again, starting from the offset the limit lookup left in
                // PosB1FolgeAnf.
                if (!String.IsNullOrEmpty(b1Folge))
                    GetStopPreisDetails(b1Folge);

                //Kauf/Verkauf--------------------------
                mPosAnf = bFolge.IndexOf(":22H::BUSE//BUYI");
                // A message with neither BUYI nor SELL is rejected, although the trade place and
                // limit are already set.
                if (mPosAnf > -1) Buy = true;
                else
                {
                    mPosAnf = bFolge.IndexOf(":22H::BUSE//SELL");
                    if (mPosAnf < 0) return false;
                    Buy = false;
                }

                //Get Kursart--------------------------
                mPosAnf = bFolge.IndexOf(":22F::TRSE//");
                // The value runs from after ":22F::TRSE//" (12 characters) to the next separator.
                // Without a TRSE line, KursArt keeps its old value.
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    KursArt = bFolge.Substring(mPosAnf + 12, (mPosEnd - mPosAnf - 12));
                }

                //Get LimitArt----------------------------
                mPosAnf = bFolge.IndexOf(":22F::TOOR/");
                // The code is the four characters just before the line end, so
                // ":22F::TOOR/ZEKR/MTLO" and the "//" form both yield the bare code.
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    LimitArt = bFolge.Substring(mPosEnd - 4, 4);
                }

                //Get Sonderbed-----------------------------
                mPosAnf = bFolge.IndexOf(":22F::TOOR/", mPosAnf + 1);
                // From here on each lookup starts one past the previous match, so the fields must
                // appear in this order. A failed lookup leaves mPosAnf at -1, and the next search
                // then starts from the beginning of the block.
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    SonderBed = bFolge.Substring(mPosEnd - 4, 4);
                }

                //Get LimitGuelt----------------------------
                mPosAnf = bFolge.IndexOf(":22F::TILI/", mPosAnf + 1);
                // The value starts 12 characters in, after ":22F::TILI//".
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    LimitGuelt = bFolge.Substring(mPosAnf + 12, mPosEnd - mPosAnf - 12);
                }

                //Get LimitDatum-------------------------
                if (LimitGuelt == "GTHD")
                {
                    mPosAnf = bFolge.IndexOf(":98A::EXPI//", mPosAnf + 1);
                    if (mPosAnf > -1)
                    {
                        mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                        // LimitDatum is set only when the EXPI value is not empty. Otherwise the
                        // previous value is kept.
                        if ((mPosEnd - mPosAnf - 12) > 0)
                            LimitDatum = bFolge.Substring(mPosAnf + 12, mPosEnd - mPosAnf - 12);
                    }
                }

                //----------------------------------------
                b2Folge = ReadB2Folge(bFolge, ref PosB1FolgeAnf);
                // The party block is searched for from the price block's start. A message without
                // it fails, even though the fields above are already set.
                if (String.IsNullOrEmpty(b2Folge))
                    return false;
                // GetB2Details reads the SAFE account and the 70C contact. It does not read a CASH
                // line.
                GetB2Details(b2Folge);

                mPosAnf = bFolge.IndexOf(":36B::ORDR//", mPosAnf + 1);
                if (mPosAnf < 0) return false;

                // Example: ":36B::ORDR//ABCD/100," gives AnzahlTyp "ABCD", the four characters
                // after the 12-character tag. It gives Anzahl "100," from offset 17, which is then
                // trimmed to "100".
                mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                AnzahlTyp = bFolge.Substring(mPosAnf + 12, 4);
                Anzahl = bFolge.Substring(mPosAnf + 17, mPosEnd - mPosAnf - 17);
                Anzahl = Anzahl.TrimEnd(new Char[] { ',' });

                mPosAnf = bFolge.IndexOf(":35B:", mPosAnf + 1);
                if (mPosAnf < 0) return false;
                // "ISIN" is searched for after the 35B tag, and the code runs from after "ISIN "
                // to the end of the line.
                mPosAnf = bFolge.IndexOf("ISIN", mPosAnf + 1);
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    ISIN = bFolge.Substring(mPosAnf + 5, mPosEnd - mPosAnf - 5);
                    // More lines may follow the ISIN line. A "/DE/" line gives a six-character
                    // WKN, and the text between the end of that line and the next ":16S:" becomes
                    // WPName.
                    mPosAnf = bFolge.IndexOf("/DE/", mPosEnd);
                    if (mPosAnf > -1) WKN = bFolge.Substring(mPosAnf + 4, 6);
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    if (mPosAnf > -1 && mPosEnd > -1)
                    {
                        mPosAnf = bFolge.IndexOf(":16S:", mPosAnf + 1);
                        WPName = bFolge.Substring(mPosEnd + 1, mPosAnf - mPosEnd - 1);
                    }
                }
                else
                { //wenn isin nicht vorhanden, dann wkn
                    // Here mPosAnf is -1, so the search restarts at the start of the block and
                    // finds the first 35B line. The WKN starts 9 characters in, so
                    // ":35B:/DE/123456" gives "123456".
                    mPosAnf = bFolge.IndexOf(":35B:", mPosAnf + 1);
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    WKN = bFolge.Substring(mPosAnf + 9, mPosEnd - mPosAnf - 9);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a Substring that runs past the end of a shortened line,
                // is logged and reported as false.
                Logger.WriteLog("Depot: Parse " + ex.ToString(), false);
                return false;
            }
            return (true);
        }

        //Sparkassen Parser
        public Boolean Parse_Version_2(String mt502)
        {
            // Reader for the 22H layout. It has no null check of its own, so null input ends in
            // the catch block and returns false. It reads neither the COPY and ZEKR flags, KursArt
            // nor a stop price, and it takes TOOR and TILI from 22H lines.
            String aFolge = "";
            String bFolge = "";
            String b1Folge = "";
            String b2Folge = "";
            int mLen = 0;
            int mPosAnf = 0;
            int mPosEnd = 0;
            int PosBFolgeAnf = 0;
            int PosB1FolgeAnf = 0;

            try
            {
                mLen = mt502.Length;

                //A-Folge parsen----------------------------
                mPosAnf = mt502.IndexOf(":16R:GENL");
                if (mPosAnf < 0) return false;

                aFolge = ReadAFolge(mt502, ref PosBFolgeAnf);
                if (String.IsNullOrEmpty(aFolge)) return false;

                //B-Folge parsen----------------------------
                bFolge = ReadBFolge(mt502, ref PosBFolgeAnf);
                if (String.IsNullOrEmpty(bFolge)) return false;

                //Get Boerse
                GetBoerseDetails(bFolge);

                //Get Limit
                b1Folge = ReadB1Folge(bFolge, ref PosB1FolgeAnf);
                if (String.IsNullOrEmpty(b1Folge))
                    LimitArt = "MAKT"; //Instant Mkt Order
                else GetLimitDetails(b1Folge);

                //Kauf/Verkauf--------------------------
                mPosAnf = bFolge.IndexOf(":22H::BUSE//BUYI");
                if (mPosAnf > -1) Buy = true;
                else
                {
                    mPosAnf = bFolge.IndexOf(":22H::BUSE//SELL");
                    if (mPosAnf < 0) return false;
                    Buy = false;
                }

                //Get LimitArt----------------------------
                mPosAnf = bFolge.IndexOf(":22H::TOOR/");
                // Same last-four-characters rule as in Parse, applied to the 22H tag.
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    LimitArt = bFolge.Substring(mPosEnd - 4, 4);
                }

                //Get Sonderbed-----------------------------
                mPosAnf = bFolge.IndexOf(":22H::TOOR/", mPosAnf + 1);
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    SonderBed = bFolge.Substring(mPosEnd - 4, 4);
                }

                //Get LimitGuelt----------------------------
                mPosAnf = bFolge.IndexOf(":22H::TILI/", mPosAnf + 1);
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    // The value starts 12 characters in, after ":22H::TILI//".
                    LimitGuelt = bFolge.Substring(mPosAnf + 12, mPosEnd - mPosAnf - 12);
                }

                //Get LimitDatum-------------------------
                if (LimitGuelt == "GTHD")
                {
                    mPosAnf = bFolge.IndexOf(":98A::EXPI//", mPosAnf + 1);
                    if (mPosAnf > -1)
                    {
                        mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                        if ((mPosEnd - mPosAnf - 12) > 0)
                            LimitDatum = bFolge.Substring(mPosAnf + 12, mPosEnd - mPosAnf - 12);
                    }
                }

                //----------------------------------------
                b2Folge = ReadB2Folge(bFolge, ref PosB1FolgeAnf);
                if (String.IsNullOrEmpty(b2Folge))
                    return false;
                // This layout may carry a CASH account line as well. Without one the cash account
                // stays as it was.
                GetB2Details_Version1(b2Folge);

                mPosAnf = bFolge.IndexOf(":36B::ORDR//", mPosAnf + 1);
                if (mPosAnf < 0) return false;

                mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                AnzahlTyp = bFolge.Substring(mPosAnf + 12, 4);
                Anzahl = bFolge.Substring(mPosAnf + 17, mPosEnd - mPosAnf - 17);
                Anzahl = Anzahl.TrimEnd(new Char[] { ',' });

                mPosAnf = bFolge.IndexOf(":35B:", mPosAnf + 1);
                if (mPosAnf < 0) return false;
                mPosAnf = bFolge.IndexOf("ISIN", mPosAnf + 1);
                // When an ISIN is present, this reader takes no WKN and no WPName from later
                // lines.
                if (mPosAnf > -1)
                {
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    ISIN = bFolge.Substring(mPosAnf + 5, mPosEnd - mPosAnf - 5);
                }
                else
                { //wenn isin nicht vorhanden, dann wkn
                    mPosAnf = bFolge.IndexOf(":35B:", mPosAnf + 1);
                    mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    WKN = bFolge.Substring(mPosAnf + 9, mPosEnd - mPosAnf - 9);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: Parse_Version 2 " + ex.ToString(), false);
                return false;
            }
            return (true);
        }

        //Read Folge A
        private String ReadAFolge(String mt502, ref int mPos)
        {
            // Cuts out GENL from its start through the end of ":16S:GENL" (9 characters). It
            // stores the start, not the end, in mPos, so the next reader searches from the
            // beginning of block A.
            int mPosAnf;
            int mPosEnd;

            //A-Folge parsen----------------------------
            mPosAnf = mt502.IndexOf(":16R:GENL");
            if (mPosAnf < 0) return "";

            mPosEnd = mt502.IndexOf(":16S:GENL") + 9;
            if (mPosEnd < 0) return "";
            if (mPosEnd <= mPosAnf) return "";

            mPos = mPosAnf;

            return (mt502.Substring(mPosAnf, mPosEnd - mPosAnf));
        }

        //Read Folge B
        private String ReadBFolge(String mt502, ref int mPos)
        {
            // Finds ORDRDET at or after mPos and returns the text that starts at its opening tag.
            // It moves mPos to the start of the block.
            int mPosAnf;
            int mPosEnd;

            mPosAnf = mt502.IndexOf(":16R:ORDRDET", mPos);
            if (mPosAnf < 0) return "";

            mPosEnd = mt502.IndexOf(":16S:ORDRDET", mPosAnf) + 8;
            if (mPosEnd < 0) return "";
            if (mPosEnd <= mPosAnf) return "";

            mPos = mPosAnf;
            return (mt502.Substring(mPosAnf, mPosEnd - mPosAnf));
        }
        //Read Folge B1
        private String ReadB1Folge(String mt502, ref int mPos)
        {
            // Returns the first price block at or after mPos, including the closing ":16S:PRIC" (9
            // characters), and moves mPos to its start. An empty result means no block, which both
            // parsers treat as a market order.
            int mPosAnf;
            int mPosEnd;

            mPosAnf = mt502.IndexOf(":16R:PRIC", mPos);
            if (mPosAnf < 0) return "";

            mPosEnd = mt502.IndexOf(":16S:PRIC", mPosAnf) + 9;
            if (mPosEnd < 0) return "";
            if (mPosEnd <= mPosAnf) return "";

            mPos = mPosAnf;
            return (mt502.Substring(mPosAnf, mPosEnd - mPosAnf));
        }


        //Details Boercendaten abfragen
        private void GetBoerseDetails(String bFolge)
        {
            try
            {
                int mPosAnf;
                int mPosEnd;

                // A ZEKR trade place ("TRAD/ZEKR") maps to "FREE", and "TRAD//OTCO" to "OTCO".
                // Otherwise the exchange code after "//EXCH/" is taken. Any exception leaves Boerse
                // unchanged.
                mPosAnf = bFolge.IndexOf("TRAD/ZEKR");
                if (mPosAnf < 0)
                {
                    mPosAnf = bFolge.IndexOf("TRAD//OTCO");
                    if (mPosAnf < 0)
                    {
                        // Example: "TRAD//EXCH/XYZ" followed by the separator gives Boerse "XYZ",
                        // the text after the 7-character "//EXCH/".
                        mPosAnf = bFolge.IndexOf("//EXCH/");
                        mPosEnd = bFolge.IndexOf(MT502_TRENN, mPosAnf);
                        Boerse = bFolge.Substring(mPosAnf + 7, mPosEnd - mPosAnf - 7);
                    }
                    else Boerse = "OTCO";
                }
                else Boerse = "FREE";
            }
            catch { }
        }

        //Details Limitfelder abfragen
        private void GetLimitDetails(String b1Folge)
        {
            try
            {
                // Reads from the first "::" in the block, which belongs to the limit line because
                // that line follows ":16R:PRIC" directly. If neither 90A nor 90B is present,
                // LimitPreis is left unchanged. Waehrung "%" marks a percentage price, so the
                // builders write a 90A line again.
                int mPosAnf;
                int mPosEnd;

                mPosAnf = b1Folge.IndexOf("90A::");
                if (mPosAnf < 0)
                {
                    mPosAnf = b1Folge.IndexOf("90B::");
                    if (mPosAnf > -1)
                    {
                        // For 90B the offsets count from "::": 2 skips it, the 4-character
                        // qualifier follows, "//ACTU/" ends at 13, the currency takes 3 characters
                        // and the value starts at 16. Example: ":90B::ABCD//ACTU/EUR12,5" gives
                        // Datum "ABCD", Waehrung "EUR" and Wert "12,5".
                        mPosAnf = b1Folge.IndexOf("::"); ;
                        LimitPreis.Datum = b1Folge.Substring(mPosAnf + 2, 4);
                        mPosEnd = b1Folge.IndexOf(MT502_TRENN, mPosAnf);
                        LimitPreis.Waehrung = b1Folge.Substring(mPosAnf + 13, 3);
                        LimitPreis.Wert = b1Folge.Substring(mPosAnf + 16, mPosEnd - mPosAnf - 16);
                    }
                }
                else
                {
                    LimitPreis.Waehrung = "%";
                    mPosAnf = b1Folge.IndexOf("::");
                    LimitPreis.Datum = b1Folge.Substring(mPosAnf + 2, 4);
                    mPosEnd = b1Folge.IndexOf(MT502_TRENN, mPosAnf);
                    // For 90A the prefix "::XXXX//PRCT/" is also 13 characters, and the value runs
                    // from there to the end of the price line.
                    LimitPreis.Wert = b1Folge.Substring(mPosAnf + 13, mPosEnd - mPosAnf - 13);
                }
            }
            catch { }
        }

        private void GetStopPreisDetails(String b1Folge)
        {
            try
            {
                // Uses the same tag tests and the same start offsets as GetLimitDetails, but
                // writes into StopPreis. Any exception is swallowed, and StopPreis keeps the parts
                // set up to that point.
                int mPosAnf;
                int mPosEnd;

                mPosAnf = b1Folge.IndexOf("90A::");
                if (mPosAnf < 0)
                {
                    mPosAnf = b1Folge.IndexOf("90B::");
                    if (mPosAnf > -1)
                    {
                        mPosAnf = b1Folge.IndexOf("::"); ;
                        StopPreis.Datum = b1Folge.Substring(mPosAnf + 2, 4);
                        mPosEnd = b1Folge.IndexOf(MT502_TRENN);
                        StopPreis.Waehrung = b1Folge.Substring(mPosAnf + 13, 3);
                        StopPreis.Wert = b1Folge.Substring(mPosAnf + 16, mPosEnd - mPosAnf - 16);
                    }
                }
                else
                {
                    StopPreis.Waehrung = "%";
                    mPosAnf = b1Folge.IndexOf("::");
                    StopPreis.Datum = b1Folge.Substring(mPosAnf + 2, 4);
                    mPosEnd = b1Folge.IndexOf(MT502_TRENN);
                    StopPreis.Wert = b1Folge.Substring(mPosAnf + 13, mPosEnd - mPosAnf - 13);
                }
            }
            catch { }
        }

        //Read Folge B2
        private String ReadB2Folge(String mt502, ref int mPos)
        {
            // Returns the party block at or after mPos through ":16S:TRADPRTY" (13 characters),
            // and moves mPos to its start.
            int mPosAnf;
            int mPosEnd;

            mPosAnf = mt502.IndexOf(":16R:TRADPRTY", mPos);
            if (mPosAnf < 0) return "";

            mPosEnd = mt502.IndexOf(":16S:TRADPRTY", mPosAnf) + 13;
            if (mPosEnd < 0) return "";
            if (mPosEnd <= mPosAnf) return "";

            mPos = mPosAnf;

            return (mt502.Substring(mPosAnf, mPosEnd - mPosAnf));
        }

        //Details Konto abfragen
        private void GetB2Details(String b2Folge)
        {
            try
            {
                int mPosAnf;
                int mPosEnd;

                // The BLZ is taken as exactly eight characters after ":97A::SAFE//", the slash is
                // skipped, and the number runs from offset 21 to the end of the line. For example,
                // ":97A::SAFE//12345678/9876" gives BLZ "12345678" and Nummer "9876".
                mPosAnf = b2Folge.IndexOf(":97A::SAFE//");
                mPosEnd = b2Folge.IndexOf(MT502_TRENN, mPosAnf + 1);
                DepotKonto.BLZ = b2Folge.Substring(mPosAnf + 12, 8);
                DepotKonto.Nummer = b2Folge.Substring(mPosAnf + 21, mPosEnd - mPosAnf - 21);

                //Get FON number
                mPosAnf = b2Folge.IndexOf(":70C::PACO//");
                // Fon is reset to "" when no 70C line exists, so a contact from earlier data does
                // not survive.
                if (mPosAnf > -1)
                {
                    mPosEnd = b2Folge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    Fon = b2Folge.Substring(mPosAnf + 12, mPosEnd - mPosAnf - 12);
                }
                else Fon = "";
            }
            catch { }
        }

        //Details Konto abfragen
        private void GetB2Details_Version1(String b2Folge)
        {
            try
            {
                int mPosAnf;
                int mPosEnd;

                // Uses the same SAFE offsets as GetB2Details, and reads an optional CASH line with
                // the same layout into Geldzahlung. The contact comes from 70E DECL, and Fon is
                // reset to "" when that line is absent.
                mPosAnf = b2Folge.IndexOf(":97A::SAFE//");
                mPosEnd = b2Folge.IndexOf(MT502_TRENN, mPosAnf + 1);
                DepotKonto.BLZ = b2Folge.Substring(mPosAnf + 12, 8);
                DepotKonto.Nummer = b2Folge.Substring(mPosAnf + 21, mPosEnd - mPosAnf - 21);

                mPosAnf = b2Folge.IndexOf(":97A::CASH//");
                if (mPosAnf > -1)
                {
                    mPosEnd = b2Folge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    Geldzahlung.BLZ = b2Folge.Substring(mPosAnf + 12, 8);
                    Geldzahlung.Nummer = b2Folge.Substring(mPosAnf + 21, mPosEnd - mPosAnf - 21);
                }

                //Get FON number
                mPosAnf = b2Folge.IndexOf(":70E::DECL//");
                if (mPosAnf > -1)
                {
                    mPosEnd = b2Folge.IndexOf(MT502_TRENN, mPosAnf + 1);
                    Fon = b2Folge.Substring(mPosAnf + 12, mPosEnd - mPosAnf - 12);
                }
                else Fon = "";
            }
            catch { }
        }
        #endregion
    }
}
