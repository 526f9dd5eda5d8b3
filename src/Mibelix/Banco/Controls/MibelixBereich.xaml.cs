/*
 * A WPF control that lets the user pick a reporting period from a context menu opened over a combo
 * box and turns the chosen text into a from/to date pair. Init builds the menu according to Modus.
 * A click puts the item's header into the combo as its only item, and SetNewBereich passes that
 * text to GetBereich, which sets mFrom, mTo and mBereich before SelectionChanged is raised. The
 * numeric properties work the other way, turning an eBereich value into its header text. Init
 * reruns whenever Modus changes, which discards entries added by AddBereich.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaktionslogik für MibelixBereich.xaml
    /// </summary>
    public partial class MibelixBereich : UserControl
    {
        /// <summary>
        /// Builds the control, computes a first range and creates the menu, in that order. Errors
        /// go to a message box rather than to the caller, so the control can exist without a menu
        /// if InitializeComponent or Init fails.
        /// </summary>
        public MibelixBereich()
        {
            try
            {
                InitializeComponent();
                // At this point Modus still holds its registered default 0, which is not
                // Auswertung, so CurrentMonth becomes true. The setter already computes a range
                // from the combo's current text, before Init has built the menu.
                CurrentMonth = (Modus != eModus.Auswertung);
                Init();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixNetBereich()");
            }
        }

        /// <summary>
        /// Lets the caller choose whether month ranges include the current month. Unlike the
        /// parameterless constructor it does not call Init. The menu is built only when Modus is
        /// later set to an eModus member, because each member differs from the default 0 and
        /// therefore triggers the change callback.
        /// </summary>
        public MibelixBereich(bool bCurrentMonth)
        {
            try
            {
                InitializeComponent();
                CurrentMonth = bCurrentMonth;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixNetBereich(bool)");
            }
        }

        /// <summary>
        /// Shows the full exception text, with the stack trace that ToString includes. Setting
        /// Handled marks the exception as dealt with, so the dispatcher skips its default handling,
        /// which would end the application.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = string.Format("Ein Fehler ist aufgetreten:\n{0}", e.Exception.ToString());
            MessageBox.Show(errorMessage, "MibelixNetBereich", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        #region Variablen

        /// <summary>
        /// Start of the current range, set by GetBereich or, for a custom print range, by the
        /// dialog in MenuClickHandler. For 'alle' it is DateTime.MinValue.
        /// </summary>
        private DateTime mFrom;
        /// <summary>
        /// End of the current range. In Umsatz mode many ranges end ten days after today, and for
        /// 'alle' it is DateTime.MaxValue.
        /// </summary>
        private DateTime mTo;
        /// <summary>
        /// When true, month-based ranges in the general branches of GetBereich run up to today.
        /// When false, they stop at the last day of the previous month.
        /// </summary>
        private bool bCurrentMonth;
        /// <summary>
        /// The selection as an enum value; BereichNumber exposes its number. GetBereich,
        /// SetBereichFromIndex and the custom-range menu item set it.
        /// </summary>
        private eBereich mBereich;

        /// <summary>
        /// Change callback for Modus: rebuilds the context menu for the new mode. WPF calls it only
        /// when the value actually changes, so assigning the same mode twice causes no rebuild.
        /// Exceptions are swallowed.
        /// </summary>
        private static void OnModusChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                MibelixBereich bereich = obj as MibelixBereich;
                bereich.Init();
            }
            catch { }
        }

        /// <summary>
        /// Registered with default (eModus)0, a value no eModus member uses. Until Modus is set,
        /// Init therefore offers 'alle' and the numeric years, and GetBereich uses its general
        /// calendar-month branches.
        /// </summary>
        public static readonly DependencyProperty ModusProperty
                    = DependencyProperty.Register("Modus", typeof(eModus), typeof(MibelixBereich), new PropertyMetadata((eModus)0, OnModusChangedEvent));

        /// <summary>
        /// Registered without metadata, so it defaults to false and has no change callback. The
        /// name passed to Register matches the CLR wrapper Zeitraumwaehlen.
        /// </summary>
        public static readonly DependencyProperty ZeitraumWahlProperty = DependencyProperty.Register("Zeitraumwaehlen", typeof(bool), typeof(MibelixBereich));


        /// <summary>
        /// Header of the custom-range item. MenuClickHandler recognises that item by its Tag "99",
        /// not by this text, and GetBereich matches no branch for this 15-character string.
        /// </summary>
        private const string ZEITRAUM = "Zeitraum wählen";

        /// <summary>
        /// Menu headers double as keys. After a click, the header text reaches GetBereich's switch
        /// through btn.Text, so each string in these arrays must match a case label there exactly.
        /// Otherwise the default branch interprets it by its length.
        /// </summary>
        private string[] sYears = { "aktuelles Kalenderjahr", "letztes Kalenderjahr" };
        private string[] sQuarters = { "aktuelles Quartal", "letztes Quartal" };
        /// <summary>
        /// Entries shared by every mode. Months adds sMonthsUms only in Umsatz mode and
        /// sMonthsExport only in Export mode.
        /// </summary>
        private string[] sMonths = { "aktueller Monat", "letzter Monat", "vorletzter Monat", "letzte 3 Monate", "letzte 6 Monate", "letzte 9 Monate", "letzte 12 Monate" };
        private string[] sMonthsUms = { "letzte 18 Monate", "letzte 24 Monate" };
        private string[] sMonthsExport = { "letzte 13 Monate" };
        /// <summary>
        /// Day entries. In Umsatz mode, GetBereich ends each multi-day range except 'gestern' ten
        /// days after today; 'heute' and 'gestern' are single days in every mode.
        /// </summary>
        private string[] sDays = { "heute", "gestern", "letzte 7 Tage", "letzte 14 Tage", "letzte 30 Tage", "letzte 60 Tage", "letzte 90 Tage" };

        public delegate void ButtonClickEventHandler(string Key, int ID, string Reserve);
        public event ButtonClickEventHandler ButtonClick;

        /// <summary>
        /// Raised after the range changes: by SetNewBereich when _DoEvents is true, and by the
        /// custom-range item without checking _DoEvents. It carries no arguments, so handlers read
        /// the new range through the Datum and Bereich properties.
        /// </summary>
        public delegate void SelectionChangedEventHandler();
        public event SelectionChangedEventHandler SelectionChanged;

        #region Enums

        /// <summary>
        /// The numbers are identifiers, not positions. SetBereichFromIndex maps a number to the
        /// member with that value, and BereichNumber returns the member's value. Member names also
        /// serve as menu text, because SetBereichFromIndex and GetBereich(eBereich) replace
        /// underscores with spaces: letzte_12_Monate becomes "letzte 12 Monate" and Jahr_3 becomes
        /// "Jahr 3".
        /// </summary>
        public enum eBereich
        {
            alle = 13,
            aktuelles_Kalenderjahr = 1,
            letztes_Kalenderjahr = 2,
            /// <summary>
            /// Jahr_N stands for the calendar year N years before the current one. As text, "Jahr
            /// N" is six characters long, which sends it to the six-character branch of
            /// GetBereich's default case; that branch reads N from position 5.
            /// </summary>
            Jahr_2 = 14,
            Jahr_3 = 15,
            Jahr_4 = 16,
            Jahr_5 = 17,
            Jahr_6 = 28,
            Jahr_7 = 29,
            Jahr_8 = 30,
            aktueller_Monat = 3,
            letzter_Monat = 4,
            vorletzter_Monat = 25,
            letzte_2_Monate = 23,
            letzte_3_Monate = 6,
            letzte_4_Monate = 24,
            letzte_6_Monate = 5,
            letzte_9_Monate = 26,
            letzte_12_Monate = 0,
            letzte_13_Monate = 27,
            letzte_18_Monate = 20,
            letzte_24_Monate = 21,
            aktuelles_Quartal = 7,
            letztes_Quartal = 8,
            heute = 9,
            gestern = 10,
            letzte_7_Tage = 22,
            letzte_14_Tage = 11,
            letzte_30_Tage = 12,
            letzte_60_Tage = 18,
            letzte_90_Tage = 19,
            /// <summary>
            /// Fallback for unknown numbers and for years outside Jahr_2 to Jahr_8. As text,
            /// "Bereich" is seven characters long and matches no branch of GetBereich, so the dates
            /// keep their previous values.
            /// </summary>
            Bereich = -1,
            /// <summary>
            /// Marks a custom from/to range. Its value 99 equals the Tag "99" of the custom-range
            /// menu item.
            /// </summary>
            Zeitraum = 99,
            /// <summary>
            /// Offene (vorgemerkte) Umsätze, ohne Datumsgrenzen.
            /// </summary>
            offene = 31
        }

        /// <summary>
        /// Decides which menu entries are offered and how GetBereich computes most month ranges.
        /// Depot counts back from today to today, Umsatz counts back from today and ends ten days
        /// ahead, and every other mode uses whole calendar months.
        /// </summary>
        public enum eModus
        {
            Umsatz = 1,
            Export = 2,
            Auswertung = 3,
            Depot = 4,
            Depot_Chart = 5,
            Umsatz_Druck = 6
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Reading returns the stored flag. Writing also recomputes the range from the combo text,
        /// so assigning it can raise SelectionChanged.
        /// </summary>
        public bool CurrentMonth
        {
            get
            {
                return bCurrentMonth;
            }
            set
            {
                SetCurrentMonth(value);
            }
        }

        private void SetCurrentMonth(bool v)
        {
            bCurrentMonth = v;
            SetNewBereich();
        }

        public bool Zeitraumwaehlen
        {
            get { return (bool)GetValue(ZeitraumWahlProperty); }
            set { SetValue(ZeitraumWahlProperty, value); }
        }

        /// <summary>
        /// Setting a different value rebuilds the menu through OnModusChangedEvent. GetBereich
        /// reads Modus at each recomputation, so an existing range stays as computed until the next
        /// selection.
        /// </summary>
        public eModus Modus
        {
            get { return (eModus)GetValue(ModusProperty); }
            set { SetValue(ModusProperty, value); }
        }

        /// <summary>
        /// Value from the last recomputation or menu click. It can differ from the combo text: in
        /// Umsatz mode the custom-range item sets Zeitraum but leaves the text unchanged.
        /// </summary>
        public eBereich BereichAsEnum
        {
            get { return mBereich; }
        }

        /// <summary>
        /// Setting maps the number to an eBereich member, shows its name with spaces in the combo,
        /// recomputes the range and raises SelectionChanged. For example, 23 gives letzte_2_Monate,
        /// shown as "letzte 2 Monate". Numbers SetBereichFromIndex does not list, such as 31,
        /// become Bereich.
        /// </summary>
        public int BereichNumber
        {
            get
            {
                return (int)mBereich;
            }
            set
            {
                SetBereichFromIndex(value);
            }
        }

        /// <summary>
        /// Same as BereichNumber, but with _DoEvents cleared so that SetNewBereich raises no event.
        /// SetBereich catches its own exceptions, so the flag is always restored.
        /// </summary>
        public int BereichNumberNoEvents
        {
            get
            {
                return (int)mBereich;
            }
            set
            {
                _DoEvents = false;
                SetBereichFromIndex(value);
                _DoEvents = true;
            }
        }

        /// <summary>
        /// Reads the combo's displayed text: a header, a year, a 'von - bis' string or whatever was
        /// assigned here. Any string can be written, but only texts GetBereich recognises change
        /// the dates.
        /// </summary>
        public string Bereich
        {
            get
            {
                return btn.Text;
            }
            set
            {
                SetBereich(value);
            }
        }

        /// <summary>
        /// Event-free variant of Bereich, using the same _DoEvents toggle as BereichNumberNoEvents.
        /// </summary>
        public string BereichNoEvents
        {
            get
            {
                return btn.Text;
            }
            set
            {
                _DoEvents = false;
                SetBereich(value);
                _DoEvents = true;
            }
        }

        /// <summary>
        /// Only SetNewBereich checks this flag. The custom-range path in MenuClickHandler raises
        /// SelectionChanged without consulting it.
        /// </summary>
        private bool _DoEvents = true;

        /// <summary>
        /// Adds a top-level menu entry unless a top-level entry or a direct sub-entry already has
        /// that header. In that case it returns before computing anything. A new entry computes its
        /// range through GetBereich but neither changes the combo text nor raises SelectionChanged.
        /// </summary>
        public void AddBereich(string sBereich)
        {
            try
            {
                // Headers are compared through ToString, so a four-digit year string matches the
                // int headers built by Years. Only one level of sub-entries is searched.
                foreach (MenuItem mi in btn.ContextMenu.Items)
                {
                    if (mi.Header.ToString() == sBereich)
                        return;
                    foreach (MenuItem j in mi.Items)
                    {
                        if (j.Header.ToString() == sBereich)
                            return;
                    }
                }
                // The entry goes to the end of the top-level menu, after the custom-range item if
                // present. Its Tag stays null, which Convert.ToString turns into an empty string,
                // so MenuClickHandler treats it as an ordinary entry.
                MenuItem mim = new MenuItem();
                mim.Header = sBereich;
                mim.Click += new RoutedEventHandler(MenuClickHandler);
                btn.ContextMenu.Items.Add(mim);
                // Passes the control's bCurrentMonth, unlike the GetBereich default of false.
                GetBereich(sBereich, bCurrentMonth);
            }
            catch (Exception ex)
            {
                MessageBox.Show("MIBELIXNetBereich AddBereich: " + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Builds 'von - bis' from the culture-dependent short date strings, adds it to the menu,
        /// then shows and selects it. SetBereich recomputes from that text through GetBereich's
        /// branch for texts over 22 characters. With a ten-character date format such as dd.MM.yyyy
        /// the text has 23 characters: the start date at positions 0 to 9, the end date from
        /// position 13.
        /// </summary>
        public void AddBereich(DateTime dVon, DateTime dBis)
        {
            try
            {
                string s = dVon.ToShortDateString() + " - " + dBis.ToShortDateString();
                AddBereich(s);
                SetBereich(s);
            }
            catch (Exception ex)
            {
                MessageBox.Show("MIBELIXNetBereich AddBereich2: " + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Replaces the combo's items with this one text and selects it so btn.Text shows it. It
        /// then recomputes the range, raising SelectionChanged unless _DoEvents is false. Each path
        /// that changes the combo clears it first, so the combo holds one item after any selection.
        /// </summary>
        private void SetBereich(string sValue)
        {
            try
            {
                btn.Items.Clear();
                btn.Items.Add(sValue);
                btn.SelectedIndex = 0;
                SetNewBereich();
            }
            catch (Exception ex)
            {
                MessageBox.Show("MIBELIXNetBereich SetBereich: " + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Short date text of mFrom in the current culture; for 'alle' this is the text of
        /// DateTime.MinValue.
        /// </summary>
        public string DatumVon
        {
            get { return mFrom.ToShortDateString(); }
        }
        public string DatumBis
        {
            get { return mTo.ToShortDateString(); }
        }
        /// <summary>
        /// Raw range bounds. 'alle' yields DateTime.MinValue and DateTime.MaxValue, so date
        /// comparisons against them accept every date.
        /// </summary>
        public DateTime DatumVonAsDate
        {
            get { return mFrom; }
        }
        public DateTime DatumBisAsDate
        {
            get { return mTo; }
        }
        #endregion

        #region private Methods
        /// <summary>
		/// Gets a function that emulates the built-in Absolute placement mode.
		/// </summary>
		private static CustomPopupPlacementCallback SimplePlacementCallback
        {
            // Creates a new delegate on each read; Init reads it once per menu rebuild.
            get { return new CustomPopupPlacementCallback(GetSimplePlacement); }
        }

        /// <summary>
        /// Returns a simple placement relative to the PlacementTarget.
        /// </summary>
        private static CustomPopupPlacement[] GetSimplePlacement(
            Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                // A single placement at (0,0), which WPF measures from the target's top-left
                // corner, so the menu opens over the combo box instead of below it. PrimaryAxis
                // None gives WPF no preferred direction if it must shift the popup to stay on
                // screen.
                return new CustomPopupPlacement[]
              {
                new CustomPopupPlacement()
                {
                  Point = new Point(0, 0),
                  PrimaryAxis = PopupPrimaryAxis.None
                }
              };
            }
            catch (Exception ex)
            {
                MessageBox.Show("MIBELIXNetBereich Placement: " + Environment.NewLine + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates a new ContextMenu on every call, so a rebuild after a Modus change drops all
        /// previous entries, including those from AddBereich. The combo text and the computed range
        /// are left untouched, so the current selection stays in effect.
        /// </summary>
        private void Init()
        {
            try
            {
                btn.ContextMenu = new ContextMenu();
                // Custom placement with the combo as target makes WPF ask GetSimplePlacement for
                // the menu position.
                btn.ContextMenu.Placement = PlacementMode.Custom;
                btn.ContextMenu.PlacementTarget = this.btn;
                btn.ContextMenu.CustomPopupPlacementCallback = SimplePlacementCallback.Invoke;
                // 'alle' (MinValue to MaxValue) is left out in Export and Depot mode. Its Tag 0
                // has no meaning; MenuClickHandler only looks for "99".
                if (Modus != eModus.Export  && Modus != eModus.Depot)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = "alle";
                    mi.Tag = 0;
                    mi.Click += new RoutedEventHandler(MenuClickHandler);
                    btn.ContextMenu.Items.Add(mi);
                }
                // Top-level order: optional 'alle', then Jahre, Quartale, Monate and Tage, then
                // the optional custom-range item.
                btn.ContextMenu.Items.Add(Years());
                btn.ContextMenu.Items.Add(Quarters());
                btn.ContextMenu.Items.Add(Months());
                btn.ContextMenu.Items.Add(Days());
                // Only these two modes get the custom-range item, and only Umsatz_Druck opens a
                // dialog from it.
                if (Modus == eModus.Umsatz || Modus == eModus.Umsatz_Druck)
                    btn.ContextMenu.Items.Add(Zeitraum());
            }
            catch (Exception ex)
            {
                MessageBox.Show("MIBELIXNetBereich Init: " + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Builds the Jahre submenu: the two named calendar-year entries, then, except in Export
        /// mode, numeric year headers counting down. Seven are added, from two to eight years back,
        /// matching Jahr_2 to Jahr_8. In Auswertung mode the loop stops after the second, leaving
        /// two and three years back.
        /// </summary>
        private MenuItem Years()
        {
            MenuItem miYears = new MenuItem();
            miYears.Header = "Jahre";
            try
            {
                MenuItem mi;
                foreach (string s in sYears)
                {
                    mi = new MenuItem();
                    mi.Header = s;
                    mi.Tag = 0;
                    mi.Click += new RoutedEventHandler(MenuClickHandler);
                    miYears.Items.Add(mi);
                }
                if (Modus != eModus.Export)
                {
                    int iYears;
                    // The current and previous years already have named entries, so numbering
                    // starts two years back.
                    DateTime date = DateTime.Today.AddYears(-2);
                    iYears = date.Year;
                    for (int i = 0; i < 7; i++)
                    {
                        mi = new MenuItem();
                        // The header is the year as an int; iYears-- hands out the value before
                        // decrementing. Its text is four digits, which GetBereich handles in its
                        // four-character branch.
                        mi.Header = iYears--;
                        mi.Tag = 0;
                        mi.Click += new RoutedEventHandler(MenuClickHandler);
                        miYears.Items.Add(mi);
                        // Checked after the add, so the pass with i equal to 1 adds the second
                        // year before breaking.
                        if (Modus == eModus.Auswertung && i > 0)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
            // If an exception occurs, the partly filled submenu is still returned and inserted by
            // Init.
            return miYears;
        }

        /// <summary>
        /// Both quarter entries are fixed strings; GetBereich derives their dates through
        /// GetQuarter.
        /// </summary>
        private MenuItem Quarters()
        {
            MenuItem miQuarter = new MenuItem();
            miQuarter.Header = "Quartale";
            try
            {
                MenuItem mi;
                foreach (string s in sQuarters)
                {
                    mi = new MenuItem();
                    mi.Header = s;
                    mi.Tag = 0;
                    mi.Click += new RoutedEventHandler(MenuClickHandler);
                    miQuarter.Items.Add(mi);
                }
            }
            catch
            {

            }
            return miQuarter;
        }

        /// <summary>
        /// Builds the Monate submenu from sMonths plus one mode-specific extension: 18 and 24
        /// months for Umsatz, 13 months for Export. Other modes get only the common list.
        /// </summary>
        private MenuItem Months()
        {
            MenuItem miMonth = new MenuItem();
            miMonth.Header = "Monate";
            try
            {
                MenuItem mi;
                foreach (string s in sMonths)
                {
                    mi = new MenuItem();
                    mi.Header = s;
                    mi.Tag = 0;
                    mi.Click += new RoutedEventHandler(MenuClickHandler);
                    miMonth.Items.Add(mi);
                }
                if (Modus == eModus.Umsatz)
                {
                    foreach (string s in sMonthsUms)
                    {
                        mi = new MenuItem();
                        mi.Header = s;
                        mi.Tag = 0;
                        mi.Click += new RoutedEventHandler(MenuClickHandler);
                        miMonth.Items.Add(mi);
                    }
                }
                else if (Modus == eModus.Export)
                {
                    foreach (string s in sMonthsExport)
                    {
                        mi = new MenuItem();
                        mi.Header = s;
                        mi.Tag = 0;
                        mi.Click += new RoutedEventHandler(MenuClickHandler);
                        miMonth.Items.Add(mi);
                    }
                }
            }
            catch
            {

            }
            return miMonth;
        }

        /// <summary>
        /// Builds the Tage submenu, the same in every mode.
        /// </summary>
        private MenuItem Days()
        {
            MenuItem miDay = new MenuItem();
            miDay.Header = "Tage";
            try
            {
                MenuItem mi;
                foreach (string s in sDays)
                {
                    mi = new MenuItem();
                    mi.Header = s;
                    mi.Tag = 0;
                    mi.Click += new RoutedEventHandler(MenuClickHandler);
                    miDay.Items.Add(mi);
                }
            }
            catch
            {

            }
            return miDay;
        }

        private MenuItem Zeitraum()
        {
            MenuItem mi = new MenuItem();
            mi.Header = ZEITRAUM;
            // The Tag is the string "99", matching eBereich.Zeitraum. MenuClickHandler compares
            // Tags through Convert.ToString, so an int 99 would match as well.
            mi.Tag = 99.ToString();
            mi.Click += new RoutedEventHandler(MenuClickHandler);
            return mi;
        }


        /// <summary>
        /// Handles every menu click and swallows all exceptions. The custom-range item sets
        /// mBereich to Zeitraum. In Umsatz_Druck mode it opens a modal dialog and, if confirmed,
        /// takes the dialog's dates and display text directly, without GetBereich. Any other item
        /// becomes the combo's single displayed item and goes through SetNewBereich.
        /// </summary>
        private void MenuClickHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToString(((MenuItem)sender).Tag) == "99")
                {
                    mBereich = eBereich.Zeitraum;
                    if (Modus == eModus.Umsatz_Druck)
                    {
                        frmUmsDruck frm = new frmUmsDruck();
                        frm.ShowDialog();
                        // DialogResult is a nullable bool, read after ShowDialog has returned. On
                        // cancel, dates and text keep their previous values, while mBereich is
                        // already Zeitraum.
                        if (frm.DialogResult.Value)
                        {
                            mFrom = frm.Von;
                            mTo = frm.Bis;
                            btn.Items.Clear();
                            btn.Items.Add(frm.Bereich);
                            btn.SelectedIndex = 0;
                        }
                    }
                    {
                        // This block follows the mode check and runs in every mode; _DoEvents is
                        // not checked here.
                        SelectionChangedEventHandler handler = SelectionChanged;
                        if (handler != null)
                        {
                            handler();
                        }
                    }
                }
                else
                {
                    btn.Items.Clear();
                    // The header text, not the Tag, identifies the choice: GetBereich switches on
                    // it, and numeric year headers arrive as their digit string.
                    btn.Items.Add(((MenuItem)sender).Header.ToString());
                    btn.SelectedIndex = 0;
                    SetNewBereich();
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Recomputes the range from the combo text using bCurrentMonth, then raises
        /// SelectionChanged when _DoEvents allows. The handler is copied to a local so it cannot
        /// become null between the check and the call. Exceptions, including ones thrown by
        /// subscribers, are swallowed.
        /// </summary>
        private void SetNewBereich()
        {
            try
            {
                GetBereich(btn.Text, bCurrentMonth);
                if (_DoEvents)
                {
                    SelectionChangedEventHandler handler = SelectionChanged;
                    if (handler != null)
                    {
                        handler();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns a member into its menu text by replacing underscores, so letzte_6_Monate becomes
        /// "letzte 6 Monate" and Jahr_4 becomes "Jahr 4". bAktuellerMonat defaults to false here,
        /// not to CurrentMonth. Neither overload raises SelectionChanged, and only the "Jahr N"
        /// path writes to the combo.
        /// </summary>
        public void GetBereich(eBereich be, bool bAktuellerMonat = false)
        {
            GetBereich(be.ToString().Replace("_", " "), bAktuellerMonat);
        }

        /// <summary>
        /// Maps a selection text to mFrom, mTo and mBereich relative to today. Named texts hit the
        /// case labels, and any other text is classified by length in the default branch. An
        /// exception is swallowed and leaves the fields assigned before it in place.
        /// </summary>
        public void GetBereich(string sBereich, bool bAktuellerMonat = false)
        {
            try
            {

                DateTime d = DateTime.Today;
                // Ten days after today; in Umsatz mode most open-ended ranges end here instead of
                // today.
                DateTime umsEnd = d.AddDays(10);
                int monthUnit = 1;
                int iAct = 0;
                // monthUnit shifts the month arithmetic. With the current month included
                // (monthUnit 0), an N-month calendar range starts on the first of the month N-1
                // months back and ends today. Without it (monthUnit 1), the range starts N months
                // back and ends on the last day of the previous month.
                if (bAktuellerMonat)
                {
                    monthUnit = 0;
                    iAct = 1;
                }

                switch (sBereich)
                {
                    case "alle":
                        // 'alle' spans the whole DateTime range, so DatumVon and DatumBis show the
                        // minimum and maximum dates.
                        mFrom = DateTime.MinValue;
                        mTo = DateTime.MaxValue;
                        mBereich = eBereich.alle;
                        break;
                    case "letzte 4 Wochen":
                        mFrom = d.AddDays(-28);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.letzte_30_Tage;
                        break;
                    case "heute":
                        // Single-day ranges: start equals end, with no Umsatz extension.
                        mFrom = d;
                        mTo = d;
                        mBereich = eBereich.heute;
                        break;
                    case "gestern":
                        mFrom = d.AddDays(-1);
                        mTo = d.AddDays(-1);
                        mBereich = eBereich.gestern;
                        break;
                    case "letzte 7 Tage":
                        // Day ranges count back from today. On 15 March, 'letzte 7 Tage' runs from
                        // 8 March to today, or to 25 March in Umsatz mode.
                        mFrom = d.AddDays(-7);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.letzte_7_Tage;
                        break;
                    case "letzte 14 Tage":
                        mFrom = d.AddDays(-14);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.letzte_14_Tage;
                        break;
                    case "letzte 30 Tage":
                        mFrom = d.AddDays(-30);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.letzte_30_Tage;
                        break;
                    case "letzte 60 Tage":
                        mFrom = d.AddDays(-60);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.letzte_60_Tage;
                        break;
                    case "letzte 90 Tage":
                        mFrom = d.AddDays(-90);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.letzte_90_Tage;
                        break;
                    case "aktueller Monat":
                        // Starts on the first of the current month; bAktuellerMonat is not
                        // consulted.
                        mFrom = new DateTime(d.Year, d.Month, 1);
                        mTo = (Modus == eModus.Umsatz ? umsEnd : d);
                        mBereich = eBereich.aktueller_Monat;
                        break;
                    case "letzter Monat":
                        // Depot counts one month back from today, so 15 March gives 15 February to
                        // 15 March. Other modes use the whole previous calendar month.
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-1);
                            mTo = d;
                        }
                        else
                        {
                            // For example, on 15 March: 1 March moved back one month gives 1
                            // February, and 15 March minus 15 days gives the last day of February.
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-1);
                            mTo = d.AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzter_Monat;
                        break;
                    case "vorletzter Monat":
                        // Depot runs from two months back to one month back: on 15 March, 15
                        // January to 15 February.
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-2);
                            mTo = d.AddMonths(-1);
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-2);
                            // For example, on 15 March: from 1 January (1 March back two months)
                            // to 31 January (1 March back one month, minus one day).
                            mTo = d.AddDays(-d.Day + 1).AddMonths(-1).AddDays(-1);
                        }
                        mBereich = eBereich.vorletzter_Monat;
                        break;
                    case "letzte 2 Monate":
                        if (Modus == eModus.Depot)
                        {
                            // Depot on 15 March gives 15 January to today with the current month
                            // included, and 15 December to today without it. The longer Depot
                            // ranges subtract one extra day; this one does not.
                            mFrom = d.AddMonths(-(2 + monthUnit));
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            // Umsatz on 15 March gives 16 January to 25 March.
                            mFrom = d.AddMonths(-2).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            // Calendar months on 15 March: 1 February to today with the current
                            // month included; without it, 1 January to the last day of February.
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(1 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_2_Monate;
                        break;
                    case "letzte 3 Monate":
                        if (Modus == eModus.Depot)
                        {
                            // Depot on 15 March: 15 December minus one day, so 14 December to
                            // today, with the current month included; 14 November to today without
                            // it.
                            mFrom = d.AddMonths(-(3 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            // AddMonths clamps to the month's last day. On 31 May, three months
                            // back is the last day of February, so Umsatz starts one day after
                            // that.
                            mFrom = d.AddMonths(-3).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(2 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_3_Monate;
                        break;
                    case "letzte 4 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(4 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-4).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(3 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_4_Monate;
                        break;
                    case "letzte 6 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(6 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            // Umsatz on 15 March gives 16 September of last year to 25 March.
                            mFrom = d.AddMonths(-6).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(5 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_6_Monate;
                        break;
                    case "letzte 9 Monate":
                        if (Modus == eModus.Depot)
                        {
                            // Depot on 15 March without the current month: ten months back is 15
                            // May of last year, so the range starts on 14 May.
                            mFrom = d.AddMonths(-(9 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-9).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(8 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_9_Monate;
                        break;
                    case "letzte 12 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(12 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-12).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            // Calendar months on 15 March without the current month: 1 March of
                            // last year to the last day of February. With it: 1 April of last year
                            // to today.
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(11 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_12_Monate;
                        break;
                    case "letzte 13 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(13 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-13).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            // Thirteen calendar months on 15 March without the current month: 1
                            // February of last year to the last day of February.
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(12 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_13_Monate;
                        break;
                    case "letzte 18 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(18 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-18).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(17 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_18_Monate;
                        break;
                    case "letzte 24 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(24 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-24).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(23 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_24_Monate;
                        break;
                    // 'letzte 36 Monate' and 'letzte 48 Monate' have no menu entry and no eBereich
                    // member; they arrive only as text through Bereich, AddBereich or GetBereich.
                    case "letzte 36 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(36 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-36).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(35 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }

                        break;
                    case "letzte 48 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(48 + monthUnit)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-48).AddDays(1);
                            mTo = umsEnd;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(47 + monthUnit));
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        break;
                    case "aktuelles Quartal":
                        // Uses DateTime.Now, while the other cases use d. The quarter's first
                        // month is (q - 1) * 3 + 1, which gives 1, 4, 7 or 10.
                        int q = GetQuarter(DateTime.Now);
                        int iQ = (q - 1) * 3 + 1;
                        mFrom = new DateTime(d.Year, iQ, 1);
                        // The quarter's third month, plus one month, minus one day gives the
                        // quarter's last day: for q = 2, 1 June becomes 30 June. The end can lie
                        // in the future and does not depend on Modus.
                        mTo = new DateTime(d.Year, iQ + 2, 1);
                        mTo = mTo.AddMonths(1);
                        mTo = mTo.AddDays(-1);
                        mBereich = eBereich.aktuelles_Quartal;
                        break;
                    case "letztes Quartal":
                        // q and iQ are declared in the previous case. C# scopes them to the whole
                        // switch block, so they are reused here after fresh assignment.
                        d = DateTime.Today;
                        // Takes the quarter of the date three months ago. That quarter is 4 only
                        // from January to March, when three months back falls in last year, so the
                        // year is reduced by one. On 15 February this gives 1 October to 31
                        // December of last year; on 15 May it gives 1 January to 31 March.
                        q = GetQuarter(d.AddMonths(-3));
                        iQ = (q - 1) * 3 + 1;
                        if (q > 3)
                        {
                            mFrom = new DateTime(d.Year - 1, iQ, 1);
                            mTo = new DateTime(d.Year - 1, iQ + 2, 1);
                            mTo = mTo.AddMonths(1);
                            mTo = mTo.AddDays(-1);
                        }
                        else
                        {
                            mFrom = new DateTime(d.Year, iQ, 1);
                            mTo = new DateTime(d.Year, iQ + 2, 1);
                            mTo = mTo.AddMonths(1);
                            mTo = mTo.AddDays(-1);
                        }
                        mBereich = eBereich.letztes_Quartal;
                        break;
                    case "aktuelles Kalenderjahr":
                        mFrom = new DateTime(d.Year, 1, 1);
                        // Umsatz ends ten days ahead. Other modes end today, or on the last day of
                        // the previous month when the current month is excluded.
                        if (Modus == eModus.Umsatz)
                            mTo = umsEnd;
                        else
                        {
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddDays(-d.Day);
                        }
                        // In January the previous month ends on 31 December of last year, before 1
                        // January, so the end falls back to today. On 20 January this gives 1
                        // January to 20 January.
                        if (mTo < mFrom)
                            mTo = d;
                        mBereich = eBereich.aktuelles_Kalenderjahr;
                        break;
                    case "letztes Kalenderjahr":
                        mFrom = new DateTime(d.Year - 1, 1, 1);
                        mTo = new DateTime(d.Year - 1, 12, 31);
                        mBereich = eBereich.letztes_Kalenderjahr;
                        break;
                    default:
                        // Texts shorter than four characters, including an empty combo text, give
                        // 1 January of this year up to today or up to the last day of the previous
                        // month. mBereich stays as it was.
                        if (sBereich.Length < 4)
                        {
                            mFrom = new DateTime(d.Year, 1, 1);
                            if (bAktuellerMonat)
                                mTo = d;
                            else
                                mTo = d.AddMonths(iAct).AddDays(-d.Day);
                        }
                        else if (sBereich.Length == 4)
                        {
                            // A four-character text is read as a year, as with the numeric headers
                            // from Years. A non-numeric text makes Convert.ToInt16 throw, and the
                            // outer catch swallows it before any field changes.
                            int year = Convert.ToInt16(sBereich);
                            int icurrYear = d.Year;
                            mFrom = new DateTime(year, 1, 1);
                            mTo = new DateTime(year, 12, 31);
                            // Years two to eight back map to Jahr_2 to Jahr_8. Any other distance,
                            // including the current year, last year or a future year, gives
                            // Bereich.
                            switch (icurrYear - year)
                            {
                                case 2:
                                    mBereich = eBereich.Jahr_2;
                                    break;
                                case 3:
                                    mBereich = eBereich.Jahr_3;
                                    break;
                                case 4:
                                    mBereich = eBereich.Jahr_4;
                                    break;
                                case 5:
                                    mBereich = eBereich.Jahr_5;
                                    break;
                                case 6:
                                    mBereich = eBereich.Jahr_6;
                                    break;
                                case 7:
                                    mBereich = eBereich.Jahr_7;
                                    break;
                                case 8:
                                    mBereich = eBereich.Jahr_8;
                                    break;
                                default:
                                    mBereich = eBereich.Bereich;
                                    break;
                            }
                        }
                        else if (sBereich.Length == 6)
                        {
                            // Six-character texts are the "Jahr N" names from eBereich:
                            // Substring(5) is the digit N, and iDiff is the current year minus N,
                            // which is the calendar year itself.
                            int iDiff = d.Year - Convert.ToInt16(sBereich.Substring(5));
                            int icurrYear = d.Year;
                            mFrom = new DateTime(iDiff, 1, 1);
                            mTo = new DateTime(iDiff, 12, 31);
                            // This branch rewrites the combo to show the plain year, so after
                            // BereichNumber = 15 the control displays the year three years back
                            // instead of "Jahr 3".
                            btn.Items.Clear();
                            btn.Items.Add(iDiff.ToString());
                            btn.SelectedIndex = 0;
                            btn.Text = iDiff.ToString();
                            switch (icurrYear - iDiff)
                            {
                                case 2:
                                    mBereich = eBereich.Jahr_2;
                                    break;
                                case 3:
                                    mBereich = eBereich.Jahr_3;
                                    break;
                                case 4:
                                    mBereich = eBereich.Jahr_4;
                                    break;
                                case 5:
                                    mBereich = eBereich.Jahr_5;
                                    break;
                                case 6:
                                    mBereich = eBereich.Jahr_6;
                                    break;
                                case 7:
                                    mBereich = eBereich.Jahr_7;
                                    break;
                                case 8:
                                    mBereich = eBereich.Jahr_8;
                                    break;
                                default:
                                    mBereich = eBereich.Bereich;
                                    break;
                            }
                        }
                        else if (sBereich.Length > 22)
                        {
                            try
                            {
                                // The text as built by AddBereich(DateTime, DateTime): the first
                                // ten characters are the start date, and everything from position
                                // 13 is the end date, after the " - " separator. A parse failure
                                // keeps the previous value of any date not yet assigned, while
                                // mBereich still becomes Zeitraum.
                                mFrom = Convert.ToDateTime(sBereich.Substring(0, 10));
                                mTo = Convert.ToDateTime(sBereich.Substring(13));
                            }
                            catch { }
                            mBereich = eBereich.Zeitraum;
                        }
                        break;
                }
            }
            catch
            {

            }
        }

        private int GetQuarter(DateTime date)
        {
            // April to June give 2, July to September 3, October to December 4, and January to
            // March 1.
            if (date.Month >= 4 && date.Month <= 6)
                return 2;
            else if (date.Month >= 7 && date.Month <= 9)
                return 3;
            else if (date.Month >= 10 && date.Month <= 12)
                return 4;
            else
                return 1;
        }

        /// <summary>
        /// Empties the menu and drops the combo reference. Afterwards, members that use btn throw
        /// NullReferenceException, which their own try blocks catch, except in the Bereich getters.
        /// </summary>
        private void Close()
        {
            btn.ContextMenu.Items.Clear();
            btn = null;
        }

        /// <summary>
        /// Maps a stored number to the eBereich member with that value, then shows the member name
        /// with spaces as the combo text and recomputes through SetBereich. 31 (offene) is not
        /// listed and, like any other unknown number, becomes Bereich. For 99 the text "Zeitraum"
        /// matches no GetBereich branch, so the dates keep their previous values.
        /// </summary>
        private void SetBereichFromIndex(int ind)
        {
            switch (ind)
            {
                case 0:
                    mBereich = eBereich.letzte_12_Monate;
                    break;
                case 1:
                    mBereich = eBereich.aktuelles_Kalenderjahr;
                    break;
                case 2:
                    mBereich = eBereich.letztes_Kalenderjahr;
                    break;
                case 3:
                    mBereich = eBereich.aktueller_Monat;
                    break;
                case 4:
                    mBereich = eBereich.letzter_Monat;
                    break;
                case 5:
                    mBereich = eBereich.letzte_6_Monate;
                    break;
                case 6:
                    mBereich = eBereich.letzte_3_Monate;
                    break;
                case 7:
                    mBereich = eBereich.aktuelles_Quartal;
                    break;
                case 8:
                    mBereich = eBereich.letztes_Quartal;
                    break;
                case 9:
                    mBereich = eBereich.heute;
                    break;
                case 10:
                    mBereich = eBereich.gestern;
                    break;
                case 11:
                    mBereich = eBereich.letzte_14_Tage;
                    break;
                case 12:
                    mBereich = eBereich.letzte_30_Tage;
                    break;
                case 13:
                    mBereich = eBereich.alle;
                    break;
                case 14:
                    mBereich = eBereich.Jahr_2;
                    break;
                case 15:
                    mBereich = eBereich.Jahr_3;
                    break;
                case 16:
                    mBereich = eBereich.Jahr_4;
                    break;
                case 17:
                    mBereich = eBereich.Jahr_5;
                    break;
                case 18:
                    mBereich = eBereich.letzte_60_Tage;
                    break;
                case 19:
                    mBereich = eBereich.letzte_90_Tage;
                    break;
                case 20:
                    mBereich = eBereich.letzte_18_Monate;
                    break;
                case 21:
                    mBereich = eBereich.letzte_24_Monate;
                    break;
                case 22:
                    mBereich = eBereich.letzte_7_Tage;
                    break;
                case 23:
                    mBereich = eBereich.letzte_2_Monate;
                    break;
                case 24:
                    mBereich = eBereich.letzte_4_Monate;
                    break;
                case 25:
                    mBereich = eBereich.vorletzter_Monat;
                    break;
                case 26:
                    mBereich = eBereich.letzte_9_Monate;
                    break;
                case 27:
                    mBereich = eBereich.letzte_13_Monate;
                    break;
                case 28:
                    mBereich = eBereich.Jahr_6;
                    break;
                case 29:
                    mBereich = eBereich.Jahr_7;
                    break;
                case 30:
                    mBereich = eBereich.Jahr_8;
                    break;
                case 99:
                    mBereich = eBereich.Zeitraum;
                    break;
                default:
                    mBereich = eBereich.Bereich;
                    break;

            }
            // Produces texts that GetBereich's case labels expect, for example "letzte 60 Tage"
            // from letzte_60_Tage. Jahr_N becomes "Jahr N" and goes through the six-character
            // branch.
            SetBereich(mBereich.ToString().Replace("_", " "));
        }
        #endregion

        private void btn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A left-button release on the combo closes its own drop-down and opens the
                // context menu instead, so the menu built by Init is the actual selection list.
                btn.IsDropDownOpen = false;
                ((ComboBox)sender).ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Bereich-Mouse Down");
            }
        }

    }
}
