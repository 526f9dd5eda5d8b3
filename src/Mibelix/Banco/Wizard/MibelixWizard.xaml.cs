/*
 * A WPF wizard control that shows MibelixWizardPage objects as tabs, moves between them with Back
 * and Forward buttons, and reports each button to the host through events. AddPage appends a page
 * to lstPages and a TabItem to tab in the same order, so one index, iPage, addresses both lists.
 * Modus sets the button layout and captions, and in three modes a page titled "Version" gets an
 * extra finish button. Forward checks the current page with Plausi before moving, skips hidden
 * tabs and calls OnLoad on the page it reaches. Grid colors read from the current user's settings
 * at construction can be applied to any DataGrid through SetGridColors.
 */
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Wizard
{
    /// <summary>
    /// Interaktionslogik für MibelixWizard.xaml
    /// </summary>
    public partial class MibelixWizard : UserControl, INotifyPropertyChanged
    {
        #region Propertys
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks for subscribers before raising, so calling this with no handlers attached does
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Defaults to Wizard. WPF runs the change callback only when the value actually changes,
        /// so the constructor calls OnModusChanged itself to lay out the buttons for the default
        /// mode.
        /// </summary>
        public static readonly DependencyProperty ModusProperty = DependencyProperty.Register("Modus", typeof(eModus), typeof(MibelixWizard),
            new PropertyMetadata(eModus.Wizard, new PropertyChangedCallback(OnModusChangedEvent)));
        /// <summary>
        /// In Option mode Forward checks every page and raises BtnForwardClicked without paging.
        /// Every other mode pages through the tabs, and the mode only changes captions and button
        /// visibility.
        /// </summary>
        public enum eModus
        {
            Wizard,
            Option,
            Reminder,
            Freischaltung,
            Basis,
            Freigeschaltet,
            Budget
        }
        public eModus Modus
        {
            get => (eModus)GetValue(ModusProperty);
            set => SetValue(ModusProperty, value);
        }

        /// <summary>
        /// The CLR wrapper Rotate below reads and writes the field bRotate, not this dependency
        /// property. The change callback copies each new dependency value into that field, so a
        /// value set in either way ends up in bRotate.
        /// </summary>
        public static readonly DependencyProperty RotateProperty = DependencyProperty.Register("Rotate", typeof(bool), typeof(MibelixWizard),
            new PropertyMetadata(false, new PropertyChangedCallback(OnRotateChangedEvent)));

        /// <summary>
        /// When true, Forward on the last page wraps to the first page instead of going to the
        /// finish path.
        /// </summary>
        public bool bRotate;
        public bool Rotate
        {
            get { return bRotate; }
            set
            {
                bRotate = value;
            }
        }

        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MibelixWizard));
        // Provide CLR accessors for the event 
        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        /// <summary>
        /// Back and Forward raise their events after the wizard has moved iPage. Close raises its
        /// event directly. Finish raises its event only after the page check that OnBtnFinishClick
        /// runs in Freischaltung mode.
        /// </summary>
        public event EventHandler BtnBackClicked;
        public event EventHandler BtnForwardClicked;
        public event EventHandler BtnCloseClicked;
        public event EventHandler BtnFinishClicked;

        /// <summary>
        /// Later navigation overwrites this caption with the tab's Uid or a fixed text.
        /// </summary>
        public void SetNextText(string sNext)
        {
            btnForward.Content = sNext;
        }

        public Window Owner
        {
            get { return Global.Owner; }
        }
        #endregion

        #region Variablen
        /// <summary>
        /// Set to true while Back or Forward changes tab.SelectedIndex, so that
        /// tab_SelectionChanged ignores the selection change those buttons cause themselves.
        /// </summary>
        bool bFromButton = false;
        /// <summary>
        /// Kept in step with tab.Items: the page at index i belongs to the TabItem at index i.
        /// </summary>
        List<MibelixWizardPage> lstPages;
        /// <summary>
        /// Index of the current page. tab_SelectionChanged can set it to -1 when no tab is
        /// selected, and OnBtnForwardClick clamps that back to 0.
        /// </summary>
        int iPage = 0;
        #endregion

        /// <summary>
        /// Any exception is caught and shown in a message box. Steps after the one that failed,
        /// such as creating lstPages and wiring the buttons, are then skipped.
        /// </summary>
        public MibelixWizard()
        {
            try
            {
                InitializeComponent();

                // Stores the color snapshot in grdCustom. GridColors and SetGridColors use that
                // snapshot later, and it is not read from the settings again.
                SetColors();

                OnModusChanged();
                // If the PreViewImage setting is empty, not an absolute URI or fails to load, the
                // exception is swallowed and imgBack gets no image here.
                try
                {
                    BitmapImage bi = new BitmapImage(new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.PreViewImage), UriKind.Absolute));
                    imgBack.Source = bi;
                }
                catch 
                {
                }

                lstPages = new List<MibelixWizardPage>();
                btnBack.Click += OnbtnBackClicked;
                btnForward.Click += OnbtnForwardClicked;
                btnClose.Click += OnBtnCloseClicked;
                btnFinish.Click += OnBtnFinishClicked;
                // Removes the first item the tab control holds before any page is added, so that
                // tab.Items and lstPages can grow in parallel from index 0.
                tab.Items.RemoveAt(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine + ex.Message, "Wizard initialise");
            }
        }
        private Mibelix.Banco.Grids.clsCustomGrid grdCustom = new Mibelix.Banco.Grids.clsCustomGrid();
        /// <summary>
        /// Reads every color from MibelixOption.Serializer into a new clsCustomGrid, along with the
        /// grid-line mode, tooltip flag and font size. It stores the result in grdCustom and also
        /// returns it. GridLines casts the stored integer setting directly to
        /// DataGridGridLinesVisibility, so the setting must hold one of that enum's values.
        /// </summary>
        private clsCustomGrid SetColors()
        {
            grdCustom = new Mibelix.Banco.Grids.clsCustomGrid();
            var serializer = MibelixOption.Serializer;
            grdCustom.Tabellenkopf = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridHeader);
            grdCustom.Tabellenkopflinie = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridHeaderLine);
            grdCustom.TabellenkopfMarkiert = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridHeaderMarked); ;
            grdCustom.TextFarbe = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridFont);
            grdCustom.ZeileGerade = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridLineOdd);
            grdCustom.Details = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridDetail);
            grdCustom.ZeileUngerade = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridLineEven);
            grdCustom.ZeileMarkiert = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridLineMarked);
            grdCustom.Hintergrund = serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
            grdCustom.TabellenHorizontalLinie = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridHorizontal);
            grdCustom.TabellenVertikalLinie = serializer.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.GridVertical);
            grdCustom.GridLines = (DataGridGridLinesVisibility)serializer.CurUser.Option.Setting.GridLines;
            grdCustom.ShowToolTip = serializer.CurUser.Option.Flag.UmsTooltip;
            grdCustom.FontSize = serializer.CurUser.Option.Setting.GridFontSize;
            return grdCustom;
        }

        public clsCustomGrid GridColors
        {
            get { return grdCustom; }
        }
        /// <summary>
        /// The header style is rebuilt on every call, because it is based on whatever
        /// GridColumnHeaderStyle resource the given grid can find.
        /// </summary>
        public void SetGridColors(DataGrid grd)
        {
            grd.Background = grdCustom.Hintergrund;
            grd.AlternatingRowBackground = grdCustom.ZeileGerade;
            grd.RowBackground = grdCustom.ZeileUngerade;
            grd.Foreground = grdCustom.TextFarbe;
            grd.FontSize = grdCustom.FontSize;
            grd.GridLinesVisibility = grdCustom.GridLines;
            grd.HorizontalGridLinesBrush = grdCustom.TabellenHorizontalLinie;
            grd.VerticalGridLinesBrush = grdCustom.TabellenVertikalLinie;
            grd.ColumnHeaderStyle = DataGridHeaderStyle(grd);
        }
        /// <summary>
        /// Downloads the image, decodes it with System.Drawing and re-encodes it as BMP in memory.
        /// A BitmapImage is then loaded from a second MemoryStream over a copy of those bytes. That
        /// second stream stays open, so the image can still read its data after the using block
        /// disposes the first stream.
        /// </summary>
        public Uri BackImage
        {
            set
            {
                WebClient webClient = new WebClient();
                Stream str = webClient.OpenRead(value);
                Bitmap bitmap = new Bitmap(str);
                using (MemoryStream memory = new MemoryStream())
                {
                    bitmap.Save(memory, ImageFormat.Bmp);
                    var bmpImage = new BitmapImage();
                    bmpImage.BeginInit();
                    bmpImage.StreamSource = new MemoryStream(memory.ToArray());
                    bmpImage.EndInit();

                    imgBack.Source = bmpImage;
                }
            }

        }
        /// <summary>
        /// TryFindResource returns null when no such resource exists, so BasedOn is then null and
        /// the style starts from the defaults. A mouse-over trigger swaps the header background to
        /// the marked brush.
        /// </summary>
        private Style DataGridHeaderStyle(DataGrid grd)
        {
            var style = new Style();
            style.TargetType = typeof(System.Windows.Controls.Primitives.DataGridColumnHeader);

            // get the default DataGridColumnHeader
            // based on whether we have an custom resource defined or not
            style.BasedOn = grd.TryFindResource("GridColumnHeaderStyle") as Style;
            style.Setters.Add(new Setter(Control.BackgroundProperty, grdCustom.Tabellenkopf));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, grdCustom.Tabellenkopflinie));
            style.Setters.Add(new Setter(Control.ForegroundProperty, grdCustom.TextFarbe));
            var Trigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            Trigger.Setters.Add(new Setter(Control.BackgroundProperty, grdCustom.TabellenkopfMarkiert));
            style.Triggers.Add(Trigger);
            return style;
        }

        /// <summary>
        /// Fallback chain: RowMinHeight, then RowMinHeightAuto if that is 0, then 25 if both are 0.
        /// For example, RowMinHeight 0 and RowMinHeightAuto 30 gives 30. If reading the settings
        /// throws, the value already reached is returned.
        /// </summary>
        public double RowHeight()
        {
            double dHeight = 25;
            try
            {
                var s = MibelixOption.Serializer;
                if (s == null)
                    return dHeight;
                dHeight = s.CurUser.Option.Setting.RowMinHeight;
                if (dHeight == 0)
                    dHeight = s.CurUser.Option.Setting.RowMinHeightAuto;
                if(dHeight ==0)
                    dHeight = 25;
            }
            catch 
            {

            }
            return dHeight;
        }
        /// <summary>
        /// Registered for MibelixWizard only, so obj is always a MibelixWizard.
        /// </summary>
        private static void OnModusChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var wizard = obj as MibelixWizard;
            wizard.OnModusChanged();
        }
        /// <summary>
        /// Each branch sets only the properties it lists. A value that an earlier mode set, such as
        /// the Back button's margin or the Close caption, stays in place when the mode changes.
        /// </summary>
        private void OnModusChanged()
        {
            if (Modus == eModus.Option)
            {
                btnBack.Visibility = Visibility.Hidden;
                btnForward.Visibility = Visibility.Visible;
                btnForward.Content = "OK";
            }
            else if (Modus == eModus.Budget)
            {
                btnBack.Visibility = Visibility.Hidden;
                btnForward.Visibility = Visibility.Visible;
                btnForward.Content = "Übernehmen";
            }
            else if (Modus == eModus.Reminder)
            {
                btnBack.Visibility = Visibility.Hidden;
                btnForward.Visibility = Visibility.Hidden;
                btnClose.Content = "Schließen";
            }
            else if (Modus == eModus.Freischaltung || Modus == eModus.Basis || Modus == eModus.Freigeschaltet)
            {
                // The three licensing modes move the Back button with a right margin of 465.
                btnBack.Margin = new Thickness(0, 0, 465, 10);
                btnBack.Visibility = Visibility.Visible;
                btnForward.Visibility = Visibility.Visible;
                btnClose.Content = "Abbrechen";
            }
            else
            {
                btnBack.Visibility = Visibility.Visible;
                btnForward.Visibility = Visibility.Visible;
                btnForward.Content = "Weiter >>";
            }
        }
        /// <summary>
        /// Copies the new value into the bRotate field through the CLR wrapper.
        /// </summary>
        private static void OnRotateChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var wizard = obj as MibelixWizard;
            wizard.Rotate = (bool)e.NewValue;
        }
        private void OnRotateChanged()
        {
        }
        /// <summary>
        /// Sets Back's enabled state from the index before it moves. Forward is enabled again
        /// because after going back there is always a page ahead.
        /// </summary>
        private void OnbtnBackClicked(object sender, EventArgs e)
        {
            btnBack.IsEnabled = iPage > 0;
            OnBtnBackClick(EventArgs.Empty);
            btnForward.IsEnabled = true;
        }
        /// <summary>
        /// Walks iPage backwards until it finds a visible tab. For example, with tabs 0 to 3, tab 2
        /// hidden and iPage 3, the walk tests 2 (hidden, not 0), then 1 (visible), and stops at 1.
        /// BtnBackClicked fires once iPage is settled but before the tab is selected.
        /// </summary>
        protected virtual void OnBtnBackClick(EventArgs e)
        {
            bFromButton = true;
            bool bContinue = true;
            TabItem ti = new TabItem();
            while (bContinue)
            {
                iPage--;

                ti = (TabItem)tab.Items[iPage];
                // Hidden tabs are passed over, so Visible(..., Hidden) removes a page from the
                // Back and Forward route without removing it from the lists.
                if (ti.Visibility == Visibility.Visible)
                {
                    bContinue = false;
                    btnBack.IsEnabled = true;
                    break;
                }
                else
                {
                    if (iPage == 0)
                    {
                        bContinue = false;
                        iPage = 0;
                        btnBack.IsEnabled = false;
                    }
                }
            }
            EventHandler handler = BtnBackClicked;
            if (handler != null)
            {
                handler(this, e);
            }
            // The captions below depend on the mode and on the title of the page that was reached.
            // A tab's Uid, set through AddPage or ChangeNextName, overrides the default "Weiter
            // >>".
            MibelixWizardPage page = lstPages[iPage];
            if (Modus == eModus.Freischaltung)
            {
                if (page.Title == "Version")
                {
                    btnForward.Content = "Freischalten";
                    btnFinish.Content = "Kostenlos testen";
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.Focus();
                }
                else
                {
                    btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                    btnFinish.Visibility = Visibility.Hidden;
                }
            }
            else if (Modus == eModus.Freigeschaltet)
            {
                btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                btnFinish.Visibility = Visibility.Hidden;
            }
            else if (Modus == eModus.Basis)
            {
                if (page.Title == "Version")
                {
                    btnForward.Content = "Freischalten";
                    btnFinish.Content = "Nutzen";
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.Focus();
                }
                else
                {
                    btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                    btnFinish.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                btnClose.Content = "Abbrechen";
            }
            // Selecting the tab while bFromButton is still true keeps tab_SelectionChanged from
            // recomputing the state just set.
            tab.SelectedIndex = iPage;

            // After going back, every later tab is disabled, so the user can only reach them again
            // with Forward, which checks each page.
            DisableAllTabsAfterCurrentPage();

            if (iPage < 1)
                btnBack.IsEnabled = false;
            bFromButton = false;

        }
        private void OnbtnForwardClicked(object sender, EventArgs e)
        {
            OnBtnForwardClick(EventArgs.Empty);
        }
        /// <summary>
        /// Option mode checks all pages at once and reports Forward as a confirmation. All other
        /// modes check only the current page and then move.
        /// </summary>
        protected virtual void OnBtnForwardClick(EventArgs e)
        {
            EventHandler handler = BtnForwardClicked;
            if (Modus == eModus.Option)
            {
                if (!CheckPlausi())
                    return;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            else
            {
                bFromButton = true;
                // Guards against the -1 that tab_SelectionChanged can leave in iPage.
                if (iPage < 0)
                    iPage = 0;
                MibelixWizardPage page = lstPages[iPage];
                TabItem ti = new TabItem();
                // A page that fails its own Plausi check keeps the wizard where it is, and no
                // event is raised.
                if (!page.Plausi()) return;
                // Without Rotate, Forward on the last page takes the finish path. In that case
                // BtnFinishClicked is raised and BtnForwardClicked is not. For example, with 3
                // pages and iPage 2, the finish path runs.
                if (!Rotate)
                {
                    if (iPage >= lstPages.Count() - 1)
                    {
                        OnBtnFinishClicked(this, e);
                        return;
                    }
                }
                // With Rotate on the last page, the wizard wraps to page 0 and disables Back. For
                // example, with 3 pages, iPage goes from 2 to 0.
                if (iPage == lstPages.Count() - 1)
                {
                    iPage = 0;
                    btnBack.IsEnabled = false;
                }
                else
                {
                    bool bContinue = true;
                    // Steps forward past hidden tabs until it reaches a visible one, and enables
                    // Back on arrival.
                    while (bContinue)
                    {
                        iPage++;

                        ti = (TabItem)tab.Items[iPage];
                        if (ti.Visibility == Visibility.Visible)
                        {
                            bContinue = false;
                            btnBack.IsEnabled = true;
                            break;
                        }
                        else
                        {
                            if (iPage - 1 == lstPages.Count)
                            {
                                bContinue = false;
                                iPage = 0;
                                btnBack.IsEnabled = false;
                            }
                        }
                    }
                }
                tab.SelectedIndex = iPage;
                ti = (TabItem)tab.SelectedItem;
                // Enables the reached tab, because AddPage creates every tab after the first one
                // disabled in Wizard mode.
                ti.IsEnabled = true;
                bFromButton = false;

                page = lstPages[iPage];
                // OnLoad runs each time Forward reaches a page, so a page that is visited again is
                // loaded again.
                page.OnLoad();

                page.ShowActivated = true;
                // In the licensing modes the last page shows "Fertig" and disables Back. In
                // Freischaltung and Basis, a page titled "Version" shows "Freischalten" on Forward
                // and makes the finish button visible with its mode's caption.
                if (Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet || Modus == eModus.Basis)
                {
                    if (Modus == eModus.Freischaltung)
                    {
                        if (Modus == eModus.Freischaltung)
                        {
                            if (page.Title == "Version")
                            {
                                btnForward.Content = "Freischalten";
                                btnFinish.Content = "Kostenlos testen";
                                btnFinish.Visibility = Visibility.Visible;
                                btnFinish.Focus();
                            }
                            else
                            {
                                if (iPage == lstPages.Count - 1)
                                {
                                    btnForward.Content = "Fertig";
                                    btnFinish.Visibility = Visibility.Hidden;
                                    btnBack.IsEnabled = false;
                                }
                                else
                                {
                                    btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                                    btnFinish.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                    }
                    else if (Modus == eModus.Freigeschaltet)
                    {
                        if (iPage == lstPages.Count - 1)
                        {
                            btnForward.Content = "Fertig";
                            btnFinish.Visibility = Visibility.Hidden;
                            btnBack.IsEnabled = false;
                        }
                        else
                        {
                            btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                            btnFinish.Visibility = Visibility.Hidden;
                        }
                    }
                    else if (Modus == eModus.Basis)
                    {
                        if (page.Title == "Version")
                        {
                            btnForward.Content = "Freischalten";
                            btnFinish.Content = "Nutzen";
                            btnFinish.Visibility = Visibility.Visible;
                            btnFinish.Focus();
                        }
                        else
                        {
                            if (iPage == lstPages.Count - 1)
                            {
                                btnForward.Content = "Fertig";
                                btnFinish.Visibility = Visibility.Hidden;
                                btnBack.IsEnabled = false;
                            }
                            else
                            {
                                btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                                btnFinish.Visibility = Visibility.Hidden;
                            }
                        }
                    }

                }
                else
                {
                    // In the remaining modes Close reads "Schließen" on the last tab and
                    // "Abbrechen" on every other tab.
                    btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                    btnClose.Content = iPage == tab.Items.Count - 1 ? "Schließen" : "Abbrechen";
                }
                // Raised after the new page is selected and loaded.
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        private void OnBtnCloseClicked(object sender, EventArgs e)
        {
            OnBtnCloseClick(EventArgs.Empty);
        }
        /// <summary>
        /// Only raises the event. Closing the pages is left to the host, for example through
        /// CloseAllPages.
        /// </summary>
        protected virtual void OnBtnCloseClick(EventArgs e)
        {
            EventHandler handler = BtnCloseClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private void OnBtnFinishClicked(object sender, EventArgs e)
        {
            OnBtnFinishClick(EventArgs.Empty);
        }
        /// <summary>
        /// In Freischaltung mode with the finish button visible, the current page must pass Plausi
        /// before the event is raised. In every other case the event is raised without a check.
        /// Forward on the last page also reaches this method.
        /// </summary>
        protected virtual void OnBtnFinishClick(EventArgs e)
        {
            if(Modus==eModus.Freischaltung && btnFinish.Visibility==Visibility.Visible)
            {
                MibelixWizardPage page = lstPages[iPage];
                if (!page.Plausi()) return;
            }
            EventHandler handler = BtnFinishClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #region Count Pages
        /// <summary>
        /// Checks pages in list order and stops at the first one that fails. It shows that page
        /// through ShowPage, which also updates the field iPage. The local iPage only counts
        /// positions. Pages after the failing one are not checked.
        /// </summary>
        private bool CheckPlausi()
        {
            int iPage = 0;
            foreach (MibelixWizardPage page in lstPages)
            {
                if (!page.Plausi())
                {
                    this.ShowPage(iPage);
                    return false;
                }
                iPage++;
            }
            return true;
        }
        /// <summary>
        /// Uid holds the Forward caption for this tab, and an empty value means "Weiter &gt;&gt;".
        /// Header holds the name that the lookups by name compare against. sFehler records the last
        /// step reached, so the error message names where adding failed.
        /// </summary>
        public void AddPage(string sName, MibelixWizardPage page, string NextName = "")
        {
            string sFehler = "Start";
            try
            {
                lstPages.Add(page);
                TabItem ti = new TabItem();
                sFehler = "nextname";
                ti.Uid = NextName;
                sFehler = "content";
                ti.Content = page.GetGridChild();
                sFehler = "sname";
                ti.Header = sName;
                // In Wizard mode every tab after the first starts disabled, and Forward enables
                // each tab as it is reached.
                if (Modus == eModus.Wizard
                    && tab.Items.Count > 0)
                {
                    sFehler = "modus";
                    ti.IsEnabled = false;
                }
                sFehler = "thickness";
                if (tab.Items.Count < 1)
                    ti.Margin = new Thickness(0, -2, 0, 0);
                sFehler = "add ti";
                tab.Items.Add(ti);
                // The first page is loaded as soon as it is added, because no Forward step ever
                // arrives at page 0 from an earlier page.
                if (lstPages.Count == 1)
                {
                    MibelixWizardPage firstPage = lstPages[0];
                    firstPage.OnLoad();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine + sFehler + System.Environment.NewLine + ex.Message, "Add Page");
            }
        }
        /// <summary>
        /// Closes every page but keeps all of them in lstPages and their tabs in tab.Items.
        /// </summary>
        public void CloseAllPages()
        {
            foreach (MibelixWizardPage page in lstPages)
            {
                page.Close();
            }
        }
        /// <summary>
        /// Compares the header text and stops at the first match. Without a match nothing changes.
        /// bFromButton is false here, so tab_SelectionChanged also runs and updates the buttons.
        /// </summary>
        public void ShowPage(string sName)
        {
            for (int iPage = 0; iPage < tab.Items.Count; iPage++)
            {
                TabItem ti = new TabItem();
                ti = (TabItem)tab.Items[iPage];
                if (ti.Header.ToString() == sName)
                {
                    this.iPage = iPage;
                    tab.SelectedIndex = this.iPage;
                    break;
                }
            }
        }
        /// <summary>
        /// Setting SelectedIndex also runs tab_SelectionChanged, which updates the Forward caption
        /// in Wizard-like modes.
        /// </summary>
        public void ShowPage(int i)
        {
            this.iPage = i;
            tab.SelectedIndex = this.iPage;
        }
        public int GetCurrentPage()
        {
            return this.iPage;
        }
        public MibelixWizardPage GetPage()
        {
            return lstPages[this.iPage];
        }
        public int Count()
        {
            return lstPages.Count();
        }
        /// <summary>
        /// Stores the caption in the tab's Uid, so later navigation to that tab reuses it. The
        /// Forward button is also set at once, even when ind is not the current page.
        /// </summary>
        public void ChangeNextName(int ind, string sNewName)
        {
            TabItem ti = (TabItem)tab.Items[ind];
            ti.Uid = sNewName;
            btnForward.Content = sNewName;
        }
        /// <summary>
        /// 0 means Back, 1 means Forward and 2 means Finish. Any other value is ignored.
        /// </summary>
        public void EnableButton(int btn, Boolean bEnable)
        {
            switch (btn)
            {
                case 0:
                    btnBack.IsEnabled = bEnable;
                    break;
                case 1:
                    btnForward.IsEnabled = bEnable;
                    break;
                case 2:
                    btnFinish.IsEnabled = bEnable;
                    break;
            }
        }
        public void Enable(int ind, Boolean Enabled)
        {
            TabItem ti = new TabItem();
            ti = (TabItem)tab.Items[ind];
            ti.IsEnabled = Enabled;
        }
        /// <summary>
        /// Back and Forward skip hidden tabs, but the tab keeps its page and index.
        /// </summary>
        public void Visible(int ind, Visibility bVis)
        {
            TabItem ti = new TabItem();
            ti = (TabItem)tab.Items[ind];
            ti.Visibility = bVis;
        }
        public void Visible(string sName, Visibility bVis)
        {
            // The search runs from index 1 to Count - 2, so the first and the last tab are not
            // matched by name.
            for (int i = 1; i < tab.Items.Count - 1; i++)
            {
                TabItem ti = new TabItem();
                ti = (TabItem)tab.Items[i];
                if (ti.Header.ToString() == sName)
                {
                    ti.Visibility = bVis;
                    break;
                }
            }
        }
        #endregion

        #region Remove Pages
        /// <summary>
        /// Removes the page and its tab at the same index, which keeps the two lists aligned.
        /// Content is cleared after removal so the page's grid child is detached from the tab.
        /// iPage is not adjusted.
        /// </summary>
        public void RemovePage(int ind)
        {
            lstPages[ind].RemoveLogicalChild();
            lstPages[ind].Close();
            lstPages.RemoveAt(ind);
            TabItem ti = (TabItem)tab.Items[ind];
            tab.Items.RemoveAt(ind);
            ti.Content = null;
        }
        public void RemovePage(string sName)
        {
            try
            {
                int ind = 0;
                ind = 1;
                // Searches indices 1 to Count - 2, like Visible(string). Any exception is
                // swallowed.
                for (; ind < tab.Items.Count - 1; ind++)
                {
                    TabItem ti = new TabItem();
                    ti = (TabItem)tab.Items[ind];
                    if (ti.Header.ToString() == sName)
                    {
                        lstPages[ind].RemoveLogicalChild();
                        lstPages[ind].Close();
                        lstPages.RemoveAt(ind);
                        tab.Items.RemoveAt(ind);
                        ti.Content = null;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// For example, with 5 pages and ind 1, pages 2, 3 and 4 are closed, RemoveRange(2, 3)
        /// drops them and RemoveTabs(2) removes the matching tabs.
        /// </summary>
        public void RemoveAllPagesAfter(int ind)
        {
            try
            {
                for (int i = ind + 1; i < lstPages.Count; i++)
                {
                    this.lstPages[i].RemoveLogicalChild();
                    lstPages[i].Close();
                }
                lstPages.RemoveRange(ind + 1, lstPages.Count - ind - 1);
                this.RemoveTabs(ind + 1);

            }
            catch { }
        }
        public void RemoveAllPagesAfter(string sName)
        {
            try
            {
                int iCnt = 0;
                Boolean bExist = false;
                iCnt = 1;
                // Finds the named tab within indices 1 to Count - 2. Only when a match is found
                // are the later pages closed and removed, as in the overload by index.
                for (; iCnt < tab.Items.Count - 1; iCnt++)
                {
                    TabItem ti = new TabItem();
                    ti = (TabItem)tab.Items[iCnt];
                    if (ti.Header.ToString() == sName)
                    {
                        bExist = true;
                        break;
                    }
                }
                if (bExist)
                {
                    for (int i = iCnt + 1; i < lstPages.Count; i++)
                    {
                        lstPages[i].RemoveLogicalChild();
                        lstPages[i].Close();
                    }
                    lstPages.RemoveRange(iCnt + 1, lstPages.Count - iCnt - 1);
                    this.RemoveTabs(iCnt + 1);
                }
            }
            catch { }
        }
        /// <summary>
        /// Keeps page 0 and its tab, and closes and removes everything after them.
        /// </summary>
        public void RemoveAllButFirstPage()
        {
            try
            {
                for (int i = 1; i < lstPages.Count; i++)
                {
                    lstPages[i].RemoveLogicalChild();
                    lstPages[i].Close();
                }
                lstPages.RemoveRange(1, lstPages.Count - 1);
                this.RemoveTabs(1);
            }
            catch { }
        }
        /// <summary>
        /// Closes and removes every page, then every tab.
        /// </summary>
        public void Clear()
        {
            try
            {
                foreach (MibelixWizardPage page in lstPages)
                {
                    page.RemoveLogicalChild();
                    page.Close();
                }
                lstPages.RemoveRange(0, lstPages.Count);
                this.RemoveTabs(0);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Runs Forward from code. Handlers of BtnForwardClicked receive null as their event
        /// argument.
        /// </summary>
        public void WeiterClick()
        {
            this.OnBtnForwardClick(null);
        }

        /// <summary>
        /// Runs Back from code. It skips the button-state updates that OnbtnBackClicked makes
        /// before and after.
        /// </summary>
        public void BackClick()
        {
            OnBtnBackClick(null);
        }

        /// <summary>
        /// Removes from the end down to ind, so each removal leaves the indices still to be visited
        /// unchanged. For example, with 5 tabs and ind 2, tabs 4, 3 and 2 are removed.
        /// </summary>
        private void RemoveTabs(int ind)
        {
            for (int i = tab.Items.Count - 1; i > ind - 1; i--)
            {
                TabItem ti = (TabItem)tab.Items[i];
                tab.Items.RemoveAt(i);
                ti.Content = null;
            }
        }
        /// <summary>
        /// Disables every tab after iPage so the user cannot jump ahead by clicking a header.
        /// </summary>
        private void DisableAllTabsAfterCurrentPage()
        {
            for (int i = iPage + 1; i < tab.Items.Count; i++)
            {
                TabItem ti = new TabItem();
                ti = (TabItem)tab.Items[i];
                ti.IsEnabled = false;
            }
        }
        /// <summary>
        /// Handles selection changes that do not come from Back or Forward, such as a header click
        /// or ShowPage. The wizard takes the selected index as the current page, and returns early
        /// on -1 when nothing is selected.
        /// </summary>
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bFromButton) return;
            iPage = tab.SelectedIndex;
            if(iPage<0) return;
            btnBack.IsEnabled = iPage > 0;
            TabItem ti = new TabItem();
            ti = (TabItem)tab.Items[iPage];
            // These modes refresh the Forward caption from the tab's Uid and lock the later tabs
            // again.
            if (Modus == eModus.Wizard || Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet)
            {
                btnForward.Content = ti.Uid == "" ? "Weiter >>" : ti.Uid;
                DisableAllTabsAfterCurrentPage();
            }
            // In Freischaltung mode, going to page 0 titled "Version" brings back the licensing
            // buttons that Back and Forward also set.
            if (Modus == eModus.Freischaltung && iPage == 0)
            {
                MibelixWizardPage page = lstPages[iPage];
                if (page.Title == "Version")
                {
                    btnForward.Content = "Freischalten";
                    btnFinish.Content = "Kostenlos testen";
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.Focus();
                }
            }
        }

        #region key handling
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// In Freischaltung mode with the finish button visible, Return triggers finish, including
        /// its check of the current page.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if ((this.Modus == eModus.Freischaltung) && this.btnFinish.Visibility == Visibility.Visible)
            {
                if (e.Key == Key.Return)
                    this.OnBtnFinishClick(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Once the control is loaded, the background image is sized to tbi's width plus 10.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            imgBack.Width = tbi.Width + 10;
        }
        #endregion
    }
}
