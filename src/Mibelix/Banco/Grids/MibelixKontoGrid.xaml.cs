/*
 * Shows bank accounts in a WPF DataGrid with their balance, as-of date, retrieval controls and
 * bold summary rows: a subtotal after each account group and a grand total as the last row. Fill
 * loads the column layout, subscribes to width changes on four columns, rebuilds the shared row
 * collection _konten from mKontoliste through AddKonten, and then sizes the balance area. The
 * width handler rewrites per-row label texts and widths, and ItemContainerChange repaints the
 * summary rows once their containers exist. Several boolean flags carry state from mouse-down and
 * key handlers to the left-button-up and selection handlers, which decide which GridClicked key
 * and ID to raise. Sorting, context-menu dialogs and checkbox flag toggles all rebuild rows
 * through AddKonten, and CSV export writes _konten as it stands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

using Mibelix.Banco;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

using Forms = System.Windows.Forms;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixKontoGrid : MibelixGridBase
    {
        /// <summary>
        /// Single-click notification. The key is an action string such as "ums", "konto", "abruf",
        /// a popup key or one of the ABRUF_ constants. ID is an account ID, a group value, 0 or -1,
        /// depending on the key.
        /// </summary>
        public delegate void GridClickEventHandler(string key, int ID);
        public event GridClickEventHandler GridClicked;

        /// <summary>
        /// Raised only from the double-click handler, with key "konto" and the ID of the clicked
        /// row, and only when the current column's SortMemberPath is "Konto".
        /// </summary>
        public delegate void GridDoubleClickEventHandler(string key, int ID);
        public event GridDoubleClickEventHandler GridDblClicked;

        /// <summary>
        /// Background for the subtotal and grand-total rows, looked up in Init. TryFindResource
        /// yields null when the resource is absent.
        /// </summary>
        private Brush backbrush;

        /// <summary>
        /// Width of the balance part of each row, set by SetSaldoWidth. The Saldo width handler
        /// subtracts it from the column width and splits what is left in half.
        /// </summary>
        private double mSaldoWidth = 0;
        /// <summary>
        /// Read with bFirstChange in the left-button-up handler. When it is set after the first
        /// change, the click only lowers each column's MinWidth to 1 and raises no event.
        /// </summary>
        private bool bGridResized = false;
        private bool bFirstChange = true;

        /// <summary>
        /// Copy of the SaldoAbrufDatum option, taken at the start of Fill. AddKonten uses it to
        /// prefer SaldoAbruf over SaldoStand for the Stand column.
        /// </summary>
        private bool mbSaldoDatum = false;
        /// <summary>
        /// Every AddSumme call overwrites this with its row's Saldo.ToString(). Because the grand
        /// total is added last, it holds the grand total after AddKonten.
        /// </summary>
        private string msBetragGesamt = "";

        /// <summary>
        /// While set, the next GetKey call clears it and returns an empty key, so no click event
        /// follows.
        /// </summary>
        private bool bHandled = false;
        /// <summary>
        /// Cleared by the checkbox and retrieval-text mouse-down handlers so the following
        /// left-button-up does not treat the press as an ordinary row click. The bAbruf branch and
        /// the final else branch of that handler set it again.
        /// </summary>
        private bool bInvokeEvent = true;
        /// <summary>
        /// Set by the image mouse-down handler. It stops a click in the Aktualisieren column from
        /// raising "ums" on the next left-button-up.
        /// </summary>
        private bool bImageClicked = false;
        /// <summary>
        /// Armed by the retrieval text block. While it is set, SelectionChanged is ignored, and the
        /// next left-button-up raises a retrieval of the marked accounts.
        /// </summary>
        private bool bAbruf = false;
        /// <summary>
        /// Set on each selection change outside a retrieval click. The left-button-up handler
        /// consumes it and raises the event for the clicked cell.
        /// </summary>
        private bool bSelectionChanged = false;
        /// <summary>
        /// Snapshot taken by ZeigeOptions: index 0 is SaldoAbrufDatum and index 1 is AnzKontenIcon.
        /// OnKontoOKClick compares index 0 with the current option.
        /// </summary>
        private List<bool> bOptions = new List<bool>();
        /// <summary>
        /// Set by the Up and Down keys so that the selection change they cause raises GridClicked
        /// for the newly selected row, as a click would.
        /// </summary>
        private bool _doInvokeKeyDown = false;

        /// <summary>
        /// Retrieval keys for GridClicked. GetKey sends the plain forms for clicks on summary rows.
        /// The left-button-up handler sends the "markierte" forms after a press on the retrieval
        /// text block.
        /// </summary>
        private const string ABRUF_GRUPPE = "abrufgruppe";
        private const string ABRUF_GRUPPE_MARK = "abrufgruppemarkierte";
        private const string ABRUF_ALLE = "abrufalle";
        private const string ABRUF_ALLE_MARK = "abrufallemarkierte";

        /// <summary>
        /// Row collection taken from the XAML resources. The handlers cast aGrid.Items to clsKonto
        /// and index it in step with _konten, and they treat its last element as the grand total,
        /// which AddKonten always appends last.
        /// </summary>
        private Konten _konten;
        /// <summary>
        /// True only while SortHandler calls AddKonten.
        /// </summary>
        private bool _mSorting = false;
        /// <summary>
        /// Position in _konten where the next search step starts: one past the last match, or 0
        /// after a search from the start.
        /// </summary>
        private int mSucheRow = 0;
        #region "Constructor"
        /// <summary>
        /// Fill and AddKonten read the account list, and several handlers use the connection that
        /// Initialise supplies, so Initialise has to run before Fill.
        /// </summary>
        public MibelixKontoGrid()
        {
            InitializeComponent();
            Init();
        }

        public void Initialise(List<KontoDaten> kd, MibelixImages Img, Mibelix.Banco.Db.Connection conn)
        {
            mKontoliste = kd;
            Images = Img;
            SQLConnection = conn;
        }

        /// <summary>
        /// Setting Handled to true stops the exception from propagating further after the message
        /// box closes.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string sMessage = FEHLER + e.Exception.ToString();
            MessageBox.Show(sMessage, "MibelixKontoGrid", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        //***************************************************
        private void Init()
        {
            // mGrid and aGrid name the same DataGrid, and the code below uses both names for it.
            this.mGridTyp = eGridTyp.KontoGrid;
            mGrid = aGrid;

            InitializeComponent();
            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();
            mKey = eModus.Konto_Übersicht.ToString();
            // FindResource throws if the "konten" resource is missing, so construction fails
            // without it.
            _konten = (Konten) FindResource("konten");
            // Row backgrounds can only be painted once row containers exist, so the painting waits
            // for the generator's StatusChanged.
            aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
            backbrush = TryFindResource("KontoGridHeaderBackgroundBrush") as Brush;
            // Both keys receive the same brush, so a selected row keeps its colour when the grid
            // loses focus.
            Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            // SortHandler sets e.Handled and rebuilds the rows itself, so the DataGrid never sorts
            // its own view.
            aGrid.Sorting += new DataGridSortingEventHandler(SortHandler);
        }

        #endregion
        #region "Public Sub"
        /// <summary>
        /// The user flag picks grouped or flat printing. Both receive _konten, so the subtotal and
        /// total rows are part of what is printed.
        /// </summary>
        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] sSumme)
        {
            if (Serialiser.CurUser.Option.Flag.KontenGruppiertDrucken)
                MibelixDruck.DruckKontenGruppiert(mGrid, opt, _konten, lColumns, BlockHeader, Header, Footer, sSumme);
            else
                MibelixDruck.DruckKonten(mGrid, opt, _konten, lColumns, BlockHeader, Header, Footer, sSumme);
        }

        /// <summary>
        /// Returns until the generator reports ContainersGenerated. After that it paints every
        /// subtotal row and the last row with the header brush, but only when _konten has rows.
        /// </summary>
        private void ItemContainerChange(object sender, EventArgs e)
        {
            if (aGrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }
            else
            {
                if (_konten.Count > 0)
                {
                    for (int i = 0; i < aGrid.Items.Count; i++)
                    {
                        clsKonto cls = (clsKonto)aGrid.Items[i];
                        if (cls.isZWSumme)
                            SetRowBackgroundColor(i, backbrush, false, false);
                    }
                    // The grand total is painted by position, the last index, because it is not
                    // marked isZWSumme.
                    SetRowBackgroundColor(_konten.Count - 1, backbrush, false, false);
                    // Runs the width handler directly for columns 0, 2, 3 and 4, the same four
                    // that Fill subscribes, so newly generated rows get labels that match the
                    // current widths. The null argument is never read.
                    ColumnWidthPropertyChanged(aGrid.Columns[0], null);
                    ColumnWidthPropertyChanged(aGrid.Columns[2], null);
                    ColumnWidthPropertyChanged(aGrid.Columns[3], null);
                    ColumnWidthPropertyChanged(aGrid.Columns[4], null);
                }
            }
        }
        #endregion
        #region "Set Gridcolumns"
        /// <summary>
        /// Chooses its work by the column's header text and uses Width.DisplayValue as the width.
        /// Any exception ends the handler silently, and then SaveColumns is skipped.
        /// </summary>
        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            try
            {
                DataGridColumn col = (DataGridColumn)sender;
                double actWidth = col.Width.DisplayValue;

                // Konto column: every row receives the same Thickness value for MarginKTO.
                if (col.Header.ToString() == "Konto")
                {
                    Thickness mTh = new Thickness(5, 0, 0, 0);
                    if (actWidth < 190)
                    {
                        mTh = new Thickness(5, 0, 0, 0);
                    }
                    foreach (clsKonto cls in _konten)
                    {
                        cls.MarginKTO = mTh;
                    }
                }
                else if (col.Header.ToString() == "Saldo")
                {
                    // Saldo column: the total row's label is "Gewählte Konten" above 235 and
                    // "Gewählte" otherwise, and subtotal rows copy it. Example: width 300 with
                    // mSaldoWidth 70 gives each row a GewKontenWidth of (300 - 70) / 2 = 115.
                    clsKonto fincls = _konten[_konten.Count - 1];
                    fincls.GewKonten = actWidth > 235 ? "Gewählte Konten" : "Gewählte";

                    double w = (actWidth - mSaldoWidth) / 2;
                    foreach (clsKonto cls in _konten)
                    {
                        cls.GewKontenWidth = w;
                        if (cls.isZWSumme)
                            cls.GewKonten = fincls.GewKonten;
                    }
                }
                else if (col.Header.ToString() == "Aktualisieren")
                {
                    // Aktualisieren column. At width 200: iW = 80, gaW = 60, the icon width = 60,
                    // and the texts are "Konto abrufen" and "Gruppe abrufen". At width 120: iW =
                    // gaW = 60, the icon width is 0, and every label shrinks to "Abruf".
                    clsKonto fincls = _konten[_konten.Count - 1];
                    double iW = actWidth * 0.4;
                    double gaW = actWidth * 0.3;
                    double iAt = gaW;
                    if (actWidth < 150)
                    {
                        iAt = 0;
                        iW = actWidth * 0.5;
                        gaW = iW;
                    }
                    string Abruf = actWidth < 190 ? "Abruf" : "Konto abrufen";
                    string GruppeAbruf = actWidth < 190 ? "Abruf" : "Gruppe abrufen";
                    foreach (clsKonto cls in _konten)
                    {
                        cls.GewKontenAbrWidth = gaW;
                        cls.WidthABR = iW;
                        cls.ImageAKTWidth = iAt;
                        if (cls.isZWSumme)
                        {
                            cls.Abruf = GruppeAbruf;
                            // fincls.GewKontenAbr is only reassigned after this loop, so subtotal
                            // rows take the value from the previous width change.
                            cls.GewKontenAbr = fincls.GewKontenAbr;
                        }
                        else
                            cls.Abruf = Abruf;
                    }
                    // The total row also passes through the loop above, which gives it an account
                    // label. This overrides that label: above 260 "Alle Konten abrufen", above 190
                    // "Alle Konten", otherwise "Alle".
                    if (actWidth > 260)
                        fincls.Abruf = "Alle Konten abrufen";
                    else if (actWidth > 190)
                        fincls.Abruf = "Alle Konten";
                    else
                        fincls.Abruf = "Alle";
                    fincls.GewKontenAbr = actWidth < 310 ? "Gewählte" : "Gewählte Konten";

                }
                else if (col.Header.ToString() == "Aktionen")
                {
                }
                // Reached only when nothing above threw. The column layout is saved on each
                // handled width change and again on Unloaded.
                SaveColumns();
            }
            catch
            {
            }
        }
        #endregion
        #region "Extra-Funktionen, Overrides MibelixGrid"
        /// <summary>
        /// The row argument is ignored, and data becomes the ID of the selected row. With no
        /// selection the index is -1, and the exception is swallowed.
        /// </summary>
        public override void SetRowData(int row, int data)
        {
            try
            {
                var cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                cls.ID = Convert.ToInt32(data);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds a fresh 30×30 options button anchored at the top right. SetColumns adds each new
        /// instance to grd.
        /// </summary>
        private void AddExpandableOptionKonto()
        {
            Exop_Konto = new ExpandableOptions_Konto(this.lColumns, Global.grdCustom);
            Exop_Konto.Margin = new Thickness(0, 0, 0, 0);
            Exop_Konto.Height = 30;
            Exop_Konto.Width = 30;
            Exop_Konto.Cursor = Cursors.Hand;
            Exop_Konto.HorizontalAlignment = HorizontalAlignment.Right;
            Exop_Konto.VerticalAlignment = VerticalAlignment.Top;

            Exop_Konto.BtnOkClicked += OnKontoOKClick;
        }

        /// <summary>
        /// On OK, stores the chosen columns in the grid table and the user's grid settings, then
        /// redisplays them.
        /// </summary>
        private void OnKontoOKClick(object sender, EventArgs e)
        {
            if (Exop_Konto.OK)
            {
                lColumns = Exop_Konto.Spalten;
                this.mGridTable.Columns = lColumns;
                Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                ShowColumns();
            }
            // Fill runs again only when the as-of-date option differs from the snapshot taken in
            // ZeigeOptions. This requires ZeigeOptions to have filled bOptions first.
            if (Option.MibelixOption.Serializer.CurUser.Option.Flag.SaldoAbrufDatum != bOptions[0])
                Fill();

        }

        /// <summary>
        /// Records the option values before the panel opens so that OnKontoOKClick can detect a
        /// change.
        /// </summary>
        public override void ZeigeOptions()
        {
            this.bOptions = new List<bool>();
            bOptions.Add(Option.MibelixOption.Serializer.CurUser.Option.Flag.SaldoAbrufDatum);
            bOptions.Add(Option.MibelixOption.Serializer.CurUser.Option.Flag.AnzKontenIcon);
            ZeigeOptionsKonto();

        }

        /// <summary>
        /// The row argument is ignored. Returns the selected row's ID, or 0 when reading it throws,
        /// for example when nothing is selected.
        /// </summary>
        public override int GetRowData(int row)
        {
            try
            {
                var cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                return cls.ID;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Selects the first row with a matching ID. When no row matches, the selection stays as it
        /// was.
        /// </summary>
        public override void SelectRowWithID(int ID)
        {
            foreach (clsKonto kls in aGrid.Items)
            {
                if (kls.ID == ID)
                {
                    aGrid.SelectedItem = kls;
                    break;
                }
            }
        }

        /// <summary>
        /// Text form of the most recent grand total built by AddKonten.
        /// </summary>
        public string GesamtBetrag
        {
            get { return msBetragGesamt; }
        }

        #endregion
        #region "Fill,Add"
        /// <summary>
        /// The order matters: the column layout comes first, and Fill returns early when
        /// LoadColumns yields null. Next come the width subscriptions, then the rows, and then the
        /// balance width computed from those rows.
        /// </summary>
        public void Fill()
        {
            try
            {
                mbSaldoDatum = Option.MibelixOption.Flag.SaldoAbrufDatum;

                Global.gModus = eModus.Konto_Übersicht;

                GridTable gt = LoadColumns();
                if (gt != null)
                {
                    SetColumns(gt);
                }
                else
                    return;
                // DataGridColumn has no ActualWidth change event, so a property descriptor watches
                // the property on columns 0, 2, 3 and 4. Column 1 is not watched.
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
                DataGridColumn dc = aGrid.Columns[0];
                dpd.AddValueChanged(dc, ColumnWidthPropertyChanged);

                dc = aGrid.Columns[2];
                dpd.AddValueChanged(dc, ColumnWidthPropertyChanged);

                dc = aGrid.Columns[3];
                dpd.AddValueChanged(dc, ColumnWidthPropertyChanged);

                dc = aGrid.Columns[4];
                dpd.AddValueChanged(dc, ColumnWidthPropertyChanged);

                AddKonten();

                // SetSaldoWidth measures the rows AddKonten just built, so it must run after
                // AddKonten.
                SetSaldoWidth();

                // An empty grid gets an info row. Otherwise row details are collapsed.
                if (aGrid.Items.Count < 1)
                {
                    InsertInfoRow();
                }
                else
                {
                    mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
                }
                aGrid.Items.Refresh();
                bGridResized = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "MibelixKontoGrid:Fill");
            }
        }

        /// <summary>
        /// Rebuilds _konten from mKontoliste. Flagged accounts are skipped, foreign balances are
        /// converted for the totals, and when grouping is on, a subtotal is placed after each group
        /// and a grand total at the end. GruppeSort numbers the blocks in order.
        /// </summary>
        public void AddKonten()
        {
            try
            {
                bool isSum = false;
                bool AutoAbruf = false;
                int iGruppeLast = -1;
                int iGruppeZWSum = 0;
                int iRow = 0;
                int mSumSort = 0;
                double dSumKonten = 0F;
                double dSumAlle = 0F;
                bool bZWSum = false;
                // Grouping needs both the licensed function and the user's flag.
                bool bGruppeNeu = Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.KontenGruppieren) && Option.MibelixOption.Serializer.CurUser.Option.Flag.KontenGruppieren;
                //*** don't change visibility of icon
                Visibility visIcon = Visibility.Visible;

                // The summary rows are removed as well, because the whole list is rebuilt.
                _konten.Clear();

                // During SortHandler's rebuild, mKontoliste has already been ordered by
                // SortHandler (group first), so it is not re-sorted by group here.
                if (!_mSorting)
                    if (bGruppeNeu)
                        mKontoliste = mKontoliste.OrderBy(si => si.Gruppe).ToList();

                // iRow counts every entry, hidden ones included, so cls.Index is a position in
                // mKontoliste. iGruppeZWSum counts only the visible accounts.
                foreach (KontoDaten kd in mKontoliste)
                {
                    // Accounts with bit 1 set get no row at all.
                    if ((kd.KontoFlags & 1) == 0)
                    {
                        if (bGruppeNeu)
                        {
                            // A subtotal is added when the group changes between visible accounts.
                            // Example with groups 1, 1, 2: the group 1 rows get GruppeSort 0, the
                            // subtotal gets 1, the group 2 rows get 2, the closing subtotal gets 3
                            // and the total gets 4.
                            if (iGruppeLast != -1)
                            {
                                if (iGruppeLast != kd.Gruppe)
                                {
                                    mSumSort++;
                                    AddSumme(dSumKonten, true, iGruppeLast, mSumSort);
                                    dSumKonten = 0;
                                    bZWSum = true;
                                    mSumSort++;
                                }
                            }
                            iGruppeLast = kd.Gruppe;
                        }
                        else
                            iGruppeLast = 0;
                        // Both rights are checked per account ID. The first controls whether the
                        // balance is shown and summed, the second whether retrieval controls
                        // appear.
                        isSum = Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.Kontosumme, kd.KontoID);
                        AutoAbruf = Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.AutomatischerAbruf, kd.KontoID);
                        clsKonto cls = new clsKonto();

                        cls.ID = kd.KontoID;
                        cls.Aktion = "Auswahl Aktionen";
                        cls.Kontoname = kd.KontoName;
                        if (isSum)
                        {
                            // Foreign three-letter currencies keep the raw text for display, while
                            // Saldo holds the converted value used by the totals. Example: a value
                            // of 100 at rate 0.9 gives Saldo 90. A rate of 0 is treated as 1.
                            cls.Währung = kd.Saldo != "" ? kd.KontoWährung : "";
                            if (cls.Währung != "EUR" && cls.Währung.Length == 3)
                            {
                                double dKurs = Serialiser.Kurs(cls.Währung);
                                if (dKurs == 0)
                                    dKurs = 1;
                                cls.Saldo = MibelixProcs.BetragWert(kd.Saldo) * dKurs;
                                cls.SaldoShow = kd.Saldo;
                            }
                            else
                            {
                                cls.Saldo = MibelixProcs.BetragWert(kd.Saldo);
                                cls.SaldoShow = MibelixProcs.FormatBetragOut(cls.Saldo);
                            }
                        }
                        else
                        {
                            // Without the right, the balance counts as 0 and shows the
                            // placeholder, which CSV export writes as empty fields.
                            cls.Saldo = 0;
                            cls.SaldoShow = Global.BETRAG_NO_SHOW;
                            cls.Währung = "";
                        }
                        cls.IsSaldoNegative = cls.Saldo < 0;
                        // The retrieval date is used only when the option is on and the account
                        // has one.
                        if (mbSaldoDatum && kd.SaldoAbruf != "")
                        {
                            cls.Stand = kd.SaldoAbruf;
                        }
                        else
                        {
                            cls.Stand = kd.SaldoStand;
                        }
                        cls.Icon = kd.Icon;
                        cls.ShowIcon = visIcon;
                        // Flag bit 4 removes an account from the totals even when the right
                        // exists. Only isSumme rows add to dSumKonten and dSumAlle.
                        cls.isSumme = isSum && ((kd.KontoFlags & 4) == 0);
                        if (cls.isSumme & isSum)
                        {
                            dSumKonten += cls.Saldo;
                            dSumAlle += cls.Saldo;
                        }
                        // Flag bit 32 turns off automatic retrieval for the account.
                        cls.AutoAbruf = AutoAbruf && ((kd.KontoFlags & 32) == 0);
                        // Retrieval is offered only with the auto-retrieval right and a type other
                        // than Kasse and Depot. Factoring is always excluded. Because ShowAbruf
                        // copies ShowCheck, GetKey returns "" for these rows.
                        if (!(AutoAbruf && kd.KontoTyp != mibelixKontoTyp.Kasse && kd.KontoTyp != mibelixKontoTyp.Depot) || kd.KontoTyp == mibelixKontoTyp.Factoring)
                        {
                            cls.Abruf = "";
                            cls.ShowCheck = Visibility.Hidden;
                            cls.KontoToolTip = null;
                            cls.SaldoToolTip = null;
                        }
                        else
                        {
                            cls.Abruf = "Konto abrufen";
                            cls.ShowCheck = Visibility.Visible;
                        }
                        cls.IsOnlineKonto = kd.IsOnlineKonto;
                        cls.Typ = kd.KontoTyp;
                        // This uses the width left by the previous SetSaldoWidth. Only Fill
                        // recomputes it after a rebuild.
                        cls.SaldoWidth = this.mSaldoWidth;
                        cls.GewKontenWidth = 90;
                        cls.Gruppe = iGruppeLast;
                        cls.GruppeSort = mSumSort;
                        cls.Flag = kd.KontoFlags;
                        // Index points into mKontoliste and is used by UpdateKontoFlag. Row counts
                        // only the visible accounts.
                        cls.Index = iRow;
                        cls.IBAN = kd.IBAN;
                        cls.BIC = kd.BIC;
                        cls.Bold = FontWeights.Regular;
                        cls.ShowAkt = Visibility.Visible;
                        cls.Gesamtsumme = Visibility.Collapsed;
                        cls.ShowAbruf = cls.ShowCheck;
                        cls.GewKonten = "";
                        cls.Row = iGruppeZWSum;

                        _konten.Add(cls);

                        iGruppeZWSum++;
                    }
                    iRow++;
                }
                // A closing subtotal appears only if at least one group change occurred. A single
                // group gets no subtotal.
                if (bZWSum && bGruppeNeu)
                    AddSumme(dSumKonten, true, iGruppeLast, mSumSort = mSumSort + 1);
                mSumSort++;
                // The grand total is appended even when no account is visible.
                AddSumme(dSumAlle, false, iGruppeLast, mSumSort);
            }
            catch (Exception exc)
            {
                // After an error the rows added so far remain in _konten.
                MessageBox.Show(FEHLER + exc.Message, "MibelixKontoGrid:AddKonten");
            }
        }

        /// <summary>
        /// Builds a bold summary row. Subtotals are labelled "Zwischensaldo " and the total
        /// "Gesamtsaldo". Its retrieval area stays visible, so GetKey can map clicks on it.
        /// </summary>
        private void AddSumme(double dBetrag, bool bZwischensumme, int Gruppe, int GruppeSort)
        {
            clsKonto cls = new clsKonto();
            if (bZwischensumme)
            {
                cls.Kontoname = "Zwischensaldo ";
                cls.Aktion = "";
                cls.Abruf = "Gruppe Konten";
            }
            else
            {
                cls.Kontoname = "Gesamtsaldo";
                cls.Aktion = "";
                cls.Abruf = "Alle Konten";
            }
            cls.Saldo = dBetrag;
            cls.SaldoShow = MibelixProcs.FormatBetragOut(dBetrag);
            cls.IsSaldoNegative = cls.Saldo < 0;
            // The currency is fixed at EUR because foreign balances are converted before they are
            // summed.
            cls.Währung = "EUR";

            cls.Icon = "Summe";
            cls.AutoAbruf = false;
            cls.ShowCheck = Visibility.Hidden;
            cls.isZWSumme = bZwischensumme;
            cls.Bold = FontWeights.Bold;
            cls.Gruppe = Gruppe;
            cls.GruppeSort = GruppeSort;
            cls.Gesamtsumme = Visibility.Visible;
            cls.ShowAkt = Visibility.Collapsed;
            cls.ShowCheck = Visibility.Collapsed;
            cls.ShowAbruf = Visibility.Visible;
            cls.GewKonten = "Gewählte Konten";
            cls.KontoToolTip = null;
            cls.SaldoToolTip = null;
            if (bZwischensumme)
            {
                cls.AbrufToolTip = "Klicken Sie hier, um alle Konten dieser Gruppe zu aktualisieren";
                cls.AlleGewAbrufToolTip = "Klicken Sie hier, um alle angewählten Konten dieser Gruppe zu aktualisieren";
            }
            else
                cls.AbrufToolTip = "Klicken Sie hier, um alle Konten zu aktualisieren";
            // This is double.ToString, not the formatted display text.
            msBetragGesamt = cls.Saldo.ToString();
            cls.SaldoWidth = mSaldoWidth;
            // Unlike account rows, a summary row's Row is its position in _konten.
            cls.Row = _konten.Count;
            _konten.Add(cls);
        }

        /// <summary>
        /// Called after an account's isSumme changes. It recomputes the subtotal of that account's
        /// group and the grand total from the rows currently in the grid, then refreshes the grid.
        /// Any error is swallowed.
        /// </summary>
        private void UpdateGruppeZwischensumme(clsKonto cls)
        {
            try
            {
                // The parameter is reused as a loop variable, so the group value is saved first.
                int iGrp = cls.Gruppe;
                double dSumme = 0;

                int i = 0;
                for (; i < aGrid.Items.Count; i++)
                {
                    cls = (clsKonto)aGrid.Items[i];
                    if (iGrp == cls.Gruppe)
                    {
                        if (cls.isSumme)
                            dSumme += cls.Saldo;
                    }
                }
                // Only the first subtotal row with the same Gruppe receives the new sum.
                i = 0;
                for (; i < aGrid.Items.Count; i++)
                {
                    cls = (clsKonto)aGrid.Items[i];
                    if (iGrp == cls.Gruppe)
                    {
                        if (cls.isZWSumme)
                        {
                            cls.Saldo = dSumme;
                            cls.SaldoShow = dSumme.ToString();
                            break;
                        }
                    }
                }
                // The grand total is recalculated over every isSumme row, regardless of group.
                dSumme = 0;
                foreach (clsKonto ko in aGrid.Items)
                {
                    if (ko.isSumme)
                        dSumme += ko.Saldo;
                }
                // The last item is assumed to be the grand total.
                cls = (clsKonto)aGrid.Items[aGrid.Items.Count - 1];
                cls.Saldo = dSumme;
                cls.SaldoShow = dSumme.ToString();
                cls.IsSaldoNegative = cls.Saldo < 0;
                aGrid.Items.Refresh();
            }
            catch
            { }
        }

        //***********************************************************************
        private void SetColumns(GridTable gt)
        {
            // Applies a stored layout. Each configured column, taken in Index order, is matched to
            // the grid column whose SortMemberPath equals its Binding, and that column gets its
            // display position, visibility and width. The column named as the sort column is
            // remembered in mCol.
            try
            {
                bool bVis = false;

                mbExtendLastCol = gt.ExtendLastCol;
                msColSort = gt.SortCol;
                mbColSortAsc = gt.SortDirection == SORT_ASC;
                this.lColumns = gt.Columns;
                int i = 0;

                //DataTable
                mTable = new DataTable();

                // A new options button is created and added to grd on every call.
                AddExpandableOptionKonto();
                grd.Children.Add(Exop_Konto);

                // The list is sorted by Index so that display positions are assigned in order.
                List<GridColumn> list = lColumns.OrderBy(si => si.Index).ToList();
                lColumns = list;

                mCol = null;
                aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

                foreach (GridColumn col in lColumns)
                {
                    // Bit 1 of the column flag makes the column visible. Otherwise it is set to
                    // Hidden.
                    bVis = (col.Flag & 1) == 1;
                    mTable.Columns.Add(col.Binding, typeof(string));
                    foreach (DataGridColumn dc in aGrid.Columns)
                    {
                        dc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, 2, true);
                        i = 0;
                        if (dc.SortMemberPath == col.Binding)
                        {
                            dc.DisplayIndex = col.Index;
                            dc.Visibility = bVis ? Visibility.Visible : Visibility.Hidden;

                            // When the layout extends the last column, the star unit is used for
                            // it instead of the stored unit.
                            if (mbExtendLastCol && i == lColumns.Count() - 1)
                            {
                                dc.Width = new DataGridLength(col.Width, DataGridLengthUnitType.Star);
                            }
                            else
                            {
                                dc.Width = new DataGridLength(col.Width, col.WidthUnit);
                            }
                            // The sort column is matched by header text, not by binding.
                            if (dc.Header.ToString() == msColSort)
                                mCol = dc;
                            break;
                        }
                        i++;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(FEHLER + exc.Message, "MibelixKontoGrid:SetColumns");
            }
        }

        /// <summary>
        /// Takes the largest absolute Saldo in the grid, summary rows included, and steps it to a
        /// width between 50 and 90. It then scales by font size relative to 12 and applies the
        /// result to every row.
        /// </summary>
        private void SetSaldoWidth()
        {
            double dSaldoMax = 0;
            double dFontRatio;
            foreach (clsKonto kk in aGrid.Items)
            {
                if (dSaldoMax < Math.Abs(kk.Saldo))
                    dSaldoMax = Math.Abs(kk.Saldo);
            }

            // Example: font size 15 gives a ratio of 1.25, so a maximum of 25000, which maps to
            // 70, ends up as 87.5.
            dFontRatio = Global.grdCustom.FontSize / 12;

            if (dSaldoMax > 1000000)
                mSaldoWidth = 90;
            else if (dSaldoMax > 100000)
                mSaldoWidth = 80;
            else if (dSaldoMax > 10000)
                mSaldoWidth = 70;
            else if (dSaldoMax > 1000)
                mSaldoWidth = 60;
            else
                mSaldoWidth = 50;

            mSaldoWidth = mSaldoWidth * dFontRatio;

            foreach (clsKonto kk in aGrid.Items)
            {
                kk.SaldoWidth = mSaldoWidth;
            }
        }
        #endregion
        #region "Eventhandling"
        //***********************************************************************
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
        }

        /// <summary>
        /// Toggles direction from the column's current state, but sorts the source list rather than
        /// the view, always by group first so subtotal rows stay correct, and then rebuilds via
        /// AddKonten. e.Handled is set, so DataGrid does not also sort its view.
        /// </summary>
        private void SortHandler(object sender, DataGridSortingEventArgs e)
        {
            // Each click cycles the column's direction: none becomes ascending, ascending becomes
            // descending, and descending becomes ascending again.
            ListSortDirection? direction = e.Column.SortDirection;
            if (direction == null)
                direction = ListSortDirection.Ascending;
            else if (direction == ListSortDirection.Ascending)
                direction = ListSortDirection.Descending;
            else
                direction = ListSortDirection.Ascending;

            // Only Konto, Stand and Saldo reorder the list. Other headers still toggle the
            // direction and rebuild the rows in the current order.
            if (e.Column.Header.ToString() == "Konto")
            {
                if (direction == ListSortDirection.Ascending)
                {
                    List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenBy(si => si.KontoName).ToList();
                    mKontoliste = list;
                }
                else
                {
                    List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenByDescending(si => si.KontoName).ToList();
                    mKontoliste = list;
                }
            }
            else if (e.Column.Header.ToString() == "Stand")
            {
                if (direction == ListSortDirection.Ascending)
                {
                    // SaldoStand is compared as text.
                    List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenBy(si => si.SaldoStand).ToList();
                    mKontoliste = list;
                }
                else
                {
                    List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenByDescending(si => si.SaldoStand).ToList();
                    mKontoliste = list;
                }
            }
            else if (e.Column.Header.ToString() == "Saldo")
            {
                if (direction == ListSortDirection.Ascending)
                {
                    // Ascending compares the numeric value from BetragWert.
                    List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenBy(si => MibelixProcs.BetragWert(si.Saldo)).ToList();
                    mKontoliste = list;
                }
                else
                {
                    // Descending compares text: longer texts first, then the texts themselves. For
                    // example "1000" comes before "999".
                    List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenByDescending(si => si.Saldo.Length).ThenByDescending(si => si.Saldo).ToList();
                    mKontoliste = list;
                }
            }
            // The direction is stored on the column so the next click toggles it, and Handled
            // stops the DataGrid from sorting its view as well.
            e.Column.SortDirection = direction;
            e.Handled = true;
            _mSorting = true;
            AddKonten();
            _mSorting = false;
            aGrid.Items.Refresh();
        }
        /// <summary>
        /// A chain of flag checks. A resize ends the click. The Aktionen column opens the popup. A
        /// non-default cursor raises GetKey's result. A pending selection change raises "ums" or
        /// the key from GetKey. A retrieval press raises a marked retrieval. Otherwise events are
        /// only re-enabled.
        /// </summary>
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Removes the menu from a previous right-click so that a left-click does not open it.
            aGrid.ContextMenu = null;
            if (bGridResized && !bFirstChange)
            {
                foreach (DataGridColumn dc in aGrid.Columns)
                {
                    dc.MinWidth = 1;
                }
                bGridResized = false;
                return;
            }
            else
            {
                bGridResized = false;
                bFirstChange = false;
                // After opening the popup, column 0 becomes current so the Aktionen column is not
                // left as the current cell.
                if (aGrid.CurrentCell.Column != null && bInvokeEvent)
                {
                    if (aGrid.CurrentCell.Column.Header.ToString() == "Aktionen")
                    {
                        ShowPopup();
                        aGrid.CurrentColumn = aGrid.Columns[0];
                        return;
                    }
                }
                // This branch runs when events are not suppressed and the Windows Forms current
                // cursor is anything other than the default.
                if (bInvokeEvent && System.Windows.Forms.Cursor.Current != System.Windows.Forms.Cursors.Default)
                {
                    if (!IsKtoRow(sender, e.OriginalSource as DependencyObject))
                        return;

                    int mId = 0;
                    string k = GetKey(ref mId);
                    if (k != "")
                        GridClicked?.Invoke(k, mId);
                }
                else
                if (bSelectionChanged)
                {
                    bSelectionChanged = false;
                    if (!IsKtoRow(sender, e.OriginalSource as DependencyObject))
                        return;

                    if (aGrid.CurrentCell.Column != null)
                    {
                        // A click in Aktualisieren raises "ums" only when the cursor is not the
                        // hand and the image was not pressed.
                        if (aGrid.CurrentCell.Column.Header.ToString() == "Aktualisieren" && System.Windows.Forms.Cursor.Current != System.Windows.Forms.Cursors.Hand && !bImageClicked)
                        {
                            bImageClicked = false;
                            var cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];

                            GridClicked?.Invoke("ums", cls.ID);
                            return;
                        }
                        else if (aGrid.CurrentCell.Column.Header.ToString() == "Aktion")
                        {
                            return;
                        }
                    }
                    bImageClicked = false;
                    int mId = 0;
                    string k = GetKey(ref mId);
                    if (k != "")
                        GridClicked?.Invoke(k, mId);

                }
                else
                if (bAbruf)
                {
                    // Subtotal rows send the integer (Gruppe - 1) / 2; for example, group 5 gives
                    // 2. Every other row sends -1 with the all-accounts key.
                    bAbruf = false;
                    var cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    if (cls.isZWSumme)
                    {
                        GridClicked?.Invoke(ABRUF_GRUPPE_MARK, (cls.Gruppe - 1) / 2);
                    }
                    else
                    {
                        GridClicked?.Invoke(ABRUF_ALLE_MARK, -1);
                    }
                    bInvokeEvent = true;
                }
                else
                    bInvokeEvent = true;
            }
        }

        //************************************************************
        private void aGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the right button outside any row clears the menu. On a row, it builds the
            // popup for the selection.
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null)
            {
                aGrid.ContextMenu = null;
                return;
            }
            else
                ShowPopup();
        }

        /// <summary>
        /// Selects the row under the pointer on button-down, so the popup built on button-up
        /// describes that row.
        /// </summary>
        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null) return;

            aGrid.SelectedItem = row.Item;
        }

        //************************************************************
        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks inside a row count.
            if (!IsKtoRow(sender, e.OriginalSource as DependencyObject))
                return;

            DataGridColumn dgc = aGrid.CurrentCell.Column;
            if (dgc != null)
            {
                // The Konto column is identified by its SortMemberPath.
                if (dgc.SortMemberPath == "Konto")
                {
                    clsKonto mkonto = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    if (mkonto != null)
                    {
                        GridDblClicked?.Invoke("konto", mkonto.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Handles popup keys. With a row selected, iban and bic copy to the clipboard and stop.
        /// gruppe, sichtbar, Kurs and strgc are handled here. Any other key is forwarded with the
        /// selected row's ID, but only when that ID is not 0.
        /// </summary>
        private void Popup_Clicked(string Key)
        {
            if (Key == "") return;
            int mId = 0;
            if (aGrid.SelectedIndex > -1)
            {
                var mkonto = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                mId = mkonto.ID;
                if (Key == "iban" || Key == "bic")
                {
                    if (Key == "iban")
                        MibelixProcs.SetClipboardText(mkonto.IBAN);
                    else
                        MibelixProcs.SetClipboardText(mkonto.BIC);
                    return;
                }
            }
            if (Key == "gruppe")
            {
                KontenGruppieren();
            }
            else
            if (Key == "sichtbar")
            {
                SetSichtbareKonten();
            }
            else
            if (Key == "Kurs")
            {
                SetUmrechnungsKurs();
            }
            else
            if (Key == "strgc")
            {
                STRGC();
            }
            else
            if (Key != "" && mId != 0)
                GridClicked?.Invoke(Key, mId);


        }

        /// <summary>
        /// Arms the retrieval click. The selection change caused by this press is then ignored, and
        /// the left-button-up raises the marked retrieval.
        /// </summary>
        private void MibelixTextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bInvokeEvent = false;
            bAbruf = true;
            bSelectionChanged = false;
        }

        /// <summary>
        /// Toggles the checkbox by hand and sets Handled, so the default toggle does not run as
        /// well. A null state becomes false.
        /// </summary>
        private void chkAutoAbruf_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bInvokeEvent = false;
                MibelixCheckBox chk = (MibelixCheckBox)sender;
                if (chk == null) return;
                // Checked clears bit 32, which allows automatic retrieval again. Unchecked sets
                // it.
                chk.IsChecked = !chk.IsChecked;
                if (chk.IsChecked == null)
                    chk.IsChecked = false;
                var cls = (clsKonto)chk.DataContext;
                UpdateKontoFlag(32, (bool)chk.IsChecked, cls);

                cls.AutoAbruf = !cls.AutoAbruf;
                e.Handled = true;
            }
            catch { }
        }

        private void chkAutoAbruf_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// True when the event source lies inside a DataGridRow. As a side effect, it records the
        /// selected index in mRow, which the image and balance handlers read.
        /// </summary>
        private bool IsKtoRow(object sender, DependencyObject eSource)
        {
            try
            {
                DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, eSource) as DataGridRow;
                if (row == null)
                    return false;
                mRow = mGrid.SelectedIndex;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern for bit 4. Checked clears the bit so the account counts in the totals
        /// again, and then the totals are recomputed.
        /// </summary>
        private void chkIsSumme_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bInvokeEvent = false;
            MibelixCheckBox chk = (MibelixCheckBox)sender;
            if (chk == null) return;

            chk.IsChecked = !chk.IsChecked;
            if (chk.IsChecked == null)
                chk.IsChecked = false;
            try
            {
                var cls = (clsKonto)chk.DataContext;
                UpdateKontoFlag(4, (bool)chk.IsChecked, cls);

                cls.isSumme = !cls.isSumme;

                // Handled is set even if the update threw, so the checkbox never toggles itself.
                UpdateGruppeZwischensumme(cls);
            }
            catch { }
            e.Handled = true;
        }


        /// <summary>
        /// Remembers the selected row, opens the grouping dialog, and on OK reloads the accounts
        /// through MibelixKonten. It then rebuilds the rows and reselects the same ID.
        /// </summary>
        public bool KontenGruppieren()
        {
            if (!Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.KontenGruppieren, true)) return false;


            clsKonto cls = (clsKonto)aGrid.SelectedItem;

            frmKontoGruppe frm = new frmKontoGruppe(mKontoliste, mDB);
            frm.ShowDialog();
            if (frm.DialogResult.Value)
            {
                MibelixKonten kt = new MibelixKonten(mDB);
                mKontoliste = kt.Items;
                AddKonten();
                if (cls != null)
                    SelectRowWithID(cls.ID);
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Same flow for the visible-accounts dialog: reload on OK, rebuild, and reselect by ID.
        /// </summary>
        public void SetSichtbareKonten()
        {
            clsKonto cls = (clsKonto)aGrid.SelectedItem;

            frmKontoSichtbar frm = new frmKontoSichtbar(mKontoliste, mDB);
            frm.ShowDialog();
            if (frm.DialogResult.Value)
            {
                MibelixKonten kt = new MibelixKonten(mDB);
                mKontoliste = kt.Items;
                AddKonten();
                if (cls != null)
                    SelectRowWithID(cls.ID);
            }
            else
            {
            }
        }

        /// <summary>
        /// Needs a selected row, whose currency is passed to the rate dialog.
        /// </summary>
        private void SetUmrechnungsKurs()
        {
            clsKonto cls = (clsKonto)aGrid.SelectedItem;
            if (cls == null)
                return;
            frmUmrechnung frm = new frmUmrechnung(cls.Währung);
            frm.ShowDialog();
            if (frm.DialogResult.Value)
            {
                // AddKonten reads rates through Serialiser.Kurs, so rebuilding recomputes the
                // converted balances and totals.
                AddKonten();
                SelectRowWithID(cls.ID);
            }
        }
        #endregion
        #region "GetKey, Popup, ..."
        /// <summary>
        /// Maps the current cell to a key and an ID. Konto gives ("ums", ID). The retrieval columns
        /// give ("abrufgruppe", Gruppe) on a subtotal, ("abrufalle", 0) when the ID is below 1, and
        /// ("abruf", ID) otherwise. Any other column gives ("konto", ID).
        /// </summary>
        private string GetKey(ref int ID)
        {
            if (bHandled)
            {
                bHandled = false;
                return "";
            }
            string k = "";
            ID = 0;

            DataGridColumn dgc = aGrid.CurrentCell.Column;
            if (dgc == null)
                return k;

            switch (dgc.SortMemberPath)
            {
                case "Konto":
                    k = "ums";
                    clsKonto cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    ID = cls.ID;
                    break;
                case "Abruf":
                case "Aktualisieren":
                    cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    // Rows whose retrieval area is hidden produce no event.
                    if (cls.ShowAbruf != Visibility.Visible)
                        return "";
                    if (cls.isZWSumme)
                    {
                        k = ABRUF_GRUPPE;
                        ID = cls.Gruppe;
                    }
                    else if (cls.ID < 1)
                    {
                        k = ABRUF_ALLE;
                        ID = 0;
                    }
                    else
                    {
                        // An account row with an empty Abruf text gets an empty key, although ID
                        // is still set.
                        if (cls.Abruf != "")
                            k = "abruf";
                        ID = cls.ID;
                    }
                    break;
                default:
                    cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    k = "konto";
                    ID = cls.ID;
                    break;
            }
            bHandled = false;
            return k;
        }

        /// <summary>
        /// Builds a new context menu for the selected row each time. The first entry and the
        /// payment entries depend on the account type, and the rate entry appears only for foreign
        /// three-letter currencies.
        /// </summary>
        private void ShowPopup()
        {
            clsKonto cls = (clsKonto)aGrid.SelectedItem;
            if (cls != null)
            {
                MibelixContextMenu cm = new MibelixContextMenu(Popup_Clicked);
                if (cls.Typ == mibelixKontoTyp.hbciDepot || cls.Typ == mibelixKontoTyp.Depot)
                    cm.AddMenu("Depot anzeigen", "umsanzeigen");
                else
                    if (cls.Typ == mibelixKontoTyp.Factoring)
                    cm.AddMenu("Rechnungen anzeigen", "umsanzeigen");
                else
                    cm.AddMenu("Umsätze anzeigen", "umsanzeigen");
                //************************************************
                if (cls.IsOnlineKonto && cls.Typ != mibelixKontoTyp.Brief && cls.Typ != mibelixKontoTyp.hbciDepot)
                {
                    cm.AddMenu("Zahlung erstellen", "zahlung");
                }
                else
                if (cls.Typ == mibelixKontoTyp.Kasse)
                {
                    cm.AddMenu("Einzahlung erstellen", "Einz");
                    cm.AddMenu("Auszahlung erstellen", "Ausz");
                }
                // The query-settings entry is offered for every online account, including types
                // that get no payment entry.
                if (cls.IsOnlineKonto)
                    cm.AddMenu("Konto-Abfrage einstellen", "abfrage");

                if (cls.Währung != "EUR" && cls.Währung.Length == 3)
                {
                    cm.AddSeparator();
                    cm.AddMenu("Umrechnungskurs eingeben", "Kurs");
                }

                cm.AddSeparator();
                cm.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");

                cm.AddSeparator();
                // Parallel arrays: an empty entry at an index adds a separator, and any other
                // entry adds the menu text with the key at the same index.
                string[] smen = { "IBAN in Zwischenablage kopieren", "BIC in Zwischenablage kopieren", "", "Kontenverwaltung", "Sichtbare Konten wählen", "Konten gruppieren", "", "Export" };
                string[] skey = { "iban", "bic", "", "verwalt", "sichtbar", "gruppe", "", "export" };
                for (int i = 0; i < smen.Length; i++)
                {
                    if (smen[i] == "")
                        cm.AddSeparator();
                    else
                        cm.AddMenu(smen[i], skey[i]);
                }

                aGrid.ContextMenu = cm.GetContextMenu;
                aGrid.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Example: Flag 37 with iFlag 4 and bAdd true gives 37 &amp; (0xffffff - 4) = 33, which
        /// clears the bit. With bAdd false the bit is set instead.
        /// </summary>
        private void UpdateKontoFlag(int iFlag, bool bAdd, clsKonto cls)
        {
            int mId = cls.ID;
            int mFl = cls.Flag;
            if (!bAdd)
                mFl |= iFlag;
            else
                mFl &= (0xffffff - iFlag);

            // cls.Index is the account's position in mKontoliste from the last AddKonten, so the
            // list entry and the row change together.
            mKontoliste[cls.Index].KontoFlags = mFl;
            cls.Flag = mFl;
            mDB.Execute("Update Konten set Flags = " + mFl + " where ID = " + mId);
        }
        #endregion

        private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
        {
            SaveColumns();
        }

        /// <summary>
        /// Ignored during a retrieval press. Otherwise it marks the change for the left-button-up
        /// handler, and after an Up or Down key it raises the click event right away.
        /// </summary>
        private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bAbruf)
                return;
            bSelectionChanged = true;

            if (_doInvokeKeyDown)
            {
                int mId = 0;
                string k = GetKey(ref mId);
                if (k != "")
                    GridClicked?.Invoke(k, mId);
                _doInvokeKeyDown = false;
            }
        }

        /// <summary>
        /// The search dialog calls CallBackKonten for each search step.
        /// </summary>
        public void SearchKonten()
        {
            frmSuche frm = new frmSuche(CallBackKonten);
            frm.ShowDialog();
        }

        /// <summary>
        /// Continues from mSucheRow and matches by substring, upper-casing when case does not
        /// matter. Summary rows are searched as well. There is no wrap-around, so it returns false
        /// once no later row matches.
        /// </summary>
        public bool CallBackKonten(bool CaseSensitive, string Text, bool FromStart)
        {
            if (FromStart)
            {
                mSucheRow = 0;
            }
            // The exit text closes the search state, so F3 no longer continues the search.
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }

            if (!CaseSensitive)
                Text = Text.ToUpper();
            int iRow = _konten.Count;
            string zw = "";
            clsKonto cls = new clsKonto();
            for (int i = mSucheRow; i < iRow; i++)
            {
                cls = _konten[i];
                zw = CaseSensitive ? cls.Kontoname : cls.Kontoname.ToUpper();

                // _konten and mGrid.Items are indexed alike, so i locates the same row in both.
                if (zw.IndexOf(Text) > -1)
                {
                    mSucheRow = i + 1;
                    object item = mGrid.Items[i];
                    mGrid.SelectedItem = cls;
                    mGrid.ScrollIntoView(item);
                    DataGridRow row = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null)
                        row.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for a target file, starting in the last export folder. It asks before overwriting
        /// an existing file, writes the file, and stores the folder after a successful write.
        /// </summary>
        public bool ExportCSV()
        {
            try
            {
                string sSavedDir = "";
                Serialiser = Option.MibelixOption.Serializer;
                if (Serialiser != null)
                    sSavedDir = Serialiser.CurUser.Option.Setting.ExCSVPath;

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.DefaultExt = ".csv";
                dlg.Filter = "CSV Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
                if (sSavedDir.Length > 0)
                    dlg.InitialDirectory = sSavedDir;
                // An unset or missing folder falls back to the current directory.
                if (!System.IO.Directory.Exists(dlg.InitialDirectory))
                    dlg.InitialDirectory = System.IO.Directory.GetCurrentDirectory();

                dlg.CheckFileExists = false;
                if (dlg.ShowDialog() != true)
                {
                    return false;
                }
                if (System.IO.File.Exists(dlg.FileName))
                {
                    if (MessageBox.Show("Die Datei '" + dlg.FileName + "' existiert bereits!\r\nSoll Sie überschrieben werden?", "Export", MessageBoxButton.YesNo) == MessageBoxResult.No) return false;

                }
                bool bRet = SaveGridToFile(dlg.FileName);
                if (bRet)
                {
                    MessageBox.Show("Die Datei '" + dlg.FileName + "' wurde erfolgreich erstellt.", "CSV Export");
                    if (Serialiser != null)
                        Serialiser.CurUser.Option.Setting.ExCSVPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(FEHLER + exc.Message, "Export in CSV Format");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one semicolon-separated line per row of _konten, in the system default encoding.
        /// The summary rows are included.
        /// </summary>
        private bool SaveGridToFile(string sFilename)
        {
            string sLine = "";
            try
            {
                System.IO.StreamWriter file =
                   new System.IO.StreamWriter(sFilename, false, System.Text.Encoding.Default);
                if (file == null) return false;

                file.WriteLine("Konto;Stand;Saldo;Währung");
                foreach (clsKonto kx in _konten)
                {
                    sLine = kx.Kontoname + ";";
                    sLine = sLine + MibelixProcs.ConvHbci2DateString(kx.Stand) + ";";
                    // Rows showing the placeholder get empty balance and currency fields.
                    if (kx.SaldoShow == Global.BETRAG_NO_SHOW)
                    {
                        sLine += ";;";
                    }
                    else
                    {
                        sLine = sLine + kx.SaldoShow + ";";
                        sLine += kx.Währung;
                    }
                    file.WriteLine(sLine);
                }
                file.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(FEHLER + exc.Message, "SaveKontenToFile");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delete triggers the delete hotkey. The event is marked handled whenever DoPreviewKeyDown
        /// returns true.
        /// </summary>
        private void MibelixGridBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                OnHotKeyDelete();


            if (DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// No popup opens for the last row, the grand total. mRow comes from the latest IsKtoRow
        /// call.
        /// </summary>
        private void MibelixImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mRow < aGrid.Items.Count - 1)
                ShowPopup();
        }

        /// <summary>
        /// In the grand-total row, clicking the balance text box selects its whole text.
        /// </summary>
        private void txtSaldo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mRow == aGrid.Items.Count - 1)
            {
                TextBox ab = sender as TextBox;
                if (ab != null) ab.SelectAll();
            }
        }

        private void aGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Marks that the press came from the image, which the left-button-up handler reads before
        /// raising "ums".
        /// </summary>
        private void MibelixImage_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            bImageClicked = true;
        }

        /// <summary>
        /// Ctrl+F opens the search. F3 continues an open search. Up and Down arm _doInvokeKeyDown,
        /// so keyboard navigation raises the same event as clicking a row.
        /// </summary>
        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.F:
                        SearchKonten();
                        break;
                }
            }
            else if (e.Key == Key.F3)
            {
                if (bSucheOpen && _frmSuche != null)
                {
                    _frmSuche.Weitersuchen();
                    return;
                }
            }
            else if (e.Key == Key.Down || e.Key == Key.Up)
            {
                _doInvokeKeyDown = true;
            }
        }
    }

}
