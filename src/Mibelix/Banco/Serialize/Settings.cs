/*
 * Settings container made almost entirely of auto-properties with no logic, grouped by comments
 * into areas such as general, payments, backup, exports, imports, budget, depot and proxy. Many
 * values that sound numeric or like switches are typed as strings, so any numeric meaning has to
 * be parsed by whoever reads them. Unset auto-properties take the C# defaults: null for strings, 0
 * for ints, false for bools. Only grid font size, control font size, CSV separator, grid lines and
 * grid padding start from explicit backing-field values.
 */
using System;

namespace Mibelix.Banco.Serialize
{
    public class Settings
    {
        #region Properties  
        //
        // general
        public string PathLogfile { get; set; }
        
        /// <summary>
        /// Grid font size starts at 12 instead of 0 because the backing field is initialized; the
        /// setter stores any int, including zero or negatives.
        /// </summary>
        private int _GridFontSize = 12;
        public int GridFontSize
        {
            get { return this._GridFontSize; }
            set { this._GridFontSize = value; }
        }
        
        /// <summary>
        /// Same pattern as the grid font size: starts at 12 and takes any int unchanged.
        /// </summary>
        private int _ControlFontSize = 12;
        public int ControlFontSize
        {
            get { return this._ControlFontSize; }
            set { this._ControlFontSize = value; }
        }
        /// <summary>
        /// These counters are auto-properties, so they read 0 until assigned.
        /// </summary>
        public int AnzeigeOffeneAuftraege { get; set; }
        public int AnzeigeGesendeteAuftraege { get; set; }
        public int GesendeteAuftrZeitraum { get; set; }

        /// <summary>
        /// Start and last page are strings and stay null until set.
        /// </summary>
        public string StartSeite { get; set; }
        public string LetzteSeite { get; set; }
        public int StartMonate1 { get; set; }
        public int StartMonate2 { get; set; }

        /// <summary>
        /// The active account ID is held as text, so it is kept exactly as assigned.
        /// </summary>
        public string AktivKontoID { get; set; }

        //
        // Umsätze
        public string UmsAbfrageAb { get; set; }
        /// <summary>
        /// Like the other path settings, the PDF path is an unchecked string.
        /// </summary>
        public string PdfPath { get; set; }
        public string UmsZeilen { get; set; }
        public string UmsVorZeitraum { get; set; }

        //
        // Zahlungen
        public string ZahlUebTabelle { get; set; }
        public string Skonto { get; set; }
        /// <summary>
        /// Unlike its string neighbours this value is an int, reading 0 until set.
        /// </summary>
        public int MultiPaySuche { get; set; }
        /// <summary>
        /// This font size is a string, while GridFontSize and ControlFontSize are ints starting at
        /// 12.
        /// </summary>
        public string TreeFontSize { get; set; }

        public string ZahlTabZusatz { get; set; }
        public string ZahlSplitPos { get; set; }

        //
        // Backup
        public string PathBackup { get; set; }
        /// <summary>
        /// Backup number and count are strings, so any arithmetic on them needs a parse first.
        /// </summary>
        public string BackupNr { get; set; }
        public string BackupAnz { get; set; }
        public string BackupManLast { get; set; }
        public string BackupWarn { get; set; }
        public string PathBackupMan { get; set; }

        public string BackupPathKompl { get; set; }

        // Regler
        public string RegVer { get; set; }
        public string LogZeitraum { get; set; }


        //
        // Optionen

        //
        // 8.0
        public string OptTANSizeOld { get; set; }


        // 
        // Umsätze, neu
        public string UmsZahlVWZHinzu { get; set; }
        public string UmsZahlBetragAb { get; set; }
        public string UmsRegelAnwAuf { get; set; }

        //
        // Druck
        public string DruckLayout { get; set; }
        /// <summary>
        /// Receipts per page is an int and reads 0 until set, so 0 also stands for never assigned.
        /// </summary>
        public int DruckBelegProSeite { get; set; }

        //
        // 7.6
        public string BanCoKurzName { get; set; }
        public string AutoAbrufArt { get; set; }
        public string AutoAbrufTurnus { get; set; }
        public string AutoAbrufDatum { get; set; }

        // 7.5
        public string EbicsMT940Pfad { get; set; }
        public string EbicsMT940Format { get; set; }
        //
        // Exporte
        public string ExQIFPath { get; set; }
        /// <summary>
        /// Export path strings, one per format; several come in pairs whose names end in Ex and Im.
        /// </summary>
        public string ExDTAPathEx { get; set; }
        public string ExDTAPathIm { get; set; }
        public string ExADOPath { get; set; }
        public string ExADOAutoPath { get; set; }
        public string ExUmsCSVPathEx { get; set; }
        public string ExUmsCSVPathIm { get; set; }
        public string ExKontoKompl { get; set; }
        public string ExMT940Path { get; set; }
        public string ExCSVPath { get; set; }
        public string ExDepotPath { get; set; }
        public string ExPathArchiv { get; set; }
        public string ExPathTAN { get; set; }
        public string ExXMLPath { get; set; }
        public string ExOFXPath { get; set; }
        public string ExDATEVPath { get; set; }
        
