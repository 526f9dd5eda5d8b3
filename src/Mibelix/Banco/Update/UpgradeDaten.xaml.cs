/*
 * Second wizard page, listing the upgrade's change notes and a link to further information. Init
 * must be called with the upgrade before the page loads, because OnLoad reads the version, Changes
 * and InfoUrl from it; any failure there, including a missing Init, is shown in a message box and
 * OnLoad returns false.
 */
using Mibelix.Banco.Wizard;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Mibelix.Banco.Update
{

    /// <summary>
    /// Interaction logic for UpgradeDaten.xaml
    /// </summary>
    public partial class UpgradeDaten : MibelixWizardPage
    {
        private MibelixUpgrade mUpgrade;

        public UpgradeDaten()
        {
            InitializeComponent();
        }

        #region Init

        public void Init(MibelixUpgrade upd)
        {
            mUpgrade = upd;
        }

        #endregion

        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            try
            {
                tbTitel.Text = "Einige der vielen Neuerungen von " + Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.AppLong) + mUpgrade.NewVersion + ":";
                // Cleared first so that loading the page again does not duplicate entries.
                lstChanges.Items.Clear();
                foreach (string Buffer in mUpgrade.Changes)
                {
                    lstChanges.Items.Add(Buffer);
                }
                lnkInfos.NavigateUri = new Uri(@"https:\\" + mUpgrade.InfoUrl);
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString(), "Update.Daten.OnLoad");
                return false;
            }
        }

        public override bool Plausi()
        {
            return true;
        }

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpgrade = null;
        }

        private void lnkInfos_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the system's default handler outside the app; Handled stops the
            // Hyperlink from navigating by itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
