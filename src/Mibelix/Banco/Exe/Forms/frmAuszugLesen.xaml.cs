/*
 * Dialog that collects the settings for reading statement files: the folder, the start of the file
 * names, the format and two options. It starts in the user's statement root folder. The caller
 * reads the public fields after the window closes, and Result is true only after a successful OK.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Auswahl der Auszugsdateien, die pageKontoauszuege einliest (Ordner, Namensanfang, Format).</summary>
    public partial class frmAuszugLesen : MibelixFormBase
    {
        public bool Result;
        public string sAuszDir = "";
        public string sAnfang = "";
        public string sFormat = "";
        public bool bSaveInDb;
        public bool bOverwrite;

        public frmAuszugLesen()
        {
            InitializeComponent();
            txtOrdner.Text = User.AuszugRootPath;
            tbUnten.Add("Einlesen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void cmdOrdner_Click(object sender, RoutedEventArgs e)
        {
            var d = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = txtOrdner.Text };
            // The folder text changes only when the user confirms the folder browser with OK.
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK) txtOrdner.Text = d.SelectedPath;
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // A folder that does not exist keeps the dialog open with all fields unset, so the
                // user can correct it.
                if (!System.IO.Directory.Exists(txtOrdner.Text))
                {
                    MibelixOption.MsgBox("Der Ordner existiert nicht.");
                    return;
                }
                // The folder is taken as typed, without trimming, which is the same text that
                // passed the Directory.Exists check. The name start is trimmed.
                sAuszDir = txtOrdner.Text;
                sAnfang = txtAnfang.Text.Trim();
                // The format is taken from the text of the selected ComboBoxItem.
                sFormat = ((System.Windows.Controls.ComboBoxItem)cboFormat.SelectedItem).Content.ToString();
                bSaveInDb = chkDb.IsChecked == true;
                bOverwrite = chkUeberschreiben.IsChecked == true;
                Result = true;
            }
            // Cancel also arrives here with Result still false, so the caller must check Result
            // before using the fields.
            Close();
        }
    }
}
