/*
 * Wizard page that turns the chosen period into Global.gAusw. Plausi writes dVon, dBis, Bereich,
 * BisString and Darstellung, and SetDarstellung reads Bereich and Darstellung back to set the
 * controls. The two methods stay in step through the Bereich text, which for from-to dates is
 * always "dd.MM.yyyy - dd.MM.yyyy".
 */
using System;
using System.Windows;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Wizard page of the period: a named range (ctlBereich) or from-to dates, and the column
    /// interval (Darstellung 1 = month, 3 = quarter, 12 = year, 52 = week, 365 = day).
    /// </summary>
    public partial class Zeitraum : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Zeitraum()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            if (rbVon.IsChecked == true)
            {
                // Both dates must be set and the start may not lie after the end; on failure
                // nothing in Global.gAusw is changed.
                if (dtVon.SelectedDate == null || dtBis.SelectedDate == null || dtVon.SelectedDate > dtBis.SelectedDate)
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Zeitraum an.", Global.WizardTitle);
                    return false;
                }
                Global.gAusw.dVon = dtVon.SelectedDate.Value;
                Global.gAusw.dBis = dtBis.SelectedDate.Value;
                Global.gAusw.Bereich = Global.gAusw.dVon.ToString("dd.MM.yyyy") + " - " + Global.gAusw.dBis.ToString("dd.MM.yyyy");
                // "1": fester Zeitraum, beim Laden bleiben dVon und dBis (clsLoad)
                Global.gAusw.BisString = "1";
            }
            else
            {
                Global.gAusw.dVon = ctlBereich.DatumVonAsDate;
                Global.gAusw.dBis = ctlBereich.DatumBisAsDate;
                Global.gAusw.Bereich = ctlBereich.Bereich;
                Global.gAusw.BisString = "";
            }
            // With no interval button checked the value falls back to 1 (month), the same default
            // that SetDarstellung uses.
            Global.gAusw.Darstellung = rbQuartal.IsChecked == true ? 3 : rbYear.IsChecked == true ? 12 :
                rbWeek.IsChecked == true ? 52 : rbDay.IsChecked == true ? 365 : 1;
            return true;
        }

        /// <summary>Shows the range and the interval of Global.gAusw.</summary>
        public void SetDarstellung()
        {
            // Only the from-to branch of Plausi writes " - " into Bereich, so a text without it is
            // taken as a named range. An empty Bereich selects the from-to button.
            if (Global.gAusw.Bereich != "" && !Global.gAusw.Bereich.Contains(" - "))
            {
                ctlBereich.BereichNoEvents = Global.gAusw.Bereich;
                rbBereich.IsChecked = true;
            }
            else
                rbVon.IsChecked = true;
            switch (Global.gAusw.Darstellung)
            {
                case 3: rbQuartal.IsChecked = true; break;
                case 12: rbYear.IsChecked = true; break;
                case 52: rbWeek.IsChecked = true; break;
                case 365: rbDay.IsChecked = true; break;
                default: rbMonth.IsChecked = true; break;
            }
        }
    }
}