        //
        // Imports
        public string ImXMLFile { get; set; }
        public string ImQIFFile { get; set; }
        public string ImMT940File { get; set; }
        public string ImCSVFile { get; set; }
        public string ImCAMTFile { get; set; }
        /// <summary>
        /// These two carry the Ex prefix but sit in the imports group; the group comments only
        /// arrange the code and change nothing.
        /// </summary>
        public string ExCSVTrennz { get; set; }
        public string ExDTIPathIm { get; set; }
        public string ImXMLCopyPath { get; set; }

        /// <summary>
        /// The separator's backing field has an explicit initial value, so unlike the other string
        /// settings it does not start as null.
        /// </summary>
        private string _ImCSVTrennzeichen = "";
        public string ImCSVTrennzeichen
        {
            get { return this._ImCSVTrennzeichen; }
            set
            {
                // The setter stores the value as given, with no trimming or check, so null can
                // still be assigned.
                this._ImCSVTrennzeichen = value;
            }
        }

        // Dateinamen
        public string ExCSVFile { get; set; }
        /// <summary>
        /// File name settings, kept apart from the path settings above; ExExcelPath is the only
        /// path in this group.
        /// </summary>
        public string ExMT940File { get; set; }
        public string ExQIFFile { get; set; }
        public string ExDATEVFile { get; set; }
        public string ExCamtFile { get; set; }
        public string ExExcelFile { get; set; }
        public string ExExcelPath { get; set; }

        // 
        // Menu-Bar
        public string MenuFavs { get; set; }
        /// <summary>
        /// Menu settings are all strings, font size and width included.
        /// </summary>
        public string MenuAutoEntries { get; set; }
        public string MenuFontSize { get; set; }
        public string MenuWidth { get; set; }

        //
        // Druck
        public string DruckBereich { get; set; }
        public string DruckDarstellung { get; set; }

        // Startgröße des Grids Banken
        public string StartGrid1 { get; set; }
        // Startgröße des Grids Konten
        public string StartGrid2 { get; set; }
        
        // ... letztes Konto
        public int StartKonto1 { get; set; }
        public int StartKonto2 { get; set; }

        // Layout
        public string Layout { get; set; }

        // Grids
        public int RowMinHeight { get; set; }
        /// <summary>
        /// Grid layout and row height values are ints that read 0 until set.
        /// </summary>
        public int GridLayout { get; set; }
        public int RowMinHeightAuto { get; set; }

        // Budget
        public int BudLangformZeitraum { get; set; }
        /// <summary>
        /// Budget switches are bools reading false until set; period, deviation, filter and type
        /// values are ints reading 0.
        /// </summary>
        public bool BudAktuellerMonat { get; set; }
        public bool BudStichtag { get; set; }

        public int BudSollIstZeitraum { get; set; }
        public int BudSollIstAbweichung { get; set; }
        public bool BudSollIstAnzeige { get; set; }
        public int BudSollIstFilter { get; set; }

        public bool BudDiagZeitraumArt { get; set; }
        public int BudDiagZeitraum { get; set; }
        public bool BudDiagDarstellung { get; set; }
        public int BudDiagAnzeigeTyp { get; set; }

        public bool BudProjektZeitraumArt { get; set; }
        public int BudProjektZeitraum { get; set; }
        public bool BudProjektLabel { get; set; }

        // Depot
        public bool DepotChart { get; set; }
        /// <summary>
        /// Depot chart marker and period are strings, while deviation and display type are ints.
        /// </summary>
        public string DepotChartMarkierung{ get; set; }
        public string DepotChartZeitraum { get; set; }
        public int DepotChartAbweichung { get; set; }
        public int DepotChartAnzeigeTyp { get; set; }
        public bool DepotLegende { get; set; }
        public bool DepotBeschriftung { get; set; }

        // Breite des linken Rasters
        public int StartBreiteLinks { get; set; }


        // 7.0
        public int ProxyTyp { get; set; }
        /// <summary>
        /// Proxy type is an int, while address, port, user name and password are all plain strings,
        /// the port included.
        /// </summary>
        public string ProxyAdresse { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Backed by a field declared in the Members region below, which gives it a starting value
        /// of 2.
        /// </summary>
        public int GridLines { get
            {
                return _GridLines;
            }
            set
            {
                if (String.IsNullOrEmpty(value.ToString()))
                    _GridLines = 0;
                else
                    this._GridLines = value; } }

        /// <summary>
        /// Padding is backed the same way and starts at 5 from its field.
        /// </summary>
        public int GridPadding { get
            {
                return _GridPadding;
            }
            set
            {
                if (String.IsNullOrEmpty(value.ToString()))
                    _GridPadding = 5;
                else
                    this._GridPadding = value;
            }

        }
        #endregion

        #region Members
        /// <summary>
        /// Starting values for the two custom-backed grid properties; without them both would read
        /// 0 like the auto-properties.
        /// </summary>
        private int _GridLines = 2;
        private int _GridPadding = 5;
        #endregion
    }

    /// <summary>Inhalt der Grids der Startseite (Settings.StartGrid1/StartGrid2)</summary>
    public enum eStartGrid { Ums, UmsNeu, UmsVor, Auftr, Last, UmsMon }
}
