/*
 * Shows the rights of a colRechte as a grid of check boxes, one MibelixRechte row per entry.
 * SetDataSet builds the rows: first an "Alle Konten" row filled from HasRightAll, then one row per
 * clsRechte, the first of which is shown as "Neue Konten" with ID 0. A click in a normal row
 * changes only that row, while a click in row 0 applies the new state to every row. Reading
 * cRechte, or reading IsChanged after an edit, copies the six right flags back into the clsRechte
 * items, matching each row's ID against KontoID. Moving over a cell raises GridMouseOver with a
 * help text for that column.
 */
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Collections.ObjectModel;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixRechteGrid : MibelixGridBase
    {
        /// <summary>
        /// Raised from Column_MouseEnter with the cell's display column and its help text, which is
        /// empty for columns 0 and above 6.
        /// </summary>
        public event GridMouseOverEventHandler GridMouseOver;
        public delegate void GridMouseOverEventHandler(int Spalte, string Text);
        
        /// <summary>
        /// Row 0 is always the "Alle Konten" summary row, and rows from 1 onward follow the order
        /// of the clsRechte list.
        /// </summary>
        public ObservableCollection<MibelixRechte> RechteDataSet { get; set; }

        /// <summary>
        /// Per-column AND of the rights in the order Sichtbar, Umsatz, Saldo, Buchen, Senden,
        /// Abrufen. Each entry starts true, so it stays true for an empty list and turns false as
        /// soon as one item lacks that right.
        /// </summary>
        private bool[] bAllChecked = { true, true, true, true, true, true };

        private SolidColorBrush brNotSelected;
        private SolidColorBrush brSelected;
        private SolidColorBrush brKtoNotSelected;
        private SolidColorBrush brKtoSelected;
        private SolidColorBrush brFirstRow;

        /// <summary>
        /// AddFirstRow and the cRechte getter read this field, so it must be assigned before
        /// SetDataSet runs.
        /// </summary>
        private colRechte aRechte;
        /// <summary>
        /// Set by every processed click and cleared only by SetDataSet or by the IsChanged setter.
        /// </summary>
        private bool mbChanged = false;

        private Boolean _CanChangeRights = true;
        public MibelixRechteGrid()
        {
            Init();
        }

        /// <summary>
        /// Assigns aRechte before SetDataSet because AddFirstRow calls HasRightAll on it.
        /// </summary>
        public MibelixRechteGrid(colRechte cRechte)
        {
            Init();
            this.aRechte = cRechte;
            SetDataSet(cRechte.ItemList);
        }

        public colRechte cRechte
        {
            get 
            {
                // The loop writes back only the six right flags, not the Is flags. An item whose
                // KontoID matches no row keeps its old values, and break takes the first row with
                // a matching ID.
                foreach(clsRechte r in aRechte.ItemList)
                {
                    foreach (MibelixRechte ar in RechteDataSet)
                    {
                        if (ar.ID == r.KontoID)
                        {
                            r.Sichtbar = ar.Sichtbar;
                            r.Umsatz = ar.Umsatz;
                            r.Saldo = ar.Saldo;
                            r.Buchen = ar.Buchen;
                            r.Senden = ar.Senden;
                            r.Abrufen = ar.Abrufen;
                            break;
                        }
                    }
                }
                // Returns the same colRechte instance that was passed in, now updated in place.
                return this.aRechte; 
            }
            set
            {
                this.aRechte = value;
                SetDataSet(this.aRechte.ItemList);
            }

        }

        public Boolean IsChanged
        {
            get {
                // Reading IsChanged has a side effect: when there are edits it runs the cRechte
                // getter, which writes the grid into aRechte. It does not clear mbChanged.
                if (mbChanged) aRechte = cRechte;
                return mbChanged;
            }
            set { mbChanged = value; }
        }
        public Boolean CanChangeRights
        {
            get { return _CanChangeRights; }
            set { _CanChangeRights = value; }
        }

        
        /// <summary>
        /// Both constructors call this. It sets up brushes, the base grid fields used by
        /// SetGridLookAndFeel, and the selection colours.
        /// </summary>
        public void Init () {
            InitializeComponent();

            brSelected = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 176, 255, 176));
            brNotSelected = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 176, 176));

            brKtoSelected = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 128, 0));
            brKtoNotSelected = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 0, 0));

            // TryFindResource returns null when the key is missing, and the as-cast also yields
            // null for a brush of another type.
            brFirstRow = this.TryFindResource("DataGridHeaderBackgroundBrush") as SolidColorBrush;

            // Removal at the handler works even with a new delegate, because delegates compare
            // equal by target and method.
            this.aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);

            // mKey, mGridTyp and mGrid are set first because SetGridLookAndFeel uses them.
            mKey = eModus.RechteKonten.ToString();
            mGridTyp = eGridTyp.RechteGrid;
            mGrid = this.aGrid;
            this.SetGridLookAndFeel();

            this.aGrid.DataContext = this.SetColors();

            Global.scbRechte = this.TryFindResource("KontoGridHeaderBackgroundBrush") as SolidColorBrush;
            // Overriding both system highlight keys colours a selected row with ZeileMarkiert
            // whether or not the grid has keyboard focus.
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;

            aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

        }

        /// <summary>
        /// Does nothing except unsubscribe itself once the containers are generated, so it runs
        /// only until the first complete generation.
        /// </summary>
        private void ItemContainerChange(object sender, EventArgs e)
        {
            if (this.aGrid.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);
            }

        }

        /// <summary>
        /// Creates RechteDataSet anew, which drops any rows added before the call, so it must run
        /// before the per-account rows are added.
        /// </summary>
        private void AddFirstRow() {
            this.RechteDataSet = new ObservableCollection<MibelixRechte>();
            MibelixRechte rech = new MibelixRechte();
            rech.Konto = "Alle Konten";
            rech.Sichtbar = aRechte.HasRightAll(MibelixOption.mibelixRights.mibelixRight_KtoShow);
            rech.Umsatz = aRechte.HasRightAll(MibelixOption.mibelixRights.mibelixRight_StatementAll);
            rech.Saldo = aRechte.HasRightAll(MibelixOption.mibelixRights.mibelixRight_AmountAll);
            rech.Buchen = aRechte.HasRightAll(MibelixOption.mibelixRights.mibelixRight_Book);
            rech.Senden = aRechte.HasRightAll(MibelixOption.mibelixRights.mibelixRight_Send);
            rech.Abrufen = aRechte.HasRightAll(MibelixOption.mibelixRights.mibelixRight_Retrieve);
            rech.Row = 0;
            // ID -1 keeps this row apart from the "Neue Konten" row (0) and from real account IDs.
            rech.ID = -1;
            this.RechteDataSet.Add(rech);            
        }

        /// <summary>
        /// Both row parameters are ignored: the row comes from SelectedIndex. With nothing selected
        /// the index is -1, Items throws, and the catch leaves everything unchanged. Setting ID
        /// does not notify the view.
        /// </summary>
        public override void SetRowData(int row, int data)
        {
            try
            {
                MibelixRechte KtoData = (MibelixRechte)this.aGrid.Items[this.aGrid.SelectedIndex];
                KtoData.ID = Convert.ToInt32(data);
            }
            catch { }           
        }

        public override int GetRowData(int row)
        {
            try
            {
                MibelixRechte KtoData = (MibelixRechte)this.aGrid.Items[this.aGrid.SelectedIndex];
                return KtoData.ID;
            }
            catch
            {
                // Also returned when no row is selected, which cannot be told apart from the ID of
                // the "Neue Konten" row.
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds every row from the list and rebinds the grid. Example with three items: row 0
        /// "Alle Konten" has ID -1; row 1 "Neue Konten" has ID 0; rows 2 and 3 show Konto with
        /// their own KontoID.
        /// </summary>
        private void SetDataSet(List<clsRechte> lRechte)
        {
            // mTable gets eight unnamed columns and no rows; the rights themselves live in
            // RechteDataSet.
            this.mTable = new DataTable();
            for (int i = 0; i < 8; i++)
            {
                this.mTable.Columns.Add();
            }
            // AddFirstRow replaces this collection at once, so the one created here is never used.
            this.RechteDataSet = new ObservableCollection<MibelixRechte>();
            MibelixRechte rech;
            AddFirstRow();
            // q counts from 1 because row 0 is the summary row. It also marks the first list item,
            // which is shown as "Neue Konten".
            int q = 1;
            foreach (clsRechte rights in lRechte)
            {
                rech = new MibelixRechte();
                if (q == 1)
                {
                    rech.Konto = "Neue Konten";
                    rech.ID = 0;

                }
                else
                {
                    rech.Konto = rights.Konto;
                    rech.ID = rights.KontoID;
                }
                // KontoName is copied from the item even for the "Neue Konten" row.
                rech.KontoName = rights.KontoName;
                rech.Sichtbar = rights.Sichtbar;
                rech.Umsatz = rights.Umsatz;
                rech.Saldo = rights.Saldo;
                rech.Buchen = rights.Buchen;
                rech.Senden = rights.Senden;
                rech.Abrufen = rights.Abrufen;
                rech.IsAbrufen = rights.IsAbrufen;
                rech.IsBuchen = rights.IsBuchen;
                rech.IsSaldo = rights.IsSaldo;
                rech.IsSenden = rights.IsSenden;
                rech.IsUmsatz = rights.IsUmsatz;
                rech.Row = q++;
                this.RechteDataSet.Add(rech);
                // The bitwise & on bools does not short-circuit, and once an entry is false it
                // stays false for the rest of the loop.
                bAllChecked[0] = bAllChecked[0] & rights.Sichtbar;
                bAllChecked[1] = bAllChecked[1] & rights.Umsatz;
                bAllChecked[2] = bAllChecked[2] & rights.Saldo;
                bAllChecked[3] = bAllChecked[3] & rights.Buchen;
                bAllChecked[4] = bAllChecked[4] & rights.Senden;
                bAllChecked[5] = bAllChecked[5] & rights.Abrufen;
            }
            // The control's DataContext is set after ItemsSource, and mbChanged is cleared, so a
            // freshly loaded set counts as unchanged.
            this.aGrid.ItemsSource = RechteDataSet;
            this.DataContext = this;
            this.mbChanged = false;

        }

        /// <summary>
        /// The switch uses the sender's Name, so each check box in the template must be named
        /// exactly like the MibelixRechte property it edits.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                CheckBox c = (CheckBox)sender;
                Boolean bCheck = c.IsChecked.Value;
                if (!this._CanChangeRights)
                {
                    // Reverts the box the click has just toggled and returns before mbChanged is
                    // set, so a locked grid records no change.
                    c.IsChecked = !bCheck;
                    return;
                }
                // The row comes from CurrentItem rather than from the box. If CurrentItem is not
                // in Items, IndexOf gives -1, indexing throws, the catch swallows it, and
                // mbChanged is still set.
                int i = this.aGrid.Items.IndexOf(this.aGrid.CurrentItem);
                // A click in the summary row is handed on, and AllCheckClick marks the change
                // itself.
                if (i == 0) { this.AllCheckClick(sender, e); return; }
                switch (c.Name)
                {
                    case "Sichtbar":
                        
                        this.RechteDataSet[i].Sichtbar = bCheck;
                        // Hiding an account turns off every Is flag of the row, and showing it
                        // again restores each Is flag from its right. Example: Umsatz true, Saldo
                        // false, then Sichtbar ticked gives IsUmsatz true and IsSaldo false.
                        this.RechteDataSet[i].IsUmsatz = this.RechteDataSet[i].Umsatz & bCheck;
                        this.RechteDataSet[i].IsSaldo = this.RechteDataSet[i].Saldo & bCheck;
                        this.RechteDataSet[i].IsBuchen = this.RechteDataSet[i].Buchen & bCheck;
                        this.RechteDataSet[i].IsSenden = this.RechteDataSet[i].Senden & bCheck;
                        this.RechteDataSet[i].IsAbrufen = this.RechteDataSet[i].Abrufen & bCheck;
                        break;

                    case "Umsatz":
                        this.RechteDataSet[i].Umsatz = bCheck;
                        // In this path the Is flag takes the clicked value directly and is not
                        // combined with Sichtbar, unlike AllCheckClick.
                        this.RechteDataSet[i].IsUmsatz = bCheck;
                        break;

                    case "Saldo":
                        this.RechteDataSet[i].Saldo = bCheck;
                        this.RechteDataSet[i].IsSaldo = bCheck;
                        break;

                    case "Buchen":
                        this.RechteDataSet[i].Buchen = bCheck;
                        this.RechteDataSet[i].IsBuchen = bCheck;
                        break;

                    case "Senden":
                        this.RechteDataSet[i].Senden = bCheck;
                        this.RechteDataSet[i].IsSenden = bCheck;
                        break;

                    case "Abrufen":
                        this.RechteDataSet[i].Abrufen = bCheck;
                        this.RechteDataSet[i].IsAbrufen = bCheck;
                        break;
                }

            }
            catch {}
            // Runs even after a swallowed exception, so any click that gets past the lock check
            // counts as a change.
            this.mbChanged = true;
           
        }

        /// <summary>
        /// When locked it returns without reverting the box. From CheckBox_Click it is only reached
        /// after that method's own lock check.
        /// </summary>
        private void AllCheckClick(object sender, RoutedEventArgs e)
        {
            if (!_CanChangeRights) return;
            try
            {
                CheckBox c = (CheckBox)sender;
                
                Boolean IsChecked = c.IsChecked.Value;
                switch (c.Name)
                {

                    case "Sichtbar":
                        // The loop includes row 0 itself, so the summary row's box stays in step
                        // with the rest.
                        foreach (MibelixRechte r in RechteDataSet)
                        {
                            r.Sichtbar = IsChecked;
                            r.IsUmsatz = r.Umsatz & IsChecked;
                            r.IsSaldo = r.Saldo & IsChecked;
                            r.IsSenden = r.Senden & IsChecked;
                            r.IsBuchen = r.Buchen & IsChecked;
                            r.IsAbrufen = r.Abrufen & IsChecked;
                        }
                        break;

                    case "Umsatz":
                        foreach (MibelixRechte r in RechteDataSet)
                        {
                            r.Umsatz = IsChecked;
                            // Each row's Is flag becomes the new value AND that row's own
                            // Sichtbar. Example: ticking Umsatz in row 0 sets Umsatz true
                            // everywhere, but IsUmsatz stays false on rows that are not visible.
                            r.IsUmsatz = r.Sichtbar & IsChecked;
                        }
                        break;
                    
                    case "Saldo":
                        foreach (MibelixRechte r in RechteDataSet)
                        {
                            r.Saldo = IsChecked;
                            r.IsSaldo = r.Sichtbar & IsChecked;
                        }
                        break;
                    
                    case "Buchen":
                        foreach (MibelixRechte r in RechteDataSet)
                        {
                            r.Buchen = IsChecked;
                            r.IsBuchen = r.Sichtbar & IsChecked;
                        }
                        break;
                    
                    case "Senden":
                        foreach (MibelixRechte r in RechteDataSet)
                        {
                            r.Senden = IsChecked;
                            r.IsSenden = r.Sichtbar & IsChecked;
                        }
                        break;
                    
                    case "Abrufen":
                        foreach (MibelixRechte r in RechteDataSet)
                        {
                            r.Abrufen = IsChecked;
                            r.IsAbrufen = r.Sichtbar & IsChecked;
                        }
                        break;
                }
            }
            catch{}
            this.mbChanged = true;
        }

        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DoPreviewKeyDown(sender, e);
        }
        /// <summary>
        /// Assumes the sender is a DataGridCell; the as-cast yields null otherwise.
        /// </summary>
        private void Column_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            // DisplayIndex follows the on-screen order, so reordering columns changes which text
            // is shown.
            int cellIndex = cell.Column.DisplayIndex;
            string msg = "";
            switch (cellIndex)
            {
                // In a C# string "&#x0a;" is plain text, not a line break. It becomes one only
                // where the receiver reads the text as XML.
                case 1: msg = "'Sichtbar' : Legt fest, welche Konten dem Benutzer angezeigt werden. &#x0a;Für Konten, die nicht sichtbar sind können die übrigen Rechte nicht vergeben werden."; break;
                case 2: msg = "'Umsätze' : Legt das Recht für folgende Punkte fest:  &#x0a;Umsätze anzeigen, Umsätze exportieren, Auswertung durchführen, Kontoauszüge, Kategorien bearbeiten"; break;
                case 3: msg = "'Salden' : bestimmt, für welche Konten und Depots der Saldo angezeigt wird.  &#x0a;Dies betrifft die Anzeige in allen Fenstern: Übersicht, Zahlung, Umsätze, Sammelaufträge ..."; break;
                case 4: msg = "'Buchen' : Folgende Aufträge können angelegt, geändert und gelöscht werden:  &#x0a;Zahlungen, Daueraufträge, Lastschriften, Auslandszahlung, Sammelaufträge, Kundenmeldung.  &#x0a;Über das Recht 'Aufträge senden' kann festgelegt werden, ob diese Aufträge versendet werden dürfen."; break;
                case 5: msg = "'Senden' : Senden von Aufträgen wie Überweisung, Lastschrift, Sammelauftrag, Wertpapierorder ... &#x0a;Falls 'Buchen' erlaubt, aber 'Aufträge senden' nicht, können die Aufträge erfasst, aber nicht versendet werden."; break;
                case 6: msg = "'Abrufen' : Legt fest, ob reine Abruf-Aufträge gesendet werden dürfen:  &#x0a;Umsätze holen, Saldo aktualisieren, Bestand an Daueraufträgen oder Terminüberweisungen holen, Wertpapierdepot abrufen"; break;
            }
            // The event is raised even when msg is empty, so subscribers can clear a help text
            // they showed before.
            if (GridMouseOver != null)
            {
                GridMouseOver(cellIndex, msg);
            }        
        }
    }
}
