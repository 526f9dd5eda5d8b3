/*
 * Wizard page that edits the colours of the active layout with 24 colour pickers. Each picker
 * holds one colour string from Serializer.Colors: 7 general colours in Farben, 7 table colours in
 * Tabellen and 10 page colours in Seiten. ShowOptions copies the serializer values into the
 * pickers, and SaveOptions copies them back in the same pairs. Both methods change only the
 * serializer in memory; writing to disk is left to the code that calls SaveOptions. Adding a
 * colour means adding a matching line to both methods, or the value will load but never save, or
 * the other way round.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>
    /// Interaction logic for tabFarben.xaml
    /// </summary>
    public partial class tabFarben : Wizard.MibelixWizardPage
    {
        public tabFarben()
        {
            InitializeComponent();
            // Reads the colours once, when the page is built, so the pickers show whatever layout
            // the serializer holds at that moment. Any layout switch must happen before this page
            // is created.
            ShowOptions();
        }

      

        /// <summary>
        /// Nothing is reloaded on page activation, so the pickers keep edits made earlier in the
        /// same dialog.
        /// </summary>
        public override bool OnLoad()
        {
            
            return true;
        }

        /// <summary>
        /// Every colour combination is accepted; no picker value is checked before saving.
        /// </summary>
        public override bool Plausi()
        {

            return true;
        }

        /// <summary>
        /// Exposes the root grid from the XAML to the code that hosts the page.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Copies every picker string into the serializer without checks, so whatever text a picker
        /// returns is stored as the colour.
        /// </summary>
        public void SaveOptions()
        {
            // General colours; some pickers have different names from their targets, e.g.
            // cpFunktionen writes KontenUndFunktionen and cpUngewaehlt writes FunktionUngewaehlt.
            MibelixOption.Serializer.Colors.Farben.KontenUndFunktionen = cpFunktionen.FarbString;
            MibelixOption.Serializer.Colors.Farben.AuswahlKontoUndZahlung = cpAuswahl.FarbString;
            MibelixOption.Serializer.Colors.Farben.Grafik = cpGrafik.FarbString;
            MibelixOption.Serializer.Colors.Farben.Hintergrund = cpHintergrund.FarbString;
            MibelixOption.Serializer.Colors.Farben.MenuFarbe = cpMenu.FarbString;
            MibelixOption.Serializer.Colors.Farben.TextFarbe = cpText.FarbString;
            MibelixOption.Serializer.Colors.Farben.FunktionUngewaehlt = cpUngewaehlt.FarbString;
            // Table colours, including the even/odd row pair and the header and header-line
            // colours.
            MibelixOption.Serializer.Colors.Tabellen.Details = cpTabDetails.FarbString;
            MibelixOption.Serializer.Colors.Tabellen.ZeileGerade = cpTabGerade.FarbString;
            MibelixOption.Serializer.Colors.Tabellen.Tabellenkopf = cpTabKopf.FarbString;
            MibelixOption.Serializer.Colors.Tabellen.Tabellenkopflinie = cpTabKopflinie.FarbString;
            MibelixOption.Serializer.Colors.Tabellen.ZeileMarkiert = cpTabMarkiert.FarbString;
            MibelixOption.Serializer.Colors.Tabellen.TextFarbe = cpTabText.FarbString;
            MibelixOption.Serializer.Colors.Tabellen.ZeileUngerade = cpTabUngerade.FarbString;
            // Page colours, one for each program page; cpPageDepot maps to Wertpapiere and
            // cpPageEinzel to Einzelauftraege.
            MibelixOption.Serializer.Colors.Seiten.Auftraege = cpPageAuftraege.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Wertpapiere = cpPageDepot.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Einzelauftraege = cpPageEinzel.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Nachrichten = cpPageNachrichten.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Planung = cpPagePlanung.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Sammel = cpPageSammel.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Uebersicht = cpPageUebersicht.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Umsaetze = cpPageUmsaetze.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Zahlungsverkehr = cpPageZahlverkehr.FarbString;
            MibelixOption.Serializer.Colors.Seiten.Zusatz = cpPageZusatz.FarbString;
        }

        /// <summary>
        /// Mirror of SaveOptions with source and target swapped. Keeping both lists in the same
        /// order makes a missing pair easy to spot.
        /// </summary>
        private void ShowOptions()
        {
            // General colours, read in the same pairing used for saving.
            cpFunktionen.FarbString = MibelixOption.Serializer.Colors.Farben.KontenUndFunktionen;
            cpAuswahl.FarbString = MibelixOption.Serializer.Colors.Farben.AuswahlKontoUndZahlung;
            cpGrafik.FarbString = MibelixOption.Serializer.Colors.Farben.Grafik;
            cpHintergrund.FarbString = MibelixOption.Serializer.Colors.Farben.Hintergrund;
            cpMenu.FarbString = MibelixOption.Serializer.Colors.Farben.MenuFarbe;
            cpText.FarbString = MibelixOption.Serializer.Colors.Farben.TextFarbe;
            cpUngewaehlt.FarbString = MibelixOption.Serializer.Colors.Farben.FunktionUngewaehlt;
            // Table colours for rows, header and details.
            cpTabDetails.FarbString = MibelixOption.Serializer.Colors.Tabellen.Details;
            cpTabGerade.FarbString = MibelixOption.Serializer.Colors.Tabellen.ZeileGerade;
            cpTabKopf.FarbString = MibelixOption.Serializer.Colors.Tabellen.Tabellenkopf;
            cpTabKopflinie.FarbString = MibelixOption.Serializer.Colors.Tabellen.Tabellenkopflinie;
            cpTabMarkiert.FarbString = MibelixOption.Serializer.Colors.Tabellen.ZeileMarkiert;
            cpTabText.FarbString = MibelixOption.Serializer.Colors.Tabellen.TextFarbe;
            cpTabUngerade.FarbString = MibelixOption.Serializer.Colors.Tabellen.ZeileUngerade;
            // Page colours, ending with Zusatz as the last of the 24 pickers.
            cpPageAuftraege.FarbString = MibelixOption.Serializer.Colors.Seiten.Auftraege;
            cpPageDepot.FarbString = MibelixOption.Serializer.Colors.Seiten.Wertpapiere;
            cpPageEinzel.FarbString = MibelixOption.Serializer.Colors.Seiten.Einzelauftraege;
            cpPageNachrichten.FarbString = MibelixOption.Serializer.Colors.Seiten.Nachrichten;
            cpPagePlanung.FarbString = MibelixOption.Serializer.Colors.Seiten.Planung;
            cpPageSammel.FarbString = MibelixOption.Serializer.Colors.Seiten.Sammel;
            cpPageUebersicht.FarbString = MibelixOption.Serializer.Colors.Seiten.Uebersicht;
            cpPageUmsaetze.FarbString = MibelixOption.Serializer.Colors.Seiten.Umsaetze;
            cpPageZahlverkehr.FarbString = MibelixOption.Serializer.Colors.Seiten.Zahlungsverkehr;
            cpPageZusatz.FarbString = MibelixOption.Serializer.Colors.Seiten.Zusatz;
        }
    }
}
