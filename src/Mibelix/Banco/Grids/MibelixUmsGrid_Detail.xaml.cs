/*
 * Shows the bank transactions (Umsätze) of one account in a WPF DataGrid. Rows are loaded from the
 * Umsätze and UmsZusatz tables and kept in two lists: _umsaetze, which the grid displays, and
 * _umsaetzeKomplett, the full load that in-memory filters read from. The public Fill stores
 * account, period, database and categories and builds the query; then the normal or the basis fill
 * turns each record into a MibelixUmsatz and adds its amount to the sums in Global. Searches,
 * filters, category and cost-centre editing, read status, marks, deletion and printing act on the
 * selected grid items and write changes back with direct SQL. Menu keys not handled here go to the
 * host through PopupClicked, together with the selected IDs.
 */
namespace Mibelix.Banco.Grids {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Mibelix.Banco.Controls;
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Hbci;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Serialize;
    using Mibelix.Banco.WpfControls;
    using static Mibelix.Banco.Grids.Global;

    /// <summary>
    /// The Banco UmsGrid with a detailed layout.
    /// </summary>

    public partial class MibelixUmsGrid_Detail : MibelixGridBase {
        /// <summary>
        /// Booking whose category the inline category picker edits. ResetKategorie fills it from
        /// the selected item only while it is null, and txtKat_KeyUp sets it to the selection when
        /// the text box is empty.
        /// </summary>
        MibelixUmsatz   umsKat;
        #region Members

        /// <summary>
        /// Record count of the last loaded query, set by ResetValues.
        /// </summary>
        private int mGesUms = 0;

        /// <summary>
        /// Mode flags. mbBasis switches to the basis fill, which hides bookings older than 90 days.
        /// mbUmsReadManual stops automatic read marking. mbPayPalKonto_old keeps the previous
        /// account's mbPayPalKonto state so Fill can tell when the columns must be rebuilt.
        /// mPayPalShort is set by IsPayPalKonto to the inverse of the UmsPayPalShowAll option.
        /// </summary>
        private bool    mbBasis = false,
                        mbUmsReadManual = false,
                        mbMehrzeilig = false,
                        mbArchiv = false,
                        mbOfflineKonto = false,
                        mbPayPalKonto = false,
                        mbPayPalKonto_old = false,
                        mPayPalShort = false,
                        mbShoNoUms = false;

        /// <summary>
        /// Row definitions of grdBorder. Row 2 holds the cost-centre area and gets zero height when
        /// that function is not allowed or the category picker has little room.
        /// </summary>
        private RowDefinitionCollection
                    rdc;
        /// <summary>
        /// Period currently shown. It supplies the date range for queries and the defaults for a
        /// new search.
        /// </summary>
        private MibelixBereich
                    mBereich = null;

        /// <summary>
        /// _KatID is the category ID the picker assigns on Return. It is set when the picker opens
        /// and updated by each incremental match in txtKat_KeyUp.
        /// </summary>
        private int mKontoID = 0,
                    _KatID = 0;

        /// <summary>
        /// Cell that was current when editing started. The selection handler uses its item to read
        /// the edited Notiz.
        /// </summary>
        private DataGridCellInfo 
                    editCellInfo;

        /// <summary>
        /// Column of the cell being edited; null means the last left click started no edit.
        /// </summary>
        private DataGridColumn 
                    editColumn;

        /// <summary>
        /// True while the grid holds a search or filter result instead of a plain load. ResetValues
        /// then keeps mRS unchanged, and SucheUmsatz looks in _umsaetze instead of mRS.
        /// </summary>
        private bool            mbSuche = false;
        /// <summary>
        /// Current search criteria. The Suche setter and FilterUms replace it with a fresh
        /// instance; Filter takes the dialog's instance.
        /// </summary>
        private MibelixUmsSuche     mSuche = new MibelixUmsSuche();
        /// <summary>
        /// Booking whose Notiz is being edited; its old text is kept in mEditTextOld so a change
        /// can be detected.
        /// </summary>
        private MibelixUmsatz       editUms;
        /// <summary>
        /// mKostenstelleFilled marks the cost-centre combo as loaded and also gates
        /// cboKostenstelle_SelectionChanged, so a selection made by code is not written to the
        /// database.
        /// </summary>
        private bool            mKostenstelleFilled = false;
        private int             mKostenstelle = 0;
        /// <summary>
        /// Set once any cost-centre row exists; ShowKategorie reads it to decide the height of the
        /// cost-centre row.
        /// </summary>
        private bool            mHasKostenstelle = false;
        /// <summary>
        /// Header text for the last search, taken from the filter dialog.
        /// </summary>
        private string          mSuchHeader = "";

        /// <summary>
        /// mCancelLoad is set by the progress dialog's cancel and ends the fill loops early.
        /// mbLoaded tells SetColumns that the grid has already been filled once.
        /// </summary>
        private bool        mCancelLoad = false,
                            mbLoaded = false;
        /// <summary>
        /// Set by the class handlers on MibelixUmsDetails, so clicks inside expanded row details
        /// neither open the context menu nor raise the double-click event.
        /// </summary>
        private bool        mDetailsclicked = false;
        /// <summary>
        /// Split parts (UmsZusatz rows) of the current account, ordered by ID. AddSplitBuchungen
        /// walks it to collect the parts of one booking.
        /// </summary>
        private RecordSet   mRSZusatz = new RecordSet();
        /// <summary>
        /// Query of the plain load; Refresh, RefreshKategorien and ResetValues reuse it.
        /// </summary>
        private string      mSQLUms = "";

        /// <summary>
        /// Items the grid shows. Init binds it to the 'umsaetze' resource, and the fills and
        /// filters clear it and add to it.
        /// </summary>
        private Umsaetze    _umsaetze;
        /// <summary>
        /// List built by the print fills or by Druck, exposed through DruckUms.
        /// </summary>
        private Umsaetze    _druckumsaetze;
        /// <summary>
        /// sKategorie is the prefix typed into the category picker. The Old* fields hold the
        /// booking's category from before the picker opened, so Escape can restore it.
        /// </summary>
        private string      sKategorie = "";
        private int         OldKategorie = 0;
        private string      OldKatName = "";
        private string      OldKatFullName = "";
        /// <summary>
        /// True when the grid is sorted descending by the Buchung column. UmsList and Druck combine
        /// it with the UmsDruckAbsteigend option.
        /// </summary>
        private bool        UmsAbsteigend = false;
        /// <summary>
        /// Set when Up or Down ended an edit, so aGrid_CellEditEnding reopens editing on the new
        /// row.
        /// </summary>
        private bool        mKeyUp = false;
        private bool        mKeyDown = false;
        /// <summary>
        /// Running row number for the next MibelixUmsatz built by GetUms or GetFilterUms; callers
        /// reset it to 0 before a fill.
        /// </summary>
        private int         UmsCount = 0;
        /// <summary>
        /// Options that shorten Name and Verwendungszweck to their first tab-separated part.
        /// </summary>
        private bool        mbUmsVWZKurz = false;
        private bool        mbUmsNameKurz = false;
        /// <summary>
        /// True only while the regel_ass event raised after an automatic category assignment is
        /// running; readable through AutoRegel.
        /// </summary>
        private bool        mbAutoRegel = false;
        /// <summary>
        /// Flag values for Ctrl+digit. Index 0 clears the mark and index n holds the mark for
        /// Ctrl+n. Without the colour function the list is [0, 4, 5, 6], so Ctrl+2 sets Flags 5.
        /// </summary>
        private List<int>   lMark = new List<int>();
        /// <summary>
        /// Option flags that ZeigeOptions captures in a fixed order (among them 0 Mehrzeilig, 4
        /// VwzKurz, 5 NameKurz), so OnUmsOKClick can tell which ones changed.
        /// </summary>
        private List<bool>  bOptions = new List<bool>();
        /// <summary>
        /// Design index of each configured column, in the table's order; set by SetColumns.
        /// </summary>
        private List<int>   lDesignIndex = new List<int>();
        /// <summary>
        /// Every booking of the last load, including those a filter hides. Filters rebuild
        /// _umsaetze from this list without querying the database.
        /// </summary>
        private List<MibelixUmsatz> _umsaetzeKomplett = new List<MibelixUmsatz>();

        /// <summary>
        /// Events for the host. The click events pass mRow and mID, PopupClicked passes a menu key
        /// with the selected booking IDs, and the Refresh events ask the host to update unread
        /// counts and sums.
        /// </summary>
        public event        GridDoubleClickEventHandler GridDblClicked;
        public event        GridClickEventHandler GridClicked;
        public event        GridPopupClickEventHandler PopupClicked;
        public event        RefreshUnreadEventHandler RefreshUnread;
        public event        RefreshSumsEventHandler RefreshSums;

        public delegate void GridClickEventHandler(int Row, int ID);
        public delegate void GridDoubleClickEventHandler(int Row, int ID);
        public delegate void GridPopupClickEventHandler(string key, List<int> ID);
        public delegate void RefreshSumsEventHandler();
        public delegate void RefreshUnreadEventHandler();

        #endregion Members

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public MibelixUmsGrid_Detail( ) {
          
            Init();
        }
        
        #endregion Constructors
        #region Properties
        /// <summary>
        /// Returns a list of financial transactions
        /// </summary>
        /// <returns>List of MibelixUmsatz</returns>
        public Umsaetze UmsList {
            // Returns an empty list while the grid shows the no-data placeholder, which Fill marks
            // with RowHeight 0. Otherwise the list is reversed when exactly one of
            // UmsDruckAbsteigend and UmsAbsteigend is true. Example: option on and grid ascending
            // makes bSort true, so the newest booking comes first.
            get {
                if (aGrid.RowHeight == 0d) return new Umsaetze();

                bool bSort = MibelixOption.Serializer.CurUser.Option.Flag.UmsDruckAbsteigend ? !UmsAbsteigend : UmsAbsteigend;
                if (bSort) {
                    Umsaetze umsList = new Umsaetze();
                    umsList.Clear();
                    // Copies the items from last to first into a new list and leaves _umsaetze
                    // unchanged.
                    for (int i = _umsaetze.Count - 1; i > -1; i--) {
                        umsList.Add(_umsaetze[i]);
                    }
                    return umsList;
                }
                else
                    return _umsaetze;
            }
            set {
                // Replaces the list reference that the other members of the class read.
                _umsaetze = value;
            }
        }
        public Umsaetze DruckUms { get { return _druckumsaetze; } }
        public bool AutoRegel { get { return mbAutoRegel; } }

        /// <summary>
        /// Reruns the plain-load query and refills it with the current basis mode.
        /// ItemContainerChange is hooked first; once the rows exist, it scrolls the selection into
        /// view and starts watching column widths.
        /// </summary>
        public void Refresh() {
            using (RecordSet rs = new RecordSet(mSQLUms, mDB)) {
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                if (mbBasis)
                    FillBasisUms("Umsätze", rs);
                else
                    Fill("Umsätze", rs);
                aGrid.Focus();
                // Clears a wait cursor that a caller may have set.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Reloads the first selected booking from the database and puts the fresh object into
        /// _umsaetze and _umsaetzeKomplett at the positions of the old one. mRSZusatz is reopened
        /// for the booking's account first, because GetUms reads split parts from it. Selection
        /// handling is off while the items are replaced. Any exception is swallowed, and the lists
        /// keep the changes made up to that point.
        /// </summary>
        public void RefreshRow() {
            try {
                RecordSet rs = new RecordSet("Select * from Umsätze where ID = " + SelectedRows[0].ToString(), mDB);
                try {
                    bool progress = false;
                    rs.MoveFirst();
                    mDoUmsSelChanged = false;
                    if (!rs.EOF) {
                        mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = "
                                                    + rs.GetLong("KontoID").ToString() + " order by ID", mDB);
                        for (int i = 0; i < _umsaetze.Count; i++) {
                            if (SelectedRows.Count < 1) {
                                break;
                            }
                            if (_umsaetze[i].ID == SelectedRows[0]) {
                                progress = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                                MibelixUmsatz ums = GetUms(rs, progress);
                                // Gives the new object its index in this list as RowNumber; the
                                // second loop below does the same with the index in
                                // _umsaetzeKomplett.
                                ums.RowNumber = i;
                                _umsaetze[i] = ums;
                                break;
                            }
                        }
                        for (int i = 0; i < _umsaetzeKomplett.Count; i++) {
                            if (SelectedRows.Count < 1) {
                                break;
                            }
                            if (_umsaetzeKomplett[i].ID == SelectedRows[0]) {
                                progress = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                                MibelixUmsatz ums = GetUms(rs, progress);
                                ums.RowNumber = i;
                                _umsaetzeKomplett[i] = ums;
                                break;
                            }
                        }
                    }
                    mDoUmsSelChanged = true;
                }
                finally {
                    if (rs != null)
                        rs.Dispose();
                }
            }
            catch {

            }
        }

        /// <summary>
        /// Re-reads only the category of each shown booking by finding its ID in the plain-load
        /// query. KatName changes only while the category still exists in Global.gKat. The method
        /// does nothing in the no-data state.
        /// </summary>
        public void RefreshKategorien() {
            if (mGrid.RowHeight == 0d) return;
            using (RecordSet rs = new RecordSet(mSQLUms, mDB)) {
                foreach (MibelixUmsatz ums in _umsaetze) {
                    rs.MoveFirst();
                    rs.Find("ID", ums.ID.ToString());
                    if (!rs.EOF) {
                        ums.Kategorie = rs.GetLong("Kategorie");
                        if (Global.gKat.ItemById(ums.Kategorie) != null)
                            ums.KatName = Global.gKat.ItemById(ums.Kategorie).Name;
                    }
                }
            }
        }
 
        public void FinishEditing() {
            if (mbEdit) {
             
                try {
                    editColumn.IsReadOnly = true;
                    DataGridRow drw = mGrid.ItemContainerGenerator.ContainerFromIndex(mEditRow) as DataGridRow;
                    // ... get cell (FrameworkElement)
                    FrameworkElement cell = editCellInfo.Column.GetCellContent(editCellInfo.Item);
                    DataGridCellEditEndingEventArgs evt = new DataGridCellEditEndingEventArgs(aGrid.Columns[ mEditCol], drw, cell, DataGridEditAction.Commit);
                    editColumn.IsReadOnly = false;
                }
                catch {

                }
            }
        }

        // error on dispatcher thread
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            // Shows the full exception text and marks the exception handled, so the dispatcher
            // keeps running.
            string msg = FEHLER + e.Exception.ToString();
            MessageBox.Show(msg, "MibelixUmsGrid_Detail", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// Prepares bookings for printing. For DruckBereich.Bereich it queries opt.Zeitraum anew
        /// into _druckumsaetze, with every row pre-selected. Otherwise it works from the loaded
        /// list: the selected rows for a multi-line Markierung print, or all rows, ordered by
        /// BuchungsID for Auszug. MibelixDruck.DruckUms is called only for single-line Bereich
        /// prints and for non-Auszug prints of the whole list; the other cases only fill
        /// _druckumsaetze for DruckUms.
        /// </summary>
        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] sSumme) {

            // Effective print direction: the option inverts the grid's own direction, so option on
            // with the grid ascending gives true.
            bool UmsAbsteigendSort = MibelixOption.Serializer.CurUser.Option.Flag.UmsDruckAbsteigend ? !UmsAbsteigend : UmsAbsteigend;
            if (opt.Bereich == DruckBereich.Bereich) {
                string sSQLDruck = "";
                // An Auszug print always queries ascending; other prints follow the
                // UmsDruckAbsteigend option.
                if (opt.Darstellung == DruckDarstellung.Auszug)
                    sSQLDruck = GetRS(mKontoID, opt.Zeitraum, false, true);
                else
                    sSQLDruck = GetRS(mKontoID, opt.Zeitraum, MibelixOption.Serializer.CurUser.Option.Flag.UmsDruckAbsteigend, true);
                using (RecordSet rs = new RecordSet(sSQLDruck, mDB)) {
                    if (mbBasis)
                        FillBasisUmsForDruck("Umsätze", rs);
                    else
                        FillForDruck("Umsätze", rs);
                    // Nothing to print; the print fill has already told the user when the query
                    // was empty.
                    if (_druckumsaetze.Count == 0) return;
                    if (opt.Einzeilig)
                        MibelixDruck.DruckUms(mGrid, _druckumsaetze, null, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, sSumme, false);
                }
            }
            else {
                // Collects the selected rows in grid order. mGrid.Items is read by index up to the
                // count of _umsaetze, which relies on the grid and the list having the same
                // length.
                if (!opt.Einzeilig && opt.Bereich == DruckBereich.Markierung) {
                    _druckumsaetze = new Umsaetze();
                    int ub = _umsaetze.Count;
                    MibelixUmsatz cxm = new MibelixUmsatz();
                    for (int i = 0; i < ub; i++) {
                        cxm = mGrid.Items[i] as MibelixUmsatz;
                        if (!cxm.IsSelected) continue;
                        _druckumsaetze.Add(cxm);
                    }
                    if (opt.Darstellung == DruckDarstellung.Auszug) {
                   
                        // Auszug orders by BuchungsID, so the booking sequence is printed instead
                        // of the grid's current sort order.
                        List<MibelixUmsatz> UmsOrdered = _druckumsaetze.OrderBy(si => si.BuchungsID).ToList();
                        _druckumsaetze = new Umsaetze();
                        foreach (MibelixUmsatz ums in UmsOrdered) {
                            _druckumsaetze.Add(ums);
                        }
                    }
                }
                else {
                    if (opt.Darstellung == DruckDarstellung.Auszug) {
                        List<MibelixUmsatz> UmsOrdered = _umsaetze.OrderBy(si => si.BuchungsID).ToList();
                        _druckumsaetze = new Umsaetze();
                        foreach (MibelixUmsatz ums in UmsOrdered) {
                            _druckumsaetze.Add(ums);
                        }
                    } else { 
                        // No-data placeholder: nothing to print.
                        if (aGrid.RowHeight == 0d) return;
                        MibelixDruck.DruckUms(mGrid, _umsaetze, mTable, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, sSumme, UmsAbsteigendSort);
                    }
                }
            }
        }

        public bool Archiv {
            get { return mbArchiv; }
            set { mbArchiv = value; }
        }

        public clsFarben Farben {
            get { return Global.gFarben; }
            set { Global.gFarben = value; }
        }

        /// <summary>
        /// Sum of the non-negative amounts of the current list, kept in Global by the fills and
        /// filters.
        /// </summary>
        public double Einnahmen {
            get { return Global.gEinnahmen; }
        }
        /// <summary>
        /// gAusgaben accumulates negative amounts, so this returns its absolute value; -30 and -20
        /// give 50.
        /// </summary>
        public double Ausgaben {
            get { return Math.Abs(Global.gAusgaben); }
        }

        /// <summary>
        /// Set from SaldoNach of the first record when sorted descending, or of each record in turn
        /// when ascending, so it ends as the balance of the latest booking.
        /// </summary>
        public double EndSaldo {
            get { return Global.gEndSaldo; }
        }

        public int Rows {
            get { return _umsaetze.Count; }
        }

        public string Suche {
            get { return mSuche.Text; }
            // Starts a new quick search for the current account and period with the text
            // upper-cased, because SearchInUms upper-cases the field values before comparing. When
            // the list holds only the no-data placeholder, nothing is filtered. An empty text
            // makes FilterUms reload the period from the database.
            set {
                mSuche = new MibelixUmsSuche();
                mSuche.Text = value.ToString().ToUpper();
                mSuche.Bereich = mBereich.Bereich;
                mSuche.BereichNummer = mBereich.BereichNumber;
                mSuche.Konto = mKontoID;
                mSuche.Betrag = 0;
                mSuche.Von = mBereich.DatumVonAsDate;
                mSuche.Bis = mBereich.DatumBisAsDate;
                ResetImage();
                if (_umsaetze.Count == 1) {
                    MibelixUmsatz ums = _umsaetze[0];
                    if (ums.IsEmpty) return; // aktuell kein Filter
                }

                FilterUms();
            }
        }

        public string SuchHeader { get { return mSuchHeader; } }

        public int BereichNummer {
            get { return mSuche.BereichNummer; }
        }

        public string BereichAsString {
            // Search period as two dd.MM.yyyy dates joined by ' - '.
            get { return mSuche.Von.ToString("dd.MM.yyyy") + " - " + mSuche.Bis.ToString("dd.MM.yyyy"); }
        }

