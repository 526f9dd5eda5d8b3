/*
 * First wizard page, showing the new version and its info text and letting the user choose how
 * often the upgrade is offered. Init fills everything, while OnLoad does nothing. The combo box
 * maps to the even-valued ShowUpgrade setting, and a change is saved to the all-user settings at
 * once.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System.ComponentModel;
using System.Windows.Controls;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaction logic for UpgradeStart.xaml
    /// </summary>
    public partial class UpgradeStart : MibelixWizardPage
    {
        private MibelixUpgrade mUpgrade;
        private MibelixWizard mWiz;
        private bool mbLoaded = false;

        public UpgradeStart()
        {
            InitializeComponent();
        }

        #region Init

        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public void Init(MibelixWizard wiz, MibelixUpgrade upd)
        {
            tbTitel.Text = "Die neue Version " + Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.AppLong) + " " + upd.NewVersion + " ist verfügbar!";
            // Backslashes in the INI info text act as line breaks.
            tbInfo.Text = upd.Info.Replace("\\", "\n");
            int Show = Mibelix.Banco.Option.MibelixOption.SettAllUser.Setting.ShowUpgrade;
            Subs.DoLog("Invervall = " + Show);
            // Index = Show/2 - 1, so 4 gives index 1; an odd value rounds down, and 0 or 1 gives
            // -1, which leaves no item selected.
            cboShow.SelectedIndex = (Show / 2) - 1;
            // Set last so that the SelectionChanged raised by assigning SelectedIndex above does
            // not write the setting back.
            mbLoaded = true;
        }

        #endregion

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpgrade = null;
        }

        private void cboUpdate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded)
            {
                // Inverse of the mapping in Init: index 1 stores 4.
                int iShow = (cboShow.SelectedIndex + 1) * 2;
                Mibelix.Banco.Option.MibelixOption.SettAllUser.Setting.ShowUpgrade = iShow;
                Mibelix.Banco.Option.MibelixOption.Serializer.Write();
            }
        }

    }
}
