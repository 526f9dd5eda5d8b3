/*
 * Dialog for choosing a period in one of four ways: a year from the combo box, a whole month, a
 * single day, or a free from–to range, each paired with a radio button. Each handler writes
 * directly into _von, _bis and the label mBereich, so the last handler to run decides the period.
 * Checking a radio button re-runs its picker's handler with null arguments; this works because the
 * handlers ignore sender and e.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for frmUmsDruck.xaml
    /// </summary>
    public partial class frmUmsDruck : Window
    {
        public Window ThisOwner = null;

        DateTime _von = DateTime.Today;
        DateTime _bis = DateTime.Today;
        /// <summary>
        /// This stays false during InitializeComponent and Init, so the date handlers ignore change
        /// events raised while the window is being built. The year handler does not check it.
        /// </summary>
        bool mbLoaded = false;
        string mBereich = "";
        public frmUmsDruck()
        {
            InitializeComponent();
            Init();
        }

        void Init()
        {
            ThisOwner = this.Owner;
            int year = DateTime.Now.Year;
            cboJahr.Items.Add("aktuelles Kalenderjahr");
            cboJahr.Items.Add("letztes Kalenderjahr");
            // Indices 2 to 11 list the years two to eleven back, giving twelve items in total.
            // Each item's index therefore equals its distance from the current year, which the
            // year handler's default case relies on.
            for (int i = 2; i < 12; i++)
            {
                cboJahr.Items.Add((year - i).ToString());
            }
            cboJahr.SelectedIndex = 0;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            mbLoaded = true;
        }

        public DateTime Von
        {
            get { return _von; }
        }

        public DateTime Bis
        {
            get { return _bis; }
        }

        public string Bereich
        {
            get { return mBereich; }
        }
        /// <summary>
        /// OK sets DialogResult to true, which requires the window to have been opened with
        /// ShowDialog. Cancel leaves DialogResult unset, so ShowDialog returns false. Both keys
        /// close the window.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok": { this.DialogResult = true; break; }
                case "cancel": { break; }
            }
            this.Close();
        }

        private void dtMonth_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbMonth.IsChecked = true;
        }

        private void dtDay_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbDay.IsChecked = true;
        }

        private void dtVon_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rbVon.IsChecked = true;
        }

        private void dtMonth_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            rbMonth.IsChecked = true;
            if (mbLoaded && dtMonth.SelectedDate.HasValue)
            {
                // SelectedDate is read only once a month has been chosen.
                DateTime first = dtMonth.SelectedDate.Value;
                // This moves back to the first of the month: for the 17th, AddDays(-16) gives the
                // 1st. DaysInMonth then gives the last day, for example 29 for February in a leap
                // year.
                dtVon.SelectedDate = first.Date.AddDays(-first.Day + 1);
                dtBis.SelectedDate = new DateTime(first.Year, first.Month, DateTime.DaysInMonth(first.Year, first.Month));
                // Setting the pickers can run their own handlers, which write a from–to label.
                // Assigning the fields afterwards leaves the month label in place, with the month
                // name in the current culture.
                _von = dtVon.SelectedDate.Value;
                _bis = dtBis.SelectedDate.Value;
                mBereich = _von.ToString("MMMM yyyy");
            }
        }

        private void dtDay_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded && dtDay.SelectedDate.HasValue)
            {
                _von = dtDay.SelectedDate.Value;
                _bis = _von;
                mBereich = _von.ToString("dd.MM.yyyy");
            }
        }

        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded && dtVon.SelectedDate.HasValue)
            {
                _von = dtVon.SelectedDate.Value;
                // Only the start changes here. The label pairs it with whatever _bis holds, which
                // may still come from an earlier mode, such as the end of a year.
                mBereich = _von.ToString("dd.MM.yyyy") + " - " + _bis.ToString("dd.MM.yyyy");
            }
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded && dtBis.SelectedDate.HasValue)
            {
                _bis = dtBis.SelectedDate.Value;
                mBereich = _von.ToString("dd.MM.yyyy") + " - " + _bis.ToString("dd.MM.yyyy");
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter takes the OK path and is marked handled, so the focused control does not also
            // act on it. Escape closes the window without a result.
            if (e.Key == Key.Return)
            {

                tbUnten_Click("ok");
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
                this.Close();
        }

        private void cboJahr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rbJahr.IsChecked = true;

            int year = DateTime.Today.Year;
            switch (cboJahr.SelectedIndex)
            {
                case 0:
                    {
                        _von = new DateTime(year, 1, 1);
                        _bis = new DateTime(year, 12, 31);
                        mBereich = "aktuelles Kalenderjahr";
                        break;
                    }
                case 1:
                    {
                        _von = new DateTime(year - 1, 1, 1);
                        _bis = new DateTime(year - 1, 12, 31);
                        mBereich = "letztes Kalenderjahr";
                        break;
                    }
                default:
                    {
                        // Index n stands for the year n back; for example, index 5 gives 1 January
                        // to 31 December of the year five before the current one.
                        int index = cboJahr.SelectedIndex;
                        _von = new DateTime(year - index, 1, 1);
                        _bis = new DateTime(year - index, 12, 31);
                        mBereich = (year - index).ToString();
                        break;
                    }
            }
        }

        private void rbDay_Checked(object sender, RoutedEventArgs e)
        {
            dtDay_SelectedDateChanged(null, null);
        }

        private void rbMonth_Checked(object sender, RoutedEventArgs e)
        {
            dtMonth_SelectedDateChanged(null, null);
        }

        private void rbVon_Checked(object sender, RoutedEventArgs e)
        {
            dtVon_SelectedDateChanged(null, null);
            dtBis_SelectedDateChanged(null, null);
            // Each picker handler updates the label only when its picker has a date. The label is
            // therefore rebuilt here to match whatever _von and _bis now hold.
            mBereich = _von.ToString("dd.MM.yyyy") + " - " + _bis.ToString("dd.MM.yyyy");
        }

        private void rbJahr_Checked(object sender, RoutedEventArgs e)
        {
            cboJahr_SelectionChanged(null, null);
        }
    }
}