        /// <summary>
        /// Opens the filter dialog and applies its result. If the dialog keeps the loaded account
        /// and period, the loaded bookings are filtered in memory through FilterInUms; otherwise
        /// GetRSSuche queries the database and refills both lists itself. On success the first
        /// result is selected and the host is asked to refresh the sums. Returns false when the
        /// dialog is cancelled or nothing matches.
        /// </summary>
        public bool Filter(ref string Text) {
            mSuche.Text = Text;
            frmUmsFilter frm = new frmUmsFilter(mKontoliste, mSuche);
            frm.ShowDialog();
            if ((bool)frm.DialogResult) {
                ResetImage();
                Text = mSuche.Text;
                mSuche = frm.UmsSuche;
                mSuchHeader = frm.SuchHeader;
                // Same account and period as loaded: _umsaetzeKomplett already holds every
                // candidate, so no query is needed.
                if (mSuche.Von == mBereich.DatumVonAsDate && mSuche.Bis == mBereich.DatumBisAsDate && mSuche.Konto == mKontoID) {
                    bool progress = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, mKontoID);
                    _umsaetze.Clear();
                    mbSuche = true;
                    Global.gEinnahmen = 0d;
                    Global.gAusgaben = 0d;
                    Mouse.OverrideCursor = Cursors.Wait;
                    // FilterInUms numbers the accepted rows through this counter, giving 0, 1, 2
                    // and so on in result order.
                    int nextID = 0;
                    for (int i = 0; i < _umsaetzeKomplett.Count; i++) {
                        MibelixUmsatz ums = _umsaetzeKomplett[i];
                        FilterInUms(ums, progress, ref nextID);
                    }
                    Mouse.OverrideCursor = null;
                    if (_umsaetze.Count == 0) {
                        MessageBox.Show("Die Suche ergab kein Ergebnis", "Suche");
                        return false;
                    }
                    aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                }
                else {
                    // Different period or account: GetRSSuche rebuilds _umsaetze and
                    // _umsaetzeKomplett and returns the record set only so its count can be
                    // checked.
                    RecordSet rs = GetRSSuche(true);
                    if (rs.RecordCount == 0) {
                        MessageBox.Show("Die Suche ergab kein Ergebnis");
                        return false;
                    }

                    mGrid.RowHeight = SetRowHeight();
                    mGrid.MinRowHeight = mGrid.RowHeight;
                    // Moves the period selector to the searched range without raising its events.
                    mBereich.BereichNumberNoEvents = mSuche.BereichNummer;
                    Mouse.OverrideCursor = Cursors.Wait;
                    aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                }

                // Also covers the database branch, where records may exist but none passes
                // CheckSearchCriteria.
                if (_umsaetze.Count == 0) {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Die Suche ergab kein Ergebnis", "Suche");
                    return false;
                }
                aGrid.SelectedItem = _umsaetze[0];
                _umsaetze[0].IsSelected = true;
                mRow = 0;

                if (RefreshSums != null) {
                    RefreshSums();
                }

                Mouse.OverrideCursor = null;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Flips the read state of the selected booking. IsRead 1 leads to MarkAsRead(true), which
        /// writes 0; IsRead 0 leads to MarkAsRead(false), which writes 1. Bookings with IsRead 2
        /// are left alone.
        /// </summary>
        public void ToggleRead() {
            MibelixUmsatz ums = mGrid.SelectedItem as MibelixUmsatz;
            if (ums.IsRead == 2) return;
            bool isRead = ums.IsRead > 0 ? true : false;
            MarkAsRead(isRead);
        }

        public void SetRead(bool isRead) {
            MarkAsRead(isRead);
        }

        public void UpdateUmsatz(bool RefillGrid) {
            // With RefillGrid the whole account is reloaded through the public Fill, and the
            // booking that was selected before is selected again by its ID.
            if (RefillGrid) {
                MibelixUmsatz ums = mGrid.SelectedItem as MibelixUmsatz;
                Fill(mKontoID, mBereich, mDB, mbBasis, Global.gKat);
                SelectUmsatz(ums);
            }
            else {
                MibelixUmsatz ums = mGrid.SelectedItem as MibelixUmsatz;
                RecordSet rs = new RecordSet("Select * from Umsaetze where ID = " + ums.ID.ToString(), mDB);
                bool progress = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));

            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Runs once, from the constructor. It binds _umsaetze to the XAML resource the grid shows
        /// and registers class handlers on MibelixUmsDetails with handledEventsToo set, so mouse
        /// presses inside row details set mDetailsclicked even when the details control handles
        /// them. It also reads the display options and hides the cost-centre row when that function
        /// is not allowed.
        /// </summary>
        private void Init( ) {
            InitializeComponent();
            mGridTyp = eGridTyp.UmsGrid_Detail;
            mGrid = aGrid;
         
            Global.gModus = eModus.Umsatz;
            mModus = Global.gModus;
            _umsaetze = (Umsaetze)FindResource("umsaetze");
            EventManager.RegisterClassHandler(typeof(Mibelix.Banco.Controls.MibelixUmsDetails),
                    UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(DetailsMouseKlick), true);
            EventManager.RegisterClassHandler(typeof(Mibelix.Banco.Controls.MibelixUmsDetails),
                    Mibelix.Banco.Controls.MibelixUmsDetails.PreviewMouseDoubleClickEvent, new MouseButtonEventHandler(DetailsMouseKlick), true);

            Serialiser = MibelixOption.Serializer;
            mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;
            mbMehrzeilig = Serialiser.CurUser.Option.Flag.UmsMehrzeilig;
            mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
            mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;

            AddExpandableSum();
            grd.Children.Add(Exop_Sum);
            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();
            bool hasKostenstelle = Mibelix.Banco.Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Kostenstelle);
            rdc = grdBorder.RowDefinitions;
            if (!hasKostenstelle) {
                // Row 2 of grdBorder is the cost-centre row; a height of zero takes it out of the
                // layout.
                rdc.ElementAt(2).Height = new GridLength(0);
                grdKostenstelle.Visibility = hasKostenstelle ? Visibility.Visible : Visibility.Collapsed;
            }
            // The TT style is used when tooltips are switched on. TryFindResource returns null for
            // a missing key, which leaves the grid with no cell style set here.
            Style st = Serialiser.CurUser.Option.Flag.UmsTooltip ? TryFindResource("DataGridUmsCellStyleTT") as Style : TryFindResource("DataGridUmsCellStyle") as Style;
            aGrid.CellStyle = st;
            // The active and the inactive selection brushes both use the custom colour, so
            // selected rows look the same when the grid loses focus.
            Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
        }
        /// <summary>
        /// One-shot handler, hooked before each fill or filter. It acts once the row containers
        /// exist: it scrolls the selection into view, re-applies multi-line expansion, unhooks
        /// itself, and subscribes to the ActualWidth of every column so width changes are saved.
        /// </summary>
        private void ItemContainerChange(Object sender, EventArgs e) {
            if (aGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) {
                return;
            }

            try {
                aGrid.ScrollIntoView(aGrid.SelectedItem);
            } catch {
                ;
            }
            if (mbMehrzeilig) {
                // Setting mColExpanded to false first makes the header toggle below switch to
                // expanded, whatever state the previous list had.
                mColExpanded = false;
                ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
            }
            // Removing with a new delegate instance works because delegates for the same target
            // and method compare equal.
            aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);

            PropertyDescriptor pdesc =
                        DependencyPropertyDescriptor.FromProperty(
                        DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (DataGridColumn col in aGrid.Columns) {
                pdesc.AddValueChanged(col, ColumnWidthPropertyChanged);
            }
        }

        /// <summary>
        /// Saves the layout through the base class whenever a column's actual width changes.
        /// </summary>
        private void ColumnWidthPropertyChanged(object sender, EventArgs e) {
            Save();
        }

        /// <summary>
        /// Creates the 30×30 layout-options button anchored top right. Its panel may grow to the
        /// grid height minus 30, the same reserve aGrid_SizeChanged applies. OK on the panel is
        /// handled by OnUmsOKClick.
        /// </summary>
        public void AddExpandableOptionUms() {

            Exop_Ums = new ExpandableOptions_Ums(lColumns, Global.grdCustom, aGrid.ActualHeight - 30d);

            Exop_Ums.Margin = new Thickness(0, 0, 0, 0);
            Exop_Ums.Height = 30;
            Exop_Ums.Width = 30;
            Exop_Ums.Cursor = Cursors.Hand;
            Exop_Ums.HorizontalAlignment = HorizontalAlignment.Right;
            Exop_Ums.VerticalAlignment = VerticalAlignment.Top;
            Exop_Ums.BtnOkClicked += new EventHandler(OnUmsOKClick);
        }

        /// <summary>
        /// Takes a snapshot of six display flags before the options panel opens, in the order
        /// OnUmsOKClick reads them back by index, then shows the panel together with the
        /// mbPayPalKonto state.
        /// </summary>
        public override void ZeigeOptions() {
            bOptions = new List<bool>();
            bOptions.Add(MibelixOption.Serializer.CurUser.Option.Flag.UmsMehrzeilig);
            bOptions.Add(MibelixOption.Serializer.CurUser.Option.Flag.UmsShowMT942);
            bOptions.Add(MibelixOption.Serializer.CurUser.Option.Flag.UmsRegelAssAuto);
            bOptions.Add(MibelixOption.Serializer.CurUser.Option.Flag.UmsTooltip);
            bOptions.Add(MibelixOption.Serializer.CurUser.Option.Flag.UmsVwzKurz);
            bOptions.Add(MibelixOption.Serializer.CurUser.Option.Flag.UmsNameKurz);

            ZeigeOptionsUms(false,mbPayPalKonto);
        }

        /// <summary>
        /// Applies the options panel. New columns are stored in the user's grid table and shown. A
        /// change of the short Name or VWZ option refills from mRS, because GetUms does the
        /// shortening while it builds the items; mbSuche is set during that fill so ResetValues
        /// keeps mRS. A change of the multi-line option toggles row expansion through the first
        /// header.
        /// </summary>
        private void OnUmsOKClick(object sender, EventArgs e) {
            if (Exop_Ums.OK) {
                lColumns = Exop_Ums.Spalten;
                mGridTable.Columns = lColumns;
                Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                ShowUmsColumns();
            }
            if (MibelixOption.Serializer.CurUser.Option.Flag.UmsNameKurz != bOptions[5] || MibelixOption.Serializer.CurUser.Option.Flag.UmsVwzKurz != bOptions[4]) {
                mbSuche = true;
                mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
                mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;
                Fill(mKey, mRS);
                mbSuche = false;
            }
            if (MibelixOption.Serializer.CurUser.Option.Flag.UmsMehrzeilig != bOptions[0]) {
                ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
            }
            aGrid.CellStyle = Serialiser.CurUser.Option.Flag.UmsTooltip ? TryFindResource("DataGridUmsCellStyleTT") as Style : TryFindResource("DataGridUmsCellStyle") as Style;
        }

