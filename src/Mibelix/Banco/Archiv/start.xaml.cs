/*
 * Wizard start page where the user picks how the archive is opened; each choice sets a global mode
 * and asks the main form to apply it. When the global SQL Server flag is set, OnLoad forces the
 * load option and disables the other two.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.Archiv
{
    public partial class Start : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Start()
        {
            this.InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            if (Global.IsSQLServer)
            {
                rbNewArchive.IsEnabled = false;
                rbOldArchive.IsEnabled = false;
                rbLoadArchive.IsChecked = true;
                // Setting IsChecked from code does not raise Click, so the handler is called
                // directly to set the mode; it ignores both arguments.
                rbLoadArchive_Click(null, null);
                txtSQLServerInfo.Visibility = Visibility.Visible;
            }
            return true;
        }
        public override bool Plausi() { return true; }

        private void rbNewArchive_Click(object sender, RoutedEventArgs e)
        {
            Global.gModus = Global.eModus.Mod_NewArchive;
            Global.gfrm.SetArchive();
        }
        private void rbOldArchive_Click(object sender, RoutedEventArgs e)
        {
            Global.gModus = Global.eModus.Mod_OldArchive;
            Global.gfrm.SetArchive();
        }
        private void rbLoadArchive_Click(object sender, RoutedEventArgs e)
        {
            Global.gModus = Global.eModus.Mod_LoadArchive;
            Global.gfrm.SetArchive();
        }
    }
}
