/*
 * Provides the window's entry points. The parameterless constructor only builds the UI, and the db
 * constructor builds it and runs the normal Init. The option constructors hand off to
 * InitialiseImport. The file constructor parses screen-scraped transactions without an interactive
 * wizard and closes again.
 */
using System;


using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

using System.Windows;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für frmImport.xaml
    /// </summary>
    public partial class frmImport : Window
    {
        public frmImport()
        {
            InitializeComponent();
        }

        public frmImport(Connection db)
        {
            InitializeComponent();
            Global.gDB = db;
            Init();
        }

        /// <summary>
        /// Init replaces gKonten with a freshly filled list in every mode except tan, so the passed
        /// Konten survives only there.
        /// </summary>
        public frmImport(Connection db, string sOption, MibelixKonten Konten, string Signatur = "")
        {
            Global.gKonten = Konten;
            Global.gSignatur = Signatur;

            InitialiseImport(db, sOption);
        }
        public frmImport(Connection db, string sOption)
        {
            InitialiseImport(db, sOption);
        }

        public frmImport(string sImportFile, string sKonto = "")
        {
            InitializeComponent();
            Global.gImport = Global.eImport.Screenscraping;
            Global.gsSSCKonto = sKonto;
            // The log keeps at most the account's last four characters, so "DE12345678" is logged
            // as "5678".
            if (sKonto.Length > 4) Global.gsLog = "Import Screenscraping Umsätze : " + sKonto.Substring(sKonto.Length - 4) + Environment.NewLine; else Global.gsLog = "Import Screenscraping Umsätze : " + sKonto + Environment.NewLine;

            Init();
            // Fields are allocated during parsing. After Close, the parsed list and SSCSaldo stay
            // readable through Global.
            Import.mbAllocateFields = true;
            Import.ParseUms(sImportFile);
            Global.gsResult = Global.gsResult + Environment.NewLine + "End Parsen: Count: " + Global.gUms.Count;

            this.Close();
        }

        public string SSCSaldo { get { return Global.gSSCSaldo; } }
    }
}
