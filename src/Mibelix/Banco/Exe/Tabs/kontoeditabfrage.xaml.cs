/*
 * Wizard page for an account's automatic retrieval settings. ZeigeKontoAbruf loads the account and
 * bank records, sets the check boxes from bit flags and hides controls by security mode and
 * account type. Picking the schedule kind refills the interval list and reselects the stored
 * interval. Picking an interval derives the next retrieval date and shows it next to the last one.
 */
namespace Mibelix.Banco.Exe.Tabs
{
    using System.Windows;
    using System.Windows.Controls;
    using Wizard;
    using Exe.Tabs.KontoEdit;
    using Db;
    using Procs;
    using Option;

    /// <summary>
    /// Interaction logic for KontoEditAbfrage.xaml
    /// </summary>
    public partial class KontoEditAbfrage : MibelixWizardPage
    {
        public clsZugangsDaten Zugang;

        public KontoEditAbfrage(clsZugangsDaten zugang)
        {
            InitializeComponent();

            Zugang = zugang;
            
            // These eight controls are Collapsed, not Hidden, so they give up their layout space.
            if (Zugang.SscKonto == true)
            {
                this.chkAuszug.Visibility = Visibility.Collapsed;
                this.chkDauAbfrage.Visibility = Visibility.Collapsed;
                this.chkTerAbfrage.Visibility = Visibility.Collapsed;
                this.chkDepAbfrage.Visibility = Visibility.Collapsed;
                this.chkCamt.Visibility = Visibility.Collapsed;
                this.tbKontoAuszug.Visibility = Visibility.Collapsed;
                this.cboAuszugArt.Visibility = Visibility.Collapsed;
                this.cboAuszugTurnus.Visibility = Visibility.Collapsed;
            }
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        private void cboAuszugArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is rebuilt on each change of kind. Index 0 offers five day intervals; any
            // other index lists days 1 to 28 of the month.
            this.cboAuszugTurnus.Items.Clear();

            if (this.cboAuszugArt.SelectedIndex == 0)
            {
                this.cboAuszugTurnus.Items.Add("1 Tage");
                this.cboAuszugTurnus.Items.Add("7 Tage");
                this.cboAuszugTurnus.Items.Add("14 Tage");
                this.cboAuszugTurnus.Items.Add("28 Tage");
                this.cboAuszugTurnus.Items.Add("30 Tage");
            }
            else
            {
                for (int i = 1; i <= 28; i++) this.cboAuszugTurnus.Items.Add(i.ToString() + ". des Monats");
            }

            // Each entry's first two characters are compared with the dot removed, so "5. des
            // Monats" gives 5 and "14 Tage" gives 14. The first match wins. If nothing matches,
            // the first entry is selected.
            for (int i = 0; i < this.cboAuszugTurnus.Items.Count; i++)
            {
                if (MibelixProcs.StringToInt(this.cboAuszugTurnus.Items[i].ToString().Substring(0, 2).Replace(".", "")) == this.mAuszugTurnus)
                {
                    this.cboAuszugTurnus.SelectedIndex = i;
                    break;
                }
            }

            if (this.cboAuszugTurnus.SelectedIndex < 0) this.cboAuszugTurnus.SelectedIndex = 0;
        }

        string mAuszugDatum = "";
        public string DatumAuszugNext = "";
        /// <summary>
        /// Interval stored as a positive number. Whether it counts days or a day of the month
        /// depends on cboAuszugArt.
        /// </summary>
        int mAuszugTurnus = 0;

        private void cboAuszugTurnus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboAuszugTurnus.SelectedItem == null) return;

            string datum = this.mAuszugDatum;

            System.DateTime d;

            int aktuellerTag = MibelixProcs.StringToInt(this.cboAuszugTurnus.SelectedItem.ToString().Substring(0, 2).Replace(".", ""));
            if (aktuellerTag < 1) aktuellerTag = 1;

            // A next date is derived only when no last retrieval is recorded. Otherwise the loaded
            // DatumAuszugNext is shown unchanged.
            if (datum == "")
            {
                if (datum == "") d = System.DateTime.Today;
                else d = MibelixProcs.ConvHbci2Date(datum);

                // A day interval is added to today, so "7 Tage" gives today plus seven days. A day
                // of the month moves one month ahead and then sets that day, so "15. des Monats"
                // gives the 15th of next month. Capping the list at 28 keeps the day valid in
                // every month.
                if (this.cboAuszugArt.SelectedIndex == 0)
                {
                    d = d.AddDays(aktuellerTag);
                    this.DatumAuszugNext = MibelixProcs.ConvDate2Hbci(d);
                }
                else
                {
                    d = d.AddMonths(1);
                    d = new System.DateTime(d.Year, d.Month, System.Math.Abs(aktuellerTag));
                }

                this.DatumAuszugNext = MibelixProcs.ConvDate2Hbci(d);
            }

            if (datum == "") datum = "-";
            else datum = MibelixProcs.ConvHbci2DateString(datum);

