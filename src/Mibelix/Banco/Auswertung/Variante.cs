/*
 * Wizard page where the evaluation variant is chosen with radio buttons. Each button's Checked
 * handler goes through SetVariante. SetVariante writes the variant to Global.gAusw, refreshes the
 * evaluation form and refills the account grid when the page switches into or out of Kontostand.
 * SelectVariante sets a variant from code, and Plausi derives the AnzeigeUms flag from the chosen
 * variant. clsKostenstellen is a plain data holder with no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaktionslogik für Variante.xaml
    /// </summary>
    public partial class Variante : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// True while the account grid was last filled for Kontostand, so that leaving that variant
        /// triggers one more refill.
        /// </summary>
        private bool bFillKonten = false;
        public Variante()
        {
            InitializeComponent();
        }

        public Grid GetGrid() { return grd; }

        #region Implemented abstract members of MibelixWizzardSeite

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Only the two Umsätze variants turn AnzeigeUms on; the other six listed turn it off. A
        /// value not listed leaves it unchanged. The page always passes.
        /// </summary>
        public override bool Plausi()
        {
            switch(Global.gAusw.Variante)
            {
                case Global.eVariante.Aus:
                case Global.eVariante.Ein:
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.EmpfängerVergleich:
                    Global.gAusw.AnzeigeUms = false;
                    break;
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.EmpfängerUmsätze:
                    Global.gAusw.AnzeigeUms = true;
                    break;
            }

            return true;
        }
        #endregion

        private void rbEin_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Ein);
        }

        private void rbAus_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Aus);
        }

        private void rbEinAus_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EinAus);
        }

        private void rbKto_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.Kontostand);
        }

        private void rbKat_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.KategorieVergleich);
        }

        private void rbKatBuch_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.KategorieUmsätze);
        }

        private void rbEmpf_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EmpfängerVergleich);
        }

        private void rbEmpfBuch_Checked(object sender, RoutedEventArgs e)
        {
            SetVariante(Global.eVariante.EmpfängerUmsätze);
        }

        public void SetVariante(Global.eVariante eV)
        {
            // Ignored until Global.gbLoad is set, so radio events raised while the page is being
            // built change nothing.
            if (!Global.gbLoad) return;

            if (Global.gAusw != null) Global.gAusw.Variante = eV;

            if (Global.gfrmAusw != null)
            { 
                Global.gfrmAusw.SetAuswertung();
                // Hidden rather than Collapsed, so the checkbox keeps its layout space when not
                // shown.
                Global.gfrmAusw.vo.chkNoSaldo.Visibility = eV == Global.eVariante.KategorieVergleich ? Visibility.Visible : Visibility.Hidden;
            }

            if (Global.gfrmAusw == null) return;

            // Example: Ein to Kontostand fills the grid and sets the flag; Kontostand to Aus fills
            // it again and clears the flag; Aus to Ein leaves the grid alone.
            if (eV == Global.eVariante.Kontostand)
            {
                Global.gfrmAusw.k.FillKontoGrid();
                bFillKonten = true;
            }
            else if (bFillKonten)
            {
                Global.gfrmAusw.k.FillKontoGrid();
                bFillKonten = false;
            }
        }

        /// <summary>
        /// Checks the matching radio button, then calls SetVariante directly. Setting IsChecked to
        /// true on a button that is already checked raises no Checked event, so the direct call
        /// makes the update happen either way, even if it runs twice.
        /// </summary>
        public void SelectVariante(Global.eVariante eV)
        {
            switch(eV)
            {
                case Global.eVariante.Aus:
                    rbAus.IsChecked = true;
                    break;
                case Global.eVariante.Ein:
                    rbEin.IsChecked = true;
                    break;
                case Global.eVariante.EinAus:
                    rbEinAus.IsChecked = true;
                    break;
                case Global.eVariante.Kontostand:
                    rbKto.IsChecked = true;
                    break;
                case Global.eVariante.KategorieVergleich:
                    rbKat.IsChecked = true;
                    break;
                case Global.eVariante.KategorieUmsätze:
                    rbKatBuch.IsChecked = true;
                    break;
                case Global.eVariante.EmpfängerVergleich:
                    rbEmpf.IsChecked = true;
                    break;
                case Global.eVariante.EmpfängerUmsätze:
                    rbEmpfBuch.IsChecked = true;
                    break;
            }
            SetVariante(eV);
        }
    }

    /// <summary>
    /// Plain property bag with name, ID, Parent, Flags and income flag; nothing here checks or
    /// links the values.
    /// </summary>
    public class clsKostenstellen
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public int Parent { get; set; }
        public int Flags { get; set; }
        public bool Einnahme { get; set; }
    }
}
