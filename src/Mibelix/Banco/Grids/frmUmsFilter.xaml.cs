/*
 * A WPF dialog for editing a transaction search object (MibelixUmsSuche). Each constructor sets up
 * the search and the account list, then calls Init, which builds the category list, the mark menu
 * and the account combo, copies the search into the controls through FillForm, and only then sets
 * mbLoaded so that the change handlers start writing back. The radio buttons record the date mode
 * in optBereich, and OK (the button or Enter) reads the controls back, works out Von and Bis for
 * that mode, builds SuchHeader and closes with DialogResult true. The account, category, mark and
 * date-mode choices are written to the search object as soon as they are made, so they remain on
 * it even if the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für frmUmsFilter.xaml
    /// </summary>
    public partial class frmUmsFilter : Window
    {
        /// <summary>
        /// Accounts listed in cboKonto after the "(alle Konten)" entry.
        /// </summary>
        List<KontoDaten> mKontoliste;
        /// <summary>
        /// Search object edited in place; with the second constructor this is the caller's own
        /// instance.
        /// </summary>
        MibelixUmsSuche mSuche;
        /// <summary>
        /// Summary text built by GetHeader; it stays empty until OK is confirmed.
        /// </summary>
        private string mSuchHeader = "";
        /// <summary>
        /// False while Init fills the controls, so the date and field handlers ignore the change
        /// events that FillForm causes.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// Set while Shift is held down in txtSuche so that the OemQuestion key can be blocked
        /// together with it.
        /// </summary>
        private bool bShift = false;

        /// <summary>
        /// Starts with an empty search and no accounts, so the account combo offers only "(alle
        /// Konten)".
        /// </summary>
        public frmUmsFilter()
        {
            InitializeComponent();
            mSuche = new MibelixUmsSuche();
            mKontoliste = new List<KontoDaten>();
            Init();
        }

        /// <summary>
        /// Keeps the caller's search object rather than a copy, so the caller sees every change
        /// made in the dialog.
        /// </summary>
        public frmUmsFilter(List<KontoDaten> Konten, MibelixUmsSuche umsSuche)
        {
            InitializeComponent();
            mSuche = umsSuche;
            mKontoliste = Konten;
            Init();
        }

        /// <summary>
        /// Starts a new search preset with the given text and account ID.
        /// </summary>
        public frmUmsFilter(string Text, List<KontoDaten> Konten, int KontoID)
        {
            InitializeComponent();
            mSuche = new MibelixUmsSuche();
            mSuche.Text = Text;
            mSuche.Konto = KontoID;
            mKontoliste = Konten;
            Init();
        }

        void Init()
        {
            Owner = Global.Owner;

            // Presets the range control; FillForm sets it again when optBereich is 0.
            if (!String.IsNullOrEmpty(mSuche.Bereich))
            {
                ctBereich.Bereich = mSuche.Bereich;
            }
            // Adds a pseudo-category "(alle)" with ID -10 ahead of the real ones; FillForm and
            // grdKat_GridClicked show this same text for ID -10.
            var l = new MibelixKategorien();
            var dat = new KategorieDaten();
            dat.Name = "(alle)";
            dat.ParentID = 0;
            dat.ID = -10;
            l.Add(dat);

            foreach (var item in Global.gKat.Items)
            {
                l.Add(item);
            }
            grdKat.Init(l, MibelixGridBase.eKategorieModus.Auswahl, true);

            // Sets dtVon to the first day of the current month: on the 17th it subtracts 16 days.
            // FillForm overwrites it when optBereich is 3.
            dtVon.SelectedDate = DateTime.Now.Date.AddDays(-(DateTime.Now.Day - 1));

            FillContextMenu();

            FillKonten();

            // FillForm has to run while mbLoaded is still false, or setting dtMonth would fire
            // dtMonth_SelectedDateChanged and overwrite dtVon and dtBis.
            FillForm();
            mbLoaded = true;
            cboBetrag_SelectionChanged(null, null);
            // These keys are the values tbUnten_Click switches on.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        public MibelixUmsSuche UmsSuche
        {
            get { return mSuche; }
            set { mSuche = value; }
        }

        public string SuchHeader
        {
            get { return mSuchHeader; }
        }

        /// <summary>
        /// Stores each account ID in the item's TabIndex, which cboKonto_SelectionChanged reads
        /// back. Given accounts with IDs 7 and 12 and a search account of 12, the loop puts 12 at
        /// index 2 and selects it. If no ID matches, index 0 is selected, and the selection handler
        /// then resets the search account to 0.
        /// </summary>
        private void FillKonten()
        {
            int nKontoID = mSuche.Konto;

            var item = new ComboBoxItem();
            item.Content = "(alle Konten)";
            item.TabIndex = 0;
            cboKonto.Items.Add(item);
            int i = 1;
            int nRow = 0;
            mSuche.Konto = nKontoID;
            foreach (KontoDaten konto in mKontoliste)
            {
                item = new ComboBoxItem();
                // When an account has no name, its number is shown instead.
                if (!String.IsNullOrEmpty(konto.KontoName))
                    item.Content = konto.KontoName;
                else
                    item.Content = konto.KontoNummer;
                item.TabIndex = konto.KontoID;
                cboKonto.Items.Add(item);
                if (konto.KontoID == mSuche.Konto)
                    nRow = i;
                i++;
            }
            cboKonto.SelectedIndex = nRow;
        }

        /// <summary>
        /// Selects one radio button for each optBereich from 0 to 3; any other value checks none
        /// and sets no dates.
        /// </summary>
        private void FillForm()
        {
            switch (mSuche.optBereich)
            {
                case 0: // Bereich
                    rbBereich.IsChecked = true;
                    if (!string.IsNullOrEmpty(mSuche.Bereich))
                        ctBereich.Bereich = mSuche.Bereich;
                    break;
                case 1: // Monat
                    rbMonth.IsChecked = true;
                    dtMonth.SelectedDate = mSuche.Von;
                    break;
                case 2: // Tag
                    rbDay.IsChecked = true;
                    dtDay.SelectedDate = mSuche.Von;
                    break;
                case 3:       // von-bis
                    rbVon.IsChecked = true;
                    dtVon.SelectedDate = mSuche.Von;
                    dtBis.SelectedDate = mSuche.Bis;
                    break;
            }

            txtSuche.Text = mSuche.Text;
            // notText, Felder, Betrag and Steuer are kept as combo box indices.
            cboSuche.SelectedIndex = mSuche.notText;
            txtUndOder.Text = mSuche.AndSuche;
            cboFeld.SelectedIndex = mSuche.Felder;

            // Category IDs 0, -2 and -10 have fixed labels, and every other ID is looked up by
            // name.
            if (mSuche.Kategorie == 0)
                txtKategorie.Text = "(keine)";
            else if (mSuche.Kategorie == -2)
                txtKategorie.Text = "(Umbuchung)";
            else if (mSuche.Kategorie == -10)
                txtKategorie.Text = "(alle)";
            else
                txtKategorie.Text = Global.gKat.NameByID(mSuche.Kategorie);

            // Restores the mark by finding the menu header that equals the saved Markierung text
            // and running its click handler, which also sets Flag and the background colour. If no
            // header matches, both stay unchanged. The type check skips the separator.
            foreach (var item in txtMarkierung.ContextMenu.Items)
            {
                if (item is MenuItem)
                {
                    var menu = item as MenuItem;
                    if (menu.Header.ToString() == mSuche.Markierung)
                    {
                        Aktion_Clicked(menu, null);
                        break;
                    }
                }
            }

            cboBetrag.SelectedIndex = mSuche.Betrag;
            cboSteuer.SelectedIndex = mSuche.Steuer;
            chkUnread.IsChecked = mSuche.NurUngelesen;
        }

        /// <summary>
        /// "ok" copies every control into the search and closes with DialogResult true; any other
        /// key closes without setting it.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    mSuche.Bereich = ctBereich.Bereich;
                    // Range number 99 is stored whenever the range control is not the chosen mode.
                    if (rbBereich.IsChecked.Value)
                        mSuche.BereichNummer = ctBereich.BereichNumber;
                    else
                        mSuche.BereichNummer = 99;
                    // The text is stored upper-cased and trimmed, with every apostrophe removed.
                    mSuche.Text = txtSuche.Text.ToUpper().Trim();
                    mSuche.Text = mSuche.Text.Replace("'", "");
                    mSuche.AndSuche = txtUndOder.Text;
                    mSuche.notText = cboSuche.SelectedIndex;
                    mSuche.Betrag = cboBetrag.SelectedIndex;
                    mSuche.Steuer = cboSteuer.SelectedIndex;
                    mSuche.NurUngelesen = (bool)chkUnread.IsChecked;

                    if (mSuche.optBereich == 0)
                    {
                        mSuche.Von = ctBereich.DatumVonAsDate;
                        mSuche.Bis = ctBereich.DatumBisAsDate;
                    }
                    else if (mSuche.optBereich == 1)
                    {
                        // Requires a date in the picker, since .Value throws on null. For example,
                        // 15 March gives Von 1 March and Bis 1 April minus one day, which is 31
                        // March.
                        DateTime von = dtMonth.SelectedDate.Value;
                        mSuche.Von = new DateTime(von.Year, von.Month, 1);
                        mSuche.Bis = mSuche.Von.AddMonths(1).AddDays(-1);
                    }
                    else if (mSuche.optBereich == 2)
                    {
                        // Day mode makes Von and Bis the same date; .Value throws if no day is
                        // picked.
                        mSuche.Von = dtDay.SelectedDate.Value;
                        mSuche.Bis = dtDay.SelectedDate.Value;
                    }
                    else if (mSuche.optBereich == 3)
                    {
                        // If Von is later than Bis, Bis is moved up to Von: 10 May to 3 May
                        // becomes 10 May to 10 May.
                        mSuche.Von = dtVon.SelectedDate.Value;
                        mSuche.Bis = dtBis.SelectedDate.Value;
                        if (mSuche.Von > mSuche.Bis)        // im Fehlerfall Bis auf identisch setzen
                            mSuche.Bis = mSuche.Von;
                    }

                    // The mark is stored as its displayed text, which FillForm matches against
                    // menu headers the next time.
                    mSuche.Markierung = txtMarkierung.Text;
                    // The header is built before closing so that SuchHeader can be read after the
                    // dialog returns.
                    GetHeader();
                    DialogResult = true;
                    Close();
                    break;
                case "cancel":
                    Close();
                    break;
                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Joins the amount, tax, mark, category and unread parts, each followed by " - ", then
        /// removes the last two characters. With Betrag 1 and Steuer 2 the result is "Ausgaben -
        /// steuer-relevant " once the final dash and space are cut.
        /// </summary>
        void GetHeader()
        {
            mSuchHeader = "";
            switch (cboBetrag.SelectedIndex)
            {
                case 1:         // Ausgaben
                    mSuchHeader = "Ausgaben - ";
                    break;
                case 2:         // Einnahmen
                    mSuchHeader = "Einnahmen - ";
                    break;

            }
            switch (cboSteuer.SelectedIndex)
            {
                case 1:
                    mSuchHeader += "nicht steuer-relevant - ";
                    break;
                case 2:
                    mSuchHeader += "steuer-relevant - ";
                    break;
            }
            // Placeholder texts such as "(alle)" count as a mark and are included.
            if (txtMarkierung.Text != "")
                mSuchHeader += txtMarkierung.Text + " - ";
            // Every category except 0 is included, which covers -10 "(alle)" as well.
            if (mSuche.Kategorie != 0)
                mSuchHeader = mSuchHeader + txtKategorie.Text + " - ";
            if (mSuche.NurUngelesen == true)
                mSuchHeader += "ungelesene Umsätze - ";
            // This guard leaves an empty header unchanged.
            if (mSuchHeader.Length > 1)
                mSuchHeader = mSuchHeader.Substring(0, mSuchHeader.Length - 2);
        }

        /// <summary>
        /// Shows the category grid with the current category selected; grdKat_GridClicked hides it
        /// again.
        /// </summary>
        private void btnKat_Click(object sender, RoutedEventArgs e)
        {
            grdKat.Visibility = Visibility.Visible;
            grdKat.SelectKategorie(mSuche.Kategorie);
        }

        /// <summary>
        /// Builds "(alle)", "(keine)", a separator and then the marks. With the option allowed,
        /// there is one entry per configured bookmark colour, keyed "mark_" plus its Ref; otherwise
        /// four fixed entries are keyed mark_1, mark_4, mark_5 and mark_6. Aktion_Clicked relies on
        /// this five-character prefix.
        /// </summary>
        private void FillContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            cm.Items.Add(AddMenuItem("(alle)", "alle"));
            cm.Items.Add(AddMenuItem("(keine)", "keine"));
            cm.Items.Add(new Separator());


            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SimpleMask300_Markierungen))
            {
                int i = 0;

                for (i = 0; i < Global.gFarben.Typ((int)MibelixOption.eFarben.Bookmarks).Count; i++)
                {
                    var farbe = Global.gFarben.Typ((int)MibelixOption.eFarben.Bookmarks).Farbe(i);
                    cm.Items.Add(AddMenuItem(farbe.Name, "mark_" + farbe.Ref.ToString(), color: farbe.Color));
                }
            }
            else
            {
                cm.Items.Add(AddMenuItem("blaue Markierung", "mark_1", color: 13153286));
                cm.Items.Add(AddMenuItem("rote Markierung", "mark_4", color: 3158271));
                cm.Items.Add(AddMenuItem("grüne Markierung", "mark_5", color: 2413604));
                cm.Items.Add(AddMenuItem("gelbe Markierung", "mark_6", color: 4253182));
            }
            txtMarkierung.ContextMenu = cm;
        }

        private void btnMarkierung_Click(object sender, RoutedEventArgs e)
        {
            txtMarkierung.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The key is stored in Name, which Aktion_Clicked switches on. A non-zero colour is split
        /// with BitConverter, and bytes 0, 1 and 2 become red, green and blue: on little-endian
        /// platforms 0x332211 gives R 0x11, G 0x22, B 0x33. Colour 0 means no background.
        /// </summary>
        private MenuItem AddMenuItem(string Text, string Key, bool bEnabled = true, int color = 0)
        {
            MenuItem all = new MenuItem();
            all.Header = Text;
            all.Name = Key;
            all.IsEnabled = bEnabled;
            if (color != 0)
            {
                var ar = System.BitConverter.GetBytes(color);
                all.Background = new SolidColorBrush(Color.FromArgb(255, ar[0], ar[1], ar[2]));
            }
            all.Click += Aktion_Clicked;
            return all;
        }

        /// <summary>
        /// Called from the menu and from FillForm, which passes a null event argument. Flag becomes
        /// 0 for "alle", -1 for "keine" and the mark's Ref for a colour entry.
        /// </summary>
        private void Aktion_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item.Name == "")
                return;

            switch (item.Name)
            {
                case "alle":
                    txtMarkierung.Text = "(alle)";
                    mSuche.Flag = 0;
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    break;
                case "keine":
                    txtMarkierung.Text = "(keine)";
                    mSuche.Flag = -1;
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    break;
                case "last":
                    txtMarkierung.Text = "(Lastschrift)";
                    txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, 18, 52, 86));
                    break;
                default:
                    int nKey = 0;
                    // Drops the "mark_" prefix; if the rest does not parse, nKey stays 0.
                    int.TryParse(item.Name.Substring(5), out nKey);
                    Markieren(nKey);
                    break;
            }
            // Always replaces the text with the item's own header, so the texts set in the cases
            // above only matter where they equal it.
            txtMarkierung.Text = item.Header.ToString();
        }

        /// <summary>
        /// If no bookmark colour has this Ref, Flag and the background stay unchanged, although
        /// Aktion_Clicked still shows the item's text.
        /// </summary>
        void Markieren(int key)
        {
            var farbe = MibelixOption.Farben.Typ((int)MibelixOption.eFarben.Bookmarks).FarbeByRef(key);
            if (farbe != null)
            {
                var ar = System.BitConverter.GetBytes(farbe.Color);
                txtMarkierung.Background = new SolidColorBrush(Color.FromArgb(255, ar[0], ar[1], ar[2]));
                mSuche.Flag = key;
            }
        }

        // Bereich
        private void ctBereich_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event checks the radio button before the inner control reacts
            // to the click.
            rbBereich.IsChecked = true;
        }

        // Monat
        private void dtMonth_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbMonth.IsChecked = true;
        }

        // Tag
        private void dtDay_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbDay.IsChecked = true;
        }

        // Von
        private void dtVon_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbVon.IsChecked = true;
        }

        /// <summary>
        /// These four handlers are the only code in this class that sets optBereich, and
        /// tbUnten_Click uses it to decide which controls supply Von and Bis.
        /// </summary>
        private void rbBereich_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 0;
        }

        private void rbMonth_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 1;
        }

        private void rbDay_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 2;
        }

        private void rbVon_Checked(object sender, RoutedEventArgs e)
        {
            mSuche.optBereich = 3;
        }

        /// <summary>
        /// Copies the month into the range pickers: 15 April gives 1 April and 30 April, and
        /// DaysInMonth supplies the month length. These assignments in turn fire the dtVon and
        /// dtBis handlers, which write Von and Bis.
        /// </summary>
        private void dtMonth_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded && dtMonth.SelectedDate.HasValue)
            {
                DateTime date = dtMonth.SelectedDate.Value;
                dtVon.SelectedDate = date.Date.AddDays(-date.Day + 1);
                dtBis.SelectedDate = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
            }
        }

        /// <summary>
        /// Keeps Von and Bis equal while a single day is selected.
        /// </summary>
        private void dtDay_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded && dtDay.SelectedDate.HasValue)
            {
                mSuche.Von = dtDay.SelectedDate.Value;
                mSuche.Bis = mSuche.Von;
            }
        }

        /// <summary>
        /// Written at once; OK recomputes Von and Bis from the pickers for the chosen mode anyway.
        /// </summary>
        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded && dtVon.SelectedDate.HasValue)
                mSuche.Von = dtVon.SelectedDate.Value;
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded && dtBis.SelectedDate.HasValue)
                mSuche.Bis = dtBis.SelectedDate.Value;
        }

        private void cboFeld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mSuche != null && mbLoaded)
                mSuche.Felder = cboFeld.SelectedIndex;
        }

        /// <summary>
        /// Not guarded by mbLoaded, so the selection made in FillKonten already updates the search.
        /// Index 0 means all accounts (0), and any other item supplies its ID through TabIndex.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboKonto.SelectedIndex == 0)
                mSuche.Konto = 0;
            else
            {
                var item = cboKonto.SelectedItem as ComboBoxItem;
                mSuche.Konto = item.TabIndex;
            }
        }

        /// <summary>
        /// Uses the same special IDs as FillForm, then hides the grid again.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            mSuche.Kategorie = ID;
            if (ID == 0)
                txtKategorie.Text = "(keine)";
            else if (ID == -2)
                txtKategorie.Text = "(Umbuchung)";
            else if (ID == -10)
                txtKategorie.Text = "(alle)";
            else
                txtKategorie.Text = Global.gKat.NameByID(ID);
            grdKat.Visibility = Visibility.Collapsed;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl) || e.Key == Key.F3)
            {
                switch (e.Key)
                {
                    case Key.F:
                        break;
                    case Key.F3:
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Because this is a window-level preview handler, Enter confirms from any control,
                // including the search box; Handled stops the focused control from receiving the
                // key as well.
                if (e.Key == Key.Enter)
                {
                    tbUnten_Click("ok");
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                    Close();
            }
        }

        /// <summary>
        /// The check runs before Shift is recorded, so only an OemQuestion pressed while Shift is
        /// already down gets blocked.
        /// </summary>
        private void txtSuche_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemQuestion && bShift)
                e.Handled = true;
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = true;
            }

        }

        /// <summary>
        /// Clears the Shift state that txtSuche_KeyDown set.
        /// </summary>
        private void txtSuche_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = false;
            }
        }

        private void cboBetrag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
