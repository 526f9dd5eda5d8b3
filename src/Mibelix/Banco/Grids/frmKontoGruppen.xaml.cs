/*
 * Dialog that assigns accounts to groups 0 to 5 and switches account grouping on or off for the
 * current user. Fill lists the accounts, sorted by group, in a grid whose first column is a combo
 * box. Each later combo change updates the account object and queues an SQL update. OK runs the
 * queued statements on the connection and closes with DialogResult true, while cancel closes
 * without running them; the grouping check box is saved in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für frmKontoGruppe.xaml
    /// </summary>
    public partial class frmKontoGruppe : Window
    {
        /// <summary>
        /// Account objects from the caller; the list is replaced by a sorted copy, but the objects
        /// stay shared, so group changes show in the caller's objects even when the dialog is
        /// cancelled.
        /// </summary>
        private List<KontoDaten> mKontoliste;
        private Connection mDb = null;
        /// <summary>
        /// Stays false until Fill has added all rows, so selection events raised while the grid
        /// fills are ignored.
        /// </summary>
        private bool mbLoaded = false;
        private MibelixDataGrid grdKonten = new MibelixDataGrid();
        /// <summary>
        /// Statements are collected in the order of the changes and only executed on OK; changing
        /// one account twice queues two statements, and the later one runs last.
        /// </summary>
        private List<string> lstSQL = new List<string>();

        public frmKontoGruppe(List<KontoDaten> Kontoliste, Connection Db)
        {
            InitializeComponent();
            mKontoliste = Kontoliste;
            mDb = Db;
            Init();
        }
        
        /// <summary>
        /// The grid is editable only while the grouping box is checked, and that box can be changed
        /// only when the user is allowed the KontoKesPublish function.
        /// </summary>
        private void Init()
        {
            Owner = Global.Owner;

            grdKonten.Margin = new Thickness(5, 50, 5, 40);
            grdKonten.CBBaseSelectionChanged += new MibelixGridBase.ComboBoxSelectionChangedEventHandler(grdKonten_CBSelectionChanged); 
            grdKonten.RowVirtualization = false;
            grd.Children.Add(grdKonten);

            tbUnten.Add("_OK", "ok");
            tbUnten.Add("A_bbrechen", "cancel");

            chkGruppieren.IsChecked = MibelixOption.Serializer.CurUser.Option.Flag.KontenGruppieren;
            chkGruppieren.IsEnabled = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontoKesPublish);
            grdKonten.Init(MibelixGridBase.eModus.Konto_Gruppen);
            grdKonten.IsEnabled = chkGruppieren.IsChecked.Value;
            Fill();
        }

        private void Fill()
        {
            int iRow = 0;
            List<KontoDaten> lstK = mKontoliste.OrderBy(si => si.Gruppe).ToList();
            mKontoliste = lstK;

            // Choice list shared by all rows: items with the values 0 to 5 and the same numbers as
            // text.
            CBItem[] cbItem = new CBItem[6];
            CBItem cb;
            for (int i = 0; i < 6; i++)
            {
                cb = new CBItem(i, i.ToString());
                cbItem.SetValue(cb, i);
            }

            foreach (KontoDaten konto in mKontoliste)
			{
                // Accounts with bit 1 of KontoFlags set get no row; iRow counts only added rows,
                // so grid row numbers can differ from list positions.
                if ((konto.KontoFlags & 1) == 0)
                {
                    grdKonten.Rows++;
                    grdKonten.SetCBItems(iRow, 0, cbItem, konto.Gruppe);
                    grdKonten.SetText(iRow, 1, konto.KontoName);
                    grdKonten.SetText(iRow, 2, konto.KontoNummer);
                    // The account ID is stored per row so the change handler finds the account
                    // without relying on row order.
                    grdKonten.SetRowData(iRow, konto.KontoID);
                    iRow++;
                }
                
	        }
            grdKonten.SetItemSource(false);
            mbLoaded = true;
        }

        /// <summary>
        /// ID is the value of the chosen combo item, i.e. the new group number; the row is mapped
        /// to its account through the stored row data.
        /// </summary>
        private void grdKonten_CBSelectionChanged(int row, int col, int ID)
        {
            // Events werden durch MibelixDataGrid.GridBinder.PrepareContent beim ersten Fill mit Scrollen factoriert
            // Hier wird also eigentliche erste Event verworfen:
            if (!mbLoaded)
                return;

            int iID = grdKonten.GetRowData(row);
            foreach (KontoDaten konto in mKontoliste)
            {
                if (konto.KontoID == iID)
                {
            
                    konto.Gruppe = ID;
                    lstSQL.Add("Update Konten set Gruppe = " + ID.ToString() + " where ID = " + iID.ToString());
                    break;
                }
            }
        }

        /// <summary>
        /// The grouping setting is written before the key is checked, so cancel keeps it too; if a
        /// statement fails, a message is shown and the dialog closes without DialogResult true.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            MibelixOption.Serializer.CurUser.Option.Flag.KontenGruppieren = chkGruppieren.IsChecked.Value;
            switch (key)
            {
                case "ok":
                    try
                    {
                        foreach (string s in lstSQL)
                        {
                            mDb.Execute(s);
                        }
                        this.DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ein Fehler ist aufgetreten!\r" + ex.Message, "Kontengruppe speichern");
                    }
                    break;
                case "cancel":
                    break;
            }
            this.Close();
        }

        private void chkGruppieren_Click(object sender, RoutedEventArgs e)
        {
            grdKonten.IsEnabled = chkGruppieren.IsChecked.Value;
        }
    }
}
