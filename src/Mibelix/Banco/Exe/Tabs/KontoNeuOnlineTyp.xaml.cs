/*
 * First page of the online branch of the new-account wizard, where the user picks HBCI, EBICS,
 * PayPal or a screenscraping account. OnLoad fills the bank list from a new MibelixBanco kept in
 * mSsc, so Plausi can map the selected list position back to the same SupportedKonten entry. The
 * radio handlers rewrite the pages after the first: PayPal and screenscraping add their own data
 * page, HBCI and EBICS add none. Plausi checks the permission for the chosen type and records the
 * outcome in frmKontoNeu.Result, and for screenscraping also in frmKontoNeu.sscKonto.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.ScrapingNeu;
using Mibelix.Banco.Wizard;
using System;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoNeuOnlineTyp.xaml
    /// </summary>
    public partial class KontoNeuOnlineTyp : MibelixWizardPage
    {
        public MibelixWizard Wizard;

        /// <summary>
        /// Instance whose SupportedKonten filled lstSscKonten; list positions equal item indices
        /// because one entry per item is added in order.
        /// </summary>
        MibelixBanco mSsc;

        #region NeuerTabs
        public KontoNeuOnlineTyp(MibelixWizard wiz)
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
            ShowSupportedKonten();
            return true;
        }

        public override bool Plausi()
        {
            try
            {
                // Options are tested in this order and the first checked one decides; HBCI needs
                // no permission.
                if (optHbci.IsChecked.Value)
                {
                    frmKontoNeu.Result = frmKontoNeu.eResult.HbciEinr;
                    return true;
                }
                else if(optEbcis.IsChecked.Value)
                {
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AccEinrichten_EBICS))
                    {
                        frmKontoNeu.Result = frmKontoNeu.eResult.Ebics;
                        return true;
                    }
                    return false;
                }
                else if (optPayPal.IsChecked.Value)
                {
                    // PayPal passes on permission alone and leaves frmKontoNeu.Result as it was.
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AccEinrichten_PayPal))
                        return true;
                    return false;
                }
                else if (optSsc.IsChecked.Value)
                {
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AccEinrichten_Ssc))
                    {
                        // Checking optSsc alone selects no bank, so an empty selection (index -1)
                        // is rejected here.
                        if (lstSscKonten.SelectedIndex < 0)
                        {
                            MibelixOption.MsgBox("Bitte wählen Sie ein Konto aus der Liste aus.");
                            return false;
                        }
                        // The list index maps straight to SupportedKonten because
                        // ShowSupportedKonten filled the list in the same order.
                        frmKontoNeu.sscKonto = mSsc.SupportedKonten.Items[lstSscKonten.SelectedIndex];
                        frmKontoNeu.Result = frmKontoNeu.eResult.Ssc;
                        return true;
                    }
                    return false;
                }
                // Reached when no option is checked.
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Online-Konto anlegen");
                return false;
            }
        }

        #endregion OVERRIDES

        #region PRIVAT

        /// <summary>
        /// Replaces mSsc with a fresh MibelixBanco and lists each supported account's bank name in
        /// index order; with a count of zero the list stays empty. Any error is shown in a message
        /// box.
        /// </summary>
        void ShowSupportedKonten()
        {
            try
            {
                mSsc = new MibelixBanco();
                int count = mSsc.SupportedKonten.Count;
                lstSscKonten.Items.Clear();

                if (count > 0)
                {
                    for (int n = 0; n < count; n++)
                    {
                        clsSscKonto ssckonto = mSsc.SupportedKonten.Items[n];
                        lstSscKonten.Items.Add(ssckonto.Bankname);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "ShowSupportedKonten");
            }
        }

        #endregion PRIVAT
        private void optPayPal_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                Wizard.RemoveAllPagesAfter(1);
                Wizard.AddPage("PayPal-Konto", frmKontoNeu.tabPayPal, "");
            }
        }

        private void optHbci_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                // HBCI and EBICS only drop later pages and add no data page here.
                Wizard.RemoveAllPagesAfter(1);
            }
        }

        private void optEbcis_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                Wizard.RemoveAllPagesAfter(1);
            }
        }

        private void optSsc_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Wizard != null)
            {
                Wizard.RemoveAllPagesAfter(1);
                Wizard.AddPage("Screenscraping-Konto", frmKontoNeu.tabSsc, "");
            }
        }

        /// <summary>
        /// Picking a bank also checks optSsc; if it was not checked yet, optSsc_Checked then adds
        /// the screenscraping page.
        /// </summary>
        private void lstSscKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            optSsc.IsChecked = true;
        }

    }
}
