/*
 * This is the first wizard page of the new-account dialog. Choosing online or offline removes
 * every page after this one and appends either the online page or the offline type page, so
 * switching the choice never leaves pages of the other path behind. Plausi lets the wizard go on
 * only once one option is checked.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Erste Seite von frmKontoNeu: Online- oder Offline-Konto; hängt die passende Typ-Seite an.
    /// </summary>
    public partial class KontoNeuStart : MibelixWizardPage
    {
        public MibelixWizard Wizard;

        public KontoNeuStart(MibelixWizard wiz)
        {
            InitializeComponent();
            Wizard = wiz;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        private void opt_Checked(object sender, RoutedEventArgs e)
        {
            // Wizard is assigned only after InitializeComponent, so a Checked event raised before
            // that finds nothing to change and is ignored.
            if (Wizard == null) return;
            Wizard.RemoveAllPagesAfter(0);
            if (optOnline.IsChecked == true)
                Wizard.AddPage("Online-Konto", frmKontoNeu.tabOnline, "");
            else
                Wizard.AddPage("Offline-Konto", frmKontoNeu.tabOfflineTyp, "");
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            if (optOnline.IsChecked == true || optOffline.IsChecked == true) return true;
            // With neither option checked the user is told, and the wizard stays on this page.
            MibelixOption.MsgBox("Bitte wählen Sie die Art des Kontos.");
            return false;
        }
    }
}
