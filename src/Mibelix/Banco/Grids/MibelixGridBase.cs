using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System.Windows.Shapes;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Reusable WPF table control. It loads and saves column layouts per page key (mKey) and user,
    /// fills rows from a DataTable or a GridDef row tree, and handles sorting, selection,
    /// checkboxes, colours, search, clipboard, printing and CSV export. Which path runs depends on
    /// mGridTyp, mModus and mbInit.
    /// </summary>
    public class MibelixGridBase : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Default column captions. This array is not read anywhere in this class.
        /// </summary>
        string[] Columnname = new string[] { "Datum", "Kategorie", "Name", "Verwendungszweck", "Betrag", "Saldo" };
        /// <summary>
        /// Runs parallel to lstColumnIndex. The position of a column name here picks the RowDef
        /// cell index used for sorting. For example "Jahr" sits at position 6, which maps to cell
        /// 1.
        /// </summary>
        List<string> lstColumnName = new List<string>(new string[] { "Datum", "Kategorie", "Name", "Verwendungszweck", "Betrag", "Saldo", "Jahr", "Auszug", "Erstellart", "Quittung", "Verfügbar", "Datei", "Betreff" });
        /// <summary>
        /// Cell indexes for the names in lstColumnName, position for position. Both lists must keep
        /// the same length and order, or SortRowDef sorts on the wrong cell.
        /// </summary>
        List<int> lstColumnIndex = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 1, 2, 3, 4, 5, 6, 1 });
        /// <summary>
        /// Column positions for the CSV export, in display order. GetHeader rebuilds this list, so
        /// it must run before any row is written.
        /// </summary>
        public List<int> csvCols = new List<int>();
        /// <summary>
        /// ID-to-object store. Duplicate IDs are allowed; the GetRowDataAs* lookups return the
        /// first match.
        /// </summary>
        public List<clsRowData> lstRowData = new List<clsRowData>();
        /// <summary>
        /// Indentation level per table row, indexed by row number. SetOutlineLevel pads it with
        /// zeros as needed.
        /// </summary>
        public List<int> lstOutlineLevel = new List<int>();
        public List<int> lstBoldRows = new List<int>();
        /// <summary>
        /// Row numbers of merged rows. These stay parallel to lstMergedText, entry for entry.
        /// </summary>
        public List<int> lstMergedRows = new List<int>();
        public List<int> lstUnsortedRows = new List<int>();
        public List<string> lstMergedText = new List<string>();
        /// <summary>
        /// When not empty, SelectedRows returns this list as it is, instead of reading the grid
        /// selection.
        /// </summary>
        public List<int> SelectedRowIDs = new List<int>();
        public int SumColumn = -1;
        public bool bExop_SumsMargin = true;
        public string mKontoWaehrung = " EUR";
        public bool bMergedRow = false;
        public bool mbBold = false;
        /// <summary>
        /// Stays false while ComboBox cells are still being created. The first SelectionChanged
        /// events of a fill are counted and ignored (see cboSelect_Changed).
        /// </summary>
        public bool mDoCBSelectChanged = false;
        public Mibelix.Banco.Controls.MibelixComboBox mCBSort = null;
        public bool mColExpanded = false;

        public bool mAllowDrop = false;
        public bool mbAuswertung = false;
        public bool mSameModus = false;
        /// <summary>
        /// Set to false by the Row setter while it changes the selection itself, so that selection
        /// handlers can tell a programmatic change from a user change.
        /// </summary>
        public bool mDoUmsSelChanged = true;
        public bool mDoMarkAsRead = false;

        public string mConfigFile = "";
        public string mKey = "";
        public bool mbExtendLastCol = true;
        public string msColSort = "";
        public bool mbColSortAsc = true;
        public DataGridColumn mCol;
        public DataGridCell mDGC;
        public DataGridCell dgcExop_Sums;
        public Point pExop_Sums;

        public int mKatCol = -1;
        public int mRow = 0;
        public int mCBCol = -1;
        public int mCHKCol = -1;
        public int mID = 0;
        /// <summary>
        /// Index of this page's layout in Serialiser.CurUser.Grid.Tables. Save writes back to that
        /// slot. A negative value stops Save.
        /// </summary>
        public int mTableInd = 0;
        public int mKategorie = 0;
        public double mTop = 0;
        public double mLeft = 0;
        public double mBottom = 0;
        public bool mbEdit = false;
        public bool mbHideKat = false;
        /// <summary>
        /// Chooses the row layout. When true, the ID is in the last table column and the 1-based
        /// row number in the second to last. When false, the ID is in column 0.
        /// </summary>
        public bool mbInit = false;
        public bool mbFormatGrid = false;
        public bool mbExpandGrid = false;
        public bool mbItemContainerhandler = false;
        public bool mbBudget = false;

        public List<Mibelix.Banco.Serialize.GridColumn> lColumnsUnsorted;
        public List<Mibelix.Banco.Serialize.GridColumn> lColumns;
        public List<int> lColumnsSearch;
        public RecordSet mRS;
        public MibelixSerializer Serialiser;
        public GridTable mGridTable;
        public DataTable mTable;
        public DataGrid mGrid;
        public Connection mDB;
        public GridDef mGridDef = null;
        public const string KONTEN = "Konto_Übersicht";
        public const string FEHLER = "Ein Fehler ist aufgetreten!";
        public const string SORT_NONE = "None";
        /// <summary>
        /// Registered with MibelixDataGrid as owner type and Auf_Offen_Alle as default. The change
        /// callback does nothing.
        /// </summary>
        public static readonly DependencyProperty ModusProperty = DependencyProperty.Register("Modus", typeof(eModus), typeof(MibelixDataGrid), new PropertyMetadata(eModus.Auf_Offen_Alle, OnModusChangedEvent));

        public int mEditCol = 0;
        public int mEditRow = 0;
        public string mEditText = "";
        public string mEditTextOld = "";

        private int mSucheRow = 0;
        private int mSucheChild = 0;
        private int mSucheCol = 0;
        public bool bSucheOpen = false;
        public frmSuche _frmSuche = null;
        private bool _FromAuswertung = false;

        private static void OnModusChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        public static string SORT_ASC = "Ascending";
        public static string SORT_DSC = "Descending";

        public delegate void CheckBoxCheckedEventHandler(int row, int col, int ID, bool Checked);
        public event CheckBoxCheckedEventHandler GridBaseChecked;

        public delegate void CheckBoxHeaderClickedEventHandler(bool Checked);
        public event CheckBoxHeaderClickedEventHandler GridBaseHeaderClicked;

        public delegate void ComboBoxSelectionChangedEventHandler(int row, int col, int ID);
        public event ComboBoxSelectionChangedEventHandler CBBaseSelectionChanged;

        public delegate void ColumnsChangedEventHandler();
        public event ColumnsChangedEventHandler GridBaseColumnsChanged;

        public delegate void DeleteClickedEventHandler();
        public event DeleteClickedEventHandler HotKeyDelete;
        public static string SAMMEL_GUT = "Überweisung";
        public static string SAMMEL_GUT_TERMIN = "Terminierte Überweisung";
        public static string SAMMEL_GUT_ECHTZEIT = "Echtzeitüberweisung";
        public static string SAMMEL_LAS = "Lastschrift";
        public static string SAMMEL_CORE1 = "COR1 Lastschrift";
        public static string SAMMEL_BASIS = "Basis Lastschrift";
        public static string SAMMEL_FIRMEN = "Firmen Lastschrift";

        public enum eKategorieModus
        {
            Auswahl = 1,
            Verwaltung = 2,
            Beides = Auswahl | Verwaltung,
            NurSelect = Auswahl,
            Hierarchie = Verwaltung
        }

        public enum eGridTyp
        {
            DataGrid = 1,
            KontoGrid = 2,
            UmsGrid = 3,
            DetailsGrid = 4,
            RechteGrid = 5,
            AuswGrid = 6,
            HierarchieGrid = 7,
            UmsGrid_Detail = 8,
            VMGrid = 9
        }

        public enum eModus
        {
            Auf_Offen_Alle = 0,
            Auf_Offen_Einzel_Ueb = 1,
            Auf_Offen_Termin_Ändern = 2,
            Auf_Sent_Alle = 3,
            Auf_Sent_Einzel_Ueb = 4,
            Auf_Sent_Termin_Ändern = 5,
            Auswertung_Details = 6,
            Ausw_Gespeichert = 7,
            Budgetplanung = 8,
            Budget_Umsaetze = 9,
            Budgetlauf_Umsatz = 10,
            Budgetlauf_Vorschau = 11,
            ChipcardVerwaltung = 12,
            ChipkartenBenutzerEinrichtung = 13,
            Depot = 14,
            DepotChart = 15,
            DepotOrderbuch = 16,
            Details = 17,
            Empfänger = 18,
            Empfänger_Vorlage = 19,
            Export = 20,
            Freistellungsaufträge = 21,
            Gruppen = 22,
            Kategorien = 23,
            Kategorie_Regeln = 24,
            KIM = 25,
            Kontenverwaltung = 26,
            Kontenmedien = 27,
            Konto_Gruppen = 28,
            Konto_Übersicht = 29,
            Kontoauszug = 30,
            MultiPay = 31,
            MultiPay_Historie = 32,
            MultiPay_Summe = 33,
            NeueLastschriften = 34,
            NeueUmsätze = 35,
            Planung_Alle_bekannten_Lastschriften = 36,
            Planung_Faellig_Zahlungseingang = 37,
            Planung_Geplante_Zahlung = 38,
            Planung_Legit_Empf = 39,
            Planung_Umsatz = 40,
            RechteKonten = 41,
            RechteUser = 42,
            Rechnungen = 43,
            Regeln = 44,
            Sammelaufträge = 45,
            Sammelbestand = 46,
            SammelEinzel = 47,
            Sammel_Summe = 48,
            Sammel_Verschieben = 49,
            SammelSent = 50,
            SammelSplitten = 51,
            SammelSplittenEinzel = 52,
            Sendebericht = 53,
            Sendeprotokolle = 54,
            SendKontoNeu = 55,
            SendTANMedien = 56,
            SendListe = 57,
            SendBestandLast = 58,
            Splitbuchung = 59,
            Split_Ums = 60,
            Start_Aufträge = 61,
            Start_Lastschrift = 62,
            Start_NeuUmsätze = 63,
            Start_Umsatz = 64,
            Start_UmsVorschau = 65,
            Suche = 66,
            Umsatz = 67,
            UmsVorschau = 68,
            Zahlungsverkehr = 69,
            Zahl_Auslandsauftraege = 70,
            Zahl_Empfaenger = 71,
            Zahl_Favoriten = 72,
            Zahl_Lastschriften = 73,
            Zahl_Offene_Dauerauftraege = 74,
            Zahl_Offene_Lastschriften = 75,
            Zahl_Offene_Terminauftraege = 76,
            Zahl_Offene_Üeberweisungen = 77,
            Zahl_Ueberweisung = 78,
            Zahl_Umsätze = 79,
            Zugänge_Medien = 80,
            DepotDetails = 81,
            DepotKurse = 82,
            DepotSums = 83,
            Standard = 84,
            KontoBauspar = 85,
            auftragSendModus = 86,
            sw_cols = 87,
        }

        /// <summary>Typ einer Spalte (Bits wie in ColumnTypes).</summary>
        public enum eTypes
        {
            String = 0,
            Betrag = 2,
            Datum = 1
        }

        /// <summary>Ausrichtung einer Spalte (GridColumn.Align).</summary>
        public enum eAlign
        {
            Left = 0,
            Right = 1,
            Centered = 2
        }

        /// <summary>Flags einer Spalte (Bits wie in ColumnFlags).</summary>
        public enum eFlag
        {
            Visible = 1
        }

        /// <summary>Flags eines Datensatzes in der Tabelle (Spalte Flags).</summary>
        public enum eFlags
        {
            SetRead = 1
        }

        /// <summary>
        /// Only assignments through this CLR wrapper also update mModus and Global.gModus. WPF
        /// bindings, styles and animations call SetValue directly and leave both unchanged.
        /// </summary>
        public eModus Modus
        {
            get
            {
                return (eModus)GetValue(ModusProperty);
            }
            set
            {
                SetValue(ModusProperty, value);
                mModus = value;
                Global.gModus = value;
            }
        }


        public eGridTyp mGridTyp;
        public eModus mModus;
        public List<KontoDaten> mKontoliste;
        public MibelixKonten mKonten;
        public ExpandableOptions Exop;
        public ExpandableOptions_Konto Exop_Konto;
        public ExpandableOptions_Ums Exop_Ums;
        public ExpandableSum Exop_Sum;
        public SolidColorBrush SelectedBrush;


        [DllImport("user32.dll")]
        private static extern IntPtr GetOpenClipboardWindow();
        [DllImport("User32.dll")]
        public static extern int GetWindowText(int hwnd, StringBuilder s, int nMaxCount);


        /// <summary>
        /// Fills the alignment and wrap styles declared further down. The field initialisers run
        /// before this body, so the Style objects already exist here.
        /// </summary>
        public MibelixGridBase()
        {
            sRight.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            sLeft.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
            sCentre.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            hsRight.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            wrapStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            wrapStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            // Stile und Farben der Tabellen (Align_*, Underline, *Brush, *Style)
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/MibelixBanCoStyles.xaml", UriKind.Relative) });
        }       

        /// <summary>
        /// Depth-first search of the visual tree. A node is checked before its subtree is searched,
        /// and the first match is returned. Returns null for a null root or when nothing matches.
        /// </summary>
        public static T FindVisualChild2<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild2<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// The type parameter is named ScrollViewer and hides the WPF type, so this finds the first
        /// descendant of whatever type is passed. Errors during the walk are swallowed and give
        /// null.
        /// </summary>
        public static ScrollViewer FindVisualChild<ScrollViewer>(DependencyObject depObj) where ScrollViewer : DependencyObject
        {
            try
            {
                if (depObj != null)
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                        if (child != null && child is ScrollViewer)
                        {
                            return (ScrollViewer)child;
                        }

                        ScrollViewer childItem = FindVisualChild<ScrollViewer>(child);
                        if (childItem != null) return childItem;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public mibelixKontoTyp AktivKontoTyp
        {
            get
            {
                return Global.gAktivKontoTyp;
            }
            set
            {
                Global.gAktivKontoTyp = value;
            }
        }

        /// <summary>
        /// The getter reads mGrid without a null check; only the setter guards against a missing
        /// grid.
        /// </summary>
        public DataGridSelectionUnit SelectionUnit
        {
            get
            {
                return mGrid.SelectionUnit;
            }
            set
            {
                if (mGrid != null) mGrid.SelectionUnit = value;
            }
        }

        public bool CanUserResizeColumns
        {
            get
            {
                return mGrid.CanUserResizeColumns;
            }
            set
            {
                if (mGrid != null) mGrid.CanUserResizeColumns = value;
            }
        }

        public bool CanUserReorderColumns
        {
            get
            {
                return mGrid.CanUserReorderColumns;
            }
            set
            {
                if (mGrid != null) mGrid.CanUserReorderColumns = value;
            }
        }

        public bool CanUserSortColumns
        {
            get
            {
                return mGrid.CanUserSortColumns;
            }
            set
            {
                mGrid.CanUserSortColumns = value;
            }
        }

        public string SortColumn
        {
            get
            {
                return msColSort;
            }
        }

        public bool SortAscending
        {
            get
            {
                return mbColSortAsc;
            }
        }

        /// <summary>
        /// Turns row and column virtualization on or off together.
        /// </summary>
        public bool RowVirtualization
        {
            get
            {
                return mGrid.EnableRowVirtualization;
            }
            set
            {
                if (mGrid != null)
                {
                    mGrid.EnableRowVirtualization = value;
                    mGrid.EnableColumnVirtualization = value;
                    if (value)
                    {
                        // Virtualization needs item-based scrolling, so CanContentScroll is turned
                        // on for the inner ScrollViewer.
                        ScrollViewer svscroll = FindVisualChild<ScrollViewer>(mGrid);
                        if (svscroll != null) svscroll.CanContentScroll = true;
                    }
                }
            }
        }

        public bool AllowDragDrop
        {
            get
            {
                return mAllowDrop;
            }
            set
            {
                mGrid.AllowDrop = value;
                mAllowDrop = value;
            }
        }

        /// <summary>
        /// Fallback chain for the minimum row height: RowMinHeight, then RowMinHeightAuto, then 25.
        /// Any exception returns the value reached so far.
        /// </summary>
        public double SetRowHeight()
        {
            double dRet = 25;
            try
            {
                Serialiser = MibelixOption.Serializer;
                if (Serialiser == null) return dRet;
                dRet = Serialiser.CurUser.Option.Setting.RowMinHeight;
                if (dRet == 0) dRet = Serialiser.CurUser.Option.Setting.RowMinHeightAuto;
                if (dRet == 0) dRet = 25;
            }
            catch
            {
            }
            return dRet;
        }

        public double RowHeight
        {
            get
            {
                return mGrid.MinRowHeight;
            }
        }

        public void RefreshData()
        {
        }

        public void Refresh()
        {
            Global.grdCustom = SetColors();
            mGrid.DataContext = Global.grdCustom;
        }
        /// <summary>
        /// Rebuilds the shared Global.grdCustom from the current user's colours and settings. Every
        /// grid bound to it sees the new values.
        /// </summary>
        public clsCustomGrid SetColors()
        {
            Global.grdCustom = new clsCustomGrid();
            Serialiser = MibelixOption.Serializer;
            Global.grdCustom.Tabellenkopf = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellenkopf_Hintergrund);
            Global.grdCustom.Tabellenkopflinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellenkopf_Linie);
            Global.grdCustom.TabellenkopfMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellenkopf_Hintergrund_markiert);
            Global.grdCustom.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Schrift);
            Global.grdCustom.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Grade);
            Global.grdCustom.Details = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Details);
            Global.grdCustom.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Ungrade);
            // The selected-row colour comes from the same setting as Details.
            Global.grdCustom.ZeileMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Details);
            Global.grdCustom.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.App_Hintergrund);

            Global.grdCustom.ShowToolTip = Serialiser.CurUser.Option.Flag.UmsTooltip;
            Global.grdCustom.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_H);
            Global.grdCustom.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_V);
            Global.grdCustom.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
            int iGridPadding = Serialiser.CurUser.Option.Setting.GridPadding;
            // Padding is horizontal only. For example, GridPadding 4 gives Thickness(4, 0, 4, 0).
            Global.grdCustom.GridPadding = new Thickness(iGridPadding, 0, iGridPadding, 0);
            Global.grdCustom.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;
            Global.grdCustom.ZeilenHoehe = SetRowHeight();
            return Global.grdCustom;
        }

        public void SetGridLookAndFeel()
        {
            mGrid.MinRowHeight = SetRowHeight();
            // NaN lets rows grow above MinRowHeight to fit wrapped content. The depot variant
            // below fixes the height instead.
            mGrid.RowHeight = Double.NaN;
            mGrid.ColumnHeaderHeight = mGrid.MinRowHeight;
        }

        public void SetDepotLookAndFeel()
        {
            mGrid.MinRowHeight = SetRowHeight();
            mGrid.RowHeight = mGrid.MinRowHeight;
            mGrid.ColumnHeaderHeight = mGrid.MinRowHeight;
        }

        public void RefreshHGrid()
        {
            GridDef gd = mGridDef;
            mGrid.ItemsSource = gd.Display;
        }

        /// <summary>
        /// Writes the current widths back into lColumns. Pixel columns keep their pixel width. All
        /// other columns are converted to percentages of their combined width. Save runs first, and
        /// any exception ends the pass silently.
        /// </summary>
        public void SaveColumns()
        {
            if (lColumns == null) return;
            try
            {
                Save();
                int i = 0;
                List<double> lDoubles = new List<double>();
                List<int> lInts = new List<int>();
                foreach (GridColumn gc in lColumns)
                {
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        // How a grid column is matched to a layout entry depends on the grid type.
                        // UmsGrid_Detail and HierarchieGrid match by header name; other types
                        // match SortMemberPath against Binding.
                        if (mGridTyp == eGridTyp.UmsGrid_Detail)
                        {
                            // In UmsGrid_Detail the Flags column is found by its MinWidth of 5,
                            // not by its header.
                            if (dgc.MinWidth == 5 && gc.Binding == "Flags")
                            {
                                gc.Width = dgc.Width.DisplayValue;
                                break;
                            }
                            if (dgc.Header.ToString() == gc.Name && gc.Name != "")
                            {
                                if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
                                {
                                    gc.Width = dgc.Width.DisplayValue;
                                }
                                else
                                {
                                    lInts.Add(i);
                                    lDoubles.Add(dgc.Width.DisplayValue);
                                }
                                break;
                            }
                        }
                        else if (mGridTyp == eGridTyp.HierarchieGrid)
                        {
                            if (dgc.Header.ToString() == gc.Name && gc.Name != "")
                            {
                                if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
                                {
                                    gc.Width = dgc.Width.DisplayValue;
                                }
                                else
                                {
                                    lInts.Add(i);
                                    lDoubles.Add(dgc.Width.DisplayValue);
                                }
                                break;
                            }
                        }
                        else
                        {
                            if (dgc.SortMemberPath == gc.Binding)
                            {
                                if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
                                {
                                    gc.Width = dgc.Width.DisplayValue;
                                }
                                else
                                {
                                    lInts.Add(i);
                                    lDoubles.Add(dgc.Width.DisplayValue);
                                }
                                break;
                            }
                        }
                    }
                    // i counts positions in lColumns, so lInts holds indexes into lColumns.
                    i++;
                }
                if (lInts.Count > 0)
                {
                    double dTotal = 0;
                    i = 0;
                    foreach (double dval in lDoubles)
                    {
                        dTotal += dval;
                    }
                    // Example: non-pixel widths 100 and 300 give a total of 400, so the saved
                    // widths become 25 and 75.
                    foreach (int index in lInts)
                    {
                        lColumns[index].Width = Convert.ToInt32((lDoubles[i++] * 100) / dTotal);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads mID, mKategorie and mRow from the row under eSource. Returns false when the
        /// element is not inside a row.
        /// </summary>
        public bool IsRow(object sender, DependencyObject eSource)
        {
            DataGridRow dgr = ItemsControl.ContainerFromElement((DataGrid)sender, eSource) as DataGridRow;
            try
            {
                if (dgr == null) return false;
                DataRowView drv = (DataRowView)dgr.Item;
                string sID = "";
                // The ID sits in the last column when mbInit is set, otherwise in column 0.
                if (mbInit) sID = drv.Row.ItemArray[mTable.Columns.Count - 1].ToString();
                else sID = drv.Row.ItemArray[0].ToString();
                int.TryParse(sID, out mID);
                if (mKatCol > -1) int.TryParse(drv.Row.ItemArray[mKatCol].ToString(), out mKategorie);
                DataGrid parentGrid = ItemsControl.ItemsControlFromItemContainer(dgr) as DataGrid;
                int parentRowIndex = parentGrid.ItemContainerGenerator.IndexFromContainer(dgr);
                mRow = parentRowIndex;
            }
            catch
            {
                // When the row item is not a DataRowView, the position comes from the container
                // and the ID from GetRowData.
                try
                {
                    DataGrid parentGrid = ItemsControl.ItemsControlFromItemContainer(dgr) as DataGrid;
                    int parentRowIndex = parentGrid.ItemContainerGenerator.IndexFromContainer(dgr);
                    mRow = parentRowIndex;
                    mID = GetRowData(mRow);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Hierarchical variant. The row number and ID come from the RowDef. An ID of 0 falls back
        /// to GetRowData.
        /// </summary>
        public bool IsRowHierarchie(object sender, DependencyObject eSource)
        {
            DataGridRow dgr = ItemsControl.ContainerFromElement((DataGrid)sender, eSource) as DataGridRow;
            try
            {
                if (dgr == null) return false;
                RowDef rd = (RowDef)dgr.Item;
                mRow = rd.RowNumber;
                mID = rd.ID;
                if (mID == 0) mID = GetRowData(rd.RowNumber);
                bMergedRow = rd.IsMerged;
                if (mKatCol > -1)
                {
                    int.TryParse(mTable.Rows[rd.RowNumber].ItemArray[mKatCol].ToString(), out mKategorie);
                }
            }
            catch
            {
                try
                {
                    DataGrid parentGrid = ItemsControl.ItemsControlFromItemContainer(dgr) as DataGrid;
                    int parentRowIndex = parentGrid.ItemContainerGenerator.IndexFromContainer(dgr);
                    mRow = parentRowIndex;
                    bMergedRow = false;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates mRow and mID from the current selection. For HierarchieGrid it updates both but
        /// returns false. For UmsGrid_Detail it returns true without reading a DataRowView.
        /// </summary>
        public bool IsRowSelChanged(object sender, DependencyObject eSource)
        {
            try
            {
                DataGridRow dgr = ItemsControl.ContainerFromElement((MibelixDataGridBase)sender, eSource) as DataGridRow;
                DataRowView drv = null;
                MibelixUmsatz ums;
                if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    ums = mGrid.SelectedCells[0].Item as MibelixUmsatz;
                    mRow = ums.RowNumber;
                    mID = ums.ID;
                    return true;
                }
                if (mGridTyp == eGridTyp.HierarchieGrid)
                {
                    RowDef rd = mGrid.SelectedCells[0].Item as RowDef;
                    mRow = rd.RowNumber;
                    mID = rd.ID;
                    return false;
                }
                if (dgr == null) drv = (DataRowView)mGrid.SelectedCells[0].Item;
                else drv = (DataRowView)dgr.Item;
                string sID = "";
                if (mbInit) sID = drv.Row.ItemArray[mTable.Columns.Count - 1].ToString();
                else sID = drv.Row.ItemArray[0].ToString();
                int.TryParse(sID, out mID);
                if (mKatCol > -1) int.TryParse(drv.Row.ItemArray[mKatCol].ToString(), out mKategorie);
                // Depot tables with a RowNumber column keep a 1-based row number in the second to
                // last column. One is subtracted to get the 0-based row.
                if (mModus == eModus.Depot && mbInit && mTable.Columns.IndexOf("RowNumber") > 0)
                {
                    string srow= drv.Row.ItemArray[mTable.Columns.Count - 2].ToString();
                    int.TryParse(srow, out mRow);
                    mRow--;
                }
                else mRow = mGrid.SelectedIndex;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the ID into table order (mTable.Rows), not view order. When a RowNumber column
        /// exists, the 1-based number row + 1 is written too, so row 0 stores 1.
        /// </summary>
        public virtual void SetRowData(int row, int data)
        {
            try
            {
                if (mbInit)
                {
                    mTable.Rows[row][mTable.Columns.Count - 1] = data;
                    if (mTable.Columns.IndexOf("RowNumber") > 0)
                    {
                        SetRowNumber(row, row + 1);
                    }
                }
                else mTable.Rows[row][0] = data;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the ID from a copy of the DefaultView, so row is a view (sorted) position. Each
        /// call copies the whole view. For UmsGrid_Detail the argument is ignored and the first
        /// selected ID is returned. Any failure returns 0.
        /// </summary>
        public virtual int GetRowData(int row)
        {
            try
            {
                int iRow = 0;
                if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    iRow = SelectedRows[0];
                }
                else
                {
                    if (mbInit) int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 1].ToString(), out iRow);
                    else int.TryParse(mTable.DefaultView.ToTable().Rows[row][0].ToString(), out iRow);
                }
                return (iRow);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// row is 0-based and is compared with the 1-based number stored in the second to last
        /// column. Returns the ID of the matching table row, or 0.
        /// </summary>
        public int GetRowDataForRowNumber(int row)
        {
            try
            {
                int iRow = 0;
                int iData = (mbInit) ? mTable.Columns.Count - 1 : 0;
                int iNum = mTable.Columns.Count - 2;
                row++;
                int rowNum = 0;
                for (int i = 0; i < mTable.DefaultView.ToTable().Rows.Count; i++)
                {
                    if (int.TryParse(mTable.Rows[i][iNum].ToString(), out rowNum))
                    {
                        if(rowNum == row)
                        {
                            int.TryParse(mTable.Rows[i][iData].ToString(), out iRow);
                            return iRow;
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Appends without checking for an existing ID.
        /// </summary>
        public void SetRowDataAsObject(int id, object data)
        {
            try
            {
                lstRowData.Add(new clsRowData(id, data));
            }
            catch
            {
            }
        }

        public object GetRowDataAsObject(int id)
        {
            try
            {
                for (int iRow = 0; iRow < lstRowData.Count; iRow++)
                {
                    if (lstRowData[iRow].ID == id)
                    {
                        return lstRowData[iRow].Data;
                    }
                }
            }
            catch
            {
            }
            return (null);
        }

        /// <summary>
        /// Converts the stored object with BetragWert. Data that is not a string is passed as null.
        /// </summary>
        public double GetRowDataAsDouble(int id)
        {
            try
            {
                for (int iRow = 0; iRow < lstRowData.Count; iRow++)
                {
                    if (lstRowData[iRow].ID == id)
                    {
                        return MibelixProcs.BetragWert(lstRowData[iRow].Data as string);
                    }
                }
            }
            catch
            {
            }
            return (0);
        }

        public string GetRowDataAsString(int id)
        {
            try
            {
                for (int iRow = 0; iRow < lstRowData.Count; iRow++)
                {
                    if (lstRowData[iRow].ID == id)
                    {
                        return lstRowData[iRow].Data as string;
                    }
                }
            }
            catch
            {
            }
            return ("");
        }

        /// <summary>
        /// The RowNumber column is always the second to last table column.
        /// </summary>
        public virtual void SetRowNumber(int row, int data)
        {
            try
            {
                mTable.Rows[row][mTable.Columns.Count - 2] = data;
            }
            catch
            {
            }
        }

        public virtual int GetRowNumber(int row)
        {
            try
            {
                int iRow = 0;
                int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 2].ToString(), out iRow);
                return (iRow);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the stored 1-based row number of the first view row whose column col equals
        /// Text, or 0 when none matches.
        /// </summary>
        public int GetRowFromText(string Text, string col)
        {
            int iRow = 0;
            int iDest = GetColIndexByName(col);
            for (int i = 0; i < mTable.Rows.Count; i++)
            {
                if (mTable.DefaultView.ToTable().Rows[i][iDest].ToString() == Text)
                {
                    int.TryParse(mTable.DefaultView.ToTable().Rows[i][mTable.Columns.Count - 2].ToString(), out iRow);
                    break;
                }
            }
            return iRow;
        }

        /// <summary>
        /// Finds the first view row whose column col equals Text, then reads column 0 of that row
        /// as "TRUE" or "FALSE" text.
        /// </summary>
        public bool GetBoolFromText(string Text, string col)
        {
            int iDest = GetColIndexByName(col);
            for (int i = 0; i < mTable.Rows.Count; i++)
            {
                if (mTable.DefaultView.ToTable().Rows[i][iDest].ToString() == Text)
                {
                    return mTable.DefaultView.ToTable().Rows[i][0].ToString().ToUpper() == "TRUE";
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored row number minus one, or row itself when the stored value is not a
        /// number.
        /// </summary>
        public int GetRowFromView(int row)
        {
            string sRow = mTable.Rows[row][mTable.Columns.Count - 2].ToString();
            DataGridRow dgr_c = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            DataRowView cmbDRV = dgr_c != null ? dgr_c.Item as DataRowView : null;
            int iRow = 0;
            if (int.TryParse(sRow, out iRow)) return iRow - 1;
            else
            {
                return row;
            }
        }

        /// <summary>
        /// Pads with zeros so that index row exists. For example, with 2 entries and row 4, three
        /// zeros are added before entry 4 is set.
        /// </summary>
        public void SetOutlineLevel(int row, int outline)
        {
            if (lstOutlineLevel.Count < row + 1)
            {
                while (lstOutlineLevel.Count < row + 1)
                {
                    lstOutlineLevel.Add(0);
                }
            }
            lstOutlineLevel[row] = outline;
        }

        /// <summary>
        /// With bRow false the argument is an ID. It is looked up in the displayed rows and their
        /// direct children only, and 0 is returned when it is not found.
        /// </summary>
        public int GetOutlineLevel(int row, bool bRow = true)
        {
            if (bRow) return lstOutlineLevel[row];
            else return GetOutlineLevelID(row);
        }
        private int GetOutlineLevelID(int ID)
        {
            int iLevel = 0;
            int k = 0;
            GridDef gd = (GridDef)mGrid.DataContext;
            foreach (RowDef rd in gd.Display)
            {
                if (rd.ID == ID) return rd.Level;
                if (rd.Children.Count > 0)
                {
                    foreach (RowDef cd in rd.Children)
                    {
                        if (cd.ID == ID) return cd.Level;
                        k++;
                    }
                    k++;
                }
            }
            return iLevel;
        }

        public void SetBool(int row, string colname, bool bText)
        {
            int col = GetColIndexByName(colname);
            SetBool(row, col, bText);
        }

        /// <summary>
        /// col is a layout index and is mapped through GetColIndex. The cast throws for DBNull.
        /// </summary>
        public bool GetBool(int row, int col)
        {
            col = GetColIndex(col);
            return ((bool)mTable.Rows[row][col]);
        }

        /// <summary>
        /// HierarchieGrid returns the RowDef checkbox state. A realized row reads through its view
        /// item. Otherwise mTable.Rows[row] is read, which uses table order.
        /// </summary>
        public bool GetBool(int row, string colname)
        {
            int col = GetColIndexByName(colname);
            if (mGridTyp == eGridTyp.HierarchieGrid)
            {
                RowDef rd = (RowDef)mGrid.Items[row];
                if (rd != null)
                {
                    return rd.IsSelected;
                }
                return false;
            }
            DataGridRow dgr_c = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (dgr_c != null)
            {
                DataRowView cmbDRV = dgr_c.Item as DataRowView;
                if (cmbDRV != null)
                    return ((bool)cmbDRV.Row[col]);
                else
                {
                    if (String.IsNullOrEmpty(mTable.Rows[row][col].ToString())) return false;
                    else return mTable.Rows[row][col].ToString().ToUpper() == "TRUE";
                }
            }
            else
            {
                if (String.IsNullOrEmpty(mTable.Rows[row][col].ToString())) return false;
                else return ((bool)mTable.Rows[row][col]);

            }
        }

        /// <summary>
        /// col is a layout index. A realized row is written through its view item; otherwise the
        /// value goes to table order.
        /// </summary>
        public void SetBool(int row, int col, bool bText)
        {
            col = GetColIndex(col);
            DataGridRow dgr_c = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (dgr_c != null && mGridTyp != eGridTyp.HierarchieGrid)
            {
                if (dgr_c != null)
                {
                    DataRowView cmbDRV = dgr_c.Item as DataRowView;
                    cmbDRV.Row[col] = bText;
                }
                else mTable.Rows[row][col] = bText;
            }
            else
            {
                mTable.Rows[row][col] = bText;
            }
        }

        public void SetText(int row, int col, bool bText)
        {
            SetText(row, col, bText.ToString());
        }

        public void SetText(int row, int col, string sText)
        {
            col = GetColIndex(col);
            SetTextIntern(row, col, sText);
        }

        public void SetText(int row, string colname, string sText)
        {
            int col = GetColIndexByName(colname);
            SetTextIntern(row, col, sText);
        }

        /// <summary>
        /// In decimal columns, amounts with a magnitude below 0.001 are stored as 0. For example
        /// "0,0004" becomes 0. Unparsable text also becomes 0.
        /// </summary>
        public void SetDepotText(int row, string colname, string sText)
        {
            int col = GetColIndexByName(colname);
            try
            {
                if (mTable.Columns[col].DataType == typeof(decimal))
                {
                    double x;
                    if ((x = MibelixProcs.BetragWert(sText)) != 0)
                    {
                        if (Math.Abs(x) < .001) mTable.Rows[row][col] = 0;
                        else mTable.Rows[row][col] = x;
                    }
                    else mTable.Rows[row][col] = 0;
                }
                else
                    mTable.Rows[row][col] = sText;
            }
            catch
            {
                mTable.Rows[row][col] = 0;
            }
        }

        /// <summary>
        /// A realized row (other than the excluded grid types and keys) is written through its
        /// DataRowView, and decimal text is stored as given. Every other case writes to table order
        /// and stores the parsed double.
        /// </summary>
        private void SetTextIntern(int row, int col, string sText)
        {
            DataGridRow dgr_c = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (dgr_c != null && mGridTyp != eGridTyp.HierarchieGrid && mKey != "Freistellungsaufträge" && mKey != "DepotChart")
            {
                DataRowView cmbDRV = dgr_c.Item as DataRowView;
                if (mTable.Columns[col].DataType == typeof(decimal))
                {
                    if (MibelixProcs.BetragWert(sText) != 0)
                        cmbDRV.Row[col] = sText;
                    else cmbDRV.Row[col] = 0;
                }
                else
                    cmbDRV.Row[col] = sText;
            }
            else
            {
                if (mTable.Columns[col].DataType == typeof(decimal))
                {
                    double x;
                    if ((x = MibelixProcs.BetragWert(sText)) != 0)
                    {
                        if (Math.Abs(x) < .001) mTable.Rows[row][col] = 0;
                        else mTable.Rows[row][col] = x;
                    }
                    else mTable.Rows[row][col] = 0;
                }
                else
                    mTable.Rows[row][col] = sText;
            }
        }

        /// <summary>
        /// Columns that are not in lColumnsSearch give "", so search skips them.
        /// </summary>
        public string GetSearchText(DataRowView drv, int col)
        {
            try
            {
                if (lColumnsSearch.IndexOf(col) < 0) return "";
                return drv.Row[col].ToString();
            }
            catch
            {
                return "";
            }
        }
        public string GetSearchText(int row, int col)
        {
            try
            {
                if (lColumnsSearch.IndexOf(col) < 0) return "";
                return mTable.Rows[row][col].ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Maps a column name to the MibelixUmsatz property shown in it. "IBAN" reads Kontonummer.
        /// Any other name gives "".
        /// </summary>
        public string GetUmsSearchText(int row, int col, MibelixUmsatz ums)
        {
            try
            {
                if (lColumnsSearch.IndexOf(col) < 0) return "";
                string cname = GetColNameByIndex(col);
                switch (cname)
                {
                    case "Name":
                        return ums.Name;
                    case "Verwendungszweck":
                        return ums.Verwendungszweck;
                    case "Notiz":
                        return ums.Notiz;
                    case "Betrag":
                        return ums.Betrag.ToString();
                    case "Soll":
                        return ums.Soll.ToString();
                    case "Haben":
                        return ums.Haben.ToString();
                    case "Buchungstext":
                        return ums.Buchungstext;
                    case "IBAN":
                        return ums.Kontonummer;
                    case "Primanota":
                        return ums.Primanota;
                    case "EndToEndID":
                        return ums.EndToEndID;
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// Depot reads table order; all other modes read a copy of the sorted view.
        /// </summary>
        public string GetText(int row, int col)
        {
            try
            {
                if (mModus == eModus.Depot) return mTable.Rows[row][col].ToString();
                return mTable.DefaultView.ToTable().Rows[row][col].ToString();
            }
            catch
            {
                return "";
            }
        }

        public string GetText(int row, string colname)
        {
            try
            {
                int iCol = GetColIndexByName(colname);
                return mTable.DefaultView.ToTable().Rows[row][iCol].ToString();
            }
            catch
            {
                return "";
            }
        }

        public void SetTextDV(int row, int col, string sText)
        {
            col = GetColIndex(col);
            if (mTable.DefaultView.ToTable().Columns[col].DataType == typeof(decimal))
            {
                if (MibelixProcs.BetragWert(sText) != 0)
                    mTable.DefaultView[row].Row[col] = sText;
                else mTable.DefaultView[row].Row[col] = 0;
            }
            else
                mTable.DefaultView[row].Row[col] = sText;
        }


        /// <summary>
        /// Inserts rather than replaces, so every later image entry moves down one row.
        /// </summary>
        public void SetImage(int row, int col, string img)
        {
            Global.gCellImages.Insert(row, img);
        }

        public void SetCBItems(int row, string col, CBItem[] items, int SelectedItem = 0)
        {
            int iCol = GetColIndexByName(col);
            SetCBItems(row, iCol, items, SelectedItem);
        }

        /// <summary>
        /// Registers the items for the row in the global list. The cell text depends on the mode:
        /// the item text for Kontenverwaltung and MultiPay, otherwise "row:index", for example
        /// "3:1". The converters of the combo column read that form. SelectedItem must be a valid
        /// index into items.
        /// </summary>
        public void SetCBItems(int row, int col, CBItem[] items, int SelectedItem = 0)
        {
            Global.CBItems.Add(new CBColumnItems(row, items));
            if (mModus == eModus.Kontenverwaltung)
            {
                SetText(row, col, items[SelectedItem].Text);
                // "inaktiv" gets SortKey "999999" so that inactive entries sort apart from the
                // active ones.
                if (items[SelectedItem].Text == "inaktiv") SetText(row, "SortKey", "999999");
                else SetText(row, "SortKey", items[SelectedItem].Text);
            }
            else if(mModus == eModus.MultiPay)
            {
                SetText(row, col, items[SelectedItem].Text);
            }
            else SetText(row, col, row.ToString() + ":" + SelectedItem.ToString());
        }

        /// <summary>
        /// Searches the DataColumn captions first. i is not reset before the grid columns are
        /// searched, so a header found only there returns the table column count plus its grid
        /// position. Returns -1 when nothing matches.
        /// </summary>
        public int GetColumnFromItems(string sCol)
        {
            int i = 0;
            try
            {
                foreach (DataColumn dc in mTable.Columns)
                {
                    if (dc.Caption == sCol)
                    {
                        return (i);
                    }
                    i++;
                }
            }
            catch
            {
            }
            try
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.Header.ToString() == sCol)
                    {
                        return (i);
                    }
                    i++;
                }
            }
            catch
            {
            }
            return (-1);
        }

        public int GetColumnFromGrid(string sCol)
        {
            int i = 0;
            try
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.Header.ToString() == sCol)
                    {
                        return (i);
                    }
                    i++;
                }
            }
            catch
            {
            }
            return (-1);
        }

        /// <summary>
        /// col indexes lColumnsUnsorted. With mbInit set, the display index of the grid column with
        /// the same header is returned, falling back to lColumns[col].Index. Otherwise the table
        /// position of the binding is returned. On error, col is returned unchanged.
        /// </summary>
        public int GetColIndex(int col)
        {
            try
            {
                GridColumn gc = lColumnsUnsorted[col];
                if (mbInit)
                {
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        if (gc.Name == dgc.Header.ToString())
                        {
                            return dgc.DisplayIndex;
                        }
                    }
                    return lColumns[col].Index;
                }
                return GetColumnFromItems(gc.Binding);
            }
            catch
            {
                return (col);
            }
        }

        /// <summary>
        /// "+" names the checkbox column. A name that is not found returns 0, which is column 0.
        /// </summary>
        public int GetColIndexByName(string col)
        {
            try
            {
                if (col == "+") return mCHKCol;
                if (mbInit)
                {
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        if (col == dgc.Header.ToString())
                        {
                            return dgc.DisplayIndex;
                        }
                    }
                }
                else
                {
                    foreach (DataColumn dc in mTable.Columns)
                    {
                        if (col == dc.ColumnName)
                        {
                            return dc.Ordinal;
                        }
                    }
                }
            }
            catch
            {
            }
            return (0);
        }

        public string GetColNameByIndex(int col)
        {
            try
            {
                foreach (DataColumn dc in mTable.Columns)
                {
                    if (col == dc.Ordinal)
                    {
                        return dc.ColumnName;
                    }
                }
            }
            catch
            {
            }
            return ("");
        }

        public bool IsFormatGrid
        {
            get
            {
                return mbFormatGrid;
            }
            set
            {
                mbFormatGrid = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return mGrid != null? mGrid.IsReadOnly : true;
            }
            set
            {
                if(mGrid != null) mGrid.IsReadOnly = value;
            }
        }

        private bool _CanEditCell = true;
        /// <summary>
        /// A column stays editable only when its Edit flag and this property are both true. Grid
        /// columns with no matching layout entry keep their current state.
        /// </summary>
        public bool CanEditCell
        {
            get
            {
                return _CanEditCell;
            }
            set
            {
                _CanEditCell = value;
                mGrid.IsReadOnly = !_CanEditCell;
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    string Header = dgc.Header.ToString();
                    foreach (GridColumn gc in lColumns)
                    {
                        if (gc.Name == Header)
                        {
                            ColumnFlags flags = new ColumnFlags(gc.Flag);
                            dgc.IsReadOnly = !(flags.Edit && _CanEditCell);
                            break;
                        }
                    }
                }
            }
        }

        public DataGrid Grid
        {
            get
            {
                return mGrid;
            }
        }

        public ContextMenu CtxMenu
        {
            get
            {
                if (mGrid != null) return mGrid.ContextMenu;
                return null;
            }
            set
            {
                mGrid.ContextMenu = value;
            }
        }

        /// <summary>
        /// Aktion and Key run in parallel. An empty action adds a separator but still uses up a Key
        /// slot, so Key must be at least as long as Aktion.
        /// </summary>
        public void SetContextMenu(string[] Aktion, string[] Key, RoutedEventHandler Popup_Clicked)
        {
            int iAkt = 0;
            MenuItem mItem;
            ContextMenu mnu = new ContextMenu();
            foreach (string a in Aktion)
            {
                mItem = new MenuItem();
                if (a == "") mnu.Items.Add(new Separator());
                else
                {
                    mItem.Header = a;
                    mItem.Name = Key[iAkt];
                    mnu.Items.Add(mItem);
                    mItem.Click += new RoutedEventHandler(Popup_Clicked.Invoke);
                }
                iAkt++;
            }
            mGrid.ContextMenu = mnu;
        }

        /// <summary>
        /// Each editable header must appear between semicolons, as in ";Betrag;Name;".
        /// </summary>
        public void SetEditableColumns(string editCoumns)
        {
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (editCoumns.IndexOf(";" + dgc.Header.ToString() + ";") > -1)
                    dgc.IsReadOnly = false;
                else
                    dgc.IsReadOnly = true;
            }
        }

        /// <summary>
        /// col is a display index. Returns 100 when no column has that index.
        /// </summary>
        public double ColumnWidth(int col)
        {
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.DisplayIndex == col)
                {
                    return (dgc.ActualWidth);
                }
            }
            return (100);
        }


        public void SetColumnWidth(int col, double dWidth)
        {
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.DisplayIndex == col)
                {
                    dgc.Width = dWidth;
                    break;
                }
            }
        }

        public void SetColumnVisibility(string col, Visibility vis)
        {
            int iCol = GetColIndexByName(col);
            SetColumnVisibility(iCol, vis);
        }

        /// <summary>
        /// Columns hidden in the saved layout are never shown by this call. col is a display index.
        /// </summary>
        public void SetColumnVisibility(int col, Visibility vis)
        {
            foreach (GridColumn gc in lColumns)
            {
                if (gc.Index == col)
                {
                    ColumnFlags flags = new ColumnFlags(gc.Flag);
                    if (!flags.Visible)
                        return;
                    break;
                }
            }
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.DisplayIndex == col)
                {
                    dgc.Visibility = vis;
                    break;
                }
            }
        }

        public int Columns
        {
            get
            {
                return mGrid.Columns.Count;
            }
        }

        public DataGridColumn Column(int Index)
        {
            if (mGrid == null) return null;
            else if (mGrid.Columns == null) return null;
            else if (mGrid.Columns.Count <= Index) return null;
            else return mGrid.Columns[Index];
        }

        public MibelixImages Images
        {
            get
            {
                return Global.gImages;
            }
            set
            {
                Global.gImages = value;
            }
        }

        public MibelixKonten Konten
        {
            get
            {
                return mKonten;
            }
            set
            {
                mKonten = value;
                mKontoliste = mKonten.Items;
            }
        }

        public MibelixKonten MibelixKonten
        {
            get
            {
                return Global.gKonten;
            }
            set
            {
                Global.gKonten = value;
            }
        }

        public Connection SQLConnection
        {
            get
            {
                return mDB;
            }
            set
            {
                mDB = value;
            }
        }

        /// <summary>
        /// Removes only the first row whose ID matches.
        /// </summary>
        public void RemoveRowWithID(int ID)
        {
            int colID = mbInit ? mTable.Columns.Count - 1 : 0;
            if (mGridTyp == MibelixGridBase.eGridTyp.HierarchieGrid)
            {

                foreach (RowDef rd in mGridDef.Source)
                {
                    int rowid = GetRowData(rd.RowNumber);
                    if (rowid == ID)
                    {
                        mGridDef.Source.Remove(rd);
                        break;
                    }
                }
            }
            else
            {
                foreach (DataRow dataRow in mTable.Rows)
                {
                    if (dataRow[colID].ToString() == ID.ToString())
                    {
                        mTable.Rows.Remove(dataRow);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// A RowHeight of 0 marks the info-row state set by InsertInfoRow, which counts as no rows.
        /// </summary>
        public int Rows
        {
            get
            {
                if (mTable != null)
                {
                    if (mGrid.RowHeight == 0) return 0;
                    else return mTable.Rows.Count;
                }
                else return 0;
            }
            // The value is the target row count, and the difference is added. When the table
            // already has that many rows or more, one row is added. For example, 3 rows set to 5
            // adds 2, and 3 rows set to 2 adds 1. Values above Int16 range add one row.
            set
            {
                short isNumeric;
                int iRows = 0;
                if (Int16.TryParse(value.ToString(), out isNumeric))
                {
                    iRows = isNumeric - this.Rows;
                    if (iRows < 0) iRows = 1;
                    for (int i = 0; i < iRows; i++) mTable.Rows.Add(mTable.NewRow());
                }
                else
                {
                    mTable.Rows.Add(mTable.NewRow());
                }
                // Hierarchical grids also extend the outline levels and cell images by the same
                // count.
                if (mGridTyp == MibelixGridBase.eGridTyp.HierarchieGrid)
                {
                    if (iRows < 0) iRows = 1;
                    for (int i = 0; i < iRows; i++)
                    {
                        lstOutlineLevel.Add(0);
                        Global.gCellImages.Add("");
                    }
                }
            }
        }

        /// <summary>
        /// Returns row IDs, not positions. Unparsable IDs are returned as 0. In Rechnungen mode the
        /// checkbox state of non-merged rows is used instead of the grid selection.
        /// </summary>
        public virtual List<int> SelectedRows
        {
            get
            {
                List<int> ret = new List<int>();
                if (mGrid == null) return ret;
                if (SelectedRowIDs.Count > 0)
                {
                    return SelectedRowIDs;
                }
                else
                {
                    IList sel = mGrid.SelectedItems;
                    int row = 0;
                    if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {
                        foreach (MibelixUmsatz ums in sel) ret.Add(ums.ID);
                        return ret;
                    }
                    int iData = (mbInit) ? mTable.Columns.Count - 1 : 0;

                    if (mGridTyp == eGridTyp.HierarchieGrid)
                    {
                        if (mModus == eModus.Rechnungen)
                        {
                            GridDef gd = mGrid.DataContext as GridDef;
                            foreach (RowDef rd in gd.Display)
                            {
                                if (rd.IsSelected && !rd.IsMerged) ret.Add(rd.ID);
                            }
                        }
                        else
                        {
                            foreach (RowDef rd in sel)
                            {
                                if (int.TryParse(mTable.Rows[rd.RowNumber].ItemArray[iData].ToString(), out row)) ret.Add(row);
                                else ret.Add(0);
                            }
                        }
                    }
                    else
                    {
                        foreach (DataRowView drv in sel)
                        {
                            if (int.TryParse(drv.Row.ItemArray[iData].ToString(), out row)) ret.Add(row);
                            else ret.Add(0);
                        }
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Position of every item in view order, found by matching its ID against a copy of the
        /// view. The work grows with the square of the row count.
        /// </summary>
        private List<int> AllRowNumbers
        {
            get
            {
                List<int> ret = new List<int>();
                if (mGrid == null) return ret;
                else
                {
                    IList sel = mGrid.Items;

                    if (mGridTyp == eGridTyp.HierarchieGrid)
                    {
                        foreach (RowDef rd in sel)
                        {
                            ret.Add(rd.RowNumber);
                        }
                    }
                    else if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {
                        foreach (MibelixUmsatz ums in sel)
                        {
                            ret.Add(ums.RowNumber);
                        }
                    }
                    else
                    {
                        int curRow = 0;
                        int iData = (mbInit) ? mTable.Columns.Count - 1 : 0;
                        int dsRow = 0;

                        foreach (DataRowView drv in sel)
                        {
                            curRow = 0;
                            if (int.TryParse(drv.Row.ItemArray[iData].ToString(), out dsRow))
                            {
                                foreach (DataRow dr in mTable.DefaultView.ToTable().Rows)
                                {
                                    if (dr[iData].ToString() == dsRow.ToString())
                                    {
                                        ret.Add(curRow);
                                        curRow++;
                                        break;
                                    }
                                    curRow++;
                                }

                            }
                        }
                    }
                    return ret;
                }
            }
        }
        /// <summary>
        /// Selected rows as view positions. For hierarchical and detail grids the stored RowNumber
        /// is returned instead.
        /// </summary>
        public List<int> SelectedRowNumbers
        {
            get
            {
                List<int> ret = new List<int>();
                if (mGrid == null) return ret;
                else
                {
                    IList sel = mGrid.SelectedItems;

                    if (mGridTyp == eGridTyp.HierarchieGrid)
                    {
                        foreach (RowDef rd in sel)
                        {
                            ret.Add(rd.RowNumber);
                        }
                    }
                    else if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {
                        foreach (MibelixUmsatz ums in sel)
                        {
                            ret.Add(ums.RowNumber);
                        }
                    }
                    else
                    {
                        int curRow = 0;
                        int iData = (mbInit) ? mTable.Columns.Count - 1 : 0;
                        int dsRow = 0;

                        foreach (DataRowView drv in sel)
                        {
                            curRow = 0;
                            if (int.TryParse(drv.Row.ItemArray[iData].ToString(), out dsRow))
                            {
                                foreach (DataRow dr in mTable.DefaultView.ToTable().Rows)
                                {
                                    if (dr[iData].ToString() == dsRow.ToString())
                                    {
                                        ret.Add(curRow);
                                        curRow++;
                                        break;
                                    }
                                    curRow++;
                                }

                            }
                        }
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Checked non-merged rows, plus the checked direct children of merged rows, without
        /// duplicates at the top level. Any error returns what was collected so far.
        /// </summary>
        public List<int> CheckedRowNumbers
        {
            get
            {
                List<int> ret = new List<int>();
                try
                {
                    if (mGrid == null) return ret;
                    if (mGridDef.Display == null) return ret;
                    foreach (RowDef rd in mGridDef.Display)
                    {
                        if (rd.IsSelected && !rd.IsMerged )
                        {
                            if (ret.IndexOf(rd.RowNumber) < 0) ret.Add(rd.RowNumber);
                        }
                        else if (rd.IsMerged)
                        {
                            CheckRowNumbersChildren(rd, ref ret);
                        }
                    }
                    
                }
                catch
                {
                }
                return ret;
            }
        }

        private void CheckRowNumbersChildren(RowDef rd, ref List<int> ret)
        {
            foreach (RowDef c in rd.Children)
            {
                if (c.IsSelected) ret.Add(c.RowNumber);
            }
        }

        public bool IsSelected(int row)
        {
            return SelectedRows.IndexOf(row) > -1;
        }

        public void ScrollintoView()
        {
            this.mGrid.ScrollIntoView(this.mGrid.SelectedItem);
        }

        /// <summary>
        /// Only moves mRow; the caller must apply it through Row.
        /// </summary>
        public void ScrollUms(bool bUp)
        {
            if (bUp) mRow++; else mRow--;
        }

        /// <summary>
        /// A negative value clears the selection. For HierarchieGrid the value is matched against
        /// RowNumber; for other grids it is a position in Items.
        /// </summary>
        public int Row
        {
            get
            {
                return mRow;
            }
            set
            {
                try
                {
                    mRow = value;
                    if (mRow < 0)
                    {
                        mGrid.UnselectAll();
                        return;
                    }
                    if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {
                        if (mGrid.Items.Count < 1) return;
                        // mDoUmsSelChanged is false and mDoMarkAsRead is true only while this code
                        // changes the selection itself.
                        mDoUmsSelChanged = false;
                        mDoMarkAsRead = true;
                        MibelixUmsatz ums = (MibelixUmsatz)mGrid.Items[mRow];
                        mID = ums.ID;
                        mGrid.SelectedItem = ums;
                        mGrid.ScrollIntoView(mGrid.Items[mRow]);
                        mDoMarkAsRead = false;
                        mDoUmsSelChanged = true;
                    }
                    else if (mGridTyp == eGridTyp.HierarchieGrid)
                    {
                        if (mGrid.Items.Count < 1) return;
                        foreach (RowDef r in mGrid.Items)
                        {
                            if (r.RowNumber == mRow)
                            {
                                r.IsSelected = true;
                                mID = r.ID;
                                mGrid.SelectedItem = r;
                                mGrid.ScrollIntoView(r);
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (mTable.Rows.Count < 1) return;
                        int colID = (mbInit) ? mTable.Columns.Count - 1 : 0;
                        string sID = ((DataRowView)mGrid.Items[mRow]).Row.ItemArray[colID].ToString();
                        int.TryParse(sID, out mID);
                        SelectRowWithID(mID);
                        mGrid.ScrollIntoView(mGrid.Items[mRow]);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the table-order index of the ID and also stores it in mRow, or returns -1.
        /// </summary>
        public int SelectDTRow(int ID)
        {
            int iRow = 0;
            int colID = (mbInit) ? mTable.Columns.Count - 1 : 0;
            foreach (DataRow Row in mTable.Rows)
            {
                if (Row[colID].ToString() == ID.ToString())
                {
                    mRow = iRow;
                    return (iRow);
                }
                iRow++;
            }
            return (-1);
        }

        /// <summary>
        /// Selects the item with this ID and scrolls to it. When the ID is not found, mRow ends at
        /// the item count and is reset to 0.
        /// </summary>
        public virtual void SelectRowWithID(int ID)
        {
            int row = 0;
            mRow = 0;
            int colID = (mbInit) ? mTable.Columns.Count - 1 : 0;
            if (mGridTyp == eGridTyp.UmsGrid_Detail)
            {
                foreach (MibelixUmsatz ums in mGrid.Items)
                {
                    if (ums.ID == ID)
                    {
                        mID = ID;
                        mGrid.SelectedItem = ums;
                        mRow = mGrid.SelectedIndex;
                        break;
                    }
                }
            }
            else if (mGridTyp == eGridTyp.HierarchieGrid)
            {
                foreach (RowDef r in mGrid.Items)
                {
                    if (r.ID == ID)
                    {
                        mID = ID;
                        mGrid.SelectedItem = r;
                        mRow = mGrid.SelectedIndex;
                        break;
                    }
                }
            }
            else
            {
                foreach (DataRowView drv in mGrid.Items)
                {
                    if (int.TryParse(drv.Row.ItemArray[colID].ToString(), out row))
                    {
                        if (row == ID)
                        {
                            mID = ID;
                            if (mCBCol > -1)
                            {
                                mGrid.SelectedItem = drv;
                                mRow = mGrid.SelectedIndex;
                                mGrid.ScrollIntoView(mGrid.Items[mRow]);
                                if (mCBSort != null) mCBSort.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                if (mModus == eModus.Depot)
                                {
                                    mGrid.SelectedItem = drv;
                                    mRow = mGrid.SelectedIndex;
                                    mGrid.ScrollIntoView(mGrid.Items[mRow]);
                                }
                                else
                                {
                                    mGrid.SelectedItem = drv;
                                    mRow = mGrid.SelectedIndex;
                                    mGrid.ScrollIntoView(mGrid.Items[mRow]);
                                }
                            }
                            break;
                        }
                        mRow++;
                    }
                }
            }
            if (mRow >= mGrid.Items.Count) mRow = 0;
        }

        public void SelectAll()
        {
            mGrid.SelectAll();
        }

        public void UnSelectAll()
        {
            if (mGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                mGrid.SelectedCells.Clear();
            if (mGrid.SelectionMode != DataGridSelectionMode.Single)
                mGrid.SelectedItems.Clear();
            else
                mGrid.SelectedItem = null;
        }

        /// <summary>
        /// Plain grids take positions in Items. Rechnungen checks the rows whose RowNumber is
        /// listed.
        /// </summary>
        public void SelectRows(List<int> selRows)
        {
            if (mModus == eModus.Rechnungen)
            {
                foreach (RowDef rd in mGridDef.Display)
                {
                    if (selRows.IndexOf(rd.RowNumber) > -1)
                    {
                        rd.IsSelected = true;
                    }
                }
            }
            else
            {
                foreach (int i in selRows)
                {
                    mGrid.SelectedItems.Add(mGrid.Items[i]);
                }
            }
        }

        public void SelectRowsWithID(List<int> selRows)
        {
            if (mModus == eModus.Rechnungen)
            {
                foreach (RowDef rd in mGridDef.Display)
                {
                    if (selRows.IndexOf(rd.ID) > -1)
                    {
                        rd.IsSelected = true;
                    }
                }
            }
        }


        public bool ShowHeader
        {
            get
            {
                if (mGrid != null) return mGrid.HeadersVisibility != DataGridHeadersVisibility.None;
                return true;
            }
            set
            {
                mGrid.HeadersVisibility = value ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.None;
            }
        }

        public DataTrigger AddCentreAlignment()
        {
            DataTrigger dtCentre = new DataTrigger();
            dtCentre.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            return dtCentre;
        }

        public Style sRight = new Style();
        public Style sLeft = new Style();
        public Style sCentre = new Style();
        public Style hsRight = new Style();
        public Style wrapStyle = new Style();

        public Style Right()
        {
            return (Style)FindResource("Align_Right");
        }

        public Style Left()
        {
            return (Style)FindResource("Align_Left");
        }

        public Style Centre()
        {
            return (Style)FindResource("Align_Centre");
        }

        public Style HRight()
        {
            return (Style)FindResource("Underline");
        }

        /// <summary>
        /// Uses the user's saved layout for mKey when there is one, otherwise the default from
        /// Options.aop8. Returns null on failure.
        /// </summary>
        public GridTable LoadColumns()
        {
            try
            {
                GridTable gt = LoadGrid();
                if (gt == null) gt = LoadColumnsFromDefault();

                if (gt != null)
                {
                    return gt;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "MibelixDataGrid:LoadColumns");
            }
            return null;
        }

        private GridTable LoadGrid()
        {
            try
            {
                if (string.IsNullOrEmpty(mKey)) return null;
                Serialiser = MibelixOption.Serializer;
                if (Serialiser == null) return null;
                GridTable gt = Serialiser.Grid(mKey);
                mTableInd = Serialiser.CurUser.Grid.TableIndex;
                if (gt != null)
                {
                    gt = CheckColumns(gt);
                    mGridTable = gt;
                    return (gt);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "MibelixGridBase:LoadGrid");
            }
            return null;
        }

        /// <summary>
        /// Copies the default layout into the current user's grids, so that it is saved with the
        /// user's settings from then on. mTableInd points at the new last entry.
        /// </summary>
        private GridTable LoadColumnsFromDefault()
        {
            try
            {
                string sPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixOptionsPath);
                string sFile = sPath + "Options.aop8";
                if (File.Exists(sFile))
                {
                    MibelixSerializer Ser = new MibelixSerializer(sFile);
                    GridTable gt = Ser.Grid(mKey);
                    if (gt != null)
                    {
                        Serialiser.AddGrid(gt);
                        mTableInd = Serialiser.CurUser.Grid.Count - 1;
                        mGridTable = gt;
                        return (gt);
                    }
                    else MessageBox.Show("Konnte Tabellenbeschreibung für die Seite >" + mKey + "< nicht finden.\r\n" + sFile, "MibelixGridBase:LoadColumnsFromDefault");
                }
                else MessageBox.Show("Die Datei >" + sFile + "< existiert nicht", "MibelixGridBase:LoadColumnsFromDefault");
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "MibelixGridBase:LoadColumnsFromDefault");
            }
            return null;
        }

        /// <summary>
        /// RowData is added at runtime by AddRowDataColumn, so a saved copy is dropped. The loop
        /// runs backwards so that RemoveAt does not skip the next entry.
        /// </summary>
        private GridTable CheckColumns(GridTable gt)
        {
            for (int i = gt.Columns.Count - 1; i > -1; i--)
            {
                GridColumn gc = gt.Columns[i];
                if (gc.Name == "RowData") gt.Columns.RemoveAt(i);
            }
            return gt;
        }

        /// <summary>
        /// A "+" header becomes a checkbox that checks or clears every row. The binding is TwoWay,
        /// so clicking a cell writes to the data.
        /// </summary>
        public void AddCheckBoxColumn(GridColumn gc, ColumnFlags flags, bool bSortable)
        {
            DataGridCheckBoxColumn dgc = new DataGridCheckBoxColumn();
            mCHKCol = gc.Index;
            if (gc.Name == "+")
            {
                CheckBox cb = new CheckBox();
                cb.Content = "+";
                cb.Click += HeaderClicked;
                if (mModus == eModus.Rechnungen)
                {
                    cb.Uid = "HeaderCheck";
                }
                dgc.Header = cb;
            }
            else
            {
                dgc.Header = gc.Name;
            }
            dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(mGrid, gc.Align, true);
            dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            dgc.DisplayIndex = gc.Index;
            Binding binding = new Binding(gc.Binding);
            binding.Mode = BindingMode.TwoWay;
            dgc.Binding = binding;
            dgc.Visibility = flags.Visible ? Visibility.Visible : Visibility.Hidden;
            dgc.CanUserReorder = !flags.CannotReorder;
            dgc.CanUserResize = !flags.CannotResize;
            dgc.CanUserSort = !flags.CannotResort;
            mGrid.Columns.Add(dgc);
            if (dgc.Header.ToString() == msColSort) mCol = dgc;
        }

        /// <summary>
        /// The column type is recognised by its type name. mCHKCol is set to its display index.
        /// </summary>
        public bool IsCheckBoxColumn()
        {
            DataGridColumn dgc = mGrid.CurrentCell.Column;
            if (dgc != null)
            {
                if (dgc.ToString() == "System.Windows.Controls.DataGridCheckBoxColumn")
                {
                    mCHKCol = dgc.DisplayIndex;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hierarchical grids set IsSelected on every displayed row; other grids write every table
        /// row. After that the header event is raised.
        /// </summary>
        private void HeaderClicked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            bool bChecked = cb.IsChecked.Value;
            if (mGridTyp == eGridTyp.HierarchieGrid)
            {
                GridDef gdf = mGrid.DataContext as GridDef;
                if (gdf == null) return;
                foreach (RowDef rd in gdf.Display)
                {
                    rd.IsSelected = bChecked;
                }
            }
            else
            {
                for (int row = 0; row < Rows; row++)
                {
                    SetBool(row, mCHKCol, bChecked);
                }
            }
            CheckBoxHeaderClickedEventHandler HeaderClicked = GridBaseHeaderClicked;
            // If there is at least one listener to this event
            if (HeaderClicked != null)
            {
                // Call the listeners
                HeaderClicked(bChecked);
            }
        }

        public void OnHotKeyDelete()
        {
            DeleteClickedEventHandler HotKeyDelete = this.HotKeyDelete;
            // If there is at least one listener to this event
            if (HotKeyDelete != null)
            {
                // Call the listeners
                HotKeyDelete();
            }
        }

        private void OnCBClicked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            bool bChecked = cb.IsChecked.Value;
            CheckBoxCheckedEventHandler CBChecked = GridBaseChecked;
            if (CBChecked != null)
            {
                CBChecked(mRow, mCHKCol, 0, bChecked);
            }
        }

        /// <summary>
        /// The image binding uses the column Name rather than Binding. The image is 14 by 14.
        /// </summary>
        public void AddImageColumn(GridColumn gc, ColumnFlags flags, bool bSortable)
        {
            DataGridTemplateColumn dgc = new DataGridTemplateColumn();
            dgc.Header = gc.Name;
            dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(mGrid, gc.Align, true);
            dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            dgc.DisplayIndex = gc.Index;
            double width = 14;
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Image));
            Binding bind = new Binding(gc.Name);
            // Specify bool to DisplayImage converter
            bind.Converter = new StatusToImageConverter();
            // Specify the image binding
            factory.SetValue(Image.SourceProperty, bind);
            factory.SetValue(Image.WidthProperty, (double)width);
            factory.SetValue(Image.HeightProperty, (double)width);
            DataTemplate cellTemplate = new DataTemplate();
            cellTemplate.VisualTree = factory;
            dgc.CellTemplate = cellTemplate;
            dgc.Visibility = flags.Visible ? Visibility.Visible : Visibility.Hidden;
            dgc.CanUserReorder = !flags.CannotReorder;
            dgc.CanUserResize = !flags.CannotResize;
            dgc.CanUserSort = bSortable;
            mGrid.Columns.Add(dgc);
            if (dgc.Header.ToString() == msColSort) mCol = dgc;
        }

        /// <summary>
        /// ItemsSource and SelectedIndex are both bound to the same "row:index" cell text. The two
        /// converters extract the item list and the index from it.
        /// </summary>
        public void AddComboBoxColumn(GridColumn gc, bool bVisible, bool bSortable)
        {
            DataGridTemplateColumn dgc = new DataGridTemplateColumn();
            dgc.Header = gc.Name;

            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ComboBox));

            Binding bind = new Binding(gc.Binding);
            bind.Mode = BindingMode.TwoWay;
            bind.Converter = new ItemsSourceConverter();

            Binding sel = new Binding(gc.Binding);
            sel.Converter = new SelectedItemConverter();
            sel.Mode = BindingMode.TwoWay;

            // Specify the image binding
            factory.SetValue(ItemsControl.ItemsSourceProperty, bind);
            factory.SetValue(Selector.SelectedIndexProperty, sel);
            factory.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cboSelect_Changed));

            DataTemplate cellTemplate = new DataTemplate();
            cellTemplate.VisualTree = factory;
            dgc.CellTemplate = cellTemplate;

            dgc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(mGrid, gc.Align, true);
            dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            dgc.SortMemberPath = gc.Binding;
            dgc.CanUserSort = bSortable;
            dgc.DisplayIndex = gc.Index;
            dgc.Visibility = bVisible ? Visibility.Visible : Visibility.Hidden;
            mGrid.Columns.Add(dgc);
            mCBCol = gc.Index;
        }

        /// <summary>
        /// The events raised while the cells are being created are counted and ignored until the
        /// count passes the table row count. For example, with 5 rows the sixth event is the first
        /// one handled. SetItemSource resets the count.
        /// </summary>
        private void cboSelect_Changed(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb == null) return;
            CBItem cbi = cb.SelectedItem as CBItem;
            if (cbi == null) return;
            if (!mDoCBSelectChanged)
            {
                Global.gAnzChecks++;
                mDoCBSelectChanged = Global.gAnzChecks > mTable.Rows.Count;
            }
            if (mDoCBSelectChanged)
            {
                if (mRow < 0) return;
                // Keeps the cell text in the "row:index" form that the converters read.
                SetText(mRow, mCBCol, mRow.ToString() + ":" + cb.SelectedIndex.ToString());
                ComboBoxSelectionChangedEventHandler HeaderClicked = CBBaseSelectionChanged;
                // If there is at least one listener to this event
                if (HeaderClicked != null)
                {
                    // Call the listeners
                    HeaderClicked(mRow, 0, cbi.ID);
                }
            }
        }

        public void AddHyperlinkColumn(GridColumn gc, bool bVisible, bool bSortable)
        {
            DataGridHyperlinkColumn dgc = new DataGridHyperlinkColumn();
            dgc.Header = gc.Name;
            dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            dgc.DisplayIndex = gc.Index;
            Style styleHyperlink = new Style();
            styleHyperlink.TargetType = typeof(TextBlock);
            //Create Setter
            styleHyperlink.Setters.Add(new Setter(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.Green));
            switch (gc.Align)
            {
                case 0:
                    styleHyperlink.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                    break;
                case 1:
                    styleHyperlink.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                    break;
                case 2:
                    styleHyperlink.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                    break;
            }

            //Set the style to column
            dgc.ElementStyle = styleHyperlink;
            //Bind the content href to the column
            dgc.Binding = new Binding(gc.Binding);
            dgc.Visibility = bVisible ? Visibility.Visible : Visibility.Hidden;
            dgc.CanUserSort = bSortable;
            mGrid.Columns.Add(dgc);
            if (dgc.Header.ToString() == msColSort) mCol = dgc;
        }

        /// <summary>
        /// Adds a hidden RowNumber column if asked, then RowData only once. This matches the mbInit
        /// layout: ID last and row number second to last.
        /// </summary>
        public void AddRowDataColumn(bool bRowNumber = false)
        {
            DataGridTextColumn dgc = new DataGridTextColumn();
            if (bRowNumber)
            {
                dgc.Header = "RowNumber";
                dgc.Visibility = Visibility.Hidden;
                mGrid.Columns.Add(dgc);
            }
            foreach (DataGridColumn c in mGrid.Columns)
            {
                if (c.Header.ToString() == "RowData") return;
            }
            dgc = new DataGridTextColumn();
            dgc.Header = "RowData";
            dgc.Visibility = Visibility.Hidden;
            mGrid.Columns.Add(dgc);
        }

        /// <summary>
        /// Applies msColSort and mbColSortAsc to the view, with rules per page. Any exception, such
        /// as a missing mCol, is swallowed.
        /// </summary>
        public void SetSortColumn()
        {
            try
            {
                if (mKey == eModus.Kontenmedien.ToString())
                {
                    mGrid.Items.SortDescriptions.Clear();
                    mGrid.CanUserSortColumns = false;
                    return;
                }
                // Saved evaluations sort by SortKey first and by the chosen column second.
                if (mKey.IndexOf(eModus.Ausw_Gespeichert.ToString()) == 0)
                {
                    mGrid.Items.SortDescriptions.Clear();
                    ListSortDirection ld = (mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    SortDescription sd = new SortDescription(mCol.SortMemberPath, ld);
                    SortDescription sdN = new SortDescription("SortKey", ListSortDirection.Ascending);
                    mCol.SortDirection = ld;
                    mGrid.Items.SortDescriptions.Add(sdN);
                    mGrid.Items.SortDescriptions.Add(sd);
                    return;
                }
                if (mCol != null)
                {
                    mGrid.Items.SortDescriptions.Clear();
                    ListSortDirection ld = (mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    SortDescription sd;

                    if (mKey == eModus.Kontenverwaltung.ToString())
                    {
                        if (mCol.Header.ToString() == "Sortierung" || mCol.Header.ToString() == "Sort")
                            mCol.SortMemberPath = "SortKey";
                    }
                    else
                    {
                        // Account statements only show the arrow and add no sort description.
                        if (mKey.IndexOf(eModus.Kontoauszug.ToString()) > -1)
                        {
                            SortDescription sdKontoAuszug = new SortDescription(mCol.SortMemberPath, ld);
                            mCol.SortDirection = ld;
                            return;
                        }
                        else if (mKey == eModus.Start_Umsatz.ToString() ||
                            mModus == eModus.NeueUmsätze || mModus == eModus.Planung_Umsatz || mModus == eModus.Start_NeuUmsätze)
                        {
                            SortDescription sdUmsatz = new SortDescription("Datum", ld);
                            mGrid.Items.SortDescriptions.Add(sdUmsatz);
                            msColSort = "Datum";
                            mCol.SortDirection = ld;
                            return;
                        }
                    }
                    sd = new SortDescription(mCol.SortMemberPath, ld);
                    mGrid.Items.SortDescriptions.Add(sd);
                    foreach (DataGridColumn col in mGrid.Columns)
                    {
                        if (col == mCol)
                        {
                            col.SortDirection = ld;
                            mCol.SortDirection = ld;
                        }
                        else col.SortDirection = null;
                    }
                    return;
                }
            }
            catch
            {
            }
        }

        public void SetSortColumn(string colName)
        {
            if (mKey == eModus.Kontenmedien.ToString())
            {
                mGrid.Items.SortDescriptions.Clear();
                mGrid.CanUserSortColumns = false;
                return;
            }
            mGrid.Items.SortDescriptions.Clear();
            ListSortDirection ld = (mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending);
            SortDescription sd = new SortDescription(colName, ld);
            mGrid.Items.SortDescriptions.Add(sd);
        }

        /// <summary>
        /// Sorts the GridDef rows and replaces Source. With merged rows, groups keep their
        /// MergeIndex order and only their children are sorted. Returns false when the column
        /// cannot be sorted.
        /// </summary>
        public bool SortGridDef()
        {
            bool bRet = false;
            GridDef rd = mGridDef;
            if (rd.isMerged || lstMergedRows.Count > 0)
            {
                ObservableCollection<RowDef> ocRD = new ObservableCollection<RowDef>();
                List<RowDef> rdRet = null;
                rdRet = rd.Source.OrderBy(si => si.MergeIndex).ToList();
                rdRet = SortRowDef(rdRet);
                if (rdRet != null)
                {
                    foreach (RowDef rd1 in rdRet)
                    {
                        ocRD.Add(rd1);
                    }
                    mGridDef.Source = ocRD;
                    bRet = true;
                }
                else bRet = false;
            }
            else
            {
                ObservableCollection<RowDef> ocRD = new ObservableCollection<RowDef>();
                List<RowDef> rdRet = null;
                rdRet = mGridDef.Source.ToList();
                if (mModus == eModus.Start_Umsatz)
                {
                    // The loop body runs once (it ends with a break), sorting by a fixed cell
                    // index. An unknown column returns false and leaves Source unchanged.
                    foreach (RowDef rd1 in rdRet)
                    {
                        switch (msColSort)
                        {
                            case "Datum":
                                if (mbColSortAsc) rdRet = rdRet.OrderBy(si => si.Cells[2].cell).ToList();
                                else rdRet = rdRet.OrderByDescending(si => si.Cells[2].cell).ToList();
                                break;
                            case "Kategorie":
                                if (mbColSortAsc) rdRet = rdRet.OrderBy(si => si.Cells[3].cell).ToList();
                                else rdRet = rdRet.OrderByDescending(si => si.Cells[3].cell).ToList();
                                break;
                            case "Name":
                                if (mbColSortAsc) rdRet = rdRet.OrderBy(si => si.Cells[4].cell).ToList();
                                else rdRet = rdRet.OrderByDescending(si => si.Cells[4].cell).ToList();
                                break;
                            case "Verwendungszweck":
                                if (mbColSortAsc) rdRet = rdRet.OrderBy(si => si.Cells[5].cell).ToList();
                                else rdRet = rdRet.OrderByDescending(si => si.Cells[5].cell).ToList();
                                break;
                            case "Betrag":
                                // Amounts are parsed with the current culture. Text that cannot be
                                // parsed throws.
                                if (mbColSortAsc) rdRet = rdRet.OrderBy(si => decimal.Parse(si.Cells[6].cell)).ToList();
                                else rdRet = rdRet.OrderByDescending(si => decimal.Parse(si.Cells[6].cell)).ToList();
                                break;
                            case "Saldo":
                                if (mbColSortAsc) rdRet = rdRet.OrderBy(si => decimal.Parse(si.Cells[7].cell)).ToList();
                                else rdRet = rdRet.OrderByDescending(si => decimal.Parse(si.Cells[7].cell)).ToList();
                                break;
                            default:
                                return false;
                        }
                        break;
                    }
                }
                else
                {
                    rdRet = SortRowDef(rdRet, false);
                }
                if (rdRet != null)
                {
                    foreach (RowDef rd1 in rdRet)
                    {
                        ocRD.Add(rd1);
                    }
                    mGridDef.Source = ocRD;
                    bRet = true;
                }
                else bRet = false;

            }
            return bRet;
        }

        /// <summary>
        /// Maps msColSort to a cell index through the parallel lists. Only cell indexes 0 to 7 are
        /// sorted; anything else returns the list unchanged.
        /// </summary>
        private List<RowDef> SortRowDef(List<RowDef> rdList, bool bChildren = true)
        {
            int index = 0;
            if (String.IsNullOrEmpty(msColSort)) return rdList;
            List<RowDef> rdRet = rdList;
            List<RowDef> rdTmp = new List<RowDef>();
            index = 0;
            index = lstColumnName.IndexOf(msColSort);
            if (index > -1) index = lstColumnIndex[index];
            bool isDecimal = (msColSort == "Betrag" || msColSort == "Saldo");
            if (index < 0 || index > 7) return rdList;
            if (!bChildren)
            {
                // Jahr is followed by the next cell and Auszug by the previous one, so the two
                // columns break each other's ties.
                if (msColSort == "Jahr")
                {
                    if (mbColSortAsc) rdTmp = rdRet.OrderBy(si => decimal.Parse(si.Cells[index].cell)).ThenBy(si => decimal.Parse(si.Cells[index + 1].cell)).ToList();
                    else rdTmp = rdRet.OrderByDescending(si => decimal.Parse(si.Cells[index].cell)).ThenByDescending(si => decimal.Parse(si.Cells[index + 1].cell)).ToList();
                }
                else if (msColSort =="Auszug")
                {
                    if (mbColSortAsc) rdTmp = rdRet.OrderBy(si => decimal.Parse(si.Cells[index].cell)).ThenBy(si => decimal.Parse(si.Cells[index - 1].cell)).ToList();
                    else rdTmp = rdRet.OrderByDescending(si => decimal.Parse(si.Cells[index].cell)).ThenByDescending(si => decimal.Parse(si.Cells[index - 1].cell)).ToList();

                }
                else
                {
                    if (mbColSortAsc) rdTmp = rdRet.OrderBy(si => si.Cells[index].cell).ToList();
                    else rdTmp = rdRet.OrderByDescending(si => si.Cells[index].cell).ToList();
                }
                return rdTmp;
            }
            else
            {
                // Sorts each parent's children; the parents keep their order. Children with an
                // empty cell are left out of the new Children list unless all of them are empty.
                foreach (RowDef rd1 in rdRet)
                {
                    if (rd1.Children.Count == 0) continue;
                    rdTmp = rd1.Children.Where(r => !String.IsNullOrEmpty(r.Cells[index].cell)).ToList();
                    if (rdTmp.Count == 0) rdTmp = rd1.Children;
                    else if (isDecimal)
                    {
                        if (mbColSortAsc) rdTmp = rdTmp.OrderBy(d => Double.Parse(d.Cells[index].cell)).ToList();
                        else rdTmp = rdTmp.OrderByDescending(d => Double.Parse(d.Cells[index].cell)).ToList();
                    }
                    else
                    {
                        if (mbColSortAsc) rdTmp = rdTmp.OrderBy(si => si.Cells[index].cell).ToList();
                        else rdTmp = rdTmp.OrderByDescending(si => si.Cells[index].cell).ToList();
                    }
                    rd1.Children = rdTmp;
                }
                return rdRet;
            }
        }

        public void ReorderColumns(List<GridColumn> lCs)
        {
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                foreach (GridColumn gc in lCs)
                {
                    if (dgc.Header.ToString() == gc.Name)
                    {
                        dgc.DisplayIndex = gc.Index;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the table column to the new display index so that table order follows the grid.
        /// The layout entries are then renumbered in table order. The old ordinal is returned only
        /// when CBCol is given.
        /// </summary>
        public int ReorderTableColumns(DataGridColumnEventArgs e, int CBCol = -1)
        {
            string col = e.Column.Header.ToString();
            int idx = e.Column.DisplayIndex;
            int tableIdx = -1;
            foreach (DataColumn dc in mTable.Columns)
            {
                if (dc.ColumnName == col)
                {
                    if (CBCol > -1)
                    {
                        tableIdx = dc.Ordinal;
                    }
                    dc.SetOrdinal(idx);
                    break;
                }
            }
            int i = 0;
            foreach (DataColumn dc in mTable.Columns)
            {
                foreach (GridColumn gc in lColumns)
                {
                    if (dc.ColumnName == gc.Name)
                    {
                        gc.Index = i;
                        i++;
                        break;
                    }
                }
            }
            if (mCHKCol > -1)
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.ToString() == "System.Windows.Controls.DataGridCheckBoxColumn")
                    {
                        mCHKCol = dgc.DisplayIndex;
                        break;
                    }
                }
            }
            return tableIdx;
        }

        public object GetDataContext()
        {
            return (mGrid.DataContext);
        }

        /// <summary>
        /// Binds the table or builds the hierarchy. An empty or missing table gets an info row
        /// first. Outside Details, the combo event counter starts again at zero.
        /// </summary>
        public void SetItemSource(bool bNull = false)
        {
            if (mGridTyp != eGridTyp.UmsGrid_Detail)
                mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            if (mKey != eModus.Details.ToString())
            {
                mDoCBSelectChanged = false;
                Global.gAnzChecks = 0;
            }
            if (mTable == null | bNull)
            {
                mTable = new DataTable();
                InsertInfoRow();
            }
            else if (mTable.Rows.Count < 1)
            {
                InsertInfoRow();
            }
            else
            {
                if (mGridTyp == eGridTyp.DetailsGrid || mModus == eModus.Details)
                {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = Double.NaN;
                }
                else
                {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = Double.NaN;
                }
            }
            if (mGridTyp == eGridTyp.HierarchieGrid || mGridTyp == eGridTyp.UmsGrid)
            {
                SetHierarchieItemSource();
            }
            else
            {
                try
                {
                    mGrid.ItemsSource = mTable.DefaultView;
                    mGrid.Items.Refresh();
                }
                catch
                {
                }
                // These modes keep the order of the data as loaded and skip SetSortColumn.
                switch (mModus)
                {
                    case eModus.Auf_Offen_Alle:
                    case eModus.Start_UmsVorschau:
                    case eModus.UmsVorschau:
                        return;
                }
                SetSortColumn();
            }
        }

        public void SetHierarchieItemSource()
        {
            // A single info row with visible details is turned into a merged row that shows a
            // placeholder text.
            if (mGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Visible && mTable.Rows.Count == 1)
            {
                lstMergedRows.Add(0);
                if (Global.gModus == eModus.Planung_Umsatz) lstMergedText.Add("Keine aktuellen Zahlungs-Eingänge in den Umsätzen vorhanden");
                else lstMergedText.Add("keine Daten vorhanden");
            }
            if (mGridDef != null) mGridDef.RemoveEvents();
            if (mGridTyp == eGridTyp.UmsGrid || mKey == eModus.Kategorien.ToString() ||
                mKey == eModus.Zugänge_Medien.ToString())
            {
                bool bEditable = mKey == eModus.Kategorien.ToString();
                mGridDef = new GridDef(mTable, lstOutlineLevel, true, false, false, bEditable);
                mGridDef.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.App_Hintergrund);
                mGridDef.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Grade);
                mGridDef.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Ungrade);
                mGridDef.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Schrift);
                mGridDef.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;

                mGridDef.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_H);
                mGridDef.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_V);
                mGridDef.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
                mGrid.DataContext = mGridDef;
            }
            else if (mbBudget)
            {
                mGridDef = new GridDef(mTable, lstOutlineLevel, lstMergedRows, lstMergedText, lstBoldRows, mbExpandGrid);
                mGridDef.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.App_Hintergrund);
                mGridDef.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Grade);
                mGridDef.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Ungrade);
                mGridDef.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Schrift);
                mGridDef.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;
                mGridDef.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_H);
                mGridDef.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_V);
                mGridDef.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
                mGrid.Columns[0].Visibility = Visibility.Visible;
                mGrid.DataContext = mGridDef;
            }
            else
            {
                bool bVisible = true;
                bool bStart_Umsatz = mKey == eModus.Start_Umsatz.ToString();
                // The expand column is hidden when the first two rows are both top level, or when
                // there is only one row.
                if (bStart_Umsatz)
                {
                    if (lstOutlineLevel.Count > 1)
                    {
                        if (lstOutlineLevel[0] == 0 && lstOutlineLevel[1] == 0) bVisible = false;
                    }
                    else if (lstOutlineLevel.Count == 1) bVisible = false;
                    // mbExpandGrid is true only while GridDef is built and is reset right after.
                    Global.gbExpandGrid = true;
                    mbExpandGrid = true;
                }
                bool bRechnungen = mKey == eModus.Rechnungen.ToString();
                bool bEditable = mKey == eModus.Kategorien.ToString();
                bool bRechnungenChecked = mKey == eModus.Rechnungen.ToString();
                mGridDef = new GridDef(mTable, lstOutlineLevel, bRechnungen, lstMergedRows, lstMergedText, lstBoldRows, bStart_Umsatz, mbExpandGrid, bEditable, bRechnungenChecked);
                mGridDef.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.App_Hintergrund);
                mGridDef.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Grade);
                mGridDef.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Zeile_Ungrade);
                mGridDef.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabelle_Schrift);
                mGridDef.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;

                mGridDef.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_H);
                mGridDef.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Tabellen_Lienien_V);
                mGridDef.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
                if (bStart_Umsatz) mbExpandGrid = false;
                mGrid.Columns[0].Visibility = bVisible ? Visibility.Visible : Visibility.Hidden;
                if (mModus != eModus.Budgetplanung)
                {
                    if (bStart_Umsatz || mModus == eModus.Planung_Umsatz)
                    {
                        // Default sort for these pages is Datum, descending.
                        if (mCol == null)
                        {
                            foreach (DataGridColumn Column in mGrid.Columns)
                            {
                                if (Column.Header.ToString() == "Datum")
                                {
                                    mCol = Column;
                                    mbColSortAsc = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (!mbAuswertung && !bRechnungen)
                    {
                        if (mCol != null)
                        {
                            SetSortColumn();
                            if (mKey != eModus.Kontenverwaltung.ToString() && mModus != eModus.Rechnungen && 
                                mModus != eModus.Start_Umsatz && mModus != eModus.NeueUmsätze && mModus != eModus.Planung_Umsatz)
                                SortGridDef();
                            else if (Global.gModus == eModus.Start_Umsatz && mSameModus) SortGridDef();
                        }
                    }
                }
                mGrid.DataContext = mGridDef;
                if(mModus == eModus.Kontoauszug) RefreshHGrid();
            }
        }

        public void SetDataTable(DataTable newDT)
        {
            mGrid.ItemsSource = newDT.DefaultView;
            mGrid.Items.Refresh();
        }

        /// <summary>
        /// The lists are replaced with new instances, so references held elsewhere keep their old
        /// contents.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (mGridTyp != eGridTyp.HierarchieGrid) mGrid.ItemsSource = null;
                mTable.Rows.Clear();
                lstOutlineLevel = new List<int>();
                lstBoldRows = new List<int>();
                lstRowData = new List<clsRowData>();
                lstMergedRows = new List<int>();
                lstUnsortedRows = new List<int>();
                lstMergedText = new List<string>();
                SelectedRowIDs = new List<int>();
                SetGridLookAndFeel();
            }
            catch
            {
            }
        }

        public void DoNotSort(int row)
        {
            lstUnsortedRows.Add(row);
        }

        /// <summary>
        /// Merged and bold row numbers at or after row move down by one. For example, merged rows
        /// [2, 5] with an insert at 3 become [2, 6].
        /// </summary>
        public void InsertRow(int row)
        {
            mTable.Rows.InsertAt(mTable.NewRow(), row);
            lstOutlineLevel.Insert(row, 0);
            Global.gCellImages.Insert(row, "");
            for (int i = 0; i < lstMergedRows.Count; i++)
            {
                if (lstMergedRows[i] >= row) lstMergedRows[i]++;
            }
            for (int i = 0; i < lstBoldRows.Count; i++)
            {
                if (lstBoldRows[i] >= row) lstBoldRows[i]++;
            }
        }

        /// <summary>
        /// The blank row is shown with zero height, and the row details area is shown instead. The
        /// Rows getter reports 0 in this state.
        /// </summary>
        public void InsertInfoRow()
        {
            mTable.Rows.Add(mTable.NewRow());
            mGrid.RowHeight = 0;
            mGrid.MinRowHeight = 0;
            mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
            lstOutlineLevel = new List<int>();
            lstOutlineLevel.Add(0);
        }

        public void InsertEmptyRow()
        {
            mTable.Rows.Add(mTable.NewRow());
        }

        /// <summary>
        /// Copies the rounded widths and display indexes into lColumnsUnsorted, stores the sort
        /// state and writes the table back to the user's slot. Only the first RowData entry is
        /// removed from lColumns.
        /// </summary>
        public void Save()
        {
            if (lColumns == null) return;
            if (mTableInd < 0) return;
            foreach (GridColumn gc in lColumns)
            {
                if (gc.Name == "RowData")
                {
                    lColumns.Remove(gc);
                    break;
                }
            }
            if (lColumnsUnsorted == null) return;
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                foreach (GridColumn gc in lColumnsUnsorted)
                {
                    if (gc.Name == dgc.Header.ToString())
                    {
                        gc.Width = Math.Round(dgc.Width.DisplayValue, 0);
                        gc.Index = dgc.DisplayIndex;
                        break;
                    }
                }
            }
            mGridTable.Columns = lColumnsUnsorted;
            if (mGridTyp != eGridTyp.UmsGrid_Detail)
            {
                if (String.IsNullOrEmpty(msColSort))
                {
                    mGridTable.SortDirection = SORT_NONE;
                }
                else
                {
                    mGridTable.SortCol = msColSort;
                    mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
                }
            }
            else
            {
                // In detail grids the direction is saved only for the Buchung column.
                if (msColSort == "Buchung") mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
            }
            Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
        }

        public void AddExpandableOption()
        {
            Exop = new ExpandableOptions(lColumns, Global.grdCustom);
            Exop.Margin = new Thickness(0, 0, 0, 0);
            Exop.Height = 30;
            Exop.Width = 30;
            Exop.Cursor = Cursors.Hand;
            Exop.HorizontalAlignment = HorizontalAlignment.Right;
            Exop.VerticalAlignment = VerticalAlignment.Top;
            Exop.BtnOkClicked += new EventHandler(OnOKClick);
        }

        public void AddExpandableSum()
        {
            Exop_Sum = new ExpandableSum();
            Exop_Sum.Margin = new Thickness(0, 0, 0, 0);
            Exop_Sum.Height = 30;
            Exop_Sum.Width = 30;
            Exop_Sum.Cursor = Cursors.Hand;
            Exop_Sum.HorizontalAlignment = HorizontalAlignment.Right;
            Exop_Sum.VerticalAlignment = VerticalAlignment.Top;
            Exop_Sum.BtnMoveClicked += new EventHandler(OnMoveSumsClick);
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            if (Exop.OK)
            {
                lColumns = Exop.Spalten;
                mGridTable.Columns = lColumns;
                Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                ShowColumns();
                ColumnsChangedEventHandler columnsChanged = GridBaseColumnsChanged;
                // If there is at least one listener to this event
                if (columnsChanged != null)
                {
                    // Call the listeners
                    columnsChanged();
                }
            }
        }
        /// <summary>
        /// Moves the sums panel around four positions, and MoveImage picks the arrow for each.
        /// bExop_SumsMargin is cleared after a manual move and passed on to Update.
        /// </summary>
        private void OnMoveSumsClick(object sender, EventArgs e)
        {
            bExop_SumsMargin = false;
            if (Exop_Sum.HorizontalAlignment == HorizontalAlignment.Left)
            {
                Exop_Sum.HorizontalAlignment = HorizontalAlignment.Right;
                if (Exop_Sum.VerticalAlignment == VerticalAlignment.Top)
                {
                    Exop_Sum.Margin = new Thickness(pExop_Sums.X / Global.dpi, mGrid.ActualHeight - 150, 340, 70);
                    Exop_Sum.VerticalAlignment = VerticalAlignment.Bottom;
                    Exop_Sum.MoveImage = 1;
                }
                else
                {
                    Exop_Sum.Margin = new Thickness(0, 27, 340, 40);
                    Exop_Sum.VerticalAlignment = VerticalAlignment.Top;
                    Exop_Sum.MoveImage = 2;
                }
            }
            else
            {
                Exop_Sum.HorizontalAlignment = HorizontalAlignment.Left;
                if (Exop_Sum.VerticalAlignment == VerticalAlignment.Top)
                {
                    Exop_Sum.Margin = new Thickness(0, mGrid.ActualHeight - 150, 340, 70);
                    Exop_Sum.VerticalAlignment = VerticalAlignment.Bottom;
                    Exop_Sum.MoveImage = 0;
                }
                else
                {
                    Exop_Sum.Margin = new Thickness(0, 27, 340, 40);
                    Exop_Sum.VerticalAlignment = VerticalAlignment.Top;
                    Exop_Sum.MoveImage = 3;
                }
            }
        }

        public void ShowExpandableSums(string sTop, double Ein, double Aus, double Sum)
        {
            try
            {
                Thickness margin;
                string Eing = MibelixProcs.FormatBetragOut(Ein);
                string Ausg = MibelixProcs.FormatBetragOut(Aus);
                string Summ = MibelixProcs.FormatBetragOut(Sum);
                int rowcnt = mGrid.Items.Count;
                int vOffStart = 0;
                int vOffEnd = rowcnt;
                // Half of the visible rows. This value is not used later.
                int ViewPort = (int)(mGrid.ActualHeight / mGrid.MinRowHeight) / 2;
                int curIndex = mGrid.Items.IndexOf(mGrid.CurrentItem);
                ScrollViewer svscroll = FindVisualChild<ScrollViewer>(mGrid);
                if (svscroll != null)
                {
                    vOffStart = (int)svscroll.VerticalOffset;
                    vOffEnd = (int)svscroll.VerticalOffset + (int)svscroll.ViewportHeight + 1;
                }
                dgcExop_Sums = this.GetCell(mGrid, mRow, 0);
                pExop_Sums = dgcExop_Sums.PointToScreen(new Point(0, 0));
                // Example: offset 10 and viewport 20 give vOffEnd 31. A current row at 15 is in
                // the upper half (5 < 10), so the panel goes to the bottom.
                bool bLowerZone = (curIndex - vOffStart < ((vOffEnd - vOffStart) / 2));
                if (bLowerZone) margin = new Thickness(0, mGrid.ActualHeight - 150, 340, 70);
                else margin = new Thickness(0, 27, 340, 40);
                Exop_Sum.Update(sTop, Eing, Ausg, Summ, margin, bExop_SumsMargin, mKontoWaehrung);
                Exop_Sum.MoveImage = (bLowerZone ? 1 : 2);
                Exop_Sum.HorizontalAlignment = HorizontalAlignment.Right;
                Exop_Sum.VerticalAlignment = bLowerZone ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            }
            catch
            {
            }
        }

        public void ShowColumns(List<GridColumn> lNew)
        {
            lColumns = lNew;
            ShowColumns();
        }

        /// <summary>
        /// Bit 1 of Flag means visible.
        /// </summary>
        public void ShowColumns()
        {
            GridColumn gc;
            for (int k = 0; k < lColumns.Count; k++)
            {
                gc = lColumns[k];
                foreach (DataGridColumn dc in mGrid.Columns)
                {
                    if (dc.Header.ToString() == gc.Name)
                    {
                        dc.Visibility = ((gc.Flag & 1) == 1) ? Visibility.Visible : Visibility.Hidden;
                        break;
                    }
                }
            }
        }

        public void ShowUmsColumns()
        {
            GridColumn gc;
            bool bPayPal = Exop_Ums.PayPal;
            for (int k = 0; k < lColumns.Count; k++)
            {
                gc = lColumns[k];
                foreach (DataGridColumn dc in mGrid.Columns)
                {
                    if (dc.Header.ToString() == gc.Name)
                    {
                        // The Gebühr column is shown only when the PayPal option is set as well.
                        if (dc.Header.ToString() == "Gebühr")
                            dc.Visibility = (((gc.Flag & 1) == 1) && bPayPal) ? Visibility.Visible : Visibility.Hidden;
                        else
                            dc.Visibility = ((gc.Flag & 1) == 1) ? Visibility.Visible : Visibility.Hidden;
                        break;
                    }
                }
            }
        }

        public virtual void ZeigeOptions()
        {
            if (Exop != null) Exop.ExpandOptions();
        }

        public void ZeigeOptionsKonto()
        {
            if (Exop_Konto != null) Exop_Konto.ExpandOptions();
        }

        public void ZeigeOptionsUms(bool bOption = false, bool bPayPal = false)
        {
            if (Exop_Ums != null)
            {
                Exop_Ums.Options = bOption;
                Exop_Ums.PayPal = bPayPal;
                Exop_Ums.ExpandOptions();
            }
        }

        /// <summary>
        /// Asks for all or only the selected rows (skipped for evaluations, which export all), asks
        /// for the file name, writes it, and remembers the folder for next time.
        /// </summary>
        public bool ExportCSV(bool FromAuswertung = false)
        {
            bool bAll = true;
            if (!FromAuswertung)
            {
                frmCSVExport frmExport = new frmCSVExport();
                frmExport.ShowDialog();
                if (!frmExport.DialogResult.Value) return false;
                bAll = frmExport.Option == 0;
            }
            Microsoft.Win32.SaveFileDialog dlgSave = new Microsoft.Win32.SaveFileDialog();
            try
            {
                _FromAuswertung = FromAuswertung;
                string sPath = "";
                Serialiser = MibelixOption.Serializer;
                if (Serialiser != null)
                {
                    sPath = Serialiser.CurUser.Option.Setting.ExCSVPath.Trim();
                    // Paths that contain "..\\" are resolved against the current working folder.
                    if (sPath.IndexOf("..\\") > -1)
                    {
                        sPath = System.IO.Path.Combine(Directory.GetCurrentDirectory(), sPath);
                    }
                }
                if (!String.IsNullOrEmpty(sPath))
                {
                    string sDir = System.IO.Path.GetDirectoryName(sPath.Trim(new char[] { '\\' }));
                    if (!Directory.Exists(sDir))
                    {
                        dlgSave.InitialDirectory = System.IO.Path.GetDirectoryName(MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixDataPath));
                    }
                    else
                    {
                        dlgSave.InitialDirectory = System.IO.Path.GetFullPath(sPath);
                    }
                }
                dlgSave.DefaultExt = ".csv";
                dlgSave.Filter = "CSV Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
                if (!Directory.Exists(dlgSave.InitialDirectory)) dlgSave.InitialDirectory = Directory.GetCurrentDirectory();
                dlgSave.CheckFileExists = false;
                if (dlgSave.ShowDialog() != true)
                {
                    return false;
                }
                if (SaveGridToFile(dlgSave.FileName, bAll))
                {
                    MessageBox.Show("Die Datei '" + dlgSave.FileName + "' wurde erfolgreich erstellt.", "CSV Export");
                    if (Serialiser != null) Serialiser.CurUser.Option.Setting.ExCSVPath = System.IO.Path.GetDirectoryName(dlgSave.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\nPath: " + dlgSave.InitialDirectory + "\r\n File: " + dlgSave.FileName + ex.ToString(), "Export in CSV Format");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the header first, because GetHeader fills csvCols. Fields are separated by
        /// semicolons and are not quoted. Line breaks and tabs become spaces, and the trailing
        /// semicolon is removed. Encoding.Default is the system ANSI code page.
        /// </summary>
        private bool SaveGridToFile(string sFilename, bool bAll)
        {
            if (_FromAuswertung) return SaveAuswertungToFile(sFilename);
            string sLine = "";
            string[] DateColumns = new string[] { "Datum", "Fällig am", "Skontodatum", "Auftragsdatum" };
            string[] AmountColumns = new string[] { "Saldo", "Betrag", "Differenz absolut", "Differenz in %", "Skonto %" };
            try
            {
                StreamWriter sw = new StreamWriter(sFilename, false, Encoding.Default);
                sw.WriteLine(GetHeader());
                if (mModus == eModus.DepotChart)
                {
                    if (bAll)
                    {
                        for (int row = 0; row < mTable.Rows.Count; row++)
                        {
                            sLine = "";
                            foreach (int col in csvCols)
                            {
                                // In depot charts, column 0 holds a date.
                                if (col == 0) sLine = sLine + MibelixProcs.ConvHbci2DateString(mTable.Rows[row][col].ToString()) + ";";
                                else sLine = sLine + MibelixProcs.FormatBetragOut(mTable.Rows[row][col].ToString()) + ";";
                            }
                            sLine = sLine.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
                            sLine = sLine.Substring(0, sLine.Length - 1);
                            sw.WriteLine(sLine);
                        }
                    }
                    else
                    {
                        foreach (DataRowView drv in mGrid.SelectedItems)
                        {
                            sLine = "";
                            foreach (int col in csvCols)
                            {
                                DataGridColumn dgc = mGrid.Columns[col];
                                TextBlock tb = dgc.GetCellContent(drv) as TextBlock;
                                if (tb != null)
                                {
                                    if (col == 0) sLine = sLine + MibelixProcs.ConvHbci2DateString(tb.Text) + ";";
                                    else sLine = sLine + MibelixProcs.FormatBetragOut(tb.Text) + ";";
                                }
                                else
                                {
                                    sLine += ";";
                                }
                            }
                            sLine = sLine.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
                            sLine = sLine.Substring(0, sLine.Length - 1);
                            sw.WriteLine(sLine);
                        }
                    }
                }
                else if (mbInit)
                {
                    string sHeader = "";
                    // Row numbers refer to view order, so the values are read from a copy of the
                    // view.
                    List<int> lRows = bAll ? AllRowNumbers : SelectedRowNumbers;
                    foreach (int row in lRows)
                    {
                        sLine = "";
                        foreach (int col in csvCols)
                        {
                            sHeader = mGrid.Columns[col].Header.ToString();
                            if (DateColumns.Contains(sHeader))
                                sLine = sLine + MibelixProcs.ConvHbci2DateString(mTable.DefaultView.ToTable().Rows[row][col].ToString()) + ";";
                            else if (AmountColumns.Contains(sHeader))
                            {
                                if (mModus == eModus.Depot || mModus == eModus.DepotOrderbuch)
                                    sLine = sLine + MibelixProcs.FormatBetragOut(mTable.DefaultView.ToTable().Rows[row][col].ToString(), 3) + ";";
                                else
                                    sLine = sLine + MibelixProcs.FormatBetragOut(mTable.DefaultView.ToTable().Rows[row][col].ToString()) + ";";
                            }
                            else sLine = sLine + mTable.DefaultView.ToTable().Rows[row][col].ToString() + ";";
                        }
                        sLine = sLine.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
                        sLine = sLine.Substring(0, sLine.Length - 1);
                        sw.WriteLine(sLine);
                    }
                }
                else
                {
                    IList items = bAll ? mGrid.Items : mGrid.SelectedItems;
                    foreach (DataRowView drv in items)
                    {
                        sLine = "";
                        foreach (int col in csvCols)
                        {
                            DataGridColumn dgc = mGrid.Columns[col];
                            // Reads the displayed text. Cells with no TextBlock give an empty
                            // field.
                            TextBlock tb = dgc.GetCellContent(drv) as TextBlock;
                            if (tb != null)
                            {
                                if (DateColumns.Contains(dgc.Header.ToString()))
                                    sLine = sLine + MibelixProcs.ConvHbci2DateString(tb.Text) + ";";
                                else if (AmountColumns.Contains(dgc.Header.ToString()))
                                {
                                    if (mModus == eModus.Depot || mModus == eModus.DepotOrderbuch)
                                        sLine = sLine + MibelixProcs.FormatBetragOut(tb.Text, 3) + ";";
                                    else
                                        sLine = sLine + MibelixProcs.FormatBetragOut(tb.Text) + ";";
                                }
                                else sLine = sLine + tb.Text + ";";
                            }
                            else
                            {
                                sLine += ";";
                            }
                        }
                        sLine = sLine.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
                        sLine = sLine.Substring(0, sLine.Length - 1);
                        sw.WriteLine(sLine);
                    }
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "SaveGridToFile");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exports every table row. Column 0 is indented by outline level. The Buchung column is
        /// written as a date.
        /// </summary>
        private bool SaveAuswertungToFile(string sFilename)
        {
            string sLine = "";
            try
            {
                StreamWriter sw = new StreamWriter(sFilename, false, Encoding.Default);
                sw.WriteLine(GetHeader());
                int iBuchungCol = 0;
                string sIndent;
                for (int i = 0; i < mGrid.Columns.Count; i++)
                {
                    if (mGrid.Columns[i].Header.ToString() == "Buchung")
                    {
                        iBuchungCol = i;
                        break;
                    }
                }
                for (int row = 0; row < mTable.Rows.Count; row++)
                {
                    sLine = "";
                    foreach (int col in csvCols)
                    {
                        if (col == 0)
                        {
                            if (lstOutlineLevel.Count == mTable.Rows.Count)
                            {
                                int iLevel = lstOutlineLevel[row];
                                // Levels 0 and 17 get no indent. For example, level 2 gives 6
                                // spaces followed by "-- ".
                                if (iLevel != 17 && iLevel != 0) sIndent = " ".PadLeft(iLevel * 3, ' ') + "-- ";
                                else sIndent = "";
                                sLine = sLine + sIndent + GetText(row, col) + ";";
                            }
                            else sLine = sLine + GetText(row, col) + ";";
                        }
                        else if (col == iBuchungCol) sLine = sLine + MibelixProcs.ConvHbci2DateString(GetText(row, col)) + ";";
                        else sLine = sLine + GetText(row, col) + ";";
                    }
                    sLine = sLine.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
                    sLine = sLine.Substring(0, sLine.Length - 1);
                    sw.WriteLine(sLine);
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "SaveAuswertungToFile");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Visible columns in display order. Checkbox headers are skipped. The stack-panel header
        /// is exported as "Kategorie", and only for evaluations.
        /// </summary>
        public string GetHeader()
        {
            string sHeader = "";
            string sCol = "";
            csvCols = new List<int>();
            List<DataGridColumn> lSorted = mGrid.Columns.OrderBy(si => si.DisplayIndex).ToList();
            try
            {
                foreach (DataGridColumn dgc in lSorted)
                {
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        if (dgc.Header.ToString().IndexOf("CheckBox") > -1)
                        {
                            continue;
                        }
                        if (dgc.Header.ToString().IndexOf("MibelixStackPanel") > -1)
                        {
                            if (!_FromAuswertung)
                            {
                                continue;
                            }
                            sCol = "Kategorie";
                        }
                        else sCol = dgc.Header.ToString();
                        sHeader += sCol;
                        sHeader += ";";
                        if (mbInit) csvCols.Add(GetColumnFromItems(sCol));
                        else csvCols.Add(GetColumnFromGrid(sCol));
                    }
                }
                // With no exported column the header is empty, Substring(-1) throws, and the error
                // is shown.
                sHeader = sHeader.Substring(0, sHeader.Length - 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "Export in CSV Format: GetHeader");
            }
            return sHeader;
        }

        /// <summary>
        /// Switches the header icon and then the expansion state of every level at once.
        /// </summary>
        public void Expand(StackPanel sp)
        {
            if (sp != null)
            {
                Image img = (Image)sp.Children[0];
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                if (mColExpanded) bmp.UriSource = Global.uriPlus;
                else bmp.UriSource = Global.uriMinus;
                bmp.EndInit();
                img.Source = bmp;
                mColExpanded = !mColExpanded;
            }
            foreach (RowDef rd in mGrid.Items)
            {
                if (rd.Children.Count > 0)
                {
                    rd.IsExpanded = mColExpanded;
                    ExpandChildren(rd);
                }
            }
        }

        public void ExpandChildren(RowDef rd)
        {
            foreach (RowDef child in rd.Children)
            {
                if (child.Children.Count > 0)
                {
                    child.IsExpanded = mColExpanded;
                    ExpandChildren(child);
                }
            }
        }

        public void SelectKategorie(int ID)
        {
            // mColExpanded is set to false so that Expand switches it to true and opens every
            // level.
            if (mbExpandGrid)
            {
                StackPanel sp = (StackPanel)mGrid.Columns[0].Header;
                mColExpanded = false;
                if (sp != null)
                {
                    Expand(sp);
                    mbExpandGrid = false;
                }
            }
            if (mGrid.Items.Count > 0)
            {
                // -1, or an ID that is not found, selects the first row.
                if (ID == -1)
                {
                    mGrid.SelectedItem = mGrid.Items[0];
                    mGrid.ScrollIntoView(mGrid.Items[0]);
                }
                else
                {
                    bool bFound = false;
                    foreach (RowDef rd in mGrid.Items)
                    {
                        if (rd.ID == ID)
                        {
                            rd.IsSelected = true;
                            mGrid.SelectedItem = rd;
                            mGrid.ScrollIntoView(rd);
                            bFound = true;
                            break;
                        }
                        if (rd.Children.Count > 0)
                        {
                            bFound = SearchInChildren(rd, ID);
                        }
                        if (bFound)
                        {
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        mGrid.SelectedItem = mGrid.Items[0];
                        try
                        {
                            mGrid.ScrollIntoView(mGrid.Items[0]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands ancestors upwards until it reaches a parent with ID 0 or less.
        /// </summary>
        private void ExpandAllParents(RowDef rd)
        {
            RowDef parent = rd.Parent;
            if (parent != null)
            {
                int parentID = parent.ID;
                while (parentID > 0)
                {
                    parent.IsExpanded = true;
                    parent = parent.Parent;
                    parentID = parent != null ? parent.ID : 0;
                }
            }
        }

        private bool SearchInChildren(RowDef rd, int ID)
        {
            bool bFound = false;
            foreach (RowDef child in rd.Children)
            {
                if (child.ID == ID)
                {
                    child.IsSelected = true;
                    ExpandAllParents(child);
                    mGrid.SelectedItem = child;
                    mGrid.ScrollIntoView(child);
                    bFound = true;
                    break;
                }
                if (child.Children.Count > 0) bFound = SearchInChildren(child, ID);
                if (bFound)
                {
                    break;
                }
            }
            return bFound;
        }

        public bool SelectKategorie(string Kat, ref string sKatFound, ref int KatID)
        {
            bool bFound = false;
            if (mbExpandGrid)
            {
                StackPanel sp = (StackPanel)mGrid.Columns[0].Header;
                mColExpanded = false;
                if (sp != null)
                {
                    Expand(sp);
                    mbExpandGrid = false;
                }
            }
            if (mGrid.Items.Count > 0)
            {
                if (!String.IsNullOrEmpty(Kat))
                {
                    foreach (RowDef rd in mGrid.Items)
                    {
                        // The cell is upper-cased but Kat is not, so Kat must already be upper
                        // case to match.
                        if (rd.Cells[0].cell.ToUpper().StartsWith(Kat))
                        {
                            rd.IsSelected = true;
                            mGrid.SelectedItem = rd;
                            mGrid.ScrollIntoView(rd);
                            sKatFound = rd.Cells[0].cell;
                            KatID = rd.ID;
                            bFound = true;
                            break;
                        }
                        if (rd.Children.Count > 0)
                        {
                            bFound = SearchInChildren(rd, Kat, ref sKatFound, ref KatID);
                        }
                        if (bFound)
                        {
                            rd.IsExpanded = true;
                            break;
                        }
                    }
                }
            }
            return bFound;
        }

        private bool SearchInChildren(RowDef rd, string Kat, ref string sKatFound, ref int KatID)
        {
            bool bFound = false;
            foreach (RowDef child in rd.Children)
            {
                if (child.Cells[0].cell.ToUpper().StartsWith(Kat))
                {
                    child.IsSelected = true;
                    mGrid.SelectedItem = child;
                    mGrid.ScrollIntoView(child);
                    sKatFound = child.Cells[0].cell;
                    KatID = child.ID;
                    bFound = true;
                    rd.IsExpanded = true;
                    break;
                }
                if (child.Children.Count > 0) bFound = SearchInChildren(child, Kat, ref sKatFound, ref KatID);
                if (bFound)
                {
                    child.IsExpanded = true;
                    break;
                }
            }
            return bFound;
        }

        public void FillGridKat(TreeView tvKat)
        {
            clsTreeView cKV;
            foreach (KategorieDaten kat in Global.gKat.Items)
            {
                cKV = new clsTreeView();
                AddItemToListViewRecursive(cKV, kat);
                tvKat.Items.Add(cKV);
            }
        }

        private void AddItemToListViewRecursive(clsTreeView cKV, KategorieDaten kat)
        {
            cKV.IsSelected = false;
            cKV.dKat = kat;
            foreach (KategorieDaten child in kat.Childs)
            {
                AddChildToListViewRecursive(cKV, child);
            }
        }

        private void AddChildToListViewRecursive(clsTreeView cKV, KategorieDaten kat)
        {
            clsTreeView cChild = new clsTreeView();
            cChild.IsSelected = false;
            cChild.dKat = kat;
            foreach (KategorieDaten child in kat.Childs)
            {
                AddChildToListViewRecursive(cChild, child);
            }
            cKV.Children.Add(cChild);
        }

        public void SetBackgroundColor(int row, string colname, Brush color, bool bBold = false)
        {
            int col = GetColIndexByName(colname);
            SetBackgroundColor(row, col, color, bBold);
        }

        /// <summary>
        /// A null colour restores the alternating row brush by row parity. If the resource lookup
        /// fails, the row's own background is used.
        /// </summary>
        public void SetBackgroundColor(int row, int col, Brush color, bool bBold = false)
        {
            DataGridCell cell = GetCell(mGrid, row, col);
            if (cell == null) return;
            if (color != null) cell.Background = color;
            else
            {
                try
                {
                    if (row % 2 == 0)
                    {
                        cell.Background = (Brush)FindResource("DataGridBackgroundBrush");
                    }
                    else
                    {
                        cell.Background = (Brush)FindResource("RowBackgroundAlternateBrush");
                    }
                }
                catch
                {
                    DataGridRow dgr = mGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
                    cell.Background = dgr.Background;
                }
            }
            if (bBold) cell.Style = BoldStyle(true);
        }

        public void SetRowBackgroundColor(int row, Brush color, bool bBold = false, bool bCellStyle = false)
        {
            try
            {
                DataGridRow dgr = mGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
                if (dgr != null)
                {
                    dgr.Background = color;
                    Style style = new Style();
                    if (bBold)
                    {
                        style = BoldStyle(false);
                    }
                    else
                    {
                        style.TargetType = typeof(DataGridRow);
                        style.BasedOn = TryFindResource("DataGridRowStyle") as Style;
                    }
                    // The trigger keeps the custom colour when the row is selected.
                    Trigger trgSelected = new Trigger() { Property = Selector.IsSelectedProperty, Value = true };
                    trgSelected.Setters.Add(new Setter(Control.BackgroundProperty, color));
                    style.Triggers.Add(trgSelected);
                    Trigger trgMouseOver = new Trigger() { Property = UIElement.IsMouseOverProperty, Value = true };
                    trgMouseOver.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));
                    trgMouseOver.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
                    style.Triggers.Add(trgMouseOver);
                    dgr.Style = style;
                }
            }
            catch
            {
            }
        }

        public void SetRowDefBackgroundColor(int row, Brush color, bool bBold = false, bool bCellStyle = false)
        {
            DependencyObject container = mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (container != null)
            {
                DataGridRow dgr = (DataGridRow)container;
                dgr.Background = color;
                if (bBold) dgr.Style = BoldStyle(false);
                if (bCellStyle)
                {
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        DataGridCell cell = GetCell(mGrid, row, dgc.DisplayIndex);
                        if (cell != null)
                        {
                            cell.Cursor = null;
                        }
                    }
                }
            }
        }

        public void SetRowForegroundColor(int row, Brush color, bool bBold = false, bool bCellStyle = false)
        {
            DataGridRow dgr = mGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (dgr != null)
            {
                dgr.Foreground = color;
                Style style = new Style();
                if (bBold)
                {
                    style = BoldStyle(false);
                }
                else
                {
                    style.TargetType = typeof(DataGridRow);
                    style.BasedOn = TryFindResource("DataGridRowStyle") as Style;
                }
                Trigger trgSelected = new Trigger() { Property = Selector.IsSelectedProperty, Value = true };
                trgSelected.Setters.Add(new Setter(Control.ForegroundProperty, color));
                style.Triggers.Add(trgSelected);
                dgr.Style = style;
            }
        }

        public void SetRowForegroundColorAndToolTip(int row, Brush color, string ToolTip)
        {
            DataGridRow dgr = GetRow(mGrid, row);
            if (dgr != null)
            {
                dgr.Foreground = color;
                dgr.ToolTip = ToolTip;
            }
            GetCell(mGrid, row, 0);
        }

        public void SetForegroundColor(int row, int col, Brush color)
        {
            DataGridCell cell = GetCell(mGrid, row, col);
            if (cell == null) return;
            if (color != null) cell.Foreground = color;
        }

        public void SetForegroundColor(int row, string colname, Brush color)
        {
            int col = GetColIndexByName(colname);
            SetForegroundColor(row, col, color);
        }

        public void SetToolTip(int row, string colname, string ToolTip)
        {
            int col = GetColIndexByName(colname);
            SetToolTip(row, col, ToolTip);
        }

        public void SetToolTip(int row, int col, string ToolTip)
        {
            if (col < 0)
            {
                DataGridRow dgr = GetRow(mGrid, row);
                if (dgr != null) dgr.ToolTip = ToolTip;
            }
            else
            {
                DataGridCell cell = GetCell(mGrid, row, col);
                if (cell == null) return;
                cell.ToolTip = ToolTip;
            }
        }

        public void SetEnabled(int row, int col, bool bEnabled)
        {
        }

        /// <summary>
        /// When the row has no container yet, the layout is updated and the row is scrolled into
        /// view to create one, which moves the visible area. Returns null when the cell cannot be
        /// reached.
        /// </summary>
        public DataGridCell GetCell(DataGrid dg, int rowIndex, int columnIndex)
        {
            try
            {
                DataGridRow dgr = dg.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                if (dgr == null)
                {
                    dg.UpdateLayout();
                    dg.ScrollIntoView(dg.Items[rowIndex]);
                    dgr = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                    if (dgr == null) return null;
                }
                FrameworkElement content = dg.Columns[columnIndex].GetCellContent(dgr);
                return content.Parent as DataGridCell;
            }
            catch
            {
                return null;
            }
        }

        public DataGridCell GetCellHierarchie(DataGrid dg, int rowIndex, int columnIndex)
        {
            try
            {
                RowDef rd = (RowDef)dg.Items[rowIndex];
                if (rd == null) return null;
                DataGridRow dgr = dg.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                if (dgr == null)
                {
                    dg.UpdateLayout();
                    dg.ScrollIntoView(dg.Items[rowIndex]);
                    dgr = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                    if (dgr == null) return null;
                }
                FrameworkElement content = dg.Columns[columnIndex].GetCellContent(dgr);
                return content.Parent as DataGridCell;
            }
            catch
            {
                return null;
            }
        }

        public DataGridRow GetRow(DataGrid dg, int rowIndex)
        {
            try
            {
                DataGridRow dgr = dg.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                if (dgr == null)
                {
                    dg.UpdateLayout();
                    dg.ScrollIntoView(dg.Items[rowIndex]);
                    dgr = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                    if (dgr == null) return null;
                }
                return dgr;
            }
            catch
            {
                return null;
            }
        }

        public void UnderlineCell(int row, int col)
        {
            DataGridCell cell = GetCell(mGrid, row, col);
            Style style = new Style();
            style.TargetType = typeof(DataGridCell);
            style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.OverLine));
            style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            Trigger trgMouseOver = new Trigger() { Property = UIElement.IsMouseOverProperty, Value = true };
            trgMouseOver.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Blue));
            trgMouseOver.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            style.Triggers.Add(trgMouseOver);
            cell.Style = style;
        }

        /// <summary>
        /// Only recorded here; the merge takes effect when GridDef is built.
        /// </summary>
        public void MergeRow(int row, string Text)
        {
            lstMergedRows.Add(row);
            lstMergedText.Add(Text);
        }

        public void UpdateMergeText(int row, string Text)
        {
            try
            {
                foreach (RowDef rd in mGrid.Items)
                {
                    if (rd.RowNumber == row)
                    {
                        rd.MergedText = Text;
                        return;
                    }
                }
            }
            catch
            {
            }
        }

        public void UpdateHGridText(int row, int col, string Text)
        {
            try
            {
                foreach (RowDef rd in mGridDef.Display)
                {
                    if (rd.RowNumber == row)
                    {
                        clsCell cell = new clsCell(Text, Text);
                        rd.Cells[col] = cell;
                        return;
                    }
                }
            }
            catch
            {
            }
        }

        public void SetBold(int row, int col)
        {
            if (col < 0)
            {
                DataGridRow dgr = GetRow(mGrid, row);
                if (dgr == null) return;
                dgr.Style = BoldStyle(false);
            }
            else
            {
                DataGridCell cell = GetCell(mGrid, row, col);
                if (cell == null) return;
                cell.Style = BoldStyle(true);
            }
        }

        /// <summary>
        /// Rows that are not realized, and container requests, are recorded in lstBoldRows for
        /// GridDef to apply later.
        /// </summary>
        public void SetBold(int row, bool Fett, bool Container = false)
        {
            DataGridRow dgr = GetRow(mGrid, row);
            if (dgr == null | Container)
            {
                if (lstBoldRows.IndexOf(row) < 0) lstBoldRows.Add(row);
                mbBold = true;
            }
            else if (Fett) dgr.Style = BoldStyle(false);
            else dgr.Style = UnBoldStyle(false);
        }

        private Style BoldStyle(bool bCell = true)
        {
            Style style = new Style();
            if (bCell)
            {
                style.TargetType = typeof(DataGridCell);
                style.BasedOn = TryFindResource("DataGridCellStyle") as Style;
            }
            else
            {
                style.TargetType = typeof(DataGridRow);
                style.BasedOn = TryFindResource("DataGridDemoRowStyle") as Style;
            }
            style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            return style;
        }

        private Style UnBoldStyle(bool bCell = true)
        {
            Style style = new Style();
            if (bCell)
            {
                style.TargetType = typeof(DataGridCell);
                style.BasedOn = TryFindResource("DataGridCellStyle") as Style;
            }
            else
            {
                style.TargetType = typeof(DataGridRow);
                style.BasedOn = TryFindResource("DataGridDemoRowStyle") as Style;
            }
            style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Normal));
            return style;
        }

        /// <summary>
        /// Search callback for the dialog. Global.EXIT_SUCHE closes the search. The search
        /// continues from the row after the last hit and starts at row 0 again after a miss.
        /// Without case sensitivity both texts are upper-cased.
        /// </summary>
        public bool CallBack(bool CaseSensitive, string Text, bool FromStart)
        {
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }
            if (FromStart)
            {
                mSucheRow = 0;
                mSucheCol = 0;
            }
            if (!CaseSensitive) Text = Text.ToUpper();
            int iRows = mTable.Rows.Count;
            int iCols = mTable.Columns.Count;
            string sText = "";
            DataGridRow dgr;
            for (int row = mSucheRow; row < iRows; row++)
            {
                dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
                DataRowView drv = null;
                if (dgr != null) drv = dgr.Item as DataRowView;
                for (int col = mSucheCol; col < iCols; col++)
                {
                    if (drv != null) sText = GetSearchText(drv, col);
                    else sText = GetSearchText(row, col);
                    if (!CaseSensitive) sText = sText.ToUpper();
                    if (sText.IndexOf(Text) > -1)
                    {
                        mSucheRow = row + 1;
                        mRow = row;
                        mGrid.CurrentCell = new DataGridCellInfo(mGrid.Items[mRow], mGrid.Columns[0]);
                        if (mGridTyp == eGridTyp.KontoGrid) mGrid.SelectedIndex = row;
                        else Row = row;
                        if (mGridTyp == eGridTyp.UmsGrid)
                        {
                            RowDef rd = (RowDef)mGrid.Items[row];
                            row = rd.RowNumber;
                        }
                        if (drv != null)
                        {
                            mGrid.ScrollIntoView(dgr);
                            dgr.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                        else
                        {
                            object item = mGrid.Items[row];
                            mGrid.SelectedItem = item;
                        }
                        mSucheCol = 0;
                        return true;
                    }
                    mSucheCol = 0;
                }
            }
            mSucheRow = 0;
            mSucheCol = 0;
            return false;
        }

        /// <summary>
        /// Detail-grid variant. It searches the MibelixUmsatz properties through GetUmsSearchText.
        /// </summary>
        public bool CallBackUms(bool CaseSensitive, string Text, bool FromStart)
        {
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }
            if (FromStart)
            {
                mSucheRow = 0;
                mSucheCol = 0;
            }
            if (!CaseSensitive) Text = Text.ToUpper();
            int iRows = mGrid.Items.Count;
            int iCols = mGrid.Columns.Count;
            string sText = "";
            MibelixUmsatz ums = null;
            for (int row = mSucheRow; row < iRows; row++)
            {
                ums = (MibelixUmsatz)mGrid.Items[row];
                for (int col = mSucheCol; col < iCols; col++)
                {
                    sText = GetUmsSearchText(row, col, ums);
                    if (!CaseSensitive) sText = sText.ToUpper();
                    if (sText.IndexOf(Text) > -1)
                    {
                        mSucheRow = row + 1;
                        mSucheCol = 0;
                        mGrid.SelectedItem = ums;
                        mGrid.ScrollIntoView(ums);
                        DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
                        if (dgr != null)
                            dgr.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        return true;
                    }
                }
                mSucheCol = 0;
                mSucheChild = 0;
            }
            mSucheRow = 0;
            mSucheCol = 0;
            return false;
        }

        /// <summary>
        /// Hierarchy variant. Top-level cells honour lColumnsSearch, children's cells do not. A
        /// match in a child expands the parent and selects the parent row. Items[0] is read before
        /// the loop, so an empty grid throws.
        /// </summary>
        public bool CallBackHierarchie(bool CaseSensitive, string Text, bool FromStart)
        {
            if (FromStart)
            {
                mSucheRow = 0;
                mSucheCol = 0;
            }
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }
            if (!CaseSensitive) Text = Text.ToUpper();
            int iRows = mGrid.Items.Count;
            int iCols = ((RowDef)mGrid.Items[0]).Cells.Count;
            string sText = "";
            RowDef rd = null;
            for (int row = mSucheRow; row < iRows; row++)
            {
                rd = (RowDef)mGrid.Items[row];
                for (int col = mSucheCol; col < iCols; col++)
                {
                    if (lColumnsSearch.IndexOf(col) < 0) continue;
                    sText = CaseSensitive ? rd.Cells[col].cell : rd.Cells[col].cell.ToUpper();
                    if (sText.IndexOf(Text) > -1)
                    {
                        mSucheRow = row + 1;
                        mSucheCol = col + 1;
                        object item = mGrid.Items[row];
                        mGrid.SelectedItem = item;
                        mGrid.ScrollIntoView(item);
                        DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
                        if (dgr != null)
                            dgr.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        return true;
                    }
                }
                if (rd.Children.Count > 0)
                {
                    RowDef child = null;
                    for (int iChild = mSucheChild; iChild < rd.Children.Count; iChild++)
                    {
                        child = rd.Children[iChild];
                        for (int col = mSucheCol; col < iCols; col++)
                        {
                            sText = CaseSensitive ? child.Cells[col].cell : child.Cells[col].cell.ToUpper();
                            if (sText.IndexOf(Text) > -1)
                            {
                                rd.IsExpanded = true;
                                mSucheCol = col + 1;
                                mSucheChild = iChild + 1;
                                mSucheRow = row + mSucheChild;
                                object item = mGrid.Items[row];
                                mGrid.SelectedItem = item;
                                mGrid.ScrollIntoView(item);
                                DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
                                if (dgr != null)
                                    dgr.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                return true;
                            }
                        }
                    }
                }
                mSucheCol = 0;
                mSucheChild = 0;
            }
            mSucheRow = 0;
            mSucheCol = 0;
            return false;
        }

        /// <summary>
        /// Ctrl+C copies the current cell. A TextBlock gives its text; account and detail grids use
        /// the matching property of the bound object.
        /// </summary>
        public bool STRGC()
        {
            try
            {
                DataGridCell cell = DataGridExtensions.GetCurrentDataGridCell(mGrid);
                if (cell == null) return false;
                TextBlock tb = cell.Content as TextBlock;
                if (tb != null)
                {
                    MibelixProcs.SetClipboardText(tb.Text);
                    return true;
                }
                if (mGridTyp == eGridTyp.KontoGrid)
                {
                    ContentPresenter cp = cell.Content as ContentPresenter;
                    clsKonto konto = cp.Content as clsKonto;
                    if (cell.Column.Header.ToString() == "Konto")
                    {
                        MibelixProcs.SetClipboardText(konto.Kontoname);
                    }
                    else if (cell.Column.Header.ToString() == "Saldo")
                    {
                        MibelixProcs.SetClipboardText(konto.SaldoShow);
                    }
                    return true;
                }
                if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    ContentPresenter cp = cell.Content as ContentPresenter;
                    if (cp != null)
                    {
                        MibelixUmsatz ums = cp.Content as MibelixUmsatz;
                        if (cell.Column.Header.ToString() == "Kategorie")
                        {
                            MibelixProcs.SetClipboardText(ums.KatName);
                        }
                    }
                    else
                    {
                        if (cell.Column.Header.ToString() == "Notiz")
                        {
                            TextBox txt = cell.Content as TextBox;
                            if (txt != null)
                            {
                                MibelixProcs.SetClipboardText(txt.SelectedText);
                            }
                            else if (cell.ToolTip != null) MibelixProcs.SetClipboardText(cell.ToolTip.ToString());
                        }
                        else if (cell.ToolTip != null) MibelixProcs.SetClipboardText(cell.ToolTip.ToString());
                    }
                    return true;
                }
                MibelixProcs.SetClipboardText(cell.Content.ToString());
            }
            catch (Exception ex)
            {
                string sMsg = "Ein Fehler ist aufgetreten\r\n\r\n";
                // When copying fails, the title of the window that holds the clipboard open is
                // shown.
                sMsg += getOpenClipboardWindowText();
                sMsg = sMsg + "\r\n\r\n" + ex.Message;
                MessageBox.Show(sMsg, "Clipboard");
            }
            return false;
        }

        private string getOpenClipboardWindowText()
        {
            IntPtr hwnd = GetOpenClipboardWindow();
            StringBuilder sb = new StringBuilder(501);
            GetWindowText(hwnd.ToInt32(), sb, 500);
            return sb.ToString();
        }

        /// <summary>
        /// Returns true when the key was handled. F3 continues an open search.
        /// </summary>
        public bool DoPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.F:
                        if (mGridTyp == eGridTyp.UmsGrid_Detail) SearchUms();
                        else if (mGridTyp == eGridTyp.HierarchieGrid) SearchHierarchie();
                        else Search();
                        return true;
                    case Key.C:
                        return STRGC();
                    default:
                        return false;
                }
            }
            if (e.Key == Key.F3)
            {
                if (bSucheOpen && _frmSuche != null)
                {
                    _frmSuche.Weitersuchen();
                }
            }
            return false;
        }

        /// <summary>
        /// Visible columns (Flag bit 1) are the searchable ones. The dialog is modal and calls
        /// CallBack for each search.
        /// </summary>
        public void Search()
        {
            lColumnsSearch = new List<int>();
            foreach (GridColumn gc in lColumns)
            {
                if ((gc.Flag & 1) == 1)
                {
                    lColumnsSearch.Add(gc.Index);
                }
            }
            bSucheOpen = true;
            _frmSuche = new frmSuche(new frmSuche.CallbackDelegate(CallBack));
            _frmSuche.ShowDialog();
        }

        public void SearchUms()
        {
            lColumnsSearch = new List<int>();
            foreach (GridColumn gc in lColumns)
            {
                if ((gc.Flag & 1) == 1)
                {
                    lColumnsSearch.Add(gc.Index);
                }
            }
            bSucheOpen = true;
            _frmSuche = new frmSuche(new frmSuche.CallbackDelegate(CallBackUms));
            _frmSuche.ShowDialog();
        }

        public void SearchHierarchie()
        {
            lColumnsSearch = new List<int>();
            foreach (GridColumn gc in lColumns)
            {
                if ((gc.Flag & 1) == 1)
                {
                    lColumnsSearch.Add(gc.Index);
                }
            }
            bSucheOpen = true;
            _frmSuche = new frmSuche(new frmSuche.CallbackDelegate(CallBackHierarchie));
            _frmSuche.ShowDialog();
        }

        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] Summe = null)
        {
            MibelixDruck.Druck(mGrid, mTable, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, Summe);
        }

        public void DruckAuswertung(DruckOptionen opt, AuswData ausw, string[] Header, string[] BlockHeader, string[] Footer, string[] Summe = null)
        {
            MibelixDruck.DruckAuswertung(mGrid, ausw, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, Summe);
        }

        /// <summary>
        /// Digits lose their prefix, so NumPad7 gives "7" and D3 gives "3". Modifier keys give "".
        /// Other keys return their enum name.
        /// </summary>
        public string GetKey(Key key)
        {
            switch (key)
            {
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
                    return key.ToString().Substring(6);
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
                    return key.ToString().Substring(1);
                case Key.Subtract:
                case Key.OemMinus:
                    return "-";
                case Key.Add:
                case Key.OemPlus:
                    return "+";
                case Key.Multiply:
                    return "*";
                case Key.OemPeriod:
                    return ".";
                case Key.Decimal:
                case Key.OemComma:
                    return ",";
                case Key.Divide:
                    return "/";
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                    return "";
                case Key.Space:
                    return " ";
            }
            return key.ToString();
        }
    }
}
