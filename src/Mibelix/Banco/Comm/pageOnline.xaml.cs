/*
 * Wizard page that starts the online unlock. OnLoad uses the user's purchase price to decide
 * whether a payment note is shown and records that choice in bZahlung. Plausi requires the terms
 * checkbox, passes the flag to clsOnline.StartOnline, and lets the wizard continue only if that
 * call returns true.
 */
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for pageOnline.xaml
    /// </summary>
    public partial class pageOnline : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        UserDaten mUser = null;
        public GardaRia mComm = null;
        /// <summary>
        /// This flag is set only in OnLoad. If OnLoad has not run, Plausi passes false.
        /// </summary>
        bool bZahlung = false;

        public pageOnline(UserDaten user, GardaRia comm)
        {
            InitializeComponent();
            mUser = user;
            mComm = comm;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {

            if (!chkAGB.IsChecked.Value)
            {
                MessageBox.Show("Bitte bestätigen Sie, dass Sie die AGBs und die Widerrufserklärung der MIBELIX AG gelesen haben.", "Freischaltung");
                return false;
            }
            else if (clsOnline.StartOnline(mComm, bZahlung, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool OnLoad()
        {
            // The price is read through BetragWert. A value of 0 or below hides the payment note
            // and turns the flag off.
            if (MibelixProcs.BetragWert(mUser.KaufPreis) > 0)
            {
                tbZahlung.Visibility = Visibility.Visible;
                bZahlung = true;
            }
            else
            {
                tbZahlung.Visibility = Visibility.Collapsed;
                bZahlung = false;
            }

            return true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled keeps the hyperlink from also navigating inside the page,
            // after the URI has been handed to Process.Start.
            e.Handled = true;
        }

    }
}
