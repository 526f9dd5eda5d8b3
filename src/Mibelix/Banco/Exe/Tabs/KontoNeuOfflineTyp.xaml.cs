/*
 * First page of the offline branch of the new-account wizard: radio buttons choose between offline
 * account, offline depot and invoice account, and each choice rebuilds the wizard pages after the
 * first. Account and depot both reuse the shared data page frmKontoNeu.tabOffline and set its
 * KontoTyp before adding it, while the invoice choice adds frmKontoNeu.tabRechnung. Plausi only
 * checks whether the chosen type is permitted.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using System;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoNeuOfflineTyp.xaml
    /// </summary>
    public partial class KontoNeuOfflineTyp : MibelixWizardPage
    {
        /// <summary>
        /// Wizard whose page list the radio handlers rewrite; while it is null the handlers change
        /// nothing.
        /// </summary>
        public MibelixWizard Wizard;

        #region NeuerTabs
        public KontoNeuOfflineTyp(MibelixWizard wiz)
        {
            InitializeComponent();
            Wizard = wiz;
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        #endregion NeuerTabs

        #region OVERRIDES

        public override bool OnLoad()
        {
            // Setting IsChecked raises rbOffline_Checked only if the button was not already
            // checked, so KontoTyp is also reset here directly.
            rbOffline.IsChecked = true;
            frmKontoNeu.tabOffline.KontoTyp = mibelixKontoTyp.OfflineKonto;

            return true;
        }

        public override bool Plausi()
        {
            try
            {
                // Depot and invoice accounts depend on permitted functions; the plain offline
                // account passes without a check.
                if (rbDepot.IsChecked.Value)
                {
                    return MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AccEinrichten_OfflineDepot);
                }
                else if (rbRechnung.IsChecked.Value)
                {
                    return MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AccEinrichten_RechnungsKonto);
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Offline-Konto anlegen");
                return false;
            }
        }

        public void OnWizardBackClick()
        {
        }

        public void OnWizardForwardClick()
        {
        }
        #endregion OVERRIDES
        private void rbOffline_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                // Pages after the first are removed before the data page for the new choice is
                // added, so a previous choice's page is replaced.
                Wizard.RemoveAllPagesAfter(1);
                frmKontoNeu.tabOffline.KontoTyp = mibelixKontoTyp.OfflineKonto;
                Wizard.AddPage("Daten des Offline-Kontos", frmKontoNeu.tabOffline, "");
            }
        }

        private void rbDepot_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                Wizard.RemoveAllPagesAfter(1);
                // The depot uses the same page and title as the offline account; only KontoTyp
                // differs.
                frmKontoNeu.tabOffline.KontoTyp = mibelixKontoTyp.OfflineDepot;
                Wizard.AddPage("Daten des Offline-Kontos", frmKontoNeu.tabOffline, "");
            }
        }

        private void rbRechnung_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                Wizard.RemoveAllPagesAfter(1);
                // No KontoTyp is set here because the invoice page always writes the Rechnung type
                // itself.
                Wizard.AddPage("Rechnungs-Konto", frmKontoNeu.tabRechnung, "");
            }
        }
    }
}
