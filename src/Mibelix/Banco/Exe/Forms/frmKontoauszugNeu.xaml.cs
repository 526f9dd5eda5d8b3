/*
 * Edits number, year and date range of a statement, or creates a new statement from a PDF file.
 * The caller sets rsDaten and Edit before the window loads. Zeige runs on Loaded and fills the
 * fields from the current rsDaten row in edit mode, or shows the file picker and current year
 * otherwise. OK validates, then updates the caller's row or inserts a new Auszüge row with the PDF
 * stored in the database.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Daten eines Kontoauszugs ändern (Edit: die aktuelle Zeile von rsDaten) oder einen Auszug von Hand aus einer PDF-Datei anlegen.
    /// </summary>
    public partial class frmKontoauszugNeu : MibelixFormBase
    {
        public RecordSet rsDaten;
        public bool Edit;
        public bool Result;

        public frmKontoauszugNeu()
        {
            InitializeComponent();
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            // Deferred to Loaded so that Edit and rsDaten, assigned after construction, are
            // already set.
            Loaded += (s, e) => Zeige();
        }

        private void Zeige()
        {
            // The file row is hidden in edit mode, where the stored file is kept.
            lblDatei.Visibility = pnlDatei.Visibility = Edit ? Visibility.Collapsed : Visibility.Visible;
            if (Edit)
            {
                txtJahr.Text = rsDaten.GetValue("Jahr");
                txtNummer.Text = rsDaten.GetLong("AuszugsNummer").ToString();
                // Empty stored dates leave the date pickers unset.
                if (rsDaten.GetValue("DatumVon") != "") dtVon.SelectedDate = MibelixProcs.ConvHbci2Date(rsDaten.GetValue("DatumVon"));
                if (rsDaten.GetValue("DatumBis") != "") dtBis.SelectedDate = MibelixProcs.ConvHbci2Date(rsDaten.GetValue("DatumBis"));
            }
            else txtJahr.Text = DateTime.Today.Year.ToString();
        }

        private void cmdDatei_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog { Filter = "PDF-Dateien|*.pdf" };
            if (d.ShowDialog() == true) txtDatei.Text = d.FileName;
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                int nr = MibelixProcs.StringToInt(txtNummer.Text);
                if (txtJahr.Text.Trim().Length != 4 || nr <= 0)
                {
                    MibelixOption.MsgBox("Bitte geben Sie Jahr (vierstellig) und Nummer des Auszugs ein.");
                    return;
                }
                // Only a new statement needs an existing file.
                if (!Edit && !System.IO.File.Exists(txtDatei.Text))
                {
                    MibelixOption.MsgBox("Bitte wählen Sie die PDF-Datei des Auszugs.");
                    return;
                }
                RecordSet rs = rsDaten;
                if (!Edit)
                {
                    // This RecordSet is used only to add the new row.
                    rs = new RecordSet("SELECT * FROM Auszüge WHERE ID = 0", User.Db);
                    rs.AddNew();
                    // The new ID is the highest existing Auszüge ID plus one.
                    rs.SetLong("ID", clsDb.FindLastID("Auszüge") + 1);
                    rs.SetLong("KontoID", User.AktivKontoId);
                    rs.SetLong("Flags", 0);
                    rs.SetLong("Format", 3);
                    rs.SetLong("InDb", 1);
                    rs.SetValue("Auszugname", System.IO.Path.GetFileName(txtDatei.Text));
                    rs.SetValue("Erstellart", "manuell hinzugefügt");
                    clsAuszug.WritePdfFileToDB(rs, "Auszug", txtDatei.Text);
                }
                rs.SetValue("Jahr", txtJahr.Text.Trim());
                rs.SetLong("AuszugsNummer", nr);
                // An unset date picker stores an empty string, which Zeige reads back as unset.
                rs.SetValue("DatumVon", dtVon.SelectedDate.HasValue ? MibelixProcs.ConvDate2Hbci(dtVon.SelectedDate.Value) : "");
                rs.SetValue("DatumBis", dtBis.SelectedDate.HasValue ? MibelixProcs.ConvDate2Hbci(dtBis.SelectedDate.Value) : "");
                rs.Update();
                // Only the RecordSet opened here is closed; the caller's rsDaten stays open.
                if (!Edit) rs.Close();
                Result = true;
            }
            Close();
        }
    }
}
