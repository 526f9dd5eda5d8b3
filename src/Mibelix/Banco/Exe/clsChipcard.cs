/*
 * Opens the chip card reader setup dialog and the chip card management dialog, both modally.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.CardReader;
using Mibelix.Banco.ChipcardVerwaltung;
using Mibelix.Banco.Grids;
using System.Windows;


namespace Mibelix.Banco.Exe
{
    static class clsChipcard
    {
        public static void Einrichten()
        {
            MibelixCTInstall ctInstall = new MibelixCTInstall();
            ctInstall.ShowDialog();
        }
        public static void Verwaltung(Window owner)
        {
            frmChipcardVerwaltung chipVerwaltung = new frmChipcardVerwaltung(false);
            // The owner is the window containing the given element, so the modal dialog stays tied
            // to it.
            chipVerwaltung.Owner = Window.GetWindow(owner);
            chipVerwaltung.ShowDialog();
        }
    }
}
