/*
 * Lets the user choose which optional pages are shown, keeping each choice in a flag on
 * Option.MibelixOption.Flag. The constructor shows a checkbox only when the matching function is
 * allowed and otherwise collapses it, and on OK only visible boxes are written back, so flags for
 * functions that are not allowed keep their values. The chkZusatz box is always shown and always
 * saved.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmOptionenMenu.xaml
    /// </summary>
    public partial class frmOptionenMenu : MibelixFormBase
    {
        /// <summary>
        /// True only after OK saved the flags; any other button key, including cancel, closes with
        /// it false.
        /// </summary>
        public bool Result = false;
        public frmOptionenMenu()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");

            // Each checkbox starts from its stored flag, or is collapsed when the function is not
            // allowed, which also keeps it out of the save step.
            if (Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Sammelauftrag))
            {
                chkSammel.IsChecked = Option.MibelixOption.Flag.AnzPageSammel;
            }
            else
            {
                chkSammel.Visibility = Visibility.Collapsed;
            }

            if (Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Überweisen))
            {
                chkZahlVerkehr.IsChecked = Option.MibelixOption.Flag.AnzPageZahlVerkehr;
            }
            else
            {
                chkZahlVerkehr.Visibility = Visibility.Collapsed;
            }

            if (Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Abbuchungsauftrag))
            {
                chkPlanung.IsChecked = Option.MibelixOption.Flag.AnzPagePlanung;
            }
            else
            {
                chkPlanung.Visibility = Visibility.Collapsed;
            }
            if (Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.EintageKurs))
            {
                chkDepot.IsChecked = Option.MibelixOption.Flag.AnzPageDepot;
            }
            else
            {
                chkDepot.Visibility = Visibility.Collapsed;
            }
            chkZusatz.IsChecked = Option.MibelixOption.Flag.AnzPageZusatz;

            this.Result = false;
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Reading IsChecked.Value assumes the box holds true or false, as set from the
                    // flags in the constructor.
                    if (chkSammel.Visibility == Visibility.Visible) 
                        Option.MibelixOption.Flag.AnzPageSammel = chkSammel.IsChecked.Value;
                    if (chkZahlVerkehr.Visibility == Visibility.Visible) 
                        Option.MibelixOption.Flag.AnzPageZahlVerkehr = chkZahlVerkehr.IsChecked.Value;
                    if (chkPlanung.Visibility == Visibility.Visible) 
                        Option.MibelixOption.Flag.AnzPagePlanung = chkPlanung.IsChecked.Value;
                    if (chkDepot.Visibility == Visibility.Visible) 
                        Option.MibelixOption.Flag.AnzPageDepot = chkDepot.IsChecked.Value;
                    Option.MibelixOption.Flag.AnzPageZusatz = chkZusatz.IsChecked.Value;
                    this.Result = true;
                    break;
            }
            // Every button key closes the dialog, whether or not the flags were saved.
            this.Close();
        }
    }
}
