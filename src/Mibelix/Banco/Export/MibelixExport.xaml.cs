/*
 * Window logic for the transaction export. The constructor reads the default separator and file
 * path from the settings and fills the account list, headed by an entry with ID 0. Depending on
 * the mode it then exports at once: to a CSV file, an Access file or the clipboard. In the other
 * modes the dialog waits for the user. OK writes the file through ExportUms and saves path, file
 * name and separator back to the settings only after the export succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Export der Umsätze. Beim Beenden (eExpModeExit, eExpModeAutoAdo), als Schnellexport und in die
    /// Zwischenablage läuft er sofort ohne Dialog; sonst wählt der Benutzer Konto, Datei und Trennzeichen.
    /// </summary>
    public partial class MibelixExport : Window
    {
        /// <summary>Spalten-Funktionen (als Zahl im Umschalter der Übersicht)</summary>
        public enum MibelixExportParameter { spalteMehrfachauswahl = 1, spalteAuswerten = 2 }

        private readonly Connection mDB;
        /// <summary>
        /// Transaction IDs separated by ':'. An empty string means all transactions of the selected
        /// account.
        /// </summary>
        private readonly string mIDs = "";
        private readonly eExportParams mModus;

        /// <summary>
        /// Reads the checkbox, so both the immediate exports and the dialog export use its current
        /// state.
        /// </summary>
        public bool KategorieSplitten { get { return chkKat.IsChecked == true; } set { chkKat.IsChecked = value; } }

        public MibelixExport(eExportParams modus, Connection db) : this(modus, db, "", 0) { }

        /// <summary>
        /// sIDs: Umsatz-IDs durch ':' getrennt (markierte Zeilen), KontoID: aktives Konto
        /// </summary>
        public MibelixExport(eExportParams modus, Connection db, string sIDs, int KontoID)
        {
            InitializeComponent();
            mDB = db;
            mIDs = sIDs ?? "";
            mModus = modus;
            string sTrenn = MibelixOption.Setting.ExCSVTrennz;
            txtTrenn.Text = string.IsNullOrEmpty(sTrenn) ? ";" : sTrenn;
            // A null path becomes "", so Combine yields only the file name.
            txtDatei.Text = Path.Combine(MibelixOption.Setting.ExCSVPath ?? "", string.IsNullOrEmpty(MibelixOption.Setting.ExCSVFile) ? "Umsaetze.csv" : MibelixOption.Setting.ExCSVFile);

            var konten = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(0, "Alle Konten") };
            var rs = new RecordSet("SELECT ID, KontoName FROM Konten ORDER BY Nr", db);
            for (; !rs.EOF; rs.MoveNext()) konten.Add(new KeyValuePair<int, string>(rs.GetLong("ID"), rs.GetValue("KontoName")));
            rs.Close();
            cboKonto.ItemsSource = konten;
            // The active account is preselected only when marked rows were passed in; otherwise ID
            // 0 is selected. For example, sIDs "17:18" with KontoID 3 selects account 3.
            cboKonto.SelectedValue = mIDs != "" ? KontoID : 0;

            switch (modus)
            {
                case eExportParams.eExpModeExit:
                case eExportParams.quickExport:
                    // Only quickExport shows the result message; the exit-mode export runs
                    // silently.
                    Exportieren(modus == eExportParams.quickExport);
                    break;
                case eExportParams.eExpModeAutoAdo:
                    // The Access file takes the database file name with an .mdb extension. For
                    // example, "daten.db" becomes "daten.mdb" in the configured folder.
                    string sMdb = Path.Combine(MibelixOption.Setting.ExADOAutoPath ?? "", Path.GetFileNameWithoutExtension(db.DBPath()) + ".mdb");
                    // The constructor has already run the export, so the window is closed without
                    // ever being shown.
                    var ado = new MibelixADOExport(db, sMdb, "");
                    ado.Close();
                    break;
                case eExportParams.ClipboardMarkierte:
                case eExportParams.noMessageBox:
                    // Uses the constructor's KontoID rather than the combo box and a tab as
                    // separator. The lines are joined with the platform newline. noMessageBox
                    // takes the same path.
                    Clipboard.SetText(string.Join(Environment.NewLine, ExportUms.Zeilen(db, KontoID, mIDs, KategorieSplitten, "\t")));
                    break;
            }
        }

        private bool Exportieren(bool bMeldung)
        {
            try
            {
                // Without an int selection the export covers all accounts (0). An empty separator
                // falls back to ";".
                int n = ExportUms.Schreiben(mDB, txtDatei.Text, cboKonto.SelectedValue is int ? (int)cboKonto.SelectedValue : 0, mIDs, KategorieSplitten, txtTrenn.Text == "" ? ";" : txtTrenn.Text);
                if (bMeldung) MibelixOption.MsgBox(n + " Umsätze wurden nach " + txtDatei.Text + " exportiert.", "Export");
                return true;
            }
            catch (Exception ex)
            {
                MibelixOption.MsgBox("Der Export ist fehlgeschlagen: " + ex.Message, "Export");
                return false;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // On failure the settings are left untouched and the dialog stays open.
            if (!Exportieren(true)) return;
            MibelixOption.Setting.ExCSVPath = Path.GetDirectoryName(txtDatei.Text);
            MibelixOption.Setting.ExCSVFile = Path.GetFileName(txtDatei.Text);
            // The raw text is stored even when it is empty; the constructor then falls back to ";"
            // on the next opening.
            MibelixOption.Setting.ExCSVTrennz = txtTrenn.Text;
            DialogResult = true;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { FileName = txtDatei.Text, DefaultExt = ".csv", Filter = "kommagetrennte Werte (*.csv)|*.csv|Alle Dateien (*.*)|*.*" };
            // The file box changes only when the save dialog is accepted.
            if (dlg.ShowDialog() == true) txtDatei.Text = dlg.FileName;
        }
    }
}
