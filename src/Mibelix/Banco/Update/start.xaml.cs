/*
 * First wizard page. Init shows the program name and version, maps the stored update interval onto
 * cboUpdate, subscribes to DownloadFinished and starts the update.ini download. When the download
 * finishes, DownloadFinished runs CheckUpdate on this page's thread. It then either announces the
 * new version or explains why none is offered, stripping the later pages and disabling a wizard
 * button. An upgrade notice is shown separately whenever the ini offers one, and its link hands
 * over to the upgrade wizard. Changing the combo box writes the interval back to the shared
 * settings.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaktionslogik für start.xaml
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        private clsUpdate mUpdate = null;
        private MainWindow mWiz;
        /// <summary>
        /// Stays false until the end of Init, so the SelectedIndex set there is not written back
        /// through cboUpdate_SelectionChanged.
        /// </summary>
        private bool mbLoaded = false;

        public Start()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public void Init(MainWindow wiz, clsUpdate upd)
        {
            lblTitel.Content = "Herzlich willkommen beim Update-Assistenten für " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.AktuellesProgramm);


            string intervall = MibelixOption.SettAllUser.Setting.UpdateInterval;

            Subs.DoLog("Invervall = " + intervall);

            // Maps the stored interval to a combo index: 2 → 1, 5 → 2, 7 → 3, 14 → 4; any other
            // value, including an empty one, selects index 0.
            if (intervall == "2")
                cboUpdate.SelectedIndex = 1;
            else if (intervall == "5")
                cboUpdate.SelectedIndex = 2;
            else if (intervall == "7")
                cboUpdate.SelectedIndex = 3;
            else if (intervall == "14")
                cboUpdate.SelectedIndex = 4;
            else
                cboUpdate.SelectedIndex = 0;


            // The upgrade notice stays hidden until DownloadFinished finds an upgrade in the ini.
            lblUpgrade.Visibility = Visibility.Hidden;


            mWiz = wiz;

            mUpdate = upd;
            // Subscribing before DownloadIni makes sure the finish event cannot be raised before
            // this page is listening.
            mUpdate.DownloadFinished += mUpdate_DownloadFinished;
            mUpdate.DownloadIni();

            lblVersion.Content = "Sie nutzen Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgrammversionAnzeige) + ".";
            mbLoaded = true;

        }

        private void mUpdate_DownloadFinished()
        {
            Subs.DoLog("DownloadFinished");
            // Dispatcher.Invoke runs the label updates on this page's thread, whichever thread
            // raised the event.
            Dispatcher.Invoke(() =>
            {
                DownloadFinished();

            }, System.Windows.Threading.DispatcherPriority.Normal);


        }

        private void DownloadFinished()
        {
            if (mUpdate.CheckUpdate())
            {
                Subs.DoLog("Verfügbar = " + mUpdate.Version);

                lblUpdate.Content = "Für Sie ist ein kostenloses Update auf Version " + mUpdate.Version + " verfügbar.";
                lblWeiter.Visibility = Visibility.Visible;
            }
                
            else
            {
                if (mUpdate.IsVersionToOld)
                {
                    Subs.DoLog("Version zu alt");
                    lblUpdate.Content = "Ihre Version ist zu alt für Updates. Bitte laden Sie die aktuelle Version manuell herunter.";
                }
                else
                {
                    Subs.DoLog("Kein Update verfügbar");
                    lblUpdate.Content = "Aktuell ist kein Update für Ihre Version verfügbar.";
                }
                    
                // With no update, every page but the first is removed from wiz and its button 1 is
                // disabled.
                lblWeiter.Visibility = Visibility.Hidden;
                mWiz.wiz.RemoveAllButFirstPage();
                mWiz.wiz.EnableButton(1, false);
            }

            // Checked independently of the update result, so an upgrade can be offered even when
            // no update is.
            if (mUpdate.UpgradeExists)
            {
                lblUpgrade.Visibility = Visibility.Visible;
                tbUpgrade.Text = "Die neue Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Programmname) + " " + mUpdate.NewVersion + " ist verfügbar. Klicken Sie hier für weitere Informationen.";
            }

        }

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpdate = null;
        }

        private void cboUpdate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded)
            {
                string intervall = "";

                // Reverses the mapping in Init: index 1 → 2, 2 → 5, 3 → 7, 4 → 14, 5 → 30, and any
                // other index stores 1. The settings are saved immediately.
                if (cboUpdate.SelectedIndex == 1)
                    intervall = "2";
                else if (cboUpdate.SelectedIndex == 2)
                    intervall = "5";
                else if (cboUpdate.SelectedIndex == 3)
                    intervall = "7";
                else if (cboUpdate.SelectedIndex == 4)
                    intervall = "14";
                else if (cboUpdate.SelectedIndex == 5)
                    intervall = "30";
                else
                    intervall = "1";


                MibelixOption.SettAllUser.Setting.UpdateInterval = intervall;
                MibelixOption.Serializer.Write();
            }

        }

        private void LnkUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // The window is marked as started and closed only when StartWizard reports success;
            // otherwise the wizard stays open.
            if(mUpdate.Upgrade.StartWizard())
            {
                mWiz.UpdateStarted = true;
                mWiz.Close();
            }
        }
    }
}
