/*
 * Dialog that assigns a receipt file to a transaction. The caller passes the relative flag and the
 * current path, may set RootPath, shows the dialog, and afterwards reads Result, Pfad, RootPath
 * and Relativ. OK checks that the file exists and, in relative mode, that its path lies under the
 * root folder. "Zuordnung entfernen" empties the path and closes with Result true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Ordnet einem Umsatz eine Belegdatei zu (Pfad); Relativ: relativ zum Belegordner RootPath speichern.
    /// </summary>
    public partial class frmUmsBelegPfad : MibelixFormBase
    {
        public bool Result;

        public frmUmsBelegPfad(bool bRelativ, string sDatei)
        {
            InitializeComponent();
            chkRelativ.IsChecked = bRelativ;
            txtDatei.Text = sDatei;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Zuordnung entfernen", "clear");
            tbUnten.Add("Abbrechen", "cancel");
        }

        /// <summary>
        /// Both getters return trimmed text, and both setters write straight to the text boxes.
        /// </summary>
        public string Pfad { get { return txtDatei.Text.Trim(); } set { txtDatei.Text = value; } }
        public string RootPath { get { return txtRoot.Text.Trim(); } set { txtRoot.Text = value; } }
        public bool Relativ { get { return chkRelativ.IsChecked == true; } }

        private void cmdDatei_Click(object sender, RoutedEventArgs e)
        {
            var d = new Microsoft.Win32.OpenFileDialog();
            if (d.ShowDialog() == true) txtDatei.Text = d.FileName;
        }

        private void cmdOeffnen_Click(object sender, RoutedEventArgs e)
        {
            // The path is handed to Process.Start only if the file exists; otherwise the click
            // does nothing.
            if (System.IO.File.Exists(Pfad)) System.Diagnostics.Process.Start(Pfad);
        }

        private void cmdRoot_Click(object sender, RoutedEventArgs e)
        {
            var d = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = RootPath };
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RootPath = d.SelectedPath;
                // Choosing a root folder switches on relative storage automatically.
                chkRelativ.IsChecked = true;
            }
        }

        private void tbUnten_Click(string key)
        {
            if (key == "clear") Pfad = "";
            else if (key == "ok")
            {
                // An empty path passes both checks, because it means no file is assigned.
                if (Pfad != "" && !System.IO.File.Exists(Pfad))
                {
                    MibelixOption.MsgBox("Die Datei existiert nicht.");
                    return;
                }
                // This is a plain case-insensitive prefix test. With root C:\Belege, the path
                // c:\belege\Jan\a.pdf passes and D:\a.pdf is rejected.
                if (Relativ && Pfad != "" && !Pfad.StartsWith(RootPath, StringComparison.OrdinalIgnoreCase))
                {
                    MibelixOption.MsgBox("Die Datei liegt nicht im gewählten Ordner.");
                    return;
                }
            }
            // Result is true for ok and clear and false for cancel. A failed check returns before
            // this line, so the dialog stays open.
            Result = key != "cancel";
            Close();
        }
    }
}
