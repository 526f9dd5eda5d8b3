/*
 * Holds the import wizard's shared static state and the helpers that work on it. Parsed data
 * lists, header aliases, the CSV column map, run options, database handles and the open windows
 * all live in static fields that callers read and write directly. The helpers guess the CSV
 * delimiter, turn amounts and dates into HBCI-style strings, and find or create category and
 * cost-centre IDs. Other helpers copy option flags between the import form and the stored user
 * options. Calls depend on order: gsPathFixData before LoadHeadersFromConfig, FindDelimeter before
 * FieldCount, gDB and gKatParser before the ID lookups, and gfrmImport before GetLookAndFeel or
 * SetLookAndFeel.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Import
{
    public static class Global
    {


        //***** XML-Stuff ****
        public static XDocument xmlImport;








        //**** Interne Dateien ****
        public static List<Parser.MibelixUmsatz> gUms;
        /// <summary>
        /// Only the array reference is declared here; it stays null until a caller allocates it and
        /// its per-kind lists.
        /// </summary>
        public static List<Parser.MibelixAuftrag>[] gAuftraege;  // gg var. Auftragsart, Dauer (z.b. ueberweisungen --> [0]... Mandate: [1]
        public static Parser.MibelixDTAZVDaten gDTAZVData;
        public static List<Depot> gDepot;
        public static List<Empfaenger> gEmpf;
        public static List<Mandat> gMandat;
        public static List<OPOS> gOPOS;
        public static List<Parser.MibelixKategorieDaten> gKategorie;




        //***** Feld = csv - Header ******
        public static string[] sKtoNr,
        sIBAN,
        sBLZ,
        sBIC,
        sBuchDat,
        sWertDat,
        sBetrag,
        sBetrag_Typ,
        sSoll,
        sHaben,
        sSoll_Haben,
        sWaeh,
        sSaldoVor,
        sSaldoNach,
        sName1,
        sName2,
        sVWZ,
        sBuchText,
        sKategorie,
        sUnterKategorie,
        sKategorieName,
        sBankName,
        sBankOrt,
        sStrasse,
        sOrt,
        sTelefon,
        sEinnahmen,
        sFaellig,
        sDatum,
        sLfdNr,
        sErstmal,
        sLetztmal,
        sTurnus,
        sTextSchl,
        sGruppe,
        sNotiz,
        sMandat,
        sSequenz,
        sDateOfSig,
        sGID,
        sTyp,
        sEndToEndID,
        sPrimanota,
        sFlags,
        sSplitName,
        sSplitVWZ,
        sSplitKat,
        sSplitUnterKat,
        sSplitBetrag,
        sBelegNr,
        sSSCKonto,
        sKatEinnahmen,
        sWPName,
        sWKN,
        sISIN,
        sAnzahl,
        sEinheit,
        sKaufPreis,
        sKaufDatum,
        sKursDatum,
        sKursZeit,
        sKursDatumZeit,
        sKursPreis,
        sBoerse,
        sOrderNr,
        sArt,
        sKostenstelle;

        public static string gName = "Import - Assistent";



        //***** Utilities *******
        // Fenster (WPF) in einer eigenen Klasse: so lädt Global auch ohne WPF (Tests unter Mono)
        private static class Fenster { public static object frm, prg; }
        /// <summary>
        /// The form is kept as a plain object inside the nested Fenster class, so Global's own
        /// field types never name a WPF type; the getter casts it back to frmImport on every
        /// access.
        /// </summary>
        public static frmImport gfrmImport { get { return (frmImport)Fenster.frm; } set { Fenster.frm = value; } }
        /// <summary>
        /// True from the moment a form is assigned through gfrmImport until it is set back to null.
        /// </summary>
        public static bool FensterOffen() { return Fenster.frm != null; }


        //***** Importvariablen *****
        public static string UMS_SPLIT_START = "Splittbuchungen: Anfang";
        public static string UMS_SPLIT_END = "Splittbuchungen: Ende";
        /// <summary>
        /// This prefix begins both the start and the end marker, so a StartsWith test with it
        /// matches either marker line.
        /// </summary>
        public static string UMS_SPLIT = "Splittbuchungen:";


        /// <summary>
        /// Written by FieldCount, which counts separators rather than fields, so a line with five
        /// fields gives 4.
        /// </summary>
        public static int gAnzahlCSVFields = 0;
        public static int gResult = 0;            // Zu Übergabe aus der MessageBox
        public static String gsResult = "";       // Übergabestring
        public static String gsLog = "";          // alle Meldungen während des Importlaufs
        /// <summary>
        /// A default struct has every flag false; Clear sets Sofort and MultiPay to true and Date
        /// to the current time, so whether Clear has run changes these defaults.
        /// </summary>
        public static ShowImportOptions gOptions = new ShowImportOptions();   // wird in frmSendImportErg gesetzt.
        public static bool gbMultiPay = false;
        public static bool gbOPOS = false;
        public static bool gbOptionRemoved = false; // Vom progress - form: emailopt. verschwunden
        public static string gsInfo = "";
        public static bool gbCancel = false;


        public static eImport gImport;
        public static eDaten gDaten;
        public static eFormat gFormat;
        public static int gKontoID = 0;   // Das bearbeitete Konto
        public static string gBankID = "";
        public static string[] gsKontoID;
        public static bool gbConvertUmlaute = false;
        public static string gsSSCKonto = "";
        public static bool gbFlagMarker = false;
        public static int gFlagMarker = 0;
        public static bool gbDepotorderbuchImport = false;
        public static string gSSCSaldo = "";  // nachgereichter Saldo

        // Save date separately from mibelixOptions
        public static string gsPathFixData;
        public static string gsPathAppData;
        public static string gSelBackCol;
        public static string gsPathRoot;
        public static string gsPathImEx;

        // Import/Export
        public static DateTime gVon;
        public static DateTime gBis;
        /// <summary>
        /// Written by FindDelimeter; FieldCount compares against only its first character, so it
        /// must hold at least one character before FieldCount runs.
        /// </summary>
        public static string gTrennzeichen;
        public static bool gbVerbose = false;     // Eine (wieviel) Meldungen ausgeben
        public static bool gbOK = false;          // Keine Überweisungen senden
        /// <summary>
        /// Chosen between month-first and day-first reading in ConvQIFDate2HBCI and GetQIFDate; it
        /// swaps which date part goes where.
        /// </summary>
        public static bool gbQIFFormat = false;   // Datumsformat mm/dd/yyyy
        public static bool gbHasQIFKat = false;   // QIF Kategorien Format gute Sache
        public static bool gbUTF8;
        public static string gDateiname;                // nur interner Import
        public static string gBaseDateiname;
        public static string gDefaultExtension;
        public static bool gbAutoKonto = false;   // Kontonr m. Bankdaten automatisch vergleichen
        public static string gFilter;

        /// <summary>
        /// Database connection and category objects shared by the lookup helpers below; GetKatID
        /// and GetKostenstelleID use gDB and gKatParser without checking them for null.
        /// </summary>
        public static Procs.MibelixKonten gKonten;
        public static Db.Connection gDB;           // Banco
        public static Db.RecordSet grsKat;
        public static Procs.MibelixKategorien gKat = null;  // evtl. für Änderungen
        public static Parser.MibelixKategorie gKatParser = null; // für den Import
        public static WpfControls.clsGlaeubigerID gGlaeubigerID;


        //***** Verlaufscontrol ****
        public static string gVerlauf1;
        public static string gVerlauf2;

        //***** Optionen
        public static MibelixOption.mibelixSettings gBancoPathFlag, gBancoPathFlag_old;
        public static bool gbRegelAbgleich = true;
        public static string gSignatur = "";

        /// <summary>
        /// Value type, so copying gOptions into a local gives an independent copy; changes must be
        /// written back to Global.gOptions.
        /// </summary>
        public struct ShowImportOptions
        {
            public bool Saldo;
            public bool Profil;
            public bool Summe;
            public bool GutLast;
            public bool Sammel;
            public bool AlsGesendet;
            public int Typ;
            public bool ShowDate;
            public bool ZuAuftraege;
            public bool XMLPassThrough;
            public string KennLas;
            public bool Sofort;
            public bool MultiPay;
            public bool CheckEmpf;
            public System.DateTime Date;
            public string SammelName;
            public bool XMLDelete;
            public bool XMLCopy;
            /// <summary>
            /// CheckEmpf is not reset here and keeps its previous value, and Sofort and MultiPay
            /// are set to true instead of false.
            /// </summary>
            public void Clear()
            {
                Saldo = false;
                Profil = false;
                Summe = false;
                GutLast = false;
                Sammel = false;
                AlsGesendet = false;
                Typ = 0;
                ShowDate = false;
                ZuAuftraege = false;
                XMLPassThrough = false;
                KennLas = "";
                Sofort = true;
                MultiPay = true;
                Date = DateTime.Now;
                SammelName = "";
                XMLDelete = false;
                XMLCopy = false;
            }
        }

        /// <summary>
        /// Implicit numbering from 0, so Umsätze is 0 and DepotUms is 9; adding a member in the
        /// middle shifts every value after it.
        /// </summary>
        public enum eImport
        {
            Umsätze = 0,
            Empfänger,
            Mandat,
            Zahlung,
            Kategorien,
            OPOS,
            Screenscraping,
            TAN,
            Depot,
            DepotUms
        }

        /// <summary>
        /// Explicit values run without gaps from 1 to 17, written in hex up to 9 and in decimal
        /// after that; no member has the value 0, so default(eDaten) matches no name.
        /// </summary>
        public enum eDaten
        {
            dUMS = 0x01,
            dEMP = 0x02,
            dSAM = 0x03,
            dKTO = 0x04,
            dAUS = 0x05,
            dKAT = 0x006,
            dUEB = 0x007,
            dTAN = 0x008,
            dWKZ = 0x009,
            dZSS = 10,
            dXML = 11,
            dDTI = 12,
            dMAN = 13,
            dAPP = 14,
            dOPS = 15,
            dDEP = 16,
            dDUM = 17

        }


        // Neue Reihenfolge: in Reihenfolge ihres Erscheinens abgelegt
        public struct csvFields
        {
            /// <summary>
            /// Each field holds the position of a CSV column; Clear sets every one to -1, and code
            /// that reads a field must handle that value.
            /// </summary>
            public int Konto;
            public int BLZ;
            public int BuchDat;
            public int WertDat;
            public int Betrag;
            public int Haben;
            public int Soll;
            public int Soll_Haben;
            public int Betrag_Typ;
            public int Waehrung;
            public int SaldoNach;
            public int SaldoVor;
            public int Name1;
            public int Name2;
            public int VWZ;
            /// <summary>
            /// Reference-type member: a default struct has it null, and only Clear allocates its 14
            /// slots, so indexing it before Clear throws.
            /// </summary>
            public int[] VWZIndex;
            public int BuchText;
            public int Kat;
            public int UnterKat;
            public int KatName;
            public int BankName;
            public int BankOrt;
            public int Strasse;
            public int Ort;
            public int Telefon;
            public int Einnahmen;
            public int Erstmal;
            public int Letztmal;
            public int Turnus;
            public int Faellig;
            public int TextSchl;
            public int Gruppe;
            public int LfdNr;
            public int Datum;
            public int Mandatsref;
            public int DtOfSgntr;
            public int IBAN;
            public int BIC;
            public int Sequenz;
            public int GID;
            public int Typ;
            public int EndToEndID;
            public int Primanota;
            public int Flags;
            public int Notiz;
            public int split_name;
            public int split_vwz;
            public int split_Kat;
            public int split_UnterKat;
            public int split_Betrag;
            public int beleg_nr;
            public int SSCKonto;
            public int WpName;
            public int WKN;
            public int ISIN;
            public int Anzahl;
            public int Einheit;
            public int KaufPreis;
            public int KaufDatum;
            public int KursDatum;
            public int KursZeit;
            public int KursDatumZeit;
            public int KursPreis;
            public int Boerse;
            public int OrderNr;
            public int Art;
            public int Kostenstelle;
            /// <summary>
            /// Resets every column index to -1 and gives VWZIndex a new 14-element array each time,
            /// so an array taken from an earlier copy is not affected.
            /// </summary>
            public void Clear()
            {
                Konto = -1;
                BLZ = -1;
                BuchDat = -1;
                WertDat = -1;
                Betrag = -1;
                Haben = -1;
                Soll = -1;
                Soll_Haben = -1;
                Betrag_Typ = -1;
                Waehrung = -1;
                SaldoNach = -1;
                SaldoVor = -1;
                Name1 = -1;
                Name2 = -1;
                VWZ = -1;
                // A new array is needed because copies of the struct share the same array
                // reference; filling the old one would change those copies too.
                VWZIndex = new int[14];
                for (int i = 0; i < 14; i++)
                    VWZIndex[i] = -1;
                BuchText = -1;
                Kat = -1;
                UnterKat = -1;
                KatName = -1;
                BankName = -1;
                BankOrt = -1;
                Strasse = -1;
                Ort = -1;
                Telefon = -1;
                Einnahmen = -1;
                Erstmal = -1;
                Letztmal = -1;
                Turnus = -1;
                Faellig = -1;
                TextSchl = -1;
                Gruppe = -1;
                LfdNr = -1;
                Datum = -1;
                Mandatsref = -1;
                DtOfSgntr = -1;
                IBAN = -1;
                BIC = -1;
                Sequenz = -1;
                GID = -1;
                Typ = -1;
                EndToEndID = -1;
                Primanota = -1;
                Flags = -1;
                Notiz = -1;
                split_name = -1;
                split_vwz = -1;
                split_Kat = -1;
                split_UnterKat = -1;
                split_Betrag = -1;
                beleg_nr = -1;
                SSCKonto = -1;
                WpName = -1;
                WKN = -1;
                ISIN = -1;
                Anzahl = -1;
                Einheit = -1;
                KaufPreis = -1;
                KaufDatum = -1;
                KursDatum = -1;
                KursZeit = -1;
                KursDatumZeit = -1;
                KursPreis = -1;
                Boerse = -1;
                OrderNr = -1;
                Art = -1;
                Kostenstelle = -1;
            }
        }
        /// <summary>
        /// A static field of struct type, so gCSVFields.Clear() changes the field itself; calling
        /// Clear on a local copy would leave the global untouched.
        /// </summary>
        public static csvFields gCSVFields;


        /// <summary>
        /// Numbering starts at 1, so CSV is 1 and DTAZV is 9; default(eFormat) is 0 and matches no
        /// member.
        /// </summary>
        public enum eFormat
        {
            CSV = 1,
            DTAUS,
            QIF,
            MT940,
            OFX,
            DATEV,
            XML,
            CAMT,
            DTAZV

        }






        /// <summary>
        /// Builds and shows a non-modal progress window and keeps it in prg; gbCancel gets a bool
        /// copy of Canceled at creation time, so it does not follow later changes to the window.
        /// </summary>
        public static void NewProgress(string sTitel, string sText, bool bCancel)
        {
            prg = new MibelixProgress(sTitel, sText, bCancel);
            prg.MinWidth = 400;   // sonst oft wortweis
            gbCancel = prg.Canceled;
            prg.Show();
        }
        /// <summary>
        /// Like gfrmImport, the window is stored as object in Fenster and cast back on each read.
        /// </summary>
        public static MibelixProgress prg { get { return (MibelixProgress)Fenster.prg; } set { Fenster.prg = value; } }

        /// <summary>
        /// Returns at once when no window is open; setting prg to null afterwards makes a second
        /// call return at once too.
        /// </summary>
        public static void CloseProgress()
        {
            if (prg == null)
                return;
            prg.Close();
            prg = null;
        }

                        /// <summary>
        /// Xml datei laden und Informationen Auslesen
        /// </summary>
        /// <returns></returns>>
        public static bool LoadHeadersFromConfig()
        {

            // Reads Import.xml from gsPathFixData using the system default encoding, so a missing
            // file or bad XML throws here and the method never returns false. Each element's text
            // becomes an upper-cased list of header aliases split at '|'.
            StreamReader sr = new StreamReader(gsPathFixData + "\\Import.xml", System.Text.Encoding.Default);


            xmlImport = XDocument.Parse(sr.ReadToEnd());
            // Example: an element BLZ holding "blz|Bankleitzahl" gives {"BLZ", "BANKLEITZAHL"}. A
            // missing element gives "", which splits into a one-item array holding the empty
            // string and not an empty array. ToUpper uses the current culture.
            sBLZ = ReadNodeInnerText("BLZ").ToUpper().Split('|');
            sKtoNr = ReadNodeInnerText("KtoNr").ToUpper().Split('|');
            sBIC = ReadNodeInnerText("BIC").ToUpper().Split('|');
            sIBAN = ReadNodeInnerText("IBAN").ToUpper().Split('|');
            sBuchDat = ReadNodeInnerText("BuchDat").ToUpper().Split('|');
            sWertDat = ReadNodeInnerText("WertDat").ToUpper().Split('|');
            sBetrag = ReadNodeInnerText("Betrag").ToUpper().Split('|');
            sBetrag_Typ = ReadNodeInnerText("Betrag_Typ").ToUpper().Split('|');
            sSoll = ReadNodeInnerText("Soll").ToUpper().Split('|');
            sHaben = ReadNodeInnerText("Haben").ToUpper().Split('|');
            sSoll_Haben = ReadNodeInnerText("Soll_Haben").ToUpper().Split('|');
            sWaeh = ReadNodeInnerText("Waeh").ToUpper().Split('|');
            sSaldoVor = ReadNodeInnerText("SaldoVor").ToUpper().Split('|');
            sSaldoNach = ReadNodeInnerText("SaldoNach").ToUpper().Split('|');
            sName1 = ReadNodeInnerText("Name1").ToUpper().Split('|');
            sName2 = ReadNodeInnerText("Name2").ToUpper().Split('|');
            sVWZ = ReadNodeInnerText("VWZ").ToUpper().Split('|');
            sBuchText = ReadNodeInnerText("BuchText").ToUpper().Split('|');
            sKategorie = ReadNodeInnerText("Kategorie").ToUpper().Split('|');
            sUnterKategorie = ReadNodeInnerText("UnterKategorie").ToUpper().Split('|');
            sKategorieName = ReadNodeInnerText("KategorieName").ToUpper().Split('|');
            sBankName = ReadNodeInnerText("BankName").ToUpper().Split('|');
            sBankOrt = ReadNodeInnerText("BankOrt").ToUpper().Split('|');
            sStrasse = ReadNodeInnerText("Strasse").ToUpper().Split('|');
            sOrt = ReadNodeInnerText("Ort").ToUpper().Split('|');
            sTelefon = ReadNodeInnerText("Telefon").ToUpper().Split('|');
            sEinnahmen = ReadNodeInnerText("Einnahmen").ToUpper().Split('|');
            sFaellig = ReadNodeInnerText("Faellig").ToUpper().Split('|');
            sDatum = ReadNodeInnerText("Datum").ToUpper().Split('|');
            sLfdNr = ReadNodeInnerText("LfdNr").ToUpper().Split('|');
            sErstmal = ReadNodeInnerText("Erstmal").ToUpper().Split('|');
            sLetztmal = ReadNodeInnerText("Letztmal").ToUpper().Split('|');
            sTurnus = ReadNodeInnerText("Turnus").ToUpper().Split('|');
            sTextSchl = ReadNodeInnerText("TextSchl").ToUpper().Split('|');
            sGruppe = ReadNodeInnerText("Gruppe").ToUpper().Split('|');
            sNotiz = ReadNodeInnerText("Notiz").ToUpper().Split('|');
            sMandat = ReadNodeInnerText("Mandat").ToUpper().Split('|');
            sSequenz = ReadNodeInnerText("Sequenz").ToUpper().Split('|');
            sDateOfSig = ReadNodeInnerText("DateOfSig").ToUpper().Split('|');
            sGID = ReadNodeInnerText("GID").ToUpper().Split('|');
            sTyp = ReadNodeInnerText("Typ").ToUpper().Split('|');
            sEndToEndID = ReadNodeInnerText("EndToEndID").ToUpper().Split('|');
            sPrimanota = ReadNodeInnerText("Primanota").ToUpper().Split('|');
            sFlags = ReadNodeInnerText("Flags").ToUpper().Split('|');
            // Element names are matched exactly and with case, and they do not always follow the
            // field names: sSplitName reads SplittName, sSplitBetrag reads SplitBetrag,
            // sKatEinnahmen reads Kat_Einnahmen and sWPName reads Wpname.
            sSplitName = ReadNodeInnerText("SplittName").ToUpper().Split('|');
            sSplitVWZ = ReadNodeInnerText("SplittVWZ").ToUpper().Split('|');
            sSplitKat = ReadNodeInnerText("SplittKat").ToUpper().Split('|');
            sSplitUnterKat = ReadNodeInnerText("SplittUnterKat").ToUpper().Split('|');
            sSplitBetrag = ReadNodeInnerText("SplitBetrag").ToUpper().Split('|');
            sKatEinnahmen = ReadNodeInnerText("Kat_Einnahmen").ToUpper().Split('|');
            sKostenstelle = ReadNodeInnerText("Kostenstelle").ToUpper().Split('|');
            sBelegNr = ReadNodeInnerText("BelegNr").ToUpper().Split('|');
            sSSCKonto = ReadNodeInnerText("SSCKonto").ToUpper().Split('|');
            sWPName = ReadNodeInnerText("Wpname").ToUpper().Split('|');
            sWKN = ReadNodeInnerText("WKN").ToUpper().Split('|');
            sISIN = ReadNodeInnerText("ISIN").ToUpper().Split('|');
            sAnzahl = ReadNodeInnerText("Anzahl").ToUpper().Split('|');
            sEinheit = ReadNodeInnerText("Einheit").ToUpper().Split('|');
            sKaufPreis = ReadNodeInnerText("KaufPreis").ToUpper().Split('|');
            sKaufPreis = ReadNodeInnerText("KaufPreis").ToUpper().Split('|');
            sKaufDatum = ReadNodeInnerText("KaufDatum").ToUpper().Split('|');
            sKursDatum = ReadNodeInnerText("KursDatum").ToUpper().Split('|');
            sKursZeit = ReadNodeInnerText("KursZeit").ToUpper().Split('|');
            sKursDatumZeit = ReadNodeInnerText("KursDatumZeit").ToUpper().Split('|');
            sKursPreis = ReadNodeInnerText("KursPreis").ToUpper().Split('|');
            sBoerse = ReadNodeInnerText("Boerse").ToUpper().Split('|');
            sOrderNr = ReadNodeInnerText("OrderNr").ToUpper().Split('|');
            sArt = ReadNodeInnerText("Art").ToUpper().Split('|');
            return true;
        }

        /// <summary>
        /// Searches every descendant at any depth by local name only, ignoring namespaces but not
        /// case, and returns the text of the first match in document order. Value joins all nested
        /// text of that element, and a missing element gives "".
        /// </summary>
        public static string ReadNodeInnerText(string sNode)
        {
            var content = xmlImport.Descendants().Where(p => p.Name.LocalName == sNode);
            if (content.Count() == 0)
                return "";
            return content.ElementAt(0).Value;
        }
        /// <summary>
        /// Guesses the field separator from one line and also stores it in gTrennzeichen. When the
        /// line starts with a quote, the character right after the next quote wins: for
        /// "\"Datum\";\"Betrag\"" the closing quote is at 6, so ';' is taken. Otherwise tab, ';',
        /// ',' and '§' are counted, and a later candidate replaces the choice only with a strictly
        /// higher count, so ties go to the earlier one. For "a,b;c;d" the result is ';' (2 against
        /// 1). A space is returned when the line is empty or none of them occurs, and a null line
        /// throws.
        /// </summary>
        public static string FindDelimeter(string sLine)
        {
            gTrennzeichen = " ";
            int i = 0;

            if (sLine.Length < 1)
                return gTrennzeichen;

            // With no closing quote IndexOf gives -1, the test below fails, and the separator
            // stays a space.
            if (sLine.Substring(0, 1) == "\"")
            {
                i = sLine.IndexOf("\"", 1);
                if (i > 0)
                    gTrennzeichen = sLine.Substring(i + 1, 1);
            }
            else
            {
                var AnzahlTAB = CountChars(sLine, '\t');
                if (AnzahlTAB > 0)
                    gTrennzeichen = "\t";

                int Anzahl = CountChars(sLine, ';');
                if (Anzahl > AnzahlTAB)
                {
                    gTrennzeichen = ";";
                    AnzahlTAB = Anzahl;
                }
                Anzahl = CountChars(sLine, ',');
                if (Anzahl > AnzahlTAB)
                {
                    gTrennzeichen = ",";
                    AnzahlTAB = Anzahl;
                }
                Anzahl = CountChars(sLine, '§');
                if (Anzahl > AnzahlTAB)
                {
                    gTrennzeichen = "§";
                    AnzahlTAB = Anzahl;
                }
            }
            return gTrennzeichen;
        }

        /// <summary>
        /// Plain linear count of one character, used only by FindDelimeter to compare candidates.
        /// </summary>
        private static int CountChars(string sLine, char sChar)
        {
            var cs = sLine.ToCharArray();
            int AnzahlChars = 0;
            for (int ii = 0; ii < cs.Length; ii++)
            {
                if (cs[ii] == sChar)
                    AnzahlChars += 1;
            }
            return AnzahlChars;
        }

        /// <summary>
        /// int.TryParse here uses the current culture with integer style, so surrounding spaces and
        /// a leading sign pass: " -5" is true. "1.5" and values past the int range such as
        /// "99999999999" are false, and null or "" are false before parsing.
        /// </summary>
        public static bool isNumeric(string s)
        {
            if (s == null)
                return false;
            if (s.Length == 0)
                return false;
            int dummy;
            return int.TryParse(s, out dummy);
        }

        /// <summary>
        /// Counts every occurrence of the separator's first character, including any inside quoted
        /// fields: "a;b;c" gives 2. Throws if gTrennzeichen is null or empty.
        /// </summary>
        public static void FieldCount(string s)
        {
            gAnzahlCSVFields = 0;
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == gTrennzeichen[0])
                    gAnzahlCSVFields += 1;
            }
        }


        /// <summary>
        /// Turns a QIF amount into the program's amount string through MibelixProcs.BetragWert and
        /// Betrag2String. An empty input formats zero, and null throws on IndexOf because null is
        /// not equal to "".
        /// </summary>
        public static string ConvQIFBetragToHBCI(string sBetrag)
        {
            if (sBetrag != "")
            {
                // With no comma present, dots are taken as the decimal mark: "12.50" becomes
                // "12,50" before parsing.
                if (sBetrag.IndexOf(",") < 0) //Wenn kein Komma -> Alle punkte durch Komma ersetzen
                {
                    sBetrag = sBetrag.Replace(".", ",");      // QIF punkt zum Trennzeichen
                    double Umsatz = MibelixProcs.BetragWert(sBetrag);
                    return MibelixProcs.Betrag2String(Umsatz);
                }
                else
                {
                    // Werte sortieren + zusammenbauen
                    bool Negativ = sBetrag.IndexOf("-") > -1 || sBetrag.IndexOf("S") > -1;
                    // The sign is found from '-' or 'S' anywhere in the text, both are removed,
                    // and the parsed value is negated; for "S1.234,56" the value is parsed from
                    // "1.234,56" and then made negative.
                    sBetrag = sBetrag.Replace("-", "").Replace("S", "");
                    double Umsatz = MibelixProcs.BetragWert(sBetrag); // Was auch immer mit , und . gemacht wurde, der Fehler ist jetzt gleich Null
                    if (Negativ)
                        Umsatz = 0 - Umsatz;
                    return MibelixProcs.Betrag2String(Umsatz);
                }
            }
            else
                return MibelixProcs.Betrag2String(0);
        }

        /// <summary>
        /// Keeps only digits, ',', '.', '-' and upper-case 'S', in their order: "EUR -1.234,56"
        /// gives "-1.234,56". A lower-case 's' is dropped, and a null input throws on Length.
        /// </summary>
        public static string BetragBereinigen(string sBetrag)
        {
            string sReturn = "";
            for (var i = 0; i < sBetrag.Length; i++)
            {
                switch (sBetrag[i])
                {
                    case ',':
                    case '-':
                    case '.':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'S':
                        sReturn = sReturn + sBetrag[i];
                        break;
                }
            }
            return sReturn;
        }
        /// <summary>
        /// Returns "" when BetragWert reads the input as zero or when any step throws. Only inputs
        /// longer than 7 characters have a thousands separator removed, and which one depends on
        /// whether the comma or the dot comes first.
        /// </summary>
        public static string ConvQIFBetrag2HBCI(string sQIF)
        {
            string sBetrag = "";
            int Punkt = 0, Komma = 0, Blank = 0;
            try
            {
                sBetrag = sQIF;
                if (MibelixProcs.BetragWert(sQIF) == 0) //Wert = 0
                    return "";

                if (sQIF.Length > 7) // Begrenzung max. 7 Stellen
                {
                    Punkt = sQIF.IndexOf(".");
                    Komma = sQIF.IndexOf(",");
                    if (Komma > 0 && Komma < Punkt)
                    {
                        // Trace "22,323.22": comma at 2 and dot at 6, so the comma goes, giving
                        // "22323.22", which the steps below turn into "22323,22".
                        sBetrag = sQIF.Replace(",", ""); // Beispiel 22,323.22 erst Punkt dann Komma: Komma raus
                    }
                    else if (Punkt > 0 && Komma > 0 && Punkt < Komma)
                    {
                        // Trace "22.333,22": dot at 2 and comma at 6, so the dot goes; the comma
                        // then becomes a dot and is turned back, giving "22333,22".
                        sBetrag = sQIF.Replace(".", "");    // Beispiel 22.333,22 erst Komma dann Punkt: Punkt raus
                    }
                }

                sBetrag = sBetrag.Replace(",", "."); // Alles: dann Komma
                                                     //Wenn keine vorhanden sind zweistellig auffüllen
                Punkt = sBetrag.IndexOf(".");
                // Punkt must be greater than 0, so the first dot becomes the comma. Text after a
                // following space is dropped: "12.50 EUR" gives "12,50". Existing decimals are not
                // padded, so "12.5" stays "12,5", while "12" with no dot gets ",00" appended.
                if (Punkt > 0)
                {
                    Blank = sBetrag.IndexOf(" ");
                    if (Blank < 0)
                        sBetrag = sBetrag.Substring(0, Punkt) + "," + sBetrag.Substring(Punkt + 1);
                    else
                        sBetrag = sBetrag.Substring(0, Punkt) + "," + sBetrag.Substring(Punkt + 1, Blank - Punkt - 1);
                }
                else
                    sBetrag += ",00";

                return sBetrag;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Checks only shape and century: exactly 8 characters that int.TryParse accepts and that
        /// start with "19" or "20". "20240131" passes and so does "20241399", because month and day
        /// are not range-checked; null throws on Length.
        /// </summary>
        public static bool CheckBuchungsdatum(string sBuch)
        {
            if (sBuch.Length != 8)
                return false;

            if (!isNumeric(sBuch))
                return false;

            if (!sBuch.StartsWith("19") && !sBuch.StartsWith("20"))
                return false;


            return true;
        }

        /// <summary>
        /// Tries MibelixProcs.ConvDateString2Hbci first and keeps its result when it holds no '.'
        /// or '-'. Otherwise the original text is parsed with the current culture and written as
        /// yyyyMMdd; under a German culture "31.01.2024" becomes "20240131". When parsing fails the
        /// input comes back unchanged.
        /// </summary>
        public static string ConvertDate2HBCI(string sDate)
        {
            var ret = MibelixProcs.ConvDateString2Hbci(sDate);
            if (ret.IndexOf(".") < 0 && ret.IndexOf('-') < 0)
                return ret;

            DateTime myDate;
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var style = System.Globalization.DateTimeStyles.None;

            if (DateTime.TryParse(sDate, culture, style, out myDate))
            {
                return myDate.ToString("yyyyMMdd");
            }
            else
                return sDate;
        }

        /// <summary>
        /// An apostrophe after the first character hands the text to GetQIFDate. Otherwise the text
        /// is split at '.' when one is present, else at '/'. Any exception, such as text with no
        /// separator leaving too few parts, gives "".
        /// </summary>
        public static string ConvQIFDate2HBCI(string sQIF)
        {
            try
            {
                string sDate = "";
                int i = 0, z = 0;
                string[] sReturn;
                string RetVal = sQIF;

                i = sQIF.IndexOf("'");
                if (i > 0)
                {
                    return GetQIFDate(sQIF);
                }
                // Date Format mm/dd/yyyy o. 2009'07'05
                i = sQIF.IndexOf(".");
                if (i < 0)
                {
                    i = sQIF.IndexOf("/");
                    sDate = "/";
                }
                else
                {
                    sDate = ".";
                }
                sReturn = sQIF.Split(sDate[0]);

                // Both branches put the result together as year, then sReturn[1] and sReturn[0]
                // (gbQIFFormat) or sReturn[0] and sReturn[1]. For "07/05/2009" that is "20090507"
                // with the flag set and "20090705" without it; one-digit parts are padded, so
                // "7/5/2009" gives the same.
                if (gbQIFFormat)
                {
                    sReturn[0] = sReturn[0].PadLeft(2, '0');
                    sReturn[1] = sReturn[1].PadLeft(2, '0');
                    RetVal = sReturn[1] + sReturn[0];
                }
                else
                {
                    sReturn[0] = sReturn[0].PadLeft(2, '0');
                    sReturn[1] = sReturn[1].PadLeft(2, '0');
                    RetVal = sReturn[0] + sReturn[1];
                }
                // Convert.ToInt16 throws on text after the year or on values past 32767, and the
                // catch turns that into "".
                z = Convert.ToInt16(sReturn[2]);
                // Two-digit years pivot at 80: 81 to 99 become 19xx and 0 to 80 become 20xx, so
                // "80" becomes 2080. Years of three or more digits are used as written.
                if (z < 100)
                {
                    if (z > 80)
                        z += 1900;
                    else
                        z += 2000;
                }
                RetVal = z.ToString() + RetVal;
                return RetVal;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Reads forms like "7/5'09", with '/' or '.' between the first two parts and an apostrophe
        /// before the year. Unlike ConvQIFDate2HBCI it has no catch, so a missing apostrophe or bad
        /// year throws to the caller. It returns year, then dd, then MM.
        /// </summary>
        public static string GetQIFDate(string sQIF)
        {
            string MM = "", dd = "", yy = "";
            int i = 0, z = 0;
            string RetVal = sQIF;

            i = RetVal.IndexOf('/');
            if (i < 0)
                i = RetVal.IndexOf('.');
            // With gbQIFFormat the first part is stored as MM and the second as dd; without it the
            // roles swap. For "7/5'09" the flag gives MM "07" and dd "05", and the method returns
            // "20090507".
            if (gbQIFFormat)
            {
                MM = RetVal.Substring(0, i).PadLeft(2, '0');
                z = RetVal.IndexOf("'");
                dd = RetVal.Substring(i + 1, z - i - 1).PadLeft(2, '0');
            }
            else
            {
                dd = RetVal.Substring(0, i).PadLeft(2, '0');
                z = RetVal.IndexOf("'");
                MM = RetVal.Substring(i + 1, z - i - 1).PadLeft(2, '0');
            }


            yy = RetVal.Substring(z + 1);
            // Only two-digit years are widened, and the pivot here is 70 rather than 80: "71"
            // becomes 1971 and "70" becomes 2070. Other lengths pass through as written.
            if (yy.Length == 2)
            {
                if (Convert.ToInt16(yy) > 70)
                    yy = "19" + yy;
                else
                    yy = "20" + yy;
            }
            return yy + dd + MM;
        }

        /// <summary>
        /// Asks a new RecordSet for the largest value of sKey in sTabelle on gDB; with bPlus the
        /// next free number comes back, so a maximum of 41 gives 42.
        /// </summary>
        public static int GetMax(string sKey, string sTabelle, bool bPlus)
        {
            Db.RecordSet rs = new Db.RecordSet();
            int RetVal = rs.GetMax(sKey, sTabelle, Global.gDB);
            if (bPlus)
                RetVal += 1;
            return RetVal;
        }

        /// <summary>
        /// A number that fits in a short is taken as the category ID itself: "17" returns 17. A
        /// number that passes isNumeric but not Int16.TryParse, such as "40000", falls through to
        /// the name lookup. The income flag is true only for an amount above zero, so zero counts
        /// as an expense. The lookup runs through gKatParser with the shared grsKat recordset and
        /// passes bSave on.
        /// </summary>
        public static int GetKatID(string sKat, string sBetrag, bool bSave = true)
        {
            // 13.08.2011: Kategorien nun offen
            bool bEin;

            // Kats aus anderen Clients: es wird eine Toleranz benutzt - wird die KatID reingeschickt nutzen! clsBancoOption.gsClient & "A" & sKat
            if (isNumeric(sKat))
            {
                short i = 0;
                if (Int16.TryParse(sKat, out i))
                    return i;
            }
            bEin = MibelixProcs.BetragWert(sBetrag) > 0;
            return gKatParser.GetKatID(sKat, bEin, grsKat, gDB, bSave);
        }

        /// <summary>
        /// Returns 0 for null or empty, and a short-range number as the ID itself, negatives
        /// included. Otherwise the name is looked up with single quotes doubled inside the SQL
        /// literal; when no row is found a row is added with the table's highest ID plus one, so a
        /// maximum of 4 gives 5 for a new name.
        /// </summary>
        public static int GetKostenstelleID(string sKostenstelle)
        {
            if (string.IsNullOrEmpty(sKostenstelle))
                return 0;
            if (isNumeric(sKostenstelle))
            {
                short i = 0;
                if (Int16.TryParse(sKostenstelle, out i))
                    return i;
            }
            using (var rs = new Db.RecordSet("Select * from Kostenstellen where name = '" + sKostenstelle.Replace("'", "''") + "'", gDB))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    return rs.GetLong("ID");
                int ID = gDB.GetMax("ID", "Kostenstellen") + 1;
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetValue("Name", sKostenstelle);
                rs.Update();
                return ID;
            }
        }
        /// <summary>
        /// Exact, case-sensitive match against the upper-cased alias list, so callers must pass
        /// upper-case text. It throws if LoadHeadersFromConfig has not run. When Kat_Einnahmen is
        /// missing from the XML the list holds only "", so only an empty string matches.
        /// </summary>
        public static bool IsKatEinnahme(string s)
        {
            foreach (var ss in sKatEinnahmen)
            {
                if (s == ss)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Overload that takes the direction as a bool rather than an amount. Numeric text goes
        /// through Convert.ToInt16, which throws OverflowException for values such as "40000" that
        /// the other overload would send to the name lookup. Each call opens its own Kategorien
        /// recordset instead of using grsKat.
        /// </summary>
        public static int GetKatID(string sKat, bool bEin, bool bSave = true)
        {
            if (isNumeric(sKat))
                return Convert.ToInt16(sKat);
            Db.RecordSet rs = new Db.RecordSet("Select * from Kategorien", gDB);
            return gKatParser.GetKatID(sKat, bEin, rs, gDB, bSave);
        }

        /// <summary>
        /// Copies the import form's current control states into the stored option flags and
        /// settings. IsChecked.Value throws InvalidOperationException when a box is in the
        /// undetermined null state. The last two lines store the globals gbRegelAbgleich and gbUTF8
        /// rather than reading chkRegel or chkUTF8, so they save whatever those globals hold at
        /// that moment.
        /// </summary>
        public static void GetLookAndFeel()
        {
            // get the flag values from the current values from the dlg:
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImXMLDelete, gfrmImport.d.chkXMLDelete.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImportSammelToOne, gfrmImport.d.chkImportSammelToOne.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImXMLDurch, gfrmImport.d.chkXMLDurch.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImXMLCopy, gfrmImport.d.chkXMLCopy.IsChecked.Value);
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.ImXMLCopy, gfrmImport.d.txtCopy.Text);
            // Only rbGut and rbSammel are read; their partners rbLas and rbEinzel are saved
            // implicitly as the false value of the same flag.
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImOpt1Gut, gfrmImport.o.rbGut.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImportSammel, gfrmImport.o.rbSammel.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImOpt2SofortAus, gfrmImport.o.chkZahlSend.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImOpt3OPOS, gfrmImport.o.chkMultiPay.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImOpt4Compare, gfrmImport.o.chkCheckEmpf.IsChecked.Value);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.ImOpt5Profi, gfrmImport.o.chkProfil.IsChecked.Value);
            MibelixOption.Serializer.CurUser.Option.Flag.ImRegelAbgleich = gbRegelAbgleich;
            MibelixOption.Serializer.CurUser.Option.Flag.ImUTF8 = gbUTF8;
        }
        /// <summary>
        /// Reverse of GetLookAndFeel: loads stored flags into the form's d and o panes. Each radio
        /// pair is set by checking exactly one button, so the stored flag decides between rbGut and
        /// rbLas and between rbSammel and rbEinzel.
        /// </summary>
        public static void SetLookAndFeel()
        {
            gfrmImport.d.chkXMLDelete.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImXMLDelete);
            gfrmImport.d.chkImportSammelToOne.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImportSammelToOne);
            gfrmImport.d.chkXMLDurch.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImXMLDurch);
            gfrmImport.d.chkXMLCopy.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImXMLCopy);
            gfrmImport.d.txtCopy.Text = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ImXMLCopy);
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImOpt1Gut))
                gfrmImport.o.rbGut.IsChecked = true;
            else
                gfrmImport.o.rbLas.IsChecked = true;
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImportSammel))
                gfrmImport.o.rbSammel.IsChecked = true;
            else
                gfrmImport.o.rbEinzel.IsChecked = true;
            gfrmImport.o.chkZahlSend.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImOpt2SofortAus);
            gfrmImport.o.chkMultiPay.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImOpt3OPOS);
            gfrmImport.o.chkCheckEmpf.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImOpt4Compare);
            gfrmImport.o.chkProfil.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ImOpt5Profi);
            // The UTF-8 box is set from the stored option, but gbUTF8 itself is not updated here,
            // unlike gbRegelAbgleich below.
            gfrmImport.d.chkUTF8.IsChecked = MibelixOption.Serializer.CurUser.Option.Flag.ImUTF8;
            // Runs after every option-pane box and radio button except chkRegel has taken its
            // stored value and before chkRegel is set.
            gfrmImport.o.DoClicks();
            gbRegelAbgleich = MibelixOption.Serializer.CurUser.Option.Flag.ImRegelAbgleich;
            gfrmImport.o.chkRegel.IsChecked = gbRegelAbgleich;
        }

    }
}