            this.tbKontoAuszug.Text = "letzter automatischer Abruf" + ": " + datum + " / " + "nächster Abruf" + ": " +
                MibelixProcs.ConvHbci2DateString(this.DatumAuszugNext);
        }

        public void ZeigeKontoAbruf(RecordSet rsKonto, RecordSet rsBank, HbSecModus modus, mibelixKontoTyp kontoTyp)
        {
            // Both dates are loaded first because selecting the schedule kind below can end in
            // cboAuszugTurnus_SelectionChanged, which reads them.
            this.DatumAuszugNext = rsKonto.GetValue("AuszugNext");
            this.mAuszugDatum = rsKonto.GetValue("AuszugDatum");

            // Abruf bits 1, 2, 4, 8, 16 and 32 drive chkUmsAbfrage, chkSdoAbfrage, chkDauAbfrage,
            // chkTerAbfrage, chkDepAbfrage and chkAuszug, in that order. For example, 35 checks
            // the first two boxes and chkAuszug.
            int abruf = rsKonto.GetLong("Abruf");
            if ((abruf & 1) == 0)
            {
                this.chkUmsAbfrage.IsChecked = false;
            }
            else
            {
                this.chkUmsAbfrage.IsChecked = true;
            }

            if ((abruf & 2) == 0)
            {
                this.chkSdoAbfrage.IsChecked = false;
            }
            else
            {
                this.chkSdoAbfrage.IsChecked = true;
            }

            if ((abruf & 4) == 0)
            {
                this.chkDauAbfrage.IsChecked = false;
            }
            else
            {
                this.chkDauAbfrage.IsChecked = true;
            }

            if ((abruf & 8) == 0)
            {
                this.chkTerAbfrage.IsChecked = false;
            }
            else
            {
                this.chkTerAbfrage.IsChecked = true;
            }

            if ((abruf & 16) == 0)
            {
                this.chkDepAbfrage.IsChecked = false;
            }
            else
            {
                this.chkDepAbfrage.IsChecked = true;
            }

            if ((abruf & 32) == 0)
            {
                this.chkAuszug.IsChecked = false;
            }
            else
            {
                this.chkAuszug.IsChecked = true;
            }

            // In HKTAN mode chkUmsAbfrage is the only one of those six boxes left visible. Hidden
            // keeps the layout space, unlike the Collapsed used in the constructor.
            if (modus == HbSecModus.HKTAN)
            {
                this.chkSdoAbfrage.Visibility = Visibility.Hidden;
                this.chkDauAbfrage.Visibility = Visibility.Hidden;
                this.chkTerAbfrage.Visibility = Visibility.Hidden;
                this.chkAuszug.Visibility = Visibility.Hidden;
                this.cboAuszugArt.Visibility = Visibility.Hidden;
                this.cboAuszugTurnus.Visibility = Visibility.Hidden;
                this.tbKontoAuszug.Visibility = Visibility.Hidden;
                this.chkDepAbfrage.Visibility = Visibility.Hidden;
            }
            else if (kontoTyp == mibelixKontoTyp.mibelixVisa)
            {
                this.chkDauAbfrage.Visibility = Visibility.Hidden;
                this.chkTerAbfrage.Visibility = Visibility.Hidden;
                this.chkDepAbfrage.Visibility = Visibility.Hidden;
                this.chkAuszug.Visibility = Visibility.Hidden;
                this.cboAuszugArt.Visibility = Visibility.Hidden;
                this.cboAuszugTurnus.Visibility = Visibility.Hidden;
                this.tbKontoAuszug.Visibility = Visibility.Hidden;
            }
            else if (kontoTyp == mibelixKontoTyp.alfsSpar)
            {
                this.chkUmsAbfrage.Content = "Spar-Umsätze abrufen";
                this.chkSdoAbfrage.Content = "Kredit-Umsätze abrufen";
                this.chkDauAbfrage.Content = "Darlehens-Umsätze abrufen";

                this.chkTerAbfrage.Visibility = Visibility.Hidden;
                this.chkDepAbfrage.Visibility = Visibility.Hidden;
                this.chkAuszug.Visibility = Visibility.Hidden;
                this.cboAuszugArt.Visibility = Visibility.Hidden;
                this.cboAuszugTurnus.Visibility = Visibility.Hidden;
                this.tbKontoAuszug.Visibility = Visibility.Hidden;
            }

            // A negative AuszugTurnus means a day-of-month schedule. For example, -15 selects
            // index 1 and keeps 15, so the refill picks "15. des Monats". The field must be set
            // before SelectedIndex because the refill reads it.
            this.mAuszugTurnus = rsKonto.GetLong("AuszugTurnus");
            if (this.mAuszugTurnus < 0)
            {
                this.mAuszugTurnus = System.Math.Abs(this.mAuszugTurnus);
                this.cboAuszugArt.SelectedIndex = 1;
            }
            else this.cboAuszugArt.SelectedIndex = 0;

            // The per-account box is usable only while the global LastCheck option is on. Bit 8 of
            // the account flags is inverted: a clear bit means checked.
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.LastCheck) == true)
            {
                int kontoFlags = rsKonto.GetLong("Flags");

                if ((kontoFlags & 8) == 0) this.chkLastCheck.IsChecked = true;
                else this.chkLastCheck.IsChecked = false;
            }
            else
            {
                this.chkLastCheck.IsEnabled = false;
                this.chkLastCheck.Content = "Lastschrift-Check bei 'Extras > Optionen > Umsätze' deaktiviert";
            }

            // Bank flag bit 16 is inverted the same way for chkCamt. Without a bank record, or at
            // EOF, the box keeps its prior state.
            if (rsBank != null && rsBank.EOF == false)
            {
                int bankFlags = rsBank.GetLong("Flags");
                if ((bankFlags & 16) == 0) this.chkCamt.IsChecked = true;
                else this.chkCamt.IsChecked = false;
            }
        }
    }
}
