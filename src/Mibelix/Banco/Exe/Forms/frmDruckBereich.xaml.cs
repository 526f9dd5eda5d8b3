/*
 * Print-options dialog. The constructor shows or hides groups of controls for the given
 * DruckModus, then preselects layout, orientation, range and presentation from stored settings,
 * clamping each stored index to what the current mode allows. On Ok, tbUnten_Click copies the
 * choices into the public Options object and writes range, presentation, layout and flags back to
 * the settings, so the next opening starts from them. Cancel only sets Options.Result to false.
 * The radio-button handlers toggle the list group in Umsaetze mode, and picking a period in
 * cboZeitraum checks the period option.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmDruckBereich : MibelixFormBase
    {
        /// <summary>
        /// Mode passed to the constructor; the Checked handlers and tbUnten_Click read it after
        /// construction.
        /// </summary>
        private DruckModus mModus;
        /// <summary>
        /// Filled on Ok and read by the caller after the dialog closes; Zeitraum is set to the
        /// period combo control itself.
        /// </summary>
        public DruckOptionen Options;

        public frmDruckBereich(DruckModus modus, bool bMarkierung, int BereichNummer = -1)
        {
            InitializeComponent();

            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            Options = new DruckOptionen();
            Options.Zeitraum = cboZeitraum;
            // A negative BereichNummer, the default -1, keeps the combo's own selection.
            if (BereichNummer>=0)
            {
                cboZeitraum.BereichNumber = BereichNummer;
            }

            Int32 layout = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.LastDruckLayout));
            // The stored layout is 1-based while the combo index is 0-based; for example "3"
            // selects index 2, and any value outside 1–7 falls back to 1.
            if (layout < 1 || layout > 7) layout = 1;
            cboLayout.SelectedIndex = layout - 1;
            mModus = modus;

            // In list mode the range, presentation, list and balance controls are all collapsed,
            // so only layout and orientation remain.
            if (modus == DruckModus.Liste)
            {
                grpBereich.Visibility = Visibility.Collapsed;
                grpDarstellung.Visibility = Visibility.Collapsed;
                grpListe.Visibility = Visibility.Collapsed;
                chkSaldo.Visibility = Visibility.Collapsed;
            }
            else if (modus == DruckModus.Kontostand)
            {
                // Permanente Berichtseinstellungen auslesen
                grpBereich.Visibility = Visibility.Collapsed;
                grpDarstellung.Visibility = Visibility.Collapsed;
                grpListe.Visibility = Visibility.Collapsed;
                // The balance checkbox is shown only if the user has this report right for the
                // active account; it then starts from the stored flag.
                Boolean bRechte = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Berichte_Rechenschaftsbericht, User.AktivKontoId);
                if (bRechte) chkSaldo.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.DruckungBooleanSaldo);
                else chkSaldo.Visibility = Visibility.Collapsed;
            }
            else if (modus == DruckModus.Kontenblatt)
            {
                grpDarstellung.Visibility = Visibility.Collapsed;
                grpListe.Visibility = Visibility.Collapsed;
                chkSaldo.Visibility = Visibility.Collapsed;
            }
            else if (modus == DruckModus.AuftraegeUndZahlungen)
            {
                // In this mode the presentation group is relabelled to choose between collective
                // and single orders.
                grpDarstellung.Header = "Auswahl";
                optListe.Content = "Sammelaufträge";
                optDetails.Content = "Einzelaufträge";
            }
            else if (modus == DruckModus.Umsaetze)
            {
                spZeitraum.Visibility = Visibility.Visible;
                Boolean bRechte = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Berichte_Rechenschaftsbericht, User.AktivKontoId);
                if (bRechte) chkSaldo.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.DruckungBooleanSaldo);
                else chkSaldo.Visibility = Visibility.Collapsed;
                // Without the DruckZusatzinfos function the statement option is disabled; the
                // darst clamp further down then turns a stored 2 into 0.
                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DruckZusatzinfos))
                {
                    optAuszug.IsEnabled = false;
                    optAuszug.Content = "Kontoauszug (ab Profi-Version)";
                }
                // The balance-date panel is shown only for three fixed user e-mail values.
                if (Global.Comm.User.EMail == "anwender1@kunde-eins.example" ||
                    Global.Comm.User.EMail == "anwender2@kunde-zwei.example" ||
                    Global.Comm.User.EMail == "anwender3@kunde-drei.example")
                {
                    spKontostand.Visibility = Visibility.Visible;
                }
                else
                {
                    spKontostand.Visibility = Visibility.Collapsed;
                }
                // The balance date defaults to today; tbUnten_Click reads SelectedDate.Value when
                // that option is chosen.
                dtpKontostand.SelectedDate = DateTime.Today;
            }
            else
            {
                // Remaining modes: the marked-rows option is enabled only when the caller passed
                // bMarkierung.
                grpListe.Visibility = Visibility.Collapsed;
                if (modus!=DruckModus.Kontostand) chkSaldo.Visibility = Visibility.Collapsed;
                optMark.IsEnabled = bMarkierung;
            }

            optHoch.IsChecked = !MibelixOption.Flag.DruckQuerformat;
            optQuer.IsChecked = MibelixOption.Flag.DruckQuerformat;

            // Permanente Berichtseinstellungen
            if (modus!=DruckModus.Liste)
            {
                // Stored range index: 0 all, 1 marked, 2 period. For example a stored 2 outside
                // Umsaetze, or a stored 1 with no marking, becomes 0.
                Int32 version = MibelixProcs.StringToInt(MibelixOption.Setting.DruckBereich);
                if (version < 0 || version > 2) version = 0;
                if (modus!=DruckModus.Umsaetze && version==2) version = 0;
                if (!bMarkierung && version == 1) version = 0;
                if (version==0) optAlle.IsChecked = true;
                else if (version==1) optMark.IsChecked = true;
                else if (version==2) optZeitraum.IsChecked = true;

                // Presentation index: 0 list, 1 details, 2 statement. A 2 is kept only in Umsaetze
                // and only while the statement option is enabled.
                Int32 darst = MibelixProcs.StringToInt(MibelixOption.Setting.DruckDarstellung);
                if (darst < 0 || darst > 2) darst = 0;
                if (modus != DruckModus.Umsaetze && darst == 2) darst = 0;
                if (darst == 2 && !optAuszug.IsEnabled) darst = 0;
                if (darst == 0) optListe.IsChecked = true;
                else if (darst == 1) optDetails.IsChecked = true;
                else if (darst == 2) optAuszug.IsChecked = true;

                if (modus== DruckModus.Umsaetze)
                {
                    optEinzeilig.IsChecked = MibelixOption.Flag.DruckEinzeilig;
                    optMehrzeilig.IsChecked = !MibelixOption.Flag.DruckEinzeilig;
                }
                else
                {
                    // Outside Umsaetze the statement option is hidden but keeps its layout space.
                    optAuszug.Visibility = Visibility.Hidden;
                }
            }
        }

        private void tbUnten_Click(String key)
        {
            if (key == "ok")
            {
                // Set before anything else; the settings writes below run only on Ok.
                Options.Result = true;

                //Lay-Out
                MibelixOption.Setting.DruckLayout = (cboLayout.SelectedIndex + 1).ToString();

                //Ausrichtung
                Options.Querformat = optQuer.IsChecked.Value;
                MibelixOption.Flag.DruckQuerformat = Options.Querformat;

                // In list mode the range, presentation and balance controls are collapsed, so none
                // of them is read or stored.
                if (mModus!=DruckModus.Liste)
                {
                    //Umsatzbereich
                    Int32 version = 0;
                    if (optAlle.IsChecked.Value)
                    {
                        Options.Bereich = DruckBereich.DruckAlles;
                    }
                    else if (optMark.IsChecked.Value)
                    {
                        version = 1;
                        Options.Bereich = DruckBereich.DruckMarkierung;
                    }
                    else if (optZeitraum.IsChecked.Value)
                    {
                        version = 2;
                        Options.Bereich = DruckBereich.DruckZeitraum;
                    }
                    else if (optKontostand.IsChecked.Value)
                    {
                        // Choosing the balance date leaves version at 0, so the stored range reads
                        // as "all" next time. Von receives the date converted by ConvDate2Hbci.
                        Options.Bereich = DruckBereich.DruckKontostand;
                        Options.Von = MibelixProcs.ConvDate2Hbci(dtpKontostand.SelectedDate.Value);
                    }
                    MibelixOption.Setting.DruckBereich = version.ToString();

                    //Darstellung
                    Int32 darst = 0;
                    if (optListe.IsChecked.Value)
                    {
                        Options.Darstellung = DruckDarstellung.Listendarstellung;
                    }
                    else if (optDetails.IsChecked.Value)
                    {
                        darst = 1;
                        Options.Darstellung = DruckDarstellung.Einzelbuchungen;
                    }
                    else if (optAuszug.IsChecked.Value)
                    {
                        darst = 2;
                        Options.Darstellung = DruckDarstellung.Kontoauszug;
                    }
                    MibelixOption.Setting.DruckDarstellung = darst.ToString();

                    //zeilige/mehrzeilige Darstellung
                    if (mModus == DruckModus.Umsaetze)
                    {
                        MibelixOption.Flag.DruckEinzeilig = optEinzeilig.IsChecked.Value;
                    }

                    // Kontostand und Saldobildung in der Liste
                    if (mModus == DruckModus.Umsaetze || mModus == DruckModus.Kontostand)
                    {
                        // Saldo is read and stored only while the checkbox is visible, which means
                        // the report right was present; otherwise Options.Saldo keeps the value
                        // DruckOptionen gave it.
                        if (chkSaldo.Visibility == Visibility.Visible)
                        {
                            Options.Saldo = chkSaldo.IsChecked.Value;
                            MibelixOption.SetFlag(MibelixOption.mibelixFlags.DruckungBooleanSaldo, chkSaldo.IsChecked.Value);
                        }
                    }

                    // Read in every non-list mode, not just Umsaetze, while the flag above is
                    // stored only for Umsaetze.
                    Options.Einzeilig = optEinzeilig.IsChecked.Value;
                }
            }
            else
            {
                // Cancel leaves all stored settings unchanged.
                Options.Result = false;
            }
            this.Close();
        }

        private void optListe_Checked(object sender, RoutedEventArgs e)
        {
            // In Umsaetze the list sub-options are shown only while the list presentation is
            // selected; the details and statement handlers collapse them again.
            if (mModus == DruckModus.Umsaetze) grpListe.Visibility= Visibility.Visible;
        }

        private void OptDetails_Checked(object sender, RoutedEventArgs e)
        {
            if (mModus == DruckModus.Umsaetze) grpListe.Visibility = Visibility.Collapsed;
        }

        private void OptAuszug_Checked(object sender, RoutedEventArgs e)
        {
            if (mModus == DruckModus.Umsaetze) grpListe.Visibility = Visibility.Collapsed;
        }

        private void CboZeitraum_SelectionChanged()
        {
            // Picking a period checks the period option, so tbUnten_Click then records
            // DruckZeitraum and stores range index 2.
            optZeitraum.IsChecked = true;
        }

        private void OptKontostand_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