       /// <summary>
       /// Loads the cost centres into cboKostenstelle and Global.gKostenstelle once, until
       /// mKostenstelleFilled is reset. The first entry has ID 0 and reads '(keine)', or '(keine
       /// Kostenstellen vorhanden)' when the table is empty, in which case the combo is disabled.
       /// Afterwards the selection follows mKostenstelle, where 0 picks that first entry.
       /// </summary>
       public void FillKostenstellen() {
            if (!Mibelix.Banco.Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Kostenstelle)) {
                cboKostenstelle.Visibility = Visibility.Collapsed;
                return;
            }
            if (mKostenstelleFilled) return;
            try {
                Global.gKostenstelle = new List<MibelixKostenstelle>();
                using (Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("Select * from Kostenstellen", mDB)) {
                    cboKostenstelle.Items.Clear();
                    MibelixKostenstelle ks = new MibelixKostenstelle();
                    ks.ID = 0;
                    if (rs.RecordCount == 0)
                        ks.Name = "(keine Kostenstellen vorhanden)";
                    else
                        ks.Name = "(keine)";
                    cboKostenstelle.Items.Add(ks);
                    rs.MoveFirst();
                    while (!rs.EOF) {
                        mHasKostenstelle = true;
                        ks = new MibelixKostenstelle();
                        ks.ID = rs.GetLong("ID");
                        ks.Nr = rs.GetLong("Nr");
                        ks.Name = rs.GetValue("Name");
                        ks.Parent = rs.GetLong("Parent");
                        ks.Flag = rs.GetLong("Flags");
                        ks.Einnahmen = rs.GetBool("Einnahmen");
                        cboKostenstelle.Items.Add(ks);

                        Global.gKostenstelle.Add(ks);
                        rs.MoveNext();
                    }
                    cboKostenstelle.IsEnabled = rs.RecordCount > 0;
                    if (mKostenstelle == 0)
                        cboKostenstelle.SelectedIndex = 0;
                    else
                        SelectKostenstelle();
                    mKostenstelleFilled = true;
                }
            }
            catch (Exception ex) {
                MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + ex.Message, "Kostenstelle laden");
            }
        }
      
        /// <summary>
        /// Clears the loaded flag so the next FillKostenstellen reloads the list, then passes the
        /// 'kostenstelle' key to the host with an empty ID list.
        /// </summary>
        private void btnKostenstelle_Click(object sender, RoutedEventArgs e) {
            mKostenstelleFilled = false;
            if (PopupClicked != null) {
                PopupClicked("kostenstelle", new List<int>());
            }

        }

        /// <summary>
        /// Doubles each single quote for use inside an SQL string literal, so it's becomes it''s;
        /// null stays null.
        /// </summary>
        private static string SqlQuote(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

       /// <summary>
       /// Builds the main query for one account. Dates are compared in the form ConvDate2Hbci
       /// produces, the 'offene' range drops the date condition, and rows are always ordered by
       /// buchungsid. With bDruck the direction comes from the UmsAbsteigend argument, otherwise
       /// from mbColSortAsc. For KontoID 7, ascending, the text ends with kontoid = '7' AND
       /// [Buchungsdatum] &gt;= '…' AND [Buchungsdatum] &lt;= '…' order by buchungsid ASC.
       /// </summary>
       private string GetRS(int KontoID, MibelixBereich bereich, bool UmsAbsteigend = false, bool bDruck = false) {
            string von = MibelixProcs.ConvDate2Hbci(bereich.DatumVonAsDate);
            string bis = MibelixProcs.ConvDate2Hbci(bereich.DatumBisAsDate);
            StringBuilder strSQL = new StringBuilder("Select  * from Umsätze where kontoid = '");
            try {
                strSQL.Append(KontoID.ToString() + "'");
                if (bereich.BereichAsEnum != MibelixBereich.eBereich.offene) {
                    strSQL.Append(" AND " + "[Buchungsdatum] >= '" + von + "' AND " + "[Buchungsdatum] <= '" + bis + "'");
                }
                strSQL.Append(" order by buchungsid");
                if (bDruck) {
                    if (UmsAbsteigend)
                        strSQL.Append(" DESC");
                    else
                        strSQL.Append(" ASC");
                }
                else {
                    if (mbColSortAsc)
                        strSQL.Append(" ASC");
                    else
                        strSQL.Append(" DESC");
                }
            }
            catch {
            }
            return strSQL.ToString();
        }

        /// <summary>
        /// Builds a text search over the given period that joins each booking with its UmsZusatz
        /// rows by BuchungsID. The quoted text is matched with LIKE in five columns, and a category
        /// matches when its name, or the name of a descendant, contains the text. Returns null when
        /// building or opening the query fails.
        /// </summary>
        private RecordSet GetRSTextSuche(MibelixBereich bereich) {
            RecordSet rs = new RecordSet();
            string von = MibelixProcs.ConvDate2Hbci(bereich.DatumVonAsDate);
            string bis = MibelixProcs.ConvDate2Hbci(bereich.DatumBisAsDate);
            string sKatIDs = " Kategorie in (";
            try {
                string suchText = SqlQuote(mSuche.Text);
                string strSQL = "Select  * from Umsätze, UmsZusatz where Umsätze.BuchungsID = UmsZusatz.BuchungsID and ";
                strSQL = strSQL + "KontoID = " + mKontoID.ToString();
                strSQL = strSQL + " and " + "[Buchungsdatum] >= '" + von + "' AND "
                   + "[Buchungsdatum] <= '" + bis + "' ";
                strSQL = strSQL + " and (Buchungstext  like '%" + suchText + "%' or ";
                strSQL = strSQL + " VWZ  like '%" + suchText + "%' or ";
                strSQL = strSQL + " Notiz  like '%" + suchText + "%' or ";
                strSQL = strSQL + " Name  like '%" + suchText + "%' or ";
                strSQL = strSQL + " Betrag  like '%" + suchText + "%' ";
                foreach (KategorieDaten kat in Global.gKat.Items) {
                    // Category names are upper-cased but the search text is not, so a name can
                    // only match when mSuche.Text is already upper case.
                    if (kat.Name.ToUpper().IndexOf(mSuche.Text) > -1) {
                        sKatIDs = sKatIDs + kat.ID.ToString() + ",";
                    }
                    if (kat.Childs.Count > 0) {
                        SearchTextInChildren(kat, ref sKatIDs);
                    }
                }
                // ' Kategorie in (' is 15 characters long, so a longer string means at least one
                // ID was appended. The trailing comma is then replaced by the closing parenthesis,
                // so ' Kategorie in (3,8,' becomes ' Kategorie in (3,8)'.
                if (sKatIDs.Length > 15) {
                    strSQL += " or ";
                    sKatIDs = sKatIDs.Substring(0, sKatIDs.Length - 1) + ")";
                    strSQL += sKatIDs;
                }
                // Closes the parenthesis opened before the Buchungstext condition, so all the OR
                // terms stay inside the AND with account and date.
                strSQL += ") ";
                strSQL += " order by buchungsid";
                if (MibelixOption.Flag.UmsDruckAbsteigend)
                    strSQL += " DESC";

                rs = new RecordSet(strSQL, mDB);
                //damit eine Exception ausgelöst wird
                try {
                    bool b = rs.BOF;
                }
                catch {

                }
            }
            catch {
                rs = null;
            }
            return rs;
        }

        /// <summary>
        /// Runs a filter-dialog search in the database. SQL narrows the records by account, period,
        /// mark, tax, uncategorised and unread conditions; CheckSearchCriteria then checks each
        /// record in code for text, amount sign and category. Accepted bookings go into both lists,
        /// which are emptied first. For a split booking that fails, each type-1 UmsZusatz part is
        /// checked on its own and added as a separate row with the parent's ID. Exceptions are
        /// swallowed.
        /// </summary>
        private RecordSet GetRSSuche(bool bProgress = true) {
            RecordSet rs = new RecordSet();
            string von = MibelixProcs.ConvDate2Hbci(mSuche.Von);
            string bis = MibelixProcs.ConvDate2Hbci(mSuche.Bis);
            _umsaetze.Clear();
            _umsaetzeKomplett = new List<MibelixUmsatz>();
            try {
                List<string> strSQLands = new List<string>();
                if (mSuche.Konto > 0)
                    strSQLands.Add("KontoID = " + mSuche.Konto.ToString());
                        // The date condition is left out only when the dialog chose the whole
                        // range ('alle' with optBereich 0).
                        if (mSuche.optBereich == 0 && mSuche.Bereich == "alle") { }
                        else
                            strSQLands.Add("[Buchungsdatum] >= '" + von + "' AND " + "[Buchungsdatum] <= '" + bis + "' ");
                // A Flag above 0 selects that one mark; a negative value selects unmarked
                // bookings.
                if (mSuche.Flag > 0)
                    strSQLands.Add("Flags = " + mSuche.Flag.ToString());
                else if (mSuche.Flag < 0)
                    strSQLands.Add("Flags = 0");
                switch (mSuche.Steuer) {
                    case 1:
                        strSQLands.Add("Steuer = 0 ");
                        break;
                    case 2:
                        strSQLands.Add("Steuer <> 0 ");
                        break;
                }
                // Kategorie 0 means uncategorised, and both 0 and -1 count as such, as in
                // FilterInUms.
                if (mSuche.Kategorie == 0)
                    strSQLands.Add("(Kategorie = -1 or Kategorie = 0)  ");
                if (mSuche.NurUngelesen)
                    strSQLands.Add("LeseStatus = 1");
                string strSQL;

                strSQL = "Select  * from Umsätze where ";
                foreach (string strand in strSQLands) {
                    strSQL = strSQL + strand + " AND ";
                }
                // Cuts the final 'AND ' (four characters) off the joined conditions; the space
                // before it stays. For the conditions KontoID = 7 and LeseStatus = 1, the text
                // ends 'KontoID = 7 AND LeseStatus = 1 '.
                strSQL = strSQL.Substring(0, strSQL.Length - 4);

                strSQL += " order by buchungsid";
                rs = new RecordSet(strSQL, mDB);

                MibelixProgress progress = null;
                // Progress step: above 1000 records the dialog updates every 100th record, from
                // 101 to 1000 every 10th, and at 100 or fewer there is no dialog. For 250 records
                // it updates at 10, 20 and so on; at 120 it shows 120*100/250 = 48 percent
                // (integer division).
                int ir = 1,
                    j = 0,
                    iMax = rs.RecordCount;
                rs.MoveFirst();
                if (bProgress) {
                    if (iMax > 100) {
                        if (iMax > 1000)
                            ir = 100;
                        else if (iMax > 100)
                            ir = 10;
                        progress = new MibelixProgress();
                        progress.Show("Suche", "Suche von " + iMax.ToString() + " Umsätzen", false);
                    }
                }
                if (!rs.EOF) {
                    // Hooks the one-shot scroll handler and resets the sums only when there is
                    // something to show.
                    aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                    Global.gAusgaben = 0d;
                    Global.gEinnahmen = 0d;
                }
                bool progressZus = true;
                UmsCount = 0;
                while (!rs.EOF) {
                    j++;
                    // The Saldo right is checked per record, because a search without an account
                    // restriction can span several accounts.
                    progressZus = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                    if (!CheckSearchCriteria(rs)) {
                        // EditStatus bit 2 marks a split booking, as GetUms also reads it.
                        if ((rs.GetLong("EditStatus") & 2) == 2) {
                            using (RecordSet rsZ = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + SqlQuote(rs.GetValue("BuchungsID")) + "' AND Typ = 1 AND KontoID = " + rs.GetLong("KontoID").ToString(), mDB)) {
                                rsZ.MoveFirst();
                                while (!rsZ.EOF) {
                                    if (CheckSearchCriteria(rsZ, true)) {
                                        // The parent's ID is passed for the part row; the part's
                                        // amount is added to the sums on its own.
                                        _umsaetze.Add(GetFilterUms(rsZ, progressZus, true, true,rs.GetLong("ID")));
                                        _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                                    }
                                    rsZ.MoveNext();
                                }
                            }
                        }
                    }
                    else {
                        _umsaetze.Add(GetFilterUms(rs, progressZus, true));
                        _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                    }
                    if (progress != null) {
                        if (j % ir == 0) {
                            progress.Show("Suche", "Suche in " + j.ToString() + " von " + iMax.ToString() + " Umsätzen", false);
                            progress.Progress = (double)((j * 100) / iMax);
                        }
                    }
                    rs.MoveNext();
                }
                if (progress != null)
                    progress.Close();
            }
            catch {
            }
            return rs;
        }

        /// <summary>
        /// Tests one record against the criteria checked in code. It returns true when every set
        /// criterion holds, or when none is set; iCrit counts the criteria checked so far and
        /// CritOk holds the latest result. Only the field side is upper-cased, so mSuche.Text is
        /// expected in upper case. With bZus the record is an UmsZusatz part, and Buchungstext is
        /// not consulted.
        /// </summary>
        private bool CheckSearchCriteria(RecordSet rs, bool bZus = false) {
            bool CritOk = false;
            int iCrit = 0;
            if (!String.IsNullOrEmpty(mSuche.Text)) {
                iCrit++;
                switch (mSuche.Felder) {
                    case 0: //Buchungstext, Verwendungszweck, Notiz, Name, Betrag
                        if (!bZus) {
                            if (rs.GetValue("Buchungstext").ToUpper().Contains(mSuche.Text))
                                CritOk = true;
                        }
                        if (rs.GetValue("VWZ").ToUpper().Contains(mSuche.Text) 
                                || rs.GetValue("Notiz").ToUpper().Contains(mSuche.Text) 
                                    || rs.GetValue("Name").ToUpper().Contains(mSuche.Text)
                                        || rs.GetValue("Betrag").ToUpper().Contains(mSuche.Text) ) {
                            CritOk = true;
                        }
                        else {
                            if (Global.gKat.ItemById(rs.GetLong("Kategorie")) != null)
                             if (Global.gKat.ItemById(rs.GetLong("Kategorie")).Name.ToUpper().Contains(mSuche.Text))
                                    CritOk = true;
                            if ((rs.GetLong("EditStatus") & 2) == 2) {
                                // For a split booking, a text contained in '(SPLITBUCHUNG)', such
                                // as 'SPLIT', accepts the record at once and bypasses the amount
                                // and category checks.
                                if ("(SPLITBUCHUNG)".Contains(mSuche.Text))
                                    return true;//immer anzeigen
                            }
                        }
                        break;
                    case 1: //name
                        if (rs.GetValue("Name").ToUpper().Contains(mSuche.Text))
                            CritOk = true;
                        break;
                    case 2: //Verwendungszweck
                        if (rs.GetValue("VWZ").ToUpper().Contains(mSuche.Text))
                            CritOk = true;
                        break;
                    case 3: //Betrag
                        if (rs.GetValue("Betrag").ToUpper().Contains(mSuche.Text))
                            CritOk = true;
                        break;
                    case 4: //Originaltext
                        if (!bZus) {
                            if (rs.GetValue("Buchungstext").ToUpper().Contains(mSuche.Text))
                                CritOk = true;
                        }
                        break;
                    case 5: //Notiz
                        if (rs.GetValue("Notiz").ToUpper().Contains(mSuche.Text))
                            CritOk = true;
                        break;
                    case 6: // Kategorie Name
                        if (Global.gKat.ItemById(rs.GetLong("Kategorie")) != null)
                            if (Global.gKat.ItemById(rs.GetLong("Kategorie")).Name.ToUpper().Contains(mSuche.Text))
                                CritOk = true;
                        
                        break;
                }
            }
            // Amount sign: a failed text criterion ends the test here. Otherwise CritOk is
            // replaced by the sign test, where 1 accepts amounts below 0 and 2 accepts 0 and
            // above; any other value leaves the text result in place.
            if (mSuche.Betrag != 0) {
                if (iCrit == 1 && !CritOk) return false;
                iCrit++;
                double val = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                switch (mSuche.Betrag) {
                    case 1:
                        CritOk = val < 0d;//Soll
                        break;
                    case 2:
                        CritOk = val >= 0d;//Haben
                        break;
                }
            }
             // The category is compared only if nothing was checked yet or everything so far
             // passed; otherwise CritOk stays false. Example: text 'MIETE' fails, no amount
             // filter, Kategorie 5: iCrit becomes 2 with CritOk false, so the record is rejected.
             if (mSuche.Kategorie > 0) {
                if (iCrit == 0 || (iCrit > 0 & CritOk)) {
                    CritOk = rs.GetLong("Kategorie") == mSuche.Kategorie;
                }
                iCrit++;
            }
            // With no criteria at all, every record the SQL returned is accepted.
            return iCrit == 0 ? true : CritOk;
        }

        /// <summary>
        /// Appends, each followed by a comma, the ID of every descendant category whose upper-cased
        /// name contains mSuche.Text, recursing through all levels. GetRSTextSuche uses only the
        /// IDs collected in sKatIDs, not the return value.
        /// </summary>
        private bool SearchTextInChildren(KategorieDaten kat, ref string sKatIDs) {
            bool bFound = false;
            foreach (KategorieDaten childkat in kat.Childs) {
                if (childkat.Name.ToUpper().IndexOf(mSuche.Text) > -1) {
                    sKatIDs = sKatIDs + childkat.ID.ToString() + ",";
                    bFound = true;
                }
                if (childkat.Childs.Count > 0) {
                    bFound = SearchTextInChildren(childkat, ref sKatIDs);
                }
            }
            return bFound;
        }

        /// <summary>
        /// Builds an extra SQL condition on AndSuche from a template. XXX becomes the LIKE or NOT
        /// LIKE pattern, YYY the operator joining the condition to the query, and ZZZ the joiner
        /// between fields. Example: Felder 1 and notText 2 with AndSuche 'abc' give ' AND Name  not
        /// like '%abc%'  '. Felder values without a template, such as 6, give an empty string.
        /// </summary>
        private string GetNotText() {
            if (mSuche.notText == 0)
                return "";
            else {
                string strSQLand = "";
                string names = "";
                string operand = "";
                string orAnd = "";
                switch (mSuche.Felder) { //Buchungstext, name, Verwendungszweck, Notiz, Betrag
                    case 0:
                        strSQLand = " YYY (Buchungstext XXX ZZZ VWZ XXX ZZZ Notiz XXX ZZZ Name XXX ZZZ Betrag XXX)  ";
                        break;
                    case 1: //name
                        strSQLand = " YYY Name XXX  ";
                        break;
                    case 2: //Verwendungszweck
                        strSQLand = "YYY VWZ XXX  ";
                        break;
                    case 3: //Betrag
                        strSQLand = " YYY Betrag XXX ";
                        break;
                    case 4: //Originaltext
                        strSQLand = " YYY Buchungstext XXX ";
                        break;
                    case 5: //Notiz
                        strSQLand = " YYY Notiz XXX ";
                        break;
                }
                // notText 1 to 4 combine match or non-match with AND or OR. For non-match the
                // fields are joined with AND, so no field may contain the text; for match they are
                // joined with OR, so one field is enough.
                switch (mSuche.notText) {
                    case 0:
                        return "";
                    case 1:
                        names = " like '%" + SqlQuote(mSuche.AndSuche) + "%'";
                        operand = "AND";
                        orAnd = "OR";
                        break;
                    case 2:
                        names = " not like '%" + SqlQuote(mSuche.AndSuche) + "%'";
                        operand = "AND";
                        orAnd = "AND";
                        break;
                    case 3:
                        names = " like '%" + SqlQuote(mSuche.AndSuche) + "%'";
                        operand = "OR";
                        orAnd = "OR";
                        break;
                    case 4:
                        names = " not like '%" + SqlQuote(mSuche.AndSuche) + "%'";
                        operand = "OR";
                        orAnd = "AND";
                        break;
                }
                strSQLand = strSQLand.Replace("XXX", names);
                strSQLand = strSQLand.Replace("YYY", operand);
                strSQLand = strSQLand.Replace("ZZZ", orAnd);
                return strSQLand;
            }
        }

        /// <summary>
        /// Besides telling whether the account is an offline type, this loads the bank parameter
        /// data for the account's bank into Global.BPD, which ShowPopup consults for the
        /// direct-debit entries. Unknown IDs return false without loading anything.
        /// </summary>
        private bool IsOfflineKonto(int KontoID) {
            foreach (KontoDaten kontoDat in mKontoliste) {
                if (kontoDat.KontoID == KontoID) {
                    string nl = MibelixOption.GetSetting(MibelixOption.mibelixSettings.localhbci);
                    Global.BPD.Load(kontoDat.BLZ_Bank, kontoDat.HBCIVersion, nl, true, false);
                    return kontoDat.KontoTyp == mibelixKontoTyp.offLine || kontoDat.KontoTyp == mibelixKontoTyp.offlineBPD;
                }
            }
            return false;
        }

        /// <summary>
        /// Also refreshes mPayPalShort from the UmsPayPalShowAll option on every call, even for
        /// unknown accounts, so Fill sees the current setting before it builds the columns.
        /// </summary>
        private bool IsPayPalKonto(int KontoID) {
            mPayPalShort = !Serialiser.CurUser.Option.Flag.UmsPayPalShowAll;
            foreach (KontoDaten kontoDat in mKontoliste) {
                if (kontoDat.KontoID == KontoID) {
                    return kontoDat.KontoTyp == mibelixKontoTyp.paypal;
                }
            }
            return false;
        }

        /// <summary>
        /// True for the account types mari, offlineBPD and wertpapier; false for unknown IDs.
        /// </summary>
        private bool ShowNoUms(int KontoID) {
            foreach (KontoDaten kontoDat in mKontoliste) {
                if (kontoDat.KontoID == KontoID) {
                    return (kontoDat.KontoTyp == mibelixKontoTyp.mari || kontoDat.KontoTyp == mibelixKontoTyp.offlineBPD) ||
                            kontoDat.KontoTyp == mibelixKontoTyp.wertpapier;
                }
            }
            return false;
        }

        /// <summary>
        /// Entry point for showing an account. With automatic read marking on, the bookings shown
        /// so far are marked read before the switch. It stores account, period, database and
        /// categories, loads the cost centres, reads the saved column table to take the sort
        /// direction on the first fill, builds mSQLUms, determines the offline and mbPayPalKonto
        /// state, opens the account's split parts, and fills through the basis or the normal path.
        /// </summary>
        public void Fill(int KontoID, MibelixBereich Bereich, Connection db, bool basis, MibelixKategorien Kategorien) {
            if (_umsaetze.Count > 0 && !mbUmsReadManual)
                MarkAllAsRead();

            mDB = db;
            mKontoID = KontoID;
            mBereich = Bereich;
            Global.gKat = Kategorien;
            mSuche.Bereich = mBereich.Bereich;
            mSuche.BereichNummer = mBereich.BereichNumber;
            mSuche.Konto = KontoID;
            FillKostenstellen();
            aGrid.DataContext = SetColors();
            // mKey is set to 'Umsätze' only for LoadColumns and then restored, so the private Fill
            // still sees a changed key and rebuilds the columns. On the first call strKey is
            // empty, and the saved sort direction is adopted.
            string strKey = mKey;
            mKey = "Umsätze";
            GridTable gt = LoadColumns();
            if (String.IsNullOrEmpty(strKey)) mbColSortAsc = gt.SortDirection == SORT_ASC;
            mKey = strKey;
            mSQLUms = GetRS(KontoID, Bereich, false, false);
            mbOfflineKonto = IsOfflineKonto(KontoID);
            mbPayPalKonto = IsPayPalKonto(KontoID);
            SetGridLookAndFeel();
            spKat.Visibility = Visibility.Hidden;
            aGrid.ContextMenu = null;
            using (RecordSet rs = new RecordSet(mSQLUms, mDB)) {
                Mouse.OverrideCursor = Cursors.Wait;
                mbBasis = basis;
                // Must be open before the fill, because GetUms reads this account's split parts
                // from mRSZusatz.
                mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = " + KontoID.ToString() + " order by ID", mDB);
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                if (mbBasis)
                    FillBasisUms("Umsätze", rs);
                else
                    Fill("Umsätze", rs);
                aGrid.Focus();
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds the displayed list from rs for the normal view. Columns are rebuilt when the grid
        /// key changes or the mbPayPalKonto state requires it. GetUms turns each record into a
        /// MibelixUmsatz with sums and a row number, and it goes into both lists; an empty result
        /// shows one placeholder row with RowHeight 0. Finally the newest booking is selected and,
        /// without manual read marking, it and all other unread bookings are marked read.
        /// </summary>
        private void Fill(string sKey, RecordSet rs) {
            try {

                // Rebuilds the Ctrl+digit table from the current colours, so Ctrl+n uses the Ref
                // of the nth colour, matching the 'Strg+n' labels in AddColorItems.
                lMark = new List<int>();
                lMark.Add(0); //keine 
                if (MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.UmsFarbenZuweisung)) {
                    int k = 0;
                    for (k = 0; k < Global.gFarben.Typ(1).Count; k++) {
                        clsFarbe farbe = Global.gFarben.Typ(1).Farbe(k);
                        lMark.Add(farbe.Ref);
                    }
                }
                else {
                    lMark.Add(4); //Rot
                    lMark.Add(5); //Grün
                    lMark.Add(6); //Gelb
                }

                mbInit = true;
                mCancelLoad = false;
                bool progress = false;
                // With the same key, columns stay unless this or the previous account has
                // mbPayPalKonto set and either that state changed or short mode is on. For
                // example, switching from such an account to a normal one rebuilds them.
                bool normColumns = (mKey != sKey);
                if (!normColumns) {
                    if (mbPayPalKonto || mbPayPalKonto_old) {
                        normColumns = mbPayPalKonto != mbPayPalKonto_old || mPayPalShort;
                    }
                }
                mKey = sKey;
                if (normColumns) {
                    Global.UmsGT = LoadColumns();
                    if (Global.UmsGT != null) {
                        SetColumns(Global.UmsGT);
                    }
                    else
                        return;
                }
                else if (mbPayPalKonto != mbPayPalKonto_old) {
                    ColumnFlags cs = new ColumnFlags();
                    foreach (GridColumn col in lColumns) {
                        if (col.Name == "Gebühr") {
                            cs = new ColumnFlags(col.Flag);
                            break;
                        }
                    }
                    foreach (DataGridColumn dgc in aGrid.Columns) {
                        if (dgc.Header.ToString() == "Gebühr") {
                            if(mbPayPalKonto && !mPayPalShort)
                                dgc.Visibility = cs.Visible ? Visibility.Visible : System.Windows.Visibility.Hidden;
                            else
                                dgc.Visibility = Visibility.Hidden;
                        }
                    }
                }
                // Kept so the next fill can compare the mbPayPalKonto states.
                mbPayPalKonto_old = mbPayPalKonto;
                ResetValues(rs, normColumns);
                int i = 0;
                rs.MoveFirst();
                // Fetched by the same resource key that Init bound _umsaetze to. The loop reads
                // each new item back through _umsaetze, so both names must refer to the same list.
                Umsaetze umsList = (Umsaetze)FindResource("umsaetze");
                if (rs.EOF) {
                    MibelixUmsatz ums = new MibelixUmsatz();
                    ums.IsEmpty = true;
                    ums.IsNotEmpty = false;
                    ums.KeineDaten = mbShoNoUms ? Global.KEINE_DATEN_UMS_KONTO : Global.KEINE_DATEN_UMS;
                    ums.IsExpanded = true;
                    _umsaetze.Add(ums);
                    // RowHeight 0 marks the no-data state, which UmsList, Druck and
                    // RefreshKategorien test.
                    mGrid.RowHeight = 0d;
                    mGrid.MinRowHeight = 0d;
                    progress = true;
                }
                else {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = mGrid.MinRowHeight;
                    // The Saldo right is taken from the first record; GetUms checks it again for
                    // each booking.
                    bool saldoRight = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                    // When sorted descending, the first record is the latest and its SaldoNach is
                    // the end balance; when ascending, GetUms updates the end balance on every
                    // row.
                    if (!mbColSortAsc)
                        Global.gEndSaldo = MibelixProcs.BetragWert(rs.GetValue("SaldoNach"));
                    UmsCount = 0;
                    while (!rs.EOF) {
                        MibelixUmsatz ums = GetUms(rs, saldoRight, true, true);
                        // GetUms returns null for fee rows hidden in short mode; those are skipped
                        // and get no row number.
                        if (ums != null) {
                            umsList.Add(ums);
                            _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                            i++;
                        }
                        try {
                            rs.MoveNext();
                        }
                        catch { }
                        if (mCancelLoad) {
                            break;
                        }
                    }
                    if (umsList.Count > 0)
                        mKontoWaehrung = " " + umsList[0].Währung;
                }

                SetSortColumn();
                if (normColumns) {
                    // Stores the index of the Kategorie column, which ResetKategorie and
                    // ShowKategorie use.
                    for (int e = 0; e < aGrid.Columns.Count; e++) {
                        if (aGrid.Columns[e].Header.ToString() == "Kategorie") {
                            mKatCol = e;
                            break;
                        }
                    }
                }
               
              
                _umsaetze = umsList;
                // The selection is set with the selection handler muted, so no sums panel and no
                // Notiz write run for it.
                mDoUmsSelChanged = false;
                if (!progress && _umsaetze.Count > 0) {
                    // Ascending order puts the newest booking last, so that one is selected;
                    // descending order puts it first.
                    if (mbColSortAsc) {
                        aGrid.SelectedItem = _umsaetze[_umsaetze.Count - 1];
                        _umsaetze[_umsaetze.Count - 1].IsSelected = true;
                        mRow = _umsaetze.Count - 1;
                    }
                    else {
                        aGrid.SelectedItem = _umsaetze[0];
                        _umsaetze[0].IsSelected = true;
                        mRow = 0;
                    }
                    // With automatic read marking, the selected booking and every other loaded
                    // booking with IsRead 1 are written as read; a booking with IsRead 2 is not
                    // passed to MarkUmsAsRead here.
                    if (!mbUmsReadManual) {
                        if (_umsaetze[mRow].IsRead != 2)
                            MarkUmsAsRead(_umsaetze[mRow]);
                        MarkAllAsRead();
                        if (RefreshUnread != null) {
                            RefreshUnread();
                        }
                    }
                }
                mDoUmsSelChanged = true;
                mbLoaded = true;
            }
            catch (Exception ex) {
                MessageBox.Show(FEHLER + ex.Message, "MibelixUmsGrid_Detail:Fill");
            }
        }

        /// <summary>
        /// Builds _druckumsaetze from rs for printing without touching _umsaetze, with every item
        /// pre-selected. UmsCount restarts, so the print rows are numbered from 0. An empty result
        /// only shows a message and leaves an empty list.
        /// </summary>
        private void FillForDruck(string sKey, RecordSet rs) {
            try {

                _druckumsaetze = new Umsaetze();

                rs.MoveFirst();
                if (rs.EOF) {
                    MessageBox.Show("Es wurde keine Umsätze gefunden");
                    return;
                }
                bool progress = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                MibelixUmsatz umsatz = new MibelixUmsatz();
                UmsCount = 0;
                while (!rs.EOF) {
                    umsatz = GetUms(rs, progress, true);
                    if (umsatz != null) {
                        umsatz.IsSelected = true;
                        _druckumsaetze.Add(umsatz);
                    }
                    try {
                        rs.MoveNext();
                    }
                    catch { }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(FEHLER + ex.Message, "MibelixUmsGrid_Detail:FillForDruck");
            }
        }

        /// <summary>
        /// Fill variant for the basis view. Bookings dated more than 90 days before today become
        /// placeholder rows that show only their date and UMS_HIDE_TEXT; newer ones are built
        /// normally. A progress dialog with cancel is shown while loading, and cancel ends the loop
        /// after the current record. Unlike the normal fill, no row is selected and nothing is
        /// marked read here.
        /// </summary>
        private void FillBasisUms(string sKey, RecordSet rs) {
            try {
                mbInit = true;
                bool normColumns = (mKey != sKey);
                mKey = sKey;
                if (normColumns) {
                    GridTable gt = LoadColumns();
                    if (gt != null) {
                        SetColumns(gt);
                    }
                    else
                        return;
                }
              
                ResetValues(rs, normColumns);
                DateTime toDay = DateTime.Today;
                // The cut-off date is converted the same way as Buchungsdatum below, so both are
                // compared as integers. This works as long as that form orders numerically like
                // the dates.
                int iMese = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(toDay.AddDays(-90d)));
                MibelixProgress progress = new MibelixProgress();
                MibelixUmsatz ums = new MibelixUmsatz();
                rs.MoveFirst();
                if (rs.EOF) {
                    ums.IsEmpty = true;
                    ums.IsNotEmpty = false;
                    ums.KeineDaten = mbShoNoUms ? Global.KEINE_DATEN_UMS_KONTO : Global.KEINE_DATEN_UMS;
                    ums.IsExpanded = true;
                    _umsaetze.Add(ums);
                    mGrid.RowHeight = 0d;
                    mGrid.MinRowHeight = 0d;
                }
                else {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = mGrid.MinRowHeight;
                    progress.Show("Umsatz-Anzeige", " ", false);
                    progress.Cancel += new MibelixProgress.CancelEventHandler(CancelLoad);

                    bool progredor = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                    UmsCount = 0;
                    while (!rs.EOF) {
                          String strValue = rs.GetValue("Buchungsdatum");
                        int iDatum = MibelixProcs.StringToInt(strValue);
                        if (iDatum < iMese) {
                            ums = new MibelixUmsatz();
                            ums.IsMerged = true;
                            ums.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(strValue) + " : " + Global.UMS_HIDE_TEXT;

                            _umsaetze.Add(ums);
                            _umsaetzeKomplett.Add(ums);
                        }
                        else {
                            ums = GetUms(rs, progredor, true, true);
                            if (ums != null) {
                                _umsaetze.Add(ums);
                                _umsaetzeKomplett.Add(_umsaetze[_umsaetze.Count - 1]);
                            }
                        }
                        rs.MoveNext();
                        if (mCancelLoad) {
                            break;
                        }
                    }
                }
                progress.Close();
                SetSortColumn();
                // Looks up the Kategorie column in the DataTable built by SetColumns, not among
                // the grid columns.
                for (int i = 0; i < mTable.Columns.Count; i++) {
                    if (mTable.Columns[i].Caption == "Kategorie") {
                        mKatCol = i;
                        break;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(FEHLER + ex.Message, "MibelixUmsGrid_Detail:FillBasis");
            }
        }

        /// <summary>
        /// Print counterpart of FillBasisUms. The same 90-day cut-off turns older bookings into
        /// merged placeholder rows, and every row is pre-selected for printing.
        /// </summary>
        private void FillBasisUmsForDruck(string sKey, RecordSet rs) {
            try {

                DateTime toDay = DateTime.Today;
                int iMese = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(toDay.AddDays(-90d)));
                int iDatum = 0;
                _druckumsaetze = new Umsaetze();

                rs.MoveFirst();
                if (rs.EOF) {
                    MessageBox.Show("Es wurde keine Umsätze gefunden");
                    return;
                }
                bool progress = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, rs.GetLong("KontoID"));
                MibelixUmsatz ums = new MibelixUmsatz();
                UmsCount = 0;
                while (!rs.EOF) {
                    String strValue = rs.GetValue("Buchungsdatum");
                    iDatum = MibelixProcs.StringToInt(strValue);
                    if (iDatum < iMese) {
                        ums = new MibelixUmsatz();
                        ums.IsMerged = true;
                        ums.IsSelected = true;
                        ums.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(strValue) + " : " + Global.UMS_HIDE_TEXT;
                        _druckumsaetze.Add(ums);
                    }
                    else {
                        ums = GetUms(rs, progress, true);
                        if (ums != null) {
                            ums.IsSelected = true;
                            _druckumsaetze.Add(ums);
                        }
                    }
                    rs.MoveNext();
                }
            }
            catch (Exception ex) {
                MessageBox.Show(FEHLER + ex.Message, "MibelixUmsGrid_Detail:FillBasisForDruck");
            }
        }

        /// <summary>
        /// Prepares a refill. Outside search mode mRS is reopened on mSQLUms. Sums and end balance
        /// are zeroed, the category picker is initialised again, both lists are emptied, and the
        /// header image goes back to the plus sign.
        /// </summary>
        private void ResetValues(RecordSet rs, bool bInitKat) {
            mGesUms = rs.RecordCount;
            mTop = 0;
            mLeft = 0;
            if (!mbSuche) {
                if (mRS != null) mRS.Close();
                mRS = new RecordSet(mSQLUms, mDB);
            }
            Global.gEinnahmen = 0d;
            Global.gAusgaben = 0d;
            Global.gEndSaldo = 0;
            Global.gSumme = true;

            grdKat.Init(Global.gKat, eKategorieModus.Auswahl, false);
            grdKat.Width = 400;
            _umsaetze.Clear();
            _umsaetzeKomplett.Clear();
            ResetImage();
        }

        /// <summary>
        /// Sets the expand/collapse image in the column header back to the plus icon.
        /// </summary>
        private void ResetImage() {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = Global.uriPlus;
            bmp.EndInit();
            imgImageCol.Source = bmp;
        }

        /// <summary>
        /// Turns the current record into a MibelixUmsatz. In short mode, fee rows (Buchungstext
        /// 'Gebühr') yield null. The Saldo right is read again for the record's account and
        /// overrides bSaldo; without it the balance shows BETRAG_NO_SHOW. RowNumber takes the next
        /// UmsCount value. With bSums, negative amounts are added to gAusgaben and all others to
        /// gEinnahmen, and ascending order updates gEndSaldo.
        /// </summary>
        private MibelixUmsatz GetUms(RecordSet rs, bool bSaldo, bool bSums = false, bool bMarkRead = false) {
            MibelixUmsatz ums = new MibelixUmsatz();
            double val = 0d;
            string strSaldo = "";
            String[] name;
            String[] vwz = new string[0];
            if (mbPayPalKonto) {
                if (mPayPalShort) {
                    if (rs.GetValue("Buchungstext") == "Gebühr")
                        return null;
                }
            }
            ums.ID = rs.GetLong("ID");
            ums.UmbID = rs.GetLong("UmbID");
            ums.KontoID = rs.GetLong("KontoID");
            bSaldo = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, ums.KontoID);//Rechte neu abfragen
            ums.Datei = rs.GetValue("Datei");
            ums.Flags = rs.GetLong("Flags");
            ums.Steuer = (int)rs.GetLong("Steuer");
            ums.FlagToolTip = GetFlagToolTip(ums.Flags, ums.Datei);
            ums.EditStatus = rs.GetLong("EditStatus");
            // EditStatus bit 2 marks a split booking. Such rows hide the details area and show
            // '(Splitbuchung)' instead of a category; their parts are loaded below.
            ums.IsSplit = (ums.EditStatus & 2) == 2 ? true : false;
            ums.ShowDetails = ums.IsSplit ? false : true;
            ums.BuchungsID = rs.GetValue("BuchungsID");
            ums.Buchungsdatum = rs.GetValue("Buchungsdatum");
            ums.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
            ums.Kategorie = rs.GetLong("Kategorie");
            if (ums.IsSplit)
                ums.KatName = "(Splitbuchung)";
            else {
                ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
            }
            // Name and VWZ hold tab-separated parts. The short options keep only the first part,
            // so 'A<tab>B' shows 'A', and otherwise 'A B'. FullName always joins all parts.
            name = rs.GetValue("Name").Split(new char[] { '\t' });
            if (mbUmsNameKurz) {
                if (name != null) ums.Name = name[0];
            }
            else ums.Name = String.Join(" ", name);

            ums.FullName = rs.GetValue("Name").Replace('\t', ' ');

            vwz = rs.GetValue("VWZ").Split(new char[] { '\t' });
            if (mbUmsVWZKurz) {
                ums.Verwendungszweck = vwz[0];
            }
            else
                ums.Verwendungszweck = String.Join(" ", vwz);
            // The VWZ tooltip puts each tab-separated part on its own line.
            ums.VWZToolTip = rs.GetValue("VWZ").Replace('\t'.ToString(), "\r\n");
           
            ums.Notiz = rs.GetValue("Notiz");
            ums.BetragAsString = rs.GetValue("Betrag");
            val = MibelixProcs.BetragWert(ums.BetragAsString);
            // Only one of Haben and Soll is set: +12.5 sets Haben, and -12.5 sets Soll to -12.5.
            // Betrag always holds the signed value.
            if (val >= 0d)
                ums.Haben = val;
            else
                ums.Soll = val;
            ums.Betrag = val;

            ums.Gebuehr = MibelixProcs.BetragWert(rs.GetValue("Gebuehr"));

            strSaldo = rs.GetValue("SaldoNach");
            ums.Saldo = MibelixProcs.BetragWert(strSaldo);
            ums.SaldoVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
            if (bSaldo) {
                // An empty SaldoNach is shown blank rather than as 0.
                if (String.IsNullOrEmpty(strSaldo))
                    ums.SaldoShow = "";
                else
                    ums.SaldoShow = ums.Saldo.ToString();
            }
            else {
                ums.SaldoShow = Global.BETRAG_NO_SHOW;
            }
            ums.Währung = rs.GetValue("Währung");
            ums.Buchungstext = rs.GetValue("BuchungsText");
            ums.Kontonummer = rs.GetValue("Kontonummer");
            ums.BLZ_Konto = rs.GetValue("BLZ_Konto");
            ums.Primanota = rs.GetValue("Primanota");
            ums.EndToEndID = rs.GetValue("EndToEndID");
            ums.GVCode = rs.GetValue("GVCode");
            ums.IsRead = rs.GetLong("LeseStatus");
            ums.Kostenstelle = rs.GetLong("Kostenstelle");
            ums.AuszugNummer = rs.GetLong("AuszugNummer");
            ums.SeitenNummer = rs.GetLong("SeitenNummer");
            ums.RowNumber = UmsCount++;
            ums.IsEmpty = false;
            // IsNotEmpty is false for split bookings as well as for the placeholder.
            ums.IsNotEmpty = !ums.IsSplit;
            ums.IsAuswertung = !String.IsNullOrEmpty(rs.GetValue("AuswDatum"));
            // Example: amounts +100, -30 and -20 leave gEinnahmen at 100 and gAusgaben at -50.
            if (bSums) {
                if (val < 0)
                    Global.gAusgaben += val;
                else
                    Global.gEinnahmen += val;
                if (mbColSortAsc)
                    Global.gEndSaldo = ums.Saldo;
            }
            if (ums.IsSplit) {
                string sKat = "";
                // For a split booking, KatFullName lists the category names of its parts, one per
                // line.
                ums.SplitBuchungen = AddSplitBuchungen(ums.KontoID, ums.BuchungsID, ref sKat);
                ums.KatFullName = sKat;
            }
            return ums;
        }

        /// <summary>
        /// Collects the parts of one split booking from mRSZusatz, which must be open for the
        /// booking's account. Find moves to the first row with the BuchungsID, and rows are read
        /// until the BuchungsID changes, so all parts of a booking are expected to be adjacent in
        /// ID order. KatFullName gets each part's category name followed by a line break, and the
        /// last two characters are cut, so two parts give two lines without a trailing break.
        /// </summary>
        private List<MibelixSplitBuchung> AddSplitBuchungen(int KontoID, string buchID, ref string KatFullName) {
            List<MibelixSplitBuchung> splitBuchungsList = new List<MibelixSplitBuchung>();
            MibelixSplitBuchung splitBuchung = new MibelixSplitBuchung();
            KatFullName = "";
            mRSZusatz.MoveFirst();
            mRSZusatz.Find("BuchungsID", buchID);
            while (!mRSZusatz.EOF) {
                splitBuchung = new MibelixSplitBuchung();
                splitBuchung.ID = mRSZusatz.GetLong("ID");
                splitBuchung.Kategorie = mRSZusatz.GetLong("Kategorie");
                splitBuchung.KatName = Global.gKat.NameByID(splitBuchung.Kategorie);
                KatFullName = KatFullName + splitBuchung.KatName + "\r\n";
                splitBuchung.Name = mRSZusatz.GetValue("Name");
                splitBuchung.VWZ = mRSZusatz.GetValue("VWZ");
                splitBuchung.Betrag = mRSZusatz.GetValue("Betrag");
                splitBuchung.BetragAsDouble = MibelixProcs.BetragWert(mRSZusatz.GetValue("Betrag"));
                splitBuchung.Notiz = mRSZusatz.GetValue("Notiz");
                splitBuchungsList.Add(splitBuchung);
                mRSZusatz.MoveNext();
                //es kann vorkommen, dass eine Splitbuchungeintrag auf dem nächsten Konto abgelegt ist
                if (mRSZusatz.GetValue("BuchungsID") != buchID) {
                    break;
                }
            }
            if (KatFullName.Length > 2) KatFullName = KatFullName.Substring(0, KatFullName.Length - 2);
            return splitBuchungsList;
        }

        /// <summary>
        /// Builds a MibelixUmsatz for search results from either an Umsätze record or, with
        /// bZusatz, an UmsZusatz part. A part gets the parent's ID through ID, keeps its own
        /// amount, Name, VWZ, Notiz and category, shows '(Splitbuchung)' as balance, and leaves the
        /// parent-only fields unset. Name and VWZ are always shown in full, with tabs as spaces. In
        /// basis mode, bookings older than 90 days return a placeholder.
        /// </summary>
        private MibelixUmsatz GetFilterUms(RecordSet rs, bool bSaldo, bool bSums = false,bool bZusatz = false,int ID = 0) {
            MibelixUmsatz ums = new MibelixUmsatz();
            double val = 0d;
            string strSaldo = "";
            if (mbBasis) {
                DateTime toDay = DateTime.Today;
                int iMese = MibelixProcs.StringToInt(MibelixProcs.ConvDate2Hbci(toDay.AddDays(-90d)));
                string strDat = rs.GetValue("Buchungsdatum");
                int iDatum = MibelixProcs.StringToInt(strDat);
                if (iDatum < iMese) {
                    ums = new MibelixUmsatz();
                    ums.IsMerged = true;
                    ums.BasisUmsText = "   " + MibelixProcs.ConvHbci2DateString(strDat) + " : " + Global.UMS_HIDE_TEXT;
                    return ums;
                }
            }
  
            ums.KontoID = rs.GetLong("KontoID");
            // The Saldo right is read again for the record's account and overrides bSaldo.
            bSaldo = Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Saldo, ums.KontoID);//Rechte neu abfragen
            ums.BuchungsID = rs.GetValue("BuchungsID");
            ums.Buchungsdatum = rs.GetValue("Buchungsdatum");
            ums.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
            ums.Kategorie = rs.GetLong("Kategorie");
            if (!bZusatz) {
                ums.EditStatus = rs.GetLong("EditStatus");
                ums.IsSplit = (ums.EditStatus & 2) == 2 ? true : false;
            }
            if (ums.IsSplit && !bZusatz) {
                ums.KatName = "(Splitbuchung)";
                ums.KatFullName = "(Splitbuchung)";
            }
            else {
                ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
            }
            ums.Name = rs.GetValue("Name").Replace('\t', ' ');
            ums.Verwendungszweck = rs.GetValue("VWZ").Replace('\t', ' ');
            
            ums.Notiz = rs.GetValue("Notiz");
            ums.BetragAsString = rs.GetValue("Betrag");
            strSaldo = !bZusatz ? rs.GetValue("SaldoNach") : "(Splitbuchung)";
            ums.Saldo = MibelixProcs.BetragWert(strSaldo); 
            val = MibelixProcs.BetragWert(ums.BetragAsString);
            if (val >= 0)
                ums.Haben = val;
            else
                ums.Soll = val;
            ums.Betrag = val;
            if (bZusatz)
                ums.SaldoShow = "(Splitbuchung)";
            else {
                if (bSaldo) {
                    // A booking without SaldoNach shows '(Splitbuchung)' here, where GetUms shows
                    // a blank.
                    if (String.IsNullOrEmpty(strSaldo))
                        ums.SaldoShow = "(Splitbuchung)";
                    else
                        ums.SaldoShow = ums.Saldo.ToString();
                }
                else {
                    ums.SaldoShow = Global.BETRAG_NO_SHOW;
                }
            }
            if (!bZusatz) {
                ums.ID = rs.GetLong("ID");
                ums.UmbID = rs.GetLong("UmbID");
                ums.Datei = rs.GetValue("Datei");
                ums.Flags = rs.GetLong("Flags");
                ums.FlagToolTip = GetFlagToolTip(ums.Flags, ums.Datei);
                ums.EditStatus = rs.GetLong("EditStatus");
                ums.ShowDetails = ums.IsSplit ? false : true;
                ums.Gebuehr = MibelixProcs.BetragWert(rs.GetValue("Gebuehr"));
                ums.SaldoVor = MibelixProcs.BetragWert(rs.GetValue("SaldoVor"));
                ums.Währung = rs.GetValue("Währung");
                ums.Buchungstext = rs.GetValue("BuchungsText");
                ums.Kontonummer = rs.GetValue("Kontonummer");
                ums.BLZ_Konto = rs.GetValue("BLZ_Konto");
                ums.Primanota = rs.GetValue("Primanota");
                ums.EndToEndID = rs.GetValue("EndToEndID");
                ums.GVCode = rs.GetValue("GVCode");
                ums.IsRead = rs.GetLong("LeseStatus");
                ums.Kostenstelle = rs.GetLong("Kostenstelle");
                ums.AuszugNummer = rs.GetLong("AuszugNummer");
                ums.SeitenNummer = rs.GetLong("SeitenNummer");
                if (ums.IsSplit) {
                    string KatFullName = "";
                    ums.SplitBuchungen = AddSplitBuchungen(ums.KontoID, ums.BuchungsID, ref KatFullName);
                    ums.KatFullName = KatFullName;
                }
            } else
                ums.ID = ID;
            // RowNumber and sums follow the same rules as in GetUms.
            ums.RowNumber = UmsCount++;
            ums.IsEmpty = false;
            ums.IsNotEmpty = !ums.IsSplit;
            if (bSums) {
                if (val < 0)
                    Global.gAusgaben += val;
                else
                    Global.gEinnahmen += val;
                if (mbColSortAsc)
                    Global.gEndSaldo = ums.Saldo;
            }
            return ums;
        }

        /// <summary>
        /// Tooltip for the mark column: the name of the colour whose Ref equals Flags, a hint about
        /// the right-click menu for Flags 1, and the attached file on a new line if there is one.
        /// Returns null when there is neither a colour nor a file. Example: Flags 0 with a file
        /// gives 'Datei: ' plus the file if no colour has Ref 0.
        /// </summary>
        private string GetFlagToolTip(Int32 Flags, String Datei) {
            clsFarbe ff = MibelixOption.Farben.Typ(1).FarbeByRef(Flags);
            if (ff != null) {
                String ordner;
                if (Flags == 1)
                    ordner = ff.Name + Environment.NewLine + "rechte Maustaste: Lastschrift-Markierung entfernen / Lastschrift übernehmen";
                else
                    ordner = ff.Name;
                if (!String.IsNullOrEmpty(Datei))
                    ordner = ordner + Environment.NewLine + "Datei: " + Datei;
                return ordner;
            }
            else if (!String.IsNullOrEmpty(Datei))
                return "Datei: " + Datei;
            else
                return null;
        }

        /// <summary>
        /// Called by the progress dialog's cancel button; the basis and normal fills stop after the
        /// current record.
        /// </summary>
        private void CancelLoad() {
            mCancelLoad = true;
        }

        /// <summary>
        /// Selects and scrolls to the grid item with the same ID, because a refill builds new
        /// objects. Without a match the selection stays unchanged.
        /// </summary>
        private void SelectUmsatz(MibelixUmsatz ums) {
            foreach (MibelixUmsatz drUms in mGrid.Items) {
                if (drUms.ID == ums.ID) {
                    mGrid.SelectedItem = drUms;
                    mGrid.ScrollIntoView(drUms);
                    break;
                }
            }
        }

        /// <summary>
        /// Applies a saved column table to the grid's predefined columns, matched by header text,
        /// and builds mTable with one column per entry: decimal for money columns, string
        /// otherwise. It takes sort column and direction, orders the entries by Index, and sets
        /// display index, visibility, width, reorder and resize rights, and read-only state. After
        /// the first load it only runs in short mode with the Gebühr column visible, and it writes
        /// the Verwendungszweck and Name widths read at the start back into the table.
        /// </summary>
        private void SetColumns(GridTable gt) {
            try {
                ColumnFlags cs = new ColumnFlags();
                double vwz = 100, name = 100;
                if (mbLoaded) {
                    if (!mPayPalShort) return;
                    foreach (GridColumn col in gt.Columns) {
                        if (col.Name == "Gebühr") {
                            cs = new ColumnFlags(col.Flag);
                            if (!cs.Visible) return;
                            break;
                        }
                        else if (col.Name == "Verwendungszweck")
                            vwz = col.Width;
                        else if (col.Name == "Name")
                            name = col.Width;
                    }
                }
                int index = 0;
                mTable = new DataTable();
                mbExtendLastCol = gt.ExtendLastCol;
                msColSort = gt.SortCol;
                mbColSortAsc = gt.SortDirection == SORT_ASC;
                lDesignIndex = new List<int>();
                foreach (GridColumn col in gt.Columns) {
                    lDesignIndex.Add(col.Index);
                }
                // Only a sort on the Buchung column counts as descending order for printing and
                // for UmsList.
                if (msColSort == "Buchung") {
                    UmsAbsteigend = !mbColSortAsc;
                }
                else
                    UmsAbsteigend = false;
               
                 lColumns = gt.Columns;
                lColumnsUnsorted = lColumns;
                var neue = from si in lColumns
                           orderby si.Index
                           select si;
                lColumns = neue.ToList();
                AddExpandableOptionUms();
                grd.Children.Add(Exop_Ums);

                mCol = null;
                aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);
                foreach (GridColumn col in lColumns) {
                    cs = new ColumnFlags(col.Flag);
                    switch (col.Name) {
                        case "Auszug":
                        case "Betrag":
                        case "Saldo":
                        case "SaldoNach":
                        case "SaldoVor":
                        case "Gebühr":
                            mTable.Columns.Add(col.Name, System.Type.GetType("System.Decimal"));
                            break;
                        default:
                            mTable.Columns.Add(col.Name, System.Type.GetType("System.String"));
                            break;
                    }
                    index = 0;
                    if (col.Binding == "Flags") {
                        // The mark column is the grid's second column and is addressed by position
                        // rather than by header.
                        DataGridColumn dgc = aGrid.Columns[1];
                        dgc.DisplayIndex = col.Index;
                        dgc.Visibility = cs.Visible ? Visibility.Visible : Visibility.Hidden;
                        dgc.Width = new DataGridLength(col.Width, DataGridLengthUnitType.Pixel);
                        dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
                        dgc.MinWidth = 5;
                    }
                    else if (col.Binding == "Expand") {
                        // The expand column's header keeps the first setter of its existing style,
                        // added to the standard header style.
                        Style dgc = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
                        Style style2 = aGrid.Columns[0].HeaderStyle;
                        dgc.Setters.Add(style2.Setters[0]);
                        aGrid.Columns[0].HeaderStyle = dgc;
                    }
                    else {
                        foreach (DataGridColumn dgc in aGrid.Columns) {
                            if (dgc.Header.ToString() == col.Name) {
                                dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, col.Align, true);
                                if (col.Name == "Flags")
                                    dgc.Header = "";
                                dgc.DisplayIndex = col.Index;
                                // The fee column is visible only for mbPayPalKonto accounts in
                                // short mode, and only when the table marks it visible.
                                if (col.Name == "Gebühr") {
                                    if(mbPayPalKonto && mPayPalShort)
                                        dgc.Visibility = cs.Visible ? Visibility.Visible : Visibility.Hidden;
                                    else
                                        dgc.Visibility = Visibility.Hidden;
                                }
                                else
                                    dgc.Visibility = cs.Visible ? Visibility.Visible : Visibility.Hidden;
                                // A width of NaN falls back to 100 for pixel columns, or to 1 in
                                // the other units, such as star.
                                if (!Double.IsNaN(col.Width)) {
                                    dgc.Width = new DataGridLength(col.Width, col.WidthUnit);
                                }
                                else {
                                    if (col.WidthUnit == DataGridLengthUnitType.Pixel)
                                        dgc.Width = new DataGridLength(100, col.WidthUnit);
                                    else
                                        dgc.Width = new DataGridLength(1, col.WidthUnit);
                                }
                                if (dgc.Header.ToString() == msColSort)
                                    mCol = dgc;
                                dgc.CanUserReorder = !cs.CannotReorder;
                                dgc.CanUserResize = !cs.CannotResize;
                                dgc.IsReadOnly = !cs.Edit;
                                // Any editable column makes the grid itself editable.
                                if (!dgc.IsReadOnly)
                                    aGrid.IsReadOnly = false;
                                break;
                            }
                            index++;
                        }
                    }
                }
                if (mbLoaded) {
                    foreach (GridColumn col in gt.Columns) {
                        if (col.Name == "Verwendungszweck")
                            col.Width = vwz;
                        else if (col.Name == "Name")
                            col.Width = name;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(FEHLER + ex.Message, "MibelixDataGrid:SetColumns");
            }
        }

        /// <summary>
        /// Applies the quick search. An empty text resets the criteria to the current account and
        /// period and reloads from the database, with mbSuche set so ResetValues keeps the mRS
        /// opened here; the split parts are reopened too. Otherwise the bookings in
        /// _umsaetzeKomplett are filtered in memory through SearchInUms, the sums are rebuilt from
        /// zero, and the matches are numbered from 0.
        /// </summary>
        private void FilterUms() {
           
            if (mSuche.Text == "") {
                Mouse.OverrideCursor = Cursors.Wait;
                mSuche = new MibelixUmsSuche();
                mSuche.Bereich = mBereich.Bereich;
                mSuche.BereichNummer = mBereich.BereichNumber;
                mSuche.Konto = mKontoID;
                string strSQL = GetRS(mKontoID, mBereich, false, false);
                if (mRS != null) mRS.Close();
                mRS = new RecordSet(strSQL, mDB);
                mbSuche = true;
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                if (mRSZusatz != null) mRSZusatz.Close();
                mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = " + mKontoID.ToString() + " order by ID", mDB);
 
                if (mbBasis)
                    FillBasisUms("Umsätze", mRS);
                else
                    Fill("Umsätze", mRS);
                Mouse.OverrideCursor = null;
                mbSuche = false;
                return;
            }

            _umsaetze.Clear();
            mbSuche = true;
            Global.gEinnahmen = 0d;
            Global.gAusgaben = 0d;
            Mouse.OverrideCursor = Cursors.Wait;
            int nextID = 0;
            for (int i = 0; i < _umsaetzeKomplett.Count; i++) {
                MibelixUmsatz ums = _umsaetzeKomplett[i];
                if (SearchInUms(ref ums)) {
                    ums.RowNumber = nextID++;
                    _umsaetze.Add(ums);
                }
            }
            Mouse.OverrideCursor = null;
            if (_umsaetze.Count == 0) {
                MessageBox.Show("Die Suche ergab kein Ergebnis", "Suche");
            }
            else {
                Row = 0;
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                mbSuche = false;
            }
        }

        /// <summary>
        /// Filtert nach Buchungstext, Verwendungszweck, Notiz, Name, BLZ, Kontonummer, Betrag und Kategorie
        /// </summary>
        /// <param name="ums">MibelixUmsatz</param>
        /// <returns>TRUE wenn aufgefüllt soll</returns>
        private bool SearchInUms(ref MibelixUmsatz ums) {
            // Matches only during a search with a non-empty text. A booking that holds the text in
            // any field is added to the sums and returned for the caller to add. BetragAsString,
            // BLZ_Konto and Kontonummer are compared as stored, the other fields upper-cased.
            // Otherwise each matching part of a split booking is added straight to _umsaetze as
            // its own row, and false keeps the booking itself out.
            if (!mbSuche || String.IsNullOrEmpty(mSuche.Text)) return false;
            if (ums != null) {
                if (ums.Buchungstext.ToUpper().Contains(mSuche.Text) ||
                    ums.Verwendungszweck.ToUpper().Contains(mSuche.Text) ||
                    ums.Notiz.ToUpper().Contains(mSuche.Text) ||
                    ums.Name.ToUpper().Contains(mSuche.Text) ||
                    ums.BetragAsString.Contains(mSuche.Text) ||
                    ums.KatName.ToUpper().Contains(mSuche.Text) ||
                    ums.BLZ_Konto.Contains(mSuche.Text) ||
                    ums.Kontonummer.Contains(mSuche.Text)
                    ) {
                    if (ums.Betrag > 0d)
                        Global.gEinnahmen += ums.Betrag;
                    else
                        Global.gAusgaben += ums.Betrag;
                    return true;
                }
                if (ums.IsSplit) {
                    foreach (MibelixSplitBuchung zus in ums.SplitBuchungen) {
                        MibelixUmsatz zusatz = new MibelixUmsatz();
                        if (zus.VWZ.ToUpper().Contains(mSuche.Text) ||
                            zus.Notiz.ToUpper().Contains(mSuche.Text) ||
                            zus.Name.ToUpper().Contains(mSuche.Text) ||
                            zus.Betrag.ToString().Contains(mSuche.Text) ||
                            zus.KatName.ToUpper().Contains(mSuche.Text)
                            ) {
                            double val = MibelixProcs.BetragWert(zus.Betrag);
                            if (val > 0)
                                Global.gEinnahmen += val;
                            else
                                Global.gAusgaben += val;
                            // The copy carries SplitID, so UpdateKategorie writes a new category
                            // to this UmsZusatz part; IsZusatz marks the row as such a part.
                            zusatz = ums.ShallowCopy();
                            zusatz.SplitID = zus.ID;
                            zusatz.ID = ums.ID;
                            zusatz.Name = zus.Name;
                            zusatz.Notiz = zus.Notiz;
                            zusatz.Kategorie = zus.Kategorie;
                            zusatz.KatName = zus.KatName;
                            zusatz.Verwendungszweck = zus.VWZ;
                            zusatz.BetragAsString = zus.Betrag;
                            if (val >= 0)
                                zusatz.Haben = val;
                            else
                                zusatz.Soll = val;
                            zusatz.Betrag = val;
                            zusatz.SaldoShow = "(Splitbuchung)";
                            zusatz.Betrag = val;
                            zusatz.IsSplit = false;
                            zusatz.IsZusatz = true;
                            zusatz.ShowDetails = true;
                            zusatz.SplitBuchungen = new List<MibelixSplitBuchung>();
                            _umsaetze.Add(zusatz);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Filtert nach Text, Kategorie, Markierung, Steuer, Betrag und Lesestatus;
        /// alle gesetzten Kriterien müssen erfüllt sein
        /// </summary>
        /// <param name="ums">MibelixUmsatz</param>
        /// <returns>TRUE wenn aufgefüllt soll</returns>
        private bool FilterInUms(MibelixUmsatz ums, bool bSaldo, ref int newRowNumber) {
            // Applies the filter-dialog criteria in memory as an AND chain: text in the chosen
            // fields, category, mark, tax, amount sign and unread state. As soon as a set
            // criterion fails, the booking's split parts are tried instead through FilterSplit. A
            // booking that passes every set criterion gets the next row number, is added to the
            // sums when bSaldo is true, and goes into _umsaetze.
            int iFilter = 0;
            bool bFound = false;
            if (!String.IsNullOrEmpty(mSuche.Text)) {
                iFilter++;
                switch (mSuche.Felder) {
                    case 0: //Buchungstext, Verwendungszweck, Notiz, Name, Name, Betrag
                        if (ums.Verwendungszweck.ToUpper().Contains(mSuche.Text) ||
                                ums.Notiz.ToUpper().Contains(mSuche.Text) ||
                                    ums.FullName.ToUpper().Contains(mSuche.Text) ||
                                        ums.BetragAsString.ToUpper().Contains(mSuche.Text)) {
                            bFound = true;
                        }
                        else if (ums.Buchungstext.ToUpper().Contains(mSuche.Text)) {
                            bFound = true;
                        }
                        else {
                            if (ums.KatName.ToUpper().Contains(mSuche.Text))
                                bFound = true;
                            // A split booking is accepted at once when the text is part of
                            // '(SPLITBUCHUNG)', without the other criteria.
                            if ((ums.EditStatus & 2) == 2) {
                                if ("(SPLITBUCHUNG)".Contains(mSuche.Text)) {
                                    ums.RowNumber = newRowNumber++;
                                    if (bSaldo) {
                                        if (ums.Betrag < 0)
                                            Global.gAusgaben += ums.Betrag;
                                        else
                                            Global.gEinnahmen += ums.Betrag;
                                    }
                                    _umsaetze.Add(ums);
                                    return true;//immer anzeigen
                                }
                            }
                        }
                        break;
                    case 1: //name
                        if (ums.FullName.ToUpper().Contains(mSuche.Text))
                            bFound = true;
                        break;
                    case 2: //Verwendungszweck
                        if (ums.Verwendungszweck.ToUpper().Contains(mSuche.Text))
                            bFound = true;
                        break;
                    case 3: //Betrag
                        if (ums.BetragAsString.ToUpper().Contains(mSuche.Text))
                            bFound = true;
                        break;
                    case 4: //Originaltext
                        if (ums.Buchungstext.ToUpper().Contains(mSuche.Text))
                            bFound = true;
                        break;
                    case 5: //Notiz
                        if (ums.Notiz.ToUpper().Contains(mSuche.Text))
                            bFound = true;
                        break;
                    case 6: // Kategorie Name
                        if (ums.KatName.ToUpper().Contains(mSuche.Text))
                            bFound = true;
                        break;
                }
            }
            if (iFilter > 0 && !bFound) return FilterSplit(ums, bSaldo,ref newRowNumber);
            // Kategorie above 0 and -2 ask for exactly that ID, 0 asks for uncategorised (0 or
            // -1), and other values add no condition. Example: text 'MIETE' found, but Kategorie 5
            // wanted and 7 stored, so the parts are tried.
            if (mSuche.Kategorie > 0) {
                bFound = ums.Kategorie == mSuche.Kategorie;
                iFilter++;
            }
            else if (mSuche.Kategorie == 0) { 
                bFound = ums.Kategorie == mSuche.Kategorie || ums.Kategorie == -1;
                iFilter++;
            }
            else if (mSuche.Kategorie == -2) {
                bFound = ums.Kategorie == mSuche.Kategorie;
                iFilter++;
            }
            if (iFilter > 0 && !bFound) return FilterSplit(ums, bSaldo, ref newRowNumber);
            // A Flag above 0 asks for exactly that mark; a negative value asks for no mark.
            if (mSuche.Flag > 0) {
                iFilter++;
                bFound = ums.Flags == mSuche.Flag;
            }
            else if (mSuche.Flag < 0) {
                iFilter++;
                bFound = ums.Flags == 0;
            }
            if (iFilter > 0 && !bFound) return FilterSplit(ums, bSaldo, ref newRowNumber);
            // Steuer 1 keeps bookings without tax, 2 keeps those with a positive tax value.
            if (mSuche.Steuer > 0) {
                iFilter++;
                switch (mSuche.Steuer) {
                    case 1:
                        bFound = ums.Steuer == 0;
                        break;
                    case 2:
                        bFound = ums.Steuer > 0;
                        break;
                }
            }
            if (iFilter > 0 && !bFound) return FilterSplit(ums, bSaldo, ref newRowNumber);
            // Betrag 1 keeps negative amounts, 2 keeps zero or positive ones.
            if (mSuche.Betrag > 0) {
                iFilter++;
                switch (mSuche.Betrag) {
                    case 1:
                        bFound = ums.Betrag < 0;//Soll
                        break;
                    case 2:
                        bFound = ums.Betrag >= 0;//Haben
                        break;
                }
            }
            if (iFilter > 0 && !bFound) return FilterSplit(ums, bSaldo, ref newRowNumber);
            if (mSuche.NurUngelesen) {
                iFilter++;
                bFound = ums.IsRead == 1;
            }
            // With no criterion set, the booking is accepted.
            if (iFilter == 0) bFound = true;
            if(!bFound)
                bFound = FilterSplit(ums, bSaldo, ref newRowNumber);
            else {
                ums.RowNumber = newRowNumber++;
                if (bSaldo) {
                    if (ums.Betrag < 0)
                        Global.gAusgaben += ums.Betrag;
                    else
                        Global.gEinnahmen += ums.Betrag;
                }
                _umsaetze.Add(ums);

            }
            return bFound;
        }

        /// <summary>
        /// Checks each part of a split booking on its own against text, category and amount sign.
        /// Every part that passes is added as a row copying the booking, with the part's ID, texts,
        /// category and amount, the balance '(Splitbuchung)' and the next row number. A part is not
        /// added when no criterion is set. Returns the result of the last part examined; null
        /// SplitBuchungen returns false.
        /// </summary>
        private bool FilterSplit(MibelixUmsatz ums, bool bSaldo, ref int newRowNumber) {
            if (ums.SplitBuchungen == null)
                return false;
            bool bFound = false;
            int iFilter = 0;
            foreach (MibelixSplitBuchung zus in ums.SplitBuchungen) {
                iFilter = 0;
                bFound = false;
                if (!String.IsNullOrEmpty(mSuche.Text)) {
                    iFilter++;
                    // Felder 4 (Originaltext) has no case here, so no part matches a text search
                    // limited to that field.
                    switch (mSuche.Felder) {
                        case 0: //Verwendungszweck, Notiz, Name, Betrag
                            if (zus.VWZ.ToUpper().Contains(mSuche.Text) ||
                                    zus.Notiz.ToUpper().Contains(mSuche.Text) ||
                                        zus.Name.ToUpper().Contains(mSuche.Text) ||
                                            zus.Betrag.ToUpper().Contains(mSuche.Text)) {
                                bFound = true;
                            }
                            else {
                                if (zus.KatName.ToUpper().Contains(mSuche.Text))
                                    bFound = true;
                            }
                            break;
                        case 1: //name
                            if (zus.Name.ToUpper().Contains(mSuche.Text))
                                bFound = true;
                            break;
                        case 2: //Verwendungszweck
                            if (zus.VWZ.ToUpper().Contains(mSuche.Text))
                                bFound = true;
                            break;
                        case 3: //Betrag
                            if (zus.Betrag.ToUpper().Contains(mSuche.Text))
                                bFound = true;
                            break;
                        case 5: //Notiz
                            if (zus.Notiz.ToUpper().Contains(mSuche.Text))
                                bFound = true;
                            break;
                        case 6: // Kategorie Name
                            if (zus.KatName.ToUpper().Contains(mSuche.Text))
                                bFound = true;
                            break;
                    }
                }
                if (!bFound && iFilter > 0) {
                    continue;
                }
                if (mSuche.Kategorie > 0) {
                    bFound = zus.Kategorie == mSuche.Kategorie;
                    iFilter++;
                }
                else if (mSuche.Kategorie == 0) { 
                    bFound = zus.Kategorie == mSuche.Kategorie || zus.Kategorie == -1;
                    iFilter++;
                }
                else if (mSuche.Kategorie == -2) {
                    bFound = zus.Kategorie == mSuche.Kategorie;
                    iFilter++;
                }
                if (!bFound && iFilter > 0) {
                    continue;
                }
                // When only an amount filter is set, its sign test alone decides; Betrag 1, for
                // example, adds the negative parts.
                if (mSuche.Betrag > 0) {
                    double val = MibelixProcs.BetragWert(zus.Betrag);
                    switch (mSuche.Betrag) {
                        case 1:
                            bFound = val < 0;//Soll
                            break;
                        case 2:
                            bFound = val >= 0;//Haben
                            break;
                    }
                }
                if (bFound) {
                    MibelixUmsatz zusatz = new MibelixUmsatz();
                    double val = MibelixProcs.BetragWert(zus.Betrag);
                    if (bSaldo) {
                        if (val > 0)
                            Global.gEinnahmen += val;
                        else
                            Global.gAusgaben += val;
                    }
                    zusatz = ums.ShallowCopy();
                    zusatz.ID = ums.ID;
                    zusatz.SplitID = zus.ID;
                    zusatz.Name = zus.Name;
                    zusatz.Notiz = zus.Notiz;
                    zusatz.Kategorie = zus.Kategorie;
                    zusatz.KatName = zus.KatName;
                    zusatz.Verwendungszweck = zus.VWZ;
                    zusatz.BetragAsString = zus.Betrag;
                    if (val >= 0)
                        zusatz.Haben = val;
                    else
                        zusatz.Soll = val;
                    zusatz.Betrag = val;
                    zusatz.SaldoShow = "(Splitbuchung)";
                    zusatz.Betrag = val;
                    zusatz.IsSplit = false;
                    zusatz.IsZusatz = true;
                    zusatz.ShowDetails = true;
                    zusatz.SplitBuchungen = new List<MibelixSplitBuchung>();
                    zusatz.RowNumber = newRowNumber++;
                    _umsaetze.Add(zusatz);
                }
            }
            return bFound; 
        }

        #region DataGridEvents

        /// <summary>
        /// Replaces the DataGrid's own sorting so every sort adds BuchungsID and ID as
        /// tie-breakers, which keeps the order stable. The selection is saved before and restored
        /// after with the selection handler muted, then the handler is run once by hand. For
        /// Buchung the direction toggles from the column's current one, starting ascending, and is
        /// stored in mGridTable. For other columns, an unsorted or descending column becomes
        /// ascending.
        /// </summary>
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e) {
            try {
                mDoUmsSelChanged = false;
                // Collect SelectedItems
                List<MibelixUmsatz> items = new List<MibelixUmsatz>();
                foreach (MibelixUmsatz i in aGrid.SelectedItems) {
                    items.Add(i);
                }
                bool sortAlphaDsc = e.Column.SortDirection == null || (ListSortDirection)e.Column.SortDirection == ListSortDirection.Descending;
                msColSort = e.Column.Header.ToString();
                if (msColSort == "Buchung") {
                    // Current Descending means the next sort is ascending, so mbColSortAsc becomes
                    // true; Ascending gives false.
                    if (e.Column.SortDirection != null)
                        mbColSortAsc = (ListSortDirection)e.Column.SortDirection == ListSortDirection.Descending;
                    else
                        mbColSortAsc = true;
                    mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
                    ListSortDirection sDir = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    aGrid.Items.SortDescriptions.Clear();
                    aGrid.Items.SortDescriptions.Add(new SortDescription(msColSort, sDir));
                    aGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", sDir));
                    aGrid.Items.SortDescriptions.Add(new SortDescription("ID", sDir));

                    foreach (DataGridColumn dc in mGrid.Columns) {
                        dc.SortDirection = null;
                    }
                    e.Column.SortDirection = sDir;
                    mCol = e.Column;
                    // Handled keeps the DataGrid from applying its own single-key sort on top.
                    e.Handled = true;
                }
                else {
                    mCol = e.Column;
                    mbColSortAsc = sortAlphaDsc;
                    ListSortDirection sDir = sortAlphaDsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    aGrid.Items.SortDescriptions.Clear();
                    aGrid.Items.SortDescriptions.Add(new SortDescription(mCol.SortMemberPath, sDir));
                    aGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", sDir));
                    aGrid.Items.SortDescriptions.Add(new SortDescription("ID", sDir));
                    foreach (DataGridColumn dc in mGrid.Columns) {
                        dc.SortDirection = null;
                    }
                    mCol.SortDirection = sDir;
                    e.Handled = true;
                }
                foreach (MibelixUmsatz i in items) {
                    aGrid.SelectedItems.Add(i);
                }
                mDoUmsSelChanged = true;
                aGrid_SelectionChanged(null, null);
                if (aGrid.SelectedItems.Count > 0)
                    aGrid.ScrollIntoView(aGrid.SelectedItems[0]);
            }
            catch {
                // The selection handler must not stay muted after a failure.
                mDoUmsSelChanged = true;
            }
        }

        private void OnSorted(object sender, ValueEventArgs<DataGridColumn> valueEventArgs) {
            try {
            }
            catch {
            }
        }

        /// <summary>
        /// Stores the actual Verwendungszweck width in Global.grdCustom and limits the options
        /// panel to the grid height minus the 30 pixels of its button.
        /// </summary>
        private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            try {
                foreach (DataGridColumn column in aGrid.Columns) {
                    if (column.Header.ToString() == "Verwendungszweck") {
                        Global.grdCustom.VWZWidth = column.ActualWidth;
                        break;
                    }
                }
                Exop_Ums.SetMaxHeight(aGrid.ActualHeight - 30);
            }
            catch {
                ;
            }
            e.Handled = false;
        }

        private void DetailsMouseKlick(object sender, MouseEventArgs args) {
            // Set by class handlers for MibelixUmsDetails so that grid clicks and double-clicks
            // inside row details can be ignored. It is reset after use.
            mDetailsclicked = true;
        }

        /// <summary>
        /// Toggles the details of the selected row. The key handler calls it with null arguments
        /// for the plus and minus keys.
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            MibelixUmsatz Ums = (MibelixUmsatz)aGrid.SelectedItem;
            Ums.IsExpanded = !Ums.IsExpanded;
        }

        /// <summary>
        /// Any left click first closes the category picker. A click on a row in an editable column
        /// with a single selection starts editing and records row, column and the old Notiz for the
        /// later comparison. A click in the Kategorie column opens the picker. Any other row click
        /// raises GridClicked with the row and ID the base class keeps.
        /// </summary>
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            editColumn = null;
            ResetKategorie(false);
            if (!IsRow(sender, e.OriginalSource as DependencyObject)) return;
            editCellInfo = aGrid.CurrentCell;
            editColumn = editCellInfo.Column;
            if (editColumn != null) {
                if (editColumn.IsReadOnly == false && aGrid.SelectedItems.Count == 1) {
                    editUms = (MibelixUmsatz)aGrid.SelectedItem;
                    mEditTextOld = editUms.Notiz;
                    aGrid.BeginEdit();
                    mEditRow = mRow;
                    mEditCol = (aGrid as DataGrid).CurrentColumn.DisplayIndex;
                    mbEdit = true;
                    return;
                }
            }
            if (IsKatColumn()) {
                ShowKategorie(false);
            }
            else {
                mbEdit = false;
                aGrid.IsReadOnly = false;
                if (GridClicked != null) {
                    GridClicked(mRow, mID);
                }
            }
        }

        /// <summary>
        /// Toggles multi-line display for all rows: the first image in the header's StackPanel
        /// switches between minus and plus, mColExpanded flips, and every item's IsExpanded
        /// follows. It also stores the grid width and the mbPayPalKonto and mPayPalShort states in
        /// Global. Besides real clicks it is called with the header found in the visual tree; a
        /// null sender does nothing.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e) {
            try {
                DataGridColumnHeader header = sender as DataGridColumnHeader;
                if (header != null) {
                    StackPanel stackPanel = (StackPanel)header.Content;
                    if (stackPanel != null) {
                        Image image = (Image)stackPanel.Children[0];
                        BitmapImage bmp = new BitmapImage();
                        bmp.BeginInit();
                        if (mColExpanded)
                            bmp.UriSource = Global.uriPlus;
                        else
                            bmp.UriSource = Global.uriMinus;
                        bmp.EndInit();
                        image.Source = bmp;
                        mColExpanded = !mColExpanded;
                        foreach (MibelixUmsatz item in aGrid.Items) {
                            item.IsExpanded = mColExpanded;
                        }
                        Global.dUmsGridWidth = aGrid.ActualWidth;
                        Global.mbPayPalKonto = mbPayPalKonto;
                        Global.mbPayPalShort = mPayPalShort;
                    }
                }
            }
            catch {

            }
        }

        /// <summary>
        /// Yields the row containers of realised items only; virtualised items without a container
        /// are skipped.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid) {
            var itemsSource = grid.ItemsSource as IEnumerable;
            if (null == itemsSource) yield return null;
            foreach (var item in itemsSource) {
                var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (null != row) yield return row;
            }
        }

        /// <summary>
        /// Returns null while the row containers are still being generated.
        /// </summary>
        private DataGridRow GetRowItem(int index) {
            if (mGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return mGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

        }

        private void aGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
           
        }

        /// <summary>
        /// Right-clicking a row selects it, unless several rows are selected, so the menu acts on
        /// that row. The context menu is not shown when the click came from inside visible row
        /// details, as flagged by DetailsMouseKlick; the flag is cleared afterwards either way.
        /// </summary>
        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null) return;
            if (aGrid.SelectedItems.Count < 2) {
                MibelixUmsatz umsatz = (MibelixUmsatz)row.Item;
                mID = umsatz.ID;
                mRow = umsatz.RowNumber;
                aGrid.SelectedItem = row.Item; //ab .net 4.5 ist der vorher gefundene Eintrag in mGrid.Items nicht zuverlässig
            }
            if (row.DetailsVisibility == Visibility.Visible) {
                if (!mDetailsclicked)
                    ShowPopup(false);
            }
            else ShowPopup(false);
            mDetailsclicked = false;
        }

        /// <summary>
        /// Raises GridDblClicked for a row, except while a cell is being edited, while the category
        /// picker is open, or when the click came from the row details.
        /// </summary>
        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (mbEdit) return;
            if (spKat.Visibility == Visibility.Visible) return;
            if (mDetailsclicked) {
                mDetailsclicked = false; return;
            }
            if (!IsRow(sender, e.OriginalSource as DependencyObject)) return;
            if (GridDblClicked != null) {
                GridDblClicked(mRow, mID);
            }
        }

        /// <summary>
        /// Handles keys in priority order: the base class first, then Escape for the category
        /// picker, Delete, keys going to the open picker, Ctrl shortcuts, Shift navigation, Home
        /// and End, Up and Down, plus and minus for details, and Return to commit an edit. mKeyUp
        /// and mKeyDown are cleared first and set only by Up and Down, for aGrid_CellEditEnding.
        /// </summary>
        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e) {
            mKeyUp = false;
            mKeyDown = false;
            if (DoPreviewKeyDown(sender, e)) {
                e.Handled = true;
            }
            else if (e.Key == Key.Escape) {
                ResetKategorie(true);
            }
            else if (e.Key == Key.Delete && mbEdit == false) {
                if (Loesche()) {
                    if (PopupClicked != null) {
                        PopupClicked("Löschen", GetSelectedIDs());
                    }
                    if (IsOfflineKonto(mKontoID))
                        Refresh();
                }
                else
                    e.Handled = true;
            }
            else if (spKat.Visibility == Visibility.Visible) {
                e.Handled = false;
            }
            else if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)) {
                switch (e.Key) {
                    case Key.G:
                        ToggleRead();
                        break;
                    case Key.L:
                        if (Loesche()) {
                            if (PopupClicked != null) {
                                PopupClicked("Löschen", GetSelectedIDs());
                            }
                        }
                        break;
                    case Key.Z:
                        if (PopupClicked != null) {
                            PopupClicked("zahlung", GetSelectedIDs());
                        }
                        break;
                    case Key.D0:
                    case Key.D1:
                    case Key.D2:
                    case Key.D3:
                    case Key.D4:
                    case Key.D5:
                    case Key.D6:
                    case Key.D7:
                    case Key.D8:
                    case Key.D9:
                        // Digit keys map to lMark indexes; Ctrl+3 uses lMark[3].
                        AutoMarkierung(e.Key - Key.D0);
                        break;
                    case Key.NumPad0:
                    case Key.NumPad1:
                    case Key.NumPad2:
                    case Key.NumPad3:
                    case Key.NumPad4:
                    case Key.NumPad5:
                    case Key.NumPad6:
                    case Key.NumPad7:
                    case Key.NumPad8:
                    case Key.NumPad9:
                        AutoMarkierung(e.Key - Key.NumPad0);
                        break;
                }
            }
            else if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift)) {
                // Shift navigation only moves mRow and leaves the event unhandled, so the DataGrid
                // extends the selection itself.
                if (mbEdit == false) {
                    switch (e.Key) {
                        case Key.Up:
                            if (mRow > 0)
                                mRow -= 1;
                            break;
                        case Key.Down:
                            if (mRow < _umsaetze.Count - 1)
                                mRow += 1;
                            break;
                        case Key.Home:
                            mRow = 0;
                            break;
                        case Key.End:
                            mRow = _umsaetze.Count - 1;
                            break;
                    }
                    e.Handled = false;
                }
            }
            else if (e.Key == Key.End && mbEdit == false) {
                aGrid.SelectedItem = aGrid.Items[_umsaetze.Count - 1];
                aGrid.ScrollIntoView(aGrid.SelectedItem);
                mRow = _umsaetze.Count - 1;
                e.Handled = true;
            }
            else if (e.Key == Key.Home && mbEdit == false) {
                aGrid.SelectedItem = aGrid.Items[0];
                aGrid.ScrollIntoView(aGrid.SelectedItem);
                mRow = 0;
                e.Handled = true;
            }
            else if (e.Key == Key.Up) {
                // Moving to another row ends an edit first; the recorded key lets the edit
                // continue on the new row.
                if (mbEdit)
                    FinishEditing();
                mKeyUp = true;
                // The selection is set by hand with the handler muted, so single-step moves do not
                // recompute sums. SetSelectionAnchor then makes a later Shift move start from this
                // row.
                if (mRow > 0) {
                    mDoUmsSelChanged = false;
                    aGrid.SelectedItems.Clear();
                    mRow -= 1;
                    aGrid.SelectedItem = aGrid.Items[mRow];
                    mDoUmsSelChanged = true;
                    aGrid.ScrollIntoView(aGrid.SelectedItem);
                    if (!mbUmsReadManual)
                        MarkAsRead(true);
                    SetSelectionAnchor();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Down) {
                if (mbEdit)
                    FinishEditing();
                mKeyDown = true;
                if (mRow < _umsaetze.Count - 1) {
                    mDoUmsSelChanged = false;
                    aGrid.SelectedItems.Clear();
                    mRow += 1;
                    aGrid.SelectedItem = aGrid.Items[mRow];
                    mDoUmsSelChanged = true;
                    aGrid.ScrollIntoView(aGrid.SelectedItem);
                    if (!mbUmsReadManual)
                        MarkAsRead(true);
                    SetSelectionAnchor();
                }
                e.Handled = true;
            }
            else if (mbEdit == false && (e.Key == Key.OemPlus || e.Key == Key.Add)) {
                MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                if (!ums.IsExpanded)
                    Image_PreviewMouseLeftButtonUp(null, null);
            }
            else if (mbEdit == false && (e.Key == Key.OemMinus || e.Key == Key.Subtract)) {
                MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                if (ums.IsExpanded)
                    Image_PreviewMouseLeftButtonUp(null, null);
            }
            else if (e.Key == Key.Return && mbEdit) {
                aGrid.CommitEdit();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Focuses the first-column cell of the selection and writes it into the DataGrid's
        /// non-public _selectionAnchor field by reflection, so a range selection starts from the
        /// row chosen by code. If the field is not found, only the focus changes.
        /// </summary>
        private void SetSelectionAnchor() {
            foreach (var cellInfo in aGrid.SelectedCells) {
                if (cellInfo.Column.DisplayIndex == 0) {
                    var cell = GetDataGridCell(cellInfo);
                    if (cell != null)
                        cell.Focus();
                    FieldInfo selectionAnchor = typeof(DataGrid).GetField("_selectionAnchor",
                BindingFlags.Instance | BindingFlags.NonPublic);
                    if (selectionAnchor != null)
                        selectionAnchor.SetValue(aGrid, cellInfo);
                    break;
                }
            }
        }
        /// <summary>
        /// The cell is the parent of the column's content element; null when the row is not
        /// realised.
        /// </summary>
        private DataGridCell GetDataGridCell(DataGridCellInfo cellInfo) {
            var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null) {
                return (DataGridCell)cellContent.Parent;
            }
            return null;
        }

        /// <summary>
        /// Closes the category picker and makes the Kategorie column read-only again. With ShowKat,
        /// the shown category name of umsKat is restored from its stored ID, or set to
        /// '(Splitbuchung)' for split bookings, as after Escape. A negative mKatCol means the
        /// column index is unknown, and the method stops after hiding the picker.
        /// </summary>
        private void ResetKategorie(bool ShowKat = true) {

            spKat.Visibility = Visibility.Collapsed;
            txtKat.Text = "";
            if (mKatCol < 0) return;
            if (mKatCol < aGrid.Columns.Count)
                aGrid.Columns[mKatCol].IsReadOnly = true;
            if (umsKat == null)
                umsKat = aGrid.SelectedItem as MibelixUmsatz;
            if (umsKat != null) {
                if (ShowKat) {
                    if (umsKat.IsSplit)
                        umsKat.KatName = "(Splitbuchung)";
                    else if (Global.gKat != null)
                        umsKat.KatName = Global.gKat.NameByID(umsKat.Kategorie);
                }
            }
            sKategorie = "";
        }
      

        /// <summary>
        /// Indexes outside lMark are ignored, such as Ctrl+7 when the list has four entries.
        /// </summary>
        private void AutoMarkierung(int key) {
            if (key < lMark.Count) {
                Markieren(lMark[key]);
            }
        }
        /// <summary>
        /// While muted, only read marking may run. Otherwise the selected bookings are marked read
        /// unless marking is manual, IsSelected is recomputed for every booking, and several
        /// selected rows get their sums shown: +100, -40 and -10 give income 100, expenses 50,
        /// balance 50 and '3 markierte Umsätze'. With one row the sums panel collapses and, if a
        /// Notiz edit is running, its text is saved.
        /// </summary>
        private void aGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
            if (!mDoUmsSelChanged) {
                if (!mbUmsReadManual) {
                    if (mDoMarkAsRead) MarkAsRead(true);
                }
                return;
            }
                try {
                if(!mbUmsReadManual) {
                        MarkAsRead(true);
                    }

                    double einnahmen = 0,
                           ausgaben = 0,
                           saldo = 0;
                    int marks = 0;

                    foreach(MibelixUmsatz ums in _umsaetze) {
                        ums.IsSelected = false;
                    }
                    if (mGrid.SelectedItems.Count > 1) {
                        marks = mGrid.SelectedItems.Count;
                        // Read marking of all selected rows happens in one transaction.
                        mDB.BeginTrans();
                        foreach(MibelixUmsatz item in aGrid.SelectedItems) {
                            if (item.Betrag < 0)
                                ausgaben = ausgaben + item.Betrag;
                            else
                                einnahmen = einnahmen + item.Betrag;
                            item.IsSelected = true;
                            if (!mbUmsReadManual)
                                if (item.IsRead == 1)
                                MarkUmsAsRead(item);
                        }
                        mDB.CommitTrans();
                        ausgaben = Math.Abs(ausgaben);
                        saldo = einnahmen - ausgaben;
                        string strText = marks.ToString() + " markierte Umsätze";
                        ShowExpandableSums(strText, einnahmen, ausgaben, saldo);
                    }
                    else {
                        //neue Darstellung, damit bei Einzelmarkierung bündig mit Grid angezeigt wird
                        bExop_SumsMargin = true;
                        Exop_Sum.CollapseOptions();
                        foreach(MibelixUmsatz item in aGrid.SelectedItems) {
                            item.IsSelected = true;
                        }
                        if (!IsRowSelChanged(sender, e.OriginalSource as DependencyObject)) {
                            e.Handled = false;
                            return;
                        }
                        if (mbEdit) {
                            // Reads Notiz from the edited item; a changed text is written with its
                            // quotes doubled.
                            string Text = ((MibelixUmsatz)editCellInfo.Item).Notiz;
                            if (Text != editUms.Notiz) {
                                editUms.Notiz = Text;
                                mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
                            }
                        }
                    }
                }
                catch {
                    ;
                }
        }

        /// <summary>
        /// Writes LeseStatus for every selected booking in one transaction: 0 when bRead is true, 1
        /// otherwise. Bookings with status 2 are skipped unless bKorrekt is set, as by the 'unread'
        /// and 'korrektur' menu entries. In short mode, the rows whose AuftID is the negative
        /// booking ID get the same status. RefreshUnread is raised only when some status actually
        /// changed.
        /// </summary>
        private void MarkAsRead(bool bRead, bool bKorrekt = false) {
            int iLead = 0;
            bool bChanged = false;
            mDB.BeginTrans();
          foreach(MibelixUmsatz ums in aGrid.SelectedItems) {
                if (!bKorrekt) {
                    if (ums.IsRead == 2) {
                        continue;
                    }
                }
                if (bRead) {
                    iLead = 0;
                }
                else {
                    iLead = 1;
                }
                bChanged = bChanged || !(iLead == ums.IsRead);
                mDB.Execute("Update Umsätze set LeseStatus = " + iLead.ToString() + " where ID = " + ums.ID.ToString());
                if(mbPayPalKonto && mPayPalShort )
                    mDB.Execute("Update Umsätze set LeseStatus = " + iLead.ToString() + " where KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
                ums.IsRead = iLead;
            }
            mDB.CommitTrans();
            if (bChanged && RefreshUnread != null) RefreshUnread();
        }

        /// <summary>
        /// Marks one booking read in memory and in the database, in short mode including the linked
        /// rows; it opens no transaction and raises no event.
        /// </summary>
        private void MarkUmsAsRead(MibelixUmsatz ums) {
            mDB.Execute("Update Umsätze set LeseStatus = 0 where ID = " + ums.ID.ToString());
            ums.IsRead = 0;
            if (mbPayPalKonto && mPayPalShort) 
                mDB.Execute("Update Umsätze set LeseStatus = 0 where KontoID = " + ums.KontoID.ToString()+ " AND AuftID = -" + ums.ID.ToString());
        }

        /// <summary>
        /// Writes status 0 for each loaded booking with status 1 in one transaction, then raises
        /// RefreshUnread. Without a database, or when BeginTrans returns false, nothing happens.
        /// </summary>
        private void MarkAllAsRead() {
            if (mDB == null) return;
            if (!mDB.BeginTrans()) return;
            foreach (MibelixUmsatz ums in _umsaetze) {
                if (ums.IsRead == 1) {
                    mDB.Execute("Update Umsätze set LeseStatus = 0 where ID = " + ums.ID.ToString());
                    if (mbPayPalKonto && mPayPalShort)
                        mDB.Execute("Update Umsätze set LeseStatus = 0 where KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
                }
            }
            mDB.CommitTrans();
            if (RefreshUnread != null) RefreshUnread();
        }

        /// <summary>
        /// Compares the current cell's column by header text.
        /// </summary>
        private bool IsKatColumn() {
            DataGridColumn col = aGrid.CurrentCell.Column;
            if(col != null)
                return col.Header.ToString() == "Kategorie";
            return false;
        }

        /// <summary>
        /// Opens the inline category picker over the booking's Kategorie cell. From the context
        /// menu (bPopup) the cell is found by mRow and mKatCol after a layout pass; otherwise the
        /// current cell is used. Split bookings get no category here. The old category is kept for
        /// Escape, the current one is preselected, and its name is selected in txtKat for
        /// overtyping.
        /// </summary>
        private void ShowKategorie(bool bPopup = false) {
            if (spKat.Visibility == Visibility.Visible) return;
            MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
            if (ums == null) return;
            if (bPopup) {
                mGrid.UpdateLayout();
                mDGC = GetCell(aGrid, mRow, mKatCol);
            }

            else
                mDGC = aGrid.GetCurrentDataGridCell();
            if (mDGC == null) return;
            ContentPresenter presenter = mDGC.Content as ContentPresenter;
            MibelixUmsatz ums1;
            if (presenter == null)
                ums1 = aGrid.SelectedItem as MibelixUmsatz;
            else
                ums1 = presenter.Content as MibelixUmsatz;
            if (ums1.KatName == "(Splitbuchung)")
                return;
            OldKategorie = ums1.Kategorie;
            OldKatFullName = ums1.KatFullName;
            OldKatName = ums1.KatName;
            GetPosition();
            Point ltCorner = mDGC.PointToScreen(new Point(0, 0));
            double height = 0;
            // Positions are screen pixels divided by Global.dpi. The picker opens below the cell
            // when more than half the grid height lies below it, otherwise above. Example: mBottom
            // 800 with the cell at 200 leaves 600 below; with a grid 700 high that exceeds 350, so
            // the picker opens downwards.
            if (mBottom - ltCorner.Y / Global.dpi > aGrid.ActualHeight / 2) {
              
                spKat.Margin = new Thickness(ltCorner.X / Global.dpi - mLeft, ltCorner.Y / Global.dpi - mTop, 0, 20);
                height = aGrid.ActualHeight - (ltCorner.Y / Global.dpi - mTop - 20);
                popUp.Placement = PlacementMode.Bottom;
            }
            else { //gekippt, Control wird über Kopfzeile angezeigt

                spKat.Margin = new Thickness( ltCorner.X/ Global.dpi - mLeft, 30, 0, mBottom - ltCorner.Y/ Global.dpi);
                height = aGrid.ActualHeight - (mBottom - ltCorner.Y / Global.dpi  - 30);
                popUp.Placement = PlacementMode.Top;
            }
            // Without cost centres, the cost-centre row gets 50 when the picker has at least 250
            // of height, and 0 below that.
            if (!mHasKostenstelle) {
                if (height < 250) rdc.ElementAt(2).Height = new GridLength(0);
                else rdc.ElementAt(2).Height = new GridLength(50);
            }
            
            spKat.Visibility = Visibility.Visible;
            
            // A category ID unknown to Global.gKat still preselects that ID and shows the stored
            // name.
            KategorieDaten k = Global.gKat.ItemById(ums.Kategorie);
            if (k != null) {
                grdKat.SelectKategorie(k.ID);
                txtKat.Text = k.Name;
                _KatID = k.ID;
            }
            else
            {
                grdKat.SelectKategorie(ums.Kategorie);
                txtKat.Text = ums.KatName;
                mbHideKat = true;
                _KatID = ums.Kategorie;
            }
            txtKat.SelectAll();
            txtKat.Focus();
            SelectKostenstelle();
        }
      
        /// <summary>
        /// Sets the combo to the first selected booking's cost centre, or to the first entry for 0.
        /// mKostenstelleFilled is false meanwhile, so cboKostenstelle_SelectionChanged does not
        /// write this selection back.
        /// </summary>
        private void SelectKostenstelle() {
            mKostenstelleFilled = false;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems) {
                if (ums.Kostenstelle == 0) {
                    cboKostenstelle.SelectedIndex = 0;
                    mKostenstelle = 0;
                }
                else {
                    foreach (MibelixKostenstelle kost in cboKostenstelle.Items) {
                        if(kost.ID == ums.Kostenstelle) {
                            cboKostenstelle.SelectedItem = kost;
                            mKostenstelle = ums.Kostenstelle;
                            break;
                        }
                    }
                }
                break;
            }
            mKostenstelleFilled = true;
        }
        /// <summary>
        /// Menu path to the picker: the grid is made editable and the picker opens at the Kategorie
        /// cell of mRow.
        /// </summary>
        private void KatZuweisen(bool bPopup = false) {
            mbHideKat = false;
            aGrid.IsReadOnly = false;
            ShowKategorie(bPopup);
        }

        /// <summary>
        /// Screen position of this control in DIPs, with mTop shifted up by one row height. mBottom
        /// works out to the control's bottom edge, because the row height added back cancels the
        /// one subtracted.
        /// </summary>
        private void GetPosition() {
            Point upCorner = this.PointToScreen(new Point(0, 0));
            mTop = upCorner.Y / Global.dpi - aGrid.MinRowHeight;
            mLeft = upCorner.X / Global.dpi;
            mBottom = this.ActualHeight + mTop + aGrid.MinRowHeight;
        }

        /// <summary>
        /// Assigns category ID to all selected bookings and closes the picker. If the assigned
        /// booking had no category before, the rule-assistant option is on and ID is not 0, the
        /// host receives 'regel_ass', with AutoRegel true for the length of that call.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID) {
            mKategorie = ID;
            bool IsEmpty = UpdateKategorie();
            ResetKategorie(false);
            mbHideKat = true;
            aGrid.Focus();
            if(IsEmpty && Mibelix.Banco.Option.MibelixOption.Flag.UmsRegelAssAuto && ID != 0) {
                mbAutoRegel = true;
                if (PopupClicked != null) {
                    PopupClicked("regel_ass", GetSelectedIDs());
                }
            }
            mbAutoRegel = false;
        }

        /// <summary>
        /// aktualisiert Kategorie
        /// </summary>
        /// <returns>gibt True zurück, wenn vorher noch keine Kategorie gewählt wurde</returns>
        private bool UpdateKategorie() { 
            // Writes mKategorie to every selected row. A split part (IsZusatz) is written to
            // UmsZusatz by SplitID and into the stored part in _umsaetzeKomplett; a booking is
            // written to Umsätze by ID and replaces its entry there. The result reflects the last
            // selected row, counting 0 and -1 as empty.
            bool IsEmpty = false;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems) {
                IsEmpty = ums.Kategorie == 0 || ums.Kategorie == -1;
                if (ums.IsZusatz) {
                    ums.Kategorie = mKategorie;
                    ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                    ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                    mRS.Conn.Execute("Update UmsZusatz set Kategorie = " + mKategorie.ToString() + " where ID = " + ums.SplitID.ToString());
                    UpdateKomplettZusatz(ums);
                }
                else {
                    ums.Kategorie = mKategorie;
                    ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                    ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                    mRS.Conn.Execute("Update Umsätze set Kategorie = " + mKategorie.ToString() + " where ID = " + ums.ID.ToString());
                    UpdateKomplett(ums);
                }
            }
            return IsEmpty;
        }

        /// <summary>
        /// Replaces the first entry with the same ID, so later in-memory filters see the new
        /// category.
        /// </summary>
        private void UpdateKomplett(MibelixUmsatz ums) {
           
            for(int i =0; i < _umsaetzeKomplett.Count; i++) {
                MibelixUmsatz org = _umsaetzeKomplett[i];
                if(org.ID == ums.ID) {
                    _umsaetzeKomplett[i] = ums;
                    return;
                }
            }
        }
        /// <summary>
        /// Updates category and name of the stored part with the row's SplitID in every split
        /// booking of the complete list; parts are matched by ID only.
        /// </summary>
        private void UpdateKomplettZusatz(MibelixUmsatz ums) {
          
            for (int i = 0; i < _umsaetzeKomplett.Count; i++) {
                MibelixUmsatz org = _umsaetzeKomplett[i];
                if (org.IsSplit) {
                    for(int j = 0; j < org.SplitBuchungen.Count; j++) {
                        MibelixSplitBuchung zus = org.SplitBuchungen[j];
                        if (zus.ID == ums.SplitID) {
                            zus.Kategorie = ums.Kategorie;
                            zus.KatName = ums.KatName;
                            break;
                        }
                    }
                }
            }
        }

     
        /// <summary>
        /// Once the combo is filled, writes the chosen cost centre to every selected booking; ID 0,
        /// the first entry, clears it.
        /// </summary>
        private void cboKostenstelle_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!mKostenstelleFilled) return;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems) {
                MibelixKostenstelle kost = cboKostenstelle.SelectedItem as MibelixKostenstelle;
                ums.Kostenstelle = kost.ID;
                mKostenstelle = kost.ID;
                mRS.Conn.Execute("Update Umsätze set Kostenstelle = " + kost.ID.ToString() + " where ID = " + ums.ID.ToString());
            }

        }

        private void lstPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ShowNewKat();
        }

        /// <summary>
        /// Applies the category chosen in the autocomplete list, hides the list and closes the
        /// picker without restoring the shown name.
        /// </summary>
        private void ShowNewKat() {
            bool btemp = false;
            SelectEntry(ref btemp);
            lstPopup.Visibility = Visibility.Hidden;
            ResetKategorie(false);
        }

        
        /// <summary>
        /// With an entry selected, its category goes to all selected bookings, and the popup
        /// closes.
        /// </summary>
        private void SelectEntry(ref bool FocusHandled) {
            Entry entry = (Entry)(lstPopup.SelectedItem);
            if (entry != null) {
                mKategorie = entry.KatId;
                UpdateKategorie();
                popUp.IsOpen = false;
                mbEdit = false;
                mGrid.IsReadOnly = false;
            }
        }

        /// <summary>
        /// Completes a category name from the Kategorien table. The prefix is the text up to the
        /// cursor, or all of it when nothing is selected. Up to 19 matches fill lstPopup, and the
        /// rest of the first one is appended and selected so typing overwrites it. Example: prefix
        /// 'Le' with first match 'Lebensmittel' gives that text with the selection starting at 2.
        /// No match closes the popup.
        /// </summary>
        private void DoAutoComplete(TextBox txtBox) {
            try {
                if (txtBox == null) return;
                int cursorPos = txtBox.SelectionStart;
                int selectionLength = txtBox.SelectionLength;
                string sKat = "";
                if (selectionLength == 0)
                    sKat = txtBox.Text;
                else {
                    sKat = txtBox.Text.Substring(0, cursorPos);
                }
                if (sKat.Length > 0) {
                    txtSearch.Text = sKat;
                    RecordSet rs = new RecordSet("SELECT * FROM Kategorien WHERE Kategorie Like '" + SqlQuote(sKat) + "%'", mRS.Conn);
                    if (rs.RecordCount > 0) {
                        List<Entry> propertyItems = new List<Entry>();
                        MibelixKategorien kat = new MibelixKategorien(rs.Conn);
                        for (int i = 0; i < 19; i++) {
                            Entry item = new Entry(eAutoCompleteModus.Kategorie, rs, Global.gKat);
                            propertyItems.Add(item);
                            rs.MoveNext();
                            if (rs.EOF)
                                break;
                        }
                        lstPopup.ItemsSource = propertyItems;
                        lstPopup.SelectedIndex = 0;
                        lstPopup.Visibility = Visibility.Visible;
                        if (propertyItems[0].MainText.Length > sKat.Length) {
                            txtBox.Text = sKat + propertyItems[0].MainText.Substring(sKat.Length);
                            txtBox.SelectionStart = sKat.Length;
                            txtBox.SelectionLength = 99;
                        }
                        popUp.IsOpen = true;
                    }
                    else {
                        popUp.IsOpen = false;
                        lstPopup.ItemsSource = null;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "DoAutoComplete");
            }
        }

        public void ShowContextMenu() {
            ShowPopup(true);
        }

        /// <summary>
        /// Builds and opens the row context menu for the selection; every chosen key goes to
        /// Popup_Clicked. Single-row entries (details, direct debit, plan, split, file, copy,
        /// counter booking) appear only when one row is selected outside the archive, and several
        /// entries are enabled by the user's function rights. bMehr, set when the menu comes from
        /// ShowContextMenu, leaves out the delete entry.
        /// </summary>
        private void ShowPopup(bool bMehr) {
            if (mbEdit) return;
            if (aGrid.SelectedItems.Count < 1) return;//kein Eintrag
            MibelixContextMenu cxm = new MibelixContextMenu(new MibelixContextMenu.PopupClickEvent(Popup_Clicked));
            bool bOneRow = false, GVCodeOk = false,bRead = false, bUmb = false;
            bool bChange = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Change);
            MibelixUmsatz umsatz = (MibelixUmsatz)aGrid.SelectedItems[ 0];
            int iCount = aGrid.SelectedItems.Count;
            if (!mbArchiv) bOneRow = aGrid.SelectedItems.Count < 2;
            if (bOneRow) {
                bUmb = umsatz.UmbID > 0;
                // The direct-debit entries depend on GVCode 005 or 105. For 105 only hkdsw is
                // offered; otherwise hklsw is offered when the bank parameter data allows it, with
                // hkdsw as the fallback.
                GVCodeOk = umsatz.GVCode == "005" || umsatz.GVCode == "105";
                bRead = umsatz.IsRead == 2;
            }
            // Bit 1 of Flags is the mark that GetFlagToolTip describes with the right-click hint.
            if ((umsatz.Flags & 1) == 1) {
                cxm.AddMenu("Markierung der Lastschrift entfernen", "lastmark");
                cxm.AddSeparator();
            }
            if (bRead) {
                cxm.AddMenu("Korrekturbuchung als gelesen markieren", "korrektur");
                cxm.AddSeparator();
            }
            MenuItem itm = cxm.AddMenu(iCount > 1 ? "Umsätze markieren" : "Umsatz markieren", "marktop");
            AddColorItems(cxm, itm, bChange);

            if (bOneRow) {
                cxm.AddMenu("Ändern / Details anzeigen", "Details", "Strg+Ä");
                cxm.AddSeparator();
                if (GVCodeOk) {
                    bChange = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Lastschrift_Widerspruch);
                    if (umsatz.GVCode == "105") {
                        if (Global.BPD.GVs.IsAllowed("HKDSW"))
                            cxm.AddMenu("Lastschrift online widersprechen", "hkdsw", bChange);
                    }
                    else {
                        if (Global.BPD.GVs.IsAllowed("HKLSW"))
                            cxm.AddMenu("Lastschrift online widersprechen", "hklsw", bChange);
                        else if (Global.BPD.GVs.IsAllowed("HKDSW"))
                            cxm.AddMenu("Lastschrift online widersprechen", "hkdsw", bChange);
                    }
                    itm = cxm.AddMenu("als regelmäßige Lastschrift anlegen", "plan", bChange);
                    AddPlanItems(cxm, itm);
                    cxm.AddMenu("Empfänger legitimieren (nicht mehr markieren)", "legitim", bChange);
                    cxm.AddSeparator();
                }
                else {
                    itm = cxm.AddMenu("als regelmäßige Einnahme/Ausgabe anlegen", "plan", MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RegelmäßigeÜberweisung));
                    AddPlanItems(cxm, itm);
                    cxm.AddSeparator();
                }
                bChange = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SplitBuchung);
                if ((umsatz.EditStatus & 2) == 2) {//Splitbuchung
                    cxm.AddMenu("Splitbuchung bearbeiten", "split", bChange);
                    cxm.AddMenu("Splitbuchung als Vorlage für Regel verwenden", "splitVorlage", bChange);
            }
                else {
                    cxm.AddMenu("Buchung splitten", "split", bChange);
                    cxm.AddMenu("Buchung anhand Sammelauftrag splitten", "sammelsplit", bChange && MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SammelAuftrag));
                }
                cxm.AddSeparator();
                cxm.AddMenu("Datei/Dokument zuordnen", "dateizu");
                cxm.AddSeparator();
                cxm.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");
                cxm.AddSeparator();
            }
            if (!bMehr) {
                cxm.AddMenu("Löschen (markierte Umsätze)", "Löschen", "Strg+L");
                cxm.AddSeparator();
            }
            // A single split booking cannot get a category through this entry.
            if (iCount == 1)
                cxm.AddMenu("Kategorie zuweisen", "kat", umsatz.KatName != "(Splitbuchung)");
            else
                cxm.AddMenu("Kategorie zuweisen", "kat");
            cxm.AddMenu("Regel-Assistent für Kategorie-Zuweisung starten", "regel_ass");
            cxm.AddSeparator();
            if (!mbArchiv) {
                cxm.AddMenu("Empfänger in Datenbank übernehmen", "Empf");
                cxm.AddSeparator();
                cxm.AddMenu("Zahlung erstellen", "zahlung", bOneRow, "Strg+Z");
                cxm.AddSeparator();
                if (bOneRow) {
                    if (bUmb) {
                        cxm.AddMenu("Gegenbuchung anzeigen", "showumb");
                        cxm.AddMenu("Verknüpfung zu Gegenbuchung löschen", "delumbid");
                        cxm.AddMenu("Gegenbuchung löschen", "delumb");
                    }
                    else {
                        MenuItem umb = cxm.AddMenu("Gegenbuchung auf Offline-Konto", "umbtop", MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Gutschrift_auf_Offline_Konto));
                        bool fnd = false;
                        // Lists every other offline account as target 'umb:<KontoID>', or 'umb:0'
                        // when there is none, which Popup_Clicked ignores.
                        foreach (KontoDaten dat in mKontoliste) {
                            if (dat.KontoTyp == mibelixKontoTyp.offLine && dat.KontoID != umsatz.KontoID) {
                                fnd = true;
                                cxm.AddMenu(umb, dat.KontoName, "umb:" + dat.KontoID.ToString());
                            }
                        }
                        if (!fnd)
                            cxm.AddMenu(umb, "keine Offline-Konten vorhanden", "umb:0");
                    }
                    cxm.AddSeparator();
                }
            }
            cxm.AddMenu("Alle Umsätze als gelesen markieren", "readall");
            if (mbUmsReadManual) {
                cxm.AddMenu("markierte Umsätze als gelesen markieren", "read", "Strg+G");
                cxm.AddMenu("markierte Umsätze als nicht gelesen markieren", "unread", "Strg+G");
                cxm.AddSeparator();
            }
            bChange = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Change);
            cxm.AddMenu("markierte Umsätze in Zwischenablage kopieren", "clipboard", bChange);
            cxm.AddMenu("markierte Umsätze exportieren", "export", bChange);
            if (mbOfflineKonto) {
                cxm.AddSeparator();
                cxm.AddMenu("Anfangssaldo ändern", "saldo");
            }
            cxm.AddSeparator();
            cxm.AddMenu("Drucken", "Drucken");
            aGrid.ContextMenu = cxm.GetContextMenu;
            aGrid.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Adds the mark submenu: 'mark_0' clears the mark, followed by one 'mark_&lt;Ref&gt;'
        /// entry per configured colour, labelled Strg+1, Strg+2 and so on in list order to match
        /// lMark. Without the colour function it adds three fixed entries, mark_4, mark_5 and
        /// mark_6.
        /// </summary>
        private void AddColorItems(MibelixContextMenu cxm, MenuItem mi, bool bAllowed) {
            cxm.AddMenu(mi, "keine Markierung", "mark_0", "Strg+0");
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UmsFarbenZuweisung)) {
                int i = 0;
                for (i = 0; i < Global.gFarben.Typ(1).Count; i++) {
                    clsFarbe farbe = Global.gFarben.Typ(1).Farbe(i);
                    cxm.AddMenu(mi, farbe.Name, "mark_" + farbe.Ref.ToString(), farbe.Color, "Strg+" + (i + 1).ToString());
                }
                if (i > 0)
                    cxm.AddSeparator();
                cxm.AddMenu(mi, "Farben anpassen", "farben");
            }
            else {
                cxm.AddMenu(mi, "rote Markierung", "mark_4", 3158271, "Strg+1");
                cxm.AddMenu(mi, "grüne Markierung", "mark_5", 2413604, "Strg+2");
                cxm.AddMenu(mi, "gelbe Markierung", "mark_6", 4253182, "Strg+3");
            }
        }

        /// <summary>
        /// Keys plan_&lt;months&gt; and plan_edit, which Popup_Clicked forwards to the host through
        /// the plan_ prefix.
        /// </summary>
        private void AddPlanItems(MibelixContextMenu cxm, MenuItem mi) {
            cxm.AddMenu(mi, "monatlich", "plan_01");
            cxm.AddMenu(mi, "jeden 2. Monat", "plan_02");
            cxm.AddMenu(mi, "jeden 3. Monat", "plan_03");
            cxm.AddMenu(mi, "jeden 6. Monat", "plan_06");
            cxm.AddMenu(mi, "jährlich", "plan_12");
            cxm.AddSeparator(mi);
            cxm.AddMenu(mi,"bearbeiten", "plan_edit");
        }

        /// <summary>
        /// Offers the line mode the given row is not in, plus the layout entries.
        /// </summary>
        private void AddLayoutItems(MibelixContextMenu cxm, MenuItem mi, MibelixUmsatz ums) {
            if (ums.IsExpanded) cxm.AddMenu(mi, "einzeilige Darstellung", "Darstellung");
            else cxm.AddMenu(mi, "mehrzeilige Darstellung", "Darstellung");
            cxm.AddMenu(mi, "Layout ändern", "layout");
            cxm.AddMenu(mi, "Standard Layout wiederherstellen", "standard");
        }

        /// <summary>
        /// Handles a context-menu key. Some keys act here: expansion, counter-booking deletion, the
        /// category picker, marks, layout, read state and copying. The others set bRefresh and are
        /// forwarded with the selected IDs through PopupClicked. Keys with a prefix reach the
        /// default case: mark_&lt;n&gt; sets mark n, umb:&lt;id&gt; is forwarded only for an ID
        /// above 0, and plan_ keys always. After a confirmed delete on an offline account the grid
        /// reloads.
        /// </summary>
        private void Popup_Clicked(string key) {
            bool bRefresh = false;
            if (key == "") return;
            switch (key) {
                case "clipboard":
                    bRefresh = true;
                    break;
                case "Darstellung":
                    ChangeOutlineLevel();
                    break;
                case "delumb":
                    DelUmbuchung();//für Gegenbuchungen
                    break;
                case "delumbid":
                    DelUmbuchungId();//Verknüpfung zu Gegenbuchungen löschen
                    break;
                case "Details":
                    bRefresh = true;
                    break;
                case "dateizu":
                    bRefresh = true;
                    break;
                case "Drucken":
                    bRefresh = true;
                    break;
                case "Empf":
                    bRefresh = true;
                    break;
                case "export":
                    bRefresh = true;
                    break;
                case "farben":
                    bRefresh = true;
                    break;
                case "Holen":
                    bRefresh = true;
                    break;
                case "hkdsw":
                    bRefresh = true;
                    break;
                case "hklsw":
                    bRefresh = true;
                    break;
                case "Kategorien":
                    bRefresh = true;
                    break;
                case "kat":
                    KatZuweisen(true);
                    break;
                case "Löschen":
                    // Forwarded only when the user confirmed and the rows were deleted.
                    bRefresh = Loesche();
                    break;
                case "lastmark":
                    Markieren(0);
                    break;
                case "layout":
                    ZeigeOptionsUms(true, mbPayPalKonto);
                    break;
                case "legitim":
                    bRefresh = true;
                    break;
                case "planedit":
                    bRefresh = true;
                    break;
                case "saldo":
                    bRefresh = true;
                    break;
                case "sammelsplit":
                    bRefresh = true;
                    break;
                case "split":
                    bRefresh = true;
                    break;
                case "splitVorlage":
                    bRefresh = true;
                    break;
                case "showumb":
                    bRefresh = true;
                    break;
                case "standard":
                    break;
                case "zahlung":
                    bRefresh = true;
                    break;
                case "readall":
                    UmsReadKonto();
                    break;
                case "read":
                    MarkAsRead(true);
                    break;
                case "regel_ass":
                    bRefresh = true;
                    break;
                case "unread":
                    MarkAsRead(false,true);
                    break;
                case "korrektur":
                    MarkAsRead(false, true);
                    break;
                case "strgc":
                    STRGC();
                    break;
                default:
                    int result = 0;
                    if (key.IndexOf("mark_") == 0) {
                        // A non-numeric suffix leaves result at 0, which clears the mark.
                        int.TryParse(key.Substring(5), out result);
                        Markieren(result);
                    }
                    else if (key.IndexOf("umb:") == 0) {
                        int.TryParse(key.Substring(4), out result);
                        if (result > 0)
                            bRefresh = true;
                    }
                    else if (key.IndexOf("plan_") == 0) {
                        int.TryParse(key.Substring(5), out result);
                        bRefresh = true;
                    }
                    break;
            }
            if (bRefresh) {
                if(PopupClicked != null) {
                    PopupClicked(key, GetSelectedIDs());
                }
                if (key == "Löschen" && IsOfflineKonto(mKontoID)) {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// IDs in selection order; split-part rows carry their parent's ID.
        /// </summary>
        private List<int> GetSelectedIDs() {
            List<int> IDs = new List<int>();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems) {
                IDs.Add(ums.ID);
            }
            return IDs;
        }

        /// <summary>
        /// Outside search mode this also positions mRS on the booking, which DelUmbuchung and
        /// DelUmbuchungId rely on when they update mRS afterwards. In search mode it only checks
        /// the shown list.
        /// </summary>
        private bool SucheUmsatz(int ID) {
            if (!mbSuche) {
                mRS.MoveFirst();
                mRS.Find("ID", ID.ToString());
                return !mRS.EOF;
            }
            foreach (MibelixUmsatz umsatz in _umsaetze) {
                if (umsatz.ID == ID) return true;
            }
            return false;
        }

        /// <summary>
        /// Sets Flags and its tooltip on every selected booking and writes them in one transaction;
        /// 0 removes the mark.
        /// </summary>
        private void Markieren(int key) {
            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems) {
                ums.Flags = key;
                ums.FlagToolTip = GetFlagToolTip(key, ums.Datei);
                mDB.Execute("Update Umsätze set Flags = " + key.ToString() + " where ID = " + ums.ID.ToString());
            }
            mDB.CommitTrans();
        }

        /// <summary>
        /// entfernt markierten Umsatz
        /// </summary>
        /// <remarks>es wird keine Gegenbuchung gelöscht</remarks>
        public bool Loesche() {
           
            // After confirmation, every selected booking is deleted through LoescheUmsZeile in one
            // transaction, then removed from both lists, and the host receives 'refresh'. Returns
            // true only after deleting.
            try {
                int ub = aGrid.SelectedItems.Count;
                if (ub < 1) return false;
                MibelixProgress progress = null;
                int j = 0;
                int ir = 1;
                string args = ub > 1 ? "die " + ub.ToString() + " markierten Umsätze" : "den markierten Umsatz";
                if (MessageBox.Show("Möchten Sie " + args + " löschen?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    // Progress appears only above 10 rows. The step is 1 up to 20 rows, 2 up to
                    // 50, 5 up to 100, 10 up to 1000 and 100 beyond. For 30 rows it updates every
                    // second row, showing 14*100/30 = 46 percent at row 14.
                    if (ub > 10) {
                        if (ub > 1000)
                            ir = 100;
                        else if (ub > 100)
                            ir = 10;
                        else if (ub > 50)
                            ir = 5;
                        else if (ub > 20)
                            ir = 2;
                        progress = new MibelixProgress();
                        progress.Show("Löschen", "Löschen von " + ub.ToString() + " Umsätzen", false);
                    }
                    mDB.BeginTrans();
                    // Rows are collected first and removed after the loop, because the selection
                    // is being enumerated.
                    List<MibelixUmsatz> delList = new List<MibelixUmsatz>();
                    foreach (MibelixUmsatz ums in aGrid.SelectedItems) {
                        LoescheUmsZeile(ums);
                        delList.Add(ums);
                        j++;
                        if (j % ir == 0) {
                            if (progress != null) {
                                progress.Show("Löschen", "Löschen " + j.ToString() + " von " + ub.ToString() + " Umsätzen", false);
                                progress.Progress = (double)((j * 100) / ub);
                            }
                        }
                    }
                    mDB.CommitTrans();
                    if (progress != null)
                        progress.Close();
                    foreach (MibelixUmsatz ums in delList) {
                        _umsaetzeKomplett.Remove(ums);
                        _umsaetze.Remove(ums);
                    }
                    if (PopupClicked != null)
                        PopupClicked("refresh", GetSelectedIDs());
                    Mouse.OverrideCursor = null;
                    return true;
                }
                return false;
            }
            catch (Exception ex) {
                MessageBox.Show("Ein fehler ist aufgetreten:\r\n" + ex.Message, "Umsatz löschen");
            }
            return false;
        }

        /// <summary>
        /// Deletes one booking together with what belongs to it: its UmsZusatz parts when
        /// EditStatus is not zero, the link held by the counter booking, whatever UmsVorLoeschen
        /// handles, and in short mode the rows whose AuftID is the negative ID. Errors are shown
        /// and do not stop the caller's loop.
        /// </summary>
        private void LoescheUmsZeile(MibelixUmsatz ums) {
            try {
                if (ums.EditStatus != 0) {
                    mDB.Execute("DELETE FROM UmsZusatz WHERE KontoID = " + ums.KontoID.ToString() + " AND BuchungsID = '" + SqlQuote(ums.BuchungsID) + "'");
                }
                if (ums.UmbID != 0) {
                    //Verknüpfungen mit anderen Buchungen löschen
                    RecordSet rsUmb = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ums.UmbID.ToString(), mDB);
                    rsUmb.MoveFirst();
                    while (!rsUmb.EOF) {
                        rsUmb.SetLong("UmbID", 0);
                        rsUmb.Update();
                        rsUmb.MoveNext();
                    }
                }
                MibelixProcs.UmsVorLoeschen(ums.ID, mDB);
                mDB.Execute("DELETE FROM Umsätze WHERE ID = " + ums.ID.ToString());
                if (mbPayPalKonto && mPayPalShort)
                    mDB.Execute("DELETE FROM Umsätze WHERE KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
            }
            catch (Exception ex) {
                MessageBox.Show("Ein fehler ist aufgetreten:\r\n" + ex.Message, "Umsatzzeile löschen");
            }
        }

        /// <summary>
        /// Same toggle as a click on the first column's header.
        /// </summary>
        private void ChangeOutlineLevel() {
            ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
        }
        /// <summary>
        /// Depth-first search of the visual tree for the column header whose Content equals header;
        /// null when the headers are not in the tree yet.
        /// </summary>
        private DataGridColumnHeader GetColumnHeaderFromColumn(DependencyObject parent, object header) {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is DataGridColumnHeader) {
                    var childItem = child as DataGridColumnHeader;

                    if (header.Equals(childItem.Content)) {
                        return childItem;
                    }
                }
                else {
                    var childOfChild = GetColumnHeaderFromColumn(child, header);

                    if (childOfChild != null) {
                        return childOfChild;
                    }
                }
            }

            return null;

        }
        /// <summary>
        /// After confirmation, clears the selected booking's link, deletes the linked counter
        /// booking, recomputes the balances of that booking's account through UmsBerechneSaldoAb,
        /// and tells the host 'delumb'. SucheUmsatz must run first, because outside search mode the
        /// link is also cleared on the mRS row it positioned.
        /// </summary>
        private void DelUmbuchung() {
            try {
                int iKonto = 0;
                MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                if (SucheUmsatz(ums.ID)) {
                    if (ums.UmbID != 0) {
                        if (MessageBox.Show("Möchten Sie die zugehörige Gegenbuchung löschen ? ", "Gegenbuchung löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            // The variable named BuchungsID holds the ID of the linked counter
                            // booking, taken from UmbID.
                            int BuchungsID = ums.UmbID;
                            ums.UmbID = 0;
                            mDB.Execute("Update Umsätze set UmbID = 0 where ID = " + ums.ID.ToString());
                            if (!mbSuche) {
                                mRS.SetLong("UmbID", 0);
                                mRS.Update();
                            }
                            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + BuchungsID.ToString(), mRS.Conn)) {
                                rs.MoveFirst();
                                if (!rs.EOF) {
                                    iKonto = rs.GetLong("KontoID");
                                    MibelixProcs.UmsVorLoeschen(BuchungsID, mRS.Conn);
                                    rs.Delete(true);
                                    MibelixProcs.UmsBerechneSaldoAb(iKonto, mRS.Conn, "");
                                }
                            }
                            if (PopupClicked != null)
                                PopupClicked("delumb", GetSelectedIDs());
                            MessageBox.Show("Die Gegenbuchung wurde gelöscht.", "Gegenbuchung löschen");
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show("Ein fehler ist aufgetreten:\r\n" + ex.Message, "Gegenbuchung löschen");
            }
        }

        /// <summary>
        /// Removes only the link to the counter booking, in the database, in memory and on the mRS
        /// row, without deleting the counter booking.
        /// </summary>
        private void DelUmbuchungId() {
            try {
                MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItem;
                if (SucheUmsatz(ums.ID)) {
                    if (ums.UmbID != 0) {
                        ums.UmbID = 0;
                        mDB.Execute("Update Umsätze set UmbID = 0 where ID = " + ums.ID.ToString());
                        if (!mbSuche) {
                            mRS.SetLong("UmbID", 0);
                            mRS.Update();
                        }
                        MessageBox.Show("Die gegenbuchung wurde gelöscht", "Gegenbuchung löschen");
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show("Ein fehler ist aufgetreten:\r\n" + ex.Message, "Verknüpfung zu Gegenbuchung löschen");
            }
        }

        /// <summary>
        /// Marks every booking of the account read, status 1 and 2 alike, unlike MarkAsRead, which
        /// skips 2. The confirmation names the account by its name, or by its number when the name
        /// is empty. Loaded items are updated in memory and RefreshUnread is raised.
        /// </summary>
        private void UmsReadKonto() {
            string sKonto = "";
            foreach (KontoDaten dat in mKontoliste) {
                if (dat.KontoID == mKontoID) {
                if(String.IsNullOrEmpty (dat.KontoName))
                        sKonto = dat.KontoNummer;
                    else
                        sKonto = dat.KontoName;
                }
            }
            if (MessageBox.Show("Möchten Sie alle Umsätze des Kontos " + sKonto + " als gelesen markieren?" , "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                int iNormal = 0;
                mDB.BeginTrans();
                RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoId = " + mKontoID.ToString() + " AND(LeseStatus = 1" +
                                                    " OR LeseStatus = 2)", mDB);
                rs.MoveFirst();
                while (!rs.EOF) {
                    rs.SetLong("LeseStatus", iNormal);
                    rs.MoveNext();
                }
                rs.Update();
                rs.Close();
                mDB.CommitTrans();
                foreach (MibelixUmsatz ums in aGrid.Items) {
                    if (ums.IsRead > 0) {
                        ums.IsRead = iNormal;
                    }
                }
                if (RefreshUnread != null) RefreshUnread();
            }
        }

        /// <summary>
        /// IDs of the selected bookings in selection order; RefreshRow uses the first one.
        /// </summary>
        public override List<int> SelectedRows {
            get {
                List<int> Selection = new List<int>();
                foreach (MibelixUmsatz ums in mGrid.SelectedItems) {
                    Selection.Add(ums.ID);
                }
                return Selection;
            }
            }
        
        /// <summary>
        /// A copy of the selection, so callers can change the grid selection while iterating over
        /// it.
        /// </summary>
        public List<MibelixUmsatz> SelectedItems {
            
            get {
                List<MibelixUmsatz> Selection = new List<MibelixUmsatz>();
                foreach (MibelixUmsatz ums in mGrid.SelectedItems) {
                    Selection.Add(ums);
                }
                return Selection;
            }
        }


        /// <summary>
        /// Cancels any edit not started by this class (mbEdit false). A changed text in the editing
        /// TextBox is written as Notiz. When Up or Down ended the edit, editing restarts on the
        /// newly selected row in the same column, so notes can be entered row after row.
        /// </summary>
        private void aGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            if (mbEdit == false) {
                e.Cancel = true;
                return;
            }
            TextBox tb = e.EditingElement as TextBox;
            if (tb.Text != mEditTextOld) {
                editUms.Notiz = tb.Text;
                mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
            }
            mbEdit = false;
            if (mKeyDown || mKeyUp) {
                if (editColumn != null) {
                    editUms = (MibelixUmsatz)aGrid.SelectedItem;
                    mEditTextOld = editUms.Notiz;
                    aGrid.BeginEdit();
                    mEditRow = mRow;
                    mEditCol = (aGrid as DataGrid).CurrentColumn.DisplayIndex;
                    mbEdit = true;
                }
                mKeyDown = false;
                mKeyUp = false;
            }
            mEditTextOld = "";

        }

        /// <summary>
        /// On unload, the loaded bookings are marked read unless marking is manual, both record
        /// sets are closed, and the column layout is saved.
        /// </summary>
        private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e) {
            if (!mbUmsReadManual) MarkAllAsRead();
            if (mRSZusatz != null)
                mRSZusatz.Close();
            if (mRS != null)
                mRS.Close();
			SaveColumns();
        }

        /// <summary>
        /// Cleared while txtKat_KeyUp processes a key and set again on each exit path, so a key
        /// that arrives meanwhile is ignored.
        /// </summary>
        bool bAcceptKat = true;

        /// <summary>
        /// Incremental category entry in the picker. sKategorie holds the prefix the user actually
        /// typed; after each key, grdKat.SelectKategorie looks for a matching category, and the
        /// full name is shown with the untyped rest selected. Example: prefix 'Le' matching
        /// 'Lebensmittel' shows that text with selection start 2 and length 10. Escape restores the
        /// old category, Return assigns _KatID, and an emptied box assigns category 0.
        /// </summary>
        private void txtKat_KeyUp(object sender, KeyEventArgs e) {
            if (!bAcceptKat) return;
            bAcceptKat = false;
            if (e.Key == Key.Escape) {
                // Restores the category saved by ShowKategorie only when the booking now has
                // category 0, such as after the box was cleared.
                if (umsKat.Kategorie == 0 && OldKategorie != 0) {
                    umsKat.Kategorie = OldKategorie;
                    umsKat.KatFullName = OldKatFullName;
                    umsKat.KatName = OldKatName;
                }
                 
                ResetKategorie(true);
                bAcceptKat = true;
                return;
            }
            else if (String.IsNullOrEmpty(txtKat.Text)  ) {
                umsKat = aGrid.SelectedItem as MibelixUmsatz;
                // Back and Delete on an empty box do nothing; any other key there clears the
                // category.
                if (e.Key == Key.Back || e.Key == Key.Delete) {
                }
                else
                    if (String.IsNullOrEmpty(txtKat.Text)) {
                    grdKat_GridClicked(mRow, 0);
                    bAcceptKat = true;
                    return;
                }
                sKategorie = "";
                bAcceptKat = true;
            }
            else if (e.Key == Key.Return) {
                if (String.IsNullOrEmpty(txtKat.Text)) {
                    _KatID = 0;
                }
                grdKat_GridClicked(0, _KatID);
                bAcceptKat = true;
            }
            else {
                bool bText = false;
                if (e.Key == Key.Back || e.Key == Key.Delete) {
                    e.Handled = false;
                    bAcceptKat = true;
                    if (String.IsNullOrEmpty(txtKat.Text)) return;
                    bText = true;
                    // Shortens the typed prefix by one character; the completion is then looked up
                    // again.
                    if (sKategorie.Length > 0)
                        sKategorie = sKategorie.Substring(0, sKategorie.Length - 1);

                }
                else if (e.Key == Key.Tab || e.Key == Key.LeftShift || e.Key == Key.RightShift) {
                    bAcceptKat = true;
                    return;
                }
                else if (e.Key == Key.End) {
                    sKategorie = txtKat.Text;
                    bAcceptKat = true;
                    return;
                }
                else if (e.Key == Key.Right) {
                    // Right takes one more character of the shown completion into the prefix, up
                    // to the whole text.
                    if (sKategorie.Length < txtKat.Text.Length)
                        sKategorie = txtKat.Text.Substring(0, sKategorie.Length + 1);
                    else
                        sKategorie = txtKat.Text;
                    bText = true;
                }
                else if (e.Key == Key.Left) {
                    if (sKategorie.Length > 0)
                        sKategorie = txtKat.Text.Substring(0, sKategorie.Length - 1);
                    else {
                        sKategorie = "";
                        bAcceptKat = true;
                        return;
                    }
                    bText = true;
                }
                if (!bText) {
                    if (txtKat.SelectionLength == 0) {
                        sKategorie = txtKat.Text;
                    }
                    else {
                        // With a completion selected: if the prefix is one character shorter than
                        // the text, the whole text is taken; otherwise the key's name is appended,
                        // single letters directly and other keys through GetKey.
                        if(sKategorie.Length == txtKat.Text.Length -1)
                            sKategorie = txtKat.Text;
                        else {
                            if (e.Key.ToString().Length == 1)
                                sKategorie += e.Key.ToString();
                            else
                                sKategorie += GetKey(e.Key);
                        }
                    }
                }

                String sReplKategorie = "";
                if (grdKat.SelectKategorie(sKategorie.ToUpper(), ref sReplKategorie, ref _KatID)) {
                    txtKat.Text = sReplKategorie;
                    txtKat.SelectionStart = sKategorie.Length;
                    txtKat.SelectionLength = txtKat.Text.Length - sKategorie.Length;
                    txtKat.SelectedText = txtKat.Text.Substring(sKategorie.Length);
                }
                bAcceptKat = true;
            }
        }

        private void aGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e) {
        }
        #endregion DataGridEvents
        #endregion Methods
    }
}
