/*
 * Wizard page that asks for the cutoff date and two archiving options. OnLoad shows a path derived
 * from the database name and preselects today. Plausi requires a date and copies the date and both
 * check boxes into Global for the later steps.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System.IO;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Interaktionslogik für Datum.xaml
    /// </summary>
    public partial class Datum : MibelixWizardPage
    {

        public Datum()
        {
            InitializeComponent();
            
        }
        #region init 
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        #endregion

        #region override methods
        public override bool OnLoad()
        {
            // The shown path is the database path with ".bka7" appended, so "C:\Daten\bank.db"
            // gives "C:\Daten\bank.db.bka7".
            lblSich.Content = System.IO.Path.GetDirectoryName(Global.gDBName) + "\\" + System.IO.Path.GetFileName(Global.gDBName) + ".bka7";

            dtVon.SelectedDate = DateTime.Now;
            dtVon.DisplayDate = DateTime.Now;

            return true;

        }
        public override bool Plausi()
        {
            if (!dtVon.SelectedDate.HasValue)
            {
                MessageBox.Show("Bitte ein Datum auswählen.");
                return false;
            }
            // The date is stored as Global.gDatumBis. Vorschau uses it as an exclusive upper bound
            // on Buchungsdatum.
            Global.gDatumBis = (DateTime)dtVon.SelectedDate;
            Global.gEntfern = (bool)chk2.IsChecked;
            Global.gSichern = (bool)chk1.IsChecked;
            return true;
        }
        #endregion

        #region private methods
        #endregion

        #region events
        #endregion

    }
}
